using System;

namespace Brareza.NS.Discovery
{
	/// <summary>
	///	Describe information produced by discovery server
	/// </summary>
	public interface IDiscoveryStatusItem
	{
		/// <summary>
		/// Time of status message
		/// </summary>
		DateTime Time { get; }
	}
}
