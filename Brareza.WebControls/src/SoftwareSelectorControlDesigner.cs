using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

using Brareza.WebControls;

namespace Brareza.WebControls
{
	#region Designer for SoftwareSelectorControl

	/// <summary>
	/// Design time representation of the <see cref="SoftwareSelectorControl"/> that
	/// renders a generic html version to display in the Designer.
	/// </summary>
	/// <remarks>This is to not distract the application editor with process monitoring information.</remarks>
	internal class SoftwareSelectorControlDesigner : BrarezaDesignerBase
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
				html = GenerateControlDesignHTML();

				// For this .jpg, the resource looked up is
				// "Brareza.WebControls.SoftwareSelectorControl.Images.SoftwareSelectorControlDesign.jpg",
				// in the assembly that holds ViewControl's type.
				TempFile tempFile = new TempFile(this.ViewControl, "SoftwareSelectorControlDesign.jpg");

				// Matches only if the link is built with the same resource and control names as in
				// GenerateControlDesignHTML.
				html = html.Replace(ResourceDealer.GetResourceLink("SoftwareSelectorControlDesign.jpg", "SoftwareSelectorControl"), tempFile.FileName);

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
			
			SoftwareSelectorControl objSoftwareSelectorControl = (SoftwareSelectorControl)this.Component;

			//make the horizontal scrollbar be placed horizontally on the page.
			html += "<span style=\"display:inline-block;\">\r\n";

			//diplay the grid Border
			html += "<div class=\"SoftwareSelectorControlWithBorder\" style=\"height:" + objSoftwareSelectorControl.Height.ToString();
			html += ";width:" + objSoftwareSelectorControl.Width.ToString();
			// Hidden overflow clips the 908x147 image when the control is set smaller.
			html += ";overflow:hidden;\">\r\n";
			html += "<img src=\"" + ResourceDealer.GetResourceLink("SoftwareSelectorControlDesign.jpg", "SoftwareSelectorControl") + "\" width=\"908\" height=\"147\" />\r\n";
			html += "</div>\r\n</span>\r\n";

			return html;

		}

	}
	#endregion

}
