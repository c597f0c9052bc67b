using System.Windows;
using Fluent;
using VisualEditor.Tools;

namespace VisualEditor
{
    public partial class MainWindow
    {
        /// <summary>
        /// Инструмент редактирования холста; создается в конструкторе после InitializeComponent.
        /// </summary>
        private DrawTool selectedTool;

        /// <summary>
        /// Canvas.Left / Canvas.Top of the page when it is centred in the workspace; the scroll
        /// bars are measured from this position.
        /// </summary>
        private double LMiddleofWorkspace, TMiddleofWorkspace;

        /// <summary>
        /// Progress of a long operation in percent, and the mark it must pass before the status
        /// text and the progress window are refreshed again.
        /// </summary>
        private double statusprogress, progressreport;

        /// <summary>
        /// Highest and lowest Z index handed out by "to the top" / "to the bottom".
        /// </summary>
        private int MaxZorder, MinZorder;

        /// <summary>
        /// Whether the last "save as" dialog was confirmed.
        /// </summary>
        private bool saveok;

        #region TitleBar

        private static readonly DependencyPropertyKey titleBarPropertyKey =
            DependencyProperty.RegisterReadOnly(nameof(TitleBar), typeof(RibbonTitleBar), typeof(MainWindow), new PropertyMetadata());

        /// <summary>
        /// <see cref="DependencyProperty"/> for <see cref="TitleBar"/>.
        /// </summary>
        public static readonly DependencyProperty TitleBarProperty = titleBarPropertyKey.DependencyProperty;

        #endregion TitleBar
    }
}
