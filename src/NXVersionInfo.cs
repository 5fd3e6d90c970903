/*
 * Describes the server's version manifest: a Version root holding a Launcher element with file
 * name and version, and a Client element with current and backup versions plus repeated Patch
 * entries carrying hash, file name, version and size. GetPatches hands back the client's patch
 * list ordered by version.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using RalleRa.Libs;
using System.Net.Http;

namespace RalleRa
{
    #region NXVersionInfo
    public class NXLauncher
    {
        [XmlAttribute("FileName")] public string FileName { get; set; }
        [XmlAttribute("Version")] public string Version { get; set; }
    }

    public class NXClient
    {
        [XmlAttribute("Version")] public int Version { get; set; }
        [XmlAttribute("BackupVersion")] public int BackupVersion { get; set; }
        [XmlElement("Patch")] public List<NXPatch> Patch { get; set; }
    }

    /// <summary>
    /// Separate from the NXPatch type nested in NXPatchVersionInfo; inside that class the name
    /// refers to the nested type.
    /// </summary>
    public class NXPatch
    {
        [XmlAttribute("Hash")] public string Hash { get; set; }
        [XmlAttribute("FileName")] public string FileName { get; set; }
        [XmlAttribute("Version")] public int Version { get; set; }
        [XmlAttribute("FileSize")] public long FileSize { get; set; }
    }

    [XmlRoot("Version")]
    public class NXVersionInfo
    {
        [XmlElement("Launcher")] public NXLauncher Launcher { get; set; }
        [XmlElement("Client")] public NXClient Client { get; set; }

        public List<NXPatch> GetPatches()
        {
            // A manifest without a Client element yields null rather than an empty list.
            if (Client == null) return null;

            // Sorts in place, so the Client object itself is reordered, e.g. versions 3, 1, 2
            // become 1, 2, 3.
            Client.Patch.Sort((a, b) => a.Version.CompareTo(b.Version));

            return Client.Patch;
        }
    }
    #endregion
}
