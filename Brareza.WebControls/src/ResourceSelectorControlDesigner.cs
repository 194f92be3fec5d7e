/*
 * Produces the design-time markup for the resource selector control, which is a fixed-size preview
 * image inside a div sized to the control's Height and Width. GetDesignTimeHtml builds that markup
 * first. It then writes the image to a temporary file through TempFile and replaces the resource
 * link in the img src with that file's name. An exception gives error markup, and an empty result
 * gives placeholder markup.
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
using Brareza.Profiling.CodeProfiling;


namespace Brareza.WebControls
{
    internal class ResourceSelectorControlDesigner : BrarezaDesignerBase
    {
        public override string GetDesignTimeHtml()
        {
            string _return = "";

            try
            {
                _return = GenerateControlDesignHTML();

                TempFile tf = new TempFile(ViewControl, "ResourceSelectorControlDesign.jpg");

                // The link looked up here must equal the one GenerateControlDesignHTML put into
                // the img src. If the two calls use different arguments, Replace changes nothing
                // and the resource link stays in the markup.
                _return = _return.Replace(ResourceDealer.GetResourceLink("ResourceSelectorControlDesign.jpg", "ResourceSelectorControl"), tf.FileName);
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

            ResourceSelectorControl component = (ResourceSelectorControl) Component;

            _return += "<span style=\"display:inline-block;\">\r\n";
            _return += "<div class=\"ResourceSelectorControlWithBorder\" style=\"height:";
            _return += component.Height.ToString();
            _return += ";width:";
            _return += component.Width.ToString();
            _return += ";overflow:hidden;\">\r\n";
            // The image is fixed at 838 by 142 pixels. The div's overflow:hidden clips whatever
            // exceeds the control's Height or Width, so a 400px-wide control shows only the left
            // 400 pixels.
            _return += "<img src=\"" + ResourceDealer.GetResourceLink("ResourceSelectorControlDesign.jpg", "ResourceSelectorControl") +
                       "\" width=\"838\" height=\"142\" />\r\n";
            _return += "</div>\r\n</span>\r\n";

            return _return;
        }
    }
}
