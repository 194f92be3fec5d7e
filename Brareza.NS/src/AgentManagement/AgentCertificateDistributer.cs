using System;
using Brareza.NS.Configuration;
using Brareza.NS.GroupCommunications;

namespace Brareza.NS.AgentManagement
{
	/// <summary>
	/// Hands agents the certificates their packages allow; what it has read of a package or a certificate stays
	/// cached until a change in the database invalidates it.
	/// </summary>
	public static class AgentCertificateDistributer
	{
		private static readonly IntConfigurationSetting s_certificatesPerClient = new IntConfigurationSetting("CertificatesPerClient", 1);
		private static readonly NSSharedCache<Guid, object> s_packages = new NSSharedCache<Guid, object>(1000, "AgentCertificateDistributer.Packages");
		private static readonly NSSharedCache<Guid, object> s_certificates = new NSSharedCache<Guid, object>(1000, "AgentCertificateDistributer.Certificates");

		/// <summary>
		/// How many certificates one client may be issued from a package.
		/// </summary>
		public static int CertificatesPerClient
		{
			get { return s_certificatesPerClient.Value; }
		}

		public static void InvalidatePackage(Guid packageGuid)
		{
			s_packages.Invalidate(packageGuid);
		}

		public static void InvalidateCertificate(Guid certificateGuid)
		{
			s_certificates.Invalidate(certificateGuid);
		}
	}
}
