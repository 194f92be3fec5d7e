/*
 * Shows a toolbar with a task server drop-down and a refresh button, and a placeholder holding one
 * ClientTaskServerStatusControl for the chosen server. CreateChildControls fills the list,
 * preselects the server named by the TaskServerGuid query value, and builds the status control for
 * the current selection. A selection change swaps the status control for one built for the new
 * GUID. OnPreRender then points the refresh button at that status control's client refresh
 * function, so m_statusControl always holds the control for the current selection.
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
using Brareza.TaskManagement.Common;
using Brareza.TaskManagement.Data;
using Brareza.TaskManagement.UI.Controls;
using Brareza.TaskManagement.UI.Controls.Grid;
using Brareza.WebControls;
using Brareza.NS.Security ;
using Brareza.TaskManagement.UI.TaskControls;
using Brareza.TaskManagement.ClientTask.SiteServer.UI;

namespace Brareza.TaskManagement.UI.PortalControls
{
    [System.Runtime.InteropServices.Guid("c4fba577-28d6-46d4-a96a-2b3641a1ffbc")]
	public class TaskServerDetailsControl : Panel, INamingContainer
	{
		protected ClientTaskServerStatusControl			m_statusControl;

		/// <summary>
		/// EnsureChildControls runs first so that m_statusControl has been created before its grid
		/// is read.
		/// </summary>
		public virtual BrarezaGridControl Grid
		{
			get { EnsureChildControls() ; return m_statusControl.Grid ; }
		}

		/// <summary>
		/// The query string is read again on each access. A missing value gives Guid.Empty, and a
		/// value that is not a valid GUID makes the Guid constructor throw.
		/// </summary>
		protected virtual Guid TaskServerGuid
		{
			get 
			{
				Guid taskServerGuid = Guid.Empty ;
				string serverGuid = Page.Request.QueryString[ "TaskServerGuid" ] ;

				if(serverGuid != null)
				{
					taskServerGuid = new Guid(serverGuid) ;
				}

				return taskServerGuid ;
			}
		}


		protected Label									m_labelTaskServers = new Label();
		protected DropDownList							m_dropTaskServers = new DropDownList() ;
		protected ToolbarButtonControl					m_buttonRefresh = new ToolbarButtonControl() ;
		protected ToolbarControl						m_toolbar = new ToolbarControl() ;
		protected PlaceHolder							m_placeStatusControl = new PlaceHolder() ;


		protected override void CreateChildControls()
		{
			base.CreateChildControls ();

			m_toolbar.ID = "m_t" ;
			Controls.Add( m_toolbar ) ;

			m_placeStatusControl.ID = "m_ph" ;
			Controls.Add( m_placeStatusControl )  ;

			m_buttonRefresh.ID = "refresh" ;
			m_buttonRefresh.Text = Resources.GetString( "refresh" ) ;
			m_buttonRefresh.LeftIconUrl = "/Brareza/NS/Images/icn20Refresh.gif" ;
			m_toolbar.ToolbarButtons.Add(m_buttonRefresh);

            m_labelTaskServers.ID = "m_lts";
			m_toolbar.MiddleControls.Add(m_labelTaskServers) ;
            m_labelTaskServers.CssClass = "BrarezaTMLabelSmall";

            m_dropTaskServers.ID = "m_dropTSG";
			m_toolbar.MiddleControls.Add(m_dropTaskServers) ;
			m_dropTaskServers.CssClass = "BrarezaTMLabelSmall";

			// The list is built only while it has no items, so items already present are kept
			// rather than rebuilt.
			if(m_dropTaskServers.Items.Count == 0)
			{
				BuildTaskServersList() ;
			}

			// After BuildTaskServersList the list holds at least the "all task servers" entry, so
			// this branch runs whenever the list was built here.
			if(m_dropTaskServers.Items.Count != 0)
			{
				CreateTaskServerStatusControl(new Guid(m_dropTaskServers.SelectedValue)) ;
				
			}

			m_dropTaskServers.AutoPostBack = true ;
            m_dropTaskServers.SelectedIndexChanged += new System.EventHandler(m_dropTaskServers_SelectedIndexChanged);
		}


		/// <summary>
		/// The old status control is removed before the new one is added, so the placeholder holds
		/// one status control at a time.
		/// </summary>
		protected virtual void m_dropTaskServers_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			m_placeStatusControl.Controls.Clear() ;
			CreateTaskServerStatusControl(new Guid(m_dropTaskServers.SelectedValue)) ;
		}

		protected virtual void CreateTaskServerStatusControl(Guid selectedServerGuid)
		{
			m_statusControl = new ClientTaskServerStatusControl(selectedServerGuid) ;
            // Because the ID comes from the server GUID, each server's status control gets a
            // distinct ID.
            m_statusControl.ID = string.Format("m_sc{0}", GetIDFromGuid(selectedServerGuid));
			m_placeStatusControl.Controls.Add(m_statusControl) ;
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad (e);

			EnsureChildControls() ;
            // The five non-breaking spaces put a gap between the toolbar buttons and the label
            // text.
            m_labelTaskServers.Text = string.Format("&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;{0}", Resources.GetString("selectTaskServer"));
		}


        protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender (e);
			m_statusControl.TaskServiceComputerGrid.GridAndToolbar.DropGroupBy.Width = 150 ;
			// The button's client-side click becomes a call to the summary control's refresh
			// function, for example "refreshSummary()".
			if ( m_statusControl != null )
			{
				m_buttonRefresh.ClientSideOnClick = m_statusControl.SummaryControl.RefreshControlFunctionName + "()" ;
			}

		}

	
		/// <summary>
		/// The first entry pairs the "all task servers" text with Guid.Empty. Each server row then
		/// adds its name and GUID, and the row whose GUID equals the query value becomes selected.
		/// With no match, the selection stays on the first entry.
		/// </summary>
		protected virtual void BuildTaskServersList()
		{
			m_dropTaskServers.Items.Clear() ;

            m_dropTaskServers.Items.Add(new ListItem(Resources.GetString("allTaskServers"),Guid.Empty.ToString()));

			DataTable tsg = TaskInformationAccess.GetTaskServersSummary();

			foreach(DataRow row in tsg.Rows)
			{
				Guid selectedServerGuid = new Guid(row["ResourceGuid"].ToString());
				m_dropTaskServers.Items.Add(new ListItem(row["Server Name"].ToString(),selectedServerGuid.ToString()));

				if(TaskServerGuid == selectedServerGuid)
				{
					// The entry just added is the last one, so Count - 1 is its index.
					m_dropTaskServers.SelectedIndex = m_dropTaskServers.Items.Count - 1 ;
				}
			}
		}

		/// <summary>
		/// Hyphens are not allowed in control IDs, so they become underscores; "1234abcd-00aa-..."
		/// turns into "1234abcd_00aa_...".
		/// </summary>
		protected virtual string GetIDFromGuid(Guid g)
		{
			return g.ToString().Replace('-', '_');
		}


		public TaskServerDetailsControl()
		{
		}
	}
}
