using System.Text.RegularExpressions;

namespace Brareza.Common.UI.Controls
{
	// Checks and filters text typed into a FilteredTextBox according to its InputFormat.
	public class InputValidation
	{
		public static bool ValidateInput(string input, InputValidatorDelegate validator)
		{
			return validator(input);
		}

		public static bool ValidateInput(string input, InputFormat format)
		{
			if (input == null)
				return true;
			if (format == InputFormat.Numeric)
				return !Regex.IsMatch(input, "[^-+0-9.,eE ]");
			return true;
		}

		// Passwords pass as typed; numbers lose runs of non-numeric characters (each becomes "?"); other text has markup starts ("<x", "&#", "]]>") broken by a space.
		public static string FilterUnsafeInput(string input, InputFormat format)
		{
			if (input == null)
				return null;
			switch (format)
			{
				case InputFormat.Password:
					return input;
				case InputFormat.Numeric:
					return Regex.Replace(input, "[^-+0-9.,eE ]+", "?");
				default:
					return Regex.Replace(input, "(<)([a-zA-Z!/])|(&)(#)|(]])(>)", "$1$3$5 $2$4$6");
			}
		}
	}
}
