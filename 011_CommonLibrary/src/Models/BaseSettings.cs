/*
 * Holds product, server and UI text settings bound through Newtonsoft.Json, plus two computed
 * registry paths marked JsonIgnore so they are left out of JSON.
 */
using Newtonsoft.Json;

namespace CommonLibrary.Models
{
    public class BaseSettings
    {
        
        /// <summary>
        /// Together with Version, builds the temp updater file name in DownloadHelper and the
        /// registry path in MainRegKey.
        /// </summary>
        public string ProductName { get; set; }
        public string ProductCaption { get; set; }
        public string DealerID { get; set; }
        public string LicenseAgreementPath { get; set; }
        public string Version { get; set; }
        public string CompanyName { get; set; }

        /// <summary>
        /// LinkGeneratorKey, ApiPublicUrl and ServerContainer are passed to
        /// WebService.GenerateTempLinkAsync to obtain a download link.
        /// </summary>
        public string LinkGeneratorKey { get; set; }
        public string ApiPublicUrl { get; set; }

        public string IsInsideOfficeUrl { get; set; }
        public string IsInsideOfficeControlValue { get; set; }
        /// <summary>
        /// Fetched directly by DownloadHelper.DownloadLatestExe.
        /// </summary>
        public string UpdateUrl { get; set; }

        public string ServerContainer { get; set; }

        public string ManifestFileLocation { get; set; }

        public string ManifestFileName { get; set; }

        /// <summary>
        /// Used both as the remote path for the generated link and as the module's FullPath, which
        /// ProcessService sets as the file to run.
        /// </summary>
        public string InstallFileLocation { get; set; }

        public string InstallFileName { get; set; }
        public string ExeName { get; set; }
        public string ExeType { get; set; }

        public string AddEventApiKey { get; set; }


        public string ReadyToUpdateText { get; set; }
        public string CurrentVersionText { get; set; }
        public string UpdateVersionText { get; set; }
        public string LastUpdateText { get; set; }

        public string ReleaseNotesText { get; set; }

        public string FreeSpaceWarningText { get; set; }

        public string SloganText { get; set; }
        public string InitializationText { get; set; }
        public string CloseTunerText { get; set; }
        public string DownloadingText { get; set; }
        public string HashesDontMatchText { get; set; }
        public string FailedText { get; set; }
        public string SeeLogsText { get; set; }
        public string RestartText { get; set; }

        public string UpdateButtonText { get; set; }
        public string CancelButtonText { get; set; }
        public string UpdatingText { get; set; }
        public string PreparingEnvironmentText { get; set; }
        public string UpdatingModuleText { get; set; }
        public string UpdateNotExistsText { get; set; }

        /// <summary>
        /// CompanyName "C", ProductName "P" and Version "1.2" give SOFTWARE\C\P 1.2. A null part
        /// concatenates as empty text.
        /// </summary>
        [JsonIgnore]
        public string MainRegKey { get {
                return @"SOFTWARE\" + CompanyName + @"\" + ProductName + " " + Version;
            } 
        }

        /// <summary>
        /// Returns the same path as MainRegKey.
        /// </summary>
        [JsonIgnore]
        public string ComponentsRegKey
        {
            get
            {
                return MainRegKey ?? "";
            }
        }
    }
}
