using System;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Resources;
using Brareza.NS.Logging;
using Brareza.NS.Utilities;
using Brareza.TaskManagement.UI.Controls;
using Brareza.TaskManagement.UI.Controls.Grid;
using Brareza.DotNetLib;
using Brareza.DotNetLib.Logging;
using Brareza.TaskManagement.Data;
using Brareza.Profiling.CodeProfiling;

namespace Brareza.TaskManagement.UI.Controls
{
	/// <summary>
	/// Grid showing the version history of a task.
	/// </summary>
	[System.Runtime.InteropServices.Guid( "f77af391-19ea-46df-b425-bc89711edf6f" )]
	public class VersionsGrid:GridBasedControl
	{
		private System.Guid m_taskItemGuid = Guid.Empty;

		public Guid TaskItemGuid
		{
			get { return m_taskItemGuid; }
			set { m_taskItemGuid = value; }
		}

		/// <summary>
		/// Building up view version javascript function based on
		/// information contained in this object
		/// </summary>
		protected string ViewVersionFunction 
		{ 
			// Prefixing with ClientID keeps the function name unique when several grids share a
			// page.
			get { return string.Format( "{0}ExecShowVersion", ClientID ); } 
		}


		/// <summary>
		/// Public constructor
		/// </summary>
		public VersionsGrid( System.Guid TaskItemGuid )
		{
			m_taskItemGuid = TaskItemGuid;
		}

		public VersionsGrid(  )
		{
		}

		/// <summary>
		/// Raised when the server control is initialized.
		/// </summary>
		protected override void OnInit( EventArgs e )
		{
			base.OnInit( e );

			// The handler is named for another grid but only registers this grid's client script
			// before rendering.
			PreRender += new EventHandler( MostRecentlyUsedGrid_PreRender );
		}

		/// <summary>
		/// Gets the data provider for the grid.
		/// </summary>
		/// <returns>An IGridDataTableProvider.</returns>
		protected override IGridDataTableProvider GetDataProvider()
		{
			VersionsGridProvider provider = new VersionsGridProvider( m_taskItemGuid );
			return provider;
		}

		/// <summary>
		/// Creates the child controls.
		/// </summary>
		protected override void CreateChildControls()
		{
			base.CreateChildControls();

			// Column order and widths fix the grid layout; the three flags after each width are
			// passed straight to AddColumn.
			Options.AddColumn( 
				Resources.GetString("versionHistoryVersion"), 
				"Version", string.Empty, 50, true, true, false );
			Options.AddColumn( 
				string.Empty, 
				"VersionGuid", "{VersionGuid}", 180, false, true, false );
			Options.AddColumn( 
				Resources.GetString("name"), 
				"Name", "{Name}", 120, false, true, false );
			Options.AddColumn( 
				Resources.GetString("versionHistModifiedBy"), 
				"ModifiedBy", string.Empty, 150, true, false, true );
			Options.AddColumn( 
				Resources.GetString("versionHistModifiedDate"), 
				"ModifiedDate", string.Empty, 150, true, true, false );
			
			// Newest version first: sorting descending on Version puts the highest number at the
			// top.
			Options.SortColumn = "Version";
			Options.SortAscending = false;

			// The version history is read-only, so the toolbar keeps no buttons.
			Toolbar.ToolbarButtons.Clear();

			// A single click and a double click both open the version, through the client function
			// named after ClientID.
			this.Grid.ClientSideOnRowDoubleClick = ViewVersionFunction;
			this.Grid.ClientSideOnRowClick = ViewVersionFunction;
		}

		/// <summary>
		/// Handles when the MostRecentlyUsedGrid pre-renders.
		/// </summary>
		private void MostRecentlyUsedGrid_PreRender( object sender, EventArgs e )
		{
			// Script blocks are registered only on a full page load; a callback has no page to
			// receive them.
			if( !Page.IsCallback )
			{
				// The query string is carried over with "PageInstance" renamed to "no", and the
				// version guid is appended on the client after "versionGuid=".
				Page.ClientScript.RegisterClientScriptBlock( GetType(), "pageScript" + ClientID, 
					String.Format( _rm.GetString( "VersionsGrid_nonlocalized" ),
					ClientID, Grid.ClientSideGridObject, 
					HttpUtility.JavaScriptStringEncode( "TaskVersionView.aspx?" + Page.Request.QueryString.ToString().Replace( "PageInstance", "no" ) + "&History=1&versionGuid=" ) ) );
			}
		}

		/// <summary>The resource manager for this class</summary>
		private static readonly BrarezaResourceManager _rm = BrarezaResourceManager.GetResourceManager( typeof(VersionsGrid) );
	}

  /// <summary>
	/// Grid provider class for the VersionsGrid control.
	/// </summary>
	public class VersionsGridProvider : IGridDataTableProvider
	{
		/// <summary>
		/// Loads the initial datatable.
		/// </summary>
		/// <param name="options">Options describing the current view of the data.</param>
		/// <param name="request">Current http request.</param>
		/// <returns>The initial DataTable.</returns>
        public virtual DataTable LoadData( BrarezaGridControlOptions options, HttpRequest request )
		{
			// The profiler may be null when profiling is off, so the guid is attached only when
			// one exists.
			using( CodeProfiler profiler = CodeProfiler.StartProfiling( "VersionsGridProvider", "LoadData") )
			{
				if( profiler != null )
				{
					CodeProfiler.Attach( profiler, "taskItemGuid", m_taskItemGuid );
				}
				using( EventLog.MeasureOperation( EventLog.SEVERITY_PROFILE, () => LogHelper.General > 1, "Loading task versions UI data", "VersionsGridProvider", "LoadData" ) )
                {
                    // Only the first table of the returned set is used as the grid data.
                    DataSet ds = TaskAccess.GetModifications( m_taskItemGuid );

                    DataTable dt = ds.Tables[0];

                    return dt;
                }
			}
		}

        protected virtual void UpdateData(DataTable dt)
        {
        }

		public System.Guid TaskItemGuid
		{
			get { return m_taskItemGuid; }
			set { m_taskItemGuid = value; }
		}

		private System.Guid m_taskItemGuid = Guid.Empty;

		/// <summary>
		/// Public constructor
		/// </summary>
		public VersionsGridProvider( System.Guid TaskItemGuid )
		{
			m_taskItemGuid = TaskItemGuid;
		}

		public VersionsGridProvider(  )
		{
		}
	}
}
