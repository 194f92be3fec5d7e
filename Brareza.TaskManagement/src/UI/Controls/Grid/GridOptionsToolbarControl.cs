/*
 * Puts a grid-options button on a toolbar: a menu with one item, plus a popup options window.
 * Clicking the item opens the window on the client. The window-facing properties first build the
 * child controls and then forward to the window. The window's grid client ID must be set before
 * PreRender.
 */
using System;
using System.Runtime.InteropServices;
using System.Web.UI;
using System.Web.UI.WebControls;
using ComponentArt.Web.UI;
using Brareza.NS.Utilities;

namespace Brareza.TaskManagement.UI.Controls.Grid
{
	/// <summary>
	/// Summary description for GridOptionsToolbarControl.
	/// </summary>
	[Guid( "98188be5-1aff-48ae-b34e-dba6fe61e343" )]
	public class GridOptionsToolbarControl : WebControl
	{
		public ComponentArt.Web.UI.Menu Menu
		{
			get
			{
				return m_menu;
			}
		}

		public ComponentArt.Web.UI.MenuItem MenuItem
		{
			get
			{
				return m_menuItem;
			}
		}

		/// <summary>
		/// No EnsureChildControls here. The window exists from construction but joins the control
		/// tree only in CreateChildControls.
		/// </summary>
		public BrarezaGridOptionsVirtualWindow OptionsWindow
		{
			get
			{
				return m_optionsWindow;
			}
		}


		/// <summary>
		/// The window throws in its PreRender if this is still null, so set it during Load or
		/// earlier.
		/// </summary>
		public string GridObjectClientId
		{
			get
			{
				EnsureChildControls();

				return m_optionsWindow.GridObjectClientId;
			}
			set
			{
				EnsureChildControls();

				m_optionsWindow.GridObjectClientId = value;
			}
		}

		public bool ShowGroupBy
		{
			get
			{
				EnsureChildControls();

				return m_optionsWindow.ShowGroupBy;
			}
			set
			{
				EnsureChildControls();

				m_optionsWindow.ShowGroupBy = value;
			}
		}

		/// <summary>
		/// This toggles the menu's only item. Hiding it removes the menu's way to open the options
		/// window.
		/// </summary>
		public bool ShowGroupByMenuItem
		{
			get
			{
				EnsureChildControls();

				return m_menuItem.Visible;
			}
			set
			{
				EnsureChildControls();

				m_menuItem.Visible = value;
			}
		}

		protected ComponentArt.Web.UI.Menu m_menu = new ComponentArt.Web.UI.Menu();
		protected ComponentArt.Web.UI.MenuItem m_menuItem = new ComponentArt.Web.UI.MenuItem();
		protected BrarezaGridOptionsVirtualWindow m_optionsWindow = new BrarezaGridOptionsVirtualWindow();

		private static readonly BrarezaResourceManager _rm = BrarezaResourceManager.GetResourceManager( typeof( GridOptionsToolbarControl ) );

		public GridOptionsToolbarControl( ) : base()
		{
		}

		protected override void CreateChildControls()
		{
			// create the options menu control
			m_menu.ID = "m_menu";
			Controls.Add( m_menu );
			m_menu.ExpandOnClick = false;
			m_menu.DefaultGroupItemSpacing = new Unit( "0px" );
			m_menu.DefaultGroupCssClass = "MenuGroup";
			m_menu.CssClass = "TopGroup";
			// View state is off, so every menu setting is rebuilt in CreateChildControls on each
			// request.
			m_menu.EnableViewState = false;

			// create the look
			ItemLook look = new ItemLook();
			look.ImageUrl = "/Brareza/TaskManagement/images/grid.gif";
			look.HoverImageUrl = "/Brareza/TaskManagement/images/grid_hover.gif";
			look.LookId = "RefreshMenuLook";
			m_menu.ItemLooks.Add( look );

			// create the item
			m_menuItem.ID = "m_menuItem";
			m_menu.Items.Add( m_menuItem );
			// The item finds its images through this LookId, so it must match the look added
			// above.
			m_menuItem.LookId = look.LookId;
			m_menuItem.ToolTip = _rm.GetString( "groupByToolTip" );

			m_optionsWindow.ID = "m_optionsWindow";
			Controls.Add( m_optionsWindow );
		}

		protected override void OnLoad( EventArgs e )
		{
			base.OnLoad( e );

			EnsureChildControls();
		}

		/// <summary>
		/// The command is built here, once the window's ClientID reflects its final place in the
		/// tree.
		/// </summary>
		protected override void OnPreRender( EventArgs e )
		{
			base.OnPreRender( e );

			// set up the menu item's click handler to open the modal popup
			m_menuItem.ClientSideCommand = string.Format( "{0}.showWindowCentered()", m_optionsWindow.Window.ClientID );
		}

		/// <summary>
		/// Skips WebControl's outer tag, so no wrapper element is emitted.
		/// </summary>
		protected override void Render( HtmlTextWriter writer )
		{
			// just render the children
			RenderChildren( writer );
		}
	}
}
