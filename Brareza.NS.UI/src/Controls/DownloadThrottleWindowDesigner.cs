/*
 * Builds a static HTML placeholder for the download throttle control in the page designer: a
 * bordered gradient table showing the control's ToString text and its ID. If anything fails while
 * building it, the designer's standard error HTML for that exception is returned instead.
 */
using System;
using System.Text;
using System.Web.UI;
using System.Web.UI.Design;
using ComponentArt.Web.UI;
using Brareza.Resource;

namespace Brareza.NS.UI.Controls
{
	/// <summary>
	/// This class is intended as a custom DesignerControl for the 
	/// DownloadThrottleControl controller class.
	/// </summary>
	class DownloadThrottleWindowDesigner : ControlDesigner
	{
		#region Public Methods
		/// <summary>
		/// Gets the design time HTML code.
		/// </summary>
		/// <returns>The design time HTML code.</returns>
		public override string GetDesignTimeHtml()
		{
			string retHtml;
			// The whole build is guarded. For example, if Component is not a
			// DownloadThrottleControl, the cast throws and the catch turns that into error markup
			// instead of letting it reach the designer.
			try
			{
                StringBuilder sb = new StringBuilder();
				const string strDefaultControlID = "MaintenanceWindowControl";
				DownloadThrottleControl tmpDownloadThrottleControl = (DownloadThrottleControl)this.Component;

				sb.Append("<table style=\"width:");
				sb.Append("100%");
				sb.Append(";height:");

				// When Height's text form is empty, a fixed 100px height is used instead.
				if (tmpDownloadThrottleControl.Height.ToString() != "")
					sb.Append(tmpDownloadThrottleControl.Height.ToString());
				else
					sb.Append("100px");
				// The closing double quote in this literal ends the style attribute that was
				// opened with the width.
				sb.Append(@";filter:progid:DXImageTransform.Microsoft.Gradient(endColorstr='#9391b0', startColorstr='#f5f5fc', gradientType='0');border: 1px solid black;""");
				sb.Append(" cellpadding=\"0\" cellspacing=\"0\" border=\"0\">");
				sb.Append("<tr valign=\"top\">\r\n");
				sb.Append(@"<td align=""center"" style='padding: 1px;'>");
				sb.Append("<font face=\"Verdana\" size=\"-3\">");
				sb.Append("<b>");
				sb.Append(tmpDownloadThrottleControl.ToString());
				sb.Append("</b><br>\r\n");
				sb.Append("ID: <b>");
				// An empty ID is shown as the fixed default name, so the placeholder never shows a
				// blank ID.
				sb.Append(tmpDownloadThrottleControl.ID == string.Empty ? strDefaultControlID : tmpDownloadThrottleControl.ID);
				sb.Append("</b>");
				sb.Append("</font>");
				sb.Append("</td>\r\n");
				sb.Append("</tr>\r\n");
				sb.Append("</table>\r\n");
				retHtml = sb.ToString();
			}
			catch (Exception x)
			{
				retHtml = GetErrorDesignTimeHtml(x);
			}
			return retHtml;
		}
		#endregion
	}
}
