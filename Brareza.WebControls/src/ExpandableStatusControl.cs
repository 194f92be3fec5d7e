/*
 * A collapsible section whose header shows a status as a text label beside a one-item menu; the
 * menu icon and the header background follow the current ExpandableStatus. The status is kept in a
 * hidden field, so it survives postback and client script can change it. OnLoad reapplies that
 * status, fills the menu from MenuItemControls and builds the header table. OnPreRender picks the
 * final icons, rebuilds the submenu and passes the fields, menu, localized strings and image links
 * to the client object. Picking an item sets Status and raises MenuItemSelected, and EnableControl
 * calls and ReadOnly decide which items stay and whether the menu works.
 */
using System;
using System.Text;
using System.Reflection;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Resources;
using System.Runtime.InteropServices;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Brareza.Common;
using Brareza.WebControls.Secure;
using ComponentArt.Web.UI;
using Brareza.Profiling.CodeProfiling;


namespace Brareza.WebControls
{
	[Guid("943B2E8C-FF5B-410f-A589-3C32D4328FF1")]
	[Designer(typeof(ExpandableStatusControlDesigner))]
	[ToolboxData("<{0}:ExpandableStatusControl runat=server HeaderText=\"Header Text\" Width=\"100%\"></{0}:ExpandableStatusControl>"),
	ToolboxBitmap(typeof(ExpandableStatusControl), "ExpandableStatusControl.ExpandableStatusControl.bmp")]
	[ParseChildren(false), PersistChildren(true), RenderCssAndJSFiles(renderJSFile: true, renderCssFile: true)]
	public class ExpandableStatusControl : ExpandableSectionControl , IHierarchy2
	{
		#region fields

		/// <summary>
		/// When no child has asked to be enabled, read-only mode makes EnableRequest report
		/// Partial, which shows the no-items icon and disables the menu.
		/// </summary>
		private bool _ReadOnly;
		/// <summary>
		/// _StatusText is the explicit text override; when it is null or empty, the StatusText
		/// getter falls back to a localized string for the current status.
		/// </summary>
		private string _cssClassStatusText = string.Empty, _StatusText;
		private string _StatusIconUrl = string.Empty;
		private string _StatusIconUrlNoItems = string.Empty;
		private string _StatusIconHoverUrl = string.Empty;
		/// <summary>
		/// The Status setter chooses this link and also copies it into the inherited
		/// HeaderBackgroundImageUrl.
		/// </summary>
		private string mStatusHeaderBackgroundImageUrl = string.Empty;
		private bool m_ShowNextItemsOnly = false;
		
		/// <summary>
		/// Author-supplied items; OnLoad adds each one as a child control and nests its menu item
		/// under the single top item of statusMenu.
		/// </summary>
		private MenuItemControlCollection _menuItems = new MenuItemControlCollection();
		private ComponentArt.Web.UI.Menu statusMenu = new ComponentArt.Web.UI.Menu();
		/// <summary>
		/// Look for the top menu item, whose right icon is the status indicator; OnLoad sets its
		/// icons and OnPreRender overwrites them.
		/// </summary>
		private ItemLook look = new ItemLook();
		private LabelControl statusTextLabel = new LabelControl();
        /// <summary>
        /// Holds the status name as text so it survives postback and can be changed by client
        /// script; the Status getter parses it.
        /// </summary>
        HiddenField statusHidden = new HiddenField();
        /// <summary>
        /// Copy of StatusText for the client script, refreshed in OnPreRender.
        /// </summary>
        HiddenField statusTextHidden = new HiddenField();
		private ControlCollection _contentCollection;
		private ResourceManager resManager;
		#endregion fields


		public ExpandableStatusControl()
		{
			_contentCollection = new ControlCollection(this);
			// Resource strings are looked up under the control's own type, with ExpandableStatus
			// names such as On or Warning as keys.
			resManager = new ResourceManager(MethodInfo.GetCurrentMethod().ReflectedType);
		}

        public bool ReadOnly
        {
            get
            {
                return this._ReadOnly;
            }
            set
            {
                this._ReadOnly = value;
            }
        }

