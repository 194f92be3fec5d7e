using System;
using System.Runtime.InteropServices;
using FILETIME = System.Runtime.InteropServices.ComTypes.FILETIME;

// ReSharper disable InconsistentNaming
namespace Brareza.NS.Security.Cryptography.CryptoHelper
{
    // CryptoAPI (crypt32/advapi32) declarations used by NSCertificateManager.
    static class CAPI
    {
        #region Constants

        internal const int X509_ASN_ENCODING = 0x00000001;
        internal const int PKCS_7_ASN_ENCODING = 0x00010000;

        internal const int X509_CERT_CRL_TO_BE_SIGNED = 3;
        internal const int X509_CERT_TO_BE_SIGNED = 2;
        internal const int X509_PUBLIC_KEY_INFO = 8;
        internal const int X509_ALTERNATE_NAME = 12;
        internal const int X509_BASIC_CONSTRAINTS2 = 15;
        internal const int X509_OCTET_STRING = 25;
        internal const int X509_AUTHORITY_KEY_ID2 = 31;

        internal const string szOID_AUTHORITY_KEY_IDENTIFIER = "2.5.29.1";
        internal const string szOID_KEY_USAGE = "2.5.29.15";
        internal const string szOID_SUBJECT_ALT_NAME2 = "2.5.29.17";
        internal const string szOID_BASIC_CONSTRAINTS2 = "2.5.29.19";
        internal const string szOID_SUBJECT_KEY_IDENTIFIER = "2.5.29.14";
        internal const string szOID_CRL_REASON_CODE = "2.5.29.21";
        internal const string szOID_AUTHORITY_KEY_IDENTIFIER2 = "2.5.29.35";
        internal const string szOID_ENHANCED_KEY_USAGE = "2.5.29.37";

        internal const uint AT_KEYEXCHANGE = 1;
        internal const int PROV_RSA_FULL = 1;
        internal const int CRYPT_NEWKEYSET = 0x00000008;
        internal const int CRYPT_DELETEKEYSET = 0x00000010;
        internal const int CRYPT_MACHINE_KEYSET = 0x00000020;
        internal const uint CALG_SHA1 = 0x00008004;
        internal const int HP_HASHVAL = 0x0002;

        internal const int CERT_V3 = 2;
        internal const int CERT_X500_NAME_STR = 3;
        internal const int CERT_KEY_PROV_INFO_PROP_ID = 2;
        internal const int CERT_FIND_HASH = 0x00010000;
        internal const int CERT_STORE_CREATE_NEW_FLAG = 0x00002000;
        internal const int CERT_STORE_ADD_NEW = 1;
        internal const int CERT_STORE_ADD_REPLACE_EXISTING = 3;
        internal const uint CERT_SYSTEM_STORE_CURRENT_USER = 0x00010000;
        internal const uint CERT_SYSTEM_STORE_LOCAL_MACHINE = 0x00020000;
        internal static readonly IntPtr CERT_STORE_PROV_SYSTEM_W = new IntPtr(10);

        internal const int CERT_ALT_NAME_DNS_NAME = 3;
        internal const int CERT_ALT_NAME_DIRECTORY_NAME = 5;
        internal const int CERT_ALT_NAME_IP_ADDRESS = 8;

        internal const int CRL_FIND_ISSUED_BY = 2;
        internal const int CRL_FIND_ISSUED_BY_AKI_FLAG = 0x1;
        internal const int CRL_REASON_KEY_COMPROMISE = 1;
        internal const int CRYPT_E_NOT_FOUND = unchecked((int)0x80092004);

        internal const int EXPORT_PRIVATE_KEYS = 0x0004;
        internal const int REPORT_NO_PRIVATE_KEY = 0x0001;
        internal const int REPORT_NOT_ABLE_TO_EXPORT_PRIVATE_KEY = 0x0002;

        #endregion

        #region Structures

        [StructLayout(LayoutKind.Sequential)]
        internal struct CRYPTOAPI_BLOB
        {
            internal int DataLength;
            internal IntPtr pData;
        }

