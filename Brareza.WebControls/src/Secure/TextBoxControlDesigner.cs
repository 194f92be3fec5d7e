using System;
using System.Web.UI;
using System.Web.UI.Design;
using System.Web.UI.WebControls;

using Brareza.WebControls;

namespace Brareza.WebControls.Secure
{
	/// <summary>
	/// Design time representation of the <see cref="TextBoxControl"/>.
	/// </summary>
	/// <remarks>This designer is used when using the control in the application editor.</remarks>
	internal class TextBoxControlDesigner : BrarezaDesignerBase
	{
		/// <summary>
		/// Get the default HTML for the designer - based off out HTML rendering.
		/// </summary>
		/// <returns>A string of design time HTML.</returns>
		public override string GetDesignTimeHtml()
		{

			string html = "";

			try
			{
				// Generation errors are turned into the designer's error markup rather than
				// propagated.
				html = this.GenerateControlDesignHTML();
				
			}
			catch (Exception ex)
			{
				html = this.GetErrorDesignTimeHtml(ex);
			}

			if (html.Length == 0)
			{
				html = this.GetEmptyDesignTimeHtml();
			}


			return html;

		}

		/// <summary>
		/// This method is used by the GetDesignTimeHtml method to generate
		/// the TextBoxControl panel.
		/// </summary>
		/// <returns>The TextBoxControl control in design-time HTML.</returns>
		private string GenerateControlDesignHTML()
		{

			string html = "";

			TextBoxControl tbc = (TextBoxControl)this.Component;

			// Only ID and Text feed the preview. The span and the input both carry the control ID,
			// and Text becomes the input value.
			html = "<span id=\"" + tbc.ID + "\"><input name=\"" + tbc.ID + "\" type=\"text\" id=\"" + tbc.ID + "\" value=\"" + tbc.Text + "\"/></span>";
			
			return html;

		}


	}
}
