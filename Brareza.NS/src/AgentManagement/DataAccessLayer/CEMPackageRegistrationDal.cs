using System;
using Brareza.NS.DataAccessLayer;

namespace Brareza.NS.AgentManagement.DataAccessLayer
{
	// The registrations of CEM agent packages and the certificates they may still issue.
	public abstract class CEMPackageRegistrationDal : DataAccessLayer<CEMPackageRegistrationDal>
	{
		public abstract void spCEMPackageRegistrationSave(Guid PackageGuid, Guid PolicyGuid, string PlatformType, string Description,
			DateTime CreatedDate, DateTime ExpiryDate, int IssuedCertificates, int MaxCertificates, string PackageParams);

		// Gives back to the package the certificate requests of a resource whose certificate was
		// deleted.
		public abstract void spCEMPackageRegistrationRevertCertificateRequest(Guid PackageGuid, Guid ResourceGuid, int CertificatesPerClient);
	}
}
