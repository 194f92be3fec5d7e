using System;
using Brareza.NS.Discovery;

namespace Brareza.NS.AgentManagement
{
	// Agent installation settings read from a package's own settings XML; an in-memory copy of
	// the settings item that is never saved.
	internal class ShadowAgentSettings : DomainDiscoveryItem
	{
		public ShadowAgentSettings(string settingsXml)
		{
			Import(settingsXml);
		}
	}
}
