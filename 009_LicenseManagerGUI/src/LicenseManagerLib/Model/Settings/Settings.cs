/*
 * Keeps options as string pairs in one JSON dictionary that is loaded on the first read and
 * rewritten whole on every write. Get and Set share that dictionary under a single lock. Set calls
 * Get first so the file is loaded before a value is added. Typed properties convert to and from
 * text, and a missing or unreadable value gives a default. Window sizes use invariant culture.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;
using System.Windows;
using LicenseManagerLib.Controller.Log;
using LicenseManagerLib.Model.Netlock;

namespace LicenseManagerLib.Model.Settings
{
    /// <summary>
    /// The licence manager's options, kept as name/value pairs in settings.json in the user's
    /// application data folder and written at each change.
    /// </summary>
    public static class Settings
    {
        private static readonly string FileName = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "LicenseManager", "settings.json");
        private static readonly object Lock = new object();
        /// <summary>
        /// Null until the first Get; from then on it is never null, even when the file could not be
        /// read.
        /// </summary>
        private static Dictionary<string, string> values;

        private static string Get(string name, string fallback)
        {
            lock (Lock)
            {
                if (values == null)
                {
                    values = new Dictionary<string, string>();
                    try
                    {
                        // A missing file or a JSON null keeps the empty dictionary. A read or
                        // parse error is logged and also keeps it empty, so every option returns
                        // its fallback.
                        if (File.Exists(FileName))
                            values = JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FileName)) ?? values;
                    }
                    catch (Exception ex)
                    {
                        Logger.Error(ex);
                    }
                }
                return values.TryGetValue(name, out string value) ? value : fallback;
            }
        }

        private static void Set(string name, string value)
        {
            // Forces the lazy load so the new value joins the stored ones; without it, values
            // could still be null at the assignment below.
            Get(name, null);
            lock (Lock)
            {
                values[name] = value;
                try
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(FileName));
                    // Writes the whole dictionary on each Set. If the write fails, the error is
                    // logged and the value stays in memory for this run only.
                    File.WriteAllText(FileName, JsonSerializer.Serialize(values));
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
                }
            }
        }

        /// <summary>Whether the licence manager opens before the CAM program on each start.</summary>
        public static bool StartOnEachRun
        {
            // Missing or unreadable text reads as false; the setter stores "True" or "False".
            get => bool.TryParse(Get("StartOnEachRun", ""), out bool value) && value;
            set => Set("StartOnEachRun", value.ToString());
        }

        /// <summary>
        /// Base address of the vendor's web services (sign-in realm, licence server); point it at this
        /// machine to use a local server.
        /// </summary>
        public static string LicSysUrl
        {
            get => Get("LicSysUrl", "https://webservices.vendor.example");
            set => Set("LicSysUrl", value);
        }

        public static WindowSettings WindowSettings
        {
            get
            {
                var settings = new WindowSettings();
                // Invariant culture makes "812.5" read the same on machines that use a decimal
                // comma; a missing or bad value leaves Width null.
                if (double.TryParse(Get("WindowWidth", ""), NumberStyles.Float, CultureInfo.InvariantCulture, out double width))
                    settings.Width = width;
                if (double.TryParse(Get("WindowHeight", ""), NumberStyles.Float, CultureInfo.InvariantCulture, out double height))
                    settings.Height = height;
                if (Enum.TryParse(Get("WindowState", ""), out WindowState state))
                    settings.State = state;
                return settings;
            }
            set
            {
                // A null size is stored as "", which the getter fails to parse, so it reads back
                // as null.
                Set("WindowWidth", value.Width?.ToString(CultureInfo.InvariantCulture) ?? "");
                Set("WindowHeight", value.Height?.ToString(CultureInfo.InvariantCulture) ?? "");
                Set("WindowState", value.State.ToString());
            }
        }

        public static NetLockServerInfo NetLockServerInfo
        {
            // The port falls back to 10099 when it is missing or not a number; the host fields
            // default to empty.
            get => new NetLockServerInfo(Get("NetLockHostAddress", ""), Get("NetLockHostName", ""),
                int.TryParse(Get("NetLockPort", ""), out int port) ? port : 10099);
            set
            {
                Set("NetLockHostAddress", value.HostAddress ?? "");
                Set("NetLockHostName", value.HostName ?? "");
                Set("NetLockPort", value.Port.ToString());
            }
        }

        /// <summary>The signed-in user's login and secret, kept when "remember me" is set.</summary>
        public static string SavedLogin
        {
            get => Get("Login", "");
            set => Set("Login", value);
        }

        public static string SavedPass
        {
            get => Get("Pass", "");
            set => Set("Pass", value);
        }

        public static bool LoadFilterValue(string filterName, bool defaultValue)
        {
            // Each filter has its own key, e.g. filter "Active" is stored as "Filter.Active".
            return bool.TryParse(Get("Filter." + filterName, ""), out bool value) ? value : defaultValue;
        }

        public static void SaveFilterValue(string filterName, bool value)
        {
            Set("Filter." + filterName, value.ToString());
        }
    }

    /// <summary>
    /// Size and state of the main window; no size is stored before the first close.
    /// </summary>
    public class WindowSettings
    {
        public const double Standart_Width = 800;
        public const double Standart_Height = 500;

        public double? Width { get; set; }
        public double? Height { get; set; }
        public WindowState State { get; set; } = WindowState.Normal;

        public WindowSettings()
        {
        }

        public WindowSettings(double width, double height, WindowState state)
        {
            Width = width;
            Height = height;
            State = state;
        }
    }
}
