using System;
using System.Collections.Generic;
using System.IO;
using LicenseManagerLib.Controller.Log;

namespace LicenseManagerLib.Model.Dongle
{
    /// <summary>
    /// A connected licence dongle as the native licence library reads it: its id, its kind and the
    /// logins written on it.
    /// </summary>
    public class Dongle
    {
        public string Id { get; set; } = "";
        public string Type { get; set; } = "";
        public List<string> Users { get; set; } = new List<string>();

        public bool IsConstainsUser(string login)
        {
            return login != null && Users.Exists(u => u.Equals(login, StringComparison.OrdinalIgnoreCase));
        }
    }

    public class DongleDataSaver
    {
        /// <summary>
        /// Writes the dongle's data to "&lt;Id&gt;.txt" in the folder, for support; false when it fails.
        /// </summary>
        public static bool Save(Dongle dongle, string folder)
        {
            try
            {
                File.WriteAllLines(Path.Combine(folder, dongle.Id + ".txt"),
                    new[] { "Id: " + dongle.Id, "Type: " + dongle.Type, "Users: " + string.Join(", ", dongle.Users) });
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return false;
            }
        }
    }
}
