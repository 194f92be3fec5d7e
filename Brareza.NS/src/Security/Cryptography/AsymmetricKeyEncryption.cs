using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Brareza.NS.Security.Cryptography
{
	/// <summary>
	/// RSA encryption with the server's key pair (machine key container), used for data that web
	/// pages send to the server. The key pair must exist: none is made here.
	/// </summary>
	public static class AsymmetricKeyEncryption
	{
		private const string NSKeyContainer = "Brareza NS";

		private static RSACryptoServiceProvider OpenNSKey()
		{
			CspParameters parameters = new CspParameters
			{
				KeyContainerName = NSKeyContainer,
				Flags = CspProviderFlags.UseMachineKeyStore | CspProviderFlags.UseExistingKey
			};
			return new RSACryptoServiceProvider( parameters );
		}

		public static byte[] EncryptWebData( string data )
		{
			using ( RSACryptoServiceProvider rsa = OpenNSKey() )
				return rsa.Encrypt( Encoding.UTF8.GetBytes( data ), false );
		}

		public static byte[] DecryptWebData( string base64Data )
		{
			using ( RSACryptoServiceProvider rsa = OpenNSKey() )
				return rsa.Decrypt( Convert.FromBase64String( base64Data ), false );
		}

		/// <summary>
		/// Decrypts data made of RSA blocks of the key's size, one after the other.
		/// </summary>
		public static Stream DecryptToStreamWithNSKey( byte[] data )
		{
			MemoryStream result = new MemoryStream();
			using ( RSACryptoServiceProvider rsa = OpenNSKey() )
			{
				int blockSize = rsa.KeySize / 8;
				if ( data.Length % blockSize != 0 )
					throw new CryptographicException( "The encrypted data is not made of whole RSA blocks." );
				byte[] block = new byte[blockSize];
				for ( int offset = 0; offset < data.Length; offset += blockSize )
				{
					Buffer.BlockCopy( data, offset, block, 0, blockSize );
					byte[] plain = rsa.Decrypt( block, false );
					result.Write( plain, 0, plain.Length );
				}
			}
			result.Position = 0;
			return result;
		}

		/// <summary>
		/// The server's public key as a PEM SubjectPublicKeyInfo, for the page's script.
		/// </summary>
		public static string GetPublicKeyForWebPEM()
		{
			RSAParameters key;
			using ( RSACryptoServiceProvider rsa = OpenNSKey() )
				key = rsa.ExportParameters( false );
			byte[] rsaKey = Der( 0x30, Concat( Der( 0x02, UnsignedInteger( key.Modulus ) ), Der( 0x02, UnsignedInteger( key.Exponent ) ) ) );
			byte[] algorithm = Der( 0x30, Concat( Der( 0x06, new byte[] { 0x2A, 0x86, 0x48, 0x86, 0xF7, 0x0D, 0x01, 0x01, 0x01 } ), new byte[] { 0x05, 0x00 } ) );
			byte[] spki = Der( 0x30, Concat( algorithm, Der( 0x03, Concat( new byte[] { 0 }, rsaKey ) ) ) );
			StringBuilder pem = new StringBuilder( "-----BEGIN PUBLIC KEY-----\n" );
			string base64 = Convert.ToBase64String( spki );
			for ( int i = 0; i < base64.Length; i += 64 )
				pem.Append( base64, i, Math.Min( 64, base64.Length - i ) ).Append( '\n' );
			return pem.Append( "-----END PUBLIC KEY-----" ).ToString();
		}

		private static byte[] UnsignedInteger( byte[] value )
		{
			return ( value[0] & 0x80 ) != 0 ? Concat( new byte[] { 0 }, value ) : value;
		}

		private static byte[] Der( byte tag, byte[] content )
		{
			byte[] length;
			if ( content.Length < 0x80 )
				length = new[] { (byte)content.Length };
			else if ( content.Length <= 0xFF )
				length = new byte[] { 0x81, (byte)content.Length };
			else
				length = new byte[] { 0x82, (byte)( content.Length >> 8 ), (byte)content.Length };
			return Concat( new[] { tag }, Concat( length, content ) );
		}

		private static byte[] Concat( byte[] a, byte[] b )
		{
			byte[] r = new byte[a.Length + b.Length];
			Buffer.BlockCopy( a, 0, r, 0, a.Length );
			Buffer.BlockCopy( b, 0, r, a.Length, b.Length );
			return r;
		}
	}
}
