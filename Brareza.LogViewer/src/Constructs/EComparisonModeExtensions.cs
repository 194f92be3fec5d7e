namespace Brareza.LogViewer.Constructs
{
	/// <summary>
	/// Maps comparison modes to and from the operators of fielded filters ("$SEV&lt;=2").
	/// </summary>
	public static class EComparisonModeExtensions
	{
		public static string Serialize(this EComparisonMode mode)
		{
			switch (mode)
			{
				case EComparisonMode.NotEqual:			return "!=";
				case EComparisonMode.Less:				return "<";
				case EComparisonMode.LessOrEqual:		return "<=";
				case EComparisonMode.Greater:			return ">";
				case EComparisonMode.GreaterOrEqual:	return ">=";
				case EComparisonMode.And:				return "&";
				case EComparisonMode.Not:				return "^";
				case EComparisonMode.Around:			return "~";
				case EComparisonMode.NotAround:			return "!~";
				case EComparisonMode.Regex:				return "?";
				case EComparisonMode.NotRegex:			return "?!=";
				default:								return "=";
			}
		}

		public static EComparisonMode Deserialize(this string op)
		{
			switch (op)
			{
				case "!=":				return EComparisonMode.NotEqual;
				case "<":				return EComparisonMode.Less;
				case "<=":				return EComparisonMode.LessOrEqual;
				case ">":				return EComparisonMode.Greater;
				case ">=":				return EComparisonMode.GreaterOrEqual;
				case "&": case "&=":	return EComparisonMode.And;
				case "^": case "^=":	return EComparisonMode.Not;
				case "~": case "~=":	return EComparisonMode.Around;
				case "!~": case "!":	return EComparisonMode.NotAround;
				case "?": case "?=":	return EComparisonMode.Regex;
				case "?!=":				return EComparisonMode.NotRegex;
				default:				return EComparisonMode.Equal;
			}
		}
	}
}
