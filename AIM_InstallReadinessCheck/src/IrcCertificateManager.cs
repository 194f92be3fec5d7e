namespace AIM_InstallReadinessCheck
{
using System;
using System.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

    /// <summary>
    /// Certificate helper class.
    /// </summary>
    public static class IrcCertificateManager
    {
        /// <summary>
        /// Sets a certificate to a certificate store.
        /// Assumes that the certificate originated from another location
        /// (otherwise, it is best to use a store that has the private key
        /// so the certificate could be exported into PFX format). If the certificate
        /// is already present in a store (on local machine) even without private key,
        /// will not copy it again.
        /// </summary>
        /// <param name="cert">Certificate</param>
        /// <param name="bAddToTrustedRootCertificationAuthorityCertificateStore">If true, add it also to the trusted root CA store.</param>
        public static void SetCertificateToStore(X509Certificate2 cert, bool bAddToTrustedRootCertificationAuthorityCertificateStore)
        {
            // set private store cert (mandatory)
            // This will look for the certificate in store LocalMachine/My
            // and install it only if it is not already there
            SetCertificate(cert, StoreName.My);
            // The Root copy is made only after the My copy has been handled, so a failure in the
            // My step leaves the Root store untouched.
            if (bAddToTrustedRootCertificationAuthorityCertificateStore)
            {
                // This will look for the certificate in store
                // LocalMachine/Root and install it only if
                // it is not already there
                SetCertificate(cert, StoreName.Root);
            }
        }

        /// <summary>
        /// Sets certificate to a store. Assumes that the certificate
        /// originated from another location and not from the store.
        /// Checks against the local machine stores.
        /// </summary>
        /// <param name="cert">Certificate to copy.</param>
        /// <param name="storeName">Store name to use.</param>
        public static void SetCertificate(X509Certificate2 cert, StoreName storeName)
        {
            // Checked before Thumbprint is read below, so a null certificate fails with this
            // exception rather than a null reference.
            if (cert == null)
            {
                throw new ArgumentNullException("cert", "Certificate must not be null.");
            }

            // required to be in local machine store
            const StoreLocation SL = StoreLocation.LocalMachine;

            // Find it in LocalMachine store
            X509Certificate2 certLocalMachine = LoadCertificateFromStore(storeName, SL, cert.Thumbprint, false);
            // A copy without a private key does not end the method; the certificate is added again
            // so the key can be stored with it.
            if (certLocalMachine != null && certLocalMachine.HasPrivateKey)
            {
                // cert exists in store and has private key
                // nothing to do
                return;
            }

            // must be installed with private key
            // find a cert with private key in either of local machine stores
            var bCertHasPrivateKey = FindCertificateWithPrivateKeyForLocalMachine(cert.Thumbprint);

            // When no local machine store holds a keyed copy, the key comes from the given
            // certificate, which must then have an exportable private key or
            // AddCertificateToTrustStore throws.
            if (!bCertHasPrivateKey)
            {
                // No LocalMachine store has the cert - add it to the proper local machine store
                AddCertificateToTrustStore(storeName, SL, cert);
            }
            else
            {
                // Some local machine store already holds the private key, so only the public
                // certificate is added here.
                AddCertificateToTrustStoreCertOnly(storeName, SL, cert);
            }
        }

        /// <summary>
        /// Returns true as soon as any of the listed local machine stores holds this thumbprint
        /// with a private key; the search order affects nothing but speed.
        /// </summary>
        internal static bool FindCertificateWithPrivateKeyForLocalMachine(string thumbprint)
        {
            // An empty thumbprint would make the store search meaningless, so it is rejected
            // before any store is opened.
            if (string.IsNullOrEmpty(thumbprint))
            {
                throw new ArgumentException("Thumbprint must not be null or empty.", "thumbprint");
            }

            const StoreLocation SL = StoreLocation.LocalMachine;
            // The list is fixed; a store added to StoreName later is not searched unless it is
            // added here.
            foreach (var store in new[] { StoreName.AddressBook, StoreName.AuthRoot, StoreName.CertificateAuthority, StoreName.Disallowed, StoreName.My, StoreName.Root, StoreName.TrustedPeople, StoreName.TrustedPublisher })
            {
                // Validity is not checked, so expired or untrusted copies still count as found.
                var existingCert = LoadCertificateFromStore(store, SL, thumbprint, false);
                if (existingCert != null && existingCert.HasPrivateKey)
                {
                    // cert found in one of the stores
                    return true;
                }
            }

            return false;
        }

        ///<summary>
        /// Try to load specific certificates from the specified location's store
        ///</summary>
        ///<param name="storeName">store name where the certificate is located</param>
        ///<param name="storeLocation">store location.</param>
        ///<param name="certificateThumbprint">thumbprint of the certificate.</param>
        ///<param name="bValidOnly">true if only valid certificate is allowed.</param>
        ///<returns>The certificate if found. Null otherwise.</returns>
        public static X509Certificate2 LoadCertificateFromStore(StoreName storeName, StoreLocation storeLocation, string certificateThumbprint, bool bValidOnly)
        {
            // Stays null when the store holds no match, which is the documented not-found result.
            X509Certificate2 cert = null;
            X509Store xStore = null;

            try
            {
                // open the store
                xStore = new X509Store(storeName, storeLocation);
                // Opened read-only because this method only searches; writes go through
                // AddCertificateToTrustStoreCertOnly.
                xStore.Open(OpenFlags.ReadOnly);

                // find the certificate
                var certs = xStore.Certificates.Find(X509FindType.FindByThumbprint, certificateThumbprint, bValidOnly);

                if (certs.Count > 0)
                {
                    // Only the first match is returned; a thumbprint should identify a single
                    // certificate in a store.
                    cert = certs[0];
                }
            }
            finally
            {
                // close a store regardless
                xStore?.Close();
            }

            return cert;
        }

        /// <summary>
        /// Copies the certificate with its private key into the store; certificates without a key,
        /// or whose key cannot be exported, are rejected with ArgumentException.
        /// </summary>
        internal static void AddCertificateToTrustStore(StoreName storeName, StoreLocation storeLocation, X509Certificate2 certificate)
        {
            if (certificate == null)
            {
                throw new ArgumentNullException("certificate");
            }
            if (!certificate.HasPrivateKey)
            {
                throw new ArgumentException("Certificate must have a private key.", "certificate");
            }

            // A fresh random password protects the PFX only while it is in memory; it is not kept
            // after this method returns.
            var cp = CreateCertificatePassword();

            // Export the certificate with its private key and re-import it
            // with X509KeyStorageFlags.PersistKeySet so that the private key is stored.
            byte[] buffer;
            try
            {
                buffer = certificate.Export(X509ContentType.Pfx, cp);
            }
            catch (CryptographicException)
            {
                // The CryptographicException is turned into an argument error so callers see that
                // the certificate was not suitable.
                throw new ArgumentException("Certificate must be exportable.", "certificate");
            }

            // Do not add MachineKeySet flag if not installing on localmachine store.
            X509Certificate2 cert;
            // MachineKeySet makes the key belong to the machine rather than the current user, so
            // services using the LocalMachine store can reach it.
            if (storeLocation == StoreLocation.LocalMachine)
            {
                cert = new X509Certificate2(buffer, cp, X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet | X509KeyStorageFlags.MachineKeySet);
            }
            else
            {
                cert = new X509Certificate2(buffer, cp, X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet);
            }

            // Add the certificate.
            AddCertificateToTrustStoreCertOnly(storeName, storeLocation, cert);
        }

        /// <summary>
        /// Adds the certificate as given, without exporting it again; a private key is kept only if
        /// the certificate object already carries it in persisted form.
        /// </summary>
        internal static void AddCertificateToTrustStoreCertOnly(StoreName storeName, StoreLocation storeLocation, X509Certificate2 certificate)
        {
            if (certificate == null)
            {
                throw new ArgumentNullException("certificate");
            }

            // Add the certificate.
            var store = new X509Store(storeName, storeLocation);
            // The store is closed only on the success path; an exception thrown by Add leaves it
            // open until collected.
            store.Open(OpenFlags.ReadWrite);
            // Makes repeated runs harmless: an identical certificate without a private key is not added a second time.
            if (certificate.HasPrivateKey || !store.Certificates.Contains(certificate))
            {
                store.Add(certificate);
            }

            store.Close();
        }

        /// <summary>
        /// Builds a 30-character password from 61 symbols, with each character taken from four
        /// random bytes.
        /// </summary>
        internal static SecureString CreateCertificatePassword()
        {
            // we need a random password to export a certificate
            const int maxLen = 30;

            byte[] rnd = new byte[4];
            var rngp = new RNGCryptoServiceProvider();
            // Easily confused characters such as l, O and 0 are left out of this set.
            char[] valid = "abcdefgijkmnopqrstwxyzABCDEFGHJKLMNPQRSTWXYZ123456789*$-+?_&=!".ToCharArray();
            SecureString passwd = new SecureString();
            for (int i = 0; i < maxLen; ++i)
            {
                rngp.GetBytes(rnd);
                int randomChar = BitConverter.ToInt32(rnd, 0);

                // The modulo keeps the index inside the array, for example 1000 % 61 = 24.
                // Math.Abs throws OverflowException if the four bytes read as int.MinValue.
                passwd.AppendChar(valid[Math.Abs(randomChar) % valid.Length]);
            }

            return passwd;
        }
    }
}
