using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Brareza.NS.AgentManagement.DataAccessLayer;
using Brareza.NS.Security.Cryptography.CryptoHelper;
using Brareza.NS.DataAccessLayer;

namespace Brareza.NS.Security.Cryptography
{
	/// <summary>
	/// The server's certificate authority: master (CA) certificates by type, kept with their keys in the local
	/// machine's root or personal store under the subject "CN=&lt;type&gt;"; certificates issued from them are registered
	/// in the database. The server's HTTPS certificates are those of its host name in the machine's personal store.
	/// </summary>
	public static class CertificateManager
	{
		private const string ClientAuthenticationOid = "1.3.6.1.5.5.7.3.2";
		private const string ServerAuthenticationOid = "1.3.6.1.5.5.7.3.1";
		private static readonly TimeSpan DefaultPeriod = TimeSpan.FromDays(365);

		public static X509Certificate2 IssueCertificate(Guid certID, Guid resourceID, Guid parentID, X500DistinguishedName subject, string scope,
			CertificateUsageFlags usage, AsymmetricAlgorithm publicKey, string certificateType)
		{
			return IssueCertificate(certID, resourceID, parentID, subject, scope, usage, publicKey, certificateType, DefaultPeriod, false);
		}

		public static X509Certificate2 IssueCertificate(Guid certID, Guid resourceID, Guid parentID, X500DistinguishedName subject, string scope,
			CertificateUsageFlags usage, AsymmetricAlgorithm publicKey, string certificateType, TimeSpan issuedPeriod, bool noAuthorityKey)
		{
			return IssueCertificate(certID, resourceID, parentID, subject, scope, usage, publicKey, certificateType, DateTime.UtcNow + issuedPeriod, noAuthorityKey, null, null);
		}

		/// <summary>
		/// Issues a certificate for the subject through NSCertificateManager, signed by the master certificate (that of the type
		/// when none is given) and valid until expiryDate, and registers it. Without a public key a new key pair is made and
		/// returned with the certificate; the scope is written into the certificate.
		/// </summary>
		public static X509Certificate2 IssueCertificate(Guid certID, Guid resourceID, Guid parentID, X500DistinguishedName subject, string scope,
			CertificateUsageFlags usage, AsymmetricAlgorithm publicKey, string certificateType, DateTime expiryDate, bool noAuthorityKey,
			X509Certificate2 masterCertificate, IEnumerable<string> subjectAlternateNames)
		{
			if (subject == null)
				throw new ArgumentNullException("subject");
			masterCertificate = masterCertificate ?? GetMasterCertificate(certificateType, true);
			if (masterCertificate == null || !masterCertificate.HasPrivateKey)
				throw new InvalidOperationException("The " + certificateType + " CA certificate is not configured.");

			var generator = new NSCertificateManager
			{
				SubjectDistinguishedName = subject.Name,
				PublicKey = publicKey,
				MasterCertificate = masterCertificate,
				Scope = scope ?? string.Empty,
				KeyUsageFlags = X509KeyUsageFlags.DigitalSignature | X509KeyUsageFlags.KeyEncipherment,
				NotAfter = expiryDate.ToUniversalTime() < masterCertificate.NotAfter.ToUniversalTime() ? expiryDate.ToUniversalTime() : masterCertificate.NotAfter.ToUniversalTime(),
				NoAuthorityKey = noAuthorityKey
			};
			if ((usage & CertificateUsageFlags.ClientAuthentication) != 0)
				generator.AddEnhKeyUsage(ClientAuthenticationOid);
			if ((usage & CertificateUsageFlags.ServerAuthentication) != 0)
				generator.AddEnhKeyUsage(ServerAuthenticationOid);
			foreach (string name in subjectAlternateNames ?? Enumerable.Empty<string>())
				generator.AddSAN(name);
			generator.AddBasicConstraintsExtension();
			generator.AddSubjectKeyIdentifierExtension();
			generator.AddAuthorityKeyIdentifierExtension();
			X509Certificate2 certificate = generator.GenerateCertificate();

			DataAccessLayer<CertificateRegistrationDal>.Instance.spCertificateRegistrationSave(certID, resourceID, parentID, scope, certificate.Thumbprint,
				certificate.SerialNumber, certificate.Subject, certificate.Issuer, certificate.NotAfter.ToUniversalTime(), certificate.RawData);
			return certificate;
		}

