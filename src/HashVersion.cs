/*
 * Reads a plain-text list of file names and hashes into memory. The file starts with a count line,
 * followed by that many pairs of lines, name then hash, and each pair becomes a HashData. The
 * constructor loads at once, and read errors are shown to the user in a message box instead of
 * being thrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;

namespace RalleRa
{
    public class HashData
    {
        public string FileHash = string.Empty;
        public string FilePathName = string.Empty;

        public HashData(string filePathName, string fileHash)
        {
            this.FilePathName = filePathName;
            this.FileHash = fileHash;
        }
    }

    class HashVersion
    {
        public int FileCount;
        public List<HashData> HashDatas = new List<HashData>();

        public HashVersion(string filePath)
        {
            LoadFile(filePath);
        }

        public void LoadFile(string filePath)
        {
            try
            {
                using (StreamReader sr = new StreamReader(filePath))
                {
                    // int.Parse throws on a missing or non-numeric first line. The catch below
                    // then shows the message, leaving FileCount at 0 and the list empty.
                    FileCount = int.Parse(sr.ReadLine());
                    for (int i = 0; i < FileCount; i++)
                    {
                        // At end of file ReadLine returns null, so a short file adds entries with
                        // a null name or hash instead of failing.
                        string fileName = sr.ReadLine();
                        string fileHash = sr.ReadLine();
                        HashDatas.Add(new HashData(fileName, fileHash));
                    }
                }
            }
            catch (Exception ex)
            {
                // Entries added before a failure stay in HashDatas, and FileCount keeps the parsed
                // value, so the list can be partial.
                MessageBox.Show("Error reading Ver.dat file: " + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
