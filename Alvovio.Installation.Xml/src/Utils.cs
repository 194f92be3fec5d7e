using System;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;

namespace Alvovio.Installation.Xml
{
    /// <summary>
    /// Helpers shared by the listing reader and writer: guid and date text, and the encryption of
    /// readiness check sources.
    /// </summary>
    public static class Utils
    {
        /// <summary>
        /// Product guids that the supersede rules treat specially; the real products' guids are
        /// not known here, so these match only listings written with them.
        /// </summary>
        public static readonly Guid PCAGuid = new Guid("b31736be-ef5a-4993-8c0a-c75a46efd1e7");
        public static readonly Guid SMSGuid = new Guid("ba0790b3-18a9-4b28-b8fa-bd0147b58626");

        public static string FormatGuid(Guid guid)
        {
            return guid.ToString("B").ToUpperInvariant();
        }

        /// <summary>
        /// Dates are stored as DateTime tick counts.
        /// </summary>
        public static DateTime GetDateTime(string ticks)
        {
            return new DateTime(long.Parse(ticks, CultureInfo.InvariantCulture));
        }

        public static string Encrypt(string plainText, string passPhrase, string salt, string hashAlgorithm, int iterations, string initVector, int keySize)
        {
            byte[] data = Encoding.UTF8.GetBytes(plainText);
            using (ICryptoTransform encryptor = CreateTransform(passPhrase, salt, hashAlgorithm, iterations, initVector, keySize, true))
                return Convert.ToBase64String(encryptor.TransformFinalBlock(data, 0, data.Length));
        }

        public static string Decrypt(string cipherText, string passPhrase, string salt, string hashAlgorithm, int iterations, string initVector, int keySize)
        {
            byte[] data = Convert.FromBase64String(cipherText);
            using (ICryptoTransform decryptor = CreateTransform(passPhrase, salt, hashAlgorithm, iterations, initVector, keySize, false))
                return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(data, 0, data.Length));
        }

        /// <summary>
        /// AES in CBC mode with a key derived from the pass phrase and salt.
        /// </summary>
        private static ICryptoTransform CreateTransform(string passPhrase, string salt, string hashAlgorithm, int iterations, string initVector, int keySize, bool encrypt)
        {
            byte[] key;
            using (var password = new PasswordDeriveBytes(passPhrase, Encoding.ASCII.GetBytes(salt), hashAlgorithm, iterations))
                key = password.GetBytes(keySize / 8);
            byte[] iv = Encoding.ASCII.GetBytes(initVector);
            using (Aes aes = Aes.Create())
            {
                aes.Mode = CipherMode.CBC;
                return encrypt ? aes.CreateEncryptor(key, iv) : aes.CreateDecryptor(key, iv);
            }
        }
    }
}
