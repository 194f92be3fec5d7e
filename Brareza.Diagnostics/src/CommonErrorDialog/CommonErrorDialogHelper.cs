using System;
using System.Diagnostics;
using System.Reflection;
using System.Security.Cryptography;
using System.IO;
using System.Text;
using System.Threading;
using System.Web;

namespace Brareza.Diagnostics.CommonErrorDialog
{
	/// <summary>
	/// Helper class that provides utilities for obtaining values that are needed when 
	/// showing the common error dialog.
	/// </summary>
	public static class CommonErrorDialogHelper
	{
		//
		// Error String
		//

		// Encryption key and other values for error strings.
		// Placeholder values; supply the deployment's own key and IV.
		private static readonly byte[] _errorStringEncryptionKey = new byte[32];

		/// <summary>
		/// The IV is fixed, so encrypting the same plaintext always yields the same error string,
		/// which is what lets GenerateErrorCode map one failure site to one stable code.
		/// </summary>
		private static readonly byte[] _errorStringEncryptionIV = new byte[16];

		private const int _errorStringEncryptionKeySize = 256;
		private const int _errorStringEncryptionBlockSize = 128;

		private const PaddingMode _errorStringEncryptionPaddingMode = PaddingMode.PKCS7;

		/// <summary>
		/// Plaintext is cut to this many characters before encryption; with PKCS7 and 16-byte
		/// blocks, 128 ASCII characters encrypt to 144 bytes, or 192 Base64 characters.
		/// </summary>
		private const int _maxErrorStringPlaintextSize = 128;

		/// <summary>
		/// Generate an error string from a method.
		/// The generated error string may not include the location of the error (eg. the method name).
		/// </summary>
		/// <param name="method">The method associated with the error.</param>
		/// <returns>An error string.</returns>
		public static string GenerateErrorString(MethodBase method)
		{
			if (method == null)
				throw new ArgumentNullException("method");

			// No exception type is included here, so every failure reported for the same method
			// gets the same string and code.
			return ObfuscateString(method.ReflectedType.Name + "," + method.Name);
		}

		/// <summary>
		/// Generate an error string from a method and a thrown exception.
		/// The error string may be generated using the highest exception subtype thrown,
		/// discarding all inner exception details.
		/// </summary>
		/// <param name="method">The method associated with the error.</param>
		/// <param name="exception">The exception associated with the error.</param>
		/// <returns>An error string.</returns>
		public static string GenerateErrorString(MethodBase method, Exception exception)
		{
			if (method == null)
				throw new ArgumentNullException("method");

			if (exception == null)
				throw new ArgumentNullException("exception");

			return GenerateErrorStringForException(method, exception);
		}

		/// <summary>
		/// Generate an unsigned numeric error code from an error string.
		/// </summary>
		/// <param name="errorString">The error string.</param>
		/// <returns>An integral error code.</returns>
		public static int GenerateErrorCode(string errorString)
		{
			if (errorString == null)
				throw new ArgumentNullException("errorString");

			if (errorString == String.Empty)
				throw new ArgumentException("errorString cannot be an empty string.");

			return GetInt32Hash(errorString);
		}

		public const int MaxStingLength_Product = 50;
		public const int MaxStingLength_Version = 30;
		public const int MaxStingLength_Error = 30;
		public const int MaxStingLength_Build = 30;
		/// <summary>
		/// Generate a URL that can be used to launch the CIS CED web site.
		/// </summary>
		/// <param name="product">The internal product identifier.</param>
		/// <param name="build">The build number.</param>
		/// <param name="version">The current version.</param>
		/// <param name="errorString">The originating component.</param>
		/// <returns>A URL string.</returns>
		public static Uri GenerateCedUrl(string product, string build, string version, string errorString)
		{
			if (product == null)
				throw new ArgumentNullException("product");

			if (build == null)
				throw new ArgumentNullException("build");

			if (version == null)
				throw new ArgumentNullException("version");

			if (errorString == null)
				throw new ArgumentNullException("errorString");

			if (product == String.Empty)
				throw new ArgumentException("product cannot be an empty string.");

			if (version == String.Empty)
				throw new ArgumentException("version cannot be an empty string.");

			if (errorString == String.Empty)
				throw new ArgumentException("errorString cannot be an empty string.");

			// Truncation runs before the URL-encoding checks, so only the kept prefix must be
			// URL-safe.
			product = product.Length > MaxStingLength_Product ? product.Substring(0, MaxStingLength_Product) : product;
			build = build.Length > MaxStingLength_Build  ? build.Substring(0, MaxStingLength_Build) : build;
			version = version.Length > MaxStingLength_Version ? version.Substring(0, MaxStingLength_Version) : version;

			// HttpUtility is UTF-8 based. If any of the arguments can be modified by HttpUtility.UrlEncode(), 
			// then they are the wrong data for CED anyway.
			const string noUrlEncodingErrorTemplate = "Arguments should not require URL encoding. Argument: \"{0}\".";

			if (NeedsUrlEncoding(product))
				throw new ArgumentException(String.Format(noUrlEncodingErrorTemplate, product));

			if (NeedsUrlEncoding(build))
				throw new ArgumentException(String.Format(noUrlEncodingErrorTemplate, build));

			if (NeedsUrlEncoding(version))
				throw new ArgumentException(String.Format(noUrlEncodingErrorTemplate, version));

			// Used only when the configured CEDBaseUrl is missing or not an absolute URI.
			const string tempCedBaseUrl = @"http://entced.example/entt";
			string cedBaseUrl = GetCedBaseUrlFromConfig() ?? tempCedBaseUrl;

			// The module value may hold '+', '/', '=' or other reserved characters, so it is
			// URL-encoded here, unlike the other arguments.
			return new Uri(cedBaseUrl
				+ "?product=" + product
				+ "&version=" + version
				+ "&language=" + Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName
				+ "&module=" + HttpUtility.UrlEncode(errorString)
				+ "&error=" + GenerateErrorCode(errorString)
				+ "&build=" + build
			);
		}


