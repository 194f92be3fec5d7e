using System;

namespace Brareza.NS.Security.Cryptography
{
	/// <summary>
	/// Challenge certificate usage options.
	/// </summary>
	[Flags]
	public enum CertificateUsageFlags
	{
		/// <summary>
		/// Certificate is not valid for encryption.
		/// </summary>
		None = 0,

		/// <summary>
		/// Certificate can be used to encrypt data to the remote
		/// client.
		/// </summary>
		ClientAuthentication = 1,

		/// <summary>
		/// Certificate can be used to encrypt data to the remote
		/// server.
		/// </summary>
		ServerAuthentication = 2
	}
}
