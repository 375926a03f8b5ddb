using System.Windows;

namespace Updater.Views;

public partial class MainWindow : Window
{
    /// <summary>
    /// The window has no title bar, so it is dragged by any free spot.
    /// </summary>
    public MainWindow()
    {
        InitializeComponent();
        MouseLeftButtonDown += (_, _) => DragMove();
    }
}