		/// <summary>
		/// Generate an object containing all of the information that is commonly required to show CED.
		/// </summary>
		/// <param name="product">The internal product identifier.</param>
		/// <param name="build">The build number.</param>
		/// <param name="version">The current version.</param>
		/// <param name="method">The method associated with the error.</param>
		/// <param name="exception">The exception associated with the error.</param>
		/// <returns>An object with generated data.</returns>
		public static CommonErrorDialogInfo GenerateCedInfo(string product, string build, string version, MethodBase method, Exception exception)
		{
			// A null exception falls back to the method-only form; a null method throws in either
			// overload.
			string errorString = (exception == null) ? GenerateErrorString(method) : GenerateErrorString(method, exception);
			int errorCode = GenerateErrorCode(errorString);
			Uri url = GenerateCedUrl(product, build, version, errorString);

			return new CommonErrorDialogInfo(errorString, errorCode, url);
		}

		/// <summary>
		/// Reverse the obfuscation that was applied to error strings.
		/// </summary>
		/// <param name="str">An obfuscated error string.</param>
		/// <returns>The reversed error string.</returns>
		public static string ReverseErrorStringObfuscation(string str)
		{
			if (str == null)
				throw new ArgumentNullException("str");

			if (str == String.Empty)
				throw new ArgumentException("str cannot be an empty string.");

			RijndaelManaged cipher = GenerateCipher();

			// Convert string to bytes.
			byte[] obfuscatedBytes = null;

			try
			{
				obfuscatedBytes = Convert.FromBase64String(str);
			}
			catch (FormatException ex)
			{
				throw new ArgumentException("Not a valid string for de-obfuscation.", ex);
			}

			// Decrypt the obfuscated bytes.
			using (ICryptoTransform decryptor = cipher.CreateDecryptor())
			{
				using (MemoryStream stream = new MemoryStream())
				{
					try
					{
						using (CryptoStream crypt = new CryptoStream(stream, decryptor, CryptoStreamMode.Write))
						{
							crypt.Write(obfuscatedBytes, 0, obfuscatedBytes.GetLength(0));
							// Flushing the final block strips PKCS7 padding and throws
							// CryptographicException on a wrong key or corrupted input.
							crypt.FlushFinalBlock();

							stream.Seek(0, SeekOrigin.Begin);
							byte[] plainbytes = stream.ToArray();

							// Convert encrypted bytes to string.
							return Encoding.UTF8.GetString(plainbytes);
						}
					}
					catch (CryptographicException ex)
					{

						throw new ArgumentException("Not a valid string for de-obfuscation.", ex);
					}
				}
			}
		}

		private static string GenerateErrorStringForException(MethodBase method, Exception ex)
		{
			if (ex == null)
				throw new ArgumentNullException("ex");

			string locationIndependentError = null;

			if (ex is Brareza.Diagnostics.Exceptions.DiagnosticsException)
			{
				// A diagnostics exception can supply its own error string, which is returned as
				// is, without encryption or the method name.
				if (((Brareza.Diagnostics.Exceptions.DiagnosticsException)ex).IsLocationIndependentError(out locationIndependentError))
				{
					if (locationIndependentError == null)
						throw new Brareza.Diagnostics.Exceptions.DiagnosticsException("IsLocationIndependentError returned true but did not generate an error string.");

					return locationIndependentError;
				}
			}

			// Use the caller of this method rather than the direct caller if no method was passed.
			if (method == null)
				method = new StackTrace().GetFrames()[1].GetMethod();

			// Combine the method name and exception type name.
			return ObfuscateString(method.ReflectedType.Name + "," + method.Name + "," + ex.GetType().Name);
		}

