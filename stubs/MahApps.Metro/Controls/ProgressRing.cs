// Stand-in for MahApps.Metro's ProgressRing: a plain indeterminate WPF ProgressBar.
using System.Windows.Controls;

namespace MahApps.Metro.Controls
{
    public class ProgressRing : ProgressBar
    {
        public ProgressRing()
        {
            IsIndeterminate = true;
        }
    }
}
