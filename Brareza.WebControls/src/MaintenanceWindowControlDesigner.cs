/*
 * Builds the design-time preview for MaintenanceWindowControl as a full-width bordered gradient
 * table showing the control's text and ID, or falls back to the designer's error markup.
 */
using System.Text;
using System;
using System.Web.UI.Design;
using System.ComponentModel;
using System.Web.UI;

namespace Brareza.WebControls
{
	internal class MaintenanceWindowControlDesigner : ControlDesigner
	{
  		public override String GetDesignTimeHtml()
		{
			String rString;

			try
			{
  				StringBuilder sb = new StringBuilder();
				const string cControlName = "MaintenanceWindowControl";

				MaintenanceWindowControl myItem = ((MaintenanceWindowControl)this.Component);

                sb.Append("<table style=\"width:");
				sb.Append("100%");
				sb.Append(";height:");
				// An empty height string falls back to a fixed 100px so the preview keeps a
				// visible height.
				if (myItem.Height.ToString() != "")
					sb.Append(myItem.Height.ToString()); 
				else
					sb.Append("100px");
				sb.Append(";filter:progid:DXImageTransform.Microsoft.Gradient(endColorstr='#9391b0', startColorstr='#f5f5fc', gradientType='0');");
				sb.Append("border: 1px solid black;\"");
				sb.Append(" cellpadding=\"0\" cellspacing=\"0\" border=\"0\">");
				sb.Append("<tr valign=\"top\">\r\n");
				sb.Append("<td align=\"center\" style='padding: 1px;'>");
				sb.Append("<font face=\"Verdana\" size=\"-3\">");
				sb.Append("<b>");
				sb.Append(myItem.ToString());
				sb.Append("</b><br>\r\n");
				sb.Append("ID: <b>");
				// When no ID has been assigned, the control name is shown instead.
				sb.Append((myItem.ID == String.Empty) ? cControlName : myItem.ID);
				sb.Append("</b></font></td>\r\n</tr>\r\n</table>\r\n");
				

				rString = sb.ToString();
  			}
			catch (Exception exc)
			{
  				// Any exception while building, including a failed cast of the component, becomes
  				// error markup instead of propagating.
  				rString = GetErrorDesignTimeHtml(exc);
			}

			return rString;
		}
	}
}
