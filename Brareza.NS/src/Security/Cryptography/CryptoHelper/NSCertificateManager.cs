/*
 * Builds X.509 certificates and certificate revocation lists through Windows CryptoAPI calls, and
 * reads fields back from existing certificates. For a certificate, callers set properties and
 * register extension OIDs. GenerateCertificate then encodes names, key, serial, validity and
 * extensions, signs with a new key or with an issuer key found by thumbprint or imported from
 * MasterCertificate, and returns an X509Certificate2 built through a PFX round trip. For a CRL,
 * InsertCertificateToCRLList queues serials, and GenerateCertificateRevocationList merges them
 * with the root's existing CRL, then signs and stores the result. Native buffers are pinned or
 * allocated and registered, and Dispose releases them, together with the queue, at the end of each
 * such call.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using System.Text;
using System.Text.RegularExpressions;
using Brareza.NS.Logging;
using Brareza.NS.Utilities;
using Brareza.Profiling.CodeProfiling;
using Brareza.Profiling.Support.Crypto;

// ReSharper disable InconsistentNaming
// ReSharper disable ConvertToConstant.Local
namespace Brareza.NS.Security.Cryptography.CryptoHelper
{
    /// <summary>
    /// CS wrapper class for x509 certificates management.
    /// </summary>
    class NSCertificateManager
    {
        /// <summary>
        /// Sets the CRL NextUpdate: a list generated now is marked valid until now plus 7300 days,
        /// while ThisUpdate is now.
        /// </summary>
        const int crlExpiryDays = 7300; // 20 years
        /// <summary>
        /// Default serial number lenght (in bytes).
        /// </summary>
        internal const int kDefSerialLengthInBytes = 20;

        #region CEM-ADDED OIDS

        /// <summary>
        /// CEM Client certificate scope OID.
        /// </summary>
        internal const string szOID_CEM_SCOPE = "1.2.36.81870297.2.1";
        /// <summary>
        /// SHA 256 OID.
        /// </summary>
        const string szSHA256Algorithm = "1.2.840.113549.1.1.11";

        #endregion

        /// <summary>
        /// One pending CRL entry. _serial holds the serial most significant byte first, the same
        /// order as a hex SerialNumber string; ConvertSerialToCryptoBlob reverses it into the
        /// least-significant-first order that CryptoAPI integer blobs use.
        /// </summary>
        struct CRLCert
        {
            /// <summary>
            /// Revocation time as two FILETIME halves, either written by DateTimeToFiletime or
            /// copied unchanged from an existing CRL entry.
            /// </summary>
            internal System.Runtime.InteropServices.ComTypes.FILETIME _revocationDate;
            internal byte[] _serial;
        }

        /// <summary>
        /// Queue filled by InsertCertificateToCRLList and LoadRegistredRevocations, read by
        /// GenerateCRLEnrtiesList and emptied by Dispose, so it only holds entries until the next
        /// generation or initialization call finishes. Entries are not de-duplicated.
        /// </summary>
        readonly List<CRLCert> _crlSerialsToAddToCRL = new List<CRLCert>();

        // ReSharper disable once SuggestBaseTypeForParameter
        internal void InsertCertificateToCRLList(X509Certificate certificate)
        {
            // GetSerialNumber returns the serial least significant byte first; reversing gives
            // most-significant-first, the same order LoadRegistredRevocations stores, so both
            // sources go through the same reversal later.
            var cert = new CRLCert {_serial = certificate.GetSerialNumber().Reverse().ToArray()};
            // The revocation date is the moment of queuing, in UTC, not the moment the CRL is
            // generated.
            DateTimeToFiletime(ref cert._revocationDate, DateTime.UtcNow.ToFileTimeUtc());
            _crlSerialsToAddToCRL.Add(cert);
        }

        /// <summary>
        /// Adds a DER-encoded CRL to an open store: replace true overwrites a matching CRL already
        /// there, false adds it as new. The bytes are copied into unmanaged memory for the native
        /// call and freed whether or not the add succeeds.
        /// </summary>
        static void AddCrlToStore(X509Store store, byte[] crlEncodedData, bool replace)
        {
            using(CodeProfiler profiler = CodeProfiler.StartProfiling("NSCertificateManager", "AddCrlToStore"))
            {
                profiler?.Attach("store", store.Name);

                if (store == null)
                {
                    throw new ArgumentNullException(nameof(store));
                }
                
                IntPtr ptr = Marshal.AllocHGlobal(crlEncodedData.Length);
                try
                {
                    Marshal.Copy(crlEncodedData, 0, ptr, crlEncodedData.Length);

                    // The encoding mask accepts both X.509 and PKCS #7 ASN encodings; the last
                    // argument asks for no output context, so nothing is left to free afterwards.
                    var res =
                        CAPI.CertAddEncodedCRLToStore(store.StoreHandle, CAPI.X509_ASN_ENCODING | CAPI.PKCS_7_ASN_ENCODING,
                                                      ptr, crlEncodedData.Length,
                                                      (replace) ? CAPI.CERT_STORE_ADD_REPLACE_EXISTING : CAPI.CERT_STORE_ADD_NEW, IntPtr.Zero);
                    if(res == false)
                    {
                        // GetLastWin32Error is read right after the failing call, before other
                        // interop can overwrite it.
                        throw new Win32Exception(Marshal.GetLastWin32Error());
                    }
                }
                finally
                {
                    if(ptr != IntPtr.Zero)
                    {
                        Marshal.FreeHGlobal(ptr);
                    }
                }
            // ReSharper restore InconsistentNaming
            }
        }

        // ReSharper disable once InconsistentNaming
        internal static byte[] FindCrlByAuthorityKeyIdentifier(X509Store store, X509Certificate2 issuerCertificate)
        {
            // Returns the encoded bytes of the first CRL in the store issued by issuerCertificate,
            // matched through the authority key identifier, or null when there is none. Both
            // arguments are checked before profiling starts.
            if (store == null)
            {
                throw new ArgumentNullException(nameof(store));
            }
            if (issuerCertificate == null)
            {
                throw new ArgumentNullException(nameof(issuerCertificate));
            }

            using(CodeProfiler profiler = CodeProfiler.StartProfiling("NSCertificateManager", "FindCrlByAuthorityKeyIdentifier"))
            { 
                // The last argument passes no previous context, so the search starts at the
                // beginning of the store and only the first matching CRL is taken.
                var context = CAPI.CertFindCRLInStore(store.StoreHandle, 0, CAPI.CRL_FIND_ISSUED_BY_AKI_FLAG, CAPI.CRL_FIND_ISSUED_BY, issuerCertificate.Handle, IntPtr.Zero);

                try
                {
                    if (context == IntPtr.Zero)
                    {
                        var lastError = Marshal.GetLastWin32Error();
                        // Not-found results, reported either as CRYPT_E_NOT_FOUND or as error 2,
                        // are treated as normal and yield null; any other failure is logged with
                        // the store name and issuer thumbprint and thrown.
                        if (lastError == CAPI.CRYPT_E_NOT_FOUND || lastError == 2 /* ERROR_FILE_NOT_FOUND */)
                        {
                            return null;
                        }

                        EventLog.ReportError("Failed to load certificate revocation list from store '" + store.Name + "' for root certificate specified by '" + issuerCertificate.Thumbprint + "' thumbprint.");

                        throw new Win32Exception(lastError);
                    }

                    // The context is a native CRL_CONTEXT owned by the store; only its length and
                    // encoded-data pointer are read here.
                    var ctxStruct = (CAPI.CRL_CONTEXT)Marshal.PtrToStructure(context, typeof(CAPI.CRL_CONTEXT));

                    // A negative length throws, a zero length returns an empty array and a zero
                    // data pointer returns null, so callers see null for both no CRL and no data,
                    // but an empty array for a zero-length one.
                    if (ctxStruct.CrlEncodedLength < 0)
                    {
                        throw new InvalidOperationException("The CrlEncodedLength field is invalid (must be greater than 0.");
                    }
                    if(ctxStruct.CrlEncodedLength == 0)
                    {
                        return new byte[]{};
                    }

                    if(ctxStruct.pCrlEncoded == IntPtr.Zero)
                    {
                        return null;
                    }

                    // The bytes are copied into a managed array before the finally block frees the
                    // context that owns them.
                    var result = new byte[ctxStruct.CrlEncodedLength];
                    
                    Marshal.Copy(ctxStruct.pCrlEncoded, result, 0, ctxStruct.CrlEncodedLength);

                    return result;
                }
                finally
                {
                    // The CRL context is freed on every path that found one, including the early
                    // returns above.
                    if (context != IntPtr.Zero)
                    {
                        CAPI.CertFreeCRLContext(context);
                    }
                }
            }
        }

        /// <summary>
        /// Appends every entry of the issuer's existing CRL in the store to the pending queue, so a
        /// regenerated list keeps earlier revocations. A missing CRL leaves the queue unchanged;
        /// other lookup failures are logged and thrown.
        /// </summary>
        void LoadRegistredRevocations(X509Store store, X509Certificate2 issuerCertificate)
        {
            if (store == null)
            {
                throw new ArgumentNullException(nameof(store));
            }
            if(issuerCertificate == null)
            {
                throw new ArgumentNullException(nameof(issuerCertificate));
            }

            using(CodeProfiler profiler = CodeProfiler.StartProfiling("NSCertificateManager", "LoadRegistredRevocations"))
            { 
                // Same lookup as FindCrlByAuthorityKeyIdentifier: the first CRL whose issuer
                // matches by authority key identifier.
                IntPtr pPrevContext = CAPI.CertFindCRLInStore(store.StoreHandle, 0, CAPI.CRL_FIND_ISSUED_BY_AKI_FLAG, CAPI.CRL_FIND_ISSUED_BY, issuerCertificate.Handle, IntPtr.Zero);

                try
                {
                    if (pPrevContext == IntPtr.Zero)
                    {
                        var lastError = Marshal.GetLastWin32Error();
                        if(lastError == CAPI.CRYPT_E_NOT_FOUND || lastError == 2 /* ERROR_FILE_NOT_FOUND */)
                        {
                            return;
                        }

                        EventLog.ReportError("Failed to load certificate revocation list from store '" + store.Name + "' for root certificate specified by '" + issuerCertificate.Thumbprint + "' thumbprint.");
                        throw new Win32Exception(lastError);
                    }

                    var contextStruct = (CAPI.CRL_CONTEXT)Marshal.PtrToStructure(pPrevContext, typeof(CAPI.CRL_CONTEXT));
                    // A context without CRL info is logged at verbose level and treated as a list
                    // with no entries.
                    if(contextStruct.pCrlInfo == IntPtr.Zero)
                    {
                        EventLog.ReportVerbose("Empty certificate revocation list loaded from store '" + store.Name + "' for root certificate specified by '" + issuerCertificate.Thumbprint + "' thumbprint.");
                        return;
                    }

                    var crlInfo = (CAPI.CRL_INFO)Marshal.PtrToStructure(contextStruct.pCrlInfo, typeof(CAPI.CRL_INFO));

                    // rgCRLEntry is a native array of cCRLEntry CRL_ENTRY structures; entry i
                    // starts at rgCRLEntry plus i times the marshaled structure size, e.g. entry 3
                    // begins three structure sizes past the base.
                    for (int i = 0; i < crlInfo.cCRLEntry; ++i)
                    {
                        var entryOffset = (uint)(i * Marshal.SizeOf(typeof(CAPI.CRL_ENTRY)));
                        var ptr = entryOffset + crlInfo.rgCRLEntry.ToInt64();

                        IntPtr pEntry = new IntPtr(ptr);
                        CAPI.CRL_ENTRY crlEntry = (CAPI.CRL_ENTRY)Marshal.PtrToStructure(pEntry, typeof(CAPI.CRL_ENTRY));
                        var serialBuffer = new byte[crlEntry.SerialNumber.DataLength];
             
                        // The serial bytes are copied out now because they live inside the CRL
                        // context, which the finally block frees.
                        Marshal.Copy(crlEntry.SerialNumber.pData, serialBuffer, 0, crlEntry.SerialNumber.DataLength);

                        // Serials are reversed into the order InsertCertificateToCRLList uses,
                        // while the original revocation date is kept unchanged.
                        var cert = new CRLCert
                                   {
                                       _serial = serialBuffer.Reverse().ToArray(),
                                       _revocationDate = crlEntry.RevocationDate
                                   };

                        _crlSerialsToAddToCRL.Add(cert);
                    }
                }
                finally
                {
                    if (pPrevContext != IntPtr.Zero)
                    {
                        CAPI.CertFreeCRLContext(pPrevContext);
                    }
                }
            }
        }

        /// <summary>
        /// Generates a certificate revocation list signed by the given root certificate and stores it in the local machine root store.
        /// </summary>
        /// <param name="rootCA">Root certificate issuing the revocation list.</param>
        /// <returns>The encoded revocation list.</returns>
        internal byte[] GenerateCertificateRevocationList(X509Certificate2 rootCA)
        {
            // Both checks run before the store is opened. A null root throws
            // InvalidOperationException rather than ArgumentNullException, and at least one
            // certificate must already be queued: the entries of the existing CRL alone are not
            // enough.
            if (rootCA == null)
            {
                throw new InvalidOperationException("Master certificate was not specified.");
            }
            if (_crlSerialsToAddToCRL.Count == 0)
            {
                throw new InvalidOperationException("No certificates were specified for revocation list.");
            }

            using (CodeProfiler profiler = CodeProfiler.StartProfiling("NSCertificateManager", "GenerateCertificateRevocationList"))
            {
                IntPtr pMasterCertContext = IntPtr.Zero;
                IntPtr hProviderContext = IntPtr.Zero;
                IntPtr pAuthorityKeyId = IntPtr.Zero;
                IntPtr cryptKey = IntPtr.Zero;
                // Extensions are first collected as managed X509Extension objects and converted to
                // one native array once all of them are added.
                var extensions = new X509ExtensionCollection();
                var crlInfo = new CAPI.CRL_INFO
                              {
                                  dwVersion = 1
                              };

                // Opening the local machine Root store read-write requires rights to modify it;
                // this store is both the source of earlier revocations and the destination of the
                // new CRL.
                var store = new X509Store(StoreName.Root, StoreLocation.LocalMachine);
                store.Open(OpenFlags.ReadWrite);

                try
                {
                    // These lines change instance state: KeyUsageFlags stays set after this call,
                    // and the basic constraints OID stays registered in _extensions, so both also
                    // affect a later GenerateCertificate on the same instance.
                    KeyUsageFlags = X509KeyUsageFlags.KeyEncipherment | X509KeyUsageFlags.DigitalSignature;
                    AddBasicConstraintsExtension();

                    // Runs before the entry list is built, so the list holds both old and new
                    // serials; a serial queued twice, or queued and already in the old CRL,
                    // appears twice.
                    LoadRegistredRevocations(store, rootCA);

                    uint issuerKeyType;
                    // Searches local machine stores and then current user stores for the root by
                    // thumbprint; pAuthorityKeyId receives the root's decoded subject key
                    // identifier and hProviderContext the context of its private key, and both are
                    // released in finally.
                    pMasterCertContext = LocateMasterCertificate(rootCA.Thumbprint, out hProviderContext, out pAuthorityKeyId, out issuerKeyType);
                    if (pMasterCertContext == IntPtr.Zero)
                    {
                        EventLog.ReportError("Master certificate can't be loaded from local stores.");
                        throw new InvalidOperationException("Master certificate was not located in store.");
                    }

                    var masterCertContext = (CAPI.CERT_CONTEXT)Marshal.PtrToStructure(pMasterCertContext, typeof(CAPI.CERT_CONTEXT));
                    var masterCertInfo = (CAPI.CERT_INFO)Marshal.PtrToStructure(masterCertContext.pCertInfo, typeof(CAPI.CERT_INFO));

                    // The CRL issuer is the root's Issuer name, which for a self-signed root
                    // equals its subject.
                    crlInfo.Issuer = masterCertInfo.Issuer;

                    crlInfo.SignatureAlgorithm.pszObjId = SignatureAlgorithm;
                    crlInfo.SignatureAlgorithm.Parameters.DataLength = 0;
                    crlInfo.SignatureAlgorithm.Parameters.pData = IntPtr.Zero;

                    var now = DateTime.UtcNow;
                    // ThisUpdate is now; NextUpdate is now plus crlExpiryDays.
                    DateTimeToFiletime(ref crlInfo.ThisUpdate, now.ToFileTimeUtc());
                    DateTimeToFiletime(ref crlInfo.NextUpdate, now.AddDays(crlExpiryDays).ToFileTimeUtc());

                    // Adds nothing when the root has no subject key identifier; otherwise the
                    // root's key ID becomes the CRL's authority key identifier.
                    InsertCRLAuthorityKeyIdentifierExtension(pAuthorityKeyId, ref extensions);
                    // The CRL always takes the self-signed branch, CA true with a path length
                    // constraint of 1, since the OID was registered above.
                    InsertBasicConstraintsExtension(true, ref extensions);
                    InsertKeyUsageExtensions(ref extensions);

                    // The returned handle pins a buffer of native extension structures and is
                    // registered for Dispose; an unallocated handle means there are no extensions,
                    // and rgExtension then stays zero.
                    var extHandle = GetExtentionsArrayPointer(extensions);
                    if (extHandle.IsAllocated)
                    {
                        crlInfo.rgExtension = extHandle.AddrOfPinnedObject();
                        crlInfo.cExtension = extensions.Count;
                    }

                    // Builds the native entry array, each entry carrying one key-compromise reason
                    // extension, from the queue that now includes the loaded revocations.
                    GenerateCRLEnrtiesList(ref crlInfo);

                    uint blobSize = 0;

                    // The imported key handle is kept in cryptKey only until the finally block
                    // destroys it; the signature below is made with the provider's key-exchange
                    // key.
                    bool fRet = CAPI.CryptImportPublicKeyInfo(hProviderContext, CAPI.X509_ASN_ENCODING, ref masterCertInfo.SubjectPublicKeyInfo, ref cryptKey);
                    if (!fRet)
                    {
                        throw GenerateWin32Exception("Failed to import root certificate public key.");
                    }

                    // The first call, with a null buffer, only reports the needed size in
                    // blobSize; the second call, given a buffer of that size, signs and encodes.
                    fRet = CAPI.CryptSignAndEncodeCertificate(hProviderContext, CAPI.AT_KEYEXCHANGE,
                                                              CAPI.X509_ASN_ENCODING, CAPI.X509_CERT_CRL_TO_BE_SIGNED, ref crlInfo,
                                                              ref crlInfo.SignatureAlgorithm, IntPtr.Zero, null,
                                                              ref blobSize);
                    if (!fRet)
                    {
                        throw GenerateWin32Exception("Failed to obtain CRL buffer size.");
                    }

                    var buffer = new byte[blobSize];

                    fRet = CAPI.CryptSignAndEncodeCertificate(hProviderContext, CAPI.AT_KEYEXCHANGE,
                                                              CAPI.X509_ASN_ENCODING, CAPI.X509_CERT_CRL_TO_BE_SIGNED, ref crlInfo,
                                                              ref crlInfo.SignatureAlgorithm, IntPtr.Zero, buffer,
                                                              ref blobSize);
                    if (!fRet)
                    {
                        throw GenerateWin32Exception("Failed to generate CRL.");
                    }

                    // replace is true, so the new list takes the place of the one loaded above
                    // instead of sitting beside it.
                    AddCrlToStore(store, buffer, true);

                    return buffer;
                }
                catch (Exception exception)
                {
                    // Failures are logged once here and rethrown unchanged.
                    EventLog.ReportException("CRL generation failed with exception.", exception);
                    throw;
                }
                finally
                {
                    // Cleanup runs on success and failure alike; each resource is freed only if it
                    // was obtained, so after an early throw the still-zero pointers are skipped.
                    if (pAuthorityKeyId != IntPtr.Zero)
                    {
                        Marshal.FreeHGlobal(pAuthorityKeyId);
                    }

                    if (cryptKey != IntPtr.Zero)
                    {
                        CAPI.CryptDestroyKey(cryptKey);
                    }

                    if (pMasterCertContext != IntPtr.Zero)
                    {
                        CAPI.CertFreeCertificateContext(pMasterCertContext);
                    }

                    // The marshaled fields inside the extension and entry arrays are destroyed
                    // while their pinned buffers are still held; Dispose, last, unpins those
                    // buffers and frees the co-task memory.
                    FreeExtensionStructList(crlInfo.rgExtension, (uint)crlInfo.cExtension);
                    FreeCRLEntriesList(crlInfo.rgCRLEntry, crlInfo.cCRLEntry);

                    if (hProviderContext != IntPtr.Zero)
                    {
                        CAPI.CryptReleaseContext(hProviderContext, 0);
                    }

                    store.Close();

                    // Dispose also empties the pending queue, so each CRL generation needs fresh
                    // InsertCertificateToCRLList calls.
                    Dispose();
                }
            }
        }

        /// <summary>
        /// SAN strings added by AddSAN or read back by DecodeSANDataFromExtension; duplicates are
        /// kept.
        /// </summary>
        readonly StringCollection _SubjectAlternateNames = new StringCollection();
        /// <summary>
        /// OIDs of the optional extensions registered through the Add...Extension methods; each
        /// matching Insert method checks this collection before emitting its extension.
        /// </summary>
        readonly StringCollection _extensions = new StringCollection();
        /// <summary>
        /// EKU OIDs added through AddEnhKeyUsage and written by InsertEnchancedKeyUsageExtensions.
        /// </summary>
        readonly OidCollection _enhancedUsages = new OidCollection();

        /// <summary>
        /// Initializes a new instance of the <see cref="NSCertificateManager"/> class with default values.
        /// </summary>
        public NSCertificateManager()
        {
            // Each new instance gets a fresh random 20-byte serial rendered as a string.
            SerialNumber = StringUtils.ByteArrayToString(GetRandomSerial(kDefSerialLengthInBytes));
            SignatureAlgorithm = szSHA256Algorithm;
            KeyUsageFlags = X509KeyUsageFlags.None;
            Scope = string.Empty;
            SubjectDistinguishedName = string.Empty;

            // Both bounds default to the same instant, so a caller must set NotAfter to get a
            // usable validity period.
            NotBefore = DateTime.UtcNow;
            NotAfter = DateTime.UtcNow;

            // A fresh random password protects the PFX round trip in ConvertToX509Certificate and
            // the X509Certificate2 built from it.
            CertificatePassword = CreateCertificatePassword();
            CreateCA = false;
            PublicKey = null;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NSCertificateManager"/> class copying data from an existing X509 certificate.
        /// </summary>
        /// <param name="certificate">
        /// X509 certificate instance.
        /// </param>
        public NSCertificateManager(X509Certificate2 certificate) : this()
        {
            // The property is set first because InitializeFromX509 reads NotBefore, NotAfter,
            // Subject, PublicKey and, when there is no authority key identifier, SerialNumber from
            // it rather than from the argument.
            X509Certificate2 = certificate;

            // The random serial from the default constructor is dropped; it stays empty if the
            // certificate carries no serial data.
            SerialNumber = string.Empty;
            InitializeFromX509(certificate);
        }

        ~NSCertificateManager()
        {
            // Releases any pinned handles and co-task memory still registered when the instance is
            // collected.
            Dispose();
        }

        /// <summary>
        /// Gets or sets the subject alternate names NS certificate manager.
        /// </summary>
        /// <value>
        /// The subject alternate names.
        /// </value>
        // ReSharper disable once InconsistentNaming
        internal string SubjectAlternateNames
        {
            get { return string.Join(";", _SubjectAlternateNames.Cast<string>().ToArray()).TrimEnd(';'); }
        }

        /// <summary>
        /// Generated certificate storage instance.
        /// </summary>
        internal X509Certificate2 X509Certificate2 { get; set; }

        /// <summary>
        /// Public key, specified for certificate to generate.
        /// </summary>
        internal AsymmetricAlgorithm PublicKey { get; set; }

        /// <summary>
        /// Indictes if certificate to be generated is CA.
        /// </summary>
        internal bool CreateCA { get; set; }

        /// <summary>
        /// Certificate password.
        /// </summary>
        internal SecureString CertificatePassword { get; set; }

        /// <summary>
        /// Subject distinguished name.
        /// </summary>
        internal string SubjectDistinguishedName { get; set; }

        /// <summary>
        /// Issuer certificate serial (for autority identity extension).
        /// </summary>
        internal string IssuerSerial { get; set; }

        /// <summary>
        /// Master certificate thumbprint.
        /// </summary>
        internal string MasterCertificateThumbprint { get; set; }

        /// <summary>
        /// Master X509 certificate.
        /// </summary>
        internal X509Certificate2 MasterCertificate { get; set; }

        /// <summary>
        /// Custom EKU to be placed in the certificate.
        /// </summary>
        internal string Scope { get; set; }

        /// <summary>
        /// Generated certificate serial number as string.
        /// </summary>
        internal string SerialNumber { get; set; }

        /// <summary>
        /// Parsed certificate authority key identifier.
        /// </summary>
        internal string AuthorityKeyIdentifier { get { return _authorityKeyIdentifier; } }
        
        /// <summary>
        /// Parsed certificate subject key identifier.
        /// </summary>
        internal string SubjectKeyIdentifier { get { return _subjectKeyIdentifier; } }

        /// <summary>
        /// Certificate signature algorithm.
        /// </summary>
        internal string SignatureAlgorithm { get; set; }

        /// <summary>
        /// Generated certificate key usage flags.
        /// </summary>
        internal X509KeyUsageFlags KeyUsageFlags { get; set; }

        /// <summary>
        /// The starting date and time in local time when the certificate is valid.
        /// </summary>
        internal DateTime NotBefore { get; set; }

        /// <summary>
        /// The ending date and time in local time when the certificate is valid.
        /// </summary>
        internal DateTime NotAfter { get; set; }

        /// <summary>
        /// Indicates that x509 generation should NOT generate and set authority key identifier.
        /// </summary>
        internal bool NoAuthorityKey { get; set; }

        /// <summary>
        /// Adds custom EKU.
        /// </summary>
        /// <param name="sOID">OID to be added as EKU.</param>
        internal void AddEnhKeyUsage(string sOID)
        {
            // Each OID is wrapped in an Oid object; duplicates are not checked.
            _enhancedUsages.Add(new Oid(sOID));
        }

        /// <summary>
        /// Add specified SAN extension.
        /// </summary>
        /// <param name="sSAN"> The SAN to add.</param>
        // ReSharper disable once InconsistentNaming
        internal void AddSAN(string sSAN)
        {
            // Stored as given; InsertSANExtensions later writes every entry as a DNS name.
            _SubjectAlternateNames.Add(sSAN);
        }

        /// <summary>
        /// Adds basic constraint extension.
        /// </summary>
        internal void AddBasicConstraintsExtension()
        {
            // The Add...Extension methods only register an OID; the matching Insert method emits
            // the extension during generation.
            AddExtension(CAPI.szOID_BASIC_CONSTRAINTS2);
        }

        /// <summary>
        /// Adds subject key identifier extension.
        /// </summary>
        internal void AddSubjectKeyIdentifierExtension()
        {
            AddExtension(CAPI.szOID_SUBJECT_KEY_IDENTIFIER);
        }

        /// <summary>
        /// Adds authority key identifier extension.
        /// </summary>
        internal void AddAuthorityKeyIdentifierExtension()
        {
            AddExtension(CAPI.szOID_AUTHORITY_KEY_IDENTIFIER2);
        }

        void AddExtension(string sOid)
        {
            // Keeps each OID once, so registering it again has no further effect.
            if (!_extensions.Contains(sOid))
            {
                _extensions.Add(sOid);
            }
        }

        /// <summary>
        /// Unpins every registered GCHandle, frees every registered co-task block and empties the
        /// CRL queue. Native structures pointing into these buffers must already be encoded or
        /// destroyed, which is why the generation methods call this last in their finally blocks.
        /// </summary>
        void Dispose()
        {
            foreach (var handle in _allocatedHandles.Where(handle => handle.IsAllocated))
            {
                handle.Free();
            }
            _allocatedHandles.Clear();

            foreach (var ptr in _allocatedPointers.Where(ptr => ptr != IntPtr.Zero))
            {
                Marshal.FreeCoTaskMem(ptr);
            }
            _allocatedPointers.Clear();

            _crlSerialsToAddToCRL.Clear();
        }

        #region Encoding

        /// <summary>
        /// Pinned buffers whose addresses are stored inside native structures; they stay pinned
        /// until Dispose.
        /// </summary>
        readonly List<GCHandle> _allocatedHandles = new List<GCHandle>();
        /// <summary>
        /// Co-task memory blocks holding extension data, freed by Dispose.
        /// </summary>
        readonly List<IntPtr> _allocatedPointers = new List<IntPtr>();
        /// <summary>
        /// Hex form of the last authority key identifier written or read; set by both authority key
        /// insert methods and by InitializeFromX509.
        /// </summary>
        string _authorityKeyIdentifier = string.Empty;
        string _subjectKeyIdentifier = string.Empty;

        void InsertCRLAuthorityKeyIdentifierExtension(IntPtr KeyId, ref X509ExtensionCollection extensions)
        {
            // Builds the CRL's authority key identifier from a pointer to a CRYPTOAPI_BLOB holding
            // the issuer's key ID; a zero pointer adds nothing. Only the KeyId part of the
            // structure is filled.
            if (KeyId == IntPtr.Zero)
            {
                return;
            }

            // ReSharper disable once InconsistentNaming
            var ccrlID2 = new CAPI.CERT_AUTHORITY_KEY_ID2_INFO
                                  {
                                      KeyId = (CAPI.CRYPTOAPI_BLOB)Marshal.PtrToStructure(KeyId, typeof(CAPI.CRYPTOAPI_BLOB))
                                  };

            // The structure is marshaled into unmanaged memory and copied out as raw bytes, since
            // the encode call takes a byte array; those bytes keep KeyId's data pointer, so the
            // memory behind it must stay valid until the encoding below.
            int crlAKeyIdStructSize = Marshal.SizeOf<CAPI.CERT_AUTHORITY_KEY_ID2_INFO>(ccrlID2);

            byte[] crlAKeyIdData = new byte[crlAKeyIdStructSize];

            IntPtr crlAKeyIdPtr = Marshal.AllocHGlobal(crlAKeyIdStructSize);

            Marshal.StructureToPtr(ccrlID2, crlAKeyIdPtr, true);

            Marshal.Copy(crlAKeyIdPtr, crlAKeyIdData, 0, crlAKeyIdStructSize);
            Marshal.DestroyStructure(crlAKeyIdPtr, typeof(CAPI.CERT_AUTHORITY_KEY_ID2_INFO));
            Marshal.FreeHGlobal(crlAKeyIdPtr);

            if (ccrlID2.KeyId.pData != IntPtr.Zero)
            {
                // The key ID is also recorded as hex for the AuthorityKeyIdentifier property.
                _authorityKeyIdentifier = PtrToHexString(ccrlID2.KeyId.pData, ccrlID2.KeyId.DataLength);
            }

            int encoded = 0;
            // Two-call pattern: a null output buffer returns the encoded size in encoded, and the
            // second call writes the DER bytes.
            CAPI.CryptEncodeObject(CAPI.X509_ASN_ENCODING, CAPI.X509_AUTHORITY_KEY_ID2, crlAKeyIdData, null, ref encoded);
            byte[] extensionData = new byte[encoded];
            CAPI.CryptEncodeObject(CAPI.X509_ASN_ENCODING, CAPI.X509_AUTHORITY_KEY_ID2, crlAKeyIdData, extensionData, ref encoded);

            var akiOid = new Oid(CAPI.szOID_AUTHORITY_KEY_IDENTIFIER2);
            // The extension is marked non-critical.
            var akiExn = new X509Extension(akiOid, extensionData, false);
            extensions.Add(akiExn);
        }

        /// <summary>
        /// Emits the certificate's authority key identifier only when
        /// AddAuthorityKeyIdentifierExtension registered its OID. It names the issuer as a single
        /// directory-name entry, adds the issuer's serial, and adds the key ID unless
        /// NoAuthorityKey is set.
        /// </summary>
        void InsertAuthorityKeyIdentifierExtension(CAPI.CRYPTOAPI_BLOB certKeyIdentifier, CAPI.CRYPTOAPI_BLOB serial,
                                                   CAPI.CRYPTOAPI_BLOB issuer, ref X509ExtensionCollection extensions)
        {
            if (!_extensions.Contains(CAPI.szOID_AUTHORITY_KEY_IDENTIFIER2))
            {
                return;
            }

            GCHandle handle = default(GCHandle);
            try {
                var akID2 = new CAPI.CERT_AUTHORITY_KEY_ID2_INFO();

                CAPI.CERT_ALT_NAME_ENTRY[] entry =
                {
                    new CAPI.CERT_ALT_NAME_ENTRY {dwAltNameChoice = CAPI.CERT_ALT_NAME_DIRECTORY_NAME, Value =
                        {DirectoryName = issuer}}
                };

                // The entry array is pinned because its raw address goes into the structure bytes
                // encoded below; the finally block unpins it once encoding is done.
                handle = GCHandle.Alloc(entry, GCHandleType.Pinned);

                akID2.AuthorityCertIssuer.cAltEntry = 1;
                akID2.AuthorityCertIssuer.rgAltEntry = handle.AddrOfPinnedObject();
                akID2.AuthorityCertSerialNumber = serial;

                // With NoAuthorityKey set, KeyId stays empty and the extension carries only the
                // issuer name and serial.
                if (!NoAuthorityKey)
                {
                    akID2.KeyId = certKeyIdentifier;
                }

                var akID2StructSize = Marshal.SizeOf<CAPI.CERT_AUTHORITY_KEY_ID2_INFO>(akID2);

                byte[] akID2Data = new byte[akID2StructSize];

                IntPtr akid2Ptr = Marshal.AllocHGlobal(akID2StructSize);
                
                Marshal.StructureToPtr(akID2, akid2Ptr, true);
                
                Marshal.Copy(akid2Ptr, akID2Data, 0, akID2StructSize);
                Marshal.DestroyStructure(akid2Ptr, typeof(CAPI.CERT_AUTHORITY_KEY_ID2_INFO));
                Marshal.FreeHGlobal(akid2Ptr);

                // The hex key ID is recorded whenever the blob has data, even when NoAuthorityKey
                // kept it out of the extension.
                if (certKeyIdentifier.pData != IntPtr.Zero)
                {
                    _authorityKeyIdentifier = PtrToHexString(certKeyIdentifier.pData, certKeyIdentifier.DataLength);
                }

                int encoded = 0;
                CAPI.CryptEncodeObject(CAPI.X509_ASN_ENCODING, CAPI.X509_AUTHORITY_KEY_ID2, akID2Data, null, ref encoded);
                byte[] extensionData = new byte[encoded];
                CAPI.CryptEncodeObject(CAPI.X509_ASN_ENCODING, CAPI.X509_AUTHORITY_KEY_ID2, akID2Data, extensionData, ref encoded);

                var akiOid = new Oid(CAPI.szOID_AUTHORITY_KEY_IDENTIFIER2);
                var akiExn = new X509Extension(akiOid, extensionData, false);
                extensions.Add(akiExn);
            }
            finally {
                if(handle.IsAllocated)
                {
                    handle.Free();
                }
            }
        }

        /// <summary>
        /// Emits basic constraints only when the OID is registered. The self-signed branch marks a
        /// CA with a path length constraint of 1, allowing at most one CA certificate below it in a
        /// chain; otherwise CreateCA decides the CA flag and no path length is set.
        /// </summary>
        void InsertBasicConstraintsExtension(bool bSelfSigned, ref X509ExtensionCollection extensions)
        {
            if (!_extensions.Contains(CAPI.szOID_BASIC_CONSTRAINTS2))
            {
                return;
            }

            var bc = new CAPI.CERT_BASIC_CONSTRAINTS2_INFO();

            if (bSelfSigned)
            {
                bc.fCA = 1;
                bc.fPathLenConstraint = 1;
                bc.dwPathLenConstraint = 1;
            }
            else
            {
                bc.fCA = CreateCA ? (byte) 1 : (byte) 0;
            }

            // As in the other insert methods, the structure's marshaled bytes are what the encoder
            // receives.
            var bcStructSize = Marshal.SizeOf<CAPI.CERT_BASIC_CONSTRAINTS2_INFO>(bc);

            byte[] pBasicConstraintsData = new byte[bcStructSize];

            IntPtr pBasicConstraintsDataPtr = Marshal.AllocHGlobal(bcStructSize);

            Marshal.StructureToPtr(bc, pBasicConstraintsDataPtr, true);
            
            Marshal.Copy(pBasicConstraintsDataPtr, pBasicConstraintsData, 0, bcStructSize);
            Marshal.DestroyStructure(pBasicConstraintsDataPtr, typeof(CAPI.CERT_BASIC_CONSTRAINTS2_INFO));
            Marshal.FreeHGlobal(pBasicConstraintsDataPtr);

            GCHandle extHandle = GCHandle.Alloc(bc, GCHandleType.Pinned);

            int enSize = 0;

            CAPI.CryptEncodeObject(CAPI.X509_ASN_ENCODING, CAPI.X509_BASIC_CONSTRAINTS2, pBasicConstraintsData, null, ref enSize);
            byte[] extensionData = new byte[enSize];

            CAPI.CryptEncodeObject(CAPI.X509_ASN_ENCODING, CAPI.X509_BASIC_CONSTRAINTS2, pBasicConstraintsData, extensionData, ref enSize);

            var oid = new Oid(CAPI.szOID_BASIC_CONSTRAINTS2);
            var extension = new X509Extension(oid, extensionData, false);
            extensions.Add(extension);

            extHandle.Free();
        }

        /// <summary>
        /// Emits the subject key identifier from a hash buffer when its OID is registered; the hash
        /// is also stored as hex for SubjectKeyIdentifier.
        /// </summary>
        void InsertSubjectKeyIdentifierExtension(IntPtr pHash, int nHashSize, ref X509ExtensionCollection extensions)
        {
            if (!_extensions.Contains(CAPI.szOID_SUBJECT_KEY_IDENTIFIER))
            {
                return;
            }

            var skIData = new CAPI.CRYPTOAPI_BLOB {DataLength = nHashSize, pData = pHash};

            var offerStructSize = Marshal.SizeOf<CAPI.CRYPTOAPI_BLOB>(skIData);

            byte[] skDataPtr = new byte[offerStructSize];

            IntPtr newoffPtr = Marshal.AllocHGlobal(offerStructSize);

            Marshal.StructureToPtr(skIData, newoffPtr, true);

            Marshal.Copy(newoffPtr, skDataPtr, 0, offerStructSize);
            Marshal.DestroyStructure(newoffPtr, typeof(CAPI.CRYPTOAPI_BLOB));
            Marshal.FreeHGlobal(newoffPtr);

            _subjectKeyIdentifier = PtrToHexString(pHash, nHashSize);

            GCHandle extHandle = GCHandle.Alloc(skIData, GCHandleType.Pinned);

            int nSize = 0;
            // The OID string itself selects the structure type for the encoder; the blob bytes
            // carry the hash pointer and length.
            bool ret = CAPI.CryptEncodeObject(CAPI.X509_ASN_ENCODING, CAPI.szOID_SUBJECT_KEY_IDENTIFIER, skDataPtr, null, ref nSize);

            byte[] extensionData = new byte[nSize];
            ret = CAPI.CryptEncodeObject(CAPI.X509_ASN_ENCODING, CAPI.szOID_SUBJECT_KEY_IDENTIFIER, skDataPtr, extensionData, ref nSize);

            var oid = new Oid(CAPI.szOID_SUBJECT_KEY_IDENTIFIER);
            var extension = new X509Extension(oid, extensionData, false);
            extensions.Add(extension);

            extHandle.Free();
        }

        /// <summary>
        /// Writes Scope, if not empty, as an octet string under szOID_CEM_SCOPE. The text is UTF-16
        /// little-endian, e.g. "ab" becomes the four bytes 61 00 62 00, matching the
        /// Encoding.Unicode decode in InitializeFromX509.
        /// </summary>
        void InsertCustomScopeExtension(ref X509ExtensionCollection extensions)
        {
            if (string.IsNullOrEmpty(Scope))
            {
                return;
            }

            GCHandle handle = default(GCHandle);
            try
            {
                var buffer = Encoding.Unicode.GetBytes(Scope);
                
                // The byte buffer is pinned because the blob points at it until encoding finishes.
                handle = GCHandle.Alloc(buffer, GCHandleType.Pinned);

                var blob = new CAPI.CRYPTOAPI_BLOB {DataLength = buffer.Length, pData = handle.AddrOfPinnedObject()};

                var offerStructSize = Marshal.SizeOf<CAPI.CRYPTOAPI_BLOB>(blob);

                byte[] encData = new byte[offerStructSize];

                IntPtr ptr = Marshal.AllocHGlobal(offerStructSize);

                Marshal.StructureToPtr(blob, ptr, true);

                Marshal.Copy(ptr, encData, 0, offerStructSize);
                Marshal.DestroyStructure(ptr, typeof(CAPI.CRYPTOAPI_BLOB));
                Marshal.FreeHGlobal(ptr);

                int encoded = 0;
                CAPI.CryptEncodeObject(CAPI.X509_ASN_ENCODING, CAPI.X509_OCTET_STRING, encData, null, ref encoded);
                byte[] extensionData = new byte[encoded];
                CAPI.CryptEncodeObject(CAPI.X509_ASN_ENCODING, CAPI.X509_OCTET_STRING, encData, extensionData, ref encoded);


                var oid2 = new Oid(szOID_CEM_SCOPE);

                var extension2 = new X509Extension(oid2, extensionData, false);

                extensions.Add(extension2);
            }
            finally
            {
                if (handle.IsAllocated)
                {
                    handle.Free();
                }
            }
        }

        /// <summary>
        /// KeyUsageFlags of None adds nothing; otherwise the framework extension produces the DER
        /// bits, which are re-wrapped as non-critical under the key usage OID.
        /// </summary>
        void InsertKeyUsageExtensions(ref X509ExtensionCollection extensions)
        {
            if ((int)KeyUsageFlags == 0)
            {
                return;
            }

            var keyUsageExtn = new X509KeyUsageExtension(KeyUsageFlags, false);
            var oid = new Oid(CAPI.szOID_KEY_USAGE);
            var xte = new X509Extension(oid, keyUsageExtn.RawData, false);

            extensions.Add(xte);
        }

        /// <summary>
        /// Adds nothing when no EKU was added; otherwise all OIDs go into one non-critical
        /// extension.
        /// </summary>
        void InsertEnchancedKeyUsageExtensions(ref X509ExtensionCollection extensions)
        {
            if (_enhancedUsages.Count == 0)
            {
                return;
            }

            var keyUsageExtn = new X509EnhancedKeyUsageExtension(_enhancedUsages, false);
            var oid = new Oid(CAPI.szOID_ENHANCED_KEY_USAGE);
            var xte = new X509Extension(oid, keyUsageExtn.RawData, false);

            extensions.Add(xte);
        }

        /// <summary>
        /// Adds one non-critical SAN extension with one DNS-name entry per stored string, in
        /// insertion order.
        /// </summary>
        void InsertSANExtensions(ref X509ExtensionCollection extensions)
        {
            if (_SubjectAlternateNames.Count == 0)
            {
                return;
            }

            CAPI.CERT_ALT_NAME_ENTRY[] entry = new CAPI.CERT_ALT_NAME_ENTRY[_SubjectAlternateNames.Count];
            int count;
            for (count = 0; count < _SubjectAlternateNames.Count; ++count)
            {
                entry[count].dwAltNameChoice = CAPI.CERT_ALT_NAME_DNS_NAME;
                // Each name is copied to unmanaged memory as UTF-16, the form the DNS-name field
                // holds.
                entry[count].Value.pwszDNSName = Marshal.StringToHGlobalUni(_SubjectAlternateNames[count]);
            }

            // The entry array and header are pinned so the native pointers stay valid while
            // encoding.
            GCHandle de = GCHandle.Alloc(entry, GCHandleType.Pinned);
            var altName = new CAPI.CERT_ALT_NAME_INFO {cAltEntry = (uint) _SubjectAlternateNames.Count, rgAltEntry = de.AddrOfPinnedObject()};
            GCHandle baltName = GCHandle.Alloc(altName, GCHandleType.Pinned);

            int encoded = 0;

            CAPI.CryptEncodeObject(CAPI.X509_ASN_ENCODING, CAPI.X509_ALTERNATE_NAME, ref altName, null, ref encoded);

            byte[] extensionData = new byte[encoded];
            CAPI.CryptEncodeObject(CAPI.X509_ASN_ENCODING, CAPI.X509_ALTERNATE_NAME, ref altName, extensionData, ref encoded);

            var oid = new Oid(CAPI.szOID_SUBJECT_ALT_NAME2);
            var extension = new X509Extension(oid, extensionData, false);
            extensions.Add(extension);

            baltName.Free();
        }

        /// <summary>
        /// Builds one native extension giving the revocation reason as key compromise, used for
        /// every CRL entry. The encoded value and the pinned structure buffer are both registered,
        /// so they live until Dispose, after the CRL is signed.
        /// </summary>
        GCHandle CreateRevocationReasonExtension()
        {
            CAPI.CertExtension extn = new CAPI.CertExtension();
            int crlReason = CAPI.CRL_REASON_KEY_COMPROMISE;
            int encoded = 0;

            CAPI.CryptEncodeObject(CAPI.X509_ASN_ENCODING, CAPI.szOID_CRL_REASON_CODE, ref crlReason, null, ref encoded);
            byte[] extensionData = new byte[encoded];
            CAPI.CryptEncodeObject(CAPI.X509_ASN_ENCODING, CAPI.szOID_CRL_REASON_CODE, ref crlReason, extensionData, ref encoded);
            extn.Data.pData = Marshal.AllocCoTaskMem(encoded);
            extn.Data.DataLength = encoded;
            RegisterAllocatedPointer(extn.Data.pData);
            Marshal.Copy(extensionData, 0, extn.Data.pData, encoded);
            extn.Oid = CAPI.szOID_CRL_REASON_CODE;

            var extnBuffer = new byte[Marshal.SizeOf(typeof (CAPI.CertExtension))];          
            GCHandle extHandle = GCHandle.Alloc(extnBuffer, GCHandleType.Pinned);
            RegisterAllocatedHandle(extHandle);

            // fDeleteOld is false because the buffer is fresh and holds no earlier structure.
            Marshal.StructureToPtr(extn, extHandle.AddrOfPinnedObject(), false);

            return extHandle;
        }

        #endregion

        #region Decode

        static IntPtr DecodeAuthorityKeyIDFromExtension(IntPtr pExtensions, uint nExtensions, out bool bOldVersion)
        {
            // Decodes the authority key identifier, trying the newer OID first and then the older
            // one; bOldVersion tells which layout the returned buffer has. With neither present it
            // returns zero and bOldVersion ends up true.
            bOldVersion = false;
            int ds;
            var authkeyId = DecodeDataFromExtension(pExtensions, nExtensions, CAPI.szOID_AUTHORITY_KEY_IDENTIFIER2,
                                                    out ds);

            if (authkeyId == IntPtr.Zero)
            {
                authkeyId = DecodeDataFromExtension(pExtensions, nExtensions, CAPI.szOID_AUTHORITY_KEY_IDENTIFIER, out ds);
                bOldVersion = true;
            }

            return authkeyId;
        }

        static void DecodeIssuerSerial(IntPtr authKeyID, bool bOldVersion, out string sIssuerSerial)
        {
            // Yields the issuer serial as hex, read through the layout bOldVersion selects; with
            // no serial data the result stays an empty string.
            sIssuerSerial = string.Empty;

            if(!bOldVersion)
            {
                var authKeyId2Info =
                    (CAPI.CERT_AUTHORITY_KEY_ID2_INFO)
                    Marshal.PtrToStructure(authKeyID, typeof (CAPI.CERT_AUTHORITY_KEY_ID2_INFO));

                if (authKeyId2Info.AuthorityCertSerialNumber.pData != IntPtr.Zero)
                {
                    // Reversal turns the blob's least-significant-first bytes into normal reading
                    // order.
                    sIssuerSerial = PtrToHexString(authKeyId2Info.AuthorityCertSerialNumber.pData, authKeyId2Info.AuthorityCertSerialNumber.DataLength, true);
                }
            }
            else
            {
                var authKeyIdInfo =
                    (CAPI.CERT_AUTHORITY_KEY_ID_INFO)
                    Marshal.PtrToStructure(authKeyID, typeof (CAPI.CERT_AUTHORITY_KEY_ID_INFO));

                if (authKeyIdInfo.CertSerialNumber.pData != IntPtr.Zero)
                {
                    sIssuerSerial = PtrToHexString(authKeyIdInfo.CertSerialNumber.pData, authKeyIdInfo.CertSerialNumber.DataLength, true);
                }
            }
        }

        static IntPtr DecodeSubjectKeyIDFromExtension(IntPtr pExtensions, uint nExtensions)
        {
            // Returns a freshly allocated decoded blob, or zero when the certificate has no such
            // extension; the caller frees it.
            int ds;
            return DecodeDataFromExtension(pExtensions, nExtensions, CAPI.szOID_SUBJECT_KEY_IDENTIFIER, out ds);
        }

        static IntPtr DecodeDataFromExtension(IntPtr pExtensions, uint nExtensions, string sOID, out int dataSize, int nEncoding = -1)
        {
            // Finds sOID in a native extension array and decodes its value into a new HGlobal
            // buffer the caller must free with FreeHGlobal. A missing extension returns zero;
            // decode failures throw Win32Exception after freeing the buffer. nEncoding of -1 means
            // the OID string names the structure type, any other value is passed as a numeric
            // type.
            dataSize = 0;
            IntPtr pCertificateExtension = CAPI.CertFindExtension(sOID, nExtensions, pExtensions);

            if (pCertificateExtension == IntPtr.Zero)
            {
                return IntPtr.Zero;
            }

            var extension =
                (CAPI.CertExtension)
                Marshal.PtrToStructure(pCertificateExtension, typeof (CAPI.CertExtension));

            // The first call, with a null output, only asks for dataSize; the second decodes into
            // a buffer of that size.
            var fRet = nEncoding != -1
                           ? CAPI.CryptDecodeObject(CAPI.X509_ASN_ENCODING | CAPI.PKCS_7_ASN_ENCODING, nEncoding, extension.Data.pData,
                                                    extension.Data.DataLength, 0, IntPtr.Zero, ref dataSize)
                           : CAPI.CryptDecodeObject(CAPI.X509_ASN_ENCODING | CAPI.PKCS_7_ASN_ENCODING, sOID, extension.Data.pData,
                                                    extension.Data.DataLength, 0, IntPtr.Zero, ref dataSize);

            if (!fRet)
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }

            IntPtr ret = Marshal.AllocHGlobal(dataSize);
            if (ret == IntPtr.Zero)
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }

            try
            {
                fRet = nEncoding != -1
                           ? CAPI.CryptDecodeObject(CAPI.X509_ASN_ENCODING | CAPI.PKCS_7_ASN_ENCODING, nEncoding, extension.Data.pData,
                                                    extension.Data.DataLength, 0, ret, ref dataSize)
                           : CAPI.CryptDecodeObject(CAPI.X509_ASN_ENCODING | CAPI.PKCS_7_ASN_ENCODING, sOID, extension.Data.pData,
                                                    extension.Data.DataLength, 0, ret, ref dataSize);

                if (!fRet)
                {
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                }
            }
            catch
            {
                if (ret != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(ret);
                }
                throw;
            }

            return ret;
        }

        void DecodeSANDataFromExtension(IntPtr pExtensions, uint nExtensions)
        {
            // Appends names from the SAN extension to _SubjectAlternateNames: DNS names as text
            // and IP addresses in dotted form; other entry kinds are ignored. A failing entry is
            // logged and skipped, so the remaining entries are still read.
            int ds;
            IntPtr pEncoded = DecodeDataFromExtension(pExtensions, nExtensions, CAPI.szOID_SUBJECT_ALT_NAME2, out ds);

            if (pEncoded == IntPtr.Zero)
            {
                return;
            }

            try
            {
                var crlIssuerAltName =
                    (CAPI.CERT_ALT_NAME_INFO)
                    Marshal.PtrToStructure(pEncoded, typeof (CAPI.CERT_ALT_NAME_INFO));

                for (int i = 0; i < crlIssuerAltName.cAltEntry; ++i)
                {
                    // Entry i starts at rgAltEntry plus i structure sizes.
                    var entryOffset = (long)(crlIssuerAltName.rgAltEntry) + (i * Marshal.SizeOf(typeof(CAPI.CERT_ALT_NAME_ENTRY)));
                    var pEntry = new IntPtr(entryOffset);

                    CAPI.CERT_ALT_NAME_ENTRY alt = (CAPI.CERT_ALT_NAME_ENTRY)Marshal.PtrToStructure(pEntry, typeof(CAPI.CERT_ALT_NAME_ENTRY));
                    
                    try
                    {
                        switch (alt.dwAltNameChoice)
                        {
                            case CAPI.CERT_ALT_NAME_DNS_NAME:

                                if (alt.Value.pwszDNSName != IntPtr.Zero)
                                {
                                    _SubjectAlternateNames.Add(Marshal.PtrToStringUni(alt.Value.pwszDNSName));
                                }

                                break;

                            case CAPI.CERT_ALT_NAME_IP_ADDRESS:
                                // http://stackoverflow.com/questions/4275789/different-ip-address-salted-x509-certificate
                                var ipHex = PtrToHexString(alt.Value.IPAddress.pData, alt.Value.IPAddress.DataLength, true);
                                // Reversal makes the first address byte the lowest byte of the
                                // number parsed from the hex text, which IPAddress(long) places
                                // first: bytes 0A 00 00 01 become 0x0100000A, shown as 10.0.0.1. A
                                // 16-byte address overflows long and ends in the catch below.
                                IPAddress ipAddr = new IPAddress(long.Parse(ipHex, NumberStyles.AllowHexSpecifier));

                                _SubjectAlternateNames.Add(ipAddr.ToString());

                                break;
                        }
                    }
                    catch(Exception exception)
                    {
                        Brareza.Diagnostics.Logging.EventLog.ReportException("Failed to obtain Alt entry name from SAN.", exception);
                    }
                }
            }
            finally
            {
                // The decoded buffer is freed whether or not any entry failed.
                if (pEncoded != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(pEncoded);
                }
            }
        }

        #endregion

        #region Generation

        X509Certificate2 ConvertToX509Certificate(byte[] pbEncodedCert, uint nSize, string containerName)
        {
            // Wraps an encoded certificate in a new in-memory store, links it to the machine key
            // container containerName and its key-exchange key, exports the store as a
            // password-protected PFX and loads that into the X509Certificate2 property, which is
            // also returned.
            using (CodeProfiler profiler = CodeProfiler.StartProfiling("NSCertificateManager", "ConvertToX509Certificate"))
            { 
                // ReSharper disable InconsistentNaming
                // ReSharper disable once JoinDeclarationAndInitializer
                GCHandle handle = new GCHandle();
                IntPtr hCertStore = IntPtr.Zero;
                IntPtr pEncodedCert = IntPtr.Zero;
                IntPtr pExportPasswordUni = IntPtr.Zero;
                // ReSharper restore InconsistentNaming

                profiler?.Attach("container", containerName);
                profiler?.Attach("certificatesize", nSize);

                try
                {
                    // A new memory store, opened by provider name, that exists only for this
                    // export.
                    hCertStore = CAPI.CertOpenStore("Memory", 0, IntPtr.Zero, CAPI.CERT_STORE_CREATE_NEW_FLAG, IntPtr.Zero);
                    if (hCertStore == IntPtr.Zero)
                    {
                        throw GenerateWin32Exception("Failed to open temporary store.");
                    }

                    // ReSharper disable once InconsistentNaming
                    bool fResult = CAPI.CertAddEncodedCertificateToStore(hCertStore, CAPI.X509_ASN_ENCODING, pbEncodedCert,
                                                                         (int)nSize, CAPI.CERT_STORE_ADD_REPLACE_EXISTING,
                                                                         out pEncodedCert);
                    if (!fResult)
                    {
                        throw GenerateWin32Exception("Failed to add certificate to temporary store.");
                    }

                    // The property points at the machine key set container in which
                    // GenerateCertificate created the key; provider type and key spec must match
                    // that creation.
                    var keyProviderInfo = new CAPI.CryptKeyProviderInformation
                                          {
                                              ContainerName = containerName,
                                              ProviderType = CAPI.PROV_RSA_FULL,
                                              KeySpec = CAPI.AT_KEYEXCHANGE,
                                              Flags = CAPI.CRYPT_MACHINE_KEYSET
                                          };

                    // ReSharper disable once InconsistentNaming
                    fResult =
                        CAPI.CertSetCertificateContextProperty(pEncodedCert, CAPI.CERT_KEY_PROV_INFO_PROP_ID, 0,
                                                               ref keyProviderInfo);


                    if (!fResult)
                    {
                        throw GenerateWin32Exception("Failed to associate certificate with cryptography keys.");
                    }

                    if (CertificatePassword != null)
                    {
                        pExportPasswordUni = Marshal.SecureStringToCoTaskMemUnicode(CertificatePassword);
                    }

                    // With PublicKey set, the container holds no private key for the certificate's
                    // key, so no private-key flags are passed and the PFX carries only the
                    // certificate.
                    var exportFlags = (PublicKey == null) ? (CAPI.EXPORT_PRIVATE_KEYS | CAPI.REPORT_NOT_ABLE_TO_EXPORT_PRIVATE_KEY | CAPI.REPORT_NO_PRIVATE_KEY) : 0;

                    var exportBlob = new CAPI.CRYPTOAPI_BLOB();
                    // The first export, with an empty blob, only sets DataLength; the second
                    // writes into a pinned array of that size.
                    fResult = CAPI.PFXExportCertStoreEx(hCertStore, ref exportBlob, pExportPasswordUni, IntPtr.Zero, exportFlags);
                    if (!fResult)
                    {
                        throw GenerateWin32Exception("Failed to get certificate export blob size.");
                    }

                    var exportData = new byte[exportBlob.DataLength];

                    handle = GCHandle.Alloc(exportData, GCHandleType.Pinned);
                    exportBlob.pData = handle.AddrOfPinnedObject();

                    fResult = CAPI.PFXExportCertStoreEx(hCertStore, ref exportBlob, pExportPasswordUni, IntPtr.Zero, exportFlags);
                    if (!fResult)
                    {
                        throw GenerateWin32Exception("Failed to export certificate from temporary store.");
                    }

                    // MachineKeySet with PersistKeySet keeps the key set this import creates,
                    // while GenerateCertificate afterwards deletes only its own temporary
                    // container.
                    return X509Certificate2 = new X509Certificate2(exportData, CertificatePassword,
                                                                   X509KeyStorageFlags.MachineKeySet |
                                                                   X509KeyStorageFlags.Exportable |
                                                                   X509KeyStorageFlags.PersistKeySet);
                }
                finally
                {
                    // ZeroFree wipes the plain-text password copy before freeing it; the store is
                    // closed before the added context is freed.
                    if (handle.IsAllocated)
                    {
                        handle.Free();
                    }
                    if (pExportPasswordUni != IntPtr.Zero)
                    {
                        Marshal.ZeroFreeCoTaskMemUnicode(pExportPasswordUni);
                    }

                    if (hCertStore != IntPtr.Zero)
                    {
                        CAPI.CertCloseStore(hCertStore, 0);
                    }

                    if(pEncodedCert != IntPtr.Zero)
                    {
                        CAPI.CertFreeCertificateContext(pEncodedCert);
                    }
                }
                // ReSharper restore InconsistentNaming
            }
        }

        // ReSharper disable once TooManyArguments
        IntPtr LocateMasterCertificate(string sThumbprint, out IntPtr hProviderContext, out IntPtr KeyID, out uint issuerKeyType)
        {
            // Looks for a certificate with private key data by thumbprint, first in local machine
            // stores, then in current user stores, each in the listed order, and returns the first
            // context found. A failure in one store is logged and the search moves on; zero means
            // no store had it.
            using (CodeProfiler profiler = CodeProfiler.StartProfiling("NSCertificateManager", "LocateMasterCertificate"))
            { 
                profiler?.Attach("thumbprint", sThumbprint);

                hProviderContext = IntPtr.Zero;
                KeyID = IntPtr.Zero;
                issuerKeyType = 0;

                // string.Empty and uint.MaxValue end the two loops. E.g. a certificate held only
                // in the current user's MY store is found on the tenth attempt, after all eight
                // local machine stores and the current user's Root.
                string[] storages =
                {
                    "Root",
                    "MY",
                    "Trust",
                    "CA",
                    "TrustedPublisher",
                    "TrustedPeople",
                    "AddressBook",
                    "AuthRoot",
                    string.Empty
                };
                uint[] flags =
                {
                    CAPI.CERT_SYSTEM_STORE_LOCAL_MACHINE,
                    CAPI.CERT_SYSTEM_STORE_CURRENT_USER,
                    uint.MaxValue
                };

                int group = 0;
                // Non-hex characters such as spaces are stripped before conversion.
                var thumbprint = StrToByteArray(sThumbprint);
                while (flags[group] != uint.MaxValue)
                {
                    for (int storage = 0; storages[storage] != string.Empty; ++storage)
                    {
                        try
                        {
                            IntPtr pCertContext;
                            // FindCertificate resets its out values at the start of each attempt.
                            FindCertificate(out pCertContext, thumbprint, storages[storage], flags[group], out hProviderContext, out KeyID, out issuerKeyType);
                            if (pCertContext != IntPtr.Zero)
                            {
                                return pCertContext;
                            }
                        }
                        catch (Exception exception)
                        {
                            EventLog.ReportException("Failed to locate ceritificate by thumbrint.", exception);
                        }
                    }
                    ++group;
                }
            // ReSharper restore InconsistentNaming
            }

            return IntPtr.Zero;
        }

        GCHandle GeneratePublicKey(IntPtr hProviderContext, out IntPtr cryptKey, out int publicKeyLen)
        {
            // ReSharper disable InconsistentNaming
            using (CodeProfiler profiler = CodeProfiler.StartProfiling("NSCertificateManager", "GeneratePublicKey"))
            { 
                // 2048 bit key, CRYPT_EXPORTABLE
                const uint keyGenerationFlags = (2048u << 16) | 1u;

                GCHandle handle;
                bool fRet;
                cryptKey = IntPtr.Zero;
                publicKeyLen = 0;

                if (PublicKey == null)
                {
                    fRet = CAPI.CryptGenKey(hProviderContext, CAPI.AT_KEYEXCHANGE, keyGenerationFlags,
                                            ref cryptKey);
                    if (!fRet)
                    {
                        throw GenerateWin32Exception("Failed to generate key pair.");
                    }


                    // Size query first, then the export into a pinned buffer; the exported
                    // structure's pointers refer into that same buffer, so it must stay pinned
                    // while used.
                    fRet = CAPI.CryptExportPublicKeyInfo(hProviderContext, CAPI.AT_KEYEXCHANGE, CAPI.X509_ASN_ENCODING,
                                                         IntPtr.Zero, ref publicKeyLen);
                    if (!fRet)
                    {
                        throw GenerateWin32Exception("Failed to query public key information size.");
                    }

                    var publicKeyBuffer = new byte[publicKeyLen];
                    handle = GCHandle.Alloc(publicKeyBuffer, GCHandleType.Pinned);

                    fRet = CAPI.CryptExportPublicKeyInfo(hProviderContext, CAPI.AT_KEYEXCHANGE, CAPI.X509_ASN_ENCODING,
                                                         handle.AddrOfPinnedObject(), ref publicKeyLen);
                    if (!fRet)
                    {
                        throw GenerateWin32Exception("Failed to export public key information.");
                    }
                }
                else
                {
                    var rsa = (RSA) PublicKey;
                    if (rsa == null)
                    {
                        throw new Exception("Invalid public key specified.");
                    }

                    // Only the public parameters are exported; no private key for this key is
                    // needed when a master signs.
                    var pk = rsa.ExportParameters(false);
                    var dp = PublicKeyConverter.ConvertPublicKeyToDER(pk);

                    var dpHandle = new GCHandle();

                    try
                    {
                        dpHandle = GCHandle.Alloc(dp, GCHandleType.Pinned);
                    
                        // Two-call decode: the first gets the size, the second fills the pinned
                        // buffer.
                        fRet = CAPI.CryptDecodeObject(CAPI.X509_ASN_ENCODING, CAPI.X509_PUBLIC_KEY_INFO, dpHandle.AddrOfPinnedObject(), dp.Length, 0, IntPtr.Zero, ref publicKeyLen);
                        if(!fRet)
                        {
                            throw GenerateWin32Exception("Failed to get decoded public key information size.");
                        }

                        var publicKeyBuffer = new byte[publicKeyLen];

                        handle = GCHandle.Alloc(publicKeyBuffer, GCHandleType.Pinned);

                        fRet = CAPI.CryptDecodeObject(CAPI.X509_ASN_ENCODING, CAPI.X509_PUBLIC_KEY_INFO, dpHandle.AddrOfPinnedObject(), dp.Length, 0, handle.AddrOfPinnedObject(), ref publicKeyLen);
                        if (!fRet)
                        {
                            throw GenerateWin32Exception("Failed to decode public key information.");
                        }

                        fRet = CAPI.CryptImportPublicKeyInfo(hProviderContext, CAPI.X509_ASN_ENCODING,
                                                             handle.AddrOfPinnedObject(), ref cryptKey);
                        if (!fRet)
                        {
                            throw GenerateWin32Exception("Failed to import custom public key.");
                        }
                    }
                    finally
                    {
                        // Only the DER input is unpinned here; the decoded buffer stays pinned and
                        // is returned.
                        if(dpHandle.IsAllocated)
                        {
                            dpHandle.Free();
                        }
                    }
                }

                return handle;
            }
        }

        internal X509Certificate2 GenerateCertificate()
        {
            // Builds, signs and returns a certificate from the instance's properties; a subject DN
            // is required. It creates a new machine key container for the subject key, deletes it
            // in finally, and ends with Dispose, which also clears pinned buffers and queued CRL
            // serials.
            if (string.IsNullOrEmpty(SubjectDistinguishedName))
            {
                throw new InvalidOperationException("Subject distinguished name is not specified.");
            }

            GCHandle keyData = default(GCHandle);

            IntPtr hProviderContext = IntPtr.Zero;
            IntPtr cryptKey = IntPtr.Zero;
            IntPtr pIssuerCertContext = IntPtr.Zero;
            IntPtr hIssuerProviderContext = IntPtr.Zero;
            IntPtr pAuthorityKeyId = IntPtr.Zero;
            uint issuerKeyType = CAPI.AT_KEYEXCHANGE;

            CAPI.CERT_INFO certInfo = default(CAPI.CERT_INFO);
            // A random name keeps the container apart from existing key sets;
            // ConvertToX509Certificate links to it and the finally block deletes it.
            var containerName = Guid.NewGuid().ToString();
            var extensions = new X509ExtensionCollection();
            // ReSharper restore InconsistentNaming

            var certInfoBc = new CAPI.CERT_INFO
                             {
                                 dwVersion = CAPI.CERT_V3
                             };

            try
            {
                // Self-signed means neither a thumbprint nor a master certificate was given.
                var bSelfSigned = string.IsNullOrEmpty(MasterCertificateThumbprint) && MasterCertificate == null;
                // A self-signed certificate is signed with the newly generated key, so a preset
                // public key is dropped, and the property stays cleared afterwards.
                if (bSelfSigned && PublicKey != null)
                {
                    // ReSharper disable once RedundantAssignment
                    PublicKey = null;
                    EventLog.ReportVerbose("Public key can't be preset for selfsigned certificates, ignoring it.");
                }

                // ReSharper disable once InconsistentNaming
                EncodeSubjectDN(SubjectDistinguishedName, ref certInfoBc.Subject);

                if (bSelfSigned)
                {
                    // The self-signed issuer name equals the subject name, encoded a second time.
                    EncodeSubjectDN(SubjectDistinguishedName, ref certInfoBc.Issuer);
                }
                else
                {
                    // A MasterCertificate object takes precedence over the thumbprint; both paths
                    // return the issuer context, its key provider, its decoded subject key ID and
                    // its key spec.
                    pIssuerCertContext = MasterCertificate == null
                                                 ? LocateMasterCertificate(MasterCertificateThumbprint, out hIssuerProviderContext, out pAuthorityKeyId, out issuerKeyType)
                                                 : LoadMasterCertificate(MasterCertificate, out hIssuerProviderContext, out pAuthorityKeyId, out issuerKeyType);

                    if (pIssuerCertContext == IntPtr.Zero)
                    {
                        throw new Win32Exception(Marshal.GetLastWin32Error());
                    }

                    var issuerCertContext =
                        (CAPI.CERT_CONTEXT)
                        Marshal.PtrToStructure(pIssuerCertContext, typeof(CAPI.CERT_CONTEXT));

                    certInfo = (CAPI.CERT_INFO)Marshal.PtrToStructure(issuerCertContext.pCertInfo, typeof(CAPI.CERT_INFO));

                    // The new certificate's issuer is the master's subject; certInfo is kept for
                    // the master's serial and issuer, used in the authority key identifier.
                    certInfoBc.Issuer = certInfo.Subject;
                }

                // ReSharper disable once InconsistentNaming
                bool fRet = CAPI.CryptAcquireContextW(out hProviderContext, containerName, null, CAPI.PROV_RSA_FULL,
                                                      CAPI.CRYPT_NEWKEYSET | CAPI.CRYPT_MACHINE_KEYSET);
                if (!fRet)
                {
                    throw GenerateWin32Exception("Failed to acquire crypto provider context.");
                }

                keyData = GeneratePublicKey(hProviderContext, out cryptKey, out var publicKeyLen);

                // The structure is read out of the pinned buffer and its key pointer still refers
                // into that buffer, so keyData is freed only in finally, after signing.
                certInfoBc.SubjectPublicKeyInfo = (CAPI.CERT_PUBLIC_KEY_INFO)Marshal.PtrToStructure(keyData.AddrOfPinnedObject(), typeof(CAPI.CERT_PUBLIC_KEY_INFO));

                // SHA-1 hash of the publicKeyLen bytes GeneratePublicKey placed in the buffer; it
                // becomes the subject key identifier and, for self-signed output, the authority
                // key ID. Registering it lets Dispose unpin it.
                var publicKeyHashGCHandle = HashData(hProviderContext, keyData.AddrOfPinnedObject(), publicKeyLen, out var publicKeyHashLen);
                RegisterAllocatedHandle(publicKeyHashGCHandle);

                // The hex serial becomes bytes and then a least-significant-first blob; an empty
                // SerialNumber throws.
                ConvertSerialToCryptoBlob(StrToByteArray(SerialNumber), ref certInfoBc.SerialNumber);

                // ReSharper disable once AssignNullToNotNullAttribute
                certInfoBc.SignatureAlgorithm.pszObjId = SignatureAlgorithm;
                certInfoBc.SignatureAlgorithm.Parameters.DataLength = 0;
                certInfoBc.SignatureAlgorithm.Parameters.pData = IntPtr.Zero;

                // Validity bounds are stored as UTC FILETIME values; ToFileTimeUtc converts a
                // local DateTime first.
                DateTimeToFiletime(ref certInfoBc.NotBefore, NotBefore.ToFileTimeUtc());

                DateTimeToFiletime(ref certInfoBc.NotAfter, NotAfter.ToFileTimeUtc());

                InsertSubjectKeyIdentifierExtension(publicKeyHashGCHandle.AddrOfPinnedObject(), publicKeyHashLen, ref extensions);

                // A signed certificate needs the master's subject key identifier here, so a master
                // without one gets no authority key identifier; either way the extension is added
                // only if its OID was registered.
                if(bSelfSigned || pAuthorityKeyId != IntPtr.Zero)
                {
                    var akiBlob = bSelfSigned ?
                                      
                                      new CAPI.CRYPTOAPI_BLOB
                                      {
                                          DataLength = publicKeyHashLen,
                                          pData = publicKeyHashGCHandle.AddrOfPinnedObject()
                                      }
                            :
                                      (CAPI.CRYPTOAPI_BLOB)Marshal.PtrToStructure(pAuthorityKeyId, typeof(CAPI.CRYPTOAPI_BLOB));

                    // Self-signed output uses its own serial and issuer name, which equals its
                    // subject; otherwise the master's serial and the master's issuer name are
                    // used.
                    InsertAuthorityKeyIdentifierExtension(akiBlob, bSelfSigned ? certInfoBc.SerialNumber : certInfo.SerialNumber, bSelfSigned ? certInfoBc.Issuer : certInfo.Issuer, ref extensions);
                }

                // Extensions appear in the certificate in the order added: subject key ID,
                // authority key ID, EKU, SAN, key usage, scope, basic constraints.
                InsertEnchancedKeyUsageExtensions(ref extensions);
                InsertSANExtensions(ref extensions);
                InsertKeyUsageExtensions(ref extensions);
                InsertCustomScopeExtension(ref extensions);
                InsertBasicConstraintsExtension(bSelfSigned, ref extensions);

                var extHandle = GetExtentionsArrayPointer(extensions);
                if(extHandle.IsAllocated)
                {
                    certInfoBc.rgExtension = extHandle.AddrOfPinnedObject();
                    certInfoBc.cExtension = (uint)extensions.Count;
                }

                if(bSelfSigned)
                {
                    EventLog.ReportVerbose("Generating self-signed certificate '" + SubjectDistinguishedName + "'");

                    // ReSharper disable once InconsistentNaming
                    uint nBlobSize = 0;

                    // Signed with the new key in hProviderContext as the key-exchange key, using
                    // the size-then-encode pair of calls.
                    fRet = CAPI.CryptSignAndEncodeCertificate(hProviderContext, CAPI.AT_KEYEXCHANGE,
                                                              CAPI.X509_ASN_ENCODING, CAPI.X509_CERT_TO_BE_SIGNED, ref certInfoBc,
                                                              ref certInfoBc.SignatureAlgorithm, IntPtr.Zero, null,
                                                              ref nBlobSize);
                    if (!fRet)
                    {
                        throw GenerateWin32Exception("Failed to obtain encoded certificate size.");
                    }

                    var encodedBuffer = new byte[nBlobSize];

                    fRet = CAPI.CryptSignAndEncodeCertificate(hProviderContext, CAPI.AT_KEYEXCHANGE,
                                                              CAPI.X509_ASN_ENCODING, CAPI.X509_CERT_TO_BE_SIGNED, ref certInfoBc,
                                                              ref certInfoBc.SignatureAlgorithm, IntPtr.Zero, encodedBuffer,
                                                              ref nBlobSize);
                    if (!fRet)
                    {
                        throw GenerateWin32Exception("Failed to obtain encoded certificate.");
                    }

                    return ConvertToX509Certificate(encodedBuffer, nBlobSize, containerName);
                }

                EventLog.ReportVerbose("Generating signed certificate '" + SubjectDistinguishedName + "' Master certificate thumbprint '" + MasterCertificateThumbprint + "'");

                uint blobSize = 0;
                // Signed with the master's provider and its own key spec, which
                // LoadCertificateDataFromContext read from the master's key property.
                fRet = CAPI.CryptSignAndEncodeCertificate(hIssuerProviderContext, issuerKeyType,
                                                          CAPI.X509_ASN_ENCODING, CAPI.X509_CERT_TO_BE_SIGNED, ref certInfoBc,
                                                          ref certInfoBc.SignatureAlgorithm, IntPtr.Zero, null,
                                                          ref blobSize);
                if (!fRet)
                {
                    throw GenerateWin32Exception("Failed to acquire encoded certificate size.");
                }

                var buffer = new byte[blobSize];
                fRet = CAPI.CryptSignAndEncodeCertificate(hIssuerProviderContext, issuerKeyType,
                                                          CAPI.X509_ASN_ENCODING, CAPI.X509_CERT_TO_BE_SIGNED, ref certInfoBc,
                                                          ref certInfoBc.SignatureAlgorithm, IntPtr.Zero, buffer,
                                                          ref blobSize);
                if (!fRet)
                {
                    throw GenerateWin32Exception("Failed to acquire encoded certificate.");
                }

                // The same container name is passed because the subject's key, or the imported
                // public key, sits in that container.
                return ConvertToX509Certificate(buffer, blobSize, containerName);
            }
            catch(Exception exception)
            {
                EventLog.ReportException("Cetificate generation failed with exception.", exception);
                throw;
            }
            finally
            {
                // Marshaled fields of the extension array are destroyed before Dispose unpins the
                // buffer.
                FreeExtensionStructList(certInfoBc.rgExtension, certInfoBc.cExtension);

                if (keyData.IsAllocated)
                {
                    keyData.Free();
                }

                if (pAuthorityKeyId != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(pAuthorityKeyId);
                }

                if (cryptKey != IntPtr.Zero)
                {
                    CAPI.CryptDestroyKey(cryptKey);
                }

                if (pIssuerCertContext != IntPtr.Zero)
                {
                    // LoadMasterCertificate imported the master key into a new machine key
                    // container, which is deleted once the signing is done.
                    if (MasterCertificate != null)
                    {
                        DeleteKeyContainer(pIssuerCertContext);
                    }
                    CAPI.CertFreeCertificateContext(pIssuerCertContext);
                }

                if (hIssuerProviderContext != IntPtr.Zero)
                {
                    CAPI.CryptReleaseContext(hIssuerProviderContext, 0);
                }

                // Releasing the handle first, then acquiring with CRYPT_DELETEKEYSET removes the
                // temporary container; the handle that call returns is not used.
                if (hProviderContext != IntPtr.Zero)
                {
                    CAPI.CryptReleaseContext(hProviderContext, 0);
                    // ReSharper disable once TooManyArguments
                    CAPI.CryptAcquireContextW(out hProviderContext, containerName, null, CAPI.PROV_RSA_FULL, CAPI.CRYPT_DELETEKEYSET | CAPI.CRYPT_MACHINE_KEYSET);
                }

                // Runs after every native structure above is freed, so the pinned buffers they
                // referenced can now be released.
                Dispose();
            }
        }

        #endregion

        #region Helpers
        
        #region Registration

        void RegisterAllocatedHandle(GCHandle handle)
        {
            // Registered handles stay pinned until Dispose; used for buffers whose addresses live
            // inside native structures beyond the method that made them.
            _allocatedHandles.Add(handle);
        }

        void RegisterAllocatedPointer(IntPtr pointer)
        {
            // Blocks must come from AllocCoTaskMem, because Dispose frees them with FreeCoTaskMem.
            _allocatedPointers.Add(pointer);
        }

        #endregion

        #region Common throw helpers

        static Win32Exception GenerateWin32Exception(string sError)
        {
            // Logs the message with the last Win32 error appended without a separator, e.g.
            // "Failed to generate CRL.Failure code:5", and returns the exception instead of
            // throwing it, so callers write throw GenerateWin32Exception(...).
            int err = Marshal.GetLastWin32Error();
            Brareza.Diagnostics.Logging.EventLog.ReportError(sError + "Failure code:" + err);
            return new Win32Exception(err);
        }

        #endregion

        #region String helpers

        static string PtrToHexString(IntPtr ptr, int nDataLength, bool bReverseBytes = false)
        {
            // Copies nDataLength bytes from native memory and formats them with StringUtils;
            // bReverseBytes turns a least-significant-first integer blob into reading order.
            byte[] tmpData = new byte[nDataLength];
            Marshal.Copy(ptr, tmpData, 0, nDataLength);
            return StringUtils.ByteArrayToString(bReverseBytes ? tmpData.Reverse().ToArray() : tmpData);
        }

        static byte[] GetRandomSerial(int bBytes)
        {
            // Fills bBytes with cryptographically random bytes and clears the high bit of the
            // first, so the serial, read most significant byte first, is a positive DER INTEGER;
            // e.g. a first byte 0xC3 becomes 0x43.
            var serial = new byte[bBytes];
            using (var rnd = new RNGCryptoServiceProvider())
            {
                rnd.GetBytes(serial);
            }
            serial[0] &= 0x7f;
            return serial;
        }

        static byte[] StrToByteArray(string str)
        {
            // Turns a hex string into bytes after removing every non-hex character, e.g. "ab
            // cd:EF" gives 0xAB, 0xCD, 0xEF; an empty string gives an empty array, and an odd
            // digit count makes the last Substring call throw.
            str = Regex.Replace(str, "[^a-fA-F0-9]", string.Empty);

            int len = str.Length;
            var b = new byte[len / 2];
            for (int i = 0; i < len; i += 2)
            {
                b[i / 2] = Convert.ToByte(str.Substring(i, 2), 16);
            }

            return b;
        }

        #endregion

        #region Common data helpers
        
        static SecureString CreateCertificatePassword()
        {
            // Builds a 30-character password, each character picked from the character set by a
            // random 32-bit number reduced modulo the set length.
            var randomBuffer = new byte[4];
            var provider = new RNGCryptoServiceProvider();
            const string sValidCharacters = "abcdefgijkmnopqrstwxyzABCDEFGHJKLMNPQRSTWXYZ123456789*$-+?_&=!";
            var invalidCharacters = sValidCharacters.ToCharArray();

            var password = new SecureString();

            for (int i = 0; i < 30; ++i)
            {
                // Fill the buffer with random bytes.
                provider.GetBytes(randomBuffer);

                // Convert the random bytes to an integer value.
                var num = BitConverter.ToInt32(randomBuffer, 0);

                password.AppendChar(invalidCharacters[Math.Abs(num) % invalidCharacters.Length]);
            }

            return password;
        }

        static void DateTimeToFiletime(ref System.Runtime.InteropServices.ComTypes.FILETIME ft, long time)
        {
            // Splits a 64-bit FILETIME value into two 32-bit halves keeping the bit patterns, e.g.
            // 0x01D2345612345678 gives high 0x01D23456 and low 0x12345678.
            ft.dwLowDateTime = (int)(time & 0xffffffffL);
            ft.dwHighDateTime = (int)(time >> 32);
        }

        #endregion

        static GCHandle HashData(IntPtr hProviderContext, IntPtr pData, int nDataSize, out int nHashSize)
        {
            // Hashes nDataSize bytes with SHA-1 through the provider and returns the digest in a
            // pinned buffer handle the caller must free or register, with its length, 20 bytes for
            // SHA-1, in nHashSize. The hash object is destroyed on every path.
            IntPtr hHash = IntPtr.Zero;
            // ReSharper disable once InconsistentNaming
            bool fRet = CAPI.CryptCreateHash(hProviderContext, CAPI.CALG_SHA1, IntPtr.Zero, 0, ref hHash);
            if (!fRet)
            {
                throw GenerateWin32Exception("Failed to create HASH algo.");
            }

            try
            {
                fRet = CAPI.CryptHashData(hHash, pData, nDataSize, 0);
                if (!fRet)
                {
                    throw GenerateWin32Exception("Failed to generate HASH for data.");
                }

                nHashSize = 0;
                // Size query with a null buffer, then the value into a pinned array of that size.
                fRet = CAPI.CryptGetHashParam(hHash, CAPI.HP_HASHVAL, IntPtr.Zero, ref nHashSize, 0);
                if (!fRet)
                {
                    throw GenerateWin32Exception("Failed to obtain generated HASH size.");
                }

                byte[] bHashData = new byte[nHashSize];
                var gcHandle = GCHandle.Alloc(bHashData, GCHandleType.Pinned);

                fRet = CAPI.CryptGetHashParam(hHash, CAPI.HP_HASHVAL, gcHandle.AddrOfPinnedObject(), ref nHashSize, 0);
                if (!fRet)
                {
                    throw GenerateWin32Exception("Failed to obtain generated HASH.");
                }

                return gcHandle;
            }
            finally
            {
                if (hHash != IntPtr.Zero)
                {
                    CAPI.CryptDestroyHash(hHash);
                }
            }
        }

        /// <summary>
        /// Creates the pinned array of extentions being added to target X509 certificate.
        /// <seealso cref="AllocateCertificateExtensionStructArray"/>.
        /// </summary>
        /// <remarks> .
        /// Caller of this function must free the return extentions handler.
        /// </remarks>
        GCHandle GetExtentionsArrayPointer(X509ExtensionCollection extensions)
        {
            // An empty collection returns an unallocated handle, which callers check through
            // IsAllocated before setting rgExtension.
            if (extensions.Count == 0)
            {
                return new GCHandle();
            }

            // ReSharper disable once SuggestVarOrType_Elsewhere
            var certExtensions = new CAPI.CertExtension[extensions.Count];

            int i;
            for (i = 0; i < extensions.Count; i++)
            {
                // Critical is marshaled as 1 or 0, and the data pointer stays zero for an
                // extension with no raw bytes.
                certExtensions[i] = new CAPI.CertExtension
                                    {
                                        Oid = extensions[i].Oid.Value,
                                        Critical = ( (extensions[i].Critical == true) ? 1 : 0 ),
                                        Data =
                                        {
                                            pData = IntPtr.Zero,
                                            DataLength = extensions[i].RawData.Length
                                        }
                                    };

                if (certExtensions[i].Data.DataLength > 0)
                {
                    // The raw DER bytes go to co-task memory registered for Dispose, since the
                    // native structure holds only a pointer to them.
                    certExtensions[i].Data.pData = Marshal.AllocCoTaskMem(certExtensions[i].Data.DataLength);
                    RegisterAllocatedPointer(certExtensions[i].Data.pData);

                    Marshal.Copy(extensions[i].RawData, 0, certExtensions[i].Data.pData, certExtensions[i].Data.DataLength);
                }
            }

            // The native array is registered as well; FreeExtensionStructList must run on it
            // before Dispose releases it.
            var gcHandle = AllocateCertificateExtensionStructArray(certExtensions);
            RegisterAllocatedHandle(gcHandle);

            return gcHandle;
        }

        /// <summary>
        /// Allocates<see cref="GCHandle"/>  for an array of given <see cref="CAPI.CertExtension"/> structures.
        /// </summary>
        /// <param name="nativeExtensionArray">
        /// The list of native <see cref="CAPI.CertExtension"/>.
        /// </param>
        /// <returns>
        /// The <see cref="GCHandle"/> which represents a pinned array of the given extentions.
        /// </returns>
        static GCHandle AllocateCertificateExtensionStructArray(IList<CAPI.CertExtension> nativeExtensionArray)
        {
            // ReSharper disable once InconsistentNaming
            GCHandle gcHandle = default(GCHandle);

            // An empty list returns a default, unallocated handle.
            if (nativeExtensionArray.Count > 0)
            {
                // checked makes an oversized count throw OverflowException instead of allocating a
                // wrapped-around size.
                var buffer = new byte[checked(Marshal.SizeOf(typeof(CAPI.CertExtension)) * nativeExtensionArray.Count)];
                gcHandle = GCHandle.Alloc(buffer, GCHandleType.Pinned);

                IntPtr ptr = gcHandle.AddrOfPinnedObject();

                for (int i = 0; i < nativeExtensionArray.Count; i++)
                {
                    // Element i is written at the base address plus i structure sizes, with all
                    // arithmetic checked.
                    var ulongPtr = checked((uint)i * (uint)Marshal.SizeOf(typeof(CAPI.CertExtension)));

                    var endPtr = checked(ulongPtr + (ulong)ptr.ToInt64());

                    var entryPtr = new IntPtr(checked((long)endPtr));

                    Marshal.StructureToPtr(nativeExtensionArray[i], entryPtr, false);
                }
            }

            return gcHandle;
        }

        static void FreeExtensionStructList(IntPtr pExtensions, uint nExtensions)
        {
            // Destroys each marshaled CertExtension in place so memory the marshaler allocated for
            // its fields is released; the array buffer itself stays with its pinned handle. A zero
            // pointer, as left when there are no extensions, does nothing.
            if (pExtensions == IntPtr.Zero)
            {
                return;
            }

            for (int i = 0; i < nExtensions; i++)
            {
                var entryOffset = (uint)(i * Marshal.SizeOf(typeof(CAPI.CertExtension)));
                var ptr = entryOffset + pExtensions.ToInt64();
                IntPtr entryPtr = new IntPtr(ptr);
                Marshal.DestroyStructure(entryPtr, typeof(CAPI.CertExtension));
            }
        }

        void ConvertSerialToCryptoBlob(ICollection<byte> serialNumber, ref CAPI.CRYPTOAPI_BLOB serialApiBlob)
        {
            // Reverses the most-significant-first serial bytes into a pinned copy, e.g. 01 02 03
            // becomes 03 02 01, and points the blob at it; the copy stays pinned until Dispose. An
            // empty serial throws.
            if (serialNumber.Count == 0)
            {
                throw new InvalidOperationException("Invalid serial number specified.");
            }

            var gcHandle = GCHandle.Alloc(serialNumber.Reverse().ToArray(), GCHandleType.Pinned);
            serialApiBlob.DataLength = serialNumber.Count;
            serialApiBlob.pData = gcHandle.AddrOfPinnedObject();
            RegisterAllocatedHandle(gcHandle);
        }

        void GenerateCRLEnrtiesList(ref CAPI.CRL_INFO clrInfo)
        {
            // Converts the pending queue into a pinned native CRL_ENTRY array on clrInfo; an empty
            // queue leaves clrInfo unchanged.
            if (_crlSerialsToAddToCRL.Count == 0)
            {
                return;
            }

            // ReSharper disable once SuggestVarOrType_Elsewhere
            var certEntries = new CAPI.CRL_ENTRY[_crlSerialsToAddToCRL.Count];

            int count;
            for (count = 0; count < _crlSerialsToAddToCRL.Count; ++count)
            {
                certEntries[count].RevocationDate = _crlSerialsToAddToCRL[count]._revocationDate;

                // Each serial and reason extension is pinned and registered, so the entries stay
                // valid until Dispose runs after signing.
                ConvertSerialToCryptoBlob(_crlSerialsToAddToCRL[count]._serial, ref certEntries[count].SerialNumber);
                certEntries[count].cExtension = 1;
                certEntries[count].rgExtension = CreateRevocationReasonExtension().AddrOfPinnedObject();
            }

            // checked guards the buffer size against overflow.
            var buffer = new byte[checked(Marshal.SizeOf(typeof(CAPI.CRL_ENTRY))* _crlSerialsToAddToCRL.Count)];
            var gcHandle = GCHandle.Alloc(buffer, GCHandleType.Pinned);
            RegisterAllocatedHandle(gcHandle);

            IntPtr ptr = gcHandle.AddrOfPinnedObject();

            for (int i = 0; i < _crlSerialsToAddToCRL.Count; i++)
            {
                var ulongPtr = checked((uint)i * (uint)Marshal.SizeOf(typeof(CAPI.CRL_ENTRY)));

                var endPtr = checked(ulongPtr + (ulong)ptr.ToInt64());

                var entryPtr = new IntPtr(checked((long)endPtr));

                Marshal.StructureToPtr(certEntries[i], entryPtr, false);
            }

            // Count and array address are set only once every entry is written.
            clrInfo.cCRLEntry = _crlSerialsToAddToCRL.Count;
            clrInfo.rgCRLEntry = ptr;
        }

        static void FreeCRLEntriesList(IntPtr pEntries, int nEntries)
        {
            // Destroys each entry's marshaled reason extension and then the entry structure; the
            // buffers stay with their registered handles until Dispose. With zero entries nothing
            // runs.
            for (int i = 0; i < nEntries; i++)
            {
                var entryOffset = (uint)(i * Marshal.SizeOf(typeof(CAPI.CRL_ENTRY)));
                var ptr = entryOffset + pEntries.ToInt64();
                IntPtr entryPtr = new IntPtr(ptr);

                var entry =
                    (CAPI.CRL_ENTRY)
                    Marshal.PtrToStructure(entryPtr, typeof(CAPI.CRL_ENTRY));

                if(entry.rgExtension != IntPtr.Zero)
                {
                    Marshal.DestroyStructure(entry.rgExtension, typeof(CAPI.CertExtension));
                }

                Marshal.DestroyStructure(entryPtr, typeof(CAPI.CRL_ENTRY));
            }
        }

        // ReSharper disable once InconsistentNaming
        void EncodeSubjectDN(string sSDN, ref CAPI.CRYPTOAPI_BLOB nameBlob)
        {
            // Encodes an X.500 string such as "CN=host1, O=Org" into a DER name with
            // CertStrToNameW, querying the size first, then pins the result and points nameBlob at
            // it. The pin is registered, so the name stays valid until Dispose; a string the call
            // rejects throws.
            int len = 0;

            var strHandle = GCHandle.Alloc(sSDN, GCHandleType.Pinned);
            byte[] encodedBytes;

            try
            {
                var fRet = CAPI.CertStrToNameW(CAPI.X509_ASN_ENCODING, sSDN, CAPI.CERT_X500_NAME_STR, IntPtr.Zero, null, ref len, IntPtr.Zero);
                if (!fRet)
                {
                    throw GenerateWin32Exception("Failed to obtain encoded name blob size.");
                }

                encodedBytes = new byte[len];

                fRet = CAPI.CertStrToNameW(CAPI.X509_ASN_ENCODING, sSDN, CAPI.CERT_X500_NAME_STR, IntPtr.Zero, encodedBytes, ref len, IntPtr.Zero);
                if (!fRet)
                {
                    throw GenerateWin32Exception("Failed to obtain encoded name blob data.");
                }
            }
            finally
            {
                strHandle.Free();
            }

            strHandle = GCHandle.Alloc(encodedBytes, GCHandleType.Pinned);
            
            nameBlob.pData = strHandle.AddrOfPinnedObject();
            nameBlob.DataLength = len;

            RegisterAllocatedHandle(strHandle);
        }

        static void LoadCertificateDataFromContext(IntPtr pCertContext, out IntPtr hProviderContext, out IntPtr KeyID, out uint issuerKeyType)
        {
            // ReSharper disable once InconsistentNaming
            IntPtr pCKP = IntPtr.Zero;

            try
            {
                // ReSharper disable once InconsistentNaming
                uint nCKPSize = 0;
                // A certificate without a linked private key has no such property, so this first
                // call fails and throws.
                var fRet = CAPI.CertGetCertificateContextProperty(pCertContext, CAPI.CERT_KEY_PROV_INFO_PROP_ID,
                                                                  IntPtr.Zero, ref nCKPSize);
                if(!fRet)
                {
                    throw GenerateWin32Exception("Failed to get certificate private key property length.");
                }

                pCKP = Marshal.AllocHGlobal((int)nCKPSize);

                if (pCKP == IntPtr.Zero)
                {
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                }

                fRet = CAPI.CertGetCertificateContextProperty(pCertContext, CAPI.CERT_KEY_PROV_INFO_PROP_ID,
                                                              pCKP, ref nCKPSize);
                if (!fRet)
                {
                    throw GenerateWin32Exception("Failed to get certificate private key property.");
                }

                var keyProviderInformation =
                    (CAPI.CryptKeyProviderInformation)
                    Marshal.PtrToStructure(pCKP, typeof(CAPI.CryptKeyProviderInformation));

                // Flags of 0 try the current user's key set; the retry adds CRYPT_MACHINE_KEYSET
                // for keys stored per machine.
                fRet = CAPI.CryptAcquireContextW(out hProviderContext, keyProviderInformation.ContainerName,
                                                 keyProviderInformation.ProviderName, keyProviderInformation.ProviderType, 0);

                if (!fRet)
                {
                    fRet = CAPI.CryptAcquireContextW(out hProviderContext, keyProviderInformation.ContainerName,
                                                     keyProviderInformation.ProviderName, keyProviderInformation.ProviderType,
                                                     CAPI.CRYPT_MACHINE_KEYSET);
                }

                if (!fRet)
                {
                    throw GenerateWin32Exception("Failed to load certificate cryptographic keys.");
                }

                issuerKeyType = keyProviderInformation.KeySpec;

                var certContext = (CAPI.CERT_CONTEXT) Marshal.PtrToStructure(pCertContext, typeof(CAPI.CERT_CONTEXT));
                var certInfo = (CAPI.CERT_INFO) Marshal.PtrToStructure(certContext.pCertInfo, typeof(CAPI.CERT_INFO));

                // Zero when the certificate has no subject key identifier extension; otherwise an
                // HGlobal buffer the caller frees.
                KeyID = DecodeSubjectKeyIDFromExtension(certInfo.rgExtension, certInfo.cExtension);
            }
            finally
            {
                if (pCKP != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(pCKP);
                }
            }
        }

        // ReSharper disable once InconsistentNaming
        static void FindCertificate(out IntPtr pCertContext, byte[] thumbprint, string sStorage, uint issuerFlags, out IntPtr hProviderContext, out IntPtr KeyID, out uint issuerKeyType)
        {
            // Opens the named system store at the given location, looks the certificate up by its
            // SHA-1 hash, the thumbprint, and, if found, loads its key data. Not found is logged
            // at verbose level and leaves pCertContext zero; errors are logged and rethrown to
            // LocateMasterCertificate.
            using (CodeProfiler profiler = CodeProfiler.StartProfiling("NSCertificateManager", "FindCertificate"))
            {
            // ReSharper restore InconsistentNaming

                profiler?.Attach("storage", sStorage);
                profiler?.Attach("flags", issuerFlags);

                hProviderContext = IntPtr.Zero;
                KeyID = IntPtr.Zero;
                issuerKeyType = 0;

                IntPtr hCertStore = IntPtr.Zero;

                // ReSharper disable once InconsistentNaming
                // ReSharper disable once JoinDeclarationAndInitializer
                GCHandle gc;

                gc = default(GCHandle);
                pCertContext = IntPtr.Zero;
                try
                {
                    // ReSharper disable InconsistentNaming
                    hCertStore = CAPI.CertOpenStore(CAPI.CERT_STORE_PROV_SYSTEM_W,
                                                    CAPI.X509_ASN_ENCODING | CAPI.PKCS_7_ASN_ENCODING,
                                                    IntPtr.Zero,
                                                    (int)issuerFlags, sStorage);
                    // ReSharper restore InconsistentNaming
                    if (hCertStore == IntPtr.Zero)
                    {
                        throw new Win32Exception(Marshal.GetLastWin32Error());
                    }

                    // The thumbprint bytes are pinned because the hash blob points at them during
                    // the search.
                    gc = GCHandle.Alloc(thumbprint, GCHandleType.Pinned);

                    // ReSharper disable InconsistentNaming
                    var hashBlob =
                        new CAPI.CRYPTOAPI_BLOB
                        {
                            DataLength = thumbprint.Length,
                            pData = gc.AddrOfPinnedObject()
                        };
                    // ReSharper restore InconsistentNaming

                    var hashHandle = GCHandle.Alloc(hashBlob, GCHandleType.Pinned);
                    // CERT_FIND_HASH matches the SHA-1 hash of the encoded certificate, the value
                    // shown as its thumbprint.
                    pCertContext = CAPI.CertFindCertificateInStore(hCertStore, CAPI.X509_ASN_ENCODING | CAPI.PKCS_7_ASN_ENCODING, 0,
                                                                   CAPI.CERT_FIND_HASH, hashHandle.AddrOfPinnedObject(),
                                                                   IntPtr.Zero);
                    hashHandle.Free();
                    if(pCertContext == IntPtr.Zero)
                    {
                        Brareza.Diagnostics.Logging.EventLog.ReportVerbose("Cetificate was not located in storage '" + sStorage + "', error code '" + Marshal.GetLastWin32Error() + "'");
                    }
                    else
                    {
                        LoadCertificateDataFromContext(pCertContext, out hProviderContext, out KeyID, out issuerKeyType);
                    }
                }
                catch (Exception exception)
                {
                    Brareza.Diagnostics.Logging.EventLog.ReportException("Failed to locate ceritificate by thumbrint.", exception);
                    throw;
                }
                finally
                {
                    if (gc.IsAllocated)
                    {
                        gc.Free();
                    }

                    if (hCertStore != IntPtr.Zero)
                    {
                        // Closing the store without the force flag leaves a found context, and the
                        // store behind it, valid until that context is freed.
                        CAPI.CertCloseStore(hCertStore, 0);
                    }
                }
            }
        }

        static IntPtr LoadMasterCertificate(X509Certificate2 masterCertificate, out IntPtr hIssuerProviderContext, out IntPtr pAuthorityKeyID, out uint issuerKeyType)
        {
            // ReSharper disable InconsistentNaming
            IntPtr hMasterCertStore = IntPtr.Zero;

            GCHandle gcMasterCert = default(GCHandle);
            GCHandle gcMasterCertThumprint = default(GCHandle);
            GCHandle gcThumbprintBlob = default(GCHandle);
            // ReSharper restore InconsistentNaming

            try
            {
                var masterCertBuffer = masterCertificate.Export(X509ContentType.Pfx, string.Empty);

                gcMasterCert = GCHandle.Alloc(masterCertBuffer, GCHandleType.Pinned);

                var pfxBlob =
                    new CAPI.CRYPTOAPI_BLOB
                    {
                        pData = gcMasterCert.AddrOfPinnedObject(),
                        DataLength = masterCertBuffer.Length
                    };

                // The import creates a key container in the machine key set, which
                // GenerateCertificate deletes when done.
                hMasterCertStore = CAPI.PFXImportCertStore(ref pfxBlob, IntPtr.Zero, CAPI.CRYPT_MACHINE_KEYSET);
                if(hMasterCertStore == IntPtr.Zero)
                {
                    throw GenerateWin32Exception("Failed to load master certificate in temporary store.");
                }

                // The thumbprint is converted to bytes for the hash search in the imported store.
                var thumbprint = StrToByteArray(masterCertificate.Thumbprint);
                gcMasterCertThumprint = GCHandle.Alloc(thumbprint, GCHandleType.Pinned);

                // ReSharper disable once InconsistentNaming
                var hashBlob =
                    new CAPI.CRYPTOAPI_BLOB
                    {
                        DataLength = thumbprint.Length,
                        pData = gcMasterCertThumprint.AddrOfPinnedObject()
                    };

                gcThumbprintBlob = GCHandle.Alloc(hashBlob, GCHandleType.Pinned);
                var pExistingCert = CAPI.CertFindCertificateInStore(hMasterCertStore, CAPI.X509_ASN_ENCODING | CAPI.PKCS_7_ASN_ENCODING, 0, CAPI.CERT_FIND_HASH, gcThumbprintBlob.AddrOfPinnedObject(), IntPtr.Zero);

                if(pExistingCert == IntPtr.Zero)
                {
                    throw GenerateWin32Exception("Failed to find master certificate in temporary store.");
                }

                LoadCertificateDataFromContext(pExistingCert, out hIssuerProviderContext, out pAuthorityKeyID, out issuerKeyType);

                // The returned context keeps the temporary store alive after it is closed below;
                // GenerateCertificate frees it.
                return pExistingCert;
            }
            catch (Exception exception)
            {
                Brareza.Diagnostics.Logging.EventLog.ReportException("Failed to process master certificate loading.", exception);
                throw;
            }
            finally
            {
                if (hMasterCertStore != IntPtr.Zero)
                {
                    CAPI.CertCloseStore(hMasterCertStore, 0);
                }

                if (gcMasterCert.IsAllocated)
                {
                    gcMasterCert.Free();
                }

                if(gcThumbprintBlob.IsAllocated)
                {
                    gcThumbprintBlob.Free();
                }

                if (gcMasterCertThumprint.IsAllocated)
                {
                    gcMasterCertThumprint.Free();
                }
            }
        }

        static void DeleteKeyContainer(IntPtr pCertContext)
        {
            // Deletes the key container named in the certificate's key provider property, as
            // X509Certificate2 does for a key it imported without PersistKeySet.
            // ReSharper disable once InconsistentNaming
            uint nCKPSize = 0;
            // A certificate without a key provider property is left untouched.
            if (!CAPI.CertGetCertificateContextProperty(pCertContext, CAPI.CERT_KEY_PROV_INFO_PROP_ID, IntPtr.Zero, ref nCKPSize))
            {
                return;
            }

            // ReSharper disable once InconsistentNaming
            var pCKP = Marshal.AllocHGlobal((int)nCKPSize);
            try
            {
                if (CAPI.CertGetCertificateContextProperty(pCertContext, CAPI.CERT_KEY_PROV_INFO_PROP_ID, pCKP, ref nCKPSize))
                {
                    var keyProviderInformation =
                        (CAPI.CryptKeyProviderInformation)
                        Marshal.PtrToStructure(pCKP, typeof(CAPI.CryptKeyProviderInformation));

                    // The result of the delete call is ignored and its returned handle discarded.
                    CAPI.CryptAcquireContextW(out _, keyProviderInformation.ContainerName, keyProviderInformation.ProviderName,
                                              keyProviderInformation.ProviderType, CAPI.CRYPT_DELETEKEYSET | CAPI.CRYPT_MACHINE_KEYSET);
                }
            }
            finally
            {
                Marshal.FreeHGlobal(pCKP);
            }
        }

        internal static List<string> ExtractCNNames(string sSubject, string sDelimeter, string sEndDelimeter, char[] chTrimEnd)
        {
            // Collects values that follow sDelimeter, matched case-insensitively, up to
            // sEndDelimeter, splits each on ';' and trims spaces and quotes. E.g. "CN=a.com;b.com,
            // O=X, CN=c.com" with "CN=" and "," gives a.com, b.com and c.com.
            var cnList = new List<string>();

            while(sSubject.Length > 0)
            {
                int cnNameStart = sSubject.IndexOf(sDelimeter, StringComparison.InvariantCultureIgnoreCase);        
                if(cnNameStart < 0)
                {
                    return cnList;
                }

                // cnEnd is relative to the text after the delimiter; a value with no end
                // delimiter, or an empty value where cnEnd is 0, runs to the end of the string.
                int cnEnd = sSubject.Substring(cnNameStart + sDelimeter.Length).IndexOf(sEndDelimeter, StringComparison.InvariantCultureIgnoreCase);
                string cnString = cnEnd > 0
                                      ? sSubject.Substring(cnNameStart + sDelimeter.Length, cnEnd)
                                      : sSubject.Substring(cnNameStart + sDelimeter.Length);

                if (chTrimEnd != null)
                {
                    cnString = cnString.TrimEnd(chTrimEnd);
                }

                var cnCurrent = cnString.Trim(' ').Trim('"').TrimEnd(' ').TrimEnd('"');

                // Splits on ';' only when it is not the first character; e.g. "a.com;b.com" yields
                // "a.com" and then "b.com".
                while(cnCurrent.Length > 0)
                {
                    var cnCurrentItem = cnCurrent;
                    var nparsedLen = cnCurrentItem.Length;

                    var sub = cnCurrent.IndexOf(";", StringComparison.InvariantCultureIgnoreCase);
                    if(sub > 0)
                    {
                        cnCurrentItem = cnCurrent.Substring(0, sub);
                        nparsedLen = cnCurrentItem.Length + 1;
                    }

                    var cnFinalValue = cnCurrentItem.Trim(' ').Trim('"').TrimEnd(' ').TrimEnd('"');

                    cnList.Add(cnFinalValue);
                    cnCurrent = cnCurrent.Substring(nparsedLen);
                }

                // The inner loop always leaves cnCurrent empty, so this cut only skips the
                // delimiter plus chTrimEnd's length; the next IndexOf then finds the following
                // delimiter further on.
                sSubject = sSubject.Substring(cnNameStart + sDelimeter.Length + cnCurrent.Length + (chTrimEnd?.Length ?? 0));
            }

            return cnList;
        }

        internal static string GetPossibleHostsFromSubject(string SubjectDistinguishedName)
        {
            // Joins the host names with ';', e.g. "host1;host2".
            return string.Join(";", GetPossibleHostsListsFromSubject(SubjectDistinguishedName).ToArray());
        }

        internal static List<string> GetPossibleHostsListsFromSubject(string SubjectDistinguishedName)
        {
            // Keeps CN values that contain no space; e.g. "CN=My Server, CN=host1" yields only
            // "host1".
            var retVal = new List<string>();

            var cnNames = ExtractCNNames(SubjectDistinguishedName, "CN=", ",", null);

            foreach(var name in cnNames)
            {
                if(name.Contains(" ") == false)
                {
                    retVal.Add(name);
                }
            }

            return retVal;
        }

        // ReSharper disable once InconsistentNaming
        static IntPtr LoadCertificateContextFromX509(X509Certificate2 certificate)
        {
            // Returns a native context for the certificate's DER bytes added to a new memory
            // store. The store handle is closed at once, but the context keeps the store alive
            // until the caller frees it.
            IntPtr hCertStore = IntPtr.Zero;
            
            try
            {
                byte[] baData = certificate.RawData;

                hCertStore = CAPI.CertOpenStore("Memory", 0, IntPtr.Zero, CAPI.CERT_STORE_CREATE_NEW_FLAG, IntPtr.Zero);
                if (hCertStore == IntPtr.Zero)
                {
                    throw GenerateWin32Exception("Failed to open temporary certificate store.");
                }

                IntPtr pEncodedCert;
                bool fResult = CAPI.CertAddEncodedCertificateToStore(hCertStore, CAPI.X509_ASN_ENCODING | CAPI.PKCS_7_ASN_ENCODING, baData,
                                                                     baData.Length, CAPI.CERT_STORE_ADD_REPLACE_EXISTING,
                                                                     out pEncodedCert);
                if (fResult == false)
                {
                    throw GenerateWin32Exception("Failed to import certificate to temporary certificate store.");
                }

                return pEncodedCert;
            }
            finally
            {
                if (hCertStore != IntPtr.Zero)
                {
                    CAPI.CertCloseStore(hCertStore, 0);
                }
            }
        }

        void InitializeFromX509(X509Certificate2 certificate)
	    {
            // Fills this instance from an existing certificate: serial, signature algorithm, key
            // identifiers, issuer serial, scope, SANs, validity, subject and public key. Decoded
            // buffers and the context are freed in finally, followed by Dispose.
            using(CodeProfiler profiler = CodeProfiler.StartProfiling("NSCertificateManager", "InitializeFromX509"))
            { 
		        // A null certificate throws InvalidOperationException.
		        if(certificate == null)
			        throw new InvalidOperationException("Certificate was not specified.");

		        IntPtr pCertContext = IntPtr.Zero;
		        IntPtr pAuthorityKeyId = IntPtr.Zero;
		        IntPtr pSubjectKeyId = IntPtr.Zero;
		        IntPtr pCrlScope = IntPtr.Zero;
		        try
		        {
			        pCertContext = LoadCertificateContextFromX509(certificate);
			        var certContext = (CAPI.CERT_CONTEXT)Marshal.PtrToStructure(pCertContext, typeof(CAPI.CERT_CONTEXT));

                    var certInfo =
                        (CAPI.CERT_INFO)
                        Marshal.PtrToStructure(certContext.pCertInfo, typeof(CAPI.CERT_INFO));

					if(certInfo.SerialNumber.pData != IntPtr.Zero)
					{
						// The serial blob is least significant byte first and is reversed so
						// SerialNumber reads as ordinary hex.
						SerialNumber = PtrToHexString(certInfo.SerialNumber.pData, certInfo.SerialNumber.DataLength, true);
					}

					if(!string.IsNullOrEmpty(certInfo.SignatureAlgorithm.pszObjId))
					{
						SignatureAlgorithm = certInfo.SignatureAlgorithm.pszObjId;
					}

					int nDataSize;

					// A certificate without a subject key identifier leaves SubjectKeyIdentifier
					// empty.
					pSubjectKeyId = DecodeDataFromExtension(certInfo.rgExtension, certInfo.cExtension,
					                                        CAPI.szOID_SUBJECT_KEY_IDENTIFIER, out nDataSize);
					if(pSubjectKeyId != IntPtr.Zero)
					{
                        var skIDBlob = (CAPI.CRYPTOAPI_BLOB)Marshal.PtrToStructure(pSubjectKeyId, typeof(CAPI.CRYPTOAPI_BLOB));

                        _subjectKeyIdentifier = PtrToHexString(skIDBlob.pData, skIDBlob.DataLength);
					}

					bool bOldVersion;

                    // bOldVersion records which authority key layout was decoded, for
                    // DecodeIssuerSerial.
                    pAuthorityKeyId = DecodeAuthorityKeyIDFromExtension(certInfo.rgExtension, certInfo.cExtension,
                                                                        out bOldVersion);

                    if (pAuthorityKeyId != IntPtr.Zero)
					{
                        var authKeyId2Info =
                            (CAPI.CERT_AUTHORITY_KEY_ID2_INFO)
                            Marshal.PtrToStructure(pAuthorityKeyId, typeof(CAPI.CERT_AUTHORITY_KEY_ID2_INFO));

                        if (authKeyId2Info.KeyId.pData != IntPtr.Zero)
                        {
                            _authorityKeyIdentifier = PtrToHexString(authKeyId2Info.KeyId.pData, authKeyId2Info.KeyId.DataLength);	
                        }

                        string sIssuerSerial;
                        DecodeIssuerSerial(pAuthorityKeyId, bOldVersion, out sIssuerSerial);

					    IssuerSerial = sIssuerSerial;
					}
					else
					{
						// Without an authority key identifier, the certificate's own serial
						// becomes IssuerSerial, read from the X509Certificate2 property the
						// constructor set.
						IssuerSerial = X509Certificate2.SerialNumber;
					}

					// A numeric structure type is passed because the custom OID names no structure
					// the decoder knows; the result is a blob of the UTF-16 bytes
					// InsertCustomScopeExtension wrote.
					pCrlScope = DecodeDataFromExtension(certInfo.rgExtension, certInfo.cExtension, szOID_CEM_SCOPE, out nDataSize, CAPI.X509_OCTET_STRING);
					if(pCrlScope != IntPtr.Zero)
					{
						var blob =
							(CAPI.CRYPTOAPI_BLOB)
							Marshal.PtrToStructure(pCrlScope, typeof(CAPI.CRYPTOAPI_BLOB));

						var encoded = new byte[blob.DataLength];
						Marshal.Copy(blob.pData, encoded, 0, blob.DataLength);
						Scope = Encoding.Unicode.GetString(encoded);
					}

					DecodeSANDataFromExtension(certInfo.rgExtension, certInfo.cExtension);

					// These values come from the property, which the constructor set to the same
					// object passed in.
					NotBefore = X509Certificate2.NotBefore;
					NotAfter = X509Certificate2.NotAfter;
					SubjectDistinguishedName = X509Certificate2.Subject;
					// With PublicKey set, a later signed GenerateCertificate on this instance
					// reuses this key instead of generating a new pair.
					PublicKey = X509Certificate2.PublicKey.Key;
		        }
		        finally
		        {
			        if(pCrlScope != IntPtr.Zero)
			        {
				        Marshal.FreeHGlobal(pCrlScope);
			        }

			        if(pSubjectKeyId != IntPtr.Zero)
			        {
				        Marshal.FreeHGlobal(pSubjectKeyId);
			        }

			        if(pAuthorityKeyId != IntPtr.Zero)
			        {
				        Marshal.FreeHGlobal(pAuthorityKeyId);
			        }

			        if(pCertContext != IntPtr.Zero)
			        {
				        CAPI.CertFreeCertificateContext(pCertContext);
			        }

			        // Dispose clears registered handles and the CRL queue; when called from the
			        // constructor it runs before the instance is used.
			        Dispose();
		        }
            }
	    }
        #endregion
    }
}
// ReSharper restore ConvertToConstant.Local
// ReSharper restore InconsistentNaming
