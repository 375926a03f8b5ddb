// Stand-in for MahApps.Metro: maps the XAML namespace of its controls to MahApps.Metro.Controls
// and that of its icon packs to MahApps.Metro.IconPacks.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/controls", "MahApps.Metro.Controls")]
[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/iconpacks", "MahApps.Metro.IconPacks")]
