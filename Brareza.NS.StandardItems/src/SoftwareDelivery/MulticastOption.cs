using System;
using System.Security.Permissions;


namespace Brareza.NS.StandardItems.SoftwareDelivery
{
	/// <summary>
	/// Enumeration of the supported multicast options.
	/// </summary>
	[Serializable]
	public enum MulticastOption
	{
		/// <summary>Enable multicast</summary>
		Enable=1,
		/// <summary>Disable multicast</summary>
		Disable=2,
		/// <summary>The default: use the multicast setting from the destination client</summary>
		Default
	}
}
