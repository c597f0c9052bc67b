// Stand-in for Extended.Wpf.Toolkit's Xceed.Wpf.Toolkit.Core namespace (named by a using line of
// the program): holds the drop-down closing logic the SplitButton stand-in uses.
using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Xceed.Wpf.Toolkit.Core
{
    public static class DropDownHelper
    {
        /// <summary>
        /// While popup is open, a mouse press in owner's window outside both owner and the
        /// drop-down, or the window losing activation, calls close. The popup does not close
        /// itself, so a click on owner's own toggle closes it instead of reopening it.
        /// </summary>
        public static void CloseOnOutsideClick(Popup popup, FrameworkElement owner, Action close)
        {
            Window window = null;
            MouseButtonEventHandler down = (s, e) => { if (!owner.IsMouseOver && !popup.Child.IsMouseOver) close(); };
            EventHandler deactivated = (s, e) => close();
            popup.Opened += (s, e) =>
            {
                window = Window.GetWindow(owner);
                if (window == null) return;
                window.PreviewMouseDown += down;
                window.Deactivated += deactivated;
            };
            popup.Closed += (s, e) =>
            {
                if (window == null) return;
                window.PreviewMouseDown -= down;
                window.Deactivated -= deactivated;
                window = null;
            };
        }
    }
}
