/*
 * Serializable enum of certificate problems. Members take implicit values from 0 in declaration
 * order, so NotValid is 0 and MissingCertSignCapability is 15, and inserting a member renumbers
 * every later one.
 */
using System;

namespace Brareza.NS.Utilities.AgentSite
{
	/// <summary>
	/// Summary description for CertificateProblemId.
	/// </summary>
	[Serializable]
	internal enum CertificateProblemId
	{
		NotValid,
		Expired,
		UnsupportedSignatureAlgorithm,
		UnsupportedKeyExchangeAlgorithm,
		KeySizeToSmall,
		MissingServerAuthEKU,
		MissingCodeSigningEKU,
		IncorrectCertificateName,
		NoPrivateKey,
		NotFound,
		MissingClientAuthEKU,
		MissingCerttificateResourceData,
		MissingEnhanceCerttificateResourceData,
		MissingEkuExtension,
		MissingKeyUsageExtension,
		MissingCertSignCapability,
	}
}
