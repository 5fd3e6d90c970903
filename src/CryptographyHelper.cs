using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace RalleRa
{
    /// <summary>
    /// AES for the files the launcher keeps to itself (PatchInfo.dat). Key and IV texts of any
    /// length are turned into a 256-bit key and a 128-bit IV.
    /// </summary>
    public static class CryptographyHelper
    {
        public const string SECRET_KEY = "RalleRa.Launcher.PatchInfo.Key";
        public const string AES_IV = "RalleRa.Launcher.PatchInfo.IV";

        private static Aes CreateAes(string key, string iv)
        {
            var aes = Aes.Create();
            aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(key));
            aes.IV = MD5.HashData(Encoding.UTF8.GetBytes(iv));
            return aes;
        }

        public static byte[] Encrypt(byte[] data, string key, string iv)
        {
            using (var aes = CreateAes(key, iv))
            {
                return aes.EncryptCbc(data, aes.IV);
            }
        }

        /// <summary>
        /// Throws CryptographicException when the data was not encrypted with this key and IV.
        /// </summary>
        public static byte[] Decrypt(byte[] data, string key, string iv)
        {
            using (var aes = CreateAes(key, iv))
            {
                return aes.DecryptCbc(data, aes.IV);
            }
        }
    }
}
