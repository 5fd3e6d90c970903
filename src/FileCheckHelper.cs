/*
 * Checks files on disk against expected checksums and reports the outcome through callbacks. A
 * single file is checked by CRC32 or SHA-256, comparing hex strings without regard to case. A list
 * of files is checked in order against SHA-256 values, with progress after each match and a stop
 * at the first mismatch or error. The Worker methods start these checks with Task.Run and return
 * at once, so their callbacks run on a thread-pool thread. Two methods return hex strings directly
 * instead.
 */
using NetFwTypeLib;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace RalleRa;

/// <summary> file check </summary>
public static class FileCheckHelper
{
    /// <summary>
    /// Returns before the check finishes. With isSHA256 true, fileCRC holds the expected SHA-256
    /// hex instead of a CRC.
    /// </summary>
    public static void CRCFileCheckWorker(string filePath, string fileCRC, Action onSuccess, Action<string> onFailed, bool isSHA256)
    {
        if(!isSHA256)
        {
            Task.Run(() => { CRCFileCheck(filePath, fileCRC, onSuccess, onFailed); });
        }
        else
        {
            Task.Run(() => { SHA256FileCheck(filePath, fileCRC, onSuccess, onFailed); });
        }
    }

    /// <summary>
    /// A missing file and any exception go to onFailed. A match needs a non-empty expected value.
    /// </summary>
    public static void CRCFileCheck(string filePath, string fileCRC, Action onSuccess, Action<string> onFailed)
    {
        string fileName = filePath.GetFileName();
        if (!filePath.FileExists())
        {
            onFailed?.Invoke($"File Not Find : {fileName}");
            return;
        }

        try
        {
            using (var stream = File.OpenRead(filePath))
            using (var crc32 = new CRC32())
            {
                var hash = crc32.ComputeHash(stream);
                // Bytes become lowercase hex without dashes, e.g. AB 12 CD 34 gives "ab12cd34".
                // Because "0x" is stripped and case is ignored, an expected "0xAB12CD34" matches.
                string crc = BitConverter.ToString(hash).Replace("-", "").ToLower();
                if (!string.IsNullOrEmpty(crc))
                {
                    string calCRC = crc.Replace("0x", ""); // CRC 계산
                    string expectedCRC = fileCRC.Replace("0x", ""); // File CRC 정보

                    if (!string.IsNullOrEmpty(expectedCRC) && string.Equals(calCRC, expectedCRC, StringComparison.OrdinalIgnoreCase))
                    {
                        onSuccess?.Invoke();
                    }
                    else
                    {
                        onFailed?.Invoke($"{expectedCRC} != {calCRC}({hash})");
                    }
                }
            }
        }
        catch (Exception ex)
        {
            onFailed?.Invoke($"Error calculating CRC for file '{filePath}': {ex.Message}");
        }
    }

    /// <summary>
    /// Same computation without callbacks: the lowercase hex CRC, or an empty string when the file
    /// is missing or reading fails.
    /// </summary>
    public static string CRCFileCheck(string filePath)
    {
        if (!filePath.FileExists())
        {
            return string.Empty;
        }

        try
        {
            using (var stream = File.OpenRead(filePath))
            using (var crc32 = new CRC32())
            {
                var hash = crc32.ComputeHash(stream);
                string crc = BitConverter.ToString(hash).Replace("-", "").ToLower();
                if (!string.IsNullOrEmpty(crc))
                {
                    return crc.Replace("0x", "");
                }
            }
        }
        catch (Exception)
        {
        }

        return string.Empty;
    }

    /// <summary>
    /// Starts at the first entry on a thread-pool thread; index is local to that task, so each call
    /// keeps its own count.
    /// </summary>
    public static void HashFileCheckWorker(string path, List<HashData> hashDatas, Action<int> onProgress, Action onSuccess, Action<string> onFailed)
    {
        Task.Run(() =>
        {
            int index = 0;
            SHA256FilesCheck(path, hashDatas, onProgress, onSuccess, onFailed, ref index);
        });
    }

