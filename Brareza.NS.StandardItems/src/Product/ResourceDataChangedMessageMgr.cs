using System;
using System.Xml;

namespace Brareza.NS.StandardItems.Product
{
	// The resource data changes a product asks to be told of (its descriptor's resourceDataChangedMessageRegistration elements).
	public sealed class ResourceDataChangedMessageMgr
	{
		public static readonly ResourceDataChangedMessageMgr Instance = new ResourceDataChangedMessageMgr();

		private ResourceDataChangedMessageMgr()
		{
		}

		public static void AddDataChangedMessageRegistration(Guid productGuid, XmlNodeList nodes)
		{
			UIHelper.Configure("ResourceDataChangedMessageRegistration", productGuid, nodes);
		}

		public void RemoveDataChangedMessageRegistration(Guid productGuid)
		{
			UIHelper.Unconfigure("ResourceDataChangedMessageRegistration", productGuid);
		}
	}
}
