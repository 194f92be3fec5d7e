using System;
using System.Collections.Generic;
using Brareza.Database.DataAccessLayer.Attributes;
using Brareza.NS.DataAccessLayer;

namespace Brareza.NS.AgentManagement.DataAccessLayer
{
	// One queued certificate request, columns in the order the request is saved.
	public class CertificateRequestQueueItemRow
	{
		[ColumnNumber(0)]
		public Guid Guid;
		[ColumnNumber(1)]
		public Guid PackageGuid;
		[ColumnNumber(2)]
		public Guid ResourceGuid;
		[ColumnNumber(3)]
		public string Scope;
		[ColumnNumber(4)]
		public string ComputerName;
		[ColumnNumber(5)]
		public string IPAddress;
		[ColumnNumber(6)]
		public string CompanyName;
		[ColumnNumber(7)]
		public int RequestState;
	}

	// The queue of agent certificate requests waiting for approval.
	public abstract class CertificateRequestQueueDal : DataAccessLayer<CertificateRequestQueueDal>
	{
		public abstract CertificateRequestQueueItemRow spCertificateRequestQueueLoad(Guid Guid);

		public abstract void spCertificateRequestQueueSave(Guid Guid, Guid PackageGuid, Guid ResourceGuid, string Scope, string ComputerName,
			string IPAddress, string CompanyName, int RequestState);

		public abstract void spCertificateRequestQueueDel(Guid Guid);

		// The requests queued before ExpirationTime.
		public abstract List<Guid> spCertificateRequestQueueGetExpiredRequests(DateTime ExpirationTime);
	}
}
