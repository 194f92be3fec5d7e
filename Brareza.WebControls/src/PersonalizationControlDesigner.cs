/*
 * Produces the design-time markup for the personalization control, which is a fixed-size preview
 * image inside a div sized to the control's Height and Width. GetDesignTimeHtml builds that markup
 * first. It then writes the image to a temporary file through TempFile and swaps the resource link
 * for the file name. An exception yields error markup, and an empty result yields placeholder
 * markup.
 */
using System;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Drawing.Design;
using System.Resources;
using Brareza.WebControls.Secure;
using System.Drawing.Imaging;
using Brareza.WebControls;
using WCStyle = System.Web.UI.WebControls.Style;
using System.Web.UI.WebControls.WebParts;

namespace Brareza.WebControls
{
    class PersonalizationControlDesigner : BrarezaDesignerBase
    {
        public override string GetDesignTimeHtml()
        {
            string _return = "";

            try
            {
                _return = GenerateControlDesignHTML();

                TempFile tf = new TempFile(ViewControl, "PersonalizationControlDesign.jpg");

                // The search string must match the img src written by GenerateControlDesignHTML
                // exactly. With other file or directory arguments, Replace finds nothing and the
                // resource link stays in the markup.
                _return = _return.Replace(ResourceDealer.GetResourceLink("PersonalizationControlDesign.jpg", "PersonalizationControl"), tf.FileName);
            }
            catch (Exception e)
            {
                _return = GetErrorDesignTimeHtml(e);
            }

            // Just making sure that we always render something even if we don't have it
            if (_return.Length == 0)
            {
                _return = GetEmptyDesignTimeHtml();
            }

            return _return;
        }

        private string GenerateControlDesignHTML()
        {
            string _return = "";

            PersonalizationControl component = (PersonalizationControl)Component;

            _return += "<span style=\"display:inline-block;\">\r\n";
            _return += "<div class=\"PersonalizationControlWithBorder\" style=\"height:";
            _return += component.Height.ToString();
            _return += ";width:";
            _return += component.Width.ToString();
            _return += ";overflow:hidden;\">\r\n";
            // The image is always drawn at 150 by 50 pixels. Because the div has overflow:hidden,
            // a smaller control clips it; for example, a 100px-wide control shows only the image's
            // left 100 pixels.
            _return += "<img src=\"" + ResourceDealer.GetResourceLink("PersonalizationControlDesign.jpg", "PersonalizationControl") +
                       "\" width=\"150\" height=\"50\" />\r\n";
            _return += "</div>\r\n</span>\r\n";

            return _return;
        }
    }
}
