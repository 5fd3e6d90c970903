/*
 * Describes installers the game needs: an IsInstall flag and an XML list of files, each with
 * registry key details. LoadData returns defaults when nothing is loaded and never writes, while
 * SaveData writes the object back through XmlLoaderHelper. InstallFile stores single values as XML
 * attributes and the sub-key list as repeated elements.
 */
using System.Xml;
using System.Xml.Serialization;

namespace RalleRa
{
    public class InstallFile
    {
        [XmlAttribute("File")] public string File { get; set; } = string.Empty;
        [XmlAttribute("RegBaseKey")] public string RegBaseKey { get; set; } = string.Empty;
        /// <summary>
        /// Serialised as one RegSubKeyList element per sub-key, not as a wrapped array.
        /// </summary>
        [XmlElement("RegSubKeyList")] public string[] RegSubKeyList { get; set; }
        [XmlAttribute("RegValueName")] public string RegValueName { get; set; }

        public InstallFile() { }
        /// <summary>
        /// Leaves the sub-keys and value name null. C# picks this overload for two-argument calls
        /// over the four-argument one, because it needs no omitted optional parameters.
        /// </summary>
        public InstallFile(string file, string baseKey)
        {
            File = file;
            RegBaseKey = baseKey;
        }

        public InstallFile(string file, string baseKey, string[] subKeyList = null, string valueName = null)
        {
            File = file;
            RegBaseKey = baseKey;
            RegSubKeyList = subKeyList;
            RegValueName = valueName;
        }
    }

    [XmlRoot("RootElement")]
    public class RequiredInstallerData
    {
       [XmlElement("IsInstall")] public bool IsInstall { get; set; }
       [XmlElement("InstallFile")] public InstallFile[] InstallFile { get; set; }

        public static RequiredInstallerData LoadData(string path)
        {
            RequiredInstallerData data = XmlLoaderHelper.LoadXML<RequiredInstallerData>(path);
            // The fallback object has IsInstall false and a null InstallFile array, so callers
            // must handle null.
            if (data == null) data = new RequiredInstallerData();

            return data;
        }
        public static bool SaveData(RequiredInstallerData data, string path)
        {
            return XmlLoaderHelper.SaveData(path, data);
        }
    }
}
