/*
 * Builds a grid toolbar with a refresh button and a drop-down arrow whose submenu holds an
 * auto-refresh checkbox and an interval list. CreateChildControls lays out the controls, OnLoad
 * fills in default intervals and text, and OnPreRender wires the client events to script functions
 * named after ClientID. Render then writes those functions. Refresh evaluates the caller's refresh
 * script, and Change starts or stops a client timer from the checkbox and the chosen interval.
 */
#region Using directives

using System;
using System.Web;
using System.Runtime.InteropServices;
using System.Text;
using System.Web.UI;
using System.Web.UI.WebControls;
using ComponentArt.Web.UI;
using Menu = ComponentArt.Web.UI.Menu;
using MenuItem = ComponentArt.Web.UI.MenuItem;


using Brareza.NS.Utilities;
using Brareza.DotNetLib.UI.WebControls;
using Brareza.Profiling;

using Brareza.TaskManagement.UI.CA;

#endregion

namespace Brareza.TaskManagement.UI.Controls.Grid
{
    [Guid("adc3a60f-c09c-439c-8193-50db6faeb7ff")]
	public class GridRefreshToolbarControl : Table
	{
		/// <summary>
		/// Holds the checkbox and the interval list; it is not added to the table directly and
		/// reaches the page only through the drop menu's server template.
		/// </summary>
		protected Panel m_options = new Panel();
		protected DropDownList m_dropRefreshEvery = new DropDownList();
		protected CheckBox m_checkAutoRefresh = new CheckBox();

		protected Menu m_refreshMenu = new Menu();
		protected MenuItem m_refreshMenuItem = new MenuItem();
		/// <summary>
		/// Run by the refresh button and by the timer: Render embeds it inside eval('...') in the
		/// generated Refresh function, so it must be set before Render.
		/// </summary>
		protected string m_refreshClientSideScript = string.Empty;

		protected Menu m_refreshDropMenu = new Menu();
		protected MenuItem m_refreshDropMenuItem = new MenuItem();

		/// <summary>
		/// Every getter calls EnsureChildControls first, so CreateChildControls has already applied
		/// its settings and cannot overwrite changes a caller then makes to the returned control.
		/// </summary>
		public DropDownList DropRefreshEvery
		{
			get
			{
				EnsureChildControls();
				return m_dropRefreshEvery;
			}
		}

		public CheckBox CheckAutoRefresh
		{
			get
			{
				EnsureChildControls();
				return m_checkAutoRefresh;
			}
		}

		public Menu RefreshMenu
		{
			get
			{
				EnsureChildControls();
				return m_refreshMenu;
			}
		}

		public MenuItem RefreshMenuItem
		{
			get
			{
				EnsureChildControls();
				return m_refreshMenuItem;
			}
		}

		public string ClientSideRefreshScript
		{
			get
			{
				EnsureChildControls();
				return m_refreshClientSideScript;
			}
			set
			{
				EnsureChildControls();
				m_refreshClientSideScript = value;
			}
		}

		public Menu RefreshDropMenu
		{
			get
			{
				EnsureChildControls();
				return m_refreshDropMenu;
			}
		}

		public MenuItem RefreshDropMenuItem
		{
			get
			{
				EnsureChildControls();
				return m_refreshDropMenuItem;
			}
		}
		
		protected override void CreateChildControls()
		{
			// One row with two cells: cell 0 holds the plain refresh button and cell 1 the
			// drop-down arrow.
			Rows.Add( new TableRow() );
			Rows[ 0 ].Cells.Add( new TableCell() );
			Rows[ 0 ].Cells.Add( new TableCell() );

			CellPadding = CellSpacing = 0;

			//
			// The refresh button
			// 

			m_refreshMenu.ID = "m_refreshMenu";
			Rows[ 0 ].Cells[ 0 ].Controls.Add( m_refreshMenu );
			// A click runs the ClientSideCommand set in OnPreRender rather than expanding a group;
			// the drop menu below sets ExpandOnClick true so its arrow opens the options.
			m_refreshMenu.ExpandOnClick = false;
			m_refreshMenu.DefaultGroupItemSpacing = new Unit( "0px" );
			m_refreshMenu.DefaultGroupCssClass = "MenuGroup";
			m_refreshMenu.CssClass = "TopGroup";

			ItemLook look1 = new ItemLook();
			look1.ImageUrl = "/Brareza/TaskManagement/images/refresh.gif";
			look1.HoverImageUrl = "/Brareza/TaskManagement/images/refresh_hover.gif";
			look1.LookId = "RefreshMenuLook";
			m_refreshMenu.ItemLooks.Add( look1 );

			m_refreshMenuItem.ID = "m_refreshMenuItem";
			m_refreshMenu.Items.Add( m_refreshMenuItem );
			m_refreshMenuItem.LookId = look1.LookId;
			m_refreshMenuItem.ToolTip = Resources.GetString( "refresh" );

			//
			// The refresh drop down button
			//

			m_refreshDropMenu.ID = "m_refreshDropMenu";
			Rows[ 0 ].Cells[ 1 ].Controls.Add( m_refreshDropMenu );
			m_refreshDropMenu.ExpandOnClick = true;
			m_refreshDropMenu.DefaultGroupItemSpacing = new Unit( "0px" );
			m_refreshDropMenu.DefaultGroupCssClass = "MenuGroup";
			m_refreshDropMenu.CssClass = "TopGroup";

			ItemLook look2 = new ItemLook();
			look2.ImageUrl = "/Brareza/TaskManagement/images/refresh_dropdown.gif";
			look2.HoverImageUrl = "/Brareza/TaskManagement/images/refresh_dropdown_hover.gif";
			look2.LookId = "RefreshDropMenuLook";
			m_refreshDropMenu.ItemLooks.Add( look2 );

			m_refreshDropMenuItem.ID = "m_refreshDropMenuItem";
			m_refreshDropMenu.Items.Add( m_refreshDropMenuItem );
			m_refreshDropMenuItem.LookId = look2.LookId;

			//
			// Options panel for refresh
			//
			m_options.ID = "m_options";
			m_options.CssClass = "AGridRefreshDiv";

			// CheckBox
			m_checkAutoRefresh.ID = "m_checkAutoRefresh";
			m_options.Controls.Add( m_checkAutoRefresh );
			m_checkAutoRefresh.Style[ "font-family" ] = "verdana";
			m_checkAutoRefresh.Style[ "font-size" ] = "11px";
			
			// Drop down list
			m_dropRefreshEvery.ID = "m_dropRefreshEvery";
			m_options.Controls.Add( m_dropRefreshEvery );

			// The template wraps m_options under the ID AutoRefreshTemplate, and the child item
			// below names that ID in ServerTemplateId, so the expanded submenu renders the
			// checkbox and list.
			NavigationCustomTemplate template = new NavigationCustomTemplate();
			template.Template = new IndividualWebControlTemplate( m_options );
			template.ID = "AutoRefreshTemplate";
			m_refreshDropMenu.ServerTemplates.Add( template );

			MenuItem menuItem = new MenuItem();
			menuItem.ServerTemplateId = template.ID;
			menuItem.LookId = "DefaultItemLook";
			m_refreshDropMenuItem.Items.Add( menuItem );
		}

