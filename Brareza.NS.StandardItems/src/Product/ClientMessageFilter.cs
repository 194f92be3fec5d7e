using System;
using System.Xml;

namespace Brareza.NS.StandardItems.Product
{
	// The agent messages a product lets through to the server (its descriptor's clientMessageFilter elements).
	public static class ClientMessageFilter
	{
		public static void ImportClientMessageFilter(Guid productGuid, XmlNodeList nodes)
		{
			UIHelper.Configure("ClientMessageFilter", productGuid, nodes);
		}

		public static void DeleteClientMessageFilter(Guid productGuid)
		{
			UIHelper.Unconfigure("ClientMessageFilter", productGuid);
		}
	}
}
