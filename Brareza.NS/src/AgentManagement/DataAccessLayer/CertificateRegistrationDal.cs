using System;
using Brareza.Database.DataAccessLayer.Attributes;
using Brareza.NS.DataAccessLayer;

namespace Brareza.NS.AgentManagement.DataAccessLayer
{
	// One registered agent certificate, columns in the order the registration is saved.
	public class CertificateRegistrationRow
	{
		[ColumnNumber(0)]
		public Guid Guid;
		[ColumnNumber(1)]
		public Guid resourceId;
		[ColumnNumber(2)]
		public Guid parentGuid;
		[ColumnNumber(3)]
		public string Scope;
		[ColumnNumber(4)]
		public string ThumbPrint;
	}

	// The certificate registrations of agent certificates.
	public abstract class CertificateRegistrationDal : DataAccessLayer<CertificateRegistrationDal>
	{
		public abstract CertificateRegistrationRow spCertificateRegistrationGet(Guid Guid, string Scope);

		public abstract void spCertificateRegistrationSave(Guid Guid, Guid ResourceGuid, Guid ParentGuid, string Scope, string Thumbprint,
			string SerialNumber, string SubjectDN, string Issuer, DateTime ExpirationDate, [VarBinary] byte[] CertificateData);

		[ReturnValue(ReturnValueType.Scalar)]
		public abstract Guid spCertificateRegistrationGetParentPackage(Guid Guid);

		public abstract void spCertificateRegistrationDelete(Guid Guid, string Scope);
	}
}
