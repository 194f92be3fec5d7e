using System;
using System.Xml.Serialization;
using System.Security.Cryptography.X509Certificates;
using Brareza.NS.Utilities;
using System.Security.Principal;
using System.Security.Cryptography;
using System.Runtime.InteropServices;
using System.Security;

namespace Brareza.NS.Installation
{
    /// <summary>
    /// Encrypted Username and Password Pair
    /// </summary>
    [Serializable]
    [XmlType(Namespace = "http://www.brareza.example/XmlWebServices")]
    public class InstallationCredential
    {
        #region Constructors

        string m_encryptedUsername = string.Empty;
        string m_encryptedPassword = string.Empty;
        string m_encryptedDomain = string.Empty;

        /// <summary>
        /// This is the constructor for creating and empty instance of the credential.
        /// </summary>
        public InstallationCredential()
        { }

        /// <summary>
        /// This is the constructor for setting the username and password (the Domain may be part of the username).
        /// </summary>
        public InstallationCredential(string username, string password)
        {
            DomainAndUsername = username;
            Password = password;
        }

        /// <summary>
        /// This is the constructor for setting the credential from a username, a secure string for the password.
        /// </summary>
        public InstallationCredential(string username, SecureString password)
        {
            DomainAndUsername = username;

            if (password != null)
            {
                // The BSTR is a plain-text copy of the password in unmanaged memory. The finally
                // block zero-frees it even if the conversion throws.
                IntPtr securePasswordPointer = IntPtr.Zero;

                try
                {
                    // Convert secure string to unsecure string.
                    securePasswordPointer = Marshal.SecureStringToBSTR(password);
                    Password = Marshal.PtrToStringUni(securePasswordPointer);
                }
                finally
                {
                    // Zero-free the unsecure string.
                    if (securePasswordPointer != IntPtr.Zero)
                        Marshal.ZeroFreeBSTR(securePasswordPointer);    
                }
            }
            else
            {
                // A null SecureString gives a null password rather than an exception.
                Password = null;
            }
        }

        /// <summary>
        /// This is the constructor for setting the username, password, and RSA flag.
        /// </summary>
        public InstallationCredential(string username, string password, bool bUseRSAEncryption)
        {
            // RSAEncrypted must be set before the other values, because each setter encrypts with
            // the mode in force at that moment. Set afterwards, the getters would decrypt in a
            // different mode from the one used to encrypt.
            RSAEncrypted = bUseRSAEncryption;
            DomainAndUsername = username;
            Password = password;
        }

        /// <summary>
        /// This is the constructor for setting the username, password, and domain.
        /// </summary>
        public InstallationCredential(string username, string password, string domain)
        {
            Username = username;
            Password = password;
            Domain = domain;
        }

        #endregion

        #region Properties

        /// <summary>
        /// This property exposes setting or getting the current unencrypted username.
        /// </summary>
        [XmlIgnore]
        public string Username
        {
            get 
            {
                string name = BasicCrypto.WebInstallDecrypt(m_encryptedUsername, RSAEncrypted);
                if(!string.IsNullOrEmpty(name))
                {
                    int nIndex = name.IndexOf('\\');
                    if(nIndex >= 0)
                    {
                        name = name.Substring(nIndex + 1);
                    }
                }
                return name;
            }

            set
            {
                // Stored values are not re-encrypted when RSAEncrypted later changes, so the flag
                // has to match the mode used when the value was set.
                m_encryptedUsername = BasicCrypto.WebInstallEncrypt(value, RSAEncrypted);
            }

        }

        /// <summary>
        /// Are the username and password encrypted with RSA.
        /// </summary>
        public bool RSAEncrypted { get; set; }

        /// <summary>
        /// This property exposes setting or getting the current encrypted username.  This property is only exposed for the serializer.  
        /// Generally, you should not be accessing this property.
        /// </summary>
        public string EncryptedUsername
        {
            get
            {
                // Returns the ciphertext as stored. XML serialization round-trips this value and
                // RSAEncrypted together, and both must be restored for Username to decrypt.
                return m_encryptedUsername;
            }
            set
            {
                m_encryptedUsername = value;
            }
        }

        /// <summary>
        /// This property exposes setting or getting the current unencrypted password.
        /// </summary>
        [XmlIgnore]
        public string Password 
        { 
            get 
            { 
                return BasicCrypto.WebInstallDecrypt(m_encryptedPassword, RSAEncrypted); 
            } 
            
            set
            {
                m_encryptedPassword = BasicCrypto.WebInstallEncrypt(value, RSAEncrypted);
            } 
        }

        /// <summary>
        /// This property exposes setting or getting the current encrypted password.  This property is only exposed for the serializer.  
        /// Generally, you should not be accessing this property.
        /// </summary>
        public string EncryptedPassword
        {
            get
            {
                return m_encryptedPassword;
            }
            set
            {
                m_encryptedPassword = value;
            }
        }

        /// <summary>
        /// This property exposes setting or getting the current unencrypted domain.
        /// </summary>
        [XmlIgnore]
        public string Domain
        {
            get 
            {
                string sDomain = BasicCrypto.WebInstallDecrypt(m_encryptedDomain, RSAEncrypted);

                // If only provided with domain\user for username
                if (string.IsNullOrEmpty(sDomain))
                {
                    string sDecryptedUsername = BasicCrypto.WebInstallDecrypt(m_encryptedUsername, RSAEncrypted);
                    if (!string.IsNullOrEmpty(sDecryptedUsername))
                    {
                        int nIndex = sDecryptedUsername.IndexOf('\\');
                        if (nIndex >= 0)
                        {
                            sDomain = sDecryptedUsername.Substring(0, nIndex);
                        }
                    }
                }
                return sDomain;
            }

            set
            {
                m_encryptedDomain = BasicCrypto.WebInstallEncrypt(value, RSAEncrypted);
            }

        }

        /// <summary>
        /// This property exposes setting or getting the current domain.  This property is only exposed for the serializer.  
        /// Generally, you should not be accessing this property.
        /// </summary>
        public string EncryptedDomain
        {
            get
            {
                return m_encryptedDomain;
            }
            set
            {
                m_encryptedDomain = value;
            }
        }
        
        /// <summary>
        /// This property exposes setting or getting the current unencrypted Domain and Username string.
        /// </summary>
        [XmlIgnore]
        public string DomainAndUsername
        {
            get
            {
                string username = Username;
                string domain = Domain;
                
                // If either part is empty, only the username is returned, so there is never a
                // leading or trailing backslash.
                if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(domain))
                    return username;

                return domain + @"\" + username;
            }

            set
            {
                string[] parts;
                
                // Null clears both the domain and the username.
                if (value == null)
                {
                    Domain = null;
                    Username = null;
                    return;
                }

                // The split happens only at the first backslash; any further backslashes stay in
                // the username part.
                parts = value.Split(new char[] { '\\' }, 2);

                if (parts.Length == 2)
                {
                    Domain = parts[0];
                    Username = parts[1];
                }
                else
                {
                    // The domain is cleared explicitly so that one from an earlier assignment does
                    // not carry over to a username without a domain.
                    Domain = string.Empty;
                    Username = parts[0];
                }
            }
        }

        #endregion
    }
}
