using System;
using System.ComponentModel;
using System.DirectoryServices;
using System.DirectoryServices.ActiveDirectory;
using System.Net;
using Brareza.NS.Exceptions;
using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;
using Brareza.NS.ResourceManagement;
using Brareza.NS.Utilities;

namespace Brareza.NS.Discovery
{
	// Domain lookups used by computer and trustee discovery, and discovery of a computer into the database.
	public class DiscoverMachines
	{
		// Resolves the computer by DNS and finds its computer resource by "name.domain", creating
		// it (with "name.domain" and "fqdn" keys) when there is none.
		public DiscoveredMachineInfo DiscoverComputerToDB(string machine, string source)
		{
			string fqdn = Dns.GetHostEntry(machine).HostName;
			int dot = fqdn.IndexOf('.');
			string name = dot > 0 ? fqdn.Substring(0, dot) : fqdn;
			string domain = dot > 0 ? GetDomainFlatName(fqdn.Substring(dot + 1)) : Environment.UserDomainName;
			ResourceKey nameKey = new ResourceKey("name.domain", (name + "." + domain).ToUpper());

			ResourceManagement.Resource resource;
			try
			{
				resource = ResourceManagement.Resource.GetResourceByKey(ResourceType.ComputerTypeGuid, nameKey);
			}
			catch (BrireRenItemNotFoundException)
			{
				resource = (ResourceManagement.Resource)Item.CreateInstance(ResourceManagement.Resource.GetResourceTypeClassGuid(ResourceType.ComputerTypeGuid));
				resource.Name = name;
				resource.AddKey(nameKey);
				resource.AddKey(new ResourceKey("fqdn", fqdn.ToUpper()));
				resource.Create(Configuration.Core.ProductGuid);
			}
			EventLog.ReportVerbose("Discovered computer '" + machine + "' (" + source + ") as resource " + resource.Guid.ToString("B") + ".", "DiscoverMachines");
			return new DiscoveredMachineInfo(resource.Guid);
		}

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
