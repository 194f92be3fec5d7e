using System;
using System.Xml;

namespace Brareza.NS.StandardItems.Product
{
	// The notification policy actions a product registers (its descriptor's policyActions/policyAction elements).
	public static class PolicyActionHelper
	{
		public static void ImportPolicyActions(XmlNodeList nodes, Guid productGuid)
		{
			UIHelper.Configure("PolicyAction", productGuid, nodes);
		}

		public static void UninstallPolicyActions(XmlNodeList nodes)
		{
			UIHelper.Unconfigure("PolicyAction", nodes);
		}
	}
}
