/*
 * Renders a context menu as a focusable div of item panels and creates a client-side
 * SimpleContextMenu object that drives it. Items come from AddMenuItem or, at pre-render, from an
 * IMenuProvider. Each item renders a hidden value input, an icon and a label. Its click and hover
 * handlers call the parent menu's client object, which is the global variable named after the
 * menu's ClientID.
 */
using System;
using System.Resources;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

using Brareza.NS.UI;

using Brareza.DotNetLib.UI.WebControls;

using Brareza.WebControls;

namespace Brareza.TaskManagement.UI.Controls.Grid
{
	public class SimpleContextMenu : System.Web.UI.WebControls.Panel, System.Web.UI.INamingContainer
	{		
		/// <summary>
		/// The three class names are passed to the client constructor in Render; the normal one is
		/// also set on every item just before rendering.
		/// </summary>
		protected string m_itemCssNormal = "AContextMenuItem";
		protected string m_itemCssHover = "AContextMenuItemHover";
		protected string m_itemCssDisabled = "AContextMenuItemDisabled";

		/// <summary>
		/// When set, OnPreRender turns each provider entry into a SimpleContextMenuItem; when null,
		/// only items passed to AddMenuItem appear.
		/// </summary>
		protected IMenuProvider m_menuProvider;

		public SimpleContextMenu()
		{
			CssClass = "AContextMenu";
			// Written into the div's tabindex attribute in Render so the div can take focus and
			// receive its onkeydown handler.
			TabIndex = 5001;
		}

		//---------------------------------------------------------

		public string ItemCssNormal
		{
			get
			{
				return m_itemCssNormal;
			}
			set
			{
				m_itemCssNormal = value;
			}
		}

		public string ItemCssHover
		{
			get
			{
				return m_itemCssHover;
			}
			set
			{
				m_itemCssHover = value;
			}
		}

		public string ItemCssDisabled
		{
			get
			{
				return m_itemCssDisabled;
			}
			set
			{
				m_itemCssDisabled = value;
			}
		}

		public IMenuProvider DataProvider
		{
			get
			{
				return m_menuProvider;
			}
			set
			{
				m_menuProvider = value;
			}
		}

		public void AddMenuItem( SimpleContextMenuItem item )
		{
			// Child creation is settled before the item is appended, so the item joins this naming
			// container's Controls in call order.
			EnsureChildControls();
			Controls.Add( item );
		}

		//=======================================================
		//
		// IMPLEMENTATION
		//
		//=======================================================
		protected override void CreateChildControls()
		{
			base.CreateChildControls();
		}


		//-------------------------------------------------------

		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender (e);

			if( null != m_menuProvider )
			{
				MenuItemControlCollection items = m_menuProvider.GetMenu();

				int counter = 0;
				foreach( MenuItemControl item in items )
				{

					SimpleContextMenuItem menuItem = new SimpleContextMenuItem();
					// IDs run mi0, mi1, … in provider order and are unique within this naming
					// container.
					menuItem.ID = String.Format( "mi{0}", counter++ );

					// Added to the tree before its properties are set; the Value and Text setters
					// build the item's own child controls on demand.
					AddMenuItem( menuItem );

					menuItem.IconEnabled = item.LeftIconUrl;
					menuItem.IconDisabled = item.LeftIconDisabledUrl;
					menuItem.Value = item.Value;
					menuItem.Text = item.Text;
					menuItem.ClientSideOnItemSelected = item.ClientSideOnClick;

					// if the script tag is of the form foo(x, y, z), strip off the (x, y, z) part
					int idx = menuItem.ClientSideOnItemSelected.IndexOf( '(' );
					if( -1 != idx )
					{
						menuItem.ClientSideOnItemSelected = menuItem.ClientSideOnItemSelected.Substring( 0, idx );
					}
				}
			}

			Page.ClientScript.RegisterClientScriptInclude( "SimpleContextMenu.js", "/Brareza/TaskManagement/script/SimpleContextMenu.js?v=8.1.4511" );
		}
        