		// Makes the master certificate of each certificateAuthority element (attribute type; validYears, default 10) that is not configured yet: a self-signed CA "CN=<type>" with a new 2048-bit RSA key, kept with its key in the machine's personal store.
		public static void ConfigureCAs(System.Xml.XmlNodeList caNodes)
		{
			if (caNodes == null)
				return;
			foreach (System.Xml.XmlElement node in caNodes)
			{
				string type = node.GetAttribute("type");
				if (GetMasterCertificate(type, false) != null)
					continue;
				string years = node.GetAttribute("validYears");
				using (RSA key = RSA.Create())
				{
					key.KeySize = 2048;
					var request = new CertificateRequest("CN=" + type, key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
					request.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
					request.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.KeyCertSign | X509KeyUsageFlags.CrlSign | X509KeyUsageFlags.DigitalSignature, true));
					request.CertificateExtensions.Add(new X509SubjectKeyIdentifierExtension(request.PublicKey, false));
					using (X509Certificate2 created = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(years.Length == 0 ? 10 : int.Parse(years))))
					{
						var certificate = new X509Certificate2(created.Export(X509ContentType.Pfx), (string)null,
							X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.PersistKeySet);
						var store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
						store.Open(OpenFlags.ReadWrite);
						try
						{
							store.Add(certificate);
						}
						finally
						{
							store.Close();
						}
					}
				}
			}
		}

		/// <summary>
		/// The master certificate of the type, or null when none is configured.
		/// </summary>
		public static X509Certificate2 GetMasterCertificate(string certificateType, bool includePrivateKey)
		{
			string subject = "CN=" + certificateType;
			Func<X509Certificate2, bool> match = c => string.Equals(c.Subject, subject, StringComparison.OrdinalIgnoreCase);
			return Find(StoreName.Root.ToString(), match, includePrivateKey) ?? Find(StoreName.My.ToString(), match, includePrivateKey);
		}

		/// <summary>
		/// The certificate of this server's host name in the machine's personal store, or null.
		/// </summary>
		public static X509Certificate2 GetHttpsCertificate(bool includePrivateKey)
		{
			return Find(StoreName.My.ToString(), IsForThisHost, includePrivateKey);
		}

		/// <summary>
		/// The certificate of this server's host name that the agent CA issued (the one agents on the internet trust), or null.
		/// </summary>
		public static X509Certificate2 GetAgentSiteHttpsCertificate(bool includePrivateKey)
		{
			X509Certificate2 ca = GetMasterCertificate(AgentCertificateManager.Certificate_NS_Agent, false);
			if (ca == null)
				return null;
			return Find(StoreName.My.ToString(), c => IsForThisHost(c) && c.Issuer == ca.Subject, includePrivateKey);
		}

		private static bool IsForThisHost(X509Certificate2 certificate)
		{
			string host = Server.HostName;
			return string.Equals(certificate.GetNameInfo(X509NameType.DnsName, false), host, StringComparison.OrdinalIgnoreCase)
				|| string.Equals(certificate.GetNameInfo(X509NameType.SimpleName, false), host, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// The currently valid matching certificate that expires last; without includePrivateKey a copy holding the public part only.
		/// </summary>
		private static X509Certificate2 Find(string storeName, Func<X509Certificate2, bool> match, bool includePrivateKey)
		{
			var store = new X509Store(storeName, StoreLocation.LocalMachine);
			try
			{
				store.Open(OpenFlags.ReadOnly | OpenFlags.OpenExistingOnly);
			}
			catch (CryptographicException)
			{
				return null;
			}
			try
			{
				DateTime now = DateTime.Now;
				X509Certificate2 found = store.Certificates.Cast<X509Certificate2>()
					.Where(c => c.NotBefore <= now && now <= c.NotAfter && match(c))
					.OrderByDescending(c => c.NotAfter)
					.FirstOrDefault();
				if (found == null || includePrivateKey)
					return found;
				return new X509Certificate2(found.RawData);
			}
			finally
			{
				store.Close();
			}
		}
	}
}
