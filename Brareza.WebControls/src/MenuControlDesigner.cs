using System;
using System.Web;
using System.ComponentModel;
using System.Drawing.Design;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.Design;
using System.Resources;

namespace Brareza.WebControls
{
    /// <summary>
    /// This class handles the VS.NET design surface (WYSIWYG) rendering of the MenuControl.  It is used
    /// by VS.NET to render the design view of the control.  Inherits from ControlDesigner.
    /// </summary>
    internal class MenuControlDesigner : ControlDesigner
    {
        /// <summary>
        /// Returns a string of HTML that can be used by VS.NET to display a WYSIWYG rendering of the control.
        /// </summary>
        /// <returns>String containing HTML representing the control that can be used to display a WYSIWYG screenshot.</returns>
        public override string GetDesignTimeHtml()
        {
            string sReturn = "";
            try
            {
                sReturn = GenerateControlDesignHTML();

                //Replace the control image line with the FilePath and FileName of a temp file created 
                //by the TempFile class.
                TempFile tfImage = new TempFile(ViewControl, "MenuControlPopupDesign.jpg");
                // Swaps the resource link written by GenerateControlDesignHTML for a local temp
                // file path, since the design surface shows the image from the file. The link
                // string must match the one emitted exactly or nothing is replaced.
                sReturn = sReturn.Replace(ResourceDealer.GetResourceLink("MenuControlPopupDesign.jpg", "MenuControl"), tfImage.FileName);

                // Both images are swapped regardless of MenuType; only the one present in the HTML
                // actually changes.
                tfImage = new TempFile(ViewControl, "MenuControlPulldownDesign.jpg");
                sReturn = sReturn.Replace(ResourceDealer.GetResourceLink("MenuControlPulldownDesign.jpg", "MenuControl"), tfImage.FileName);

            }
            catch (Exception e)
            {
                //The base method should do this anyway, but we want to specifically catch any 
                //exceptions generated in our methods above.
                sReturn = GetErrorDesignTimeHtml(e);
            }

            // An empty result shows the designer's placeholder message instead of a blank area.
            if (sReturn.Length == 0)
            {
                //This will return a control with a message.
                sReturn = GetEmptyDesignTimeHtml();
            }

            return sReturn;
        }


        /// <summary>
        /// Generates the HTML string that will represent the control on the design surface of VS.NET.
        /// </summary>
        /// <returns>HTML to render.</returns>
        private string GenerateControlDesignHTML()
        {
            string sReturn = "";

            // Assumes the designer is only attached to a MenuControl; any other component throws
            // here and ends up in the error HTML.
            MenuControl td = (MenuControl)(this.Component);

            sReturn += "<span style=\"display:inline-block;\">\r\n";


            // Unit.ToString gives CSS-ready text such as "200px" or "50%"; an empty Unit gives an
            // empty value, so the height rule is dropped by the browser.
            sReturn += "<div class=\"MenuControlWithBorder\" style=\"height:" + td.Height.ToString() + ";";
            sReturn += "width:" + td.Width.ToString() + ";";
            sReturn += "overflow:hidden;\">\r\n";

            // AlwaysOnPage shows the horizontal pulldown preview (363x26); every other type shows
            // the vertical popup preview (165x282).
            if (td.MenuType == MenuControlType.AlwaysOnPage)
            {
                sReturn += "<img src=\"" + ResourceDealer.GetResourceLink("MenuControlPulldownDesign.jpg", "MenuControl") + "\" width=\"363\" height=\"26\" />\r\n";
            }
            else
            {
                sReturn += "<img src=\"" + ResourceDealer.GetResourceLink("MenuControlPopupDesign.jpg", "MenuControl") + "\" width=\"165\" height=\"282\" />\r\n";
            }



            sReturn += "</div>\r\n</span>\r\n";

            return sReturn;
        }

    }
}
