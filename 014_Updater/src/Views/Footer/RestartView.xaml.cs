/*
 * Code-behind for the restart footer view; InitializeComponent loads its XAML layout.
 */
using System.CodeDom.Compiler;
using System.Windows.Controls;
using System.Windows.Markup;

namespace Updater.Views.Footer;

public partial class RestartView
{
    public RestartView()
    {
        InitializeComponent();
    }
}