        [StructLayout(LayoutKind.Sequential)]
        internal struct CRYPT_BIT_BLOB
        {
            internal int DataLength;
            internal IntPtr pData;
            internal int cUnusedBits;
        }

        [StructLayout(LayoutKind.Sequential)]
        internal struct CRYPT_ALGORITHM_IDENTIFIER
        {
            [MarshalAs(UnmanagedType.LPStr)]
            internal string pszObjId;
            internal CRYPTOAPI_BLOB Parameters;
        }

        [StructLayout(LayoutKind.Sequential)]
        internal struct CERT_PUBLIC_KEY_INFO
        {
            internal CRYPT_ALGORITHM_IDENTIFIER Algorithm;
            internal CRYPT_BIT_BLOB PublicKey;
        }

        [StructLayout(LayoutKind.Sequential)]
        internal struct CertExtension
        {
            [MarshalAs(UnmanagedType.LPStr)]
            internal string Oid;
            internal int Critical;
            internal CRYPTOAPI_BLOB Data;
        }

        [StructLayout(LayoutKind.Sequential)]
        internal struct CERT_INFO
        {
            internal int dwVersion;
            internal CRYPTOAPI_BLOB SerialNumber;
            internal CRYPT_ALGORITHM_IDENTIFIER SignatureAlgorithm;
            internal CRYPTOAPI_BLOB Issuer;
            internal FILETIME NotBefore;
            internal FILETIME NotAfter;
            internal CRYPTOAPI_BLOB Subject;
            internal CERT_PUBLIC_KEY_INFO SubjectPublicKeyInfo;
            internal CRYPT_BIT_BLOB IssuerUniqueId;
            internal CRYPT_BIT_BLOB SubjectUniqueId;
            internal uint cExtension;
            internal IntPtr rgExtension;
        }

        [StructLayout(LayoutKind.Sequential)]
        internal struct CERT_CONTEXT
        {
            internal int dwCertEncodingType;
            internal IntPtr pbCertEncoded;
            internal int cbCertEncoded;
            internal IntPtr pCertInfo;
            internal IntPtr hCertStore;
        }

        [StructLayout(LayoutKind.Sequential)]
        internal struct CRL_ENTRY
        {
            internal CRYPTOAPI_BLOB SerialNumber;
            internal FILETIME RevocationDate;
            internal int cExtension;
            internal IntPtr rgExtension;
        }

        [StructLayout(LayoutKind.Sequential)]
        internal struct CRL_INFO
        {
            internal int dwVersion;
            internal CRYPT_ALGORITHM_IDENTIFIER SignatureAlgorithm;
            internal CRYPTOAPI_BLOB Issuer;
            internal FILETIME ThisUpdate;
            internal FILETIME NextUpdate;
            internal int cCRLEntry;
            internal IntPtr rgCRLEntry;
            internal int cExtension;
            internal IntPtr rgExtension;
        }

        [StructLayout(LayoutKind.Sequential)]
        internal struct CRL_CONTEXT
        {
            internal int dwCertEncodingType;
            internal IntPtr pCrlEncoded;
            internal int CrlEncodedLength;
            internal IntPtr pCrlInfo;
            internal IntPtr hCertStore;
        }

        [StructLayout(LayoutKind.Explicit)]
        internal struct CERT_ALT_NAME_ENTRY_VALUE
        {
            [FieldOffset(0)] internal IntPtr pwszDNSName;
            [FieldOffset(0)] internal CRYPTOAPI_BLOB DirectoryName;
            [FieldOffset(0)] internal CRYPTOAPI_BLOB IPAddress;
        }

        [StructLayout(LayoutKind.Sequential)]
        internal struct CERT_ALT_NAME_ENTRY
        {
            internal int dwAltNameChoice;
            internal CERT_ALT_NAME_ENTRY_VALUE Value;
        }

        [StructLayout(LayoutKind.Sequential)]
        internal struct CERT_ALT_NAME_INFO
        {
            internal uint cAltEntry;
            internal IntPtr rgAltEntry;
        }

