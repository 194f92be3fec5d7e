using System;
using Brareza.WebControls;

namespace Brareza.WebControls
{
	/// <summary>
	/// Design-time preview that shows a static image sized to the control, since the live graph
	/// cannot render inside the editor.
	/// </summary>
	internal class StatusProgressGraphControlDesigner : BrarezaDesignerBase
	{
		#region Get Design Time Html

		public override string GetDesignTimeHtml()
		{
			string strHtmlContent = "";

			try
			{
				strHtmlContent = GenerateControlDesignHTML();

				//handling the image src: since the image will not be shown in the design area of .NET html editor,
				//we have to save the image in a temporary place on the harddrve then feed the image's path to the src attribute
				//Because the Web server control is not a generic server control designer,  
				//we have to have reference to the ViewControl, which could be found in the developer guide    
				TempFile imgFile = new TempFile(this.ViewControl, "StatusProgressGraphControlDesign.jpg");
				// The resource link emitted by GenerateControlDesignHTML is swapped for the temp
				// file path; the two calls must name the same resource and control or the replace
				// finds nothing.
				strHtmlContent = strHtmlContent.Replace(ResourceDealer.GetResourceLink("StatusProgressGraphControlDesign.jpg", "StatusProgressGraphControl"), imgFile.FileName);
			}
			catch(Exception ex)
			{
				// Any failure while building the preview shows the designer's error markup instead
				// of breaking the design surface.
				strHtmlContent = GetErrorDesignTimeHtml(ex);
			}

			if (strHtmlContent.Length == 0)
				strHtmlContent = GetEmptyDesignTimeHtml();

			return strHtmlContent;
		}

		private string GenerateControlDesignHTML()
		{
			string strControlDesignHTML = "";

			StatusProgressGraphControl thisStatusProgressGraphControl = (StatusProgressGraphControl) this.Component;
			
			strControlDesignHTML += "<span style=\"display:inline-block;\">\r\n";

			strControlDesignHTML += "<div class=\"StatusProgressGraphWithBorder\" style=\"height:";
			strControlDesignHTML += thisStatusProgressGraphControl.Height.ToString();
			strControlDesignHTML += ";width:";
			strControlDesignHTML += thisStatusProgressGraphControl.Width.ToString();
			strControlDesignHTML += ";overflow:hidden;\">\r\n";
			// The image is drawn at a fixed 402 by 32; the surrounding div takes the control's
			// Height and Width and clips any excess with overflow hidden.
			strControlDesignHTML += "<img src=\"" + ResourceDealer.GetResourceLink("StatusProgressGraphControlDesign.jpg", "StatusProgressGraphControl") + "\" width=\"402\" height=\"32\" />\r\n";
			strControlDesignHTML += "</div>\r\n";

			strControlDesignHTML += "</span>\r\n";

			return strControlDesignHTML;
		}

		#endregion
	}
}
