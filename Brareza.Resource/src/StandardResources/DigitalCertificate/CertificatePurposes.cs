using System;
using System.Security.Cryptography.X509Certificates;

namespace Brareza.Resource.StandardResources.DigitalCertificate
{
	/// <summary>
	/// What a certificate's key may be used for, as the key usage bits of X.509; values combine
	/// into a mask.
	/// </summary>
	[Flags]
	public enum CertificatePurposes
	{
		KeyEncipherment = X509KeyUsageFlags.KeyEncipherment
	}
}
