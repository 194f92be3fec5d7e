/*
 * Formats numbers with unit suffixes by scaling them down step by step. FormatLargeNumber divides
 * by 1000 and FormatMemorySize by 1024, each step moving one place along its suffix table. Signs
 * are dropped.
 */
namespace Brareza.LogViewer.Utility {
	using System;
	using System.Globalization;

	public static class FormatOps {
		/// <summary>
		/// Both providers are captured once from the current culture when the type is initialized.
		/// </summary>
		public static readonly IFormatProvider
			NumberFormatProvider = NumberFormatInfo.CurrentInfo;
		public static readonly IFormatProvider 
			DateFormatProvider   = DateTimeFormatInfo.CurrentInfo;
		#region FormatLargeNumber
		public static readonly string[] LargeNumberNames = { "", 
			"K", "M", "G", "T", "P"};
		public static string FormatLargeNumber(double nValue, int nLevel) {
			if (double.IsNaN(nValue))
				return string.Empty;
			nValue = Math.Abs(nValue);
			// For example, 1234567 divides twice to 1.234567 at level 2 and prints "1.2M". Below
			// 1000 at level 0 no suffix is added, so 999 prints "999.0".
			if(nValue < 1000)
				return string.Format(nLevel > 0 ? "{0:F1}{1}" : "{0:F1}", 
					nValue, LargeNumberNames[nLevel]);
			return FormatLargeNumber(nValue / 1000, nLevel + 1);
		}
		public static string FormatLargeNumber(this int nValue) {
			return FormatLargeNumber(nValue, 0);
		}
		#endregion
		#region FormatMemorySize
		public static readonly string[] SizeNames = { "B", "KB", "MB", "GB", "TB", "PB" };
		public static string FormatMemorySize(double nValue, int nLevel = 0) {
			if (double.IsNaN(nValue))
				return string.Empty;
			nValue = Math.Abs(nValue);
			// 1536 gives "1.50 KB", while values under 1024 bytes print without fixed decimals, as
			// in "512 B".
			if (nValue < 1024)
				return string.Format(nLevel > 0 ? "{0:F02} {1}" : "{0} {1}", nValue, SizeNames[nLevel]);
			return FormatMemorySize(nValue / 1024, nLevel + 1);
		}
		#endregion
	}
}
