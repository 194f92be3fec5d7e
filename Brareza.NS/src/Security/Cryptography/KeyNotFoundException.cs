using System;

namespace Brareza.NS.Security.Cryptography
{
	/// <summary>
	/// The KMS holds no key of the requested name.
	/// </summary>
	[Serializable]
	public class KeyNotFoundException : System.Collections.Generic.KeyNotFoundException
	{
		public KeyNotFoundException( string keyName )
			: base( "The symmetric key '" + keyName + "' was not found." )
		{
		}
	}
}
