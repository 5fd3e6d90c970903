using System;
using System.IO;
using System.IO.Compression;

namespace RalleRa
{
    public static class ZipArchiveHelper
    {
        /// <summary>
        /// Zips the files of sourceDir that match searchPattern, under their paths relative to
        /// sourceDir; false when zipping fails.
        /// </summary>
        public static bool CreateZIP(string sourceDir, string zipPath, string searchPattern, SearchOption option)
        {
            try
            {
                using (var archive = ZipFile.Open(zipPath, ZipArchiveMode.Create))
                {
                    foreach (var file in Directory.GetFiles(sourceDir, searchPattern, option))
                    {
                        archive.CreateEntryFromFile(file, Path.GetRelativePath(sourceDir, file));
                    }
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