        [StructLayout(LayoutKind.Sequential)]
        internal struct CERT_AUTHORITY_KEY_ID_INFO
        {
            internal CRYPTOAPI_BLOB KeyId;
            internal CRYPTOAPI_BLOB CertIssuer;
            internal CRYPTOAPI_BLOB CertSerialNumber;
        }

        [StructLayout(LayoutKind.Sequential)]
        internal struct CERT_AUTHORITY_KEY_ID2_INFO
        {
            internal CRYPTOAPI_BLOB KeyId;
            internal CERT_ALT_NAME_INFO AuthorityCertIssuer;
            internal CRYPTOAPI_BLOB AuthorityCertSerialNumber;
        }

        [StructLayout(LayoutKind.Sequential)]
        internal struct CERT_BASIC_CONSTRAINTS2_INFO
        {
            internal int fCA;
            internal int fPathLenConstraint;
            internal int dwPathLenConstraint;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        internal struct CryptKeyProviderInformation
        {
            [MarshalAs(UnmanagedType.LPWStr)]
            internal string ContainerName;
            [MarshalAs(UnmanagedType.LPWStr)]
            internal string ProviderName;
            internal int ProviderType;
            internal int Flags;
            internal int ProviderParameterCount;
            internal IntPtr ProviderParameters;
            internal uint KeySpec;
        }

        #endregion

        #region crypt32

        [DllImport("crypt32.dll", SetLastError = true)]
        internal static extern IntPtr CertOpenStore([MarshalAs(UnmanagedType.LPStr)] string storeProvider, int encodingType, IntPtr hCryptProv, int flags, IntPtr pvPara);

        [DllImport("crypt32.dll", SetLastError = true)]
        internal static extern IntPtr CertOpenStore(IntPtr storeProvider, int encodingType, IntPtr hCryptProv, int flags, [MarshalAs(UnmanagedType.LPWStr)] string pvPara);

        [DllImport("crypt32.dll", SetLastError = true)]
        internal static extern bool CertCloseStore(IntPtr hCertStore, int flags);

        [DllImport("crypt32.dll", SetLastError = true)]
        internal static extern bool CertAddEncodedCRLToStore(IntPtr hCertStore, int encodingType, IntPtr pbCrlEncoded, int cbCrlEncoded, int addDisposition, IntPtr ppCrlContext);

        [DllImport("crypt32.dll", SetLastError = true)]
        internal static extern IntPtr CertFindCRLInStore(IntPtr hCertStore, int encodingType, int findFlags, int findType, IntPtr pvFindPara, IntPtr pPrevCrlContext);

        [DllImport("crypt32.dll", SetLastError = true)]
        internal static extern bool CertFreeCRLContext(IntPtr pCrlContext);

        [DllImport("crypt32.dll", SetLastError = true)]
        internal static extern bool CertFreeCertificateContext(IntPtr pCertContext);

        [DllImport("crypt32.dll", SetLastError = true)]
        internal static extern bool CertAddEncodedCertificateToStore(IntPtr hCertStore, int encodingType, byte[] pbCertEncoded, int cbCertEncoded, int addDisposition, out IntPtr ppCertContext);

        [DllImport("crypt32.dll", SetLastError = true)]
        internal static extern IntPtr CertFindCertificateInStore(IntPtr hCertStore, int encodingType, int findFlags, int findType, IntPtr pvFindPara, IntPtr pPrevCertContext);

        [DllImport("crypt32.dll", SetLastError = true)]
        internal static extern bool CertSetCertificateContextProperty(IntPtr pCertContext, int propId, int flags, ref CryptKeyProviderInformation pvData);

        [DllImport("crypt32.dll", SetLastError = true)]
        internal static extern bool CertGetCertificateContextProperty(IntPtr pCertContext, int propId, IntPtr pvData, ref uint pcbData);

