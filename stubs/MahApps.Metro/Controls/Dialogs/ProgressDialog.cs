// Stand-in for MahApps.Metro's progress dialog: a plain WPF window over the owner with the title,
// the message, a progress bar and, when it can be cancelled, a Cancel button. The controller may be
// called from any thread.
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace MahApps.Metro.Controls.Dialogs
{
    public static partial class DialogManager
    {
        public static Task<ProgressDialogController> ShowProgressAsync(this MetroWindow window, string title, string message,
            bool isCancelable = false, MetroDialogSettings settings = null)
        {
            return Task.FromResult(new ProgressDialogController(window, title, message, isCancelable));
        }
    }

    public class ProgressDialogController
    {
        private readonly Window dialog;
        private readonly TextBlock text = new TextBlock { TextWrapping = TextWrapping.Wrap, Margin = new Thickness(4, 4, 4, 12) };
        private readonly ProgressBar bar = new ProgressBar { Height = 16, Margin = new Thickness(4) };

        internal ProgressDialogController(MetroWindow owner, string title, string message, bool isCancelable)
        {
            dialog = new Window
            {
                Title = title, Owner = owner, Width = 420, SizeToContent = SizeToContent.Height,
                WindowStartupLocation = WindowStartupLocation.CenterOwner, ResizeMode = ResizeMode.NoResize
            };
            text.Text = message;
            var body = new StackPanel { Margin = new Thickness(12) };
            body.Children.Add(text);
            body.Children.Add(bar);
            if (isCancelable)
            {
                var cancel = new Button { Content = "Cancel", MinWidth = 80, Margin = new Thickness(4), HorizontalAlignment = HorizontalAlignment.Right };
                cancel.Click += (s, e) => IsCanceled = true;
                body.Children.Add(cancel);
            }
            dialog.Content = body;
            dialog.Show();
        }

        public bool IsCanceled { get; private set; }

        public double Maximum
        {
            set => Invoke(() => bar.Maximum = value);
        }

        public void SetProgress(double value) => Invoke(() => { bar.IsIndeterminate = false; bar.Value = value; });

        public void SetIndeterminate() => Invoke(() => bar.IsIndeterminate = true);

        public void SetTitle(string title) => Invoke(() => dialog.Title = title);

        public void SetMessage(string message) => Invoke(() => text.Text = message);

        public Task CloseAsync()
        {
            Invoke(dialog.Close);
            return Task.CompletedTask;
        }

        private void Invoke(Action action) => dialog.Dispatcher.Invoke(action);
    }
}
