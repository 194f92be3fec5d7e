/*
 * Issues agent-side X.509 certificates and reads back the certificates agents are expected to
 * trust. Every issuing method checks its inputs, then hands off to
 * CertificateManager.IssueCertificate with a fixed authority name (Certificate_NS_Agent), a usage
 * flag and one of the scope strings defined here. Site and NS server certificates get a fresh Guid
 * and a "CN=" subject built from the caller's id. The two root lookups build a chain from an HTTPS
 * certificate and return its self-issued element. GetMasterCertificate turns a missing agent CA
 * into an exception.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Xml.Serialization;
using System.Web.Services.Protocols;

using Brareza.NS.Configuration;
using Brareza.NS;
using Brareza.Database;
using System.Web;

namespace Brareza.NS.Security.Cryptography
{
    internal static class AgentCertificateManager
    {
        #region constants
        /// <summary>
        /// Get the value of a type of certificate in Agent Certificate System
        /// </summary>
        public static readonly string Scope_GatewayTemporaryCertificate = "Site Certificates";
        /// <summary>
        /// The scope strings below are stored text; IsScopeOfTemporaryCertificate compares against
        /// them ignoring case.
        /// </summary>
        public static readonly string Scope_NSTemporaryCertificate = "Server Certificates";
        public static readonly string Scope_GatewayPermanentCertificate = "Client Gateway Certificates";
        public static readonly string Scope_NSPermanentCertificate = "Client Agent Certificates";
        public static readonly string Scope_SiteServerCertificate = "Site Server Certificates";
        /// <summary>
        /// Every issuing call in this class and the master lookup pass this name, so all
        /// certificates here come from the same authority entry.
        /// </summary>
        public static readonly string Certificate_NS_Agent = "Agent";
        public static readonly string Certificate_NS_Server = "Server";

        #endregion
        /// <summary>
        /// Both sides are lowercased with the invariant culture, so "SITE CERTIFICATES" and "server
        /// certificates" return true and any other scope returns false. A null sScope throws
        /// NullReferenceException from ToLowerInvariant.
        /// </summary>
        public static bool IsScopeOfTemporaryCertificate(string sScope)
        {
            return sScope.ToLowerInvariant().Equals(Scope_GatewayTemporaryCertificate.ToLowerInvariant()) || sScope.ToLowerInvariant().Equals(Scope_NSTemporaryCertificate.ToLowerInvariant());
        }
        /// <summary>
        /// A null publicKey is rejected before any issuing work; the remaining arguments go through
        /// unchanged, with client-authentication usage.
        /// </summary>
        public static X509Certificate2 IssueClientCertificate(Guid certID, Guid ResourceID, Guid parentID, string sScope,
            X500DistinguishedName subject, AsymmetricAlgorithm publicKey)
        {
            if (publicKey == null)
                throw new ArgumentNullException("publicKey");

            return CertificateManager.IssueCertificate(
                certID,
                ResourceID,
                parentID,
                subject,
                sScope,
                CertificateUsageFlags.ClientAuthentication,
                publicKey,
                Certificate_NS_Agent);
        }

        /// <summary>
        /// Same checks and authority name as the client overload, but the usage passed on is
        /// ServerAuthentication.
        /// </summary>
        public static X509Certificate2 IssueServerCertificate(Guid certID, Guid ResourceID, Guid parentID, string sScope,
            X500DistinguishedName subject, AsymmetricAlgorithm publicKey)
        {
            if (publicKey == null)
                throw new ArgumentNullException("publicKey");

            return CertificateManager.IssueCertificate(
                certID,
                ResourceID,
                parentID,
                subject,
                sScope,
                CertificateUsageFlags.ServerAuthentication,
                publicKey,
                Certificate_NS_Agent);
        }
        /// <summary>
        /// Unlike the other overloads, a null publicKey is allowed here; whether it was null is
        /// passed on as the final argument, and the validity span comes from issuedPeriod.
        /// </summary>
        public static X509Certificate2 IssueClientCertificate(Guid certID, Guid ResourceID, Guid parentID,string sScope,
            X500DistinguishedName subject, AsymmetricAlgorithm publicKey, TimeSpan issuedPeriod)
        {
            return CertificateManager.IssueCertificate(
                certID,
                ResourceID,
                parentID,
                subject,
                sScope,
                CertificateUsageFlags.ClientAuthentication,
                publicKey,
                Certificate_NS_Agent,
                issuedPeriod,
                publicKey == null);
        }

        /// <summary>
        /// Resource and parent ids are Guid.Empty and the scope is the literal "Client
        /// Certificates", which matches no constant above, so IsScopeOfTemporaryCertificate reports
        /// false for it.
        /// </summary>
        public static X509Certificate2 IssueClientCertificate(Guid id, X500DistinguishedName subject, AsymmetricAlgorithm publicKey)
        {
            if (publicKey == null)
                throw new ArgumentNullException("publicKey");

            return CertificateManager.IssueCertificate(
                id,
                Guid.Empty,
                Guid.Empty,
                subject,
                "Client Certificates",
                CertificateUsageFlags.ClientAuthentication,
                publicKey,
                Certificate_NS_Agent);
        }

        /// <summary>
        /// Each call mints a new certificate Guid; an id of "gw01" yields the subject "CN=gw01".
        /// Null or empty ids throw ArgumentNullException.
        /// </summary>
        public static X509Certificate2 IssueSiteCertificate(string id)
        {
            if (string.IsNullOrEmpty(id))
                throw new ArgumentNullException("id");

            return CertificateManager.IssueCertificate(
                Guid.NewGuid(),
                Guid.Empty,
                Guid.Empty,
                new X500DistinguishedName(
                    "CN=" + id),
                Scope_GatewayTemporaryCertificate,
                CertificateUsageFlags.ClientAuthentication,
                null,
                Certificate_NS_Agent,
                TimeSpan.FromDays(Configuration.Core.IBCMSiteCertificateExpiryDays),
                false);
        }

        /// <summary>
        /// Same as the single-argument overload, except the caller supplies an absolute expiry date
        /// instead of the configured day count.
        /// </summary>
        public static X509Certificate2 IssueSiteCertificate(string id, DateTime expiryDate)
        {
            if (string.IsNullOrEmpty(id))
                throw new ArgumentNullException("id");

            return CertificateManager.IssueCertificate(
                Guid.NewGuid(),
                Guid.Empty,
                Guid.Empty,
                new X500DistinguishedName(
                    "CN=" + id),
                Scope_GatewayTemporaryCertificate,
                CertificateUsageFlags.ClientAuthentication,
                null,
                Certificate_NS_Agent,
                expiryDate,
                false,
                null,
                null);
        }

        public static X509Certificate2 IssueSiteCertificate(string id, DateTime expiryDate, Guid packageID)
        {
            if (string.IsNullOrEmpty(id))
                throw new ArgumentNullException("id");

            return CertificateManager.IssueCertificate(
                Guid.NewGuid(),
                Guid.Empty,
                packageID,
                new X500DistinguishedName(
                    "CN=" + id),
                Scope_GatewayTemporaryCertificate,
                CertificateUsageFlags.ClientAuthentication,
                null,
                Certificate_NS_Agent,
                expiryDate,
                false,
                null,
                null);
        }

        /// <summary>
        /// Mirrors the three-argument IssueSiteCertificate, but it files the certificate under the
        /// NS temporary scope with the same client-authentication usage.
        /// </summary>
        public static X509Certificate2 IssueNSServerCertificate(string id, DateTime expiryDate, Guid packageID)
        {
            if (string.IsNullOrEmpty(id))
                throw new ArgumentNullException("id");

            return CertificateManager.IssueCertificate(
                Guid.NewGuid(),
                Guid.Empty,
                packageID,
                new X500DistinguishedName(
                    "CN=" + id),
                Scope_NSTemporaryCertificate,
                CertificateUsageFlags.ClientAuthentication,
                null,
                Certificate_NS_Agent, 
                expiryDate,
                false,
                null,
                null);
        }
        /// <summary>
        /// Returns the root certificate of the chain of the server certificate, as trusted by the agent
        /// </summary>
        public static IEnumerable<X509Certificate2> GetAgentTrustedRootCertificationAuthorities()
        {
            var certificates = new List<X509Certificate2>();
            
            // The true argument builds the chain in the machine context rather than the current
            // user's.
            var chain = new X509Chain(true);
            chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
            // With NoCheck and AllFlags, validation problems are ignored, and the result of Build
            // is not examined, so the elements are read even from an untrusted chain.
            chain.ChainPolicy.VerificationFlags = X509VerificationFlags.AllFlags;

            // Build chain
            X509Certificate2 httpsCertificate = CertificateManager.GetHttpsCertificate(false);
            chain.Build(httpsCertificate);

            // find root
            foreach (X509ChainElement elem in chain.ChainElements)
            {
                // A certificate counts as the root when its subject and issuer strings are equal;
                // the loop stops at the first match, so the list holds zero or one certificate.
                if (elem.Certificate.Subject == elem.Certificate.Issuer)
                {
                    certificates.Add(elem.Certificate);
                    break;
                }
            }
            // This is an empty list when the built chain contains no self-issued element.
            return certificates;

        }

        /// <summary>
        /// Returns the root certificate of the chain of the agent site server certificate, as trusted by the agent
        /// </summary>
        public static IEnumerable<X509Certificate2> GetCEMAgentTrustedRootCertificationAuthorities()
        {
            var certificates = new List<X509Certificate2>();

            // Same chain settings and root search as the method above, applied to the agent site
            // HTTPS certificate.
            var chain = new X509Chain(true);
            chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
            chain.ChainPolicy.VerificationFlags = X509VerificationFlags.AllFlags;

            // Build chain
            X509Certificate2 httpsCertificate = CertificateManager.GetAgentSiteHttpsCertificate(false);
            chain.Build(httpsCertificate);

            // find root
            foreach (X509ChainElement elem in chain.ChainElements)
            {
                if (elem.Certificate.Subject == elem.Certificate.Issuer)
                {
                    certificates.Add(elem.Certificate);
                    break;
                }
            }
            return certificates;

        }

        /// <summary>
        /// Return Agent CA certificate. 
        /// HOW THIS IS DIFFERENT WITH NS CLIENT CA: If doesn't exist then THROW.
        /// </summary>
        public static X509Certificate2 GetMasterCertificate(bool includePrivateKey)
        {
            X509Certificate2 ca = CertificateManager.GetMasterCertificate(Certificate_NS_Agent, includePrivateKey);

            // A missing agent CA is reported as InvalidOperationException, so callers never
            // receive null from this method.
            if (ca == null)
                throw new InvalidOperationException("Agent CA certificate is not configured.");

            return ca;
        }
    }
}