		protected override void Render(HtmlTextWriter writer)
		{
			// Every item gets the normal class here, replacing any class set on it earlier.
			foreach( Control child in Controls )
			{
				SimpleContextMenuItem item = child as SimpleContextMenuItem;
				if( null != item )
				{
					item.CssClass = m_itemCssNormal;
				}
			}

			// The base Panel tag is not rendered; this div takes the ID ClientID + "Dom" because
			// the plain ClientID names the client object whose onKeyPress handles keys.
			writer.WriteLine( "<div id=\"{0}Dom\" class=\"{1}\" style=\"{2}\" tabindex=\"{3}\" onkeydown=\"return {0}.onKeyPress(event)\">", ClientID, CssClass, Style.Value, TabIndex );
			RenderChildren( writer );
			writer.WriteLine( "</div>" );


			writer.WriteLine( @"<script type=""text/javascript"">" );
			// Lists the item client IDs in control order, e.g. var menu1Items = [ 'menu1_mi0',
			// 'menu1_mi1' ];.
			writer.Write( "var {0}Items = [ ", ClientID );
			{
				bool first = true;
				foreach( Control control in Controls )
				{
					if( control is SimpleContextMenuItem )
					{
						if( ! first )
						{
							writer.Write( ", " );
						}
						else
						{
							first = false;
						}
						writer.Write( "'{0}'", control.ClientID );
					}
				}
				writer.WriteLine( " ];" );
				// The global variable is named ClientID, the name the items use as Parent.ClientID
				// in their hide and selectMenuItem calls.
				writer.WriteLine( "var {0} = new SimpleContextMenu( '{0}Dom', {0}Items, '{1}', '{2}', '{3}' );", ClientID, m_itemCssNormal, m_itemCssHover, m_itemCssDisabled );
				writer.WriteLine( @"</script>" );
			}
		}
	}

	/// <summary>
	/// One menu row: a hidden input holding Value and a one-row table with the icon on the left and
	/// the label on the right.
	/// </summary>
	public class SimpleContextMenuItem : System.Web.UI.WebControls.Panel, System.Web.UI.INamingContainer
	{
		protected Panel m_leftSide = new Panel();
		protected Panel m_rightSide = new Panel();
		protected Image m_image = new Image();
		protected Label m_labelText = new Label();
		/// <summary>
		/// Holds Value in the page so the click handler can read it from the DOM and pass it to the
		/// selected-item function.
		/// </summary>
		protected HiddenInputCtrl m_input = new HiddenInputCtrl();
		protected Table m_layout = new Table();

		protected string m_clientSideOnItemSelected = string.Empty;

		protected string m_enabledIcon;
		protected string m_disabledIcon;

		public string Value
		{
			get
			{
				EnsureChildControls();
				return m_input.Value;
			}
			set
			{
				EnsureChildControls();
				m_input.Value = value;
			}
		}

		public string Text
		{
			get
			{
				EnsureChildControls();
				return m_labelText.Text;
			}
			set
			{
				EnsureChildControls();
				m_labelText.Text = value;
			}
		}

		public string IconEnabled
		{
			get
			{
				return m_enabledIcon;
			}
			set
			{
				m_enabledIcon = value;
			}
		}

		public string IconDisabled
		{
			get
			{
				return m_disabledIcon;
			}
			set
			{
				m_disabledIcon = value;
			}
		}

		public string ClientSideOnItemSelected
		{
			get
			{
				return m_clientSideOnItemSelected;
			}
			set
			{
				m_clientSideOnItemSelected = value;
			}
		}

		protected override void CreateChildControls()
		{
			// The short IDs stay unique because each item is its own naming container, and they
			// keep the children's client IDs short.
			m_input.ID = "v";
			Controls.Add( m_input );

			m_layout.ID = "lo";
			Controls.Add( m_layout );
			m_layout.CellPadding = m_layout.CellSpacing = 0;

			m_layout.Rows.Add( new TableRow() );
			m_layout.Rows[ 0 ].Cells.Add( new TableCell() );
			m_layout.Rows[ 0 ].Cells.Add( new TableCell() );

			m_leftSide.ID = "l";
			m_layout.Rows[ 0 ].Cells[ 0 ].Controls.Add( m_leftSide );
			m_leftSide.CssClass = "AContextLeft";

			m_rightSide.ID = "r";
			m_layout.Rows[ 0 ].Cells[ 1 ].Controls.Add( m_rightSide );
			m_rightSide.CssClass = "AContextRight";

			m_labelText.ID = "t";
			m_rightSide.Controls.Add( m_labelText );

			m_image.ID = "i";
			m_leftSide.Controls.Add( m_image );
			m_image.CssClass = "AContextIcon";
		}

		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender (e);

			// Picks the icon URL from Enabled at pre-render, so an Enabled change made before then
			// shows the matching icon.
			m_image.ImageUrl = Enabled ? m_enabledIcon : m_disabledIcon;

			// If the item's element is disabled, the click stops propagating. Otherwise it hides
			// the parent menu's client object and evals the handler with this element and the
			// hidden input value; the \\' escapes leave quotes that survive inside the eval
			// string.
			Attributes[ "onclick" ] = String.Format( "if (document.getElementById('{3}').disabled) {{event.stopPropagation();return true;}} {2}.hide();eval('{0}(this,document.getElementById(\\'{1}\\').value)');return true;", ClientSideOnItemSelected, m_input.ClientID, Parent.ClientID, ClientID );
			// Hover selects this item on the parent menu's client object, and leaving clears the
			// selection with null.
			Attributes[ "onmouseover" ] = String.Format( "eval('{0}.selectMenuItem( this )')", Parent.ClientID );
			Attributes[ "onmouseout" ] = String.Format( "eval('{0}.selectMenuItem( null )')", Parent.ClientID );
		}
	}
}
