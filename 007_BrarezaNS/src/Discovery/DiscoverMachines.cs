using System;
using System.ComponentModel;
using System.DirectoryServices;
using System.DirectoryServices.ActiveDirectory;
using Brareza.NS.Logging;
using Brareza.NS.Utilities;

namespace Brareza.NS.Discovery
{
	// Domain lookups used by computer and trustee discovery.
	public static class DiscoverMachines
	{
		// The NetBIOS (flat) name of a domain given by DNS name; the name itself when it cannot be
		// resolved (it may already be flat).
		public static string GetDomainFlatName(string domain)
		{
			if (string.IsNullOrEmpty(domain))
				return domain;
			try
			{
				using (var rootDse = new DirectoryEntry("LDAP://" + domain + "/RootDSE"))
				{
					string configuration = (string)rootDse.Properties["configurationNamingContext"].Value;
					string defaultContext = (string)rootDse.Properties["defaultNamingContext"].Value;
					using (var partitions = new DirectoryEntry("LDAP://" + domain + "/CN=Partitions," + configuration))
					using (var searcher = new DirectorySearcher(partitions, "(&(objectClass=crossRef)(nCName=" + defaultContext + "))", new[] { "nETBIOSName" }))
					{
						SearchResult result = searcher.FindOne();
						if (result != null && result.Properties["nETBIOSName"].Count > 0)
							return (string)result.Properties["nETBIOSName"][0];
					}
				}
			}
			catch (Exception e)
			{
				if (EventLog.IsVerbose)
					EventLog.ReportVerbose("Flat name of domain '" + domain + "' not resolved: " + e.Message, "DiscoverMachines");
			}
			return domain;
		}

		// A domain controller of the domain as "\\name"; without a user the caller's identity is used.
		public static string GetDCComputerName(string domain, string user, string password)
		{
			DirectoryContext context = string.IsNullOrEmpty(user)
				? new DirectoryContext(DirectoryContextType.Domain, domain)
				: new DirectoryContext(DirectoryContextType.Domain, domain, user, password);
			using (DomainController controller = Domain.GetDomain(context).FindDomainController())
				return @"\\" + controller.Name;
		}

		// Connects to a share (such as "\\server\IPC$") with the credentials; false when refused,
		// or a Win32Exception with throwOnError.
		public static bool ConnectToIpc(string share, string user, string password, bool throwOnError)
		{
			long error = Network.AddConnection(share, string.IsNullOrEmpty(user) ? null : user, string.IsNullOrEmpty(user) ? null : password);
			if (error != 0 && throwOnError)
				throw new Win32Exception((int)error);
			return error == 0;
		}
	}
}
