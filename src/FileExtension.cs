using System;
using System.IO;

namespace RalleRa
{
    /// <summary>
    /// File helpers used by the patcher, the logger and the scripts. Failures are reported through
    /// the return value rather than thrown.
    /// </summary>
    public static class FileExtension
    {
        private static readonly string[] SizeUnits = { "B", "KB", "MB", "GB", "TB" };

        public static bool FileExists(this string path) => !string.IsNullOrEmpty(path) && File.Exists(path);

        /// <summary>
        /// A missing file counts as deleted; a read-only file is made writable first.
        /// </summary>
        public static bool FileDelete(this string path)
        {
            try
            {
                if (!path.FileExists()) return true;
                File.SetAttributes(path, FileAttributes.Normal);
                File.Delete(path);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static string GetFileName(this string path) => Path.GetFileName(path);
        public static string GetFileNameWithoutExtension(string path) => Path.GetFileNameWithoutExtension(path);
        public static string GetExtension(string path) => Path.GetExtension(path);

        public static bool FileCopy(this string src, string dest, bool overwrite)
        {
            try
            {
                File.Copy(src, dest, overwrite);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Replaces an existing target, so a finished download takes the place of an older file.
        /// </summary>
        public static bool FileRename(string from, string to) => FileMove(from, to);

        public static bool FileMove(string from, string to)
        {
            try
            {
                File.Move(from, to, true);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// The file's length in bytes, 0 when it is missing.
        /// </summary>
        public static long GetFileSize(string path) => path.FileExists() ? new FileInfo(path).Length : 0;

        /// <summary>
        /// Display text of a byte count with two decimals at most, e.g. 1536 gives "1.5 KB".
        /// </summary>
        public static string GetFileSize(double bytes)
        {
            int unit = 0;
            while (Math.Abs(bytes) >= 1024 && unit < SizeUnits.Length - 1)
            {
                bytes /= 1024;
                unit++;
            }
            return $"{bytes:0.##} {SizeUnits[unit]}";
        }

        /// <summary>
        /// Deletes the files in dir last written more than day days ago; false when one could not
        /// be deleted.
        /// </summary>
        public static bool FileDeleteByDay(string dir, int day)
        {
            bool result = true;
            DateTime limit = DateTime.Now.AddDays(-day);
            foreach (var file in Directory.GetFiles(dir))
            {
                if (File.GetLastWriteTime(file) < limit && !file.FileDelete()) result = false;
            }
            return result;
        }

        /// <summary>
        /// Reads the first count bytes (at most 4) as a little-endian number, as the legacy
        /// ver.dat files store their version; 0 when the file cannot be read.
        /// </summary>
        public static uint GetFileBytes(string path, int count)
        {
            try
            {
                byte[] buffer = new byte[4];
                using (var stream = File.OpenRead(path))
                {
                    stream.ReadExactly(buffer, 0, Math.Min(count, 4));
                }
                return BitConverter.ToUInt32(buffer, 0);
            }
            catch (Exception)
            {
                return 0;
            }
        }

        public static bool SetFileBytes(string path, int value)
        {
            try
            {
                File.WriteAllBytes(path, BitConverter.GetBytes(value));
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// True when the file's CRC-32 equals fileCRC, ignoring case and a "0x" prefix.
        /// </summary>
        public static bool IsFileCheckSum(string fileName, string fileCRC)
        {
            string crc = FileCheckHelper.CRCFileCheck(fileName);
            return !string.IsNullOrEmpty(crc) && !string.IsNullOrEmpty(fileCRC)
                && string.Equals(crc, fileCRC.Replace("0x", ""), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The file's text without surrounding white space, empty when it is missing.
        /// </summary>
        public static string FileLoad(string path)
        {
            try
            {
                return path.FileExists() ? File.ReadAllText(path).Trim() : string.Empty;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        public static bool FileSave(string path, int value)
        {
            try
            {
                File.WriteAllText(path, value.ToString());
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
