/*
 * Shows the page that TokenView redirects to when the user lacks the needed privilege, filling its
 * two labels with localized messages.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

namespace Brareza.TaskManagement.Web
{
    public class UnauthorizedAccess : System.Web.UI.Page
    {
        #region Page Controls

        protected HtmlForm form1;
        protected Label messageText;
        protected Label messageContact;

        #endregion Page Controls

		#region Protected Methods
		
		protected void Page_Load(object sender, EventArgs e)
        {
            // The texts are set on every request, postbacks included, because nothing checks
            // IsPostBack.
            messageText.Text = Resources.GetString("insufficientRights");
            messageContact.Text = Resources.GetString("contactNetAdmin");
        }

        #endregion Protected Methods
    }
}
