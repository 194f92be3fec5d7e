/*
 * Lists the numeric result codes that the server's web services return, as public static readonly
 * ints grouped by the area that raises them, plus a nested internal class of facility numbers.
 * Most codes are negative, so the HRESULT severity bit is set, while a few are small positive
 * numbers. Because the fields are readonly rather than const, they are read at run time and cannot
 * serve as switch case labels or attribute arguments.
 */
namespace Brareza.NS
{
    /// <summary>
    /// This class contains the error codes that the server's web services can return.
    /// </summary>
	public static class ErrorCode
	{

		//
		// General error codes.
		//

		public static readonly int NFYSVR_E_UNEXPECTED = -2147418113;
		/// <summary>
		/// Each value must stay unique across the class, because a caller matching a returned code
		/// cannot tell apart two fields that hold the same number.
		/// </summary>
		public static readonly int NFYSVR_E_INVALIDARG = -2147217406;
		public static readonly int NFYSVR_E_NOT_FOUND = -2147217405;
		public static readonly int NFYSVR_E_REQUEST_TOO_BIG = -2147217404;

		//
		// Error codes for the license server.
		//

		public static readonly int NFYSVR_E_EVAL_EXPIRED = -2147213311;
		public static readonly int NFYSVR_E_NOT_EVAL = -2147213310;
		public static readonly int NFYSVR_E_LICENSE_COUNT_EXCEEDED = -2147213309;
		public static readonly int NFYSVR_E_LICENSE_ALREADY_EXISTS = -2147213308;
		public static readonly int NFYSVR_E_LICENSE_VERIFY_FAILED = -2147213307;
		/// <summary>
		/// The value -2147213306 is skipped between the verify and server failures, so the license
		/// codes do not form one contiguous range.
		/// </summary>
		public static readonly int NFYSVR_E_LICENSE_SERVER_FAILED = -2147213305;

		//
		// Error codes for the license management API.
		//

		public static readonly int NFYSVR_E_ITEM_NOT_FOUND = -2147213304;

		//
		// Error codes related state of NS Server service.
		//

		public static readonly int NFYSVR_E_BUSY = -2147213300;
		public static readonly int NFYSVR_E_NOT_READY = -2147213299;
		public static readonly int NFYSVR_E_PAUSED = -2147213298;
		public static readonly int NFYSVR_E_INVALID_SYSTEM_TYPE = -2147213056;

		//
		// NSExportEx specific error codes
		//

		public static readonly int NFYSVR_E_DEADLOCKVICTIM = -2147212799;
		/// <summary>
		/// This field, SQL_DEADLOCKVICTIM and NFYSVR_E_ACCESS_DENIED are positive, so a test that
		/// counts only negative results as failures would read them as success.
		/// </summary>
		public static readonly int NFYSVR_E_LOCKDEADLOCKVICTIM = 0x00042202;
		/// <summary>
		/// 1205 is the number SQL Server reports for a deadlock victim, so this value lines up with
		/// database error numbers rather than with the service codes.
		/// </summary>
		public static readonly int SQL_DEADLOCKVICTIM = 1205;


		//
		// NSImportEx specific error codes
		//
		public static readonly int NFYSVR_E_ITEM_NOT_REPLICABLE = -2147212798;
		public static readonly int NFYSVR_E_DATACLASS_DATA_NOT_REPLICABLE = -2147212796;
		public static readonly int NFYSVR_E_ITEM_STILL_IN_USE = -2147212795;


		public static readonly int NFYSVR_E_ACCESS_DENIED = 5;
		
		/// <summary>
		/// This fills -2147212797, the gap between the not-replicable item code and the data class
		/// code.
		/// </summary>
		public static readonly int NFYSVR_E_PARTIAL_IMPORT = -2147212797;
		
		//
		// Error codes related to GetPackageInfoAsArray
		//
		public static readonly int NFYSVR_W_GETPACKAGEINFO_NO_SITE                   = -2147131391;
		/// <summary>
		/// These W_ codes are negative like the E_ codes, so the sign alone does not separate a
		/// warning from an error. Compare against the specific field.
		/// </summary>
		public static readonly int NFYSVR_W_GETPACKAGEINFO_NOT_IN_SITE               = -2147131390;
		public static readonly int NFYSVR_W_GETPACKAGEINFO_NO_PKGSRV                 = -2147131389;
		public static readonly int NFYSVR_W_GETPACKAGEINFO_PKGSRV_NOT_READY          = -2147131388;
		public static readonly int NFYSVR_W_GETPACKAGEINFO_PKG_NOT_READY             = -2147131387;
		public static readonly int NFYSVR_W_GETPACKAGEINFO_PKG_NOT_READY_INCL_PKGSRV = -2147131386;
		public static readonly int NFYSVR_W_GETPACKAGEINFO_FLUSH_AGENT_EVENTS        = -2147131385;
		public static readonly int NFYSVR_W_GETPACKAGEINFO_NO_SITE_NS_CODEBASES      = -2147131384;
		public static readonly int NFYSVR_W_GETPACKAGEINFO_NO_SITE_ALL_PKGSVRS       = -2147131383;
		public static readonly int NFYSVR_W_GETPACKAGEINFO_NO_SITE_PKGSVRS_IN_SUBNET = -2147131382;
		public static readonly int NFYSVR_W_GETPACKAGEINFO_AGENT_IS_NOT_PKGSV        = -2147131381;
		public static readonly int NFYSVR_W_GETPACKAGEINFO_NO_PUBLIC_KEY             = -2147131380;


