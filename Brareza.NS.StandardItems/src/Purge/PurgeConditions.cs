using System;

namespace Brareza.NS.StandardItems.Purge
{
	/// <summary>
	/// Indicates when it will be time to purge
	/// </summary>
	[Serializable(), Flags()]
	public enum PurgeConditions
	{
		/// <summary>
		/// Flags; Time | Count combines both conditions.
		/// </summary>
		None = 0x0,
		Time = 0x1,
		Count = 0x2
	};
}
