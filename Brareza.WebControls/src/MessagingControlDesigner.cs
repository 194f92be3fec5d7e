using System;
using System.Web;
using System.Xml.Serialization;
using System.Text;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing.Design;
using System.Web.UI;
using System.Web.UI.Design;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

namespace Brareza.WebControls
{
	/// <summary>
	/// Renders a static preview box for MessagingControl in the page editor; it does not go through
	/// BrarezaDesignerBase, so opening it never registers the handler.
	/// </summary>
	internal class MessagingControlDesigner : System.Web.UI.Design.ControlDesigner
	{
		public override string GetDesignTimeHtml()
		{
			string designTimeHtml;

			try
			{
				StringBuilder builderHTML = new StringBuilder();
				string strDefaultED = "MessagingControl";
				MessagingControl ctlMess = (MessagingControl)Component;

				//build design HTML
				builderHTML.Append("<table style=\"width:");
				// Falls back to 100px for each dimension when the unit's string form is empty.
				if (ctlMess.Width.ToString() != "")
					builderHTML.Append(ctlMess.Width.ToString());
				else
					builderHTML.Append("100px");
				builderHTML.Append(";height:");
				if (ctlMess.Height.ToString() != "")
					builderHTML.Append(ctlMess.Height.ToString());
				else
					builderHTML.Append("100px");
				builderHTML.Append(";filter:progid:DXImageTransform.Microsoft.Gradient(endColorstr='#9391b0', startColorstr='#f5f5fc', gradientType='0');border: 1px solid black;\"");
				builderHTML.Append(" cellpadding=\"0\" cellspacing=\"0\" border=\"0\">");
				builderHTML.Append("<tr valign=\"top\">\r\n");
				builderHTML.Append("<td align=\"center\" style='padding: 1px;'>");
				builderHTML.Append("<font face=\"Verdana\" size=\"-3\">");
				builderHTML.Append("<b>");
				// The control's own ToString() text is the bold title line.
				builderHTML.Append(ctlMess.ToString());
				builderHTML.Append("</b><br>\r\n");
				builderHTML.Append("ID: <b>");
				// Shows the default name only when the ID is exactly empty; a null ID is appended
				// as nothing.
				builderHTML.Append((ctlMess.ID == string.Empty)? strDefaultED : ctlMess.ID);
				builderHTML.Append("</b></font></td>\r\n</tr>\r\n</table>\r\n");
				//end design HTML

				designTimeHtml = builderHTML.ToString();
			}
			catch (Exception ex)
			{
				//Error creating the design HTML, show an error.
				designTimeHtml = this.GetErrorDesignTimeHtml(ex);
			}

			// On any failure the caller receives the standard error placeholder instead of an
			// exception.
			return designTimeHtml;
		}
	}
}
