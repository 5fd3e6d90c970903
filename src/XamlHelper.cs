using System.IO;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media;
using System.Xml;

namespace RalleRa
{
    class XamlHelper
    {
        /// <summary>
        /// Visual 객체 깊은 복사
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="element"></param>
        /// <returns></returns>
        public static T DeepCopy<T>(T element)
        {
            // The copy round-trips through XAML text. Event handlers and bindings are lost, and a
            // type that XamlWriter cannot serialize throws.
            return (T)XamlReader.Load(new XmlTextReader(new StringReader(XamlWriter.Save(element))));
        }
    }
}
