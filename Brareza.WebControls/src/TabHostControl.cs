/*
 * Builds a tabbed container from ComponentArt pieces. Each TabControl child is wrapped in a
 * PageView of a MultiPage, and a matching TabStripTab is added to a TabStrip linked to that
 * MultiPage. The selected index lives in a hidden input, so it posts back with the form and can be
 * restored from saved personalization settings. Child controls are built during Init: the strip,
 * item looks and content styles are configured, and SetupTabLocation orders the strip and content
 * for top or bottom tabs. RenderBeginTag clamps the selection, wires a client command for each tab
 * by its load method, and registers the strip, pages and hidden field with the script manager.
 */
using System;
using System.Resources;
using System.Reflection;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Drawing;
using ComponentArt.Web.UI;
using System.Runtime.InteropServices;
using Brareza.Profiling.CodeProfiling;
using TabstripDic = System.Collections.Generic.Dictionary<string, ComponentArt.Web.UI.TabStripTab>;

namespace Brareza.WebControls
{
	/// <summary>
	/// A control that implements a set of non browser height dependent ComponentArt tabs.
	/// </summary>
	[ParseChildren(false),
	PersistChildren(true),
	ToolboxData("<{0}:TabHostControl runat=server></{0}:TabHostControl>"),
	ToolboxBitmap(typeof(TabHostControl),"TabHostControl.TabHostControl.bmp"),
	Designer(typeof(TabHostControlDesigner),typeof(IDesigner)),
	ControlBuilderAttribute(typeof(BrarezaCompositeControlBuilder)),
	RenderCssAndJSFiles(true, true),
	Guid("4B1E3D6C-7912-4c26-878E-2C7F18360B0E")]
	public class TabHostControl : BrarezaCompositeControl, IPersonalization
	{
		/// <summary>
		/// Only the Top value is tested anywhere; every other value gets the bottom layout, classes
		/// and icons.
		/// </summary>
		private TabLocation _TabLocation;
		/// <summary>
		/// Read only when child controls are built, which OnInit forces, so later changes do not
		/// alter the content positioning.
		/// </summary>
		private bool _UseStaticPositioning;
		/// <summary>
		/// Adding to this collection raises ItemAdded, which creates the paired page view and strip
		/// tab.
		/// </summary>
		public TabCollection Tabs = new TabCollection();
		/// <summary>
		/// Tab i of this strip pairs with page view i of MultiPage1, and the render code relies on
		/// that index match.
		/// </summary>
		internal ComponentArt.Web.UI.TabStrip TabStrip1 = new ComponentArt.Web.UI.TabStrip();
		/// <summary>
		/// Its LookId is set in CreateChildControls to match the strip's default look id, which
		/// ties these styles to the tabs.
		/// </summary>
		internal ComponentArt.Web.UI.ItemLook DefaultLook = new ComponentArt.Web.UI.ItemLook();
		internal ComponentArt.Web.UI.ItemLook SelectedLook = new ComponentArt.Web.UI.ItemLook();
		internal ComponentArt.Web.UI.MultiPage MultiPage1 = new ComponentArt.Web.UI.MultiPage();
		/// <summary>
		/// Holds the selected index as text, so it posts back with the form and client script can
		/// update it; it starts at "0".
		/// </summary>
		private System.Web.UI.HtmlControls.HtmlInputHidden selectedTabHidden = new System.Web.UI.HtmlControls.HtmlInputHidden();
		private string _clientSideOnPersonalizationCallBack = string.Empty;

		public TabHostControl()
		{
			// RenderBeginTag uses the script manager to register client objects and run the
			// selected tab's command.
			this.EnableScriptManager = true;
			this.selectedTabHidden.Value = "0";
			this.Tabs.ItemAdded +=new TabCollectionEventHandler(Tabs_ItemAdded);
		}

