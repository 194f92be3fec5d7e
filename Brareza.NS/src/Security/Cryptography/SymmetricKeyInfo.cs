using System;
using System.Security.Cryptography;

namespace Brareza.NS.Security.Cryptography
{
	/// <summary>
	/// A named symmetric key of the key management service (KMS), with the encryption logic its
	/// blocks are written with.
	/// </summary>
	public sealed class SymmetricKeyInfo : IDisposable
	{
		[Flags]
		public enum SKIEncryptionLogic
		{
			kNone = 0x00,
			kRandomIV = 0x01,
			kLegacyKey = 0x02,
			kFIPS = 0x04,
			kHardcodedKey = 0x08
		}

		// Protected block: marker, IV length, IV, cipher text, HMAC-SHA256 of all before it.
		private const byte BlockMarker = 0x4B;
		private const int SignatureLength = 32;

		private byte[] _key;
		private readonly byte[] _iv;

		internal SymmetricKeyInfo( string name, string algorithm, byte[] key, byte[] iv, SKIEncryptionLogic encryptionLogic )
		{
			Name = name;
			Algorithm = algorithm;
			_key = key;
			_iv = iv;
			EncryptionLogic = encryptionLogic;
		}

		public string Name { get; private set; }

		public string Algorithm { get; private set; }

		public SKIEncryptionLogic EncryptionLogic { get; set; }

		internal byte[] Key { get { return _key; } }

		internal byte[] IV { get { return _iv; } }

		private bool UsesProtectedBlock
		{
			get { return !EncryptionLogic.IsLegacyKey() && EncryptionLogic.IsRandomIV(); }
		}

		internal static SymmetricAlgorithm CreateAlgorithm( string algorithm, SKIEncryptionLogic encryptionLogic )
		{
			if ( encryptionLogic.IsFIPS() || string.Equals( algorithm, "AES", StringComparison.OrdinalIgnoreCase ) )
				return new AesCryptoServiceProvider();
			SymmetricAlgorithm alg = SymmetricAlgorithm.Create( algorithm );
			if ( alg == null )
				throw new CryptographicException( "Unknown symmetric algorithm: " + algorithm );
			return alg;
		}

		/// <summary>
		/// Creates the algorithm to encrypt with: the key, and a new IV where the logic asks for a
		/// random IV.
		/// </summary>
		public SymmetricAlgorithm GetAlgorithm()
		{
			CheckNotDisposed();
			SymmetricAlgorithm alg = CreateAlgorithm( Algorithm, EncryptionLogic );
			alg.Key = _key;
			if ( UsesProtectedBlock )
				alg.GenerateIV();
			else
				alg.IV = _iv;
			return alg;
		}

		/// <summary>
		/// Creates the algorithm that decrypts <paramref name="data"/>, and tells where its cipher
		/// text lies. A block that does not verify against this key throws CryptographicException.
		/// </summary>
		public SymmetricAlgorithm GetAlgorithm( byte[] data, out int dataIndex, out int dataLength )
		{
			CheckNotDisposed();
			if ( !UsesProtectedBlock )
			{
				dataIndex = 0;
				dataLength = data.Length;
				return GetAlgorithm();
			}

			if ( data.Length < 2 + SignatureLength || data[0] != BlockMarker || data.Length < 2 + data[1] + SignatureLength )
				throw new CryptographicException( "The encrypted block is not a protected block." );
			int ivLength = data[1];
			int signed = data.Length - SignatureLength;
			using ( HMACSHA256 hmac = new HMACSHA256( _key ) )
			{
				byte[] signature = hmac.ComputeHash( data, 0, signed );
				int diff = 0;
				for ( int i = 0; i < SignatureLength; i++ )
					diff |= signature[i] ^ data[signed + i];
				if ( diff != 0 )
					throw new CryptographicException( "The encrypted block does not match the key '" + Name + "'." );
			}

			byte[] iv = new byte[ivLength];
			Buffer.BlockCopy( data, 2, iv, 0, ivLength );
			SymmetricAlgorithm alg = CreateAlgorithm( Algorithm, EncryptionLogic );
			alg.Key = _key;
			alg.IV = iv;
			dataIndex = 2 + ivLength;
			dataLength = signed - dataIndex;
			return alg;
		}

		/// <summary>
		/// Wraps cipher text made with <paramref name="algorithm"/> into the block that
		/// <see cref="GetAlgorithm(byte[], out int, out int)"/> reads back.
		/// </summary>
		public byte[] SignProtectedBlock( SymmetricAlgorithm algorithm, byte[] cipherText )
		{
			CheckNotDisposed();
			if ( !UsesProtectedBlock )
				return cipherText;

			byte[] iv = algorithm.IV;
			byte[] block = new byte[2 + iv.Length + cipherText.Length + SignatureLength];
			block[0] = BlockMarker;
			block[1] = (byte)iv.Length;
			Buffer.BlockCopy( iv, 0, block, 2, iv.Length );
			Buffer.BlockCopy( cipherText, 0, block, 2 + iv.Length, cipherText.Length );
			int signed = block.Length - SignatureLength;
			using ( HMACSHA256 hmac = new HMACSHA256( _key ) )
				Buffer.BlockCopy( hmac.ComputeHash( block, 0, signed ), 0, block, signed, SignatureLength );
			return block;
		}

		private void CheckNotDisposed()
		{
			if ( _key == null )
				throw new ObjectDisposedException( "SymmetricKeyInfo" );
		}

		public void Dispose()
		{
			if ( _key != null )
			{
				Array.Clear( _key, 0, _key.Length );
				_key = null;
			}
		}

		/// <summary>
		/// Base64 encrypted data whose key is looked up by name when it is decrypted.
		/// </summary>
		public sealed class EncryptedData : IDisposable
		{
			public EncryptedData( string base64Data )
			{
				Data = Convert.FromBase64String( base64Data );
			}

			public byte[] Data { get; private set; }

			/// <summary>
			/// Returns null when the KMS holds no key named <paramref name="keyName"/>.
			/// </summary>
			public SymmetricAlgorithm GetAlgorithm( string keyName, out int dataIndex, out int dataLength )
			{
				dataIndex = 0;
				dataLength = 0;
				using ( SymmetricKeyInfo key = SymmetricKeyManager.TryGetKey( keyName ) )
				{
					return key == null ? null : key.GetAlgorithm( Data, out dataIndex, out dataLength );
				}
			}

			public void Dispose()
			{
				if ( Data != null )
					Array.Clear( Data, 0, Data.Length );
			}
		}
	}
}
