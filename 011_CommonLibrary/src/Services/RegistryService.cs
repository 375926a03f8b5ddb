/*
 * Reads installation details from subkeys of HKEY_LOCAL_MACHINE opened read-only. The version and
 * timestamp readers throw ArgumentException for a missing key and return an empty string for a
 * missing value. The path readers return null for a missing key and turn other failures into
 * ArgumentException.
 */
using CommonLibrary.Models;
using System;
using System.Runtime.InteropServices;

namespace CommonLibrary.Services
{
    public class RegistryService
    {
        [DllImport("kernel32.dll")]
        static extern uint GetSystemDefaultLCID();

        private static readonly uint SystemLanguageCode = GetSystemDefaultLCID();

        public static string GetInstalledVersion(string tunerRegKey)
        {
            string version = "";

            using (var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(tunerRegKey, false))
            {
                if (key == null)
                {
                    throw new ArgumentException($"Regkey {tunerRegKey} is not found");
                }

                // GetValue returns null for an absent value, which becomes ""; numeric values come
                // back as their text form.
                version = key.GetValue("version")?.ToString() ?? "";
            }

            return version;
        }

        public static string GetInstalledTimestamp(string tunerRegKey)
        {
            string version = "";

            using (var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(tunerRegKey, false))
            {
                if (key == null)
                {
                    throw new ArgumentException($"Regkey {tunerRegKey} is not found");
                }

                version = key.GetValue("timestamp")?.ToString() ?? "";
            }

            return version;
        }


        public static string GetTunerExePath(string mainRegKey)
        {
            string tunerPath;

            try
            {
                using (var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(mainRegKey, false))
                {
                    // The ?. makes the whole chain null when the key is absent. A present key
                    // without ExecuteCommand throws from ToString, and the catch rewraps that
                    // exception.
                    tunerPath = key?.GetValue("ExecuteCommand").ToString();
                }
            }
            catch (Exception e)
            {
                throw new ArgumentException($"Exe path not found in registry key {mainRegKey}", e);
            }

            return tunerPath;
        }

        public static string GetInstalledDirectory(string tunerRegKey)
        {
            string tunerPath;

            try
            {
                using (var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(tunerRegKey, false))
                {
                    // Follows the same pattern with the Folder value.
                    tunerPath = key?.GetValue("Folder").ToString();
                }
            }
            catch(Exception e)
            {
                throw new ArgumentException($"Installation directory not found in registry key {tunerRegKey}", e);
            }

            return tunerPath;
        }

    }
}
