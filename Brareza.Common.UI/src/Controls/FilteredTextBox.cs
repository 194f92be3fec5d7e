/*
 * A TextBox whose Text property returns a filtered form of the entered value, while UnfilteredText
 * exposes the raw value. Filtering and IsValid both depend on InputFormat. Custom keeps or drops
 * the whole input according to a caller-supplied validator, other formats go through
 * InputValidation, and Numeric adds a range check against MinimumValue and MaximumValue. The
 * format and bounds are copied into view state on save and read back on load so they survive
 * postbacks.
 */
using System;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Brareza.Common.UI.Controls
{
	/// <summary>
	/// FilteredTextBox control.
	/// </summary>
	[DefaultProperty("Text")]
	public class FilteredTextBox : System.Web.UI.WebControls.TextBox
	{
		// The unfiltered text
		private string _rawText = null;
		// The last filtered text
		private string _filteredText = null;

		InputFormat _inputFormat = InputFormat.Undefined;

		private InputValidatorDelegate _customValidator;

		[Category("Appearance"), ThemeableAttribute(false), Description("Expected minimum value of numeric input - ignored otherwise / not applicable to other formats.")]
		public double? MinimumValue
		{
			get; set;
		}

		[Category("Appearance"), ThemeableAttribute(false), Description("Expected maximum value of numeric input - ignored otherwise / not applicable to other formats.")]
		public double? MaximumValue
		{
			get; set;
		}

		public FilteredTextBox() {}
		public FilteredTextBox(InputFormat format) 
		{
			InputFormat = format;
		}

		protected override object SaveViewState()
		{
			// The entries are placed in ViewState before base.SaveViewState runs so that they are
			// part of the state it returns. Undefined and absent bounds are not written.
			if ( _inputFormat != InputFormat.Undefined ) 
				ViewState["_inputFormat"] = _inputFormat;

			if ( MinimumValue.HasValue )
				ViewState["MinimumValue"] = MinimumValue;

			if ( MaximumValue.HasValue )
				ViewState["MaximumValue"] = MaximumValue;

			return base.SaveViewState ();
		}

		protected override void LoadViewState(object savedState)
		{
			// Base state must be restored first, because the ViewState entries read below only
			// exist after it. A missing bound key casts from null to a null double?, which clears
			// that bound.
			base.LoadViewState (savedState);

			if ( ViewState["_inputFormat"] != null )
				_inputFormat = (InputFormat) ViewState["_inputFormat"];

			MinimumValue = (double?)ViewState["MinimumValue"];

			MaximumValue = (double?)ViewState["MaximumValue"];
		}

		private InvalidOperationException GetNewMinimumGreaterThanMaximumException(
			bool isWholeNumber)
		{
			// For whole-number checks the message shows the bounds rounded inward. For example,
			// Minimum 2.3 and Maximum 2.7 appear as 3 and 2.
			return new InvalidOperationException(
				string.Format(
				"Can not Validate. FilteredTextBox control {0} is not properly set. " +
				"InputFormat is Numeric and MinimumValue {1} is greater than MaximumValue {2}",
				ID, 
				(isWholeNumber)? Math.Ceiling(MinimumValue.Value): MinimumValue,
				(isWholeNumber)? Math.Floor(MaximumValue.Value): MaximumValue));
		}
		#region Properties

		[Category("Appearance"), ThemeableAttribute(false), Description("Expected format of the input.")]
		public InputFormat InputFormat
		{
			get 
			{ 
				// A password-mode TextBox reports Password whatever format was stored.
				if ( (TextMode & TextBoxMode.Password) == TextBoxMode.Password) 
					return InputFormat.Password;
				
				return _inputFormat; 
			}
			set 
			{ 
				_inputFormat = value; 
			}
		}

		/// <summary>
		/// Gets or sets the text content of the TextBox control. Text is filtered for potentially unsafe input.
		/// </summary>
		[Category("Appearance"), ThemeableAttribute(false), DefaultValue(""), Description("Gets or sets the text content of the TextBox control. Text is filtered for potentially unsafe input.")]
		public override string Text 
		{
			get 
			{
				// Check to see if we need to filter the text again
				if ( _rawText != base.Text )
				{
					_rawText = base.Text;
					_filteredText = FilterInput(_rawText);
				}
				return _filteredText;
			}
			set 
			{
				base.Text = value;
			}
		}

		public InputValidatorDelegate CustomValidator
		{
			get
			{
				return _customValidator;
			}
			set
			{
				_customValidator = value;
			}
		}

		public bool IsValid
		{
			get
			{
				// Validation reads the raw text, not the filtered Text, so FilterInput can call
				// IsValid without recursing back into the filter.
				if ( InputFormat == InputFormat.Custom )
				{
					if ( _customValidator == null )
						throw new System.InvalidOperationException("InputFormat is set to custom, but CustomValidator is null.");
					return InputValidation.ValidateInput(UnfilteredText,_customValidator);
				}

				bool valid =  InputValidation.ValidateInput(UnfilteredText, this.InputFormat);

				// The range check applies only to Numeric and only after the format check has
				// passed. IsValidWholeNumber is not consulted here.
				if ( valid && this.InputFormat == InputFormat.Numeric)
				{
					return IsValidNumber;
				}

				return valid;

			}
		}

		public bool IsValidNumber
		{
			get
			{
				// Bounds are compared before parsing, so a misconfigured control throws even for
				// empty input. With Minimum 1 and Maximum 10, "10.5" parses but fails the upper
				// check.
				if (MinimumValue != null && MaximumValue != null && 
					MinimumValue > MaximumValue)
					throw GetNewMinimumGreaterThanMaximumException(false);

				double result;

				if ( !Double.TryParse(UnfilteredText, out result) )
				{
					return false;
				}
				else 
				{
					if (MinimumValue != null)
					{
						if (result < MinimumValue.Value)
						{
							return false;
						}
					}
					if (MaximumValue != null)
					{ 
						if (result > MaximumValue.Value)
						{
							return false;
						}
					}
					return true;
				}
			}
		}

		public bool IsValidWholeNumber
		{
			get
			{
				// Bounds are compared after rounding inward: Minimum 2.5 and Maximum 3.5 become 3
				// and 3 and pass, accepting only "3". Int64.TryParse with default styles rejects
				// decimal text such as "3.0".
				if (MinimumValue != null && MaximumValue != null && 
					Math.Ceiling(MinimumValue.Value) > 
					Math.Floor(MaximumValue.Value))
					throw GetNewMinimumGreaterThanMaximumException(true);

				long result;
				if ( !Int64.TryParse(UnfilteredText, out result) )
				{
					return false;
				}
				else 
				{
					if (MinimumValue != null)
					{
						if (result < MinimumValue.Value)
						{
							return false;
						}
					}
					if (MaximumValue != null)
					{
						if (result > MaximumValue.Value)
						{
							return false;
						}
					}
					return true;
				}
			}
		}

		private string FilterInput(string input)
		{
			if ( input == null )
				return null;
			
			// Custom formats get no partial filtering: the whole input is kept when the validator
			// accepts it, and otherwise it becomes empty.
			if ( InputFormat == InputFormat.Custom )
			{
				return IsValid ? input : "";
			}

			return InputValidation.FilterUnsafeInput(input, this.InputFormat);
		}

		[BrowsableAttribute(false)]
		public string UnfilteredText
		{
			get
			{
				return base.Text; 
			}
		}
		#endregion Properties
	}
}
