using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace ProjectsLib.Common
{
    public static class PublicConstants
    {
        public enum Server
        {
            Public,
            Office
        }

        /// <summary>
        /// The library's server in use. The office server is offered only where it answers (see
        /// CheckIsInsideDornezoOfficeAsync).
        /// </summary>
        public static Server CurrentServer = Server.Public;

        /// <summary>
        /// The servers' addresses: PublicServerUrl and OfficeServerUrl in ProjectsLib.settings.json
        /// beside the program, this machine where that file gives none.
        /// </summary>
        public static string PublicServerUrl = Setting("PublicServerUrl", "http://127.0.0.1:8080");
        public static string OfficeServerUrl = Setting("OfficeServerUrl", "http://127.0.0.1:8081");
        public static string SERVER_URL => CurrentServer == Server.Office ? OfficeServerUrl : PublicServerUrl;

        public static readonly int PageSize = 24;

        /// <summary>
        /// The machine types given with /machinetypes=. When set, the machine type filter offers
        /// only these, checked.
        /// </summary>
        public static string[] PREDEFINED_MACHINETYPES = new string[0];

        /// <summary>
        /// The CAM program's option, given with a leading "-", that opens a project with its
        /// language reset.
        /// </summary>
        public static readonly string CMD_OPEN_PROJECT_RESET_LANG = "resetlang";

        /// <summary>
        /// Where projects are downloaded before the CAM program opens them; emptied at each start.
        /// </summary>
        public static readonly string CacheFolder = Path.Combine(Path.GetTempPath(), "ProjectsLib", "Cache");

        /// <summary>
        /// The CAM program, installed beside this one.
        /// </summary>
        public static readonly string SCExeFn = Path.Combine(AppContext.BaseDirectory, LicenseManagerLib.Model.Common.PublicConstants.CAM_NAME + ".exe");

        public static readonly string OPEN_PROJECT_FILE_DIALOG_FILTER = "CAM projects (*.stc)|*.stc";

        /// <summary>
        /// True when the office server answers, as it does only inside the office's network.
        /// </summary>
        public static async Task<bool> CheckIsInsideDornezoOfficeAsync()
        {
            try
            {
                using HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(2) };
                using HttpResponseMessage response = await client.GetAsync(OfficeServerUrl);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private static string Setting(string name, string fallback)
        {
            try
            {
                return (string?)JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "ProjectsLib.settings.json")))[name] ?? fallback;
            }
            catch (Exception)
            {
                return fallback;
            }
        }
    }
}
