// Stand-in for MahApps.Metro's MetroWindow: a plain WPF Window.
using System.Windows;

namespace MahApps.Metro.Controls
{
    public partial class MetroWindow : Window
    {
    }
}
