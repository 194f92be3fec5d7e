/*
 * Bit flags for which bounds of a validity period apply.
 */
using System;

namespace Brareza.NS.StandardItems.SoftwareDelivery
{
	[Serializable]
	[Flags]
	public enum ValidPeriodFlags
	{
		/// <summary>
		/// Flags; Both equals 3.
		/// </summary>
		None = 0,
		StartDate = 1,
		EndDate = 2,
		Both = StartDate | EndDate,
		/// <summary>
		/// Valid is zero, so HasFlag(Valid) is true for any value.
		/// </summary>
		Valid = None,
		After = StartDate,
		Before = EndDate
	}
}
