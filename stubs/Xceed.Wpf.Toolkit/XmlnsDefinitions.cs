// Stand-in for Extended.Wpf.Toolkit's XAML namespace: maps the toolkit's XAML namespace URI onto
// the controls of this stand-in assembly.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]
