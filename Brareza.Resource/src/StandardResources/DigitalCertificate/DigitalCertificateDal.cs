using System;
using System.Data;

using Brareza.NS.DataAccessLayer;

namespace Brareza.Resource.StandardResources.DigitalCertificate
{
	/// <summary>
	/// Stored procedures of certificate resources; the calls are supplied by the data access
	/// layer from these signatures.
	/// </summary>
	public abstract class DigitalCertificateDal : DataAccessLayer<DigitalCertificateDal>
	{
		/// <summary>
		/// The certificates that serve the purposes (a mask) and that the trustees (comma
		/// separated) may see, only those with a private key when asked.
		/// </summary>
		public abstract DataTable CertificatesByPurposeAndTrustee(int purposes, string trustees, bool requirePrivateKey);
	}
}