		#region properties
		/// <summary>
		/// Controls that called EnableControl; only membership is ever tested, so a control added
		/// twice counts once.
		/// </summary>
		private List<Control> _childControlsRequestingToEnable = new List<Control>();
		public void EnableControl( Control requestingChildControl )
		{
			_childControlsRequestingToEnable.Add(requestingChildControl);
		}

		[Category("Brareza"), DefaultValue(""), Bindable(true), Localizable(false)]
		[Description("Gets or sets a string indicating the status of this ExpandableStatusControl.   This string will be displayed in the header area.")]
		public string StatusText
		{
			get
			{
				if (_StatusText == "" || _StatusText == null)	//If this text isn't set, we'd like to revert to our status strings
				{
					// The field is rebuilt if null, keyed by the same type as in the constructor.
					if (resManager == null)
						resManager = new ResourceManager( MethodInfo.GetCurrentMethod().ReflectedType );
					// The fallback is the resource string named after the status, so Status
					// Warning looks up the key "Warning" and Default looks up "Default".
					return resManager.GetString(this.Status.ToString());
				}
				else
					return _StatusText;
			}
			set
			{
				_StatusText = value;
			}
		}

		[Category("Brareza"), DefaultValue(""), Bindable(true), Localizable(false)]
		[Description("Gets or sets the CSS class to use for the status text.")]
		public string CssClassStatusText
		{
			get
			{
				return _cssClassStatusText;
			}
			set
			{
				_cssClassStatusText = value;
			}
		}

		[Category("Brareza"), DefaultValue(""), Bindable(true), Localizable(false)]
		[Description("Gets or sets the image to use for the status indicator.")]
		public string StatusIconUrl
		{
			get
			{
				return _StatusIconUrl;
			}
			set
			{
				_StatusIconUrl = value;
			}
		}

		[Category("Brareza"), DefaultValue(""), Bindable(true), Localizable(false)]
		[Description("Gets or sets the image to use for the status indicator when no menu items are added.")]
		public string StatusIconUrlNoItems
		{
			get
			{
				return _StatusIconUrlNoItems;
			}
			set
			{
				_StatusIconUrlNoItems = value;
			}
		}

		[Category("Brareza"), DefaultValue(""), Bindable(true), Localizable(false)]
		[Description("Gets or sets the hover image to use for the status indicator.")]
		public string StatusIconHoverUrl
		{
			get
			{
				return _StatusIconHoverUrl;
			}
			set
			{
				_StatusIconHoverUrl = value;
			}
		}

		[Category("Brareza"), DefaultValue(""), Bindable(true), Localizable(false)]
		[Description("Gets or sets the imate to use as the header background image.")]
		public string StatusHeaderBackgroundImageUrl
		{
			get
			{
				return mStatusHeaderBackgroundImageUrl;
			}
			set
			{
				mStatusHeaderBackgroundImageUrl = value;
			}
		}


