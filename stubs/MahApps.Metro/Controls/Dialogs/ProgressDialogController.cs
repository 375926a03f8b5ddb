// Stand-in for MahApps.Metro's progress dialog (DialogManager.ShowProgressAsync and its
// controller): a plain modeless WPF window over the owner with a title, a message and a progress
// bar, closed by CloseAsync.
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace MahApps.Metro.Controls.Dialogs
{
    public class ProgressDialogController
    {
        private readonly Window dialog;
        private readonly ProgressBar progressBar = new ProgressBar { Height = 12, Minimum = 0, Maximum = 1 };

        internal ProgressDialogController(MetroWindow owner, string title, string message)
        {
            var body = new StackPanel { Margin = new Thickness(12), MinWidth = 320, MaxWidth = 480 };
            body.Children.Add(new TextBlock { Text = message, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(4, 4, 4, 12) });
            body.Children.Add(progressBar);
            dialog = new Window
            {
                Title = title, Owner = owner, Content = body, SizeToContent = SizeToContent.WidthAndHeight,
                WindowStartupLocation = WindowStartupLocation.CenterOwner, ResizeMode = ResizeMode.NoResize
            };
            if (owner != null)
            {
                owner.IsEnabled = false;
            }
            dialog.Show();
        }

        public void SetIndeterminate()
        {
            progressBar.IsIndeterminate = true;
        }

        public Task CloseAsync()
        {
            if (dialog.Owner != null)
            {
                dialog.Owner.IsEnabled = true;
            }
            dialog.Close();
            return Task.CompletedTask;
        }
    }

    public static partial class DialogManager
    {
        public static Task<ProgressDialogController> ShowProgressAsync(this MetroWindow window, string title, string message)
        {
            return Task.FromResult(new ProgressDialogController(window, title, message));
        }
    }
}
