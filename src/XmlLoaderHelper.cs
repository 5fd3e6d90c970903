using System;
using System.IO;
using System.Xml.Serialization;

namespace RalleRa
{
    /// <summary>
    /// Loads and saves objects as XML through XmlSerializer, plainly or AES-encrypted with the
    /// given key and IV. A load gives default(T) when the file is missing or unreadable; a save
    /// reports failure as false.
    /// </summary>
    public static class XmlLoaderHelper
    {
        public static T LoadXML<T>(string path) => path.FileExists() ? Load<T>(() => File.ReadAllBytes(path)) : default(T);

        public static T LoadXML<T>(string path, string key, string iv) => path.FileExists() ? Load<T>(() => CryptographyHelper.Decrypt(File.ReadAllBytes(path), key, iv)) : default(T);

        /// <summary>
        /// byteData is the encrypted XML as Base64 text.
        /// </summary>
        public static T LoadByteData<T>(string byteData, string key, string iv) => Load<T>(() => CryptographyHelper.Decrypt(Convert.FromBase64String(byteData), key, iv));

        public static bool SaveXML<T>(string path, T data, string key, string iv) => SaveData(path, data, key, iv);

        public static bool SaveData<T>(string path, T data) => Save(path, () => Serialize(data));

        /// <summary>
        /// Saves beside path with its extension changed to extension.
        /// </summary>
        public static bool SaveData<T>(string path, string extension, T data) => SaveData(Path.ChangeExtension(path, extension), data);

        public static bool SaveData<T>(string path, T data, string key, string iv) => Save(path, () => CryptographyHelper.Encrypt(Serialize(data), key, iv));

        private static T Load<T>(Func<byte[]> read)
        {
            try
            {
                return Deserialize<T>(read());
            }
            catch (Exception)
            {
                return default(T);
            }
        }

        private static bool Save(string path, Func<byte[]> write)
        {
            try
            {
                File.WriteAllBytes(path, write());
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private static T Deserialize<T>(byte[] xml)
        {
            using (var stream = new MemoryStream(xml))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
            }
        }

        private static byte[] Serialize<T>(T data)
        {
            using (var stream = new MemoryStream())
            {
                new XmlSerializer(typeof(T)).Serialize(stream, data);
                return stream.ToArray();
            }
        }
    }
}
