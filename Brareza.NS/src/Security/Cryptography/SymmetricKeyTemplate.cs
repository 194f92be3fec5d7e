using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Xml;

namespace Brareza.NS.Security.Cryptography
{
	/// <summary>
	/// How new KMS keys are made: algorithm, key size and encryption logic.
	/// </summary>
	public sealed class SymmetricKeyTemplate
	{
		private static readonly Dictionary<string, SymmetricKeyTemplate> s_templates = new Dictionary<string, SymmetricKeyTemplate>( StringComparer.OrdinalIgnoreCase );

		public static readonly SymmetricKeyTemplate Default = new SymmetricKeyTemplate( "Default", "AES", 256,
			SymmetricKeyInfo.SKIEncryptionLogic.kRandomIV | SymmetricKeyInfo.SKIEncryptionLogic.kFIPS );

		public SymmetricKeyTemplate( string name, string algorithm, int keySize, SymmetricKeyInfo.SKIEncryptionLogic encryptionLogic )
		{
			Name = name;
			Algorithm = algorithm;
			KeySize = keySize;
			EncryptionLogic = encryptionLogic;
		}

		public string Name { get; private set; }

		public string Algorithm { get; private set; }

		public int KeySize { get; private set; }

		public SymmetricKeyInfo.SKIEncryptionLogic EncryptionLogic { get; private set; }

		internal static SymmetricKeyTemplate Find( string name )
		{
			if ( string.IsNullOrEmpty( name ) || string.Equals( name, Default.Name, StringComparison.OrdinalIgnoreCase ) )
				return Default;
			lock ( s_templates )
			{
				SymmetricKeyTemplate template;
				if ( !s_templates.TryGetValue( name, out template ) )
					throw new ArgumentException( "Unknown symmetric key template: " + name );
				return template;
			}
		}

		/// <summary>
		/// Makes a new key, and the IV used where the logic asks for no random IV.
		/// </summary>
		internal SymmetricKeyInfo CreateKey( string keyName )
		{
			using ( SymmetricAlgorithm alg = SymmetricKeyInfo.CreateAlgorithm( Algorithm, EncryptionLogic ) )
			{
				alg.KeySize = KeySize;
				alg.GenerateKey();
				alg.GenerateIV();
				return new SymmetricKeyInfo( keyName, Algorithm, alg.Key, alg.IV, EncryptionLogic );
			}
		}

		/// <summary>
		/// Registers the templates of the installation XML (attributes name, algorithm, keySize and
		/// encryptionLogic, a comma list of SKIEncryptionLogic names).
		/// </summary>
		public static void ConfigureTemplates( XmlNodeList templateNodes )
		{
			if ( templateNodes == null )
				return;
			foreach ( XmlElement node in templateNodes )
			{
				string logic = node.GetAttribute( "encryptionLogic" );
				SymmetricKeyTemplate template = new SymmetricKeyTemplate(
					node.GetAttribute( "name" ),
					node.GetAttribute( "algorithm" ),
					int.Parse( node.GetAttribute( "keySize" ) ),
					string.IsNullOrEmpty( logic ) ? Default.EncryptionLogic : (SymmetricKeyInfo.SKIEncryptionLogic)Enum.Parse( typeof( SymmetricKeyInfo.SKIEncryptionLogic ), logic ) );
				lock ( s_templates )
					s_templates[template.Name] = template;
			}
		}
	}
}
