/*
 * Design-time preview for GridControl. It renders a static sample image inside a box sized to the
 * grid's Height and Width, then points the image at a temporary file, falling back to the
 * designer's error or empty markup.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Text;
using System.Web.UI;
using System.Web.UI.Design;
using System.Web.UI.WebControls;
using System.Drawing.Design;
using System.Security.Permissions;

namespace Brareza.WebControls
{
	/// <summary>
	/// Designer that shows a preview image of the GridControl at design time.
	/// </summary>
	internal class GridControlDesigner : ControlDesigner
	{
		/// <summary>
		/// Builds the design time HTML, pointing the preview image at a temporary file.
		/// </summary>
		public override string GetDesignTimeHtml()
		{
			string designHtml = "";
			try
			{
				designHtml = GenerateControlDesignHTML();
				TempFile previewImage = new TempFile(ViewControl, "GridControlDesign.jpg");
				// The search text must equal the img src written by GenerateControlDesignHTML, and
				// both come from the same GetResourceLink call; if they differed, Replace would
				// change nothing.
				designHtml = designHtml.Replace(ResourceDealer.GetResourceLink("GridControlDesign.jpg", "GridControl"), previewImage.FileName);
			}
			catch(Exception ex)
			{
				designHtml = GetErrorDesignTimeHtml(ex);
			}

			if(designHtml.Length == 0)
			{
				designHtml = GetEmptyDesignTimeHtml();
			}
			return designHtml;
		}

		private string GenerateControlDesignHTML()
		{
			GridControl grid = (GridControl)this.Component;
			StringBuilder html = new StringBuilder();

			html.Append("<span style=\"display:inline-block;\">\r\n");
			html.Append("<div class=\"GridControlWithBorder\" style=\"height:");
			// Unit.ToString yields CSS text, e.g. a width of 300 pixels gives "300px"; the fixed
			// 570x432 image is clipped to this box by overflow:hidden.
			html.Append(grid.Height.ToString());
			html.Append(";width:");
			html.Append(grid.Width.ToString());
			html.Append(";overflow:hidden;\">\r\n");
			html.Append("<img src=\"" + ResourceDealer.GetResourceLink("GridControlDesign.jpg", "GridControl") + "\" width=\"570\" height=\"432\" />\r\n");
			html.Append("</div>\r\n</span>\r\n");

			return html.ToString();
		}
	}
}
