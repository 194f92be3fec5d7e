using System;
using System.Collections.Generic;
using System.Text;
using System.Security.Cryptography;
using Brareza.NS.Exceptions;
using Brareza.NS.Logging;
using System.IO;
using Brareza.NS.Configuration;
using Brareza.NS.Security.Cryptography;
using Brareza.NS.Serialization;
using System.Security;
using System.Runtime.InteropServices;
using System.Linq;
using Brareza.Common.Collections.Generic;
using Brareza.Profiling.Support;
using System.Runtime;
using System.Runtime.CompilerServices;
using ThreadMD5 = Alvovio.Installation.Logging.ThreadMD5;
using ThreadSHA1 = Alvovio.Installation.Logging.ThreadSHA1;

namespace Brareza.NS.Utilities
{
    /// <summary>
    /// BasicCrypto implemnets basic cryptographic functions
    /// </summary>
    public static class BasicCrypto
    {
        private const string LogCategory = "BasicCrypto";

        private static readonly byte[] ZeroDataDefBlock = Encoding.ASCII.GetBytes(DataSigning.ZeroDataDefBlock);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [TargetedPatchingOptOut("Performance critical")]
        internal static string FromBase64(string encryptedData, string keyName, string legacyKeyName)
        {
            bool _;
            return FromBase64(encryptedData, keyName, legacyKeyName, out _);
        }

        internal static string FromBase64(string encryptedData, string keyName, bool impersonate)
        {
            using (impersonate ? Impersonate.ImpersonateAsSvc() : null)
            {
                return FromBase64(encryptedData, keyName, (string) null);
            }
        }

        internal static string FromBase64(string encryptedData, string keyName, string legacyKeyName, bool impersonate)
        {
            using (impersonate ? Impersonate.ImpersonateAsSvc() : null)
            {
                return FromBase64(encryptedData, keyName, legacyKeyName);
            }
        }

        /// <summary>
        /// Returns a converted string value from encrypted data.
        /// 
        /// <para>First the method tries to decrypt the specified encrypted data using the NS KMS's <paramref name="keyName"/> symmetric key algorithm.</para> 
        /// <para>If this fails, the specified <paramref name="legacyKeyName"/> symmetric key algorithm (if not <see langword="null" /> or empty) is then used, which is less secure if the key has not been updated.</para>
        /// </summary>
        /// <param name="encryptedData">A Base64 string to convert</param>
        /// <param name="keyName">The name of the KMS symmetric key algorithm to use.</param>
        /// <param name="legacyKeyName">The optional name of the KMS legacy symmetric key algorithm to use if <paramref name="keyName"/> fails.</param>
        /// <param name="usedLegacyKey"><see langword="true" /> if the specified <paramref name="legacyKeyName"/> symmetric key algorithm was used to decrypt the <paramref name="encryptedData"/>, otherwise <see langword="false" />.</param>
        /// <returns>The string contents of <paramref name="encryptedData"/></returns>
        internal static string FromBase64(string encryptedData, string keyName, string legacyKeyName, out bool usedLegacyKey)
        {
            if (encryptedData == null)
                throw new ArgumentNullException("encryptedData");
            if (string.IsNullOrEmpty(encryptedData))
            {
                usedLegacyKey = false;
                return encryptedData;
            }
            using (SymmetricKeyInfo.EncryptedData t = new SymmetricKeyInfo.EncryptedData(encryptedData))
            {
                byte[] result;

                try
                {
                    if (TryDecrypt(t, keyName, out result, false))
                    {
                        usedLegacyKey = false;
                        return Encoding.Unicode.GetString(result);
                    }
                }
                catch (System.Collections.Generic.KeyNotFoundException)
                {
                    if (string.IsNullOrEmpty(legacyKeyName))
                        throw;
                }
                catch (CryptographicException)
                {
                    if (string.IsNullOrEmpty(legacyKeyName))
                        throw;
                }
                usedLegacyKey = !string.IsNullOrEmpty(legacyKeyName);
                if (usedLegacyKey && TryDecrypt(t, legacyKeyName, out result, true))
                    return Encoding.Unicode.GetString(result);
            }
            throw new NSComException("Key not found.", ErrorCode.NFYSVR_E_KMS_ENCYRYPTION_KEY_MISSING);
        }

