using System;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Security.Principal;
using Brareza.NS.Security;
using Brareza.NS.ItemManagement;
using Brareza.NS.Exceptions;
using Brareza.NS.Logging;
using Brareza.NS.UI.Controls;
using Brareza.SV.Utilities;
using Brareza.SV.Resources;
using Brareza.SV.Constants;
using Brareza.SV.Engine;

namespace Brareza.SV.Web.Portal
{
	/// <summary>
	/// Dialog page that takes a required ItemGuid from the query string.
	/// </summary>
	public class dlgSecurityDescriptor : System.Web.UI.Page
	{
		protected ResourceManagerEx m_resMgr = new ResourceManagerEx(typeof(dlgSecurityDescriptor));
		protected System.Web.UI.HtmlControls.HtmlInputHidden txtHidden;

		[CommandLineArgument(typeof(Brareza.SV.Converters.GuidConverter), Required=true)]
		public Guid ItemGuid = Guid.Empty;

		private void Page_Load(object sender, System.EventArgs e)
		{
			CommandLineParser parser = new CommandLineParser(Request.QueryString);
			// Query string values are bound onto public fields marked with CommandLineArgument,
			// here ItemGuid.
			parser.LoadObjectFromCommandLine(this);	

			// Without ItemGuid the field would stay Guid.Empty, so the request is refused with a
			// localised error instead.
			if (parser.IsAnyRequiredArgumentMissing())
				throw new BrireRenException(m_resMgr.GetString("ERR_ParamsMissing"));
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
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion
	}
}
