// Stand-in for Fluent.Ribbon's StartScreen: a page shown over the window while IsOpen. Placed as
// the last child of the window's root Grid, spanning all its rows and columns, it covers the rest
// of the window with its opaque background.
using System.Windows;
using System.Windows.Controls;

namespace Fluent
{
    public class StartScreen : UserControl
    {
        public static readonly DependencyProperty IsOpenProperty = DependencyProperty.Register("IsOpen", typeof(bool), typeof(StartScreen),
            new FrameworkPropertyMetadata(false, OnIsOpenChanged));
        public static readonly DependencyProperty ShownProperty = DependencyProperty.Register("Shown", typeof(bool), typeof(StartScreen));

        /// <summary>Whether the start screen is showing.</summary>
        public bool IsOpen { get { return (bool)GetValue(IsOpenProperty); } set { SetValue(IsOpenProperty, value); } }

        /// <summary>Becomes true each time the start screen opens.</summary>
        public bool Shown { get { return (bool)GetValue(ShownProperty); } set { SetValue(ShownProperty, value); } }

        public StartScreen()
        {
            Visibility = Visibility.Collapsed;
            Background = SystemColors.WindowBrush;
            HorizontalContentAlignment = HorizontalAlignment.Stretch;
            VerticalContentAlignment = VerticalAlignment.Stretch;
            Panel.SetZIndex(this, 100);
        }

        static void OnIsOpenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var screen = (StartScreen)d;
            screen.Visibility = screen.IsOpen ? Visibility.Visible : Visibility.Collapsed;
            if (screen.IsOpen) screen.Shown = true;
        }
    }
}
