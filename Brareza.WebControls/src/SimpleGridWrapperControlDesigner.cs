using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using ComponentArt.Web.UI;
using System.ComponentModel;
using System.Drawing.Design;
using System.Drawing.Imaging;

namespace Brareza.WebControls
{
    internal class SimpleGridWrapperControlDesigner : System.Web.UI.Design.ControlDesigner
    {
        public override string GetDesignTimeHtml()
        {
            string html = "";
            try
            {
                // Only the image is swapped for a temp file here; no stylesheet link is emitted,
                // so the SimpleGridWrapperControlWithBorder class gets no styles from this markup.
                html = GenerateControlDesignHTML();

                //Create a temp file of the icon we need.
                TempFile tempFile = new TempFile(ViewControl, "SimpleGridWrapperControlDesign.jpg");

                //Do a replace of the file.
                html = html.Replace(ResourceDealer.GetResourceLink("SimpleGridWrapperControlDesign.jpg", "SimpleGridWrapperControl"), tempFile.FileName);
            }
            catch (Exception ex)
            {
                // Exceptions become error HTML so the designer keeps working.
                html = GetErrorDesignTimeHtml(ex);
            }
            // An empty result falls back to the empty design-time HTML.
            if (html.Length == 0)
            {
                html = GetEmptyDesignTimeHtml();
            }
            return html;
        }

        private string GenerateControlDesignHTML()
        {
            string html = "";

            //Get a reference to the control.
            SimpleGridWrapperControl sgwc = (SimpleGridWrapperControl)Component;

            //Add the inline-block span.
            html += "<span style=\"display:inline-block;\">\r\n";

            //Add the border and resize div.
            html += "<div class=\"SimpleGridWrapperControlWithBorder\" style=\"height:";
            // The control's Height and Width size the preview box; the 778x326 image is clipped to
            // it by overflow:hidden.
            html += sgwc.Height.ToString();
            html += ";width:";
            html += sgwc.Width.ToString();
            html += ";overflow:hidden;\">\r\n";

            //Add the image
            html += "<img src=\"" + ResourceDealer.GetResourceLink("SimpleGridWrapperControlDesign.jpg", "SimpleGridWrapperControl") + "\" width=\"778\" height=\"326\" />\r\n";

            //End the div.
            html += "</div>\r\n";

            //End the span.
            html += "</span>\r\n";

            //Return the HTML.
            return html;
        }
    }

    public class SimpleGridSessionTimeoutException : ApplicationException
    {
        /// <summary>
        /// Initializes a new instance of the class.
        /// </summary>
        public SimpleGridSessionTimeoutException() : base()
        {
        }
    }
}
