using System;
using System.ComponentModel;
using System.Web.UI;

namespace Brareza.WebControls
{
	/// <summary>
	/// This class is the designer for the ComputerSelectorControl. It renders the design-time html in a span.
	/// </summary>
	internal class ResourceTargetSelectorControlDesigner : BrarezaDesignerBase 
	{
		/// <summary>
		/// This Method returns the design-time html.
		/// </summary>
		/// <returns>Design-time html.</returns>
		public override string GetDesignTimeHtml ()
		{
            string html = "";

            try
            {
                // generate the design html
                html = GenerateControlDesignHTML();
                
                // save the Screen Shot image out to a temp folder with proper path and filename
                TempFile outFile = new TempFile(ViewControl, "ComputerSelectorControlDesign.jpg");
                
                // Replace the image source with the temp file output
                    html = html.Replace(ResourceDealer.GetResourceLink("ComputerSelectorControlDesign.jpg", "ComputerSelectorControl"), outFile.FileName);
             }
                catch (Exception e)
            {
                html = this.GetErrorDesignTimeHtml(e); 
             }
                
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
			ComputerSelectorControl selectorControl = (ComputerSelectorControl)Component;

            returnString += "<span style=\"display:inline-block;\">\r\n";
                returnString += "<div class=\"ComputerSelectorControlWithBorder\" style=\"height:";
            returnString += selectorControl.Height.ToString();
                returnString += ";width:";
            returnString += selectorControl.Width.ToString(); 
                returnString += ";overflow:hidden;\">\r\n";
                // The image size is fixed at 895x164; the wrapping div is sized to the control
                // with overflow hidden, so a smaller control crops the image.
                returnString += "<img src=\"" +
                        ResourceDealer.GetResourceLink("ComputerSelectorControlDesign.jpg", "ComputerSelectorControl") + "\" width=\"895\" height=\"164\" />\r\n";
                returnString += "</div>\r\n</span>\r\n";

            return returnString;				
		}

    }
}
