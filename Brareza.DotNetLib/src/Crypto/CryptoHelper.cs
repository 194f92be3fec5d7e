using System;
using System.Text;
using System.Security.Cryptography;
using System.IO;

namespace Brareza.DotNetLib.Crypto
{
    /// <summary>
    /// Provides a set of Crypto functionalities not available by the .NET Framework now.
    /// </summary>
    [Obsolete("This class is obsolete and will be removed in a future release. Used internally by TM to provide backward compatibility with legacy (pre 8.0) clients.")]
    internal static class CryptoHelper
    {
        /// <summary>
        /// Encrypts a string by using the provided key and initialization vector (IV), and returns
        /// the encrypted data as a Base64 encoded String
        /// </summary>
        /// <param name="data">The string of data to be encrypted.</param>
        /// <param name="key">The triple DES key</param>
        /// <param name="IV">The initialization vector (IV) for the Triple DES algorithm.</param>
        /// <returns>A Base64 encoded string of the encrypted data</returns>
        /// <remarks>
        /// Encrypt with CipherMode.CBC with PaddingMode.PKCS7
        /// </remarks>
        /// <example>This sample code shows how to use this function.
        /// C#
        /// <code>
        ///     string enc = CryptoHelper.Encrypt3DESBase64("my data", key, IV);
        /// </code>
        /// </example>
        public static string Encrypt3DESBase64(string data, byte[] key, byte[] IV)
        {
            string ret = String.Empty;
            // CBC mode with PKCS7 padding. The key must be 16 or 24 bytes and the IV 8 bytes.
            TripleDESCryptoServiceProvider tdes = new TripleDESCryptoServiceProvider();
            tdes.Mode = CipherMode.CBC;
            tdes.Padding = PaddingMode.PKCS7;

            byte[] bytArray;

            ICryptoTransform iCtrans = tdes.CreateEncryptor(key, IV);
            MemoryStream stream = new MemoryStream();

            using (CryptoStream encStream = new CryptoStream(stream, iCtrans, CryptoStreamMode.Write))
            {
                // Encoded as UTF-16LE, so decryption must decode with Encoding.Unicode. For
                // example, "my data" becomes 14 bytes.
                bytArray = System.Text.Encoding.Unicode.GetBytes(data);
                encStream.Write(bytArray, 0, bytArray.Length);
                // Writes the padded final block, so the output is a multiple of 8 bytes: 14 bytes
                // become 16, which is 24 Base64 characters.
                encStream.FlushFinalBlock();
                // Reset stream position
                stream.Seek(0, SeekOrigin.Begin);
                ret = Convert.ToBase64String(stream.ToArray());
            }

            return ret;
        }
    }
}
