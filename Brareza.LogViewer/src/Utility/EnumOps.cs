/*
 * Parses enum values from text or objects case-insensitively, returning a default instead of
 * throwing, and builds typed enum arrays from sequences.
 */
using System.Collections;
using System;

namespace Brareza.LogViewer.Utility {
	public static class EnumOps {
		public static T Parse<T>(string text, T def) where T : struct {
			// Enum.TryParse also accepts numeric text, so "5" yields the value 5 even when no
			// member has it.
			return string.IsNullOrEmpty(text) ||
			       !Enum.TryParse<T>(text, true, out var r)
				       ? def
				       : r;
		}
		public static object Parse(Type t, object s, object d) {
			try {
				if (s != null) {
					if (s is string)
						return Enum.Parse(t, (string) s, true);
					if (TypeOps.IsSubclassOrEqual(s.GetType(), t))
						return s;
					return Enum.Parse(t, s.ToString(), true);
				}
			} 
			catch {}
			return d;
		}
		public static object Parse(Type t, object s) {
			return Parse(t, s, null);
		}
		public static Array ToArray(Type t, IEnumerable iEnum, object d){
			ArrayList al = new ArrayList();
			foreach(var a in iEnum) {
				var ev = EnumOps.Parse(t, a, d);
				// Null results are dropped, so with a default of null, entries that fail to parse
				// are left out.
				if(ev!=null)
					al.Add(ev);
			}
			return al.ToArray(t);
		}
		public static Array ToArray(Type t, IEnumerable iEnum) {
			return ToArray(t, iEnum, null);
		}
    }
}
