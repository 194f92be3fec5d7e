/*
 * Contract that issues a certificate from request data and exposes the chain builder used for XML
 * chains.
 */
using System.Security.Cryptography.X509Certificates;

namespace Brareza.NS.AgentManagement
{
    internal interface ICertificateDistributor
    {
        X509Certificate2 IssueCertificate(AgentCertificateDistributer.CertificateRequestData requestData);

        ICertificateChainBuilder ChainBuilder { get; }
    }
}