		/// <summary>
		/// IDs come from the current counts, so the first added tab gets PageView0 and Tab0 and the
		/// second gets PageView1 and Tab1. Because of AutoPostBackOnSelect false, selecting a tab
		/// causes no postback.
		/// </summary>
		private void Tabs_ItemAdded(TabControl tabControl) 
		{
			ComponentArt.Web.UI.PageView PageView = new ComponentArt.Web.UI.PageView();
			PageView.ID = "PageView" + this.MultiPage1.PageViews.Count.ToString();
			PageView.Controls.Add(tabControl);
			this.MultiPage1.PageViews.Add(PageView);

			ComponentArt.Web.UI.TabStripTab Tab = new ComponentArt.Web.UI.TabStripTab();
			Tab.ID = "Tab" + this.TabStrip1.Tabs.Count.ToString();
			Tab.AutoPostBackOnSelect = false;
			this.TabStrip1.Tabs.Add(Tab);
		}

		[Category("Brareza"), Localizable(false), Description("The zero-based index of the selected tab."), DefaultValue("")]
		public int SelectedTab
		{
			get
			{
				// Parsed from the hidden field on each read, so a value that was posted back or
				// restored is what callers see.
				return int.Parse(selectedTabHidden.Value);
			}
			set
			{
				selectedTabHidden.Value = value.ToString();
			}
		}

		/// <summary>
		/// The location of the tabs in the TabHostControl.
		/// </summary>
		[DefaultValue(""), Localizable(false), Category("Brareza"),Description("The location of the tabs in the TabHostControl.")]
		public TabLocation TabLocation
		{
			get
			{
				return this._TabLocation;
			}
			set
			{
				this._TabLocation = value;
				// Re-running the setup reapplies the CSS classes, padding and icons for the new
				// location.
				SetupTabLocation();
			}
		}

		/// <summary>
		/// Control the positioning of the content area.
		/// </summary>
		[DefaultValue(false), Localizable(false), Category("Brareza"),Description("Whether tab content section uses static css positioning.")]
		public bool UseStaticPositioning
		{
			get
			{
				return this._UseStaticPositioning;
			}
			set
			{
				this._UseStaticPositioning = value;
			}
		}

		/// <summary>
		/// An optional width setting of the TabHostControl.
		/// </summary>
		[DefaultValue("100%"), Localizable(false), Description("An optional width setting of the TabHostControl.")]
		public override Unit Width
		{
			get
			{
				// Width is kept on the MultiPage rather than on this control's own style, so it
				// sizes the content area.
				return MultiPage1.Width;
			}
			set
			{
				MultiPage1.Width = value;
			}
		}

		/// <summary>
		/// The settings string is the selected tab index, so "2" selects the third tab.
		/// Convert.ToInt32 throws on non-numeric text and returns 0 for null.
		/// </summary>
		public void LoadUserSettings(string properties)
		{
			this.SelectedTab = Convert.ToInt32(properties);
		}

		/// <summary>
		/// An optional javascript function call to call when a ClientSideOnPersonalizationCallBack is made from the PagePersonalization object
		/// </summary>
		/// <example>SomeJavascriptFunction(1,2,3)</example>
		[Bindable(true), Category("Brareza"), DefaultValue(""), Localizable(false), Description("Setting this on On_Init - this will be called by the PagePersonalizationCtrl object.")]
		public string ClientSideOnPersonalizationCallBack
		{
			get	{ return _clientSideOnPersonalizationCallBack;}
			set { _clientSideOnPersonalizationCallBack = value;}
		}
		
		protected override HtmlTextWriterTag TagKey
		{
			get
			{
				// The outer element renders as a div.
				return HtmlTextWriterTag.Div;
			}
		}

