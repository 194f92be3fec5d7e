namespace Brareza.LogViewer.Utility
{
	public static class QuoteOps
	{
		/// <summary>
		/// Always quotes; Auto quotes only values holding white space, a comma, a semicolon or a
		/// quote. Single uses ', otherwise ". Quotes inside are doubled.
		/// </summary>
		public static string Quote(string s, QuoteType type)
		{
			s = s ?? string.Empty;
			bool always = (type & QuoteType.Always) != 0;
			bool auto = (type & QuoteType.Auto) != 0;
			char q = (type & QuoteType.Single) != 0 ? '\'' : '"';
			if (!always && !(auto && NeedsQuotes(s)))
				return s;
			return q + s.Replace(q.ToString(), new string(q, 2)) + q;
		}

		private static bool NeedsQuotes(string s)
		{
			if (s.Length == 0)
				return true;
			foreach (char c in s)
				if (char.IsWhiteSpace(c) || c == ',' || c == ';' || c == '"' || c == '\'')
					return true;
			return false;
		}
	}
}
