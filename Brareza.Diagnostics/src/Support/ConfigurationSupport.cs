/*
 * Loads and caches the core settings XML file and reads or writes custom settings whose values
 * live either in that file or under an HKLM software key. It also stores a DPAPI-protected user
 * and password in the registry and builds a web proxy from the settings. The settings document is
 * kept in one static field: CacheConfigurationInternal fills it once under a lock, and
 * GetCoreSettingsData(false) reloads it from disk and replaces it. GetSetting and SetSetting both
 * find entries through GetNode, which reads the cached document. The setting accessors and
 * GetDefaultProxy swallow exceptions and report failure as null or by doing nothing.
 */
using System;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Xml;
using Microsoft.Win32;
using System.Runtime.InteropServices;

namespace Brareza.Diagnostics.Support
{
    public sealed class ConfigurationSupport
    {
        #region Public APIs
        /// <summary>
        /// Every member is static, so no instance is ever created.
        /// </summary>
        private ConfigurationSupport()
        {
        }

        /// <summary>
        /// Starts the load on a thread-pool thread and returns at once. A CacheConfiguration call
        /// that arrives during the load waits on the same lock and then finds the field filled.
        /// </summary>
        public static void CacheConfigurationAsync()
        {
            ThreadPool.QueueUserWorkItem(new WaitCallback(CacheConfigurationInternal));
        }

        public static void CacheConfiguration()
        {
            CacheConfigurationInternal(null);
        }

        /// <summary>
        /// Double-checked load: the unlocked test skips the lock once settings exist. The second
        /// test inside the lock stops a thread that waited behind another load from loading again.
        /// </summary>
        private static void CacheConfigurationInternal(object state)
        {
            // quick check
            if (coreSettings != null) return;

            lock (coreSettingsSyncRoot)
            {
                // check again (for paranoia)
                if (coreSettings != null) return;

                // continue
                try
                {
                    string settingsPath = GetCoreSettingsPath();
                    // The document is published to the field only after Load succeeds, so readers
                    // never see a partly loaded one. Any failure, such as a missing registry key,
                    // a missing file or bad XML, is swallowed and leaves the field null, so the
                    // next call tries again.
                    XmlDocument cs = new XmlDocument();
                    cs.Load(settingsPath);
                    coreSettings = cs;
                }
                catch { }
            }
        }

        /// <summary>
        /// Reads InstallPath from a fixed HKLM software subkey and throws when the key is absent or
        /// the value is empty.
        /// </summary>
        public static string GetInstallationPath()
        {
            // get registry key
            string path = string.Empty;
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey("Software\\Brareza\\eXpress\\Notification Server"))
            {
                if (key != null)
                {
                    path = key.GetValue("InstallPath").ToString();
                }
            }

            // check value
            if (path == null || path.Length == 0)
            {
                throw new Exception("Unable to locate the local notification server.");
            }

            // ensure last character is '\'
            if (!path.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                return path + Path.DirectorySeparatorChar;
            }
            return path;
        }

        public static string GetConfigurationPath()
        {
            // For example, C:\App\ gives C:\App\Config\.
            return GetInstallationPath() + "Config" + Path.DirectorySeparatorChar;
        }