		/// <summary>
		/// Picks CSS classes and edge icons for normal, hover and selected tabs. Top uses the plain
		/// image set and any other location uses the bottom_ set. Only the default look gets hover
		/// images.
		/// </summary>
		protected void SetupTabStripIcons()
		{
			if (this._TabLocation == TabLocation.Top)
			{
				DefaultLook.CssClass = "DefaultTab";
				DefaultLook.HoverCssClass = "DefaultTabHover";
				DefaultLook.LeftIconUrl = ResourceDealer.GetResourceLink("tab_left_icon.gif","TabHostControl");
				DefaultLook.RightIconUrl = ResourceDealer.GetResourceLink("tab_right_icon.gif","TabHostControl");
				DefaultLook.HoverLeftIconUrl = ResourceDealer.GetResourceLink("hover_tab_left_icon.gif","TabHostControl");
				DefaultLook.HoverRightIconUrl = ResourceDealer.GetResourceLink("hover_tab_right_icon.gif","TabHostControl");

				SelectedLook.CssClass = "SelectedTab";
				SelectedLook.LeftIconUrl = ResourceDealer.GetResourceLink("selected_tab_left_icon.gif","TabHostControl");
				SelectedLook.RightIconUrl = ResourceDealer.GetResourceLink("selected_tab_right_icon.gif","TabHostControl");
			}
			else
			{
				DefaultLook.CssClass = "BottomDefaultTab";
				DefaultLook.HoverCssClass = "BottomDefaultTabHover";
				DefaultLook.LeftIconUrl = ResourceDealer.GetResourceLink("bottom_tab_left_icon.gif","TabHostControl");
				DefaultLook.RightIconUrl = ResourceDealer.GetResourceLink("bottom_tab_right_icon.gif","TabHostControl");
				DefaultLook.HoverLeftIconUrl = ResourceDealer.GetResourceLink("bottom_hover_tab_left_icon.gif","TabHostControl");
				DefaultLook.HoverRightIconUrl = ResourceDealer.GetResourceLink("bottom_hover_tab_right_icon.gif","TabHostControl");

				SelectedLook.CssClass = "BottomSelectedTab";
				SelectedLook.LeftIconUrl = ResourceDealer.GetResourceLink("bottom_selected_tab_left_icon.gif","TabHostControl");
				SelectedLook.RightIconUrl = ResourceDealer.GetResourceLink("bottom_selected_tab_right_icon.gif","TabHostControl");
			}
		}

		protected override void CreateChildControls()
		{
			using (CodeProfiler.StartProfiling(this.GetType().FullName, "CreateChildControls"))
			{
				//TabHostControl
				selectedTabHidden.ID = "selectedTabHidden";
				// The hidden field is added first, so it comes before the strip and content in
				// Controls.
				this.Controls.Add(selectedTabHidden);

				TabStrip1.ID = "TabStrip";
				// The strip keeps no view state; at render its selection is set again from the
				// hidden field.
				TabStrip1.EnableViewState = false;
				TabStrip1.ScrollingEnabled = false;
				// These ids must match the LookId values assigned to DefaultLook and SelectedLook
				// below.
				TabStrip1.DefaultItemLookId = "DefaultTabLook";
				TabStrip1.DefaultSelectedItemLookId = "SelectedTabLook";
				TabStrip1.DefaultDisabledItemLookId = "DisabledTabLook";
				TabStrip1.DefaultGroupTabSpacing = new System.Web.UI.WebControls.Unit("1px");
				TabStrip1.ImagesBaseUrl = "";

				MultiPage1.ID = "MultiPage";

				if (this.UseStaticPositioning)
				{
					MultiPage1.Style.Add(System.Web.UI.HtmlTextWriterStyle.Position, "static");
				}
				else
				{
					MultiPage1.Style.Add(System.Web.UI.HtmlTextWriterStyle.Position, "relative");
				}
				
				
				// Linking the strip to the MultiPage by ID lets tab selection switch page views.
				this.TabStrip1.MultiPageId = this.MultiPage1.ID;

				DefaultLook.LookId = "DefaultTabLook";
				// Left and right icons are 3 wide around a label padded 10 on each side. Default
				// icon heights are fixed here, while the selected look's heights are set per
				// location in SetupTabLocation.
				DefaultLook.LabelPaddingLeft = new System.Web.UI.WebControls.Unit("10");
				DefaultLook.LabelPaddingRight  = new System.Web.UI.WebControls.Unit("10");
				DefaultLook.LeftIconWidth = new System.Web.UI.WebControls.Unit("3");
				DefaultLook.LeftIconHeight = new System.Web.UI.WebControls.Unit("21");
				DefaultLook.RightIconWidth = new System.Web.UI.WebControls.Unit("3");
				DefaultLook.RightIconHeight = new System.Web.UI.WebControls.Unit("21");
				SelectedLook.LookId = "SelectedTabLook";
				SelectedLook.LabelPaddingLeft = new System.Web.UI.WebControls.Unit("10");
				SelectedLook.LabelPaddingRight = new System.Web.UI.WebControls.Unit("10");
				SelectedLook.LeftIconWidth = new System.Web.UI.WebControls.Unit("3");
				SelectedLook.RightIconWidth = new System.Web.UI.WebControls.Unit("3");



				//explicitly set tabcontent section to display
				MultiPage1.Style.Add(System.Web.UI.HtmlTextWriterStyle.Display, "block");

				//show scrollbar inside tabcontent section as needed
				MultiPage1.Style.Add(System.Web.UI.HtmlTextWriterStyle.Overflow, "auto");
				// Runs after the looks are configured, because it also adds the strip and
				// MultiPage in location order and registers the looks on the strip.
				SetupTabLocation();
				
				base.CreateChildControls();
			}
		}

