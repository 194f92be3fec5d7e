/*
 * Expands a format string into child controls. Text between {n} placeholders becomes
 * LiteralControls, and each placeholder becomes the n-th element of the argument array. All entry
 * points share mainInsertFormat, which collects the pieces in one PlaceHolder and adds that holder
 * to the target at the chosen position.
 */
using System;
using System.Text.RegularExpressions;
using System.Web.UI;
using System.Web.UI.WebControls;

using Brareza.NS.Exceptions;

namespace Brareza.AssetContractCommon.Controls
{
	/// <summary>
	/// Places controls into a control collection following a format string
	/// in which {n} stands for the n-th control and {{ and }} for literal braces.
	/// </summary>
	public class ControlInjector
	{
		public ControlInjector()
		{
		}

		public static void InsertFormat(ControlCollection controlToInsertTo, string formatString, params object[] ctrls)
		{
			mainInsertFormat(controlToInsertTo, formatString, 0, ctrls);
		}

		public static void AppendFormat(ControlCollection controlToInsertTo, string formatString, params object[] ctrls)
		{
			// Using Count as the position puts the holder after every existing child.
			mainInsertFormat(controlToInsertTo, formatString, controlToInsertTo.Count, ctrls);
		}

		public static void InsertAtFormat(ControlCollection controlToInsertTo, string formatString, int position, params object[] ctrls)
		{
			mainInsertFormat(controlToInsertTo, formatString, position, ctrls);
		}

		protected static void mainInsertFormat(ControlCollection controlToInsertTo, string formatString, int position, params object[] ctrls)
		{
			PlaceHolder holder = new PlaceHolder();
			string leftBraceMarker = "%%%---LEFT---%%%";
			string rightBraceMarker = "%%%---RIGHT---%%%";
			string indexPattern = @"\s*\d+\s*";
			// Doubled braces become marker text so they are not matched as placeholders, and they
			// turn back into single braces in the literal pieces.
			string escapedFormat = formatString.Replace("{{", leftBraceMarker).Replace("}}", rightBraceMarker);

			Regex placeholderRegex = new Regex(@"\{(" + indexPattern + @")\}");
			// The capture group keeps the index text in the split result: "Name: {0} ({1})" gives
			// "Name: ", "0", " (", "1", ")".
			string[] parts = placeholderRegex.Split(escapedFormat);
			int controlIndex = -1;

			foreach (string part in parts)
			{
				try
				{
					// Text that is not an integer falls back to -1 and is emitted as a literal;
					// spaced indexes such as "{ 2 }" still convert.
					controlIndex = Convert.ToInt32(part);
				}
				catch
				{
					controlIndex = -1;
				}

				if (controlIndex != -1)
				{
					// Differing first and last positions mean the same placeholder occurs twice in
					// the format.
					int firstPosition = escapedFormat.IndexOf("{" + part + "}");
					int lastPosition = escapedFormat.LastIndexOf("{" + part + "}");
					if (firstPosition != lastPosition)
					{
						throw new DuplicateControlException("Duplicate Control Exception: control is generated twice within the format string");
					}

					Control ctrl = null;
					try
					{
						// A short array or a non-Control element is rethrown as a nested exception
						// that carries the original.
						ctrl = (Control)ctrls[controlIndex];
					}
					catch (IndexOutOfRangeException ex)
					{
						throw new ctrlIndexOutOfRange("Ctrls array does not have enough controls", ex);
					}
					catch (InvalidCastException ex)
					{
						throw new ctrlInvalidCastException("Ctrls array must contain controls or derivatives of controls", ex);
					}
					holder.Controls.Add(ctrl);
				}
				else
				{
					string text = part.Replace(leftBraceMarker, "{").Replace(rightBraceMarker, "}");
					holder.Controls.Add(new LiteralControl(text));
				}
			}

			// Only the holder is added to the target; a position beyond Count makes AddAt throw.
			controlToInsertTo.AddAt(position, holder);
		}

		public class controlInjectorException : BrireRenException
		{
			public controlInjectorException(string message) : base(message)
			{
			}

			public controlInjectorException(string message, Exception inner) : base(message, inner)
			{
			}
		}

		public class DuplicateControlException : controlInjectorException
		{
			public DuplicateControlException(string message) : base(message)
			{
			}

			public DuplicateControlException(string message, Exception inner) : base(message, inner)
			{
			}
		}

		public class ctrlIndexOutOfRange : controlInjectorException
		{
			public ctrlIndexOutOfRange(string message) : base(message)
			{
			}

			public ctrlIndexOutOfRange(string message, Exception inner) : base(message, inner)
			{
			}
		}

		public class ctrlInvalidCastException : controlInjectorException
		{
			public ctrlInvalidCastException(string message) : base(message)
			{
			}

			public ctrlInvalidCastException(string message, Exception inner) : base(message, inner)
			{
			}
		}
	}
}
