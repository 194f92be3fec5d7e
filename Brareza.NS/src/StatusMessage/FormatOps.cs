using System;

namespace Brareza.NS.StatusMessage
{
	// Sizes in bytes as text, with unit names taken from the resources of a class ("fmtKB", ...)
	// and falling back to the plain names.
	internal static class FormatOps
	{
		private static readonly string[] SizeNames = { "B", "KB", "MB", "GB", "TB", "PB" };

		// Divides by 1024 until below 1024, so 1536 gives "1.50 KB"; suffix follows the unit ("ps").
		public static string FormatMemorySize(double value, int level, Type resourceClass, string suffix = "")
		{
			if (double.IsNaN(value))
				return string.Empty;
			value = Math.Abs(value);
			while (value >= 1024 && level < SizeNames.Length - 1)
			{
				value /= 1024;
				++level;
			}
			string name = SizeNames[level];
			string unit = LocalizableInterpocessMessage.GetText(resourceClass, "fmt" + name, name);
			return string.Format(level > 0 ? "{0:F02} {1}{2}" : "{0} {1}{2}", value, unit, suffix);
		}
	}
}
