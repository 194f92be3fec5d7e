using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using Microsoft.Win32;

namespace Alvovio.Installation.PlatformInterface
{
    /// <summary>
    /// Moves the server's key management service (KMS) keys to and from a file protected by a password.
    /// </summary>
    public static class KmsHelper
    {
        // Where the server's KMS keeps its keys, their material protected for the local machine.
        private const string KmsRegistryPath = "SOFTWARE\\Brareza\\eXpress\\Notification Server\\KMS";
        private const int SaltLength = 16;
        private const int Iterations = 10000;

        /// <summary>
        /// Writes every KMS key to the file; returns the number of keys written.
        /// </summary>
        public static int ExportKeys(string path, string password)
        {
            var doc = new XmlDocument();
            XmlElement root = (XmlElement)doc.AppendChild(doc.CreateElement("kmsKeys"));
            using (RegistryKey kms = Registry.LocalMachine.OpenSubKey(KmsRegistryPath))
            {
                foreach (string name in kms == null ? new string[0] : kms.GetSubKeyNames())
                {
                    using (RegistryKey rk = kms.OpenSubKey(name))
                    {
                        byte[] protectedKey = rk.GetValue("Key") as byte[];
                        if (protectedKey == null)
                            continue;
                        XmlElement node = doc.CreateElement("key");
                        node.SetAttribute("name", name);
                        node.SetAttribute("algorithm", (string)rk.GetValue("Algorithm"));
                        node.SetAttribute("encryptionLogic", Convert.ToString(rk.GetValue("EncryptionLogic", 0)));
                        node.SetAttribute("iv", Convert.ToBase64String((byte[])rk.GetValue("IV")));
                        node.SetAttribute("key", Convert.ToBase64String(ProtectedData.Unprotect(protectedKey, null, DataProtectionScope.LocalMachine)));
                        root.AppendChild(node);
                    }
                }
            }
            File.WriteAllBytes(path, Encrypt(Encoding.UTF8.GetBytes(doc.OuterXml), password));
            return root.ChildNodes.Count;
        }

        /// <summary>
        /// Stores every key of the file in the KMS, replacing keys of the same name; returns the number of keys stored.
        /// </summary>
        public static int ImportKeys(string path, string password)
        {
            var doc = new XmlDocument();
            doc.LoadXml(Encoding.UTF8.GetString(Decrypt(File.ReadAllBytes(path), password)));
            int count = 0;
            foreach (XmlElement node in doc.SelectNodes("/kmsKeys/key"))
            {
                using (RegistryKey rk = Registry.LocalMachine.CreateSubKey(KmsRegistryPath + "\\" + node.GetAttribute("name")))
                {
                    rk.SetValue("Algorithm", node.GetAttribute("algorithm"));
                    rk.SetValue("EncryptionLogic", int.Parse(node.GetAttribute("encryptionLogic")), RegistryValueKind.DWord);
                    rk.SetValue("IV", Convert.FromBase64String(node.GetAttribute("iv")), RegistryValueKind.Binary);
                    rk.SetValue("Key", ProtectedData.Protect(Convert.FromBase64String(node.GetAttribute("key")), null, DataProtectionScope.LocalMachine), RegistryValueKind.Binary);
                }
                count++;
            }
            return count;
        }

        // File layout: salt, IV, then the AES cipher text under a key derived from the password and salt.
        internal static byte[] Encrypt(byte[] data, string password)
        {
            byte[] salt = new byte[SaltLength];
            using (var rng = RandomNumberGenerator.Create())
                rng.GetBytes(salt);
            using (Aes aes = CreateAes(password, salt))
            using (var stream = new MemoryStream())
            {
                aes.GenerateIV();
                stream.Write(salt, 0, salt.Length);
                stream.Write(aes.IV, 0, aes.IV.Length);
                using (var crypto = new CryptoStream(stream, aes.CreateEncryptor(), CryptoStreamMode.Write))
                    crypto.Write(data, 0, data.Length);
                return stream.ToArray();
            }
        }

        internal static byte[] Decrypt(byte[] data, string password)
        {
            byte[] salt = new byte[SaltLength];
            Array.Copy(data, salt, SaltLength);
            using (Aes aes = CreateAes(password, salt))
            {
                byte[] iv = new byte[aes.BlockSize / 8];
                Array.Copy(data, SaltLength, iv, 0, iv.Length);
                aes.IV = iv;
                int offset = SaltLength + iv.Length;
                using (ICryptoTransform decryptor = aes.CreateDecryptor())
                    return decryptor.TransformFinalBlock(data, offset, data.Length - offset);
            }
        }

        private static Aes CreateAes(string password, byte[] salt)
        {
            Aes aes = Aes.Create();
            using (var derive = new Rfc2898DeriveBytes(password, salt, Iterations))
                aes.Key = derive.GetBytes(32);
            return aes;
        }
    }
}
