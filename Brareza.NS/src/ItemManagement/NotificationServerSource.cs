using System;

namespace Brareza.NS.ItemManagement
{
	// The item that stands for a notification server as the owner (source) of the items it creates;
	// its guid is the server's OwnerNSGuid.
	[Serializable]
	[System.Runtime.InteropServices.Guid("FCE42B65-BEEF-43B9-9B9F-55A9D078C609")]
	public class NotificationServerSource : Item
	{
	}
}
