namespace Brareza.LogViewer.Constructs
{
	public static class EFilterFieldExtensions
	{
		public static bool IsEmpty(this EFilterField f)		{ return f == EFilterField.None; }
		public static bool IsAnd(this EFilterField f)		{ return (f & EFilterField.AND) != 0; }
		public static bool IsOr(this EFilterField f)		{ return (f & EFilterField.OR) != 0; }
		public static bool IsGrouping(this EFilterField f)	{ return (f & (EFilterField.AND | EFilterField.OR | EFilterField.NOT)) != 0; }
		public static bool IsInt(this EFilterField f)		{ return (f & (EFilterField.PID | EFilterField.TID | EFilterField.SZ | EFilterField.SEV)) != 0; }
		public static bool IsDateTime(this EFilterField f)	{ return (f & EFilterField.DT) != 0; }
		public static bool IsTime(this EFilterField f)		{ return (f & EFilterField.TM) != 0; }
	}
}
