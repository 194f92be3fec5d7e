using System;
using System.Runtime.InteropServices;
using Brareza.NS.Messaging;

namespace Brareza.NS.ResourceManagement
{
	// Base of the filters for resource management messages; by default it takes every one.
	[Serializable]
	[Guid("5A9D3C72-1B8E-4F06-A2D4-7C3E9B1F6D85")]
	public class ResourceManagementMessageFilter : NSMessageFilter
	{
		public override Guid NSMessageTypeGuid
		{
			get { return typeof(ResourceManagementMessage).GUID; }
		}

		public override bool EvaluateNSMessage(INSMessage message)
		{
			return message is ResourceManagementMessage && base.EvaluateNSMessage(message);
		}
	}
}
