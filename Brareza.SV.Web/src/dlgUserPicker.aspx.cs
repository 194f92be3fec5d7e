/*
 * A dialog page whose Load binds query-string values into the public fields marked
 * CommandLineArgument. If any required one is absent, it throws a localized exception.
 */
using System;
using System.Data;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;


using System.Text;

using Brareza.SV.Tasks;
using Brareza.SV.Resources;
using Brareza.SV.Engine;

using Brareza.NS.Exceptions;
using Brareza.SV.Converters;

namespace Brareza.SV.Web
{
	/// <summary>
	/// Summary description for dlgUserPicker.
	/// </summary>
	public class dlgUserPicker : System.Web.UI.Page
	{
		private void Page_Load(object sender, System.EventArgs e)
		{
			// Parse Commandline args...
			CommandLineParser argParser = new CommandLineParser(Request.QueryString);

			// This fills ItemGuid from the query string using GuidConverter.
			argParser.LoadObjectFromCommandLine( this);

			if (argParser.IsAnyRequiredArgumentMissing())
				throw new BrireRenException(m_resMgr.GetString("ERR_ParamsMissing"));
			}

		#region Web Form Designer generated code
		protected override void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}

		private void InitializeComponent()
		{    
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

		#region Variables
		/// <summary>
		/// The field initializer runs at construction, so the resource manager is ready before
		/// Page_Load needs it for the error text.
		/// </summary>
		protected ResourceManagerEx m_resMgr = new ResourceManagerEx( typeof( dlgUserPicker));

		// arguments read from the query string
		[CommandLineArgument(typeof(GuidConverter), Required=true)]
		public Guid       ItemGuid = Guid.Empty;

		protected System.Web.UI.HtmlControls.HtmlInputHidden txtHidden;
		#endregion
	}
}
