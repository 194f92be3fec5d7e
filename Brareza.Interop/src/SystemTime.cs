using System.Runtime.InteropServices;

namespace Brareza.Interop
{
	/// <summary>
	/// SYSTEMTIME, in native field order.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct SystemTime
	{
		public short Year;
		public short Month;
		public short DayOfWeek;
		public short Day;
		public short Hour;
		public short Minute;
		public short Second;
		public short Milliseconds;
	}
}