        /// <summary>
        /// Returns true if the encryptedData source can be decrypted using the KMS symmetric key, <paramref name="keyName"/>.
        /// This method returns false if the specified key is missing and <paramref name="throwMissingKey"/> is false, otherwise <see cref="System.Collections.Generic.KeyNotFoundException"/> is thrown. 
        /// </summary>
        /// <param name="t">Encrypted data</param>
        /// <param name="keyName">KMS SymmetricKeyInfo key name.</param>
        /// <param name="result">Decrypted data (or <see langword="null" /> if <paramref name="keyName"/> is not found.)</param>
        /// <param name="throwMissingKey"><see langword="false" /> to return false if <paramref name="keyName"/> is not found, or <see langword="true" /> if this method should throw <see cref="System.Collections.Generic.KeyNotFoundException"/></param>
        /// <returns><see langword="true" /> if the key was found and the encrypted data could be decrypted; otherwise <see langword="false" />.</returns>
        /// <exception cref="System.Collections.Generic.KeyNotFoundException">
        /// Specified <paramref name="keyName"/> was not found and <paramref name="throwMissingKey"/> is <see langword="true" />.
        /// </exception>
        private static bool TryDecrypt(SymmetricKeyInfo.EncryptedData t, string keyName, out byte[] result, bool throwMissingKey = true)
        {
            int dataIndex, dataLength;
            using (SymmetricAlgorithm SymmetricKey = t.GetAlgorithm(keyName, out dataIndex, out dataLength))
            {
                if (SymmetricKey == null)
                {
                    if(throwMissingKey)
                        throw new System.Collections.Generic.KeyNotFoundException(keyName);
                    result = null;
                    return false;
                }
                using (ICryptoTransform decryptor = SymmetricKey.CreateDecryptor())
                {
                    using (MemoryStream msDecrypt = new MemoryStream())
                    {
                        using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Write))
                        {
                            csDecrypt.Write(t.Data, dataIndex, dataLength);                            
                            csDecrypt.FlushFinalBlock();
                            msDecrypt.Seek(0, SeekOrigin.Begin);
                            byte[] plainTextData = msDecrypt.ToArray();

                            bool isZeroSymmetricKeyInfo = plainTextData.Length == ZeroDataDefBlock.Length && plainTextData.SequenceEqual(ZeroDataDefBlock);
                            result = isZeroSymmetricKeyInfo ? EmptyArray<byte>.Instance : plainTextData;
                            return true;
                        }
                    }
                }
            }
        }

        internal static class ProtectedKeyConstants
        {
            /// <summary>
            /// Iteration count tested to take slightly above 5ms.
            /// </summary>
            public const int Rfc2898KeygenIterations = 5013;

            /// <summary>
            /// 32 bytes
            /// </summary>
            public const short KeySizeBytes = 32;
            /// <summary>
            /// 16 bytes
            /// </summary>
            public const short VectorSizeBytes = 16;
            /// <summary>
            /// 16 bytes
            /// </summary>
            public const short SaltSizeBytes = 16;

            /// <summary>
            /// 64 bytes
            /// </summary>
            public const short ProtectedKeySize = KeySizeBytes + VectorSizeBytes + SaltSizeBytes;

            /// <summary>
            /// Non random salt. Since we compute key for salt pregeneration.
            /// </summary>
            public static readonly byte[] Salt = new byte[]
            {
                0x00, 0x01, 0x02, 0x03,
                0x04, 0x05, 0x06, 0x07,
                0x08, 0x09, 0x0a, 0x0b,
                0x0c, 0x0d, 0x0e, 0x0f,
                0x10, 0x11, 0x12, 0x13,
                0x14, 0x15, 0x16, 0x17,
                0x18, 0x19, 0x1a, 0x1b,
                0x1c, 0x1d, 0x1e, 0x1f
            };
        }

        internal static byte[] GenerateProtectedSeededKey(byte[] seed)
        {
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
            {
                //https://stackoverflow.com/questions/7356697/is-pbkdf2-really-that-slow/7356791#7356791
                using (Rfc2898DeriveBytes algorithm = new Rfc2898DeriveBytes(seed, ProtectedKeyConstants.Salt, ProtectedKeyConstants.Rfc2898KeygenIterations))
                {
                    byte[] key = new byte[ProtectedKeyConstants.ProtectedKeySize];
                    // Random data fills the whole block; the key and IV sections are overwritten below.
                    rng.GetBytes(key);
                    algorithm.GetBytes(ProtectedKeyConstants.KeySizeBytes).CopyTo(key, ProtectedKeyConstants.VectorSizeBytes);
                    algorithm.GetBytes(ProtectedKeyConstants.VectorSizeBytes).CopyTo(key, ProtectedKeyConstants.VectorSizeBytes + ProtectedKeyConstants.KeySizeBytes);
                    ProtectedMemory.Protect(key, MemoryProtectionScope.SameProcess);
                    return key;
                }
            }
        }

        internal static byte[] DecryptWithProtectedKey(byte[] encryptedData, byte[] key)
        {
            if (encryptedData == null)
                throw new ArgumentNullException("encryptedData");
            if(key == null || key.Length != ProtectedKeyConstants.ProtectedKeySize)
                throw new ArgumentNullException("key");

            using (ProtectedKeyCriptor symAlgo = new ProtectedKeyCriptor(key))
            {
                return symAlgo.Decrypt(encryptedData);
            }
        }

        internal static byte[] ThreadDecryptWithProtectedKey(byte[] encryptedData, byte[] key)
        {
            if (encryptedData == null)
                throw new ArgumentNullException("encryptedData");
            if(key == null || key.Length != ProtectedKeyConstants.ProtectedKeySize)
                throw new ArgumentNullException("key");

            return ProtectedKeyCriptor.ThreadDecrypt(encryptedData, key);
        }

        internal static byte[] EncryptWithProtectedKey(byte[] data, byte[] key)
        {
            if(data == null)
                throw new ArgumentNullException("data");
            if(key == null || key.Length != ProtectedKeyConstants.ProtectedKeySize)
                throw new ArgumentNullException("key");

            using (ProtectedKeyCriptor symAlgo = new ProtectedKeyCriptor(key))
            {
                return symAlgo.Encrypt(data);
            }
        }

        internal static byte[] ThreadEncryptWithProtectedKey(byte[] data, byte[] key)
        {
            if(data == null)
                throw new ArgumentNullException("data");
            if(key == null || key.Length != ProtectedKeyConstants.ProtectedKeySize)
                throw new ArgumentNullException("key");

            return ProtectedKeyCriptor.ThreadEncrypt(data, key);
        }

        private sealed class ProtectedKeyCriptor : IDisposable
        {
            private readonly bool _local;
            private readonly Aes _algo;
            private readonly byte[] _key = new byte[ProtectedKeyConstants.ProtectedKeySize];

            [ThreadStatic]
            private static ProtectedKeyCriptor _instance;

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            private ProtectedKeyCriptor()
            {
                _algo = SymAes.Get();
                _algo.Mode = CipherMode.CBC;
                _algo.Padding = PaddingMode.PKCS7;
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public ProtectedKeyCriptor(byte[] key) : this()
            {
                _local = true;
                Enkey(key);
            }

            private void Enkey(byte[] key)
            {
                try
                {
                    key.CopyTo(_key, 0);
                    ProtectedMemory.Unprotect(_key, MemoryProtectionScope.SameProcess);

                    byte[] staticKey = new byte[ProtectedKeyConstants.KeySizeBytes];
                    Array.Copy(_key, ProtectedKeyConstants.VectorSizeBytes, staticKey, 0, ProtectedKeyConstants.KeySizeBytes);
                    _algo.Key = staticKey;

                    staticKey = new byte[ProtectedKeyConstants.VectorSizeBytes];
                    Array.Copy(_key, ProtectedKeyConstants.VectorSizeBytes + ProtectedKeyConstants.SaltSizeBytes + ProtectedKeyConstants.VectorSizeBytes, staticKey, 0, ProtectedKeyConstants.VectorSizeBytes);
                    _algo.IV = staticKey;
                }
                finally
                {
                    // Make sure all key data are clear after the algo settings, even on exception.
                    Array.Clear(_key, 0, _key.Length);
                }
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public static byte[] ThreadEncrypt(byte[] data, byte[] key)
            {
                using (ProtectedKeyCriptor cripter = ThreadSetup(key))
                {
                    return cripter.Encrypt(data);
                }
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public static byte[] ThreadDecrypt(byte[] data, byte[] key)
            {
                using (ProtectedKeyCriptor cripter = ThreadSetup(key))
                {
                    return cripter.Decrypt(data);
                }
            }

            private static ProtectedKeyCriptor ThreadSetup(byte[] key)
            {
                ProtectedKeyCriptor cripter = _instance;
                if (cripter == null)
                {
                    cripter = new ProtectedKeyCriptor();
                    _instance = cripter;
                }
                cripter.Enkey(key);
                return cripter;
            }

            public byte[] Encrypt(byte[] data)
            {
                using (ICryptoTransform desEncrypt = _algo.CreateEncryptor())
                {
                    using (MemoryStream msEncrypt = new MemoryStream(data.Length))
                    {
                        using (CryptoStream csEncrypt = new CryptoStream(msEncrypt, desEncrypt, CryptoStreamMode.Write))
                        {
                            csEncrypt.Write(data, 0, data.Length);
                            csEncrypt.FlushFinalBlock();
                            return msEncrypt.ToArray();
                        }
                    }
                }
            }

            public byte[] Decrypt(byte[] data)
            {
                using (ICryptoTransform decryptor = _algo.CreateDecryptor())
                {
                    using (MemoryStream msDecrypt = new MemoryStream(data.Length))
                    {
                        using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Write))
                        {
                            csDecrypt.Write(data, 0, data.Length);
                            csDecrypt.FlushFinalBlock();
                            return msDecrypt.ToArray();
                        }
                    }
                }
            }

            public void Dispose()
            {
                if (_local)
                    _algo.Clear();
                else // Changing size clears algorithm key and IV.
                    _algo.KeySize = 256;
            }
        }

        /// <summary>
        /// The legacy algorithm
        /// </summary>
        /// <returns></returns>
        private static SymmetricAlgorithm CreateLegacyAlgorithm()
        {
            SymmetricAlgorithm symAlgo = SymmetricAlgorithm.Create("Rijndael");
            symAlgo.KeySize = 256;
            symAlgo.BlockSize = 256;
            symAlgo.Mode = System.Security.Cryptography.CipherMode.CBC;
            symAlgo.Padding = PaddingMode.PKCS7;

            Guid keyGuid = new Guid("00000000-0000-0000-0000-0000000000a1");
            Guid saltGuid = new Guid("00000000-0000-0000-0000-0000000000a2");
            DeriveBytes passwordHasher = new Rfc2898DeriveBytes(keyGuid.ToByteArray(), saltGuid.ToByteArray(), 100);
            symAlgo.Key = passwordHasher.GetBytes(symAlgo.KeySize / 8);
            symAlgo.IV = passwordHasher.GetBytes(symAlgo.BlockSize / 8);

            return symAlgo;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        /// <remarks>Never going to be used in FIPS mode. It was like this before, but this need to be re-evalulated 
        /// with AES encryption which are not available.</remarks>
        private static SymmetricAlgorithm CreateWebInstallEncryptionAlgorithm()
        {
            SymmetricAlgorithm symAlgo = SymAes.Get();
            symAlgo.KeySize = 256;
            symAlgo.BlockSize = 128;
            symAlgo.Mode = CipherMode.CBC;
            symAlgo.Padding = PaddingMode.PKCS7;

            Guid keyGuid = new Guid("00000000-0000-0000-0000-0000000000a1");
            Guid saltGuid = new Guid("00000000-0000-0000-0000-0000000000a2");
            DeriveBytes passwordHasher = new Rfc2898DeriveBytes(keyGuid.ToByteArray(), saltGuid.ToByteArray(), 100);
            symAlgo.Key = passwordHasher.GetBytes(symAlgo.KeySize / 8);
            symAlgo.IV = passwordHasher.GetBytes(symAlgo.BlockSize / 8);

            return symAlgo;
        }

        /// <summary>
        /// Encrypts the specified value using rijndael encryption and the provided key
        /// </summary>
        /// <param name="value">String to be encrypted</param>
        /// <param name="RSAEncrypted">RSA enabled?</param>
        /// <returns>Encrypted value as a base 64 encoded string</returns>
        internal static string WebInstallEncrypt( string value, bool RSAEncrypted )
        {
            if ( string.IsNullOrEmpty( value ) )
                return value;

            if ( RSAEncrypted )
                return Convert.ToBase64String( AsymmetricKeyEncryption.EncryptWebData( value ) );

            using ( var aesAlg = CreateWebInstallEncryptionAlgorithm() )
            {

                using ( var encryptor = aesAlg.CreateEncryptor() )
                {
                    using ( var msEncrypt = new MemoryStream() )
                    {
                        using ( var csEncrypt = new CryptoStream( msEncrypt, encryptor, CryptoStreamMode.Write ) )
                        {
                            using ( var swEncrypt = new StreamWriter( csEncrypt, Encoding.UTF8 ) )
                            {
                                swEncrypt.Write( value );
                                swEncrypt.Flush();
                                csEncrypt.FlushFinalBlock();
                               
                                var msEncrypted = msEncrypt.ToArray();

                                using ( HMAC hmac = SymHMAC.Get(aesAlg.Key) )                                // compute HMAC 
                                {
                                    byte[] hash = hmac.ComputeHash( msEncrypted );

                                    //add hash in front
                                    msEncrypted = hash.Concat( msEncrypted ).ToArray();
                                }
                               
                                return Convert.ToBase64String( msEncrypted );
                            }
                        }
                    }
                }
            }
        }

        private static string DecryptStream(SymmetricAlgorithm algo, byte[] encryptedData, bool bExpectedHMACHolder = false  )
        {
            using ( var decryptor = algo.CreateDecryptor() )
            {
                using ( var msDecrypt = new MemoryStream( encryptedData ) )
                {
                    using ( var csDecrypt = new CryptoStream( msDecrypt, decryptor, CryptoStreamMode.Read ) )
                    {
                        using ( var srDecrypt = new StreamReader( csDecrypt, Encoding.UTF8 ) )
                        {
                            if ( bExpectedHMACHolder )                                  
                            {
                                byte[] datarem = new byte[32];
                                csDecrypt.Read( datarem, 0, 32 );                       // remove hash in front
                            }

                            return srDecrypt.ReadToEnd();
                        }
                    }
                }
            }
        }
        internal static string WebInstallDecrypt( string value, bool RSAEncrypted )
        {
            if ( string.IsNullOrEmpty( value ) )
                return value;

            if ( RSAEncrypted )
                return Encoding.UTF8.GetString( AsymmetricKeyEncryption.DecryptWebData( value ) );

            byte[] cipherText;
            try
            {
                cipherText = Convert.FromBase64String(value);
                using (var aesAlg = CreateWebInstallEncryptionAlgorithm())
                {
                    using (HMAC hmac = SymHMAC.Get(aesAlg.Key))                                // compute HMAC 
                    {
                        byte[] dataHashed = cipherText.Skip(32).Take(cipherText.Length - 32).ToArray();
                        byte[] hash = hmac.ComputeHash(dataHashed);
                        if (!hash.SequenceEqual(cipherText.Take(32).ToArray()))
                        {
                            if (Core.FIPSModeEnabled)
                            {
                                throw new NSComException("Invalid hash", ErrorCode.NFYSVR_E_DECRYPTION_FAILS_BAD_HASH);
                            }
                            else
                            {
                                EventLog.ReportWarning("Incoming data is not hashed, call will fail in FIPS compiant mode.", LogCategory);
                            }
                        }                                 
                    }
                    return DecryptStream(aesAlg, cipherText.Skip(32).ToArray());
                }
            }
            catch
            {
                //first try to decrypt using FIPSMode algorythm.
                //if it fails, try rjindael
                //if it fails, try in service context.

                if (Core.FIPSModeEnabled)
                {
                    EventLog.ReportError("Legacy encryption requested in FIPS compliant mode!", LogCategory);
                    throw;
                }

                try
                {
                    using ( SymmetricAlgorithm fallbackSymmetricEncryptionAlgorithm = CreateLegacyAlgorithm() )
                    {
                        cipherText = Convert.FromBase64String( value );
                        return DecryptStream( fallbackSymmetricEncryptionAlgorithm, cipherText, true);
                    }
                }
                catch ( Exception e )
                {
                    EventLog.ReportException( EventLog.SEVERITY_ERROR, "Legacy deryption failed!", e );
                }

                try
                {
                    bool bCurrentImpersonationState;
                    using( Impersonate.ImpersonateAsSvc() )
                    {
                        return DecryptStringFromBase64String( value,
                                                              "NS.Installation.Temp",
                                                              "NS.ConsoleUtil",
                                                              out bCurrentImpersonationState );
                    }
                }
                catch ( Exception e )
                {
                    EventLog.ReportException( EventLog.SEVERITY_ERROR, "Legacy deryption failed!", e );
                }
                throw;
            }
        }

        /// <summary>
        /// Encrypts the specified bytes using the provided secret
        /// </summary>
        /// <param name="data">Data to encrypt</param>
        /// <param name="keyInfo">Encryption secret</param>
        /// <returns>Encrypted version of data</returns>
        public static byte[] Encrypt(byte[] data, SymmetricKeyInfo keyInfo)
        {
            if (data == null)
                throw new ArgumentNullException("data");
            if (keyInfo == null)
                throw new ArgumentNullException("keyInfo");

            if (SerializationContext.IsHashing())
            {
                //When hashing we need a transform of local string, but for Base64(Hash(**)) = Base64(**)    
                //Where applicable code should not attempt to get hashing of encrypted data.
                using (SHA256 hashAlgorithm = SymSHA256.Get())
                {
                    return hashAlgorithm.ComputeHash(data);
                }
            }

            using (SymmetricAlgorithm symmetricAlgorithm = keyInfo.GetAlgorithm()) // KMS factory
            {
                // Let ICryptoTransform manage Dispose
                using (ICryptoTransform symmetricEncryptor = symmetricAlgorithm.CreateEncryptor())
                {
                    // Let CryptoStream manage Dispose
                    using (MemoryStream messageStream = new MemoryStream())
                    {
                        using (CryptoStream encryptingStream = new CryptoStream(messageStream, symmetricEncryptor, CryptoStreamMode.Write))
                        {
                            byte[] input = data.Length == 0 && (keyInfo.EncryptionLogic & SymmetricKeyInfo.SKIEncryptionLogic.kFIPS) != 0 ? ZeroDataDefBlock : data;
                            encryptingStream.Write(input, 0, input.Length);
                            encryptingStream.FlushFinalBlock();
                            messageStream.Seek(0, SeekOrigin.Begin);
                            return keyInfo.SignProtectedBlock(symmetricAlgorithm, messageStream.ToArray());
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Decrypts the specified bytes using the provided secret
        /// </summary>
        /// <param name="encryptedData">Data to decrypt.</param>
        /// <param name="keyInfo">secret</param>
        /// <returns>Decrypted version of encryptedData</returns>		
        public static byte[] Decrypt(byte[] encryptedData, SymmetricKeyInfo keyInfo)
        {
            if (encryptedData == null)
                throw new ArgumentNullException("encryptedData");
            if (keyInfo == null)
                throw new ArgumentNullException("keyInfo");

            int dataLength, dataIndex;
            using (SymmetricAlgorithm symmetricAlgorithm = keyInfo.GetAlgorithm(encryptedData, out dataLength, out dataIndex)) // KMS 
            {
                if (symmetricAlgorithm == null)
                    throw new NSComException("Key not found.", ErrorCode.NFYSVR_E_KMS_ENCYRYPTION_KEY_MISSING);  // Key not found.
                using (ICryptoTransform symmetricDecryptor = symmetricAlgorithm.CreateDecryptor())
                {
                    using (MemoryStream messageStream = new MemoryStream())
                    {
                        using (CryptoStream decryptingStream = new CryptoStream(messageStream, symmetricDecryptor, CryptoStreamMode.Write))
                        {
                            decryptingStream.Write(encryptedData, dataLength, dataIndex);
                            decryptingStream.FlushFinalBlock();
                            messageStream.Seek(0, SeekOrigin.Begin);
                            byte[] plainTextData = messageStream.ToArray();

                            // Empty data encryption issue:
                            bool isZeroSymmetricKeyInfo = plainTextData.Length == ZeroDataDefBlock.Length && plainTextData.SequenceEqual(ZeroDataDefBlock);
                            return isZeroSymmetricKeyInfo ? new byte[0] : plainTextData;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Encrypts the specified data using the provided secret and encodes it into a string
        /// </summary>
        /// <param name="data">Data to encrypt</param>
        /// <param name="keyInfo">Encryption secret</param>
        /// <returns>Encrypted version of data</returns>
        public static string EncryptToBase64String(string data, SymmetricKeyInfo keyInfo)
        {
            if (data == null)
                throw new ArgumentNullException("data");
            if (keyInfo == null)
                throw new ArgumentNullException("keyInfo");
            // KMS factory, null safe
            byte[] encoded = Encoding.Unicode.GetBytes(data);
            byte[] encrypted = Encrypt(encoded, keyInfo);
            return Convert.ToBase64String(encrypted);
        }

        /// <summary>
        /// Encrypts the specified data using the provided secret and encodes it into a string
        /// </summary>
        /// <param name="data">Data to encrypt</param>
        /// <param name="keyInfo">Encryption secret</param>
        /// <returns>Encrypted version of data</returns>
        public static string EncryptToBase64String(byte[] data, SymmetricKeyInfo keyInfo)
        {
            if (data == null)
                throw new ArgumentNullException("data");
            if (keyInfo == null)
                throw new ArgumentNullException("keyInfo");
            byte[] encrypted = Encrypt(data, keyInfo); // KMS factory, null safe
            return Convert.ToBase64String(encrypted);
        }

        /// <summary>
        /// Decodes the specified data encoded into a string and then returns a decrypted string
        /// </summary>
        /// <param name="encryptedData">string of encoded encrypted data to decrypt</param>
        /// <param name="keyInfo">secret</param>
        /// <returns>Decrypted version of data</returns>
        public static string DecryptStringFromBase64String(string encryptedData, SymmetricKeyInfo keyInfo)
        {
            if (encryptedData == null)
                throw new ArgumentNullException("encryptedData");
            if (keyInfo == null)
                throw new ArgumentNullException("keyInfo");

            if (encryptedData.Length == 0)
                return "";
            byte[] encrypted = Convert.FromBase64String(encryptedData);
            byte[] decrypted = Decrypt(encrypted, keyInfo); // KMS factory, null safe
            return Encoding.Unicode.GetString(decrypted);
        }

        /// <summary>
        /// Decodes the specified data encoded into a string using the named key, falling back to the named legacy key
        /// </summary>
        /// <param name="encryptedData">string of encoded encrypted data to decrypt</param>
        /// <param name="keyName">KMS key name</param>
        /// <param name="legacyKeyName">KMS legacy key name</param>
        /// <param name="usedLegacyKey"><see langword="true" /> if the legacy key was used</param>
        /// <returns>Decrypted version of encryptedData</returns>
        public static string DecryptStringFromBase64String(string encryptedData, string keyName, string legacyKeyName, out bool usedLegacyKey)
        {
            usedLegacyKey = false;
            try
            {
                using (SymmetricKeyInfo key = SymmetricKeyManager.GetKey(keyName)) // KMS factory, null safe
                {
                    return DecryptStringFromBase64String(encryptedData, key);
                }
            }
            catch (Brareza.NS.Security.Cryptography.KeyNotFoundException)
            {
            }
            catch (CryptographicException)
            {
            }

            usedLegacyKey = true;
            using (SymmetricKeyInfo key = SymmetricKeyManager.GetKey(legacyKeyName)) // KMS factory, null safe
            {
                return DecryptStringFromBase64String(encryptedData, key);
            }
        }

        /// <summary>
        /// Decodes the specified data encoded into a string and then returns a decrypted string
        /// </summary>
        /// <param name="encryptedData">string of encoded encrypted data to decrypt</param>
        /// <param name="keyInfo">secret</param>
        /// <param name="legacyKeyInfo">secret</param>
        /// <returns>Decrypted version of encryptedData</returns>
        public static string DecryptStringFromBase64String(string encryptedData, SymmetricKeyInfo keyInfo, SymmetricKeyInfo legacyKeyInfo, out bool usedLegacyKey)
        {
            usedLegacyKey = false;
            try
            {
                return DecryptStringFromBase64String(encryptedData, keyInfo);
            }
            catch (CryptographicException)
            {
            }
            usedLegacyKey = true;
            return DecryptStringFromBase64String(encryptedData, legacyKeyInfo);
        }

        /// <summary>
        /// Decrypts the specified bytes using the provided secret
        /// </summary>
        /// <param name="encryptedData">Data to decrypt.</param>
        /// <param name="secret">secret</param>
        /// <returns>Decrypted version of encryptedData</returns>
        [Obsolete("Use the KMS and Decrypt(byte[], SymmetricKeyInfo).")]
        public static byte[] Decrypt(byte[] encryptedData, string secret)
        {
            if (encryptedData == null)
                throw new BrireRenException("The specified encryptedData parameter is null");

            if (secret == null)
                throw new BrireRenException("The specified secret parameter is null");

            Encoding Encoding = Encoding.Unicode;

            return Decrypt(encryptedData, Encoding.GetBytes(secret));
        }

        /// <summary>
        /// Decrypts the specified bytes using the provided symmetric encryption key
        /// </summary>
        /// <param name="encryptedData">Data to decrypt</param>
        /// <param name="secret">secret</param>
        /// <returns>Decrypted version of encryptedData</returns>
        [Obsolete("Use the KMS and Decrypt(byte[], SymmetricKeyInfo).")]
        public static byte[] Decrypt(byte[] encryptedData, byte[] secret)
        {
            if (encryptedData == null)
                throw new BrireRenException("The specified encryptedData parameter is null");

            if (secret == null)
                throw new BrireRenException("The specified secret parameter is null");

            byte[] key = ThreadMD5.ComputeHash(secret);
            byte[] iv = ThreadSHA1.ComputeHash(secret);
            using (RC2CryptoServiceProvider rc2 = new RC2CryptoServiceProvider())
            {
                // change keysize to 40 bits
                rc2.KeySize = 40;
                byte[] BlockCopyKey = new byte[5];//part of the Buffer
                byte[] BlockCopyIV = new byte[8];
                /* Copy 5 bytes (40 bits) into the 
                 * BufferCopy to use as the key. */
                Array.Copy(key, BlockCopyKey, 5);
                /* Copy 8 bytes of the Buffer into the 
                 * BufferCopy to use as the IV. */
                Array.Copy(iv, BlockCopyIV, 8);
                using (ICryptoTransform decryptor = rc2.CreateDecryptor(BlockCopyKey, BlockCopyIV))
                {
                    using (MemoryStream msDecrypt = new MemoryStream())
                    {
                        using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Write))
                        {
                            csDecrypt.Write(encryptedData, 0, encryptedData.Length);
                            csDecrypt.FlushFinalBlock();
                            msDecrypt.Seek(0, SeekOrigin.Begin);
                            return msDecrypt.ToArray();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Encrypts the specified bytes using the provided secret
        /// </summary>
        /// <param name="data">Data to encrypt</param>
        /// <param name="secret">secret</param>
        /// <returns>Encrypted version of data</returns>
        [Obsolete("Use the KMS and Encrypt(byte[], SymmetricKeyInfo).")]
        public static byte[] Encrypt(byte[] data, string secret)
        {
            if (data == null)
                throw new BrireRenException("The specified data parameter is null");

            if (secret == null)
                throw new BrireRenException("The specified secret parameter is null");

            Encoding Encoding = Encoding.Unicode;

            return Encrypt(data, Encoding.GetBytes(secret));
        }

        /// <summary>
        /// Encrypts the specified bytes using the provided symmetric encryption key
        /// </summary>
        /// <param name="data">Data to encrypt</param>
        /// <param name="secret">secret</param>
        /// <returns>Encrypted version of data</returns>
        [Obsolete("Use the KMS and Encrypt(byte[], SymmetricKeyInfo).")]
        public static byte[] Encrypt(byte[] data, byte[] secret)
        {
            if (data == null)
                throw new BrireRenException("The specified data parameter is null");

            if (secret == null)
                throw new BrireRenException("The specified secret parameter is null");

            byte[] key = ThreadMD5.ComputeHash(secret);
            byte[] iv = ThreadSHA1.ComputeHash(secret);
            using (RC2CryptoServiceProvider rc2 = new RC2CryptoServiceProvider())
            {
                // change keysize to 40 bits
                rc2.KeySize = 40;
                byte[] BlockCopyKey = new byte[5];//part of the Buffer
                byte[] BlockCopyIV = new byte[8];
                /* Copy 5 bytes (40 bits) into the 
                 * BufferCopy to use as the key. */
                Array.Copy(key, BlockCopyKey, 5);
                /* Copy 8 bytes of the Buffer into the 
                 * BufferCopy to use as the IV. */
                Array.Copy(iv, BlockCopyIV, 8);
                using (ICryptoTransform encryptor = rc2.CreateEncryptor(BlockCopyKey, BlockCopyIV))
                {
                    using (MemoryStream msEncrypt = new MemoryStream())
                    {
                        using (CryptoStream csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
                        {
                            csEncrypt.Write(data, 0, data.Length);
                            csEncrypt.FlushFinalBlock();
                            msEncrypt.Seek(0, SeekOrigin.Begin);
                            return msEncrypt.ToArray();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Encrypts the specified data using the provided secret and encodes it into a string
        /// </summary>
        /// <param name="data">Data to encrypt</param>
        /// <param name="secret">secret</param>
        /// <returns>Encrypted version of data</returns>
        [Obsolete("Use the KMS and EncryptToBase64String(string, SymmetricKeyInfo).")]
        public static string EncryptToBase64String(string data, string secret)
        {
            if (data == null)
                throw new BrireRenException("The specified data parameter is null");

            if (secret == null)
                throw new BrireRenException("The specified secret parameter is null");
            Encoding Encoding = Encoding.Unicode;

            return Convert.ToBase64String(Encrypt(Encoding.GetBytes(data), Encoding.GetBytes(secret)));
        }

        /// <summary>
        /// Encrypts the specified data using the provided secret and encodes it into a string
        /// </summary>
        /// <param name="data">Data to encrypt</param>
        /// <param name="secret">secret</param>
        /// <returns>Encrypted version of data</returns>
        [Obsolete("Use the KMS and EncryptToBase64String(byte[], SymmetricKeyInfo).")]
        public static string EncryptToBase64String(byte[] data, string secret)
        {
            if (data == null)
                throw new BrireRenException("The specified data parameter is null");

            if (secret == null)
                throw new BrireRenException("The specified secret parameter is null");
            Encoding Encoding = Encoding.Unicode;

            return Convert.ToBase64String(Encrypt(data, Encoding.GetBytes(secret)));
        }

        /// <summary>
        /// Decodes the specified data encoded into a string and then returns a decrypted string
        /// </summary>
        /// <param name="encryptedData">string of encoded encrypted data to decrypt</param>
        /// <param name="secret">secret</param>
        /// <returns>Decrypted version of data</returns>
        [Obsolete("Use the KMS and DecryptStringFromBase64String(string, SymmetricKeyInfo).")]
        public static string DecryptStringFromBase64String(string encryptedData, string secret)
        {
            if (encryptedData != null && encryptedData.Length == 0)
                return "";

            if (encryptedData == null)
                throw new BrireRenException("The specified encryptedData parameter is null");

            if (secret == null)
                throw new BrireRenException("The specified secret parameter is null");
            Encoding Encoding = Encoding.Unicode;

            return Encoding.GetString(Decrypt(Convert.FromBase64String(encryptedData), Encoding.GetBytes(secret)));
        }

        /// <summary>
        /// Decodes the specified data encoded into a string and then returns a decrypted string
        /// </summary>
        /// <param name="encryptedData">string of encoded encrypted data to decrypt</param>
        /// <param name="secret">secret</param>
        /// <returns>Decrypted version of data</returns>
        [Obsolete("Use the KMS and DecryptBytesFromBase64String(string, SymmetricKeyInfo).")]
        public static byte[] DecryptBytesFromBase64String(string encryptedData, string secret)
        {
            if (encryptedData == null)
                throw new BrireRenException("The specified encryptedData parameter is null");

            if (secret == null)
                throw new BrireRenException("The specified secret parameter is null");
            Encoding Encoding = Encoding.Unicode;

            return Decrypt(Convert.FromBase64String(encryptedData), Encoding.GetBytes(secret));
        }

        /// <summary>
        /// Decodes the specified data encoded into a string and then returns a decrypted byte[]
        /// </summary>
        /// <param name="encryptedData">string of encoded encrypted data to decrypt</param>
        /// <param name="keyInfo">secret</param>
        /// <returns>Decrypted version of data</returns>
        public static byte[] DecryptBytesFromBase64String(string encryptedData, SymmetricKeyInfo keyInfo)
        {
            if (encryptedData == null)
                throw new ArgumentNullException("encryptedData");
            if (keyInfo == null)
                throw new ArgumentNullException("keyInfo");

            byte[] encrypted = Convert.FromBase64String(encryptedData);
            return Decrypt(encrypted, keyInfo);
        }

        /// <summary>
        /// Takes the specified data and perfoms the MD5 hashing algorithm on it before returning a secure digest
        /// </summary>
        /// <param name="data">data to be hashed</param>
        /// <returns>MD5 digest of data</returns>
        public static byte[] Hash(byte[] data)
        {
            if (data == null)
                throw new BrireRenException("The specified data parameter is null");

            return ThreadMD5.ComputeHash(data);
        }

        /// <summary>
        /// Takes the specified data and perfoms the SHA256 hashing algorithm on it before returning a secure digest
        /// </summary>
        /// <param name="data">data to be hashed</param>
        /// <returns>SHA256 digest of data</returns>
        public static byte[] HashSHA256(byte[] data)
        {
            if (data == null)
                throw new BrireRenException("The specified data parameter is null");

            using (SHA256 hashAlgorithm = SymSHA256.Get())
            {
                return hashAlgorithm.ComputeHash(data);
            }
        }


        /// <summary>
        /// Takes the specified data and perfoms the SHA256 hashing algorithm on it before returning a secure digest
        /// </summary>
        /// <param name="data">data to be hashed</param>
        /// <returns>SHA256 digest of data</returns>
        public static byte[] HashSHA256(Stream data)
        {
            if (data == null)
                throw new BrireRenException("The specified data parameter is null");

            using (SHA256 hashAlgorithm = SymSHA256.Get())
            {
                return hashAlgorithm.ComputeHash(data);
            }
        }

        /// <summary>
        /// Takes the specified string data and perfoms the SHA256 hashing algorithm on it before returning a secure digest
        /// </summary>
        /// <param name="data">data to be hashed</param>
        /// <returns>SHA256 digest of data</returns>
        public static byte[] HashSHA256(string data)
        {
            if (data == null)
                throw new BrireRenException("The specified data parameter is null");

            return HashSHA256(Encoding.Unicode.GetBytes(data));
        }

        /// <summary>
        /// Takes the specified data and perfoms the SHA256 hashing algorithm on it before returning a base64-encoded secure digest
        /// </summary>
        /// <param name="data">data to be hashed</param>
        /// <returns>SHA256 digest of data as a base-64 encoded string</returns>
        public static string HashSHA256ToBase64String(byte[] data)
        {
            if (data == null)
                throw new BrireRenException("The specified data parameter is null");

            return Convert.ToBase64String(HashSHA256(data));
        }

        /// <summary>
        /// Takes the specified data and perfoms the SHA256 hashing algorithm on it before returning a base64-encoded secure digest
        /// </summary>
        /// <param name="data">data to be hashed</param>
        /// <returns>SHA256 digest of data as a base-64 encoded string</returns>
        public static string HashSHA256ToBase64String(string data)
        {
            if (data == null)
                throw new BrireRenException("The specified data parameter is null");

            return HashSHA256ToBase64String(Encoding.Unicode.GetBytes(data));
        }

        /// <summary>
        /// Takes the specified string data and perfoms the MD5 hashing algorithm on it before returning a secure digest
        /// </summary>
        /// <param name="data">data to be hashed (Unicode String)</param>
        /// <returns>MD5 digest of data</returns>
        public static byte[] Hash(string data)
        {
            if (data == null)
                throw new BrireRenException("The specified data parameter is null");

            return Hash(Encoding.Unicode.GetBytes(data));
        }

        /// <summary>
        /// Takes the specified data and perfoms the MD5 hashing algorithm on it before returning a base64-encoded secure digest
        /// </summary>
        /// <param name="data">data to be hashed</param>
        /// <returns>MD5 digest of data as a base-64 encoded string</returns>
        public static string HashToBase64String(byte[] data)
        {
            if (data == null)
                throw new BrireRenException("The specified data parameter is null");

            return Convert.ToBase64String(Hash(data));
        }

        /// <summary>
        /// Takes the specified data and perfoms the MD5 hashing algorithm on it before returning a base64-encoded secure digest
        /// </summary>
        /// <param name="data">data to be hashed (Unicode encoded)</param>
        /// <returns>MD5 digest of data as a base-64 encoded string</returns>
        public static string HashToBase64String(string data)
        {
            if (data == null)
                throw new BrireRenException("The specified data parameter is null");
            Encoding Encoding = Encoding.Unicode;

            return HashToBase64String(Encoding.GetBytes(data));
        }

        /// <summary>
        /// Generates the appropriate hashing algorithm for the specified string.
        /// </summary>
        /// <param name="hashAlgorithmID">ID of the hashing algorithm as returned by VeltaVex.HashAlgorithm</param>
        /// <returns>The appropriate hashing algorithm. SHA256 by default.</returns>
        public static HashAlgorithm GenerateHashingAlgorithm(string hashAlgorithmID)
        {
            if (string.IsNullOrEmpty(hashAlgorithmID))
            {
                return SymSHA256.Create();
            }
            
            switch (hashAlgorithmID.ToUpperInvariant())
            {
                // NFOrder: Here is always in effect server level FIPS constrain, not client one. 
                case "SHA256":
                    return SymSHA256.Create(); //needed for FIPS; NonFIPSMode algo is not available.

                case "SHA1":
                    return new SHA1CryptoServiceProvider();

                default:
                    return HashAlgorithm.Create(hashAlgorithmID);
            }
        }

        #region Legacey with FIPS issue

        //***************FIPS not compatibile seciton
        /**************
        * As ARCFour is now obsolete, re-implemented this in managed code for legacy use only.
        **************/

        /// <summary>
        /// Encrypts the specified data with the provided secret using the Arc4 algorithm
        /// </summary>
        /// <param name="data">data to be encrypted</param>
        /// <param name="secret">secret (Unicode)</param>
        /// <returns>Encrypted version of data generated from the specified secret</returns>
        [Obsolete("Use the KMS and EncryptToBase64String(string, SymmetricKeyInfo). LegacyEncrypt uses ARCFour, which is weak. If a fixed ARCFour key is still required for legacy reasons, at a mimimum use the KMS to manage the key.")]
        public static String LegacyEncrypt(String data, String secret)
        {
            if ((data == null) || (data.Length == 0))
            {
                return String.Empty;
            }

            byte[] key = CreateARCFourKey(secret);

            ARCFourManaged alg = new ARCFourManaged();

            using (ICryptoTransform enc = alg.CreateEncryptor(key, null))
            {
                byte[] bytesToEncrypt = Encoding.Unicode.GetBytes(data);
                byte[] bytesEncrypted = enc.TransformFinalBlock(bytesToEncrypt, 0, bytesToEncrypt.Length);

                return Convert.ToBase64String(bytesEncrypted);
            }
        }

        /// <summary>
        /// Decrypts the specified data with the provided secret using the Arc4 algorithm
        /// </summary>
        /// <param name="data">data to be encrypted</param>
        /// <param name="secret">secret (Unicode)</param>
        /// <returns>Encrypted version of data generated from the specified secret</returns>
        /// <remarks>Always failed in FIPS mode.</remarks>
        [Obsolete("Use the KMS and DecryptStringFromBase64String(string, SymmetricKeyInfo). LegacyDecrypt uses ARCFour, which is weak. If a fixed ARCFour key is still required for legacy reasons, at a mimimum use the KMS to manage the key.")]
        public static String LegacyDecrypt(String data, String secret)
        {
            if (Core.FIPSModeEnabled)
                throw new NSComException("Legacy encryption called in FIPS mode.", ErrorCode.NFYSVR_E_DECRYPTION_FAILS_BY_CRYPTOERROR);

            if ((data == null) || (data.Length == 0))
            {
                return String.Empty;
            }

            byte[] key = CreateARCFourKey(secret);
            ARCFourManaged alg = new ARCFourManaged();

            using (ICryptoTransform enc = alg.CreateEncryptor(key, null))
            {
                byte[] bytesToDecrypt = Convert.FromBase64String(data);
                byte[] bytesDecrypted = enc.TransformFinalBlock(bytesToDecrypt, 0, bytesToDecrypt.Length);

                return Encoding.Unicode.GetString(bytesDecrypted);
            }
        }

        /// <summary>
        /// Create an Arc4 Key based on the getgiven secret.
        /// </summary>
        /// <param name="secret">secret (Unciode).</param>
        /// <returns></returns>
        internal static byte[] CreateARCFourKey(string secret)
        {
            byte[] salt = new byte[] { 0x00, 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08, 0x09 };
            byte[] byteSecret = Encoding.Unicode.GetBytes(secret);

            using (HashAlgorithm hashAlg = ThreadMD5.Create())
            {
                hashAlg.TransformBlock(salt, 0, salt.Length, salt, 0);
                hashAlg.TransformFinalBlock(byteSecret, 0, byteSecret.Length);
                byte[] sApiKey = hashAlg.Hash;
                byte[] bhmacKey = new byte[16];
                for (int i = 0; i < 5; i++)
                {
                    bhmacKey[i] = sApiKey[i];
                }
                return bhmacKey;
            }
        }


        #endregion



        /// <summary>
        /// Encrypts the specified data string using the DPAPI CryptProtectData protocol and puts it in the SOFTWARE hive of the registry in the location specified.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <param name="registryKey">The registry key.</param>
        /// <param name="registryValue">The registry value.</param>
        public static void CryptProtectDataInRegistry(string data, string registryKey, string registryValue)
        {
            if (data == null)
                throw new ArgumentNullException("data");
            if (registryKey == null)
                throw new ArgumentNullException("registryKey");
            if (registryValue == null)
                throw new ArgumentNullException("registryValue");
            // null-terminated string data
            var byteData = System.Text.Encoding.Unicode.GetBytes(data + '\0');
            // this version of the call only allows the same system to decrypt the entry
            byte[] encryptedData = ProtectedData.Protect(byteData, null, DataProtectionScope.LocalMachine);
            var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(registryKey, true) ??
                      Microsoft.Win32.Registry.LocalMachine.CreateSubKey(registryKey);
            if (key == null)
            {
                throw new BrireRenException("Registry key '" + registryKey + "' can't be accessed.");
            }
            try
            {
                key.SetValue(registryValue, encryptedData);
            }
            finally
            {
                key.Close();
            }
        }

        /// <summary>
        /// Decrypts a blob of data encrypted by the DPAPI CryptProtectData protocol using the registry location specified and returns the raw string value
        /// 
        /// </summary>
        /// <param name="registryKey">The registry key.</param>
        /// <param name="registryValue">The registry value.</param>
        /// <returns></returns>
        /// <exception cref="CryptographicException">If CryptProtectData CRC check failes, the protected data is has been corrupted.</exception>
        public static string CryptUnprotectDataInRegistry(string registryKey, string registryValue)
        {
            if (registryKey == null)
                throw new ArgumentNullException("registryKey");
            if (registryValue == null)
                throw new ArgumentNullException("registryValue");
            using (var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(registryKey, false))
            {
                if (key == null)
                {
                    return "";
                }
                byte[] encryptedData = (byte[]) key.GetValue(registryValue);
			    if (encryptedData == null)
				    return "";
                byte[] data = ProtectedData.Unprotect(encryptedData, null, DataProtectionScope.LocalMachine);

                // null-terminated string data expected
                return System.Text.Encoding.Unicode.GetString(data, 0, data.Length - 2);
            }
            
        }
        /// <summary>
        /// Converts a SecureString to its raw form
        /// </summary>
        /// <param name="str">the secure string to convert</param>
        /// <returns>raw form of string passed into method</returns>
        internal static string SecureStringToString(SecureString str)
        {
            if (str == null)
                throw new ArgumentNullException("str");

            IntPtr bstr = IntPtr.Zero;
            try
            {
                bstr = Marshal.SecureStringToGlobalAllocUnicode(str);
                return Marshal.PtrToStringUni(bstr);
            }
            finally
            {
                Marshal.ZeroFreeGlobalAllocUnicode(bstr);
            }
        }

        /// <summary>
        /// Converts a raw string to a SecureString
        /// </summary>
        /// <param name="str">String</param>
        /// <returns>Secure String containing the encyrpted data</returns>
        internal static SecureString StringToSecureString(string str)
        {
            if (str == null)
                throw new ArgumentNullException("str");
            SecureString secStr = new SecureString();
            foreach (char c in str)
            {
                secStr.AppendChar(c);
            }
            secStr.MakeReadOnly();
            return secStr;
        }
    }
}
