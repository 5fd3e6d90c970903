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
        public static T LoadXML<T>(string path)
        {
            try
            {
                if (!path.FileExists()) return default(T);
                return Deserialize<T>(File.ReadAllBytes(path));
            }
            catch (Exception)
            {
                return default(T);
            }
        }

        public static T LoadXML<T>(string path, string key, string iv)
        {
            try
            {
                if (!path.FileExists()) return default(T);
                return Deserialize<T>(CryptographyHelper.Decrypt(File.ReadAllBytes(path), key, iv));
            }
            catch (Exception)
            {
                return default(T);
            }
        }

        /// <summary>
        /// byteData is the encrypted XML as Base64 text.
        /// </summary>
        public static T LoadByteData<T>(string byteData, string key, string iv)
        {
            try
            {
                return Deserialize<T>(CryptographyHelper.Decrypt(Convert.FromBase64String(byteData), key, iv));
            }
            catch (Exception)
            {
                return default(T);
            }
        }

        public static bool SaveXML<T>(string path, T data, string key, string iv) => SaveData(path, data, key, iv);

        public static bool SaveData<T>(string path, T data)
        {
            try
            {
                File.WriteAllBytes(path, Serialize(data));
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Saves beside path with its extension changed to extension.
        /// </summary>
        public static bool SaveData<T>(string path, string extension, T data) => SaveData(Path.ChangeExtension(path, extension), data);

        public static bool SaveData<T>(string path, T data, string key, string iv)
        {
            try
            {
                File.WriteAllBytes(path, CryptographyHelper.Encrypt(Serialize(data), key, iv));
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
