using System;
using Brareza.NS.DataAccessLayer;

namespace Brareza.NS.AgentManagement.DataAccessLayer
{
	// Associates a certificate (by thumbprint) with a resource ("R") or an organizational group
	// ("O").
	public abstract class CertificateAssociationDal : DataAccessLayer<CertificateAssociationDal>
	{
		public abstract void spCertificateAssociationSave(Guid EntityGuid, string Thumbprint, string EntityType);
	}
}
