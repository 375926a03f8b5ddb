/*
 * Formats byte counts for display and gets file hashes from MD5Checker.
 */
using System;
using CommonLibrary.Services;

namespace ValvoNia.Utils
{
    public static class Common
    {
        private static readonly string[] Units = { "B", "KB", "MB", "GB", "TB" };

        /// <summary>
        /// A size for people to read, e.g. 1536 gives "1.5 KB".
        /// </summary>
        public static string BytesToString(long byteCount)
        {
            double size = byteCount;
            int unit = 0;
            // Stops at TB, so 2048 TB stays "2048 TB"; a negative count stays in B.
            for (; size >= 1024 && unit < Units.Length - 1; unit++)
            {
                size /= 1024;
            }
            // The number is turned into text with the current culture's decimal separator.
            return Math.Round(size, 1) + " " + Units[unit];
        }

        public static string CalculateMD5(string filePath)
        {
            return MD5Checker.GetHash(filePath);
        }
    }
}
