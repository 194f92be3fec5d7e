using System;

namespace Brareza.NS.Logging
{
	/// <summary>
	/// The throttled bits start at 0x00010000, above all the public levels. A value can therefore
	/// hold both a level and its throttled form, for example Error | ThrottledError = 0x00010001.
	/// </summary>
	[Flags]
	internal enum EThrottleSeverity
	{
		/// <summary>
		/// Triggered events aren't logged
		/// </summary>
		None  = 0,

		/// <summary>
		/// Publically exposed severity levels
		/// </summary>
		Error   =  1, Warning = 2, Info = 4, Verbose = 8, Profile = 16,
		
		/// <summary>
		/// Throttled severities  
		/// </summary>
		ThrottledError = 0x00010000, ThrottledWarning = 0x00020000, ThrottledInfo = 0x00040000, ThrottledVerbose = 0x00080000, ThrottledProfile = 0x00100000
	}
}
