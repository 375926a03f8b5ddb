// Stand-in for MahApps.Metro's ThemeManager (the static one of MahApps.Metro 1.x): accents are
// resource dictionaries registered by name; ChangeAppStyle puts the chosen accent and base theme
// into the application's resources in place of the ones it put there before. BaseLight holds no
// resources of its own here; BaseDark holds the dark brushes that plain WPF controls take.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace MahApps.Metro
{
    public class Accent
    {
        public string Name { get; }
        public ResourceDictionary Resources { get; }

        public Accent(string name, Uri resourceAddress)
        {
            Name = name;
            Resources = new ResourceDictionary { Source = resourceAddress };
        }
    }

    public class AppTheme
    {
        public string Name { get; }
        public ResourceDictionary Resources { get; } = new ResourceDictionary();

        public AppTheme(string name)
        {
            Name = name;
        }
    }

    public static class ThemeManager
    {
        private static readonly Dictionary<string, Accent> accents = new Dictionary<string, Accent>();

        private static readonly Dictionary<string, AppTheme> appThemes = new Dictionary<string, AppTheme>
        {
            { "BaseLight", new AppTheme("BaseLight") },
            { "BaseDark", new AppTheme("BaseDark") { Resources =
            {
                { SystemColors.WindowBrushKey, new SolidColorBrush(Color.FromRgb(0x25, 0x25, 0x25)) },
                { SystemColors.ControlBrushKey, new SolidColorBrush(Color.FromRgb(0x45, 0x45, 0x45)) },
                { SystemColors.WindowTextBrushKey, new SolidColorBrush(Color.FromRgb(0xF2, 0xF2, 0xF2)) },
                { SystemColors.ControlTextBrushKey, new SolidColorBrush(Color.FromRgb(0xF2, 0xF2, 0xF2)) }
            } } }
        };

        public static bool AddAccent(string name, Uri resourceAddress)
        {
            if (accents.ContainsKey(name))
            {
                return false;
            }
            accents[name] = new Accent(name, resourceAddress);
            return true;
        }

        /// <returns>null when no accent of that name was added</returns>
        public static Accent GetAccent(string accentName)
        {
            return accents.TryGetValue(accentName, out var accent) ? accent : null;
        }

        /// <returns>null for a name other than BaseLight and BaseDark</returns>
        public static AppTheme GetAppTheme(string appThemeName)
        {
            return appThemes.TryGetValue(appThemeName, out var theme) ? theme : null;
        }

        public static void ChangeAppStyle(Application app, Accent newAccent, AppTheme newTheme)
        {
            var merged = app.Resources.MergedDictionaries;
            foreach (var accent in accents.Values)
            {
                merged.Remove(accent.Resources);
            }
            foreach (var theme in appThemes.Values)
            {
                merged.Remove(theme.Resources);
            }
            merged.Add(newTheme.Resources);
            merged.Add(newAccent.Resources);
        }
    }
}
