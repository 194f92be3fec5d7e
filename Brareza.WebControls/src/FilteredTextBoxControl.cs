using System;
using System.ComponentModel;
using System.Drawing;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Brareza.WebControls
{
	/// <summary>
	/// Textbox control that filters out unsafe input from the user. This is the prefered way to accept user input for security reasons.
	/// </summary>
	[
		System.Runtime.InteropServices.Guid("A4EC07CF-D7FF-4967-88E8-65303FCABC37"),
		DefaultProperty("Text"), 
		ToolboxData("<{0}:FilteredTextBoxControl runat=server></{0}:FilteredTextBoxControl>"),
		ToolboxBitmap(typeof(Brareza.WebControls.FilteredTextBoxControl), "FilteredTextBoxControl.FilteredTextBoxControl.bmp")
	]
	public class FilteredTextBoxControl : System.Web.UI.WebControls.TextBox
	{
		private	string	_rawText;
		private string	_filteredText;
		private InputFormat	_inputFormat;

		/// <summary>
		/// Expected format of the input.
		/// </summary>
		[
		Bindable(true), 
		Category("Brareza"), 
		DefaultValue(""), 
		Description("Expected format of the input."),
		Localizable(false)
		]
		public InputFormat InputFormat
		{
			get 
			{
				//Validate the input format
				if((TextMode & System.Web.UI.WebControls.TextBoxMode.Password) == System.Web.UI.WebControls.TextBoxMode.Password)
				{
					return InputFormat.Password;
				}
				else
				{
					return _inputFormat;
				}
			}
			set	{ _inputFormat = value; }
		}

		/// <summary>
		/// Gets or sets the text content of the TextBox control. Text is filtered for potentially unsafe input.
		/// </summary>
		[
		Bindable(true), 
		Category("Brareza"), 
		DefaultValue(""), 
		Description("Gets or sets the text content of the TextBox control. Text is filtered for potentially unsafe input."),
		Localizable(false)
		]
		public override string Text
		{
			get 
			{
				//Filter the text from the base class
				if(_rawText != base.Text)
				{
					_rawText = base.Text;
					_filteredText = FilterInput(_rawText);
				}

				return _filteredText;
			}
			set
			{
				// The raw value is stored, and filtering happens on the next read.
				base.Text = value;
			}
		}

		/// <summary>
		/// Returns the entered by the user without performing input filtering. Do not use this property unless you have a really good reason. Use Text instead.
		/// </summary>
		[
		Bindable(true), 
		Category("Brareza"), 
		DefaultValue(""), 
		Description("Returns the entered by the user without performing input filtering. Do not use this property unless you have a really good reason. Use Text instead."),
		Localizable(false)
		]
		public string UnfilteredText
		{
			get	{ return base.Text; }
		}

		/// <summary>
		/// Filters user input to ensure security.
		/// </summary>
		/// <param name="input"></param>
		/// <returns>Filtered input</returns>
		private string FilterInput(string input)
		{
			// Null passes through unfiltered.
			if(input == null) return null;

			return WebControlUtilities.FilterUnsafeInput(input, InputFormat);
		}

		/// <summary>
		/// Creates a new filtered text box.
		/// </summary>
		public FilteredTextBoxControl() : base()
		{
		}

		/// <summary>
		/// Creates a new filtered text box expecting the given input format.
		/// </summary>
		/// <param name="format">Expected format of the input.</param>
		public FilteredTextBoxControl(InputFormat format) : base()
		{
			InputFormat = format;
		}
	}
}
