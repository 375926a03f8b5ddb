/*
 * Code-behind only loads this footer's XAML layout; nothing else happens here.
 */
using System.Windows.Controls;

namespace Updater.Views.Footer;

public partial class ErrorView : UserControl
{
    public ErrorView()
    {
        InitializeComponent();
    }
}