		[Category("Brareza"), DefaultValue(""), Bindable(true), Localizable(false)]
		[Description("The status to apply to the control. Applying a status will also apply the necessary default images to the control for that status To override these defaults specify your own images on the control.")]
		public ExpandableStatus Status
		{
			// Reads the hidden field rather than a field of its own, so after postback the value
			// is whatever was posted, including client-side changes; the name is parsed
			// case-insensitively and an empty field gives Default.
			get
			{
				// Return value from hidden field
				if (statusHidden.Value != null && statusHidden.Value != "")
					return (ExpandableStatus) Enum.Parse( typeof(ExpandableStatus), Escaping.Escape(statusHidden.Value, EscapeFor.HtmlInput), true );
				else
					return ExpandableStatus.Default;
			}
			set
			{
				// The name goes into the hidden field first; the four image links below are then
				// derived from the value.
				statusHidden.Value = value.ToString();
				string newStatusIconUrl = "";
				string newStatusIconHoverUrl = "";
				string newStatusIconUrlNoItems = "";
				string newStatusHeaderBackgroundImageUrl = "";

				// Statuses map to three colour sets: On, Ok, Enabled and Installed to green;
				// Warning, Disabled and NotInstalled to yellow; Off and Critical to red. Each set
				// gives an icon, a hover icon, an icon for an empty menu and a header background.
				switch ( value )
				{
					case ExpandableStatus.On:
						newStatusIconUrl = ResourceDealer.GetResourceLink("green.gif","ExpandableStatusControl");
						newStatusIconHoverUrl = ResourceDealer.GetResourceLink("green_hover.gif","ExpandableStatusControl");
						newStatusIconUrlNoItems = ResourceDealer.GetResourceLink("green_noItems.gif","ExpandableStatusControl");
						newStatusHeaderBackgroundImageUrl = ResourceDealer.GetResourceLink("green_bg.gif","ExpandableStatusControl");
						break;
					case ExpandableStatus.Off:
						newStatusIconUrl = ResourceDealer.GetResourceLink("red.gif","ExpandableStatusControl");
						newStatusIconHoverUrl = ResourceDealer.GetResourceLink("red_hover.gif","ExpandableStatusControl");
						newStatusIconUrlNoItems = ResourceDealer.GetResourceLink("red_noItems.gif","ExpandableStatusControl");
						newStatusHeaderBackgroundImageUrl = ResourceDealer.GetResourceLink("red_bg.gif","ExpandableStatusControl");
						break;
					case ExpandableStatus.Ok:
						newStatusIconUrl = ResourceDealer.GetResourceLink("green.gif","ExpandableStatusControl");
						newStatusIconHoverUrl = ResourceDealer.GetResourceLink("green_hover.gif","ExpandableStatusControl");
						newStatusIconUrlNoItems = ResourceDealer.GetResourceLink("green_noItems.gif","ExpandableStatusControl");
						newStatusHeaderBackgroundImageUrl = ResourceDealer.GetResourceLink("green_bg.gif","ExpandableStatusControl");
						break;
					case ExpandableStatus.Warning:
						newStatusIconUrl = ResourceDealer.GetResourceLink("yellow.gif","ExpandableStatusControl");
						newStatusIconHoverUrl = ResourceDealer.GetResourceLink("yellow_hover.gif","ExpandableStatusControl");
						newStatusIconUrlNoItems = ResourceDealer.GetResourceLink("yellow_noItems.gif","ExpandableStatusControl");
						newStatusHeaderBackgroundImageUrl = ResourceDealer.GetResourceLink("yellow_bg.gif","ExpandableStatusControl");
						break;
					case ExpandableStatus.Disabled:
						newStatusIconUrl = ResourceDealer.GetResourceLink("yellow.gif","ExpandableStatusControl");
						newStatusIconHoverUrl = ResourceDealer.GetResourceLink("yellow_hover.gif","ExpandableStatusControl");
						newStatusIconUrlNoItems = ResourceDealer.GetResourceLink("yellow_noItems.gif","ExpandableStatusControl");
						newStatusHeaderBackgroundImageUrl = ResourceDealer.GetResourceLink("yellow_bg.gif","ExpandableStatusControl");
						break;
					case ExpandableStatus.Enabled:
						newStatusIconUrl = ResourceDealer.GetResourceLink("green.gif","ExpandableStatusControl");
						newStatusIconHoverUrl = ResourceDealer.GetResourceLink("green_hover.gif","ExpandableStatusControl");
						newStatusIconUrlNoItems = ResourceDealer.GetResourceLink("green_noItems.gif","ExpandableStatusControl");
						newStatusHeaderBackgroundImageUrl = ResourceDealer.GetResourceLink("green_bg.gif","ExpandableStatusControl");
						break;
					case ExpandableStatus.NotInstalled:
						newStatusIconUrl = ResourceDealer.GetResourceLink("yellow.gif","ExpandableStatusControl");
						newStatusIconHoverUrl = ResourceDealer.GetResourceLink("yellow_hover.gif","ExpandableStatusControl");
						newStatusIconUrlNoItems = ResourceDealer.GetResourceLink("yellow_noItems.gif","ExpandableStatusControl");
						newStatusHeaderBackgroundImageUrl = ResourceDealer.GetResourceLink("yellow_bg.gif","ExpandableStatusControl");
						break;
					case ExpandableStatus.Installed:
						newStatusIconUrl = ResourceDealer.GetResourceLink("green.gif","ExpandableStatusControl");
						newStatusIconHoverUrl = ResourceDealer.GetResourceLink("green_hover.gif","ExpandableStatusControl");
						newStatusIconUrlNoItems = ResourceDealer.GetResourceLink("green_noItems.gif","ExpandableStatusControl");
						newStatusHeaderBackgroundImageUrl = ResourceDealer.GetResourceLink("green_bg.gif","ExpandableStatusControl");
						break;
					case ExpandableStatus.Critical:
						newStatusIconUrl = ResourceDealer.GetResourceLink("red.gif","ExpandableStatusControl");
						newStatusIconHoverUrl = ResourceDealer.GetResourceLink("red_hover.gif","ExpandableStatusControl");
						newStatusIconUrlNoItems = ResourceDealer.GetResourceLink("red_noItems.gif","ExpandableStatusControl");
						newStatusHeaderBackgroundImageUrl = ResourceDealer.GetResourceLink("red_bg.gif","ExpandableStatusControl");
						break;
					// Default and any unlisted value clear the icon, hover and background links;
					// the no-items link keeps its initial empty string, so all four end up empty.
					case ExpandableStatus.Default:
						newStatusIconUrl = String.Empty;
						newStatusIconHoverUrl = String.Empty;
						newStatusHeaderBackgroundImageUrl = String.Empty;
						break;
					default:
						newStatusIconUrl = String.Empty;
						newStatusIconHoverUrl = String.Empty;
						newStatusHeaderBackgroundImageUrl = String.Empty;
						break;
				}

				this.StatusIconUrl = newStatusIconUrl;
				// On a disabled control the hover image is the plain icon, so hovering changes
				// nothing; Warning while disabled, for example, gives the yellow.gif link for
				// both.
				if(Enabled==true){
					this.StatusIconHoverUrl = newStatusIconHoverUrl;
				}
				else{
					this.StatusIconHoverUrl = newStatusIconUrl;

				}
				this.StatusIconUrlNoItems = newStatusIconUrlNoItems;
				this.StatusHeaderBackgroundImageUrl = newStatusHeaderBackgroundImageUrl;
				// Pushes the chosen background onto the inherited header, so setting Status
				// replaces any HeaderBackgroundImageUrl assigned before it.
				this.HeaderBackgroundImageUrl = this.mStatusHeaderBackgroundImageUrl;
			}
		}


