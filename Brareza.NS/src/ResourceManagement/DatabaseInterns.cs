using System;

namespace Brareza.NS.ResourceManagement
{
	// Column names read over and over share one string instance.
	internal static class DatabaseInterns
	{
		public static string Intern(string value)
		{
			return value == null ? null : string.Intern(value);
		}
	}
}
