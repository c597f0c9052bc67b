// Stand-in for Fluent.Ribbon's MenuItem, ComboBox and RadioButton: the program uses them exactly
// as the WPF controls of the same names, so they are those controls unchanged.
namespace Fluent
{
    public class MenuItem : System.Windows.Controls.MenuItem { }

    public class ComboBox : System.Windows.Controls.ComboBox { }

    public class RadioButton : System.Windows.Controls.RadioButton { }
}
