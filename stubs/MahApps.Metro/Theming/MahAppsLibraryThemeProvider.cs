// Stand-in for MahApps.Metro's library theme provider, named by ControlzEx's LibraryTheme as the
// source of a theme.
using ControlzEx.Theming;

namespace MahApps.Metro.Theming
{
    public class MahAppsLibraryThemeProvider : LibraryThemeProvider
    {
        public static readonly MahAppsLibraryThemeProvider DefaultInstance = new MahAppsLibraryThemeProvider();
    }
}
