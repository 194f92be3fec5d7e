using System;
using System.Security.Cryptography;
using System.Xml;
using Brareza.NS.Utilities;
using Microsoft.Win32;

namespace Brareza.NS.Security.Cryptography
{
	/// <summary>
	/// The key management service: named symmetric keys kept in the server's registry, their
	/// material protected for the local machine.
	/// </summary>
	public static class SymmetricKeyManager
	{
		private const string KmsRegistryPath = "SOFTWARE\\Brareza\\eXpress\\Notification Server\\KMS";
		private static readonly object s_lock = new object();

		/// <summary>
		/// Returns the named key; throws KeyNotFoundException when there is none.
		/// </summary>
		public static SymmetricKeyInfo GetKey( string keyName )
		{
			return GetKey( keyName, null );
		}

		/// <summary>
		/// Returns the named key, making it from <paramref name="template"/> when there is none yet.
		/// </summary>
		public static SymmetricKeyInfo GetKey( string keyName, SymmetricKeyTemplate template )
		{
			SymmetricKeyInfo key = TryGetKey( keyName );
			if ( key != null )
				return key;
			if ( template == null )
				throw new KeyNotFoundException( keyName );
			lock ( s_lock )
			{
				key = TryGetKey( keyName );
				if ( key == null )
				{
					key = template.CreateKey( keyName );
					StoreKey( key );
				}
				return key;
			}
		}

		public static SymmetricKeyInfo GetKeyWithImpersonation( string keyName )
		{
			using ( Impersonate.ImpersonateAsSvc() )
				return GetKey( keyName );
		}

		/// <summary>
		/// Returns the named key set to the legacy logic its old data was written with.
		/// </summary>
		public static SymmetricKeyInfo GetLegacyKey( string keyName )
		{
			SymmetricKeyInfo key = GetKey( keyName );
			key.EncryptionLogic |= SymmetricKeyInfo.SKIEncryptionLogic.kLegacyKey;
			return key;
		}

		internal static SymmetricKeyInfo TryGetKey( string keyName )
		{
			if ( string.IsNullOrEmpty( keyName ) )
				throw new ArgumentNullException( "keyName" );
			using ( RegistryKey rk = Registry.LocalMachine.OpenSubKey( KmsRegistryPath + "\\" + keyName ) )
			{
				byte[] protectedKey = rk == null ? null : rk.GetValue( "Key" ) as byte[];
				if ( protectedKey == null )
					return null;
				return new SymmetricKeyInfo( keyName,
					(string)rk.GetValue( "Algorithm" ),
					ProtectedData.Unprotect( protectedKey, null, DataProtectionScope.LocalMachine ),
					(byte[])rk.GetValue( "IV" ),
					(SymmetricKeyInfo.SKIEncryptionLogic)(int)rk.GetValue( "EncryptionLogic", 0 ) );
			}
		}

		private static void StoreKey( SymmetricKeyInfo key )
		{
			using ( RegistryKey rk = Registry.LocalMachine.CreateSubKey( KmsRegistryPath + "\\" + key.Name ) )
			{
				rk.SetValue( "Algorithm", key.Algorithm );
				rk.SetValue( "EncryptionLogic", (int)key.EncryptionLogic, RegistryValueKind.DWord );
				rk.SetValue( "IV", key.IV, RegistryValueKind.Binary );
				rk.SetValue( "Key", ProtectedData.Protect( key.Key, null, DataProtectionScope.LocalMachine ), RegistryValueKind.Binary );
			}
		}

		/// <summary>
		/// Makes the predefined keys of the installation XML (attributes name and template) that the
		/// KMS does not hold yet; a key value given in the XML (attribute key, base64) is kept as the
		/// key material and marked hardcoded.
		/// </summary>
		public static void ConfigurePredefinedKeys( XmlNodeList keyNodes )
		{
			if ( keyNodes == null )
				return;
			foreach ( XmlElement node in keyNodes )
			{
				string keyName = node.GetAttribute( "name" );
				SymmetricKeyTemplate template = SymmetricKeyTemplate.Find( node.GetAttribute( "template" ) );
				lock ( s_lock )
				{
					using ( SymmetricKeyInfo existing = TryGetKey( keyName ) )
					{
						if ( existing != null )
							continue;
					}
					using ( SymmetricKeyInfo key = template.CreateKey( keyName ) )
					{
						string value = node.GetAttribute( "key" );
						if ( value.Length == 0 )
						{
							StoreKey( key );
							continue;
						}
						using ( SymmetricKeyInfo given = new SymmetricKeyInfo( keyName, key.Algorithm, Convert.FromBase64String( value ), key.IV,
							key.EncryptionLogic | SymmetricKeyInfo.SKIEncryptionLogic.kHardcodedKey ) )
							StoreKey( given );
					}
				}
			}
		}
	}
}
