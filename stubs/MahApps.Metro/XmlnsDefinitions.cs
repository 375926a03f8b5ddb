// Stand-in for MahApps.Metro: maps the XAML namespace of its controls to MahApps.Metro.Controls.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/controls", "MahApps.Metro.Controls")]
