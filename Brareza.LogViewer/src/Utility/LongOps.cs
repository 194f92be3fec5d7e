/*
 * Parses text and boxed values as long with current-culture rules, returning a default on failure,
 * and picks between two longs by sign.
 */
using Brareza.Diagnostics.Utility;
namespace Brareza.LogViewer.Utility {
	public static class LongOps {
		public static bool IsLong(string s) {
			try {
				return long.TryParse(s, out long r);
			} catch {
				return false;
			}
		}

		public static long Str2Long(string s, long d) {
			try {
				if (long.TryParse(s, out var l))
					return l;
			} catch { 
				// ignore
			}
			return d;
		}
		public static long Str2Long(string s) {
			return Str2Long(s, 0);
		}
		public static long Choose(string a, long b) {
			return Str2Long(a, b);
		}
		/// <summary>
		/// ChoosePositive keeps a only when it is above zero, so ChoosePositive(0, 7) is 7.
		/// ChooseNegative keeps a only when it is below zero.
		/// </summary>
		public static long ChoosePositive(long a, long b) {
			return a <= 0 ? b : a;
		}
		public static long ChooseNegative(long a, long b) {
			return a >= 0 ? b : a;
		}

		public static long Obj2Long(object o, long d) {
			if (o != null) {
				try {
					if (o is long)
						return (long) o;
					if (o is int)
						return (int) o;
					if (o is string)
						return Str2Long((string) o, d);
					return long.Parse(StringOps.ToString(o));
				} catch {
					// ignore
				}
			}
			return d;
		}
	}
}
