// Stand-in for Fluent.Ribbon's XAML namespace: maps "urn:fluent-ribbon" onto the controls of this
// stand-in assembly.
using System.Windows.Markup;

[assembly: XmlnsDefinition("urn:fluent-ribbon", "Fluent")]
