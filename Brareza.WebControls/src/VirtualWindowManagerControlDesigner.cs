using System;
using System.Web.UI;
using System.Web.UI.Design;
using System.Web.UI.WebControls;

using Brareza.WebControls;

namespace Brareza.WebControls
{
	/// <summary>
	/// This is the designer that provides the design time code for the Virtual Window Manager 
	/// Control
	/// </summary>
	/// <remarks>
	/// As this control does not result in UI rendering on the page, we return a simple image to
	/// be rendered in the design window.
	/// </remarks>
	internal class VirtualWindowManagerControlDesigner : ControlDesigner
	{
		/// <summary>
		/// Retrieves the design time html for the virtual window manager control.
		/// </summary>
		/// <returns>Design time html as a string</returns>
		public override string GetDesignTimeHtml()
		{

			string html = "";

			try
			{
				html = this.GenerateControlDesignHTML();

				TempFile tempFile = new TempFile(this.ViewControl, "VirtualWindowManagerControlDesign.jpg");

				html = html.Replace(ResourceDealer.GetResourceLink("VirtualWindowManagerControlDesign.jpg", "VirtualWindowManagerControl"), tempFile.FileName);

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
		/// Generates the design time html for the control.
		/// </summary>
		/// <returns>The GetDesignTimeHtml method is called to obtain a block of preformatted HTML 
		/// that represents the design-time appearance of the control. The control is then wrapped 
		/// with a border that displays the control region in the design window. 
		/// </returns>
		private string GenerateControlDesignHTML()
		{
			string html = "";
			
			VirtualWindowManagerControl objVirtualWindowManagerControl = (VirtualWindowManagerControl)this.Component;

			//make the horizontal scrollbar be placed horizontally on the page.
			html += "<span style=\"display:inline-block;\">\r\n";

			//display the grid Border
			html += "<div class=\"VirtualWindowManagerControlWithBorder\" style=\"height:" + objVirtualWindowManagerControl.Height.ToString();
			html += ";width:" + objVirtualWindowManagerControl.Width.ToString();
			html += ";overflow:hidden;\">\r\n";
			html += "<img src=\"" + ResourceDealer.GetResourceLink("VirtualWindowManagerControlDesign.jpg", "VirtualWindowManagerControl") + "\" width=\"150\" height=\"50\" />\r\n";
			html += "</div>\r\n</span>\r\n";

			return html;

		}

	}
}
