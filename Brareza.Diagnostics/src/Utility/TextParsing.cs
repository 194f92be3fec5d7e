using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Reflection;
using System.Text;

namespace Brareza.Diagnostics.Utility
{
	/// <summary>Gives the text for a token; tokenText is the token with its delimiters, tokenName without. Null leaves it unresolved.</summary>
	public delegate string TokenReplaceCallback(string tokenText, string tokenName, object state);

	/// <summary>
	/// Joining lists into text, splitting guid lists, and finding and replacing delimited tokens such as %name%.
	/// </summary>
	public static class TextParsing
	{
		public static string Combine(IEnumerable values, string separator)
		{
			return values == null ? string.Empty : string.Join(separator, Texts(values));
		}

		public static string CombineIEnum(IEnumerable values, string separator)
		{
			return Combine(values, separator);
		}

		private static IEnumerable<string> Texts(IEnumerable values)
		{
			foreach (object value in values)
				yield return StringOps.ToString(value);
		}

		/// <summary>The guids of a delimited list; null or empty text gives an empty array, and entries that are not guids are skipped.</summary>
		public static Guid[] ParseGuidListPlain(string text, char delimiter)
		{
			return GuidOps.SplitAsList(text, true, delimiter).ToArray();
		}

		/// <summary>The names of the tokens (text between a pair of delimiters) in order, each once.</summary>
		public static StringCollection GetTokenList(string text, string delimiter)
		{
			var tokens = new StringCollection();
			ForEachToken(text, delimiter, (start, end, name) =>
			{
				if (!tokens.Contains(name))
					tokens.Add(name);
			});
			return tokens;
		}

		public static string ReplaceTokens(string text, string delimiter, TokenReplaceCallback callback, object state)
		{
			return ReplaceTokens(text, delimiter, callback, state, true);
		}

		/// <summary>
		/// Replaces each token with the callback's text; a token the callback leaves unresolved (null) is kept as it
		/// stands when passThroughUnresolved, else removed.
		/// </summary>
		public static string ReplaceTokens(string text, string delimiter, TokenReplaceCallback callback, object state, bool passThroughUnresolved)
		{
			if (string.IsNullOrEmpty(text))
				return text;
			var sb = new StringBuilder(text.Length);
			int copied = 0;
			ForEachToken(text, delimiter, (start, end, name) =>
			{
				sb.Append(text, copied, start - copied);
				string tokenText = text.Substring(start, end - start);
				string value = callback(tokenText, name, state);
				sb.Append(value ?? (passThroughUnresolved ? tokenText : string.Empty));
				copied = end;
			});
			sb.Append(text, copied, text.Length - copied);
			return sb.ToString();
		}

		/// <summary>Calls back for each delimited token: start and end (after the closing delimiter) in the text, and its name.</summary>
		private static void ForEachToken(string text, string delimiter, Action<int, int, string> onToken)
		{
			if (string.IsNullOrEmpty(text) || string.IsNullOrEmpty(delimiter))
				return;
			int pos = 0;
			while (pos < text.Length)
			{
				int open = text.IndexOf(delimiter, pos, StringComparison.Ordinal);
				if (open < 0)
					return;
				int close = text.IndexOf(delimiter, open + delimiter.Length, StringComparison.Ordinal);
				if (close < 0)
					return;
				string name = text.Substring(open + delimiter.Length, close - open - delimiter.Length);
				if (name.Length == 0)
				{
					pos = close;
					continue;
				}
				int end = close + delimiter.Length;
				onToken(open, end, name);
				pos = end;
			}
		}

		/// <summary>The assembly's full name with its version cut to the major number (e.g. 8.5.1234.0 becomes 8.0.0.0).</summary>
		public static string AdjustAssemblyNameToMajorVersion(Assembly assembly)
		{
			AssemblyName name = assembly.GetName();
			if (name.Version != null)
				name.Version = new Version(name.Version.Major, 0, 0, 0);
			return name.FullName;
		}
	}
}
