using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using CommonLibrary.Services;
using SendSupportMessage.Model;

namespace SendSupportMessage.Utils
{
    public static class Common
    {
        public static string GetFileName(string filePath)
        {
            return Path.GetFileName(filePath);
        }

        /// <summary>
        /// The size as shown in the attachment list, e.g. "1.5 MB"; "" while the file does not
        /// exist yet (an archive that is still being written).
        /// </summary>
        public static string GetSize(string filePath)
        {
            if (!File.Exists(filePath))
            {
                return "";
            }
            string[] units = { "B", "KB", "MB", "GB", "TB" };
            double size = GetSizeInBytes(filePath);
            int unit = 0;
            for (; size >= 1024 && unit < units.Length - 1; unit++)
            {
                size /= 1024;
            }
            return Math.Round(size, 1) + " " + units[unit];
        }

        public static long GetSizeInBytes(string filePath)
        {
            return File.Exists(filePath) ? new FileInfo(filePath).Length : 0;
        }

        public static string CalculateMD5(string filePath)
        {
            return MD5Checker.GetHash(filePath);
        }

        /// <summary>
        /// Starts the program and completes with its exit code when it ends.
        /// </summary>
        public static Task<int> RunProcessAsync(string fileName, string arguments)
        {
            var completion = new TaskCompletionSource<int>();
            var process = new Process { StartInfo = new ProcessStartInfo(fileName, arguments), EnableRaisingEvents = true };
            process.Exited += (s, e) =>
            {
                completion.SetResult(process.ExitCode);
                process.Dispose();
            };
            process.Start();
            return completion.Task;
        }

        /// <summary>
        /// The file in the temp folder that hands the uploading tasks on to the uploader; its
        /// folder is created when missing.
        /// </summary>
        public static string GetUploadingTaskTempFilePath()
        {
            string folder = Path.Combine(Path.GetTempPath(), PublicConstants.SendSupportMessage_TEMP_FOLDER);
            Directory.CreateDirectory(folder);
            return Path.Combine(folder, PublicConstants.UPLOAD_FILE_LIST_FILENAME);
        }
    }
}