		// Get a properly configured RijndaelManaged object.
		private static RijndaelManaged GenerateCipher()
		{
			RijndaelManaged cipher = new RijndaelManaged();
			cipher.KeySize = _errorStringEncryptionKeySize;
			cipher.BlockSize = _errorStringEncryptionBlockSize;
			cipher.Key = _errorStringEncryptionKey;
			cipher.IV = _errorStringEncryptionIV;
			cipher.Padding = _errorStringEncryptionPaddingMode;

			return cipher;
		}

		/// <summary>
		/// Truncation counts UTF-16 characters, not bytes, so non-ASCII names can produce more than
		/// 128 plaintext bytes.
		/// </summary>
		private static string ObfuscateString(string str)
		{
			// Ensure that only the first _maxErrorStringPlaintextSize characters of the string will be used.
			str = (str.Length > _maxErrorStringPlaintextSize) ? str.Substring(0, _maxErrorStringPlaintextSize) : str;

			// Get a cipher to do the encrypting.
			RijndaelManaged cipher = GenerateCipher();

			// Convert string to bytes.
			byte[] plainBytes = Encoding.UTF8.GetBytes(str);

			// Encrypt the bytes.
			using (ICryptoTransform encryptor = cipher.CreateEncryptor())
			{
				using (MemoryStream stream = new MemoryStream())
				{
					using (CryptoStream crypt = new CryptoStream(stream, encryptor, CryptoStreamMode.Write))
					{
						crypt.Write(plainBytes, 0, plainBytes.GetLength(0));
						crypt.FlushFinalBlock();

						stream.Seek(0, SeekOrigin.Begin);
						byte[] encryptedBytes = stream.ToArray();

						// Convert encrypted bytes to string.
						return Convert.ToBase64String(encryptedBytes);
					}
				}
			}
		}

		private static bool NeedsUrlEncoding(string str)
		{
			// Any character that UrlEncode would change, such as a space or '&', makes this true.
			return (HttpUtility.UrlEncode(str) != str);
		}

		/// <summary>
		/// Generate a hash of a string suitable for use for
		/// the purposes of the error code.  This cannot be presumed
		/// to be a proper hash, but instead is suitable because it will
		/// be consistent.
		/// </summary>
		/// <param name="errorString">the string to hash</param>
		/// <returns>an Int32-compatible hash</returns>
		public static int GetInt32Hash(string errorString)
		{
			if (errorString == null)
				throw new ArgumentNullException("errorString");

			if (errorString == String.Empty)
				throw new ArgumentException("errorString cannot be an empty string.");

			byte[] backingArray = Encoding.UTF8.GetBytes(errorString);
			byte[] hashBytes = new SHA1CryptoServiceProvider().ComputeHash(backingArray);
			// SHA-1 yields 20 bytes, so this array holds 5 ints; integer division happens before
			// the decimal cast, so Ceiling never rounds up here.
			int[] hashInts = new int[(int) Math.Ceiling((decimal)(hashBytes.Length/4))];

			for (int i=0; i< hashBytes.Length; i++)
			{
				byte b = hashBytes[i];
				// Bytes 0 to 3 of each group land at bit offsets 0, 8, 16 and 24, little-endian
				// style; a byte at offset 24 can set the sign bit, so the code may be negative.
				int shift = (8 * (i%4));
				int index = (int) Math.Floor((decimal)(i / 4));
				hashInts[index] ^= (int)(b << shift);
			}

			int hash = 0;
			// Folding the five words with XOR gives the 32-bit result; for example, words 0x01,
			// 0x03, 0, 0, 0 give 0x02.
			foreach (int i in hashInts)
			{
				hash ^= i;
			}

			return hash;
		}

		private static string GetCedBaseUrlFromConfig()
		{
			string url = Brareza.Diagnostics.Support.ConfigurationSupport.GetSetting("CEDBaseUrl");

			if (url == null)
			{
				return url;
			}

			Uri configUri = null;

			try
			{
				// A malformed setting throws here; it is swallowed and treated like a missing
				// setting.
				configUri = new Uri(url);
			}
			catch (Exception)
			{
				url = null;
			}

			if (configUri == null || !configUri.IsAbsoluteUri)
			{
				url = null;
			}

			return url;
		}
	}
}
