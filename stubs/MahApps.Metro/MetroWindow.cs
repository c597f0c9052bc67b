// Stand-in for MahApps.Metro's MetroWindow: the program's main window derives from it and its
// view is declared with the MahApps XAML namespace. A plain WPF Window is enough here.
using System.Windows;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/controls", "MahApps.Metro.Controls")]

namespace MahApps.Metro.Controls
{
    public class MetroWindow : Window
    {
    }
}

namespace MahApps.Metro.Controls.Dialogs
{
    // Two using lines of the program name this namespace and use nothing from it; this type only
    // makes the namespace exist.
    public enum MessageDialogResult
    {
        Negative,
        Affirmative
    }
}
