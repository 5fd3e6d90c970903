/*
 * Reads and writes the client's patch version file, an XML document whose Patch element carries
 * the version as an attribute. Load deserialises it through XmlLoaderHelper, while Save writes the
 * same shape by hand as three text lines. The element names in Save must therefore match the
 * XmlRoot and XmlElement names here.
 */
using RalleRa.Libs;
using System;
using System.Xml.Serialization;

namespace RalleRa
{
    [XmlRoot("Version")]
    public class NXPatchVersionInfo
    {
        [XmlElement("Patch")] public NXPatch nXPatch;

        /// <summary>
        /// Throws NullReferenceException when the loaded document had no Patch element.
        /// </summary>
        [XmlIgnore] public int Version => nXPatch.Version;

        public static NXPatchVersionInfo Load(string path)
        {
            return XmlLoaderHelper.LoadXML<NXPatchVersionInfo>(path);
        }

        public static bool Save(string path, int version)
        {
            try
            {
                // StreamWriter replaces any existing file content.
                using(System.IO.StreamWriter sw = new System.IO.StreamWriter(path))
                {
                    sw.WriteLine($"<Version xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\">");
                    sw.WriteLine($"\t<Patch Version=\"{version}\"/>");
                    sw.WriteLine($"</Version>");
                }
                return true;
            }
            catch(System.IO.IOException e)
            { 
                // Only IOException is caught; other exceptions, such as
                // UnauthorizedAccessException, propagate to the caller.
                System.Console.WriteLine($"Failed to save Client Version file: {version} - {e.Message}");
                return false;
            }
        }

        public class NXPatch
        {
            [XmlAttribute("Version")] public int Version { get; set; }
        }
    }
}
