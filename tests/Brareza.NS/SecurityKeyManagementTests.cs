using System;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Threading;
using Brareza.NS.Security;
using Brareza.NS.Security.Cryptography;
using Brareza.NS.Utilities;
using Xunit;

namespace Brareza.Tests
{
	public class SecurityKeyManagementTests
	{
		[Fact]
		public void KmsKeyEncryptsAndDecryptsThroughBasicCrypto()
		{
			using ( SymmetricKeyInfo key = SymmetricKeyManager.GetKey( "Tests.RoundTrip", SymmetricKeyTemplate.Default ) )
			{
				string encrypted = BasicCrypto.EncryptToBase64String( "secret text", key );
				Assert.NotEqual( "secret text", encrypted );
				Assert.Equal( "secret text", BasicCrypto.DecryptStringFromBase64String( encrypted, key ) );
			}
			// The key is kept: read back under its name it still decrypts.
			using ( SymmetricKeyInfo again = SymmetricKeyManager.GetKey( "Tests.RoundTrip" ) )
			using ( SymmetricKeyInfo first = SymmetricKeyManager.GetKey( "Tests.RoundTrip" ) )
				Assert.Equal( "x", BasicCrypto.DecryptStringFromBase64String( BasicCrypto.EncryptToBase64String( "x", first ), again ) );
		}

		[Fact]
		public void DataOfAnotherKeyIsRefusedAndMissingKeysAreReported()
		{
			string encrypted;
			using ( SymmetricKeyInfo key = SymmetricKeyManager.GetKey( "Tests.KeyA", SymmetricKeyTemplate.Default ) )
				encrypted = BasicCrypto.EncryptToBase64String( "data", key );
			using ( SymmetricKeyInfo other = SymmetricKeyManager.GetKey( "Tests.KeyB", SymmetricKeyTemplate.Default ) )
				Assert.Throws<CryptographicException>( () => BasicCrypto.DecryptStringFromBase64String( encrypted, other ) );
			Assert.Throws<Brareza.NS.Security.Cryptography.KeyNotFoundException>( () => SymmetricKeyManager.GetKey( "Tests.NoSuchKey" ) );
		}

		[Fact]
		public void SecurityContextMovesToAnotherThreadAsRawData()
		{
			SecurityContextManager.SetContextData( WindowsIdentity.GetCurrent() );
			byte[] raw = SecurityContextManager.GetRawContextData();
			string user = SecurityContextManager.GetTokenUserFromContext();
			SecurityContextManager.FreeContextData();
			Assert.True( SecurityContextManager.IsRawContextDataEmpty() );

			string seen = null;
			Thread worker = new Thread( () => { SecurityContextManager.SetRawContextData( raw ); seen = SecurityContextManager.GetTokenUserFromContext(); } );
			worker.Start();
			worker.Join();
			Assert.NotNull( user );
			Assert.Equal( user, seen );
		}
	}
}
