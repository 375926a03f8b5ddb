/*
 * Updater settings that add temp-directory file and folder paths derived from product name, dealer
 * ID and version.
 */
using System.IO;
using System.Text.Json.Serialization;
using CommonLibrary.Models;

namespace Updater.Models
{
    public class Settings: BaseSettings
    {
        public string LogFilePath => Path.Combine(Path.GetTempPath(), $"{DealerID}{Version}UpdaterLog.log");
        public string Mutex { get; set; }
        [JsonIgnore]
        public string TempFolder
        {
            get
            {
                var path = Path.Combine(Path.GetTempPath(), $"{ProductName} Updater");
                // Each read creates the directory if missing, so callers can write to the returned
                // path immediately.
                Directory.CreateDirectory(path);
                return path;
            }
        }       
        [JsonIgnore]
        public string ModulesFolder
        {
            get
            {
                var path = Path.Combine(TempFolder, "Modules");
                Directory.CreateDirectory(path);
                return path;
            }            
        }
        [JsonIgnore]
        public string ReleaseNotesFilePath => Path.Combine(TempFolder, "releaseNotes.txt");        
        /// <summary>
        /// A null ProductName becomes empty through ?.; for example "My App" with version "1.2"
        /// gives "My_App_1.2_Updater.exe".
        /// </summary>
        [JsonIgnore]
        public string TempExeName => ProductName?.Replace(" ", "_") + "_" + Version + "_Updater.exe";
    }
}