		//=======================================================
		//
		// SERVER EVENTS
		//
		//=======================================================

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad( e );

			EnsureChildControls();

			// Defaults are added only while the list is empty, so items restored on postback or
			// supplied by a caller are kept; SelectedIndex 1 makes 30 seconds the initial
			// interval.
			if( m_dropRefreshEvery.Items.Count == 0 )
			{
				m_dropRefreshEvery.Items.Add( new ListItem( _rm.GetString( "fifteenSeconds" ), "15" ) );
				m_dropRefreshEvery.Items.Add( new ListItem( _rm.GetString( "thirtySeconds" ), "30" ) );
				m_dropRefreshEvery.Items.Add( new ListItem( _rm.GetString( "fortyFiveSeconds" ), "45" ) );
				m_dropRefreshEvery.Items.Add( new ListItem( _rm.GetString( "oneMinute" ), "60" ) );
				m_dropRefreshEvery.Items.Add( new ListItem( _rm.GetString( "twoMinutes" ), "120" ) );
				m_dropRefreshEvery.Items.Add( new ListItem( _rm.GetString( "fiveMinutes" ), "300" ) );

				m_dropRefreshEvery.SelectedIndex = 1;

				m_dropRefreshEvery.Style[ "font-family" ] = "verdana";
				m_dropRefreshEvery.Style[ "font-size" ] = "11px";
			}

			// Fills the label only when none is set, keeping any text a caller assigned.
			if( string.Empty == m_checkAutoRefresh.Text )
			{
				m_checkAutoRefresh.Text = _rm.GetString( "autoRefresh" );
			}
		}

		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender (e);

			// 
			// Setup event handlers and client-side events
			m_refreshMenuItem.ClientSideCommand = string.Format( "{0}Refresh()", ClientID );

			// Both the checkbox click and an interval change call Change, so choosing another
			// value while the box is checked resets the timer to the new interval.
			m_checkAutoRefresh.Attributes[ "onclick" ] = string.Format( "{0}Change()", ClientID );

			m_dropRefreshEvery.Attributes[ "onchange" ] = string.Format( "{0}Change()", ClientID );

			// timer.js is expected to define SellarixTimer, which the script written in Render uses.
			Page.ClientScript.RegisterClientScriptInclude( "timer.js", "/Brareza/TaskManagement/script/timer.js?v=8.1.4511" ); 
		}
        
		protected override void Render(HtmlTextWriter writer)
		{
			base.Render (writer);

			// add this here because we have to have the id's base on base's var that isn't set until after init
			writer.WriteLine( "<script type=\"text/javascript\">" );
			// Braces are doubled because the text is a format string; {1} is the refresh script,
			// {2} and {3} the checkbox and list client IDs. Change treats the list value as
			// seconds, e.g. 45 gives setTimer(45000).
			writer.WriteLine( @"
				function {0}Refresh()
				{{
					// refresh the grid
					eval( '{1}' );
				}}

				// our refresh timer
				g_{0}Timer = new SellarixTimer( {0}Refresh );

				function {0}Change()
				{{
					var checkBox = document.getElementById( '{2}' );
					if( checkBox.checked )
					{{
						var dropDown = document.getElementById( '{3}' );
						g_{0}Timer.setTimer( parseInt( dropDown.value ) * 1000 );
					}}
					else
						g_{0}Timer.killTimer(); 
				}}

				",
				ClientID, m_refreshClientSideScript, m_checkAutoRefresh.ClientID, m_dropRefreshEvery.ClientID );

			// When the box comes back checked, e.g. after a postback with auto-refresh on,
			// Change() is handed to addDocumentReadyHandler so the timer is set again from the
			// rendered checkbox and list.
			if( m_checkAutoRefresh.Checked )
			{
				writer.WriteLine( "addDocumentReadyHandler( '{0}Change()' );", ClientID );
			}

			writer.WriteLine( "</script>" );
		}

		/// <summary>
		/// Resource lookup for this type; supplies the interval labels and the checkbox text used
		/// in OnLoad.
		/// </summary>
		private static readonly BrarezaResourceManager _rm = BrarezaResourceManager.GetResourceManager( typeof( GridRefreshToolbarControl ) );
	}
}
