/*
 * Holds one language choice, an integer index and a name, both stored as XML attributes; the
 * parameterless constructor lets XmlSerializer create it.
 */
using System;
using System.Xml.Serialization;


namespace RalleRa
{
    public class GameLanguage
    {
        [XmlAttribute("Index")]
        public int Index { get; set; }

        [XmlAttribute("Language")]
        public string Language { get; set; }

        public GameLanguage() { }

        public GameLanguage(int index, string language)
        {
            Index = index;
            Language = language;
        }
    }
}
