using System;
using System.Runtime.InteropServices;
using Brareza.NS.Messaging;

namespace Brareza.NS.ResourceManagement
{
	// The ResourceRemovedMessage is sent when a resource is deleted.
	[Guid("72073CB2-CBB4-493A-82A3-8F75459B2D86")]
	public class ResourceRemovedMessage : ResourceManagementMessage
	{
		public ResourceRemovedMessage()
		{
			Priority = NSMessagePriority.Low;
		}
	}
}