		/// <summary>
		/// Read-only collection persisted as the tag's inner content; each item's Value is compared
		/// with the status name when ShowNextItemsOnly is set.
		/// </summary>
		[Category("Brareza"), DefaultValue(""), Bindable(true), NotifyParentProperty(true)]
		[ PersistenceMode(PersistenceMode.InnerDefaultProperty),
		DesignerSerializationVisibility(DesignerSerializationVisibility.Content),
		Localizable( false ) ]
		[Description("Provides access to a collection of MenuItemControls for display in the ExpandableStatusControl's status menu.")]
		public MenuItemControlCollection MenuItemControls
		{
			get
			{
				return _menuItems;
			}
		}


		/// <summary>
		/// Applied in OnPreRender: an item whose Value equals the current status name is left out
		/// of the submenu.
		/// </summary>
		[Category("Brareza"), DefaultValue("false"), Bindable(true), NotifyParentProperty(true), PersistenceMode(PersistenceMode.InnerDefaultProperty),
		DesignerSerializationVisibility(DesignerSerializationVisibility.Content), Localizable( false )]
		[Description("If true, displays all status menu items for that ExpandableStatusControl except the current status ")]
		public bool ShowNextItemsOnly
		{
			get
			{
				return m_ShowNextItemsOnly;
			}
			set
			{
				m_ShowNextItemsOnly = value;
			}
		}


