using System;

using Brareza.NS.Logging;
using Brareza.NS.Utilities;
using Brareza.NS.Security.Cryptography;
using Brareza.NS;
using Brareza.NS.Exceptions;

namespace Brareza.NS.ItemManagement
{
	/// <summary>
	/// Encodes or decodes a query string as an encrypted base64 string.
	/// </summary>
	public static class ItemQueryTransform
	{
		/// <summary>
		/// Convert the specified text to an encrypted base64 string.
		/// </summary>
		/// <param name="text">Text to encode</param>
		public static string Encode( string text )
		{
			if (null == text)
			{
				throw new ArgumentNullException("text", "The specified text parameter is null");
			}

			// Encode and Decode must fetch the same key name. Changing it in one place means
			// stored queries can no longer be decoded. The key is disposed after each call.
			using(SymmetricKeyInfo key = SymmetricKeyManager.GetKey("NS.Query", SymmetricKeyTemplate.Default))
			{
				return BasicCrypto.EncryptToBase64String(text, key);
			}
		}

		/// <summary>
		/// Convert the specified encrypted base64 string to its original string representation.
		/// </summary>
		/// <param name="text">Text to decode</param>
		public static string Decode( string text )
		{
            if (null == text)
            {
                throw new ArgumentNullException("text", "The specified text parameter is null");
            }

			using(SymmetricKeyInfo key = SymmetricKeyManager.GetKey("NS.Query", SymmetricKeyTemplate.Default))
			{
				return BasicCrypto.DecryptStringFromBase64String(text, key);
			}
		}
	}
}
