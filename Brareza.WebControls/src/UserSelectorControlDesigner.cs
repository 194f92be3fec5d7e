/*
 * Produces the designer preview for the user selector control: a bordered div sized from the
 * control's Height and Width, holding a fixed 908 by 147 preview image. GetDesignTimeHtml then
 * swaps that image's resource link in the markup for the name of a TempFile created from
 * ViewControl for the same image. An exception gives error HTML, and an empty result gives the
 * empty-design HTML.
 */
using System;
using System.ComponentModel;
using System.Web.UI;
using System.Web;
using System.Web.UI.WebControls;
using System.ComponentModel.Design;

/*! \addtogroup LoginControl
 *  \{
 */

namespace Brareza.WebControls
{
    internal class UserSelectorControlDesigner : BrarezaDesignerBase
    {
        public override string GetDesignTimeHtml()
        {
            string designTimeHTML = "";
            try
            {
                designTimeHTML = GenerateControlDesignHTML();
                TempFile tempFile = new TempFile(ViewControl, "UserSelectorControlDesign.jpg");
                // The replace only matches if both calls pass the same image name and control name
                // to GetResourceLink as GenerateControlDesignHTML does.
                designTimeHTML = designTimeHTML.Replace(ResourceDealer.GetResourceLink("UserSelectorControlDesign.jpg", "UserSelectorControl"),tempFile.FileName);
            }
            catch (Exception ex)
            {
                designTimeHTML = GetErrorDesignTimeHtml(ex);
            }

            // Checked after the catch as well, so it covers both an empty generated string and an
            // empty error string.
            if (designTimeHTML.Length == 0)
            {
                designTimeHTML = GetEmptyDesignTimeHtml();
            }

            return designTimeHTML;
        }

        private string GenerateControlDesignHTML()
        {                
            string designTimeHTML = "";

            UserSelectorControl control = (UserSelectorControl) Component;

            designTimeHTML += "<span style=\"display:inline-block;\">\r\n";

            designTimeHTML += "<div class=\"UserSelectorControlWithBorder\" style=\"height:";
            designTimeHTML += control.Height.ToString();
            designTimeHTML += ";width:";
            designTimeHTML += control.Width.ToString();
            // overflow:hidden clips the 908px-wide image to the control's own size; an empty Width
            // or Height writes an empty value here.
            designTimeHTML += ";overflow:hidden;\">\r\n";

            designTimeHTML += "<img src=\"" + ResourceDealer.GetResourceLink("UserSelectorControlDesign.jpg", "UserSelectorControl" )+ "\" width=\"908\" height=\"147\" />\r\n";

            designTimeHTML += "</div>\r\n";
            designTimeHTML += "</span>\r\n";

            return designTimeHTML;
        }
    }
}
