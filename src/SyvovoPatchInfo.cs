/*
 * Adds a second version track for CC data files to the patch description: one newest version with
 * its file name and CRC, plus an array of older versions. GetCCVersionInfos gathers every entry
 * newer than a given version into a list sorted by version, and ConvertCCVersionInfo turns that
 * list into VersionInfo objects.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;


namespace RalleRa
{
    public class CCVersionInfo : BaseVersionInfo
    {
        [XmlAttribute("CCDataFileName")]
        public string CCDataFileName { get; set; }

        [XmlAttribute("CCFileCRC")]
        public string CCFileCRC { get; set; }

        public CCVersionInfo() { }

        public CCVersionInfo(int version, string fileName, string fileCRC)
        {
            Version = version;
            CCDataFileName = fileName;
            CCFileCRC = fileCRC;
        }
    }

    [XmlRoot("PatchInfo")]
    public class CCPatchInfo : PatchInfo
    {
        [XmlElement("CCNewversionInfo")]
        public int CCNewversionInfo { get; set; }

        [XmlElement("CCDataFileName")]
        public string CCDataFileName { get; set; }

        [XmlElement("CCFileCRC")]
        public string CCFileCRC { get; set; }

        [XmlElement("CCOldVersionInfo")]
        public CCVersionInfo[] CCVersionInfos { get; set; }

        public CCPatchInfo() { }

        public CCPatchInfo(NXVersionInfo versionInfo) : base(versionInfo)
        {
        }

        /// <summary>
        /// Searches only the older-version array, never CCNewversionInfo. It returns null when the
        /// array is missing and an empty string when no entry has that version.
        /// </summary>
        public string GetCCDataFileName(int version)
        {
            if (CCVersionInfos == null) return null;

            foreach (CCVersionInfo info in CCVersionInfos)
            {
                if (info.Version == version)
                    return info.CCDataFileName;
            }
            return string.Empty;
        }

        /// <summary>
        /// Copies each entry whose Version is above version, including the newest one, and sorts
        /// them ascending: newest 5, older 3 and 4, and version 3 gives [4, 5]. It returns null
        /// when the array is missing, even if a newest version is set.
        /// </summary>
        public List<CCVersionInfo> GetCCVersionInfos(int version = 0)
        {
            if (CCVersionInfos == null) return null;

            List<CCVersionInfo> result = new List<CCVersionInfo>();
            if (CCNewversionInfo > version)
                result.Add(new CCVersionInfo(CCNewversionInfo, CCDataFileName, CCFileCRC));

            foreach (CCVersionInfo info in CCVersionInfos)
            {
                if (info.Version > version)
                    result.Add(new CCVersionInfo(info.Version, info.CCDataFileName, info.CCFileCRC));
            }
            result.Sort((CCVersionInfo a, CCVersionInfo b) => { return a.Version.CompareTo(b.Version); });

            return result;
        }

        /// <summary>
        /// Never returns null: a missing array, or no entry newer than version, gives an empty
        /// list.
        /// </summary>
        public List<VersionInfo> ConvertCCVersionInfo(int version = 0)
        {
            List<VersionInfo> versionInfo = new List<VersionInfo>();
            List<CCVersionInfo> ccInfo = GetCCVersionInfos(version);
            if (ccInfo != null && ccInfo.Count > 0)
            {
                foreach (CCVersionInfo info in ccInfo)
                {
                    versionInfo.Add(new VersionInfo(info.Version, info.CCDataFileName, info.CCFileCRC));
                }
            }
            return versionInfo;
        }
    }
}
