/*
 * Converts strings and boxed values to int, uint and short, returning a caller-given default
 * instead of throwing. It also formats ints with rules that blank out or replace certain values.
 */
using System;
using System.Globalization;

namespace Brareza.Diagnostics.Utility {
	public static class IntOps {
		public static int Str2Int(string s, int d) {
			var len = s?.Length ?? 0;
			if (len <= 0)
				return d;
			int ret;
			// Only a lowercase "0x" prefix selects hex, read as two's complement, so "0x1F" gives
			// 31 and "0xFFFFFFFF" gives -1. "0x" alone fails the length test and falls back to d.
			if (len > 2 && s[0] == '0' && s[1] == 'x') {
				if (int.TryParse(s.Substring(2), NumberStyles.HexNumber, null, out ret))
					return ret;
			} else {
				if (int.TryParse(s, out ret))
					return ret;
			}
			return d;
		}
		public static int Str2Int(string s) {
			return Str2Int(s, 0);
		}
		public static string Int2Str(int i, int d) {
			return i != d ? i.ToString() : string.Empty;
		}
		public static string Int2StrNeg(int i) {
			return i >= 0 ? i.ToString() : string.Empty;
		}
		public static string Int2StrPos(int i, int d) {
			return i <= 0 ? d.ToString() : i.ToString();
		}
		private static uint Str2UInt(string s, uint d) {
			try {
				return s == null
					? d
					: s.StartsWith("0x")
						? uint.Parse(s.Substring(2), NumberStyles.HexNumber)
						: uint.Parse(s);
			} catch {
				// ignore
			}
			return d;
		}
		public static int Obj2Int(object o, int d) {
			if (o != null) {
				try {
					// Unboxing to int succeeds only for enums whose underlying type is int; other
					// enums throw, and the catch returns d.
					if (o is int)
						return (int) o;
					if (o is Enum)
						return (int) o;
					if (o is string)
						return Str2Int((string) o, d);
					if (o is DBNull)
						return d;
					return Str2Int(o.ToString(), d);
				} catch {
					// ignore
				}
			}
			return d;
		}
		public static int Obj2Int(this object o) {
			return Obj2Int(o, 0);
		}
		public static uint Obj2UInt(object o, uint d) {
			if (o != null) {
				try {
					if (o is uint)
						return (uint) o;
					if (o is string)
						return Str2UInt((string) o, d);
					return Convert.ToUInt32(o);
				} catch {
					// ignore
				}
			}
			return d;
		}
		public static uint Obj2UInt(object o) {
			return Obj2UInt(o, 0);
		}
		public static short Obj2Short(object o, short d) {
			// In an unchecked context the cast keeps the low 16 bits, so 70000 becomes 4464.
			return (short) Obj2Int(o, d);
		}
		public static short Obj2Short(object o) {
			return Obj2Short(o, 0);
		}
	}
}
