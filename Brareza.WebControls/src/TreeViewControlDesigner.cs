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
    internal class TreeViewControlDesigner : BrarezaDesignerBase
    {
        public override string GetDesignTimeHtml()
        {
            // Starts empty so that a failure inside GenerateControlDesignHTML, or an empty result,
            // still reaches the empty-HTML fallback below.
            string html = "";
            try
            {
                // The markup is built with resource links first, and those links are swapped for
                // temp file names afterwards, so the designer surface can load the image and
                // stylesheet.
                html = GenerateControlDesignHTML();

                //Create a temp file of the icon we need.
                TempFile tempFile = new TempFile(ViewControl, "TreeViewControlDesign.jpg");

                //Do a replace of the file.
                html = html.Replace(ResourceDealer.GetResourceLink("TreeViewControlDesign.jpg", "TreeViewControl"), tempFile.FileName);

                //Create a temp file of the stylesheet we need.
                tempFile = new TempFile(ViewControl, "TreeViewControl.css");

                //Do a replace of the file.
                html = html.Replace(ResourceDealer.GetResourceLink("TreeViewControl.css", "TreeViewControl"), tempFile.FileName);
            }
            catch (Exception ex)
            {
                // Any exception during generation or temp file creation is shown as designer error
                // HTML instead of breaking the design surface.
                html = GetErrorDesignTimeHtml(ex);
            }
            // Reached after success or error; an empty string falls back to the empty design-time
            // HTML.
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
            TreeViewControl sgwc = (TreeViewControl)Component;

            //Add a link to our CSS.
            html += "<link rel=\"stylesheet\" href=\"" + ResourceDealer.GetResourceLink("TreeViewControl.css", "TreeViewControl") + "\" type=\"text/css\" media=\"screen\" />\r\n";

            //Add the inline-block span.
            html += "<span style=\"display:inline-block;\">\r\n";

            //Add the border and resize div.
            html += "<div class=\"TreeViewWithBorder\" style=\"height:";
            // Height and Width go straight into the inline style, so the preview box follows the
            // size set in the designer and clips the fixed-size image through overflow:hidden.
            html += sgwc.Height.ToString();
            html += ";width:";
            html += sgwc.Width.ToString();
            html += ";overflow:hidden;\">\r\n";

            //Add the image
            html += "<img src=\"" + ResourceDealer.GetResourceLink("TreeViewControlDesign.jpg", "TreeViewControl") + "\" width=\"498\" height=\"98\" />\r\n";

            //End the div.
            html += "</div>\r\n";

            //End the span.
            html += "</span>\r\n";

            //Return the HTML.
            return html;
        }
    }
}
