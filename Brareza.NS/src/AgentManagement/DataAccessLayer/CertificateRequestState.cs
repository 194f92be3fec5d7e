/*
 * Lists the three states a certificate request can hold: pending, approved or declined.
 */
namespace Brareza.NS.AgentManagement.DataAccessLayer
{
	internal enum CertificateRequestState
	{
		CertRequestPending  = 0,
		CertRequestApproved = 1,
		CertRequestDeclined = 2
	}
}
