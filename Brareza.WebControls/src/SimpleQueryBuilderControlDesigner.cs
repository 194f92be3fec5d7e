using System;
using System.Web.UI;
using System.Web.UI.Design;
using System.Web.UI.WebControls;

using Brareza.WebControls;

namespace Brareza.WebControls
{
	#region Designer for SimpleQueryBuilderControl

	/// <summary>
	/// Design time representation of the <see cref="SimpleQueryBuilderControl"/> that
	/// renders a generic html version to display in the Designer.
	/// </summary>
	/// <remarks>This is to not distract the application editor with process monitoring information.</remarks>
	internal class SimpleQueryBuilderControlDesigner : ControlDesigner
	{
		/// <summary>
		/// Shows a static preview image in a box sized by the control's Height and Width. Failures
		/// show the error markup.
		/// </summary>
		public override string GetDesignTimeHtml()
		{

			string html = "";

			try
			{
				html = this.GenerateControlDesignHTML();

				// ViewControl's type name prefixes the resource name. For a .jpg, TempFile looks
				// up
				// "Brareza.WebControls.SimpleQueryBuilderControl.Images.SimpleQueryBuilderControlDesign.jpg"
				// in that type's assembly.
				TempFile tempFile = new TempFile(this.ViewControl, "SimpleQueryBuilderControlDesign.jpg");

				html = html.Replace(ResourceDealer.GetResourceLink("SimpleQueryBuilderControlDesign.jpg", "SimpleQueryBuilderControl"), tempFile.FileName);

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


		
		private string GenerateControlDesignHTML()
		{

			string html = "";
			
			SimpleQueryBuilderControl objSimpleQueryBuilderControl = (SimpleQueryBuilderControl)this.Component;

			//make the horizontal scrollbar be placed horizontally on the page.
			html += "<span style=\"display:inline-block;\">\r\n";

			//display the grid Border
			html += "<div class=\"SimpleQueryBuilderWithBorder\" style=\"height:" + objSimpleQueryBuilderControl.Height.ToString();
			// Unit.ToString gives values like "300px". An empty Unit gives an empty string.
			html += ";width:" + objSimpleQueryBuilderControl.Width.ToString();
			// Hidden overflow clips the 529x60 image to the control's size.
			html += ";overflow:hidden;\">\r\n";
			html += "<img src=\"" + ResourceDealer.GetResourceLink("SimpleQueryBuilderControlDesign.jpg", "SimpleQueryBuilderControl") + "\" width=\"529\" height=\"60\" />\r\n";
			html += "</div>\r\n</span>\r\n";

			return html;

		}

	}
	#endregion
}