        [DllImport("crypt32.dll", SetLastError = true)]
        internal static extern IntPtr CertFindExtension([MarshalAs(UnmanagedType.LPStr)] string pszObjId, uint cExtensions, IntPtr rgExtensions);

        [DllImport("crypt32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        internal static extern bool CertStrToNameW(int encodingType, string pszX500, int strType, IntPtr pvReserved, byte[] pbEncoded, ref int pcbEncoded, IntPtr ppszError);

        [DllImport("crypt32.dll", SetLastError = true)]
        internal static extern bool PFXExportCertStoreEx(IntPtr hStore, ref CRYPTOAPI_BLOB pPFX, IntPtr szPassword, IntPtr pvReserved, int flags);

        [DllImport("crypt32.dll", SetLastError = true)]
        internal static extern IntPtr PFXImportCertStore(ref CRYPTOAPI_BLOB pPFX, IntPtr szPassword, int flags);

        [DllImport("crypt32.dll", SetLastError = true)]
        internal static extern bool CryptExportPublicKeyInfo(IntPtr hCryptProv, uint keySpec, int encodingType, IntPtr pInfo, ref int pcbInfo);

        [DllImport("crypt32.dll", SetLastError = true)]
        internal static extern bool CryptImportPublicKeyInfo(IntPtr hCryptProv, int encodingType, ref CERT_PUBLIC_KEY_INFO pInfo, ref IntPtr phKey);

        [DllImport("crypt32.dll", SetLastError = true)]
        internal static extern bool CryptImportPublicKeyInfo(IntPtr hCryptProv, int encodingType, IntPtr pInfo, ref IntPtr phKey);

        [DllImport("crypt32.dll", SetLastError = true, EntryPoint = "CryptSignAndEncodeCertificate")]
        static extern bool CryptSignAndEncodeCertificate(IntPtr hCryptProv, uint keySpec, int encodingType, IntPtr structType, ref CRL_INFO pvStructInfo, ref CRYPT_ALGORITHM_IDENTIFIER signatureAlgorithm, IntPtr pvHashAuxInfo, byte[] pbEncoded, ref uint pcbEncoded);

        [DllImport("crypt32.dll", SetLastError = true, EntryPoint = "CryptSignAndEncodeCertificate")]
        static extern bool CryptSignAndEncodeCertificate(IntPtr hCryptProv, uint keySpec, int encodingType, IntPtr structType, ref CERT_INFO pvStructInfo, ref CRYPT_ALGORITHM_IDENTIFIER signatureAlgorithm, IntPtr pvHashAuxInfo, byte[] pbEncoded, ref uint pcbEncoded);

        [DllImport("crypt32.dll", SetLastError = true, EntryPoint = "CryptEncodeObject")]
        static extern bool CryptEncodeObject(int encodingType, IntPtr structType, byte[] pvStructInfo, byte[] pbEncoded, ref int pcbEncoded);

        [DllImport("crypt32.dll", SetLastError = true, EntryPoint = "CryptEncodeObject")]
        static extern bool CryptEncodeObject(int encodingType, IntPtr structType, ref CERT_ALT_NAME_INFO pvStructInfo, byte[] pbEncoded, ref int pcbEncoded);

        [DllImport("crypt32.dll", SetLastError = true)]
        internal static extern bool CryptEncodeObject(int encodingType, [MarshalAs(UnmanagedType.LPStr)] string structType, byte[] pvStructInfo, byte[] pbEncoded, ref int pcbEncoded);

        [DllImport("crypt32.dll", SetLastError = true)]
        internal static extern bool CryptEncodeObject(int encodingType, [MarshalAs(UnmanagedType.LPStr)] string structType, ref int pvStructInfo, byte[] pbEncoded, ref int pcbEncoded);

        [DllImport("crypt32.dll", SetLastError = true, EntryPoint = "CryptDecodeObject")]
        static extern bool CryptDecodeObject(int encodingType, IntPtr structType, IntPtr pbEncoded, int cbEncoded, int flags, IntPtr pvStructInfo, ref int pcbStructInfo);

        [DllImport("crypt32.dll", SetLastError = true)]
        internal static extern bool CryptDecodeObject(int encodingType, [MarshalAs(UnmanagedType.LPStr)] string structType, IntPtr pbEncoded, int cbEncoded, int flags, IntPtr pvStructInfo, ref int pcbStructInfo);

        // The predefined structure types (X509_*) are small integers passed in place of the OID
        // string pointer.
        internal static bool CryptSignAndEncodeCertificate(IntPtr hCryptProv, uint keySpec, int encodingType, int structType, ref CRL_INFO pvStructInfo, ref CRYPT_ALGORITHM_IDENTIFIER signatureAlgorithm, IntPtr pvHashAuxInfo, byte[] pbEncoded, ref uint pcbEncoded)
        {
            return CryptSignAndEncodeCertificate(hCryptProv, keySpec, encodingType, new IntPtr(structType), ref pvStructInfo, ref signatureAlgorithm, pvHashAuxInfo, pbEncoded, ref pcbEncoded);
        }

        internal static bool CryptSignAndEncodeCertificate(IntPtr hCryptProv, uint keySpec, int encodingType, int structType, ref CERT_INFO pvStructInfo, ref CRYPT_ALGORITHM_IDENTIFIER signatureAlgorithm, IntPtr pvHashAuxInfo, byte[] pbEncoded, ref uint pcbEncoded)
        {
            return CryptSignAndEncodeCertificate(hCryptProv, keySpec, encodingType, new IntPtr(structType), ref pvStructInfo, ref signatureAlgorithm, pvHashAuxInfo, pbEncoded, ref pcbEncoded);
        }

        internal static bool CryptEncodeObject(int encodingType, int structType, byte[] pvStructInfo, byte[] pbEncoded, ref int pcbEncoded)
        {
            return CryptEncodeObject(encodingType, new IntPtr(structType), pvStructInfo, pbEncoded, ref pcbEncoded);
        }

        internal static bool CryptEncodeObject(int encodingType, int structType, ref CERT_ALT_NAME_INFO pvStructInfo, byte[] pbEncoded, ref int pcbEncoded)
        {
            return CryptEncodeObject(encodingType, new IntPtr(structType), ref pvStructInfo, pbEncoded, ref pcbEncoded);
        }

        internal static bool CryptDecodeObject(int encodingType, int structType, IntPtr pbEncoded, int cbEncoded, int flags, IntPtr pvStructInfo, ref int pcbStructInfo)
        {
            return CryptDecodeObject(encodingType, new IntPtr(structType), pbEncoded, cbEncoded, flags, pvStructInfo, ref pcbStructInfo);
        }

        #endregion

        #region advapi32

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        internal static extern bool CryptAcquireContextW(out IntPtr phProv, string pszContainer, string pszProvider, int provType, int flags);

        [DllImport("advapi32.dll", SetLastError = true)]
        internal static extern bool CryptReleaseContext(IntPtr hProv, int flags);

        [DllImport("advapi32.dll", SetLastError = true)]
        internal static extern bool CryptGenKey(IntPtr hProv, uint algid, uint flags, ref IntPtr phKey);

        [DllImport("advapi32.dll", SetLastError = true)]
        internal static extern bool CryptDestroyKey(IntPtr hKey);

        [DllImport("advapi32.dll", SetLastError = true)]
        internal static extern bool CryptCreateHash(IntPtr hProv, uint algid, IntPtr hKey, int flags, ref IntPtr phHash);

        [DllImport("advapi32.dll", SetLastError = true)]
        internal static extern bool CryptHashData(IntPtr hHash, IntPtr pbData, int dataLen, int flags);

        [DllImport("advapi32.dll", SetLastError = true)]
        internal static extern bool CryptGetHashParam(IntPtr hHash, int param, IntPtr pbData, ref int pdwDataLen, int flags);

        [DllImport("advapi32.dll", SetLastError = true)]
        internal static extern bool CryptDestroyHash(IntPtr hHash);

        #endregion
    }
}
// ReSharper restore InconsistentNaming
