/*
 * Models a patch manifest and turns it into an ordered list of version steps. PatchInfo can be
 * deserialised from a PatchInfo XML document or built from an NXVersionInfo. In the second case
 * its OldVersionInfo array comes from the client's patch entries, and its target and backup
 * versions come from the client element. GetVersionInfos narrows that array, plus an optional
 * entry for the newest version, to the versions above the installed one and no higher than the
 * target, sorted ascending.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace RalleRa
{
    public class NeedPatcherPatch
    {
        [XmlAttribute("PatcherFileTime")] public string PatcherFileTime { get; set; }
        [XmlAttribute("PatcherFileName")] public string PatcherFileName { get; set; }
    }

    public class BaseVersionInfo
    {
        [XmlAttribute("version")] public int Version { get; set; }

    }

    public class VersionInfo : BaseVersionInfo
    {
        [XmlAttribute("PatchDataFileName")] public string FileName { get; set; }
        [XmlAttribute("FileCRC")] public string FileCRC { get; set; }

        /// <summary>
        /// Has no XML mapping attribute, so XmlSerializer treats it as a child element named
        /// FileSize.
        /// </summary>
        public long FileSize { get; set; }
        
        public VersionInfo() { }
        public VersionInfo(int version, string fileName, string fileCRC)
        {
            Version = version;
            FileName = fileName;
            FileCRC = fileCRC;
        }

        public VersionInfo(int version, string fileName, string fileCRC, long fileSize)
        {
            Version = version;
            FileName = fileName;
            FileCRC = fileCRC;
            FileSize = fileSize;
        }
    }

    [XmlRoot("PatchInfo")]
    public class PatchInfo
    {
        [XmlElement("NewversionInfo")] public int NewVersionInfo { get; set; }
        [XmlElement("NeedPatcherPatch")] public NeedPatcherPatch NeedPatcherPatch { get; set; }
        [XmlArray("ModifiedPackFileList")] public string[] ModifiedPackFileList { get; set; }
        [XmlElement("PatchDataFileName")] public string PatchDataFileName { get; set; }
        [XmlElement("FileCRC")] public string FileCRC { get; set; }
        [XmlElement("PatchDataServerAddress")] public string PatchDataServerAddress { get; set; }
        [XmlElement("FullVersionPatchDataServerAddress")] public string FullVersionPatchDataServerAddress { get; set; }
        [XmlArray("DeleteFolderList")] public string[] DeleteFolderList { get; set; }
        [XmlElement("OldVersionInfo")] public VersionInfo[] VersionInfos { get; set; }

        /// <summary>
        /// Starts at -1; the NXVersionInfo constructor overwrites it with the client's backup
        /// version.
        /// </summary>
        public int BackupVersion { get; set; } = -1;

        public PatchInfo() { }

        public PatchInfo(NXVersionInfo versionInfo)
        {
            // Reads versionInfo.Launcher and versionInfo.Client without null checks, so both must
            // be present; only the conversion call tolerates a missing Client.
            VersionInfos = ConvertNXVersionInfo(versionInfo).ToArray();

            NeedPatcherPatch = new NeedPatcherPatch();
            NeedPatcherPatch.PatcherFileName = versionInfo.Launcher.FileName;
            NeedPatcherPatch.PatcherFileTime = versionInfo.Launcher.Version;

            NewVersionInfo = versionInfo.Client.Version;
            BackupVersion = versionInfo.Client.BackupVersion;
        }

        /// <summary>
        /// Returns null when there is no array but an empty string when no entry matches, so
        /// callers must check for both.
        /// </summary>
        public string GetPatchDataFileName(int version)
        {
            if (VersionInfos == null) return null;
            foreach(var data in VersionInfos)
            {
                if (data.Version == version)
                    return data.FileName;
            }

            return string.Empty;
        }

        public List<VersionInfo> GetVersionInfos(int version = 0)
        {
            if (VersionInfos == null) return null;
            List<VersionInfo> result = new List<VersionInfo>();

            // Adds an entry for the newest version's own patch file when a name and CRC are set
            // and it is above the installed version. For example, installed 5 and NewVersionInfo 8
            // add an entry for 8. If the array also lists 8, both entries appear.
            if (!string.IsNullOrEmpty(PatchDataFileName) && !string.IsNullOrEmpty(FileCRC) && NewVersionInfo > version )
            {
                result.Add(new VersionInfo(NewVersionInfo, PatchDataFileName, FileCRC));
            }

            foreach(VersionInfo versionInfo in VersionInfos)
            {
                // Keeps versions greater than the installed one and up to the target, e.g.
                // installed 5, target 8 and array 4 to 9 keep 6, 7 and 8.
                if (NewVersionInfo >= versionInfo.Version && versionInfo.Version > version)
                {
                    // Copies each entry, so the sort and callers work on new objects, not on the
                    // stored array's.
                    result.Add(new VersionInfo(versionInfo.Version, versionInfo.FileName, versionInfo.FileCRC, versionInfo.FileSize));
                }
            }

            result.Sort((a, b) => a.Version.CompareTo(b.Version));

            return result;
        }

        public static List<VersionInfo> ConvertNXVersionInfo(NXVersionInfo versionInfo)
        {
            List<VersionInfo> result = new List<VersionInfo>();
            // A missing Client or Patch list gives an empty list, never null.
            if (versionInfo.Client != null && versionInfo.Client.Patch != null && versionInfo.Client.Patch.Count > 0)
            {
                foreach (NXPatch patch in versionInfo.Client.Patch)
                    result.Add(new VersionInfo(patch.Version, patch.FileName, patch.Hash, patch.FileSize));
            }

            return result;
        }
    }
}
