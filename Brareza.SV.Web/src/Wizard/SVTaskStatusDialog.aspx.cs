using System;
using System.ComponentModel;
using System.Data;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Resources;
using Brareza.SV.Resources;

namespace Brareza.SV.Web.Wizard
{
	/// <summary>
	/// Hosts the status view in a dialog; it only passes the TaskGuid through and sets localized
	/// banner and close button text.
	/// </summary>
	public class SVTaskStatusDialog : System.Web.UI.Page
	{
        protected System.Web.UI.WebControls.Label lblBanner;
        protected Brareza.NS.UI.Controls.AutoResizeHtmlInput btnClose;
        protected System.Web.UI.HtmlControls.HtmlInputHidden tbTaskGuid;
        protected ResourceManagerEx resMgrSVTaskStatusDialog = new ResourceManagerEx(typeof(SVTaskStatusDialog));

        private void Page_Load(object sender, System.EventArgs e)
        {

            if(Request.Params["TaskGuid"]!=null)
            {
                // Kept in a hidden field so client script can pass the task GUID to the hosted
                // details page.
                tbTaskGuid.Value = Request.Params["TaskGuid"].ToString();
            }
        }

		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
            this.Load += new System.EventHandler(this.Page_Load);
            this.Init += new System.EventHandler(this.Page_Init);

		}
		#endregion

        private void Page_Init(object sender, EventArgs e)
        {
            // Set in Init rather than Load so the text is applied before any control state is
            // handled on every request.
            lblBanner.Text = (string)resMgrSVTaskStatusDialog.GetString("lblBanner");
            btnClose.Value = resMgrSVTaskStatusDialog.GetString("Close");

        }


	}
}
