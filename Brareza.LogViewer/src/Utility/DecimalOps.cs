/*
 * Converts strings and boxed numbers to decimal, falling back to a default. Decimal, int and long
 * are taken directly, and anything else goes through its text, parsed with the current culture.
 */
namespace Brareza.LogViewer.Utility {
public static class DecimalOps {
	#region Conversions
	public static decimal Str2Decimal(string s, decimal d) {
		try {
			if (decimal.TryParse(s, out var r))
				return r;
		} catch {}
		return d;
	}
	public static decimal Str2Decimal(string s) {
		return Str2Decimal(s, decimal.Zero);
	}
	public static decimal Obj2Decimal(object o, decimal d) {
		if (o != null) {
			try {
				if (o is decimal)
					return (decimal) o;
                if (o is int)
                    return (decimal)(int)o;
                if (o is long)
                    return (decimal)(long)o;
                return Str2Decimal(o.ToString(), d);
			} catch {}
		}
		return d;
	}
	#endregion
}
}
