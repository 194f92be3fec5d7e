/*
 * Builds the HTML the designer shows for a dialog title control. GenerateControlDesignHTML renders
 * the control into a string, prefixed by a stylesheet link. GetDesignTimeHtml then swaps each
 * resource link in that string for the FileName of a TempFile built for the same resource. Any
 * exception yields the base error HTML instead, and an empty result yields the base empty HTML.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.IO;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.Design;
using System.Web.UI.WebControls;

namespace Brareza.WebControls
{
    internal class DialogTitleControlDesigner : BrarezaDesignerBase
    {
        public override string GetDesignTimeHtml()
        {
            string html = "";
            try
            {
                html = GenerateControlDesignHTML();

                // Map the resources to temporaty files so they show up.
                TempFile tf = new TempFile(ViewControl, "DialogTitleControl.css");
                // This matches the link GenerateControlDesignHTML writes, because both build it
                // from the same resource name and folder.
                html = html.Replace(ResourceDealer.GetResourceLink("DialogTitleControl.css", "DialogTitleControl"), tf.FileName);

                tf = new TempFile(ViewControl, "yellowBottom.gif");
                html = html.Replace("awc.axd?d=DialogTitleControl&amp;&amp;r=yellowBottom.gif", tf.FileName);

                tf = new TempFile("Brareza.WebControls.Common", "BrarezaLogo.jpg");
                html = html.Replace(ResourceDealer.GetResourceLink("BrarezaLogo.jpg", "Common"), tf.FileName);

            }

            catch (Exception e)
            {
                // The error markup replaces any partly substituted HTML. Unless it is empty, the
                // length check below leaves it in place.
                html = GetErrorDesignTimeHtml(e);
            }

            if (html.Length == 0)
            {
                html = GetEmptyDesignTimeHtml();
            }

            return html;
        }

        private string GenerateControlDesignHTML()
        {
            string html = "";

            // Register the external resources
            html = "<link href=\""
                + ResourceDealer.GetResourceLink("DialogTitleControl.css", "DialogTitleControl")
                + "\" type=\"text/css\" rel=\"stylesheet\" />\r\n";
 
            DialogTitleControl ctl = (DialogTitleControl)Component;
            StringBuilder htmlBuilder = new StringBuilder();
            StringWriter sw = new StringWriter(htmlBuilder);
            HtmlTextWriter writer = new HtmlTextWriter(sw);

            // This clears the child controls of the component the designer is attached to, not a
            // copy, before it renders.
            ctl.Controls.Clear();
            ctl.RenderControl(writer);

            // The rendered markup goes after the link tag, so the stylesheet href is the first
            // resource link in the result.
            html += htmlBuilder.ToString();              
  
            return html;
        }
    }
}
