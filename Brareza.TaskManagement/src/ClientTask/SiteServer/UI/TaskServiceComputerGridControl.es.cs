/*
 * Shows the computers tied to one task server resource in a grid. GetDataProvider supplies the
 * rows, and CreateChildControls defines the columns, default sort, toolbar button and context menu
 * that read them. The toolbar button, the menu item and a row double-click all call one client
 * function whose name is built from ClientID. OnPreRender registers that function as a startup
 * script, and it opens the row's ViewComputerUrl.
 */
using System;
using System.Data;
using System.Resources;
using System.Runtime.InteropServices;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using ComponentArt.Web.UI;
using Brareza.DotNetLib;
using Brareza.DotNetLib.Logging;
using Brareza.WebControls;
using Brareza.TaskManagement.UI;
using Brareza.TaskManagement.UI.Controls;
using Brareza.TaskManagement.UI.Controls.Grid;
using Brareza.TaskManagement.UI.DataProviders;
using Brareza.NS.Utilities;

namespace Brareza.TaskManagement.ClientTask.SiteServer.UI
{
	/// <summary>
	/// This is the task service computer grid control.  It manages the layout of the information for computer associated with task services.
	/// </summary>
	[Guid("ddcf95a4-a5b6-4bdb-a21d-eaaa1bd74efc")]
	public class TaskServiceComputerGridControl : GridBasedControl, INamingContainer
	{
		#region Fields


		/// <summary>
		/// Task server resource whose computers are listed. It is passed unchanged to the data
		/// provider, and Guid.Empty also changes the flag given to the task server column.
		/// </summary>
		protected Guid m_taskServerResource;

		protected ToolbarButtonControl m_buttonViewComputer = new ToolbarButtonControl();

		#endregion Fields

		#region Constructors

		public TaskServiceComputerGridControl( Guid taskServerResource )
		{
			m_taskServerResource = taskServerResource;
		}

		#endregion Constructors

		#region Methods

		protected override IGridDataTableProvider GetDataProvider()
		{
			return new TaskServiceComputerGridProvider( m_taskServerResource );
		}

		protected override void CreateChildControls()
		{
			base.CreateChildControls();

			// Fills the shared icon-and-text template with the provider's Icon and Name column
			// names, so the Name column draws the per-row icon the provider computes.
			string iconAndText = String.Format( IconAndTextTemplate, "Icon", "Name" );

			Options.AddColumn( string.Empty, "ViewComputerUrl", "{ViewComputerUrl}", 5, false, true, false );
			Options.AddColumn( _rm.GetString( "lastRegistered" ), "LastRegisteredText", string.Empty, 160, false, false, false );
			Options.AddColumn( _rm.GetString( "name" ), "Name", iconAndText, 140, true, false, false );
			Options.AddColumn( _rm.GetString( "status" ), "Status", string.Empty, 120, false, false, true );
			// This column binds the LastRegistered field but renders LastRegisteredText. The grid
			// therefore sorts on the date value while showing text that can read as the "na"
			// string.
			Options.AddColumn( _rm.GetString( "lastRegistered" ), "LastRegistered", "<span class=\"AGridText\"><nobr>{LastRegisteredText}</nobr></span>", "{LastRegisteredText}", 160, true, false, false );
			Options.AddColumn( _rm.GetString( "smaVersion" ), "Version", string.Empty, 100, true, false, true );
			Options.AddColumn( _rm.GetString( "tasksRun" ), "TaskInstances", string.Empty, 80, true, false, true );
			Options.AddColumn( _rm.GetString( "ipAddress" ), "IPAddress", string.Empty, 120, true, false, false );
			Options.AddColumn( _rm.GetString( "domain" ), "Domain", string.Empty, 120, false, false, true );
			Options.AddColumn( _rm.GetString( "osName" ), "OSName", string.Empty, 160, false, false, true );
			// True only when the control was built with Guid.Empty. It is passed in the same flag
			// position that other columns fill with literals.
			bool hidden = Guid.Empty == m_taskServerResource;
			Options.AddColumn( _rm.GetString( "taskServer" ), "TaskServerName", string.Empty, 100, hidden, false, true );

			// Newest registrations come first. The provider stores DateTime.MinValue for missing
			// dates, so those rows sort after real dates in this descending order.
			Options.SortColumn = "LastRegistered";
			Options.SortAscending = false;

			AddToolbarButtons();
			AddGridContextMenu();
		}
		protected virtual void AddToolbarButtons()
		{
			m_buttonViewComputer.ID = "m_bvc";
			m_buttonViewComputer.Text = string.Empty;
			m_buttonViewComputer.ToolTip = _rm.GetString( "viewComputerTip" );
			// The name must match the function registered in OnPreRender. The context menu item
			// and the double-click handler use the same name.
			m_buttonViewComputer.ClientSideOnClick = String.Format( "{0}ViewComputer", ClientID );
			m_buttonViewComputer.LeftIconUrl = "/Brareza/TaskManagement/images/16x16/view.gif";
			Toolbar.ToolbarButtons.Add( m_buttonViewComputer );
		}

		protected virtual void AddGridContextMenu()
		{
			BaseGridMenuProvider dataProvider = new BaseGridMenuProvider();

			AddGridContextMenuItems( dataProvider );

			Grid.ContextMenu.DataProvider = dataProvider;
		}

		protected virtual void AddGridContextMenuItems( BaseGridMenuProvider menu )
		{
			menu.AddMenuItem( "viewComputer", _rm.GetString( "viewTasks" ), "/Brareza/TaskManagement/images/16x16/view.gif", string.Empty, String.Format( "{0}ViewComputer", ClientID ) );
		}

		protected override void OnLoad( EventArgs e )
		{
			base.OnLoad( e );
			// Builds the columns, toolbar and menu during load, so that Grid and Options are
			// populated before OnPreRender wires the double-click handler.
			EnsureChildControls();
		}

		protected override void OnPreRender( EventArgs e )
		{
			base.OnPreRender( e );

			Grid.ClientSideOnRowDoubleClick = ClientID + "ViewComputer";

			// Register the open drilldown script
			string script = string.Format( @"
				function {0}ViewComputer()
				{{
					BrarezaGridControlOpenDrilldown( {1}, 'ViewComputerUrl', '940x700' );
				}}", 
				ClientID, 
				Grid.ClientSideGridObject
				);

			// Keyed by control type and ClientID, so each control instance registers its script
			// once per page. The final true lets ASP.NET add the script tags.
			Page.ClientScript.RegisterStartupScript( GetType(), ClientID, script, true );
		}

		#endregion Methods

		#region Localized Data

		/// <summary>
		/// Shared by all instances. The provider class loads its strings from the same resources by
		/// passing this type.
		/// </summary>
		private static readonly BrarezaResourceManager _rm = BrarezaResourceManager.GetResourceManager( typeof(TaskServiceComputerGridControl) );

		#endregion Localized Data
	}
}
