using System;
using System.Runtime.InteropServices;
using Brareza.NS.Messaging;


namespace Brareza.NS.ResourceManagement
{
    /// <summary>
    /// The ResourceAddedMessage is sent when a new resource is created
    /// </summary>	
	[Guid("1E76FFA5-561E-4C53-894D-E89C4B67454A")]
	public class ResourceAddedMessage : ResourceManagementMessage
	{
        /// <summary>
        /// Creates a new ResourceAddedMessage.
        /// </summary>
		public ResourceAddedMessage()
		{
            // New resources are sent at low priority unless a caller changes it afterwards.
            Priority = NSMessagePriority.Low;
		}
	}
}
