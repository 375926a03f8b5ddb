using System;
using System.IO;
using LicenseManagerLib.Model.Keycloak;

namespace LicenseManagerLib.Model.Common
{
    public class PublicConstants
    {
        public static readonly string CAM_NAME = "DornezoCAM";
        /// <summary>The program's name in the Russian distribution.</summary>
        public static readonly string CAM_NAME_TITLE = "DornezoCAM";
        public static readonly int CAM_VERSION = 17;
        /// <summary>The version as the program's own name may carry it.</summary>
        public static readonly int INNER_CAM_VERSION = CAM_VERSION;

        /// <summary>
        /// The version folder the licence manager is installed in (…\Versions\&lt;version&gt;\…), or
        /// CAM_VERSION outside such a folder.
        /// </summary>
        public static string CAM_VERSION_FROM_VERSIONS_FOLDER
        {
            get
            {
                var parts = AppContext.BaseDirectory.Split(new[] { '\\', '/' }, StringSplitOptions.RemoveEmptyEntries);
                int i = Array.FindIndex(parts, p => p.Equals("Versions", StringComparison.OrdinalIgnoreCase));
                return i >= 0 && i + 1 < parts.Length ? parts[i + 1] : CAM_VERSION.ToString();
            }
        }

        /// <summary>The distribution: "main" for the vendor's own, otherwise the dealer's id.</summary>
        public static readonly string DEALER_ID = "main";
        public static bool IsRuDist => DEALER_ID.Equals("ru");
        public static bool IsEncyDist => DEALER_ID.Equals("ency");
        public static bool IsNCTunerDist => DEALER_ID.Equals("nc_tuner");
        public static bool IsPractikDist => DEALER_ID.Equals("practik");
        public static bool IsDalvadorDist => DEALER_ID.Equals("dalvador");
        /// <summary>Subscriptions are sold only in the vendor's own distribution.</summary>
        public static bool IsDistSupportSubscription => DEALER_ID.Equals("main");
        public static readonly bool IsNightBuild = false;

        public static string CAM_LICENSES_DIR => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), CAM_NAME, "Licenses");
        public static string LanguagesPath => Path.Combine(AppContext.BaseDirectory, "Languages");
        public static bool SNAME_EXIST => File.Exists(Path.Combine(AppContext.BaseDirectory, "Sname.dll"));

        /// <summary>Splits the "name=value" items of a server licence's additional data.</summary>
        public static readonly string GETCLIENTLICS_ADDITIONALDATA_SEPARATOR = ";";

        /// <summary>The sign-in realm, under the web services address of the settings.</summary>
        public static string KEYCLOAK_LICSYS_AUTHORITY_URL => Settings.Settings.LicSysUrl + "/keycloak/realms/licsys";

        public static KeycloakClientAuthModel GetKeycloakWebClientAuth => new KeycloakClientAuthModel { ClientId = "desktop-lm" };
    }
}