		#endregion properties
		#region events
		[Category("Brareza"), DefaultValue(""), Bindable(true), Localizable( true )]
		[Description("This event fires when a menu item is selected.")]
		public event MenuItemSelectedEventHandler MenuItemSelected;

		public delegate void MenuItemSelectedEventHandler(object sender, MenuItemEventArgs e);

		/// <summary>
		/// Carries the selected ComponentArt menu item to MenuItemSelected handlers.
		/// </summary>
		public class MenuItemEventArgs : EventArgs
		{
			public ComponentArt.Web.UI.MenuItem MenuItem;
		}
		#endregion events

		/// <summary>
		/// Configures the status menu and adds the two hidden fields before the base class builds
		/// its own children.
		/// </summary>
		protected override void CreateChildControls()
		{
			// Look for submenu entries; its LookId matches the menu's DefaultItemLook, so items
			// without a look of their own use it.
			ItemLook contextMenuItemLook = new ItemLook();
			contextMenuItemLook.LookId = "DefaultItemLook";
			contextMenuItemLook.CssClass = "MenuItemControlItem";
			contextMenuItemLook.HoverCssClass = "MenuItemControlHover";
			contextMenuItemLook.LeftIconWidth = Unit.Pixel(20);
			contextMenuItemLook.LeftIconHeight = Unit.Pixel(18);
			contextMenuItemLook.LabelPaddingLeft = Unit.Pixel(10);
			contextMenuItemLook.LabelPaddingRight = Unit.Pixel(10);

			this.statusMenu.DefaultGroupCssClass = "MenuItemControlGroup";
			this.statusMenu.CssClass = "TopGroup";
			this.statusMenu.ID = "statusMenu";
			this.statusMenu.ExpandOnClick = true;
			this.statusMenu.ExpandDelay = 50;
			this.statusMenu.DefaultItemLook.LookId = "DefaultItemLook";
			this.statusMenu.ItemLooks.Add(contextMenuItemLook);

			statusHidden.ID = "sHid";
			Controls.Add(statusHidden);
			statusTextHidden.ID = "stHid";
			// Initial value only; OnPreRender writes StatusText again once the status and text are
			// final.
			statusTextHidden.Value = this.StatusText;
            Controls.Add( statusTextHidden );

			
			base.CreateChildControls();
		}

		protected override void OnLoad(EventArgs e)
		{
            // Reassigning Status from the posted hidden field reruns the setter, so the icon and
            // background links follow a status changed on the client. The rest runs inside a
            // profiling scope.
            using (CodeProfiler.StartProfiling(this.GetType().FullName, "OnLoad"))
            {
                // Need this for ajax
                if (statusHidden.Value != "")
                    Status = (ExpandableStatus)Enum.Parse(typeof(ExpandableStatus), statusHidden.Value, true);

                // Selecting an item routes to ContextMenuItem_Selected, which updates Status and
                // raises MenuItemSelected.
                statusMenu.ItemSelected += new ComponentArt.Web.UI.Menu.ItemSelectedEventHandler(ContextMenuItem_Selected);

                // Provisional icons; OnPreRender chooses the final ones once the items and enable
                // requests are known.
                look.RightIconUrl = _StatusIconUrl;
                look.HoverRightIconUrl = _StatusIconHoverUrl;
                look.LookId = "TopMenuItemLook";
                this.statusMenu.ItemLooks.Add(look);
                // The single top item is the clickable status icon; OnPreRender reaches it as
                // statusMenu.Items[0], so it must stay first.
                ComponentArt.Web.UI.MenuItem tmpMenuItem = new ComponentArt.Web.UI.MenuItem();
                tmpMenuItem.LookId = "TopMenuItemLook";
                this.statusMenu.Items.Add(tmpMenuItem);

                foreach (MenuItemControl tmpMenuItemControl in this.MenuItemControls)
                {
                    // Adding the item control to the control tree lets it take part in the page
                    // lifecycle.
                    this.Controls.Add(tmpMenuItemControl);
                    tmpMenuItem.Items.Add(tmpMenuItemControl.caMenuItem); //MenuItemControl is not INamingContainer so we need to not include it as a child.
                }

                // Add some logic to disable the control and all menu items if requested
                if (!this.Enabled)
                {
                    // Only the top-level item is disabled here; OnPreRender sets the top item's
                    // Enabled again from Enabled and EnableRequest.
                    foreach (ComponentArt.Web.UI.MenuItem tmpMenuItem2 in this.statusMenu.Items)
                    {
                        tmpMenuItem2.Enabled = false;
                    }
                }

                statusTextLabel.ID = "statLabel";
                statusTextLabel.Text = StatusText;
                // The text cell sits on the left at 14px with 6px side padding, and the icon cell
                // on the right with no padding; the table collapses its borders. The table goes
                // into the inherited buttonCell.
                HtmlTable container = new HtmlTable();
                HtmlTableRow containerRow = new HtmlTableRow();
                HtmlTableCell txtCell = new HtmlTableCell();
                HtmlTableCell iconCell = new HtmlTableCell();
                txtCell.Attributes.CssStyle.Add(HtmlTextWriterStyle.FontSize, "14px");
                txtCell.Attributes.CssStyle.Add(HtmlTextWriterStyle.Padding, "0px 6px");
                iconCell.Attributes.CssStyle.Add(HtmlTextWriterStyle.Padding, "0px");
                container.Style.Add(HtmlTextWriterStyle.BorderCollapse, "collapse");
                containerRow.Cells.Add(txtCell);
                containerRow.Cells.Add(iconCell);
                container.Rows.Add(containerRow);

                txtCell.Controls.Add(this.statusTextLabel);
                iconCell.Controls.Add(this.statusMenu);
                this.buttonCell.Controls.Add(container);

                base.OnLoad(e);
            }
		}