		/// <summary>
		/// With Top, the strip is added before the MultiPage so it renders above it; otherwise the
		/// MultiPage comes first and the strip renders below. Selected icon heights are 21 for top
		/// and 22 for bottom, with label padding adjusted to match.
		/// </summary>
		private void SetupTabLocation()
		{
			if (this._TabLocation == TabLocation.Top)
			{
				TabStrip1.CssClass = "TopTabGroup";
				MultiPage1.CssClass = "MultiPage";
				SelectedLook.LabelPaddingTop = new System.Web.UI.WebControls.Unit("4");
				SelectedLook.LabelPaddingBottom = new System.Web.UI.WebControls.Unit("4");
				DefaultLook.LabelPaddingTop = new System.Web.UI.WebControls.Unit("5");
				DefaultLook.LabelPaddingBottom = new System.Web.UI.WebControls.Unit("4");
				SelectedLook.LeftIconHeight = new System.Web.UI.WebControls.Unit("21");
				SelectedLook.RightIconHeight = new System.Web.UI.WebControls.Unit("21");

				this.Controls.Add(this.TabStrip1);
				this.Controls.Add(this.MultiPage1);
			}
			else
			{
				TabStrip1.CssClass = "BottomTabGroup";
				MultiPage1.CssClass = "MultiPageWithBottomTabs";
				SelectedLook.LabelPaddingTop = new System.Web.UI.WebControls.Unit("3");
				SelectedLook.LabelPaddingBottom = new System.Web.UI.WebControls.Unit("5");
				DefaultLook.LabelPaddingTop = new System.Web.UI.WebControls.Unit("3");
				DefaultLook.LabelPaddingBottom = new System.Web.UI.WebControls.Unit("6");
				SelectedLook.LeftIconHeight = new System.Web.UI.WebControls.Unit("22");
				SelectedLook.RightIconHeight = new System.Web.UI.WebControls.Unit("22");

				this.Controls.Add(this.MultiPage1);
				this.Controls.Add(this.TabStrip1);
			}
			// Icons are applied before the looks are added to the strip's ItemLooks.
			SetupTabStripIcons();
			TabStrip1.ItemLooks.Add(DefaultLook);
			TabStrip1.ItemLooks.Add(SelectedLook);
		}

		protected override void OnInit(EventArgs e)
		{
			// Child controls are built during Init, so the hidden field, strip and pages exist
			// before the later page stages run.
			this.EnsureChildControls();
			
			base.OnInit(e);
		}

