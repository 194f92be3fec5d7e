/*
 * Turns strings into Base64 text and back with a symmetric cipher whose key and IV are derived
 * with PBKDF2 from fixed inputs on every call, so encryption and decryption arrive at the same
 * values. The default path encrypts UTF-8 text with AES-256 in CBC mode and prepends an
 * HMAC-SHA256 tag over the ciphertext, keyed with the AES key. Decryption checks that tag first
 * and returns an empty string on a mismatch or an error. The legacy path uses Rijndael with a
 * 256-bit block and puts one block of random bytes before the text instead of a tag.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Brareza.NS.Utilities
{
    public class BasicCrypto
    {

        /// <summary>
        /// Null and empty input come back unchanged. When legacy is not passed, the tagged AES
        /// format is written, and WebInstallDecrypt can read that only with the same flag.
        /// </summary>
        internal static string WebInstallEncrypt(string value, bool legacy = false)
        {
            if (string.IsNullOrEmpty(value))
                return value;

            if (!legacy)
                return WebInstallEncryptImpl(value);

            using (SymmetricAlgorithm algo = CreateAlgorithm())
            {
                using (ICryptoTransform transform = algo.CreateEncryptor())
                {
                    using (MemoryStream ms = new MemoryStream())
                    {
                        using (CryptoStream cs = new CryptoStream(ms, transform, CryptoStreamMode.Write))
                        {
                            using (StreamWriter sw = new StreamWriter(cs, Encoding.UTF8))
                            {
                                // We generate random 256bits =32 bytes data
                                // key and iv byte length fill with the random numbers
                                RandomNumberGenerator uRandom = RandomNumberGenerator.Create();
                                // These 32 bytes fill exactly one 32-byte Rijndael block. Because
                                // CBC chains each block into the next, the ciphertext that follows
                                // differs between calls even for the same text.
                                byte[] randomBytes = new byte[32];
                                uRandom.GetBytes(randomBytes);
                                // We append both key and iv to encrypted stream
                                // as garbage at the begining
                                cs.Write(randomBytes, 0, randomBytes.Length);
                                sw.Write(value);
                                sw.Flush();
                                // FlushFinalBlock pads and writes the last block; reading ms
                                // before this would lose the end of the text.
                                cs.FlushFinalBlock();
                                return Convert.ToBase64String(ms.ToArray());
                            }
                        }
                    }
                }
            }
        }

        internal static string WebInstallDecrypt(string value, bool legacy = false)
        {

            if (string.IsNullOrEmpty(value))
                return value;
            // Decoding runs before the legacy check, so input that is not valid Base64 throws
            // FormatException here on both paths. This happens outside the catch in
            // WebInstallDecryptImpl.
            byte[] encryptedData = Convert.FromBase64String(value);

            if (!legacy)
                return WebInstallDecryptImpl(value);

            using (SymmetricAlgorithm algo = CreateAlgorithm())
            {
                using (ICryptoTransform transform = algo.CreateDecryptor())
                {
                    using (MemoryStream ms = new MemoryStream(encryptedData))
                    {
                        using (CryptoStream cs = new CryptoStream(ms, transform, CryptoStreamMode.Read))
                        {
                            using (StreamReader sw = new StreamReader(cs, Encoding.UTF8))
                            {
                                // Remove above appended 16+16 bytes, which represents
                                // the key and the iv. We remove this data in order to have
                                // sucesful data decryption
                                byte[] removeKeyAndIV = new byte[32];
                                // The StreamReader has not read yet, so after these 32 bytes it
                                // starts at the text itself.
                                cs.Read(removeKeyAndIV, 0, 32);
                                return sw.ReadToEnd();
                            }
                        }
                    }
                }
            }
        }

        static SymmetricAlgorithm CreateAlgorithm()
        {
            SymmetricAlgorithm algo = SymmetricAlgorithm.Create("Rijndael");
            algo.KeySize = 256;
            algo.BlockSize = 256;
            algo.Mode = CipherMode.CBC;
            algo.Padding = PaddingMode.PKCS7;
            // The raw key and iv data
            Guid rawKey = new Guid("00000000-0000-0000-0000-000000000000");
            Guid rawIV = new Guid("00000000-0000-0000-0000-000000000000");
            // The iteration number must be between 100 and 500
            int iterationNum = 100;

            DeriveBytes keyGen = new Rfc2898DeriveBytes(rawKey.ToByteArray(), rawIV.ToByteArray(), iterationNum);
            // Key and IV come from one PBKDF2 stream in this order: the first 256 / 8 = 32 bytes
            // become the key and the next 32 bytes the IV. Swapping the two calls would swap their
            // values.
            algo.Key = keyGen.GetBytes(algo.KeySize / 8);
            algo.IV = keyGen.GetBytes(algo.BlockSize / 8);
            return algo;
        }

        static string WebInstallEncryptImpl(string value)
        {
            if (string.IsNullOrEmpty(value))
                return value;

            using (SymmetricAlgorithm algo = CreateWebInstallEncryptionAlgorithm())
            {
                using (ICryptoTransform transform = algo.CreateEncryptor())
                {
                    using (MemoryStream ms = new MemoryStream())
                    {
                        using (CryptoStream cs = new CryptoStream(ms, transform, CryptoStreamMode.Write))
                        {
                            using (StreamWriter sw = new StreamWriter(cs, Encoding.UTF8))
                            {
                                sw.Write(value);
                                sw.Flush();
                                cs.FlushFinalBlock();
                                var encBytes = ms.ToArray();
                                // The tag covers the whole ciphertext, including the padded final
                                // block, and its 32 bytes go first. For example, 10 encoded bytes
                                // pad to one 16-byte block, giving 32 + 16 = 48 bytes, or 64
                                // Base64 characters.
                                using (var hmac = new Alvovio.Installation.PlatformInterface.Utils.HMACSHA256FIPS(algo.Key))
                                {
                                    var hmacBytes = hmac.ComputeHash(encBytes);
                                    encBytes = hmacBytes.Concat(encBytes).ToArray();
                                }
                                return Convert.ToBase64String(encBytes);
                            }
                        }
                    }
                }
            }
        }

        static SymmetricAlgorithm CreateWebInstallEncryptionAlgorithm()
        {
            // These UUIDs & iteration count has to be same
            // as the one at machine service pipe settings module

            SymmetricAlgorithm algo = new AesCryptoServiceProvider();
            algo.KeySize = 256;
            algo.BlockSize = 128;
            algo.Mode = CipherMode.CBC;
            algo.Padding = PaddingMode.PKCS7;
            // The raw key and iv data
            Guid rawKey = new Guid("00000000-0000-0000-0000-000000000000");
            Guid rawIV = new Guid("00000000-0000-0000-0000-000000000000");
            // The iteration number must be between 100 and 500
            int iterationNum = 100;

            DeriveBytes keyGen = new Rfc2898DeriveBytes(rawKey.ToByteArray(), rawIV.ToByteArray(), iterationNum);
            // With a 128-bit block, the IV is the 16 bytes after the 32 key bytes. Both directions
            // build the algorithm here, so key, IV and HMAC key agree on each side.
            algo.Key = keyGen.GetBytes(algo.KeySize / 8);
            algo.IV = keyGen.GetBytes(algo.BlockSize / 8);

            return algo;
        }

        static string WebInstallDecryptImpl(String value)
        {

            if (string.IsNullOrEmpty(value))
                return value;
            try
            {
                byte[] encryptedData = Convert.FromBase64String(value);

                using (SymmetricAlgorithm algo = CreateWebInstallEncryptionAlgorithm())
                {
                    using (var hmac = new Alvovio.Installation.PlatformInterface.Utils.HMACSHA256FIPS(algo.Key))
                    {
                        // Everything after the 32-byte tag is hashed, which is 16 bytes for a
                        // 48-byte input. Input shorter than 32 bytes leaves nothing to hash and
                        // yields a short tag, which TagsEqual rejects by length.
                        var hmacBytes = encryptedData.Skip(32).Take(encryptedData.Length - 32).ToArray();
                        var hmacHolder = hmac.ComputeHash(hmacBytes);
                        if (!TagsEqual(hmacHolder, encryptedData.Take(32).ToArray()))
                            return string.Empty;
                    }

                    // Decryption runs only after the tag matched. A padding error from the
                    // decryptor lands in the catch and also yields an empty string.
                    return DecryptStream(algo, encryptedData.Skip(32).ToArray(), false);
                }
            }
            catch 
            {
                return string.Empty;
            }
        }

        private static bool TagsEqual(byte[] a, byte[] b)
        {
            // Arrays of different length never match. Otherwise every byte pair is XORed into
            // diff, so the loop visits all bytes instead of stopping at the first difference, and
            // diff stays 0 only when all pairs are equal.
            if (a.Length != b.Length)
                return false;
            int diff = 0;
            for (int i = 0; i < a.Length; i++)
                diff |= a[i] ^ b[i];
            return diff == 0;
        }

        static string DecryptStream(SymmetricAlgorithm algo, byte[] encryptedData, bool bExpectedHMACHolder = false)
        {
            using (ICryptoTransform transform = algo.CreateDecryptor())
            {
                using (MemoryStream ms = new MemoryStream(encryptedData))
                {
                    using (CryptoStream cs = new CryptoStream(ms, transform, CryptoStreamMode.Read))
                    {
                        using (StreamReader sw = new StreamReader(cs, Encoding.UTF8))
                        {
                            if (bExpectedHMACHolder)
                            {
                                // Remove above appended 32 bytes, which represents
                                // anticipation for storing HMAC holder
                                byte[] hh = new byte[32];
                                cs.Read(hh, 0, 32);
                            }

                            return sw.ReadToEnd();
                        }
                    }
                }
            }
        }
    }
}
