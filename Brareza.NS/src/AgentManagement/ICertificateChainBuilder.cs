/*
 * Contract for building an XML form of a certificate chain found by thumbprint, optionally with
 * the private key.
 */
namespace Brareza.NS.AgentManagement
{
    internal interface ICertificateChainBuilder
    {
        string BuildChainXml(string thumbprint, bool bIncludePrivateKey);
    }
}