		//
		// CrossEndpointManager (CEM) error codes
		//
		public static readonly int NFYSVR_E_CEMPACKAGE_EXHAUSTED_PACKAGE  = -2147000320;
		public static readonly int NFYSVR_E_CEMPACKAGE_LOADING_FAILURE    = -2147000319;
		public static readonly int NFYSVR_E_CEMPACKAGE_REQUEST_DECLINED   = -2147000318;
		public static readonly int NFYSVR_E_CEMPACKAGE_REQUEST_FAILURE    = -2147000317;
		public static readonly int NFYSVR_E_CEMPACKAGE_CALLERCHECK_FAILURE= -2147000316;
		public static readonly int NFYSVR_E_SITESERVERCERT_REQUEST_FAILURE = -2147000315;

		/// <summary>
		/// The queued-request warning sits 256 above the first CEM error code: -2147000064 minus
		/// -2147000320.
		/// </summary>
		public static readonly int NFYSVR_W_CEMPACKAGE_REQUEST_PLACED_IN_QUEUE = -2147000064;


		//
		// Agent registration API related error codes.
		//
		public static readonly int NFYSVR_E_AGENT_POLICY_KEY_MISSING           = -2146996224;
		public static readonly int NFYSVR_E_AGENT_POLICY_KEY_INVALID           = -2146996223;
		public static readonly int NFYSVR_E_AGENT_POLICY_CONTENT_BLOCKED       = -2146996222;
		public static readonly int NFYSVR_E_AGENT_TRUST_REVOKED                = -2146996221;
		public static readonly int NFYSVR_E_AGENT_TRUST_STATE_UNKNOWN          = -2146996220;
		public static readonly int NFYSVR_E_AGENT_IS_NOT_MANAGED               = -2146996219;
		public static readonly int NFYSVR_E_AGENT_REGISTRATION_BLOCKED         = -2146996218;
		public static readonly int NFYSVR_E_AGENT_REGISTRATION_INVALID_DATA    = -2146996217;
		public static readonly int NFYSVR_E_AGENT_REGISTRATION_QUEUED          = -2146996216;

		// NSECrypto.dll related error codes
		// Regular Crypo error
		public static readonly int NFYSVR_E_DECRYPTION_FAILS_BY_CRYPTOERROR    = -2146996215;
		// HMAC specific error
		public static readonly int NFYSVR_E_DECRYPTION_FAILS_BAD_HASH          = -2146996214;
		public static readonly int NFYSVR_E_INPUTSTREAM_BAD_HASH               = -2146996213;

		public static readonly int NFYSVR_E_NSE_ENCYRYPTION_REQURED            = -2146996212;


		// KMS temporary specific error
		public static readonly int NFYSVR_E_KMS_ENCYRYPTION_KEY_MISSING         = -2146996211;
		// KMS specific Crypto error
		public static readonly int NFYSVR_E_KMS_ENCYRYPTION_KEY_NOTINITIALIZED  = -2146996209;

		// Kms legacy Encryption setting which is not compatible with CMS260
		public static readonly int NFYSVR_E_KMS_LEGACYENCRYPTION_FIPS           = -2146996210;
		/// <summary>
		/// The crypto codes are not in numeric order. -2146996210 is declared after -2146996209,
		/// and this one takes -2146996208.
		/// </summary>
		public static readonly int NFYSVR_E_NSE_SIGNATURE_REQURED			  = -2146996208;

		/// <summary>
		/// As a 32-bit value, -1885077504 is 0x8FA40000. The top bit is set, 0x0FA4 in the next
		/// bits equals ErrorFacilities.BRIREREN_FACILITY_SERVER, and the low 16 bits, the code
		/// itself, are zero.
		/// </summary>
		public static readonly int BRIREREN_E_RESET_GUID_IS_REQUIRED = -1885077504;

		//
		// Private error code section.
		//
		internal static class ErrorFacilities
		{

			/// <summary>
			/// These are const, so their values are copied into any code that uses them at compile
			/// time. Internal keeps them inside this assembly.
			/// </summary>
			public const int BRIREREN_FACILITY_SERVER_LEGACY = 0x0007;             // legacy public only
			public const int BRIREREN_FACILITY_LEGACY2       = 0x0005;             // legacy public only, no internal
			public const int BRIREREN_FACILITY_LEGACY        = 0x0004;             // legacy server 

			/// <summary>
			/// The newer facilities form the block 0x0FA1 to 0x0FA4, far above the legacy values
			/// 0x0004 to 0x0007, so the two ranges cannot overlap.
			/// </summary>
			public const int BRIREREN_FACILITY_HTTP_STATUS   = 0x0FA1;             // HTTP Status and Reason Phrase
			public const int BRIREREN_FACILITY_GENERAL       = 0x0FA2;             // Server-to-Server
			public const int BRIREREN_FACILITY_CLIENT        = 0x0FA3;             // Client-to-Server
			public const int BRIREREN_FACILITY_SERVER        = 0x0FA4;             // Server-to-Client
		}
	}
}