		/// <summary>
		/// Final pass before rendering, after postback events such as a menu selection may have
		/// changed Status.
		/// </summary>
		protected override void OnPreRender(EventArgs e)
		{
			// Items[0] is the top item added in OnLoad, so OnLoad must have run first. Its item
			// count is taken before the submenu is rebuilt below, so it reflects every
			// MenuItemControl rather than the filtered set. An empty submenu or a Partial request
			// shows the no-items icon with no hover change.
			if (statusMenu.Items[0].Items.Count == 0 || EnableRequest == EnableRequestType.Partial)
			{
				look.RightIconUrl = _StatusIconUrlNoItems;
				look.HoverRightIconUrl = _StatusIconUrlNoItems;
			}
			else
			{
				look.RightIconUrl = _StatusIconUrl;
				if (!this.Enabled)
					look.HoverRightIconUrl = _StatusIconUrl;
				else
					look.HoverRightIconUrl = _StatusIconHoverUrl;
			}

			// The label and its hidden copy get the final text, which is the localized status
			// string when no override is set.
			statusTextLabel.Text = StatusText;
			statusTextHidden.Value = StatusText;
			// Registers the elements and the menu with the client object, then fills lookup
			// tables: defaultStrings keyed by lowercase status name, and backgrounds, menuImages
			// and menuHoverImages keyed by colour. Each value is wrapped in single quotes so that
			// it becomes a script string literal.
			this.ScriptManager.ClientObjects.AddControl( "statusHidden", statusHidden, ScriptManager.ClientObject.ServerControlType.HtmlElement );
			this.ScriptManager.ClientObjects.AddControl( "statusTextHidden", statusTextHidden, ScriptManager.ClientObject.ServerControlType.HtmlElement );
			this.ScriptManager.ClientObjects.AddControl( "statusLabel", statusTextLabel, ScriptManager.ClientObject.ServerControlType.HtmlElement );
			this.ScriptManager.ClientObjects.AddControl( "statusMenu", statusMenu, ScriptManager.ClientObject.ServerControlType.ClientObject );
			this.ScriptManager.ClientObjects.ExecuteScript("#thisObj.defaultStrings = new Array();");
			this.ScriptManager.ClientObjects.ModifyClientObject("defaultStrings['on']", "'" + this.resManager.GetString("On") + "'");
			this.ScriptManager.ClientObjects.ModifyClientObject("defaultStrings['off']", "'" + this.resManager.GetString("Off") + "'");
			this.ScriptManager.ClientObjects.ModifyClientObject("defaultStrings['ok']", "'" + this.resManager.GetString("Ok") + "'");
			this.ScriptManager.ClientObjects.ModifyClientObject("defaultStrings['warning']", "'" + this.resManager.GetString("Warning") + "'");
			this.ScriptManager.ClientObjects.ModifyClientObject("defaultStrings['disabled']", "'" + this.resManager.GetString("Disabled") + "'");
			this.ScriptManager.ClientObjects.ModifyClientObject("defaultStrings['enabled']", "'" + this.resManager.GetString("Enabled") + "'");
			this.ScriptManager.ClientObjects.ModifyClientObject("defaultStrings['notinstalled']", "'" + this.resManager.GetString("NotInstalled") + "'");
			this.ScriptManager.ClientObjects.ModifyClientObject("defaultStrings['installed']", "'" + this.resManager.GetString("Installed") + "'");
			this.ScriptManager.ClientObjects.ModifyClientObject("defaultStrings['critical']", "'" + this.resManager.GetString("Critical") + "'");
			this.ScriptManager.ClientObjects.ExecuteScript("#thisObj.backgrounds = new Array();");
			this.ScriptManager.ClientObjects.ModifyClientObject("backgrounds['green']", "'" + ResourceDealer.GetResourceLink("green_bg.gif", "ExpandableStatusControl") + "'");
			this.ScriptManager.ClientObjects.ModifyClientObject("backgrounds['yellow']", "'" + ResourceDealer.GetResourceLink("yellow_bg.gif", "ExpandableStatusControl") + "'");
			this.ScriptManager.ClientObjects.ModifyClientObject("backgrounds['red']", "'" + ResourceDealer.GetResourceLink("red_bg.gif", "ExpandableStatusControl") + "'");
			this.ScriptManager.ClientObjects.ExecuteScript("#thisObj.menuImages = new Array();");
			this.ScriptManager.ClientObjects.ModifyClientObject("menuImages['green']", "'" + ResourceDealer.GetResourceLink("green.gif","ExpandableStatusControl") + "'");
			this.ScriptManager.ClientObjects.ModifyClientObject("menuImages['yellow']", "'" + ResourceDealer.GetResourceLink("yellow.gif", "ExpandableStatusControl") + "'");
			this.ScriptManager.ClientObjects.ModifyClientObject("menuImages['red']", "'" + ResourceDealer.GetResourceLink("red.gif","ExpandableStatusControl") + "'");
			this.ScriptManager.ClientObjects.ExecuteScript("#thisObj.menuHoverImages = new Array();");
			// A disabled control gets plain icons as hover images, matching the rule in the Status
			// setter.
			if(this.Enabled==true){
				this.ScriptManager.ClientObjects.ModifyClientObject("menuHoverImages['green']", "'" + ResourceDealer.GetResourceLink("green_hover.gif", "ExpandableStatusControl") + "'");
				this.ScriptManager.ClientObjects.ModifyClientObject("menuHoverImages['yellow']", "'" + ResourceDealer.GetResourceLink("yellow_hover.gif", "ExpandableStatusControl") + "'");
				this.ScriptManager.ClientObjects.ModifyClientObject("menuHoverImages['red']", "'" + ResourceDealer.GetResourceLink("red_hover.gif","ExpandableStatusControl") + "'");
			}
			else{
				this.ScriptManager.ClientObjects.ModifyClientObject("menuHoverImages['green']", "'" + ResourceDealer.GetResourceLink("green.gif", "ExpandableStatusControl") + "'");
				this.ScriptManager.ClientObjects.ModifyClientObject("menuHoverImages['yellow']", "'" + ResourceDealer.GetResourceLink("yellow.gif", "ExpandableStatusControl") + "'");
				this.ScriptManager.ClientObjects.ModifyClientObject("menuHoverImages['red']", "'" + ResourceDealer.GetResourceLink("red.gif","ExpandableStatusControl") + "'");
			}
			// Current status name for the client, for example 'Warning'.
			this.ScriptManager.ClientObjects.ModifyClientObject("status", "'" + this.Status.ToString() + "'");

			// The submenu is rebuilt from scratch on each render, so changes to Status or to
			// enable requests made since OnLoad take effect.
			ComponentArt.Web.UI.MenuItem tmpMenuItem = this.statusMenu.Items[0];
			tmpMenuItem.Items.Clear();
			foreach (MenuItemControl tmpMenuItemControl in this.MenuItemControls)
			{
				// With ShowNextItemsOnly set, the item whose Value equals the status name is left
				// out; with status Off, an item valued Off is skipped and one valued On is kept.
				if (this.ShowNextItemsOnly)
				{
					if (tmpMenuItemControl.Value != this.Status.ToString())
						tmpMenuItem.Items.Add(tmpMenuItemControl.caMenuItem);
					else
						tmpMenuItem.Items.Remove(tmpMenuItemControl.caMenuItem);
				}
				else
					tmpMenuItem.Items.Add(tmpMenuItemControl.caMenuItem); //MenuItemControl is not INamingContainer so we need to not include it as a child.

				// Under a Full request, only items whose controls called EnableControl remain;
				// with items A and B where only A asked, just A is left.
				if (EnableRequest == EnableRequestType.Full && !_childControlsRequestingToEnable.Contains(tmpMenuItemControl) && tmpMenuItem.Items.Contains(tmpMenuItemControl.caMenuItem))
					tmpMenuItem.Items.Remove(tmpMenuItemControl.caMenuItem);
			}
			// The top item is usable only when the control is enabled and no Partial request is
			// active; NotRequested and Full both leave it enabled.
			if (!this.Enabled || EnableRequest == EnableRequestType.Partial)
				tmpMenuItem.Enabled = false;
			else
				tmpMenuItem.Enabled = true;

			base.OnPreRender(e);
		}


