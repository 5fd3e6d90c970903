using System;
using System.IO;

namespace RalleRa
{
    public static class DirectoryExtension
    {
        /// <summary>
        /// True also when the folder already exists; a null or invalid path gives false instead of
        /// throwing.
        /// </summary>
        public static bool CreateDirectory(this string path)
        {
            try
            {
                Directory.CreateDirectory(path);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Null or empty counts as missing rather than throwing.
        /// </summary>
        public static bool DirectoryExists(this string path) => !string.IsNullOrEmpty(path) && Directory.Exists(path);

        /// <summary>
        /// Total bytes of the files in path (and below it when recursive); 0 when it is missing.
        /// </summary>
        public static long DirectorySize(string path, bool recursive)
        {
            // Missing path returns 0 before GetFiles, which would throw.
            if (!path.DirectoryExists()) return 0;

            long size = 0;
            var option = recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;
            // Only file lengths are summed; folders add nothing themselves.
            foreach (var file in Directory.GetFiles(path, "*", option))
            {
                size += new FileInfo(file).Length;
            }
            return size;
        }

        /// <summary>
        /// Read-only files are made writable first, since Directory.Delete refuses them.
        /// </summary>
        public static bool DirectoryDelete(string path, bool recursive)
        {
            try
            {
                var option = recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;
                // A missing path throws here and so returns false.
                foreach (var file in Directory.GetFiles(path, "*", option))
                {
                    // Only files are cleared; with recursive false, a folder that still has
                    // subfolders makes Directory.Delete throw, giving false.
                    File.SetAttributes(file, FileAttributes.Normal);
                }
                Directory.Delete(path, recursive);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
