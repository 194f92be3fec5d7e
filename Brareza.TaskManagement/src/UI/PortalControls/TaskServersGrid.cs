/*
 * Lists task servers in a grid fed by TaskServersGridDataProvider, whose table supplies every
 * column named here, including the BuildText, BuildIcon and BuildTitle values it computes. Columns
 * are added after the base control builds its children. In OnPreRender, row double-clicks are tied
 * to a client function named after this control's ClientID, defined by a script block taken from
 * the resources.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using Brareza.DotNetLib;
using Brareza.NS.UI;
using Brareza.NS;
using Brareza.TaskManagement.UI.Controls;
using Brareza.TaskManagement.UI.Controls.Grid ;

namespace Brareza.TaskManagement.UI.PortalControls
{
    [System.Runtime.InteropServices.Guid("e99beb5d-b517-4735-93bd-f0b3b62f969d")]
    public class TaskServersGrid : GridBasedControl
	{
		private static readonly Brareza.NS.Utilities.BrarezaResourceManager _rm = Brareza.NS.Utilities.BrarezaResourceManager.GetResourceManager( typeof( TaskServersGrid ) );

		public TaskServersGrid()
		{
		}

		protected override IGridDataTableProvider GetDataProvider()
		{
			return new TaskServersGridDataProvider();
		}


		protected override void CreateChildControls()
		{
			base.CreateChildControls ();

			// add custom columns
			Options.AddColumn(string.Empty, "DrilldownUrl",  "{DrilldownUrl}", 5, false, true, false);
			string serverNameTemplate = string.Format( IconAndTextTemplate, "Icon", "Server Name" );
			Options.AddColumn(Resources.GetString("server"), "Server Name",  serverNameTemplate, 100 , true, false, false);
			// The placeholders in braces name row columns. BuildIcon and BuildTitle fill the
			// image, which shows a failure icon and message when the server build is incompatible.
			Options.AddColumn(Resources.GetString("build"),  "BuildText",  
				"<table cellpadding=\"0\" style=\"height:100%\" cellspacing=\"0\"><tr><td style=\"padding-right:5px;\"><img src=\"{BuildIcon}\" title=\"{BuildTitle}\"/></td><td><nobr>{BuildText}</nobr></td></tr></table>", 
				100, true, false, true);
			Options.AddColumn(Resources.GetString("computers"), "Client Count",  string.Empty, 75, true, false, false);

			Options.AddColumn(_rm.GetString( "ipAddress" ), "IPAddress", string.Empty, 120, true, false, false );
			Options.AddColumn(_rm.GetString( "domain" ), "Domain", string.Empty, 120, false, false, true );
			Options.AddColumn(_rm.GetString( "osName" ), "OSName", string.Empty, 120, false, false, true );


			Options.SortColumn = "Server Name";
			Options.SortAscending = true;

		}



		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender (e);
			// With a ClientID of "ctl00_g" the handler is "ctl00_gDrilldown". The script block
			// registered below must define a function by that name.
			Grid.ClientSideOnRowDoubleClick = string.Format( "{0}Drilldown", ClientID );
			// Using ClientID as the registration key registers the script once per grid instance.
			// The resource string is formatted with the ClientID and the client-side grid object.
			Page.ClientScript.RegisterClientScriptBlock( GetType(), ClientID, string.Format( _rm.GetString( "pagescript_nonlocalized" ), ClientID, m_gridAndToolbar.Grid.ClientSideGridObject ) );
		}
	}
}
