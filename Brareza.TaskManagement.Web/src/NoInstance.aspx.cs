/*
 * Shows one status message picked by query values: msgId chooses the resource key and msgType the
 * status type, defaulting to Information. Optional flags add a start-now notice and show a footer
 * whose Close button calls noiClose().
 */
#region Using declarations

using System;
using System.Text;
using System.Web.UI.HtmlControls;

using Brareza.Diagnostics.Utility;
using Brareza.TaskManagement.UI;
using Brareza.WebControls;

#endregion

namespace Brareza.TaskManagement.Web
{
	public class NoInstance : System.Web.UI.Page
	{
		protected HtmlForm m_mainForm;
		protected StatusPanelControl m_statusPanel;
		protected HtmlGenericControl footer;
		protected PageConfirmationControl m_pageConfirmation;

		private string MsgId
		{
			get { return StringOps.Choose( Request["msgId"], "instanceOnlySummary" ); }
		}

		//-------------------------------------------------------------------
		private StatusType MsgType
		{
			get
			{
				string param = Request["msgType"];
				StatusType parsed;

				// Parsing ignores case, so "critical" gives Critical, while an empty or unparsable
				// value such as "bogus" gives Information.
				return string.IsNullOrEmpty( param ) || !Enum.TryParse<StatusType>( param, true, out parsed )
					? StatusType.Information
					: parsed;
			}
		}

        //------------------------------------------------------------------------------
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                m_statusPanel.AddMessage(Resources.GetString(MsgId), MsgType);
                if (Request.QueryString["startNow"] != null)
                    m_statusPanel.AddMessage(Resources.GetString("startNowScheduleNotSupported"), StatusType.Information);

                if (BoolOps.Str2Bool(Request.QueryString["showButtons"], false))
                {
                    // The footer and its close handler are set only when showButtons parses as
                    // true.
                    footer.Style["display"] = "block";
                    m_pageConfirmation.ButtonClose.ClientSideOnClick = "noiClose()";
                }
            }
            catch (Exception exc)
            {
                // Any failure, such as a failed resource lookup, is shown in the panel as a
                // Critical message.
                m_statusPanel.AddMessage(exc.Message, StatusType.Critical);
            }
        }

    }
}
