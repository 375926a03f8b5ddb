/*
 * Downloads the updater executable from the configured update URL into the temp folder and returns
 * its full path. Any failure is rethrown as a new exception.
 */
using CommonLibrary.Models;
using CommonLibrary.Services;
using System;
using System.IO;
using System.Threading.Tasks;

namespace CommonLibrary.Helpers
{
    public class DownloadHelper
    {
        public static async Task<string> DownloadLatestExe(BaseSettings settings)
        {
            try
            {
                // Spaces become underscores, so ProductName "My App" and Version "2.1" give
                // "My_App_2.1_Updater.exe".
                var exeName = settings.ProductName.Replace(" ", "_") + "_" + settings.Version + "_Updater.exe";

                var exePath = Path.Combine(Path.GetTempPath(), exeName);

                await WebService.DownloadFileWithProgressAsync(settings.UpdateUrl, exePath);

                return exePath;

            }
            catch (Exception e)
            {
                // WebService wraps its last failed attempt, so InnerException carries the
                // underlying error text.
                throw new Exception($"Failed to download latest exe: \n {e.InnerException?.Message}", e);
            }

        }


    }
}
