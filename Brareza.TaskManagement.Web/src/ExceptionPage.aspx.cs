/*
 * Shows one error in the status panel: the CustomMessage query string value if present, otherwise
 * a generic localized unexpected-error text.
 */
using System;
using System.Web;

using Brareza.WebControls;

namespace Brareza.TaskManagement.Web
{
	public class ExceptionPage : System.Web.UI.Page
	{

		protected void Page_Load(object sender, System.EventArgs e)
		{
            if(Request.QueryString["CustomMessage"] != null)
            {
                m_statusPanel.AddMessage(Request.QueryString["CustomMessage"], StatusType.Error);
            }
            else
            {
                m_statusPanel.AddMessage(Resources.GetString("unexpectedErrorOnPage"), StatusType.Error);
            }
		}

        protected System.Web.UI.HtmlControls.HtmlForm form1;
        protected Brareza.WebControls.StatusPanelControl m_statusPanel;
    }
}
