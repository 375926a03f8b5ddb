// Stand-in for ControlzEx's theme manager: a library theme is a resource dictionary named by its
// "Theme.Name" entry, and changing the theme merges the named one into the application's resources
// in place of the one merged before.
using System;
using System.Collections.Generic;
using System.Windows;

namespace ControlzEx.Theming
{
    public enum ThemeSyncMode
    {
        DoNotSync
    }

    public class LibraryThemeProvider
    {
    }

    public class LibraryTheme
    {
        public LibraryTheme(Uri resourceAddress, LibraryThemeProvider libraryThemeProvider)
        {
            Resources = new ResourceDictionary { Source = resourceAddress };
            Name = Resources["Theme.Name"] as string;
        }

        public string Name { get; }
        public ResourceDictionary Resources { get; }
    }

    public class ThemeManager
    {
        public static ThemeManager Current { get; } = new ThemeManager();

        private readonly List<LibraryTheme> themes = new List<LibraryTheme>();
        private LibraryTheme applied;

        public ThemeSyncMode ThemeSyncMode { get; set; }

        public void AddLibraryTheme(LibraryTheme theme) => themes.Add(theme);

        /// <summary>
        /// With DoNotSync, the only mode here, the operating system's theme is not followed.
        /// </summary>
        public void SyncTheme()
        {
        }

        /// <summary>
        /// Gives the theme applied, or null when no theme has that name.
        /// </summary>
        public LibraryTheme ChangeTheme(Application app, string themeName)
        {
            var theme = themes.Find(t => string.Equals(t.Name, themeName, StringComparison.OrdinalIgnoreCase));
            if (theme != null)
            {
                if (applied != null)
                {
                    app.Resources.MergedDictionaries.Remove(applied.Resources);
                }
                app.Resources.MergedDictionaries.Add(theme.Resources);
                applied = theme;
            }
            return theme;
        }
    }
}
