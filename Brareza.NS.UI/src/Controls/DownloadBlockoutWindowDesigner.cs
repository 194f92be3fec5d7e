/*
 * Builds the design-time preview of a DownloadBlockoutControl as a one-cell HTML table sized to
 * the control's height. The table shows the control's ToString text and its ID, and any exception
 * during building is turned into the designer's error markup.
 */
using System;
using System.ComponentModel;
using System.Text;


using Brareza.NS.UI;
using System.Web.UI.Design;

namespace Brareza.NS.UI.Controls
{
	internal class DownloadBlockoutWindowDesigner	:
	   System.Web.UI.Design.ControlDesigner
	{
		public override string  GetDesignTimeHtml()
		{

			try
			{
				StringBuilder sh = new StringBuilder();
								
				string strControlID = "MaintenanceWindowControl";

				DownloadBlockoutControl dww = (DownloadBlockoutControl)this.Component;
				sh.Append("<table style=\"width:");
				sh.Append("100%");
				sh.Append(";height:");
				// When Height prints as an empty string, the preview falls back to a fixed 100px
				// height.
				if(dww.Height.ToString() != "")
					sh.Append(dww.Height.ToString());
				else
					sh.Append("100px");

				// The gradient filter only applies in browsers that support DirectX filters; other
				// browsers just show the black border.
				sh.Append(";filter:progid:DXImageTransform.Microsoft.Gradient(endColorstr='#9391b0', startColorstr='#f5f5fc', gradientType='0');border: 1px solid black;\"");
    
				sh.Append(" cellpadding=\"0\" cellspacing=\"0\" border=\"0\">");
				sh.Append("<tr valign=\"top\">\r\n");
				sh.Append("<td align=\"center\" style='padding: 1px;'>");
				sh.Append("<font face=\"Verdana\" size=\"-3\">");
				sh.Append("<b>");	
				sh.Append(dww.ToString());
				sh.Append("</b><br>\r\n");
				sh.Append("ID: <b>");
				// An empty ID is shown as "MaintenanceWindowControl".
				sh.Append(dww.ID == string.Empty ? strControlID : dww.ID);
				sh.Append("</b></font></td>\r\n</tr>\r\n");
				sh.Append("</table>\r\n");

				return sh.ToString();
			}
			catch(Exception exc)
			{
				return GetErrorDesignTimeHtml(exc);
			}
		}
	}
}