    /// <summary>
    /// Checks hashDatas[index] and on a match calls itself for the next entry, so recursion depth
    /// equals the file count. Example with three matching files: onProgress gets 1, 2 and 3, then
    /// onSuccess runs once. A missing file, a mismatch or an exception calls onFailed and ends the
    /// chain, so later files stay unchecked. An empty list returns with no callback.
    /// </summary>
    public static void SHA256FilesCheck(string path, List<HashData> hashDatas, Action<int> onProgress, Action onSuccess, Action<string> onFailed, ref int index)
    {
        if (hashDatas.Count <= 0)
        {
            return;
        }

        // FilePathName is taken relative to path.
        var dirFileName = path + "\\" + hashDatas[index].FilePathName;
        var fileHash = hashDatas[index].FileHash;

        string fileName = dirFileName.GetFileName();
        if (!dirFileName.FileExists())
        {
            onFailed?.Invoke($"File Not Find : {fileName}");
            return;
        }

        try
        {
            var hash = SHA256CalculateFile(dirFileName);
            if (!string.IsNullOrEmpty(hash))
            {
                // SHA256CalculateFile gives uppercase hex, and the case-insensitive comparison
                // accepts either case; whitespace is trimmed from the expected value only.
                if (!string.IsNullOrEmpty(fileHash) && string.Equals(hash, fileHash.Trim(), StringComparison.OrdinalIgnoreCase))
                {
                    index++;
                    // Reported after the increment: the count of files matched so far.
                    onProgress?.Invoke(index);
                    if (hashDatas.Count <= index)
                    {
                        onSuccess?.Invoke();
                    }
                    else
                    {
                        SHA256FilesCheck(path, hashDatas, onProgress, onSuccess, onFailed, ref index);
                    }
                }
                else
                {
                    onFailed?.Invoke($"{dirFileName} ({hash} != {fileHash})");
                }
            }
        }
        catch (Exception ex)
        {
            onFailed?.Invoke($"Error calculating SHA256 for file '{dirFileName}': {ex.Message}");
        }
    }

    /// <summary>
    /// Uses GetSHA256Hash, so a read error reaches onFailed as a calculation failure rather than as
    /// a mismatch.
    /// </summary>
    public static void SHA256FileCheck(string filePath, string fileHash, Action onSuccess, Action<string> onFailed)
    {
        string fileName = filePath.GetFileName();
        if (!filePath.FileExists())
        {
            onFailed?.Invoke($"File Not Find : {fileName}");
            return;
        }

        try
        {
            var hash = GetSHA256Hash(filePath);
            if (!string.IsNullOrEmpty(hash))
            {
                if (!string.IsNullOrEmpty(fileHash) && string.Equals(hash, fileHash.Trim(), StringComparison.OrdinalIgnoreCase))
                {
                    onSuccess?.Invoke();
                }
                else
                {
                    onFailed?.Invoke($"{filePath} : {hash} != {fileHash}");
                }
            }
            else
            {
                onFailed?.Invoke($"Error calculating SHA256 for file '{filePath}'");
            }
        }
        catch (Exception ex)
        {
            onFailed?.Invoke($"Error calculating SHA256 for file '{filePath}': {ex.Message}");
        }
    }

    /// <summary>
    /// Returns 64 uppercase hex characters. I/O errors are not caught here and propagate to the
    /// caller.
    /// </summary>
    public static string SHA256CalculateFile(string filePath)
    {
        using (var sha256 = System.Security.Cryptography.SHA256.Create())
        using (var stream = File.OpenRead(filePath))
        {
            return BitConverter.ToString(sha256.ComputeHash(stream)).Replace("-", string.Empty);
        }
    }

    /// <summary>
    /// Returns lowercase hex, or an empty string on any error, which SHA256FileCheck reports as a
    /// failure.
    /// </summary>
    public static string GetSHA256Hash(string filePath)
    {
        string res = "";
        try
        {
            using (var stream = File.OpenRead(filePath))
            using (var sha256 = System.Security.Cryptography.SHA256.Create())
            {
                var hash = sha256.ComputeHash(stream);
                StringBuilder builder = new StringBuilder();
                for (int ii = 0; ii < hash.Length; ++ii)
                {
                    // "x2" writes each of the 32 digest bytes as two lowercase hex digits.
                    builder.Append(hash[ii].ToString("x2"));
                }

                res = builder.ToString();
            }
        }
        catch (Exception)
        {
        }

        return res;
    }
}
