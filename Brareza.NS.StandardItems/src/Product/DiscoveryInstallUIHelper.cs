using System;
using System.Xml;

namespace Brareza.NS.StandardItems.Product
{
	// The tabs a product adds to the discovery UI (its descriptor's discoveryUI/discoveryUITab elements).
	public static class DiscoveryInstallUIHelper
	{
		public static void ConfigureUITabs(Guid productGuid, XmlNodeList nodes)
		{
			UIHelper.Configure("DiscoveryUITab", productGuid, nodes);
		}

		public static void UnconfigureUITabs(Guid productGuid)
		{
			UIHelper.Unconfigure("DiscoveryUITab", productGuid);
		}
	}
}
