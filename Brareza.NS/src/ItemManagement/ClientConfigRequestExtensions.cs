using System;
using Brareza.NS.Security.Cryptography;
using System.Security.Cryptography;
using Brareza.NS.Utilities;

namespace Brareza.NS.ItemManagement
{
    internal static class ClientConfigRequestExtensions
    {
        //
        // Static Methods
        //
        public static bool IsParkCity (this IClientConfigRequest req)
        {
            // A null request, empty version or unparsable version all count as not ParkCity.
            var verStr = req != null ? req.AgentVersion : null;

			Version v;
			if (string.IsNullOrEmpty(verStr) || !Version.TryParse(verStr, out v))
				return false;

			return NsResponseOps.IsParkCity(v);
        }


        /// <summary>
        /// Makes sure clients are sent with crypto that they can understand.  This is to address an issue where the clients are being sent crypto
        /// dependent on the Client Access Producer policy which is confusing when there is more than one policy in the system.
        /// </summary>
        /// <param name="req">Request for client config data.  Used to find client version.</param>
        /// <param name="data">Raw string data that needs to be encrypted or decrypted.</param>
        /// <param name="keyName">Name of symmetric key that should be ensured</param>
        /// <param name="legacyKeyName">Name of symmetric key that should be used if decrypting data using the non-legacy (current) key fails</param>
        public static string EnsureAgentCrypto (this IClientConfigRequest req, string data, string keyName, string legacyKeyName = null)
        {
            // Null or empty data is returned unchanged without touching any key.
            if (string.IsNullOrEmpty (data))
                return data;
            
            bool isParkCity = req.IsParkCity ();


            using (var key = SymmetricKeyManager.GetKey (keyName)) {
                
                // Older agents read only the legacy encryption setting, so the same key is
                // switched to it for both decrypting and re-encrypting.
                if (!isParkCity) {
                    // set to legacy before decrypting so that key decrypts with legacy setting it was encrypted with
                    key.EncryptionLogic = SymmetricKeyInfo.SKIEncryptionLogic.kLegacyKey;
                }
                
                string decData;
                try {
                    decData = BasicCrypto.DecryptStringFromBase64String (data, key);

                    // ParkCity agents can read the data as stored; decrypting first only proves it
                    // is readable with this key.
                    return isParkCity ? data : BasicCrypto.EncryptToBase64String (decData, key);
                } catch (CryptographicException) {
                    // Without a fallback key name the decryption failure propagates to the caller.
                    if (string.IsNullOrEmpty (legacyKeyName))
                        throw;

                    // Data encrypted with the legacy key is re-encrypted with the current key,
                    // using whichever setting was chosen above.
                    using (var legacyKey = SymmetricKeyManager.GetLegacyKey (legacyKeyName))
                        return BasicCrypto.EncryptToBase64String (BasicCrypto.DecryptStringFromBase64String (data, legacyKey), key);
                }
            }
        }
    }
}
