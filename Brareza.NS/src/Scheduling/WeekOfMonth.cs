using System;

namespace Brareza.NS.Scheduling
{
	/// <summary>
	/// Weekly value to match existing values in scheduler
	/// </summary>
	[Flags, Serializable()]
	public enum WeekOfMonth : short
	{
		/// <summary>
		/// Weeks are bits that combine with OR. Last = 0x0010 is separate from First to Fourth.
		/// </summary>
		None	= 0x0000, // days get ignored

		First	= 0x0001,
		Second	= 0x0002,
		Third	= 0x0004,
		Fourth	= 0x0008,

		Last	= 0x0010,
	}
}
