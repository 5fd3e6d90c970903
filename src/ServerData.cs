/*
 * Holds one server entry read from XML (game type, country, base address and path) and joins base
 * and path into a URL.
 */
namespace RalleRa
{
    public class ServerData : BaseData
    {
        [System.Xml.Serialization.XmlElement("GameType")] public string GameType { get; set; }
        [System.Xml.Serialization.XmlElement("Country")] public string Country { get; set; }
        [System.Xml.Serialization.XmlElement("Base")] public string Base { get; set; }
        [System.Xml.Serialization.XmlElement("Path")] public string Path { get; set; }

        public string GetServerAddress(string url = null)
        {
            if (string.IsNullOrEmpty(url))
            {
                return Base + @"/" + Path;
            }
            return Base + @"/" + url;
        }
    }
}
