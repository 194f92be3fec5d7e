/*
 * Bit flags for an advertisement; several names are aliases of the same bit.
 */
using System;

namespace Brareza.NS.StandardItems.SoftwareDelivery
{
	[Serializable]
	[Flags]
	public enum AdvertisementFlags
	{
		Unknown = 0,
		NoScheduleRetry = 1,
		/// <summary>
		/// Same bit as PackageFlags.StatusEventsEnabled.
		/// </summary>
		StatusEventsEnabled = (1<<8),
		StatusMessagingEnabled = StatusEventsEnabled,
		/// <summary>
		/// Expedite equals NoScheduleRetry, value 1.
		/// </summary>
		Expedite = NoScheduleRetry
	}
}
