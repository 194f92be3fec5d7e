using System;
using System.ComponentModel;
using System.Web.UI;

namespace Brareza.WebControls
{
	/// <summary>
	/// This class is the designer for the CustomDropDownControl. It renders the design-time html in a span.
	/// </summary>
	internal class CustomDropDownControlDesigner : BrarezaDesignerBase // This class is responsible for generating the design time HTML.
	{

		/// <summary>
		/// This method will return the design-time html, showing a preview image of the control.
		/// </summary>
		/// <returns>design time html</returns>
		public override string GetDesignTimeHtml ()
		{
            string html = "";

            try
            {
                // generate the design html
                html = GenerateControlDesignHTML();
                
                // save the Screen Shot image out to a temp folder with proper path and filename
                TempFile outFile = new TempFile(ViewControl, "CustomDropDownControlDesign.jpg");
                
                // Replace the image source with the temp file output
                html = html.Replace(ResourceDealer.GetResourceLink("CustomDropDownControlDesign.jpg", "CustomDropDownControl"), outFile.FileName);
             }
                catch (Exception e)
            {
                html = this.GetErrorDesignTimeHtml(e); 
            }
                
		    // An empty result falls back to the empty-control preview.
		    if (html.Length == 0)
                html = GetEmptyDesignTimeHtml();

            return html;
		}

		/// <summary>
		/// Private method that actually builds the design-time html.
		/// </summary>
		/// <returns>Design-time html.</returns>
		private string GenerateControlDesignHTML () 
		{
			string returnString = "";
			
			// Get the Component so we can refrence certain properties of it.
			CustomDropDownControl dropDown = (CustomDropDownControl)Component;

            returnString += "<span style=\"display:inline-block;\">\r\n";
            returnString += "<div class=\"CustomDropDownControlWithBorder\" style=\"height:";
            returnString += dropDown.Height.ToString();
            returnString += ";width:";
            returnString += dropDown.Width.ToString();
            returnString += ";overflow:hidden;\">\r\n";
            // The preview image is fixed at 200x19, while the outer div takes the control's Height
            // and Width and hides any overflow.
            returnString += "<img src=\"" + ResourceDealer.GetResourceLink("CustomDropDownControlDesign.jpg", "CustomDropDownControl") +
                            "\" width=\"200\" height=\"19\" />\r\n";
            returnString += "</div>\r\n</span>\r\n";

            return returnString;				
		}
	}
}