		/// <summary>
		/// Outcome of enable requests: NotRequested, Partial (no-items icon and a disabled top
		/// item) or Full (only the requesting items are shown).
		/// </summary>
		enum EnableRequestType
		{
			NotRequested,
			Partial,
			Full
		}
		/// <summary>
		/// Any EnableControl call gives Partial, raised to Full if at least one caller is among
		/// MenuItemControls; calls only from other controls stay Partial. With no calls, ReadOnly
		/// alone gives Partial, and otherwise the result is NotRequested.
		/// </summary>
		private EnableRequestType EnableRequest
		{
			get 
			{
				EnableRequestType answer = EnableRequestType.NotRequested;

				// if controls requested to be enabled, enable them. If they don't, disable control.
				if ( _childControlsRequestingToEnable.Count > 0 )
				{
					answer = EnableRequestType.Partial;
					foreach (MenuItemControl tmpMenuItemControl in this.MenuItemControls) // for each child controls in this, see if they are requesting to be enabled.
					{
						if (_childControlsRequestingToEnable.Contains(tmpMenuItemControl))
						{
							answer = EnableRequestType.Full;
							break;
						}
					}						
				}
				else if (this.ReadOnly == true)	// Check if we are in readonly mode. The children don't know about this.
					answer = EnableRequestType.Partial;

				return answer;
			}
		}
	

		/// <summary>
		/// Parses the item's Value as an ExpandableStatus name, case-sensitively, unlike the
		/// hidden-field parse; a value that does not parse leaves Status as it was.
		/// MenuItemSelected is raised either way, with the menu as sender.
		/// </summary>
		private void ContextMenuItem_Selected(object sender, ComponentArt.Web.UI.MenuItemEventArgs e)
		{
			try
			{
				Status = (ExpandableStatus) Enum.Parse( typeof(ExpandableStatus), ((NavigationNode) e.Item).Value);
			}
			catch{}
			
			if (MenuItemSelected!=null)
			{
				MenuItemEventArgs mie = new MenuItemEventArgs();
				mie.MenuItem = e.Item;
				MenuItemSelected(sender, mie);
			}
		}

	}
}
