using System;
using System.IO;
using ProjectsLib.Common;

namespace ProjectsLib.Model.Cache
{
    public static class CacheCleaner
    {
        /// <summary>
        /// Deletes the projects downloaded by earlier runs (one still open, e.g. in the CAM
        /// program, stays) and makes sure the folder is there for this run's downloads.
        /// </summary>
        public static void CleanCache()
        {
            Directory.CreateDirectory(PublicConstants.CacheFolder);
            foreach (string file in Directory.GetFiles(PublicConstants.CacheFolder))
            {
                try
                {
                    File.Delete(file);
                }
                catch (Exception e)
                {
                    Logger.Log("Cache file kept: " + file + ": " + e.Message);
                }
            }
        }
    }
}
