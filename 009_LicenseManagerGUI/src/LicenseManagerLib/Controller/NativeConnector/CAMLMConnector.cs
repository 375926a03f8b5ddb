using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using LicenseManagerLib.Controller.Log;
using LicenseManagerLib.Model.Dongle;
using LicenseManagerLib.Model.License;

namespace LicenseManagerLib.Controller.NativeConnector
{
    /// <summary>
    /// Calls the vendor's native licence library (CAMLM.dll), which reads and checks licence files,
    /// binds them to this machine, a dongle or a NetLock server, reads the connected dongles and makes
    /// the machine (CM) code. The library is not part of this source and is not rebuilt: where it is
    /// missing, every call is a refusal (no licence, no code, no activation, no dongle).
    /// The library answers with a status code (0 = done) and, where there is data, "name=value" lines.
    /// </summary>
    public class CAMLMConnector
    {
        private const string LIB = "CAMLM.dll";

        [DllImport(LIB, CharSet = CharSet.Unicode)]
        private static extern int LM_ReadLicenseFile(string fileName, string login, StringBuilder info, int infoSize);

        [DllImport(LIB, CharSet = CharSet.Unicode)]
        private static extern int LM_GenerateCMCode(StringBuilder code, int codeSize);

        [DllImport(LIB, CharSet = CharSet.Unicode)]
        private static extern int LM_ActivateLicenseFile(string fileName, string activationData);

        [DllImport(LIB, CharSet = CharSet.Unicode)]
        private static extern int LM_SetActiveLicenseFile(string fileName);

        [DllImport(LIB, CharSet = CharSet.Unicode)]
        private static extern int LM_GetConnectedDongles(StringBuilder info, int infoSize);

        public static CAMLicense GetCAMLicenseFromFile(string fileName, Model.User.User user)
        {
            return ReadLicense(new CAMLicense(), fileName, user);
        }

        public static ContainerLicense GetContainerLicenseFromFile(string fileName, Model.User.User user)
        {
            return ReadLicense(new ContainerLicense(), fileName, user);
        }

        /// <summary>
        /// The licence file's fields and the status the library gives it for this machine and user;
        /// null when the library can't read it.
        /// </summary>
        private static T ReadLicense<T>(T license, string fileName, Model.User.User user) where T : LocalLicense
        {
            try
            {
                var info = new StringBuilder(16384);
                int status = LM_ReadLicenseFile(fileName, user?.Login ?? "", info, info.Capacity);
                license.FileName = fileName;
                license.LocalStatus = Enum.IsDefined(typeof(LocalStatus), status) ? (LocalStatus)status : LocalStatus.UNKNOWN_LICENSE;
                foreach (var (name, value) in Fields(info.ToString()))
                {
                    switch (name)
                    {
                        case "id": license.Id = long.TryParse(value, out long id) ? id : 0; break;
                        case "protection": license.ProtectionTypeName = value; break;
                        case "type": license.LicenseType = value; break;
                        case "container": license.ContainerType = value; break;
                        case "sn": license.SN = value; break;
                        case "keyid": license.KeyId = value; break;
                        case "warningtime": license.WarningTime = value; break;
                        case "active": license.IsActive = value == "1"; break;
                        case "products":
                            if (license is CAMLicense cam)
                                cam.Products = new List<string>(value.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries));
                            break;
                    }
                }
                return license;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return null;
            }
        }

        /// <summary>
        /// The machine code a dealer needs to write a licence for this machine; "" when none can be made.
        /// </summary>
        public static string GenerateCMcode()
        {
            try
            {
                var code = new StringBuilder(4096);
                return LM_GenerateCMCode(code, code.Capacity) == 0 ? code.ToString() : "";
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return "";
            }
        }

        /// <summary>
        /// Binds the licence file with an activation code, a dongle id or a NetLock "host:port".
        /// </summary>
        public static bool ActivateLicenseFile(string fileName, string activationData)
        {
            return Call(() => LM_ActivateLicenseFile(fileName, activationData));
        }

        /// <summary>
        /// Makes the licence file the one the CAM program starts with.
        /// </summary>
        public static bool SetActiveLicenseFile(string fileName)
        {
            return Call(() => LM_SetActiveLicenseFile(fileName));
        }

        /// <summary>
        /// The connected dongles, one "id;type;login,login" line each; none when the library is missing.
        /// </summary>
        public static List<Dongle> GetConnectedDongles()
        {
            var dongles = new List<Dongle>();
            try
            {
                var info = new StringBuilder(16384);
                if (LM_GetConnectedDongles(info, info.Capacity) != 0)
                    return dongles;
                foreach (string line in info.ToString().Split('\n', StringSplitOptions.RemoveEmptyEntries))
                {
                    string[] parts = line.Trim().Split(';');
                    dongles.Add(new Dongle
                    {
                        Id = parts[0],
                        Type = parts.Length > 1 ? parts[1] : "",
                        Users = parts.Length > 2 ? new List<string>(parts[2].Split(',', StringSplitOptions.RemoveEmptyEntries)) : new List<string>()
                    });
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
            return dongles;
        }

        private static bool Call(Func<int> call)
        {
            try
            {
                int status = call();
                Logger.Log("Licence library status " + status);
                return status == 0;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return false;
            }
        }

        private static IEnumerable<(string, string)> Fields(string info)
        {
            foreach (string line in info.Split('\n', StringSplitOptions.RemoveEmptyEntries))
            {
                int i = line.IndexOf('=');
                if (i > 0)
                    yield return (line.Substring(0, i).Trim().ToLower(), line.Substring(i + 1).Trim());
            }
        }
    }
}
