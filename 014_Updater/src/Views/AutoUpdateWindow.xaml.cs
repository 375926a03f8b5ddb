/*
 * Update window; pressing the left mouse button anywhere on it drags it.
 */
using System.Windows;

namespace Updater.Views;

public partial class AutoUpdateWindow : Window
{
    public AutoUpdateWindow()
    {
        InitializeComponent();
        MouseLeftButtonDown += (_, _) => DragMove();
    }
}
