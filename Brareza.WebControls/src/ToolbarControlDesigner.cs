/*
 * Builds a placeholder table for the toolbar in the designer. The table is sized from the
 * control's Width and Height and drawn with a gradient filter and a black border. It shows the
 * control's ToString text and its ID. Any exception while building it yields the designer's error
 * HTML instead.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Text;
using System.ComponentModel.Design;

/*! \addtogroup ToolbarControl
 *  \{
 */

namespace Brareza.WebControls
{
    class ToolbarControlDesigner : System.Web.UI.Design.ControlDesigner
    {
        public override string GetDesignTimeHtml()
        {
            try
            {
                StringBuilder sb = new StringBuilder();

                string defaultId = "ToolbarControl";
                ToolbarControl bar = (ToolbarControl)Component;

                sb.Append("<table style=\"width:");

                // Unit.ToString gives an empty string for an empty Unit, so an unset Width falls
                // back to 100px; a Width of 300px writes width:300px.
                if (bar.Width.ToString() != "")
                    sb.Append(bar.Width.ToString());
                else
                    sb.Append("100px");
                sb.Append(";height:");

                if (bar.Height.ToString() != "")
                    sb.Append(bar.Height.ToString());
                else
                    sb.Append("100px");
                sb.Append(";filter:progid:DXImageTransform.Microsoft.Gradient(endColorstr='#9391b0', startColorstr='#f5f5fc', gradientType='0');border: 1px solid black;\"");
                sb.Append(" cellpadding=\"0\" cellspacing=\"0\" border=\"0\">");
                sb.Append("<tr valign=\"top\">\r\n");

                sb.Append("<td align=\"center\" style='padding: 1px;'>");
                sb.Append("<font face=\"Verdana\" size=\"-3\">");
                sb.Append("<b>");
                sb.Append(bar.ToString());
                sb.Append("</b><br>\r\n");
                sb.Append("ID: <b>");
                // Only an empty ID is replaced by the default label; a null ID makes Append add
                // nothing, leaving "ID:" with no value.
                sb.Append(bar.ID == string.Empty ? defaultId : bar.ID);
                sb.Append("</b></font></td>\r\n</tr>\r\n</table>\r\n");

                return sb.ToString();
            }
            catch (Exception ex)
            {
                return GetErrorDesignTimeHtml(ex);
            }
        }
    }
}
