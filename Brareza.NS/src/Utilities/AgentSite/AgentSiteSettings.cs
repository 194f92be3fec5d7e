using System;
using System.Collections.Generic;
using System.Linq;
using Brareza.NS.Configuration;

namespace Brareza.NS.Utilities.AgentSite
{
	// Settings of the web site agents and task servers talk to.
	public static class AgentSiteSettings
	{
		private const string DependentServicesSetting = "AgentSiteDependentServices";

		// The IIS site that hosts the server's web applications.
		public static string NSSiteName
		{
			get { return Core.Settings.Get("NSSiteName", "Default Web Site"); }
		}

		// Adds Windows services that depend on the agent site's configuration to the core setting that lists them (';'-separated).
		public static void RegisterDependentServices(IEnumerable<string> serviceNames)
		{
			var services = new SortedSet<string>(Core.Settings.Get(DependentServicesSetting, string.Empty)
				.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries), StringComparer.OrdinalIgnoreCase);
			services.UnionWith(serviceNames);
			Core.Settings[DependentServicesSetting] = string.Join(";", services.ToArray());
		}
	}
}
