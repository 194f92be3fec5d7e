using System;

namespace Brareza.NS.Discovery
{
	// What discovery of one computer found: its resource.
	public class DiscoveredMachineInfo
	{
		public DiscoveredMachineInfo(Guid resourceGuid)
		{
			ResourceGuid = resourceGuid;
		}

		public Guid ResourceGuid { get; private set; }
	}
}
