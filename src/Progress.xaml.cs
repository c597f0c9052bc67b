using System;
using System.Windows;

namespace VisualEditor
{
    /// <summary>
    /// Окно обработки. Shown with ShowDialog inside long synchronous loops: the nested message
    /// loop of ShowDialog lets the main window repaint its progress bar and status text, and the
    /// window closes itself as soon as it has been rendered, so ShowDialog returns at once.
    /// </summary>
    public partial class Progress : Window
    {
        public Progress()
        {
            InitializeComponent();
        }

        // ContentRendered is raised only for a window that has content, which this one always has.
        private void Window_ContentRendered(object sender, EventArgs e)
        {
            Close();
        }
    }
}
