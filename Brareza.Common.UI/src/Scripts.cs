using System;
using System.Resources;
using System.Text;
using Brareza.SV.Resources;

namespace Brareza.Common.UI
{
	/// <summary>
	/// Provides access to localizable script text stored in resources.
	/// </summary>
	[Obsolete("Unused externally. Will be made internal.")]
	public class Scripts
	{
		public const string ButtonResize			= "ButtonResize_nonlocalized";
		public const string CallResizeButtons		= "CallResizeButtons_nonlocalized";

		private static ResourceManagerEx _scriptResources = new ResourceManagerEx(typeof(Scripts));

		/// <summary>
		/// Get the script text.
		/// </summary>
		/// <param name="scriptName">Name of the script to get.</param>
		/// <returns>The script text.</returns>
		public static string GetScript(string scriptName)
		{
			if (scriptName == null)
				throw new ArgumentNullException("scriptName");

			// Returns whatever the resource manager gives for the name, which GetTemplateScript
			// treats as null when the script is absent.
			return _scriptResources.GetString(scriptName);
		}

		/// <summary>
		/// Get a script formatted script.
		/// </summary>
		/// <param name="scriptName">The name of the script to get.</param>
		/// <param name="formatArgs">The formatting arguments.</param>
		/// <returns>The format script.</returns>
		public static string GetTemplateScript(string scriptName, params object[] formatArgs)
		{
			if (scriptName == null)
				throw new ArgumentNullException("scriptName");

			// Get the raw script text
			string templateScript = GetScript(scriptName);

			// If it exists
			if (templateScript != null)
			{
				// Prepare "raw" characters for Format, mostly working around
				// the fact that you can't tell Format to ignore curly braces that exist
				// in the script you've passed by escaping them with \{ and \}.
				StringBuilder sb = new StringBuilder(templateScript);
				// length is raised with each insert so the loop still reaches the end of the
				// growing text.
				int length = sb.Length;
				for (int i = 0; i < length; i++)
				{
					// Escape all missing or non-numeric left and right semi-curlys
					if (sb[i] == '{')
					{
						// A brace that is not followed by a digit is doubled so Format prints it
						// as text; "{0}" stays a format item.
						if (i == length - 1)
							sb.Append('{');
						else if (!Char.IsDigit(sb[++i]))
						{
							sb.Insert(i, '{');
							length++;
						}
					}
					else if (sb[i] == '}')
					{
						// A closing brace is kept single only when a digit precedes it, as in
						// "{0}"; "x }" becomes "x }}".
						if (i == length - 1)
						{
							if (i == 0 || !Char.IsDigit(sb[i - 1]))
								sb.Append('}');
						}
						else if (!Char.IsDigit(sb[i - 1]))
						{
							// i is moved past the inserted brace so the same brace is not examined
							// again.
							sb.Insert(i++, '}');
							length++;
						}
					}
				}
				templateScript = sb.ToString();
				
				// Format with the given arguments
				return String.Format(templateScript, formatArgs);
			}

			// If it doesn't exist, return null
			return null;
		}
	}
}
