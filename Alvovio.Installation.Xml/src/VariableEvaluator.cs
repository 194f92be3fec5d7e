using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Alvovio.Installation.Xml
{
	/// <summary>
	/// Class encapsulating the variable resolution.
	/// </summary>
	[Serializable]
	public class VariableEvaluator
	{
		/// <summary>
		/// Key-value pairs originating from the <see cref="ProductListingXmlTags.Variable "/> element.
		/// </summary>
		private readonly IDictionary<string, string> _variables = new Dictionary<string, string>();

		/// <summary>
		/// Initializes a new instance of the <see cref="VariableEvaluator"/> class.
		/// </summary>
		public VariableEvaluator()
		{
		}

        /// <summary>
		/// Initializes a new instance of the <see cref="VariableEvaluator"/> class and copies the variables from another instance.
		/// </summary>
		/// <param name="copyVariablesFrom">Another instance that shall be copied. Cannot be null.</param>
		public VariableEvaluator(VariableEvaluator copyVariablesFrom)
		{
            // The copy gets its own dictionary. Adding or removing variables on either instance
            // afterwards does not affect the other.
            if (copyVariablesFrom == null)
            {
                throw new ArgumentNullException("copyVariablesFrom");
            }

            // copy the variables to this collection
            foreach (var keyValue in copyVariablesFrom.Variables)
            {
                // Add cannot meet a duplicate here, because the source keys come from a
                // dictionary.
                this._variables.Add(keyValue.Key, keyValue.Value);
            }
		}

		/// <summary>
		///  Gets key-value pairs originating from the <see cref="ProductListingXmlTags.Variable"/> element.
		/// </summary>
		public IDictionary<string, string> Variables
		{
			// This returns the live dictionary, so callers add or change variables through it and
			// ExpandVariables sees those changes at once.
			get { return _variables; }
		}

		/// <summary>
		/// Regular expression that matches variable references of the form $(name).
		/// </summary>
		private static readonly Regex VariableRegex = new Regex(
			@"\$\((?<variableName>[\w\._]+)\)", RegexOptions.Compiled);

		/// <summary>
		/// Replaces variables in the string with their values.
		/// </summary>
		/// <param name="expression">The string whose variables need to be expanded.</param>
		/// <returns>A string with all variables replaced with their values.</returns>
		public string ExpandVariables(string expression)
		{
            if (expression == null)
            {
                throw new ArgumentNullException("expression");
            }

			// The shortest possible reference, "$(a)", is 4 characters long, so anything shorter
			// is returned unchanged without running the regex.
			if (expression.Length < 4)
			{
				return expression;
			}

			var cleanedRawTitle = expression;

			// The replacement runs in a single pass. A value that itself contains $(other) is
			// inserted literally and not expanded again. A name with characters outside letters,
			// digits, underscore and dot, such as $(a-b), is not matched and stays as written.
			return VariableRegex.Replace(cleanedRawTitle, this.VariableMatchEvaluator);            
		}

		/// <summary>
		/// Resolves a single variable reference found by <see cref="VariableRegex"/>.
		/// </summary>
		/// <param name="variableMatch">The match of the variable reference.</param>
		/// <returns> The value of the variable. </returns>
		private string VariableMatchEvaluator(Match variableMatch)
		{
			// The group appears once in the pattern, so each match captures exactly one name.
			string name = variableMatch.Groups["variableName"].Captures[0].Value;
			string value;
			// Lookup uses the dictionary's default string comparer, which is case-sensitive, so
			// $(Root) does not find a variable named root.
			if (_variables.TryGetValue(name, out value))
			{
				return value;
			}

			// the variable could not be evaluated, so we keep the original string but clean off
			// the reg-ex stuff
			return string.Format(
				System.Globalization.CultureInfo.InvariantCulture,
				"$({0})",
				name);
		}

		/// <summary>
		/// Checks whether the expression includes variable reference.
		/// </summary>
		/// <param name="expression">The string whose variables need to be evaluated.</param>
		/// <returns>True if the <paramref name="expression"/> contains variable reference, false otherwise.</returns>
		/// <exception cref="ArgumentNullException">If the expression is null, ArgumentNullException exception will be thrown.</exception>
		public static bool HasVariableReference(string expression)
		{
			if (expression == null)
			{
				throw new ArgumentNullException("expression");
			}

			if (expression.Length < 4)
			{
				return false;
			}

			// This only checks the syntax. It returns true even for a name that no evaluator
			// defines.
			return VariableRegex.IsMatch(expression);
		}
	}
}
