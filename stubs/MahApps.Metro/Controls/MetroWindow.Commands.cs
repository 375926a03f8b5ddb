// Stand-in for MahApps.Metro's MetroWindow title bar: the right window commands are shown at the
// top right above the window's content, and hiding the maximize/restore button keeps the window
// from being maximized.
using System;
using System.Windows;
using System.Windows.Controls;

namespace MahApps.Metro.Controls
{
    public partial class MetroWindow
    {
        public WindowCommands RightWindowCommands { get; set; }

        public bool ShowMaxRestoreButton
        {
            get => ResizeMode != ResizeMode.CanMinimize;
            set => ResizeMode = value ? ResizeMode.CanResize : ResizeMode.CanMinimize;
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            if (RightWindowCommands == null)
            {
                return;
            }
            var content = (UIElement)Content;
            Content = null;
            var panel = new DockPanel();
            RightWindowCommands.HorizontalAlignment = HorizontalAlignment.Right;
            DockPanel.SetDock(RightWindowCommands, Dock.Top);
            panel.Children.Add(RightWindowCommands);
            panel.Children.Add(content);
            Content = panel;
        }
    }
}