		protected override void OnPreRender(EventArgs e)
		{
			this.Style.Add(HtmlTextWriterStyle.Position, "relative");
			// Any assigned value is replaced, so the personalization callback always calls this
			// control's client-side saveSettings.
			ClientSideOnPersonalizationCallBack = string.Format("{0}.saveSettings();", this.ClientID);

			base.OnPreRender (e);
		}

		/// <summary>
		/// Finishes client wiring just before the outer tag is written, when every tab has been
		/// added.
		/// </summary>
		public override void RenderBeginTag(HtmlTextWriter writer)
		{
			using (CodeProfiler.StartProfiling(this.GetType().FullName, "RenderBeginTag"))
			{
				this.EnsureChildControls();
				
				ComponentArt.Web.UI.ClientTemplate clientTemplate = new ComponentArt.Web.UI.ClientTemplate();
				// Each tab label renders in a focusable span. Focus and blur call the strip's
				// hover handlers on the element four levels up, and Space (32) or Enter (13)
				// selects the tab by its data item id.
				clientTemplate.Controls.Add(new System.Web.UI.LiteralControl("<span tabindex=\"0\" style=\"white-space:nowrap;\" onfocus=\"ComponentArt_TabStrip_TabMouseOver(this.parentNode.parentNode.parentNode.parentNode,event);\" onblur=\"ComponentArt_TabStrip_TabMouseOut(this.parentNode.parentNode.parentNode.parentNode,event);\" onkeypress=\"try{if ((getKeyCode(event) == 32) || (getKeyCode(event) == 13)){ var tabId = '##DataItem.ID##'; " + TabStrip1.ClientID + ".selectTabById(tabId) }}catch(e){}\">##DataItem.Text##</span>"));
				clientTemplate.ID = "TabClientTemplate";
				TabStrip1.ClientTemplates.Add(clientTemplate);

				// Defines a global function named after this control's ClientID and gives its name
				// to the strip. The function returns true only when a window property with that
				// ClientID name is defined.
				TabStrip1.ClientSideOnTabSelect = "window.awcTestTabInit" + this.ClientID + " = function(){if(window." + this.ClientID + "!= undefined){return true;} else{ return false;}};awcTestTabInit" + this.ClientID;			

				// Set height of pageviews container
				if (this.Height != Unit.Empty)
					if (this.Height.Type == UnitType.Pixel)
						this.MultiPage1.Height = Unit.Pixel(int.Parse(this.Height.ToString().Replace("px","")) - 24);
					else if (this.Height.Type == UnitType.Percentage)
						this.MultiPage1.Height = Unit.Percentage(int.Parse(this.Height.ToString().Replace("%","")) - 6);
		
				if(this.TabStrip1.Tabs.Count > 0)
				{
					// Clamps the stored index down to the last tab; for example, 5 with 3 tabs
					// becomes 2. The strip tab and page view with that index are then selected.
					if(SelectedTab > this.TabStrip1.Tabs.Count - 1)
					{
						SelectedTab = this.TabStrip1.Tabs.Count - 1;
					}
					this.TabStrip1.SelectedTab = this.TabStrip1.Tabs[SelectedTab];
					this.MultiPage1.SelectedIndex = SelectedTab;
	
					for(int i=0;i<this.MultiPage1.PageViews.Count;i++)
					{
						// Each page view's first child is the TabControl placed there by
						// Tabs_ItemAdded.
						TabControl tabControl = (TabControl)this.MultiPage1.PageViews[i].Controls[0];
						if (!string.IsNullOrEmpty(tabControl.ContentUrl))
						{
							MultiPage1.PageViews[i].CssClass = "awcPV";
						}
						tabControl.Height = Unit.Percentage(100);
						// URL tabs: Standard sets the iframe src now, Delayed passes the iframe id
						// and URL to the client loadDelayedUrlTab, and the other methods call
						// loadTab.
						if (!string.IsNullOrEmpty(tabControl.ContentUrl))
						{
							if (tabControl.LoadMethod == TabLoadMethods.Standard )
							{
								tabControl.iframe.Attributes.Add("src", tabControl.ContentUrl);
							}
							if (tabControl.LoadMethod == TabLoadMethods.Delayed) 
							{
								TabStrip1.Tabs[i].ClientSideCommand = this.ClientID + ".loadDelayedUrlTab(" + i + ", \"" + tabControl.iframe.ClientID + "\", \"" + tabControl.ContentUrl + "\")";
							}
							else 
							{
								TabStrip1.Tabs[i].ClientSideCommand = this.ClientID + ".loadTab(" + i + ")";
							}
						} 
						else 
						{
							// Tabs without a URL: Delayed loads through the client loadAjaxTab
							// with the tab's callback control, and the other methods call loadTab.
							if (tabControl.LoadMethod == TabLoadMethods.Delayed) 
							{
								TabStrip1.Tabs[i].ClientSideCommand = this.ClientID + ".loadAjaxTab(" + i + ", " + tabControl.TabCallback.ClientID + ")";
							}
							else 
							{
								TabStrip1.Tabs[i].ClientSideCommand = this.ClientID + ".loadTab(" + i + ")";
							}
						}
						// Text and visibility are copied from the TabControl on every render.
						TabStrip1.Tabs[i].Text = ((TabControl)this.MultiPage1.PageViews[i].Controls[0]).Text;
						TabStrip1.Tabs[i].ClientTemplateId = "TabClientTemplate";
						TabStrip1.Tabs[i].Visible = ((TabControl)this.MultiPage1.PageViews[i].Controls[0]).Visible;
						
						if (!string.IsNullOrEmpty(tabControl.ClientSideOnSelect))
						{
							// The tab's own select script is stored at index i of the client
							// clientSideOnSelect object.
							this.ScriptManager.ClientObjects.ModifyClientObject("clientSideOnSelect[" + i + "]", tabControl.ClientSideOnSelect);
						}
					}
				}
				
				// These names are how client script reaches the hidden field, strip and MultiPage.
				this.ScriptManager.ClientObjects.AddControl("selectedTabHidden", this.selectedTabHidden, Brareza.WebControls.ScriptManager.ClientObject.ServerControlType.HtmlElement);
				this.ScriptManager.ClientObjects.AddControl("tabStrip", this.TabStrip1, Brareza.WebControls.ScriptManager.ClientObject.ServerControlType.ClientObject);
				this.ScriptManager.ClientObjects.AddControl("multiPage", this.MultiPage1, Brareza.WebControls.ScriptManager.ClientObject.ServerControlType.ClientObject);

				if (this.TabStrip1.Tabs.Count > 0)
				{
					// Runs the selected tab's client command at startup, so the initially selected
					// tab loads its content the same way a clicked tab does.
					this.ScriptManager.ClientObjects.ExecuteScript(this.TabStrip1.Tabs[SelectedTab].ClientSideCommand);
				}

				// The ID carries a _dom suffix only while the outer tag is written, so the div's
				// id differs from the ClientID used for the client object. The suffix is removed
				// again afterwards.
				ID = ID + "_dom";
				base.RenderBeginTag(writer);
				ID = ID.Replace("_dom", "");
			}
		}

		/// <summary>
		/// Markup children go through Tabs, which builds their page views and strip tabs. Any
		/// object that is not a TabControl throws ArgumentException with the TabError resource text
		/// and the type name.
		/// </summary>
		protected override void AddParsedSubObject(object obj)
		{
			ResourceManager resManager = new ResourceManager(MethodInfo.GetCurrentMethod().ReflectedType);
			if (obj is TabControl)
			{
				this.Tabs.Add((TabControl)obj);
			}
			else
			{
				throw new ArgumentException(resManager.GetString("TabError") + " " + obj.GetType().ToString());
			}
		}
	}
}