        /// <summary>
        /// A CoreSettings.config file under the common application data folder wins. Otherwise the
        /// path falls back to the install Config folder, which throws if the install path cannot be
        /// read. The fallback path is returned without checking that the file exists.
        /// </summary>
        public static string GetCoreSettingsPath()
        {
            string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                @"Alvovio\SMP\Settings\CoreSettings.config");
            if (File.Exists(path))
                return path;
            else
                return GetConfigurationPath() + "CoreSettings.config";
        }

        /// <summary>
        /// Returns null when loading failed.
        /// </summary>
        public static XmlDocument GetCoreSettingsData()
        {
            CacheConfiguration();
            return coreSettings;
        }

        /// <summary>
        /// With getCached false, the file is always read again and replaces the cached document. A
        /// failed reload returns null and leaves the old cache in place.
        /// </summary>
        public static XmlDocument GetCoreSettingsData(bool getCached)
        {
            if (getCached)
            {
                CacheConfiguration();
                return coreSettings;
            }
            else
            {
                try
                {
                    string settingsPath = GetCoreSettingsPath();
                    XmlDocument cs = new XmlDocument();
                    cs.Load(settingsPath);
                    coreSettings = cs;
                    return cs;
                }
                catch
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Hashes the UTF-16 bytes of each seed with SHA-1 and XORs the two 20-byte hashes byte by
        /// byte. It then hashes that result with MD5 and reads the 16 MD5 bytes back as UTF-16
        /// text, so the same pair of seeds always yields the same string.
        /// </summary>
        public static string GetSecret(string seed1, string seed2)
        {
            Encoding encoding = Encoding.Unicode;
            SHA1 sha1 = SHA1.Create();
            MD5 md5 = MD5.Create();

            // get secret from seed values
            byte[] seedHash1 = sha1.ComputeHash(encoding.GetBytes(seed1));
            byte[] seedHash2 = sha1.ComputeHash(encoding.GetBytes(seed2));
            byte[] secretInput = new byte[seedHash1.Length];
            for (int i = 0; i < secretInput.Length; ++i)
            {
                secretInput[i] = (byte)(seedHash1[i] ^ seedHash2[i]);
            }
            byte[] secretHash = md5.ComputeHash(secretInput);
            string secret = encoding.GetString(secretHash);
            sha1.Clear();
            md5.Clear();
            return secret;
        }

        /// <summary>
        /// Returns null for null data or for a null or empty secret, and returns an empty array for
        /// empty data. Otherwise the 40-bit RC2 key is the first 5 bytes of MD5(secret) and the IV
        /// is the first 8 bytes of SHA-1(secret), used with RC2's default mode and padding. Invalid
        /// padding raises a CryptographicException to the caller.
        /// </summary>
        public static byte[] Decrypt(byte[] encryptedData, byte[] secret)
        {
            // verify parameters
            if (encryptedData == null || secret == null || secret.Length == 0)
            {
                return null;
            }

            // decrypt case
            if (encryptedData.Length == 0)
            {
                return new byte[0];
            }

            // make keys
            SHA1 sha1 = SHA1.Create();
            MD5 md5 = MD5.Create();
            byte[] sha1Secret = sha1.ComputeHash(secret);
            byte[] md5Secret = md5.ComputeHash(secret);
            sha1.Clear();
            md5.Clear();

            // init rc2
            RC2 rc2 = RC2.Create();
            rc2.KeySize = 40;
            byte[] rc2Key = new byte[5];
            byte[] rc2IV = new byte[8];
            Array.Copy(md5Secret, rc2Key, rc2Key.Length);
            Array.Copy(sha1Secret, rc2IV, rc2IV.Length);

            // decrypt
            ICryptoTransform cryptor = rc2.CreateDecryptor(rc2Key, rc2IV);
            byte[] rawData;
            using (MemoryStream stream = new MemoryStream())
            {
                using (CryptoStream cstream = new CryptoStream(stream, cryptor, CryptoStreamMode.Write))
                {
                    cstream.Write(encryptedData, 0, encryptedData.Length);
                    // FlushFinalBlock processes the last block and strips its padding, so the
                    // bytes are copied out only after this call.
                    cstream.FlushFinalBlock();
                    rawData = stream.ToArray();
                }
            }
            rc2.Clear();
            return rawData;
        }

        /// <summary>
        /// Returns null when no settings are loaded, the key has no entry, the entry cannot be
        /// resolved, or anything throws.
        /// </summary>
        public static string GetSetting(string key)
        {
            try
            {
                // find node by key
                XmlElement node = GetNode(key);
                if (node == null)
                {
                    return null;
                }

                // get value
                return GetNodeValue(node);
            }
            catch { return null; }
        }

        /// <summary>
        /// Ignores a null or empty key or a null value. An entry missing from the file is created
        /// as a local customSetting under the first customSettings element, and if there is no such
        /// element nothing is written. Every error is swallowed, so callers cannot tell whether the
        /// value was stored.
        /// </summary>
        public static void SetSetting(string key, object value)
        {
            try
            {
                // find node by key
                if (String.IsNullOrEmpty(key) || value == null)
                {
                    return;
                }
                // The reload must come before GetNode because it replaces the cached document.
                // That way the node GetNode finds belongs to config, and the edit is part of what
                // Save writes.
                XmlDocument config = GetCoreSettingsData(false);
                if (config == null)
                {
                    return;
                }
                XmlElement node = GetNode(key);
                if (node == null)
                {
                    XmlElement parent = (XmlElement)config.SelectSingleNode(".//customSettings");
                    if (parent == null)
                    {
                        return;
                    }
                    node = config.CreateElement("customSetting");
                    node.SetAttribute("key", key);
                    node.SetAttribute("type", "local");
                    parent.AppendChild(node);
                }

                // get div type
                string type = node.GetAttribute("type");
                if (type.Length == 0)
                {
                    type = "local";
                }

                switch (type)
                {
                    case "local":
                        node.SetAttribute("value", value.ToString());
                        // Local values go into the value attribute, and the whole document is
                        // saved back to the settings path.
                        config.Save(GetCoreSettingsPath());
                        break;
                    case "registry":
                        XmlNode regKeyAttr = node.GetAttributeNode("regKey");
                        if (regKeyAttr == null)
                        {
                            return;
                        }
                        XmlNode regValueAttr = node.GetAttributeNode("regValue");
                        if (regValueAttr == null)
                        {
                            return;
                        }
                        XmlNode regValueTypeAttr = node.GetAttributeNode("regValueType");
                        string regKey = regKeyAttr.Value;
                        string regValue = regValueAttr.Value;
                        if (!String.IsNullOrEmpty(regKey) && !String.IsNullOrEmpty(regValue))
                        {
                            // Registry entries are written to the subkey named by regKey below the
                            // fixed HKLM software key, which is created if needed. Entries with an
                            // empty regKey or regValue are skipped.
                            using (RegistryKey registryKey = Registry.LocalMachine.CreateSubKey("Software\\Brareza\\eXpress\\" + regKey))
                            {
                                if (registryKey != null)
                                {
                                    if (regValueTypeAttr != null)
                                    {
                                        // have type, use it
                                        String keyVType = regValueTypeAttr.Value;
                                        RegistryValueKind vKind = RegistryValueKind.String;
                                        // The kind name is parsed case-insensitively, so "dword"
                                        // gives RegistryValueKind.DWord. An unknown name throws,
                                        // and the outer catch drops the write.
                                        vKind = (RegistryValueKind)Enum.Parse(typeof(RegistryValueKind), keyVType, true);
                                        registryKey.SetValue(regValue, value, vKind);
                                    }
                                    else
                                    {
                                        // Without a regValueType, the registry picks the value
                                        // kind from the runtime type of value.
                                        registryKey.SetValue(regValue, value);
                                    }
                                }
                            }
                        }
                        break;
                }
            }
            catch { }
        }

        /// <summary>
        /// Local entries return their value attribute. Registry entries read regValue from the HKLM
        /// subkey named by regKey and return it as text, so a DWORD 5 becomes "5". A missing
        /// attribute, key or value, or an unknown type, gives null.
        /// </summary>
        private static string GetNodeValue(XmlElement node)
        {
            // get div type
            if (node == null)
            {
                return null;
            }
            string type = node.GetAttribute("type");
            if (type.Length == 0)
            {
                type = "local";
            }

            // build value based on type
            switch (type)
            {
                case "local":
                    XmlNode valueAttr = node.GetAttributeNode("value");
                    if (valueAttr == null)
                    {
                        return null;
                    }
                    return valueAttr.Value;
                case "registry":
                    XmlNode regKeyAttr = node.GetAttributeNode("regKey");
                    if (regKeyAttr == null)
                    {
                        return null;
                    }
                    XmlNode regValueAttr = node.SelectSingleNode("@regValue");
                    if (regValueAttr == null)
                    {
                        return null;
                    }
                    string regKey = regKeyAttr.Value;
                    string regValue = regValueAttr.Value;
                    using (RegistryKey key = Registry.LocalMachine.OpenSubKey("Software\\Brareza\\eXpress\\" + regKey))
                    {
                        if (key == null)
                        {
                            return null;
                        }
                        object regValueData = key.GetValue(regValue);
                        if (regValueData == null)
                        {
                            return null;
                        }
                        return regValueData.ToString();
                    }
                default:
                    return null;
            }
        }

        /// <summary>
        /// Searches the cached document for the first customSetting under a customSettings element
        /// whose key attribute equals key. Returns null if no document is loaded or nothing
        /// matches.
        /// </summary>
        private static XmlElement GetNode(string key)
        {
            // find node by key
            XmlDocument config = GetCoreSettingsData();
            if (config == null)
            {
                return null;
            }

            XmlElement node = (XmlElement)config.SelectSingleNode(".//customSettings/customSetting[@key=\"" + key + "\"]");
            if (node == null)
            {
                return null;
            }

            // succcess
            return node;
        }

        /// <summary>
        /// Each string is copied through a BSTR as its UTF-16 code units plus a two-byte zero
        /// terminator, so "bob" becomes 8 bytes. Both arrays are encrypted with
        /// DpapiSupport.Encrypt using DpapiStore.MachineStore and saved as the binary values user
        /// and pwd in the AppIdentity subkey.
        /// </summary>
        public static void SetAppIdentity(string user, string password)
        {
            // set encrypted values
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey("Software\\Brareza\\eXpress\\Notification Server\\AppIdentity"))
            {
                if (key != null)
                {
                    // convert to ANSI byte arrays
					byte[] userBytes;
					IntPtr rawUser = IntPtr.Zero;
					try
					{
						rawUser = Marshal.StringToBSTR(user);
						userBytes = new byte[user.Length * 2 + 2];
						Marshal.Copy(rawUser, userBytes, 0, userBytes.Length);
					}
					finally
					{
						// Frees the BSTR even when the copy throws.
						if (rawUser != IntPtr.Zero)
						{
							Marshal.FreeBSTR(rawUser);
						}
					}
                	byte[] passwordBytes;
					// Reset so that, if the password allocation throws, the second finally does
					// not free the user BSTR again.
					rawUser = IntPtr.Zero;
					try
					{
						rawUser = Marshal.StringToBSTR(password);
						passwordBytes = new byte[password.Length * 2 + 2];
						Marshal.Copy(rawUser, passwordBytes, 0, passwordBytes.Length);
					}
					finally
					{
						if (rawUser != IntPtr.Zero)
						{
							Marshal.FreeBSTR(rawUser);
						}
					}

                    // encrypt in dpapi
                    byte[] userSafe = DpapiSupport.Encrypt(DpapiStore.MachineStore, userBytes);
                    byte[] passwordSafe = DpapiSupport.Encrypt(DpapiStore.MachineStore, passwordBytes);

                    // set registry
                    key.SetValue("user", userSafe);
                    key.SetValue("pwd", passwordSafe);
                }
            }
        }

        /// <summary>
        /// Both outputs start as null and stay null when the subkey or a value is missing or is not
        /// binary. Each value is decrypted, read from the pinned array as Length/2 UTF-16
        /// characters, and stripped of trailing NULs, which removes the terminator SetAppIdentity
        /// stored: 8 bytes give "bob\0" and then "bob".
        /// </summary>
        public static void GetAppIdentity(out string user, out string password)
        {
            user = null;
            password = null;
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey("Software\\Brareza\\eXpress\\Notification Server\\AppIdentity"))
            {
                if (key != null)
                {
                    // get encrypted data
                    byte[] userSafe = key.GetValue("user", null) as byte[];
                    byte[] passwordSafe = key.GetValue("pwd", null) as byte[];

                    // convert to ANSI
                    if (userSafe != null)
                    {
                        byte[] userBin = DpapiSupport.Decrypt(DpapiStore.MachineStore, userSafe);
                        GCHandle pinBin = new GCHandle();
                        try
                        {
                            // Pinning keeps the array from moving while its address is read. The
                            // finally releases the handle only if Alloc succeeded.
                            pinBin = GCHandle.Alloc(userBin, GCHandleType.Pinned);
                            user = Marshal.PtrToStringUni(pinBin.AddrOfPinnedObject(), userBin.Length / 2);
                            user = user.TrimEnd(new char[] { '\0' });
                        }
                        finally
                        {
                            if (pinBin.IsAllocated)
                            {
                                pinBin.Free();
                            }
                        }
                    }
                    if (passwordSafe != null)
                    {
                        byte[] passwordBin = DpapiSupport.Decrypt(DpapiStore.MachineStore, passwordSafe);
                        GCHandle pinBin = new GCHandle();
                        try
                        {
                            pinBin = GCHandle.Alloc(passwordBin, GCHandleType.Pinned);
                            password = Marshal.PtrToStringUni(pinBin.AddrOfPinnedObject(), passwordBin.Length / 2);
                            password = password.TrimEnd(new char[] { '\0' });
                        }
                        finally
                        {
                            if (pinBin.IsAllocated)
                            {
                                pinBin.Free();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Performs the same lookup, then discards the decrypted password.
        /// </summary>
        public static void GetAppIdentity(out string user)
        {
            string password;
            GetAppIdentity(out user, out password);
        }

        /// <summary>
        /// Builds a WebProxy from the CustomWebProxy settings only when CustomWebProxyEnabled
        /// parses to 1. An empty credential user means default credentials; otherwise a non-empty
        /// password setting is Base64-decoded, decrypted with Decrypt using the UTF-16 bytes of the
        /// constant key, and read back as UTF-16. Any failure, such as a missing setting making a
        /// parse or Length call throw, falls through to a plain WebProxy with no address.
        /// </summary>
        public static IWebProxy GetDefaultProxy()
        {
            try
            {
                // read config
                object custom = GetSetting("CustomWebProxyEnabled");
                if (custom != null && Int32.Parse(custom.ToString()) == 1)
                {
                    // build proxy
                    string address = GetSetting("CustomWebProxyAddress");
                    int localbypass = Int32.Parse(GetSetting("CustomWebProxyByPassOnLocalAddresses"));
                    string creduser = GetSetting("CustomWebProxyCredentialUser");
                    string creddomain = GetSetting("CustomWebProxyCredentialDomain");
                    string credpass = GetSetting("CustomWebProxyCredentialPassword");
                    WebProxy webProxy = new WebProxy();
                    webProxy.Address = new Uri(address);
                    // Any positive value turns on bypass for local addresses, so 1 or 2 enable it
                    // and 0 leaves it off.
                    webProxy.BypassProxyOnLocal = localbypass > 0;
                    if (creduser.Length == 0)
                    {
                        webProxy.Credentials = CredentialCache.DefaultCredentials;
                    }
                    else
                    {
                        const string key = "<proxy-credential-key>";
                        if (credpass.Length > 0)
                        {
                            UnicodeEncoding encoding = new UnicodeEncoding();
                            credpass = encoding.GetString(Decrypt(Convert.FromBase64String(credpass), encoding.GetBytes(key)));
                        }
                        webProxy.Credentials = new NetworkCredential(creduser, credpass, creddomain);
                    }
                    return webProxy;
                }
            }
            catch { }

            // default mode
            return new WebProxy();
        }
        #endregion

        #region Pvt. APIs
        /// <summary>
        /// Stays null until the first successful load, and each successful uncached reload replaces
        /// it.
        /// </summary>
        private static XmlDocument coreSettings;
        /// <summary>
        /// Serialises the cached load so only one thread reads the file at a time.
        /// </summary>
        private static Object coreSettingsSyncRoot = new Object();
        #endregion
    }
}
