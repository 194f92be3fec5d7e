/*
 * Renders a breadcrumb trail as a div that holds a one-row table. The left cell lists crumbs
 * fetched from an IBreadCrumbProvider, and the right cell holds optional extra controls; a menu
 * control and a callback control are added alongside. CreateChildControls adds the menu and takes
 * its data source from the provider's ContextMenuDataProvider. OnPreRender asks the provider for
 * up to 250 crumbs, wraps each in a BreadCrumbItemControl, picks the background image from the
 * provider's colour and builds the table. RenderBeginTag then emits client script that creates one
 * client object per crumb and links it to that crumb's DOM element. The callback handler returns
 * the same crumb list as escaped XML.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Collections;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Runtime.InteropServices;
using System.Web.UI.HtmlControls;
using ComponentArt.Web.UI;
using System.Drawing;
using Brareza.Profiling.CodeProfiling;

namespace Brareza.WebControls
{
	[ToolboxData("<{0}:BreadCrumbControl runat=server></{0}:BreadCrumbControl>")]
	[ToolboxBitmap(typeof(BreadCrumbControl), "BreadCrumbControl.BreadCrumbControl.bmp")]
	[Guid("CB44EF9D-A273-4a32-B94F-E3FD50FCD06B")]
	[Designer(typeof(BreadCrumbControlDesigner))]
	[RenderCssAndJSFiles(true,true)]
	public class BreadCrumbControl : BrarezaCompositeControl
	{
		#region fields

		/// <summary>
		/// Default arrow image for crumbs that have children; OnPreRender copies it onto each such
		/// item.
		/// </summary>
		private string _RightIconUrl = ResourceDealer.GetResourceLink("breadcrumbarrow.gif", "BreadCrumbControl");

		/// <summary>
		/// Filled once per request in OnPreRender, which adds only BreadCrumbItemControl instances.
		/// RenderBeginTag reads the list later and casts every entry to that type.
		/// </summary>
		private IList<IBreadCrumbNode> _BreadCrumbItems = new List<IBreadCrumbNode>();

		/// <summary>
		/// Supplies the crumbs, the background colour and the menu source. OnPreRender skips crumb
		/// loading when it is null, but the callback handler requires it to be set.
		/// </summary>
		public IBreadCrumbProvider DataProvider;

		private string _CssClass;

		private bool _EnableContextMenuPreloading;

		/// <summary>
		/// Controls shown to the right of the crumbs, one right-aligned cell each, when OnPreRender
		/// builds the layout; the collection is owned by this control.
		/// </summary>
		public ControlCollection RightControlCollection;

		/// <summary>
		/// Crumb id passed to the provider; null asks the provider for its default list of crumbs.
		/// </summary>
		public string SelectedItemId;


		/// <summary>
		/// Holds the crumb cells. It is filled in OnPreRender and registered as an HTML element in
		/// RenderBeginTag, so both stages work on this same instance.
		/// </summary>
		private HtmlTable itemTable = new HtmlTable();
		private MenuControl menu = new MenuControl();
		private CallBack callback = new CallBack();

		#endregion

		#region constructor

		/// <summary>
		/// Sets defaults that OnPreRender relies on: the script manager, an owned right-side
		/// collection, the default background image, the Breadcrumb class and full width.
		/// </summary>
		public BreadCrumbControl()
			: base()
		{
			this.EnableScriptManager = true;
			this.RightControlCollection = new ControlCollection(this);
			this.BackgroundImageUrl = ResourceDealer.GetResourceLink("breadcrumb_bg.gif", "BreadCrumbControl");
			this.CssClass = "Breadcrumb";
			this.Width = new Unit("100%");
		}

		#endregion

		#region properties

		/// <summary>
		/// Get/Set whether the context menu items should be loaded through preloading when
		/// the page is loaded or loaded through a callback when required
		/// </summary>
		[DefaultValue(true)]
		[Category("Brareza"), Description("Gets/Sets whether the context menu items should be pre-loaded or loaded through callback")]
		public bool EnableContextMenuPreloading
		{
			get
			{
				return _EnableContextMenuPreloading;
			}
			set
			{
				_EnableContextMenuPreloading = value;
			}
		}

		#region DataProviderType

		public string DataProviderType
		{
			set
			{
				// Throws when the type name cannot be resolved, because the second argument asks
				// for an exception instead of null.
				Type providerType = Type.GetType(value, true);
				System.Reflection.ConstructorInfo constructor;
				try
				{
					// Only a public parameterless constructor is matched here.
					constructor = providerType.GetConstructor(new Type[] { });
				}
				catch (Exception e)
				{
					throw e;
				}
				// The cast throws when the created object does not implement IBreadCrumbProvider.
				// A successful set replaces any provider assigned earlier.
				this.DataProvider = (IBreadCrumbProvider)constructor.Invoke(new Object[] { });
			}
		}

		#endregion

		#region BackgroundImageUrl

		/// <summary>
		/// Background image of the breadcrumb control.
		/// </summary>
		[Category("Brareza")]
		[Description("Background image of the breadcrumb control.")]
		[Bindable(true)]
		[DefaultValue("awc.axd?r=breadcrumb_bg.gif&r=BreadCrumbControl")]
		[Localizable(false)]
		public string BackgroundImageUrl
		{
			get
			{
				// Stored in view state; an unset value reads as an empty string, which leaves the
				// row's background url empty.
				string backgroundImageUrl = (string)this.ViewState["BackgroundImageUrl"];
				if (backgroundImageUrl != null)
				{
					return backgroundImageUrl;
				}
				else
				{
					return string.Empty;
				}
			}

			set
			{
				this.ViewState["BackgroundImageUrl"] = value;
			}
		}

		#endregion

		#region CssClass

		[Category("Brareza")]
		[Description("Class to use for the BreadCrumbItems.")]
		[Bindable(true)]
		[DefaultValue("BreadCrumb")]
		[Localizable(false)]
		public override string CssClass
		{
			// Kept in a field rather than view state, so it holds the constructor's Breadcrumb
			// value on each request unless set again. OnPreRender copies it to every crumb, and
			// RenderBeginTag sends it to the client object.
			get
			{
				return this._CssClass;
			}
			set
			{
				this._CssClass = value;
			}
		}

		#endregion

		#region RightIconUrl

		[DefaultValue("awc.axd?r=breadcrumbarrow.gif&d=BreadCrumbControl")]
		[Category("Brareza")]
		[Description("The path of the right icon to use for the BreadCrumbItems.")]
		[Bindable(true)]
		[Localizable(false)]
		public string RightIconUrl
		{
			get
			{
				return _RightIconUrl;
			}
			set
			{
				_RightIconUrl = value;
			}
		}

		#endregion

		#region Width

		[DefaultValue("100%")]
		[Description("Width of the control.")]
		[Localizable(false)]
		[Category("Brareza")]
		[Bindable(true)]
		public override Unit Width
		{
			get
			{
				return base.Width;
			}
			set
			{
				base.Width = value;
			}
		}

		#endregion

		#region BreadCrumbItems

		[DefaultValue("")]
		[Category("Brareza")]
		[Description("Collection of BreadCrumbItems.")]
		[Bindable(true)]
		[Localizable(false)]
		[PersistenceMode(PersistenceMode.InnerDefaultProperty)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[NotifyParentProperty(true)]
		private IList<IBreadCrumbNode> BreadCrumbItems
		{
			get
			{
				return this._BreadCrumbItems;
			}
		}

		#endregion

		#region TagKey

		/// <summary>
		/// Gets the <see cref="T:System.Web.UI.HtmlTextWriterTag"></see> value that corresponds to this Web server control. This property is used primarily by control developers.
		/// </summary>
		protected override HtmlTextWriterTag TagKey
		{
			get
			{
				return HtmlTextWriterTag.Div;
			}
		}

		#endregion
		#endregion

		#region methods
		/// <summary>
		/// Raises the <see cref="E:System.Web.UI.Control.PreRender"></see> event.
		/// </summary>
		/// <param name="e">An <see cref="T:System.EventArgs"></see> object that contains the event data.</param>
		protected override void OnPreRender(EventArgs e)
		{
			using (CodeProfiler.StartProfiling(this.GetType().FullName, "OnPreRender"))
			{
				// First get the list of breadcrumbs from the data provider
				if (DataProvider != null)
				{
					IList<IBreadCrumbNode> breadCrumbNodes = new List<IBreadCrumbNode>();
					using (CodeProfiler.StartProfiling(this.GetType().FullName, "GetBreadCrumbs"))
					{
						// Only null counts as no selection here, so an empty string goes to the id
						// overload. Both calls cap the list at 250 entries.
						if (this.SelectedItemId != null)
						{
							breadCrumbNodes = this.DataProvider.GetBreadCrumbs(this.SelectedItemId, 250);
						}
						else
						{
							breadCrumbNodes = this.DataProvider.GetBreadCrumbs(250);
						}
					}
					// Crumbs are appended in the order the provider returns them, and that is the
					// order in which they are laid out.
					foreach (IBreadCrumbNode breadCrumbNode in breadCrumbNodes)
					{
						BreadCrumbItemControl breadCrumbItem = new BreadCrumbItemControl();
						breadCrumbItem.ClientSideOnClick = breadCrumbNode.ClientSideOnClick;
						breadCrumbItem.HasChildren = breadCrumbNode.HasChildren;
						breadCrumbItem.TargetUrl = breadCrumbNode.TargetUrl;
						breadCrumbItem.Text = breadCrumbNode.Text;
						breadCrumbItem.Value = breadCrumbNode.Value;
						// If it has children specify the arrow image so the that item is shown as
						// a dropdown
						if (breadCrumbItem.HasChildren)
						{
							breadCrumbItem.RightIconUrl = ((this.RightIconUrl != string.Empty) ? this.RightIconUrl : string.Empty);
						}

						breadCrumbItem.CssClass = CssClass;
						this._BreadCrumbItems.Add(breadCrumbItem);
					}
					BreadCrumbControlColors backgroundColor;
					using (CodeProfiler.StartProfiling(this.GetType().FullName, "BackgroundColor"))
					{
						backgroundColor = this.DataProvider.BackgroundColor;
					}
					// Maps the provider's colour to a resource image; for example, orange selects
					// jobstasks.gif. The custom case keeps the current URL, and a value with no
					// case, such as White, also leaves it unchanged.
					switch (backgroundColor)
					{
						case BreadCrumbControlColors.teal:
							this.BackgroundImageUrl = ResourceDealer.GetResourceLink("asset.gif", "BreadCrumbControl");
							break;
						case BreadCrumbControlColors.darkblue:
							this.BackgroundImageUrl = ResourceDealer.GetResourceLink("computer.gif", "BreadCrumbControl");
							break;
						case BreadCrumbControlColors.orange:
							this.BackgroundImageUrl = ResourceDealer.GetResourceLink("jobstasks.gif", "BreadCrumbControl");
							break;
						case BreadCrumbControlColors.purple:
							this.BackgroundImageUrl = ResourceDealer.GetResourceLink("policy.gif", "BreadCrumbControl");
							break;
						case BreadCrumbControlColors.blue:
							this.BackgroundImageUrl = ResourceDealer.GetResourceLink("portal.gif", "BreadCrumbControl");
							break;
						case BreadCrumbControlColors.green:
							this.BackgroundImageUrl = ResourceDealer.GetResourceLink("settings.gif", "BreadCrumbControl");
							break;
						case BreadCrumbControlColors.custom:
							this.BackgroundImageUrl = this.BackgroundImageUrl;
							break;
					}
				}
				// Add the callback control
				this.callback.ID = "callback";
				// The callback element is kept out of the layout. When a callback completes, the
				// client calls callbackComplete on this control's client object, which is named by
				// its ClientID.
				this.callback.Style.Add(HtmlTextWriterStyle.Display, "none");
				// callback_Callback serves each request by reading the crumb list from the
				// provider again.
				this.callback.Callback += new CallBack.CallbackEventHandler(this.callback_Callback);
				this.callback.ClientEvents.CallbackComplete = new ClientEvent("function(){" + this.ClientID + ".callbackComplete();}");
				// Registered with the script manager under the name callback.
				this.ScriptManager.ClientObjects.AddControl("callback", this.callback, ScriptManager.ClientObject.ServerControlType.ClientObject);
				this.Controls.Add(this.callback);
				// Add the outer table
				HtmlTable outerTable = new HtmlTable();
				outerTable.ID = "outerTable";
				// Layout is one outer row: a left cell with the crumb table and a right cell with
				// the optional right-side controls. The row carries the background image.
				outerTable.Style.Add(HtmlTextWriterStyle.Width, this.Width.ToString());
				outerTable.Style.Add(HtmlTextWriterStyle.Height, "22px");
				outerTable.Style.Add(HtmlTextWriterStyle.BorderCollapse, "collapse");
				outerTable.Style.Add("border", "0px solid black");
				HtmlTableRow outerTableRow = new HtmlTableRow();
				outerTableRow.Style.Add(HtmlTextWriterStyle.BackgroundImage, "url('" + this.BackgroundImageUrl + "')");
				// Create Breadcrumb table and cell
				HtmlTableCell breadCrumbCell = new HtmlTableCell();
				breadCrumbCell.Style.Add(HtmlTextWriterStyle.Padding, "1px");
				this.itemTable.ID = "ItemTable";
				this.itemTable.Style.Add(HtmlTextWriterStyle.BorderCollapse, "collapse");
				this.itemTable.Style.Add("border", "0px solid black");

				// Add each breadcrumb to the table
				HtmlTableRow breadCrumbRow = new HtmlTableRow();
				int uniqueItemIndex = 0;
				foreach (BreadCrumbItemControl crumb in BreadCrumbItems)
				{
					HtmlTableCell crumbItem = new HtmlTableCell();
					crumbItem.Style.Add(HtmlTextWriterStyle.Padding, "1px");
					crumbItem.Style.Add(HtmlTextWriterStyle.TextAlign, "left");
					// Appends the crumb's position to its ID so sibling crumbs get distinct IDs;
					// the third crumb gets 2 appended. RenderBeginTag builds its scripts from the
					// resulting ClientIDs.
					crumb.ID += uniqueItemIndex;
					crumbItem.Controls.Add(crumb);
					breadCrumbRow.Cells.Add(crumbItem);
					uniqueItemIndex++;
				}
				this.itemTable.Rows.Add(breadCrumbRow);

				breadCrumbCell.Controls.Add(this.itemTable);

				outerTableRow.Cells.Add(breadCrumbCell);

				// Create Right cell
				HtmlTableCell rightCell = new HtmlTableCell();
				rightCell.Style.Add(HtmlTextWriterStyle.Padding, "1px");
				// One right-aligned cell is added per right-side control, and each control is
				// placed in its cell.
				if (RightControlCollection.Count > 0)
				{
					HtmlTable rightControlTable = new HtmlTable();
					rightControlTable.Style.Add(HtmlTextWriterStyle.Width, "100%");
					rightControlTable.Style.Add("border", "0px solid black");
					rightControlTable.Style.Add(HtmlTextWriterStyle.BorderCollapse, "collapse");
					HtmlTableRow rightControlRow = new HtmlTableRow();
					foreach (Control control in RightControlCollection)
					{
						HtmlTableCell rightControlCell = new HtmlTableCell();
						rightControlCell.Style.Add(HtmlTextWriterStyle.Padding, "1px");
						rightControlCell.Style.Add(HtmlTextWriterStyle.TextAlign, "right");
						rightControlCell.Style.Add(HtmlTextWriterStyle.WhiteSpace, "nowrap");
						rightControlCell.Controls.Add(control);
						rightControlRow.Cells.Add(rightControlCell);
					}
					rightControlTable.Rows.Add(rightControlRow);
					rightCell.Controls.Add(rightControlTable);
				}
				// The right cell is added even when it is empty, so the row always has two cells.
				outerTableRow.Cells.Add(rightCell);

				outerTable.Rows.Add(outerTableRow);

				this.Controls.Add(outerTable);

				// Runs last, once every child control is in the tree.
				base.OnPreRender(e);
			}
		}

		/// <summary>
		/// Answers a client callback with the crumb list as an items element holding one item per
		/// crumb, with value and text as attributes. An empty SelectedItemId counts as no selection
		/// here, unlike in OnPreRender.
		/// </summary>
		private void callback_Callback(object sender, CallBackEventArgs e)
		{
			IList<IBreadCrumbNode> breadcrumbs;
			if (string.IsNullOrEmpty(this.SelectedItemId))
			{
				breadcrumbs = this.DataProvider.GetBreadCrumbs(250);
			}
			else
			{
				breadcrumbs = this.DataProvider.GetBreadCrumbs(this.SelectedItemId, 250);
			}
			string callbackData = "<items>";
			foreach (IBreadCrumbNode breadcrumb in breadcrumbs)
			{
				// The value is XML-escaped. Item text escapes ampersands and angle brackets and
				// swaps double quotes for a marker so it cannot close the text attribute early;
				// the client side must reverse the marker.
				callbackData += string.Format("<item value=\"{0}\" text=\"{1}\" />", System.Security.SecurityElement.Escape(breadcrumb.Value), breadcrumb.Text.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "~!~!~!~!~!"));
			}
			callbackData += "</items>";
			// Every angle bracket in the payload, tags included, is replaced by a marker token
			// before writing. For example, <items></items> goes out as
			// awc_LT_spitemsawc_GT_spawc_LT_sp/itemsawc_GT_sp, while the entities from the
			// escaping above stay as they are.
			e.Output.Write(callbackData.Replace("<", "awc_LT_sp").Replace(">", "awc_GT_sp"));
		}

		/// <summary>
		/// Instantiates the control's child controls when the page is loaded.
		/// </summary>
		protected override void CreateChildControls()
		{
			// Adds the menu to the tree. DataProvider must be set before child controls are
			// created, or the menu gets no data source. Preloading takes the value of
			// EnableContextMenuPreloading at this moment.
			using (CodeProfiler.StartProfiling(this.GetType().FullName, "CreateChildControls"))
			{
				// Create the context menu.
				this.menu.EnableIconTheme = true;
				this.menu.Orientation = MenuOrientation.Vertical;
				this.menu.MenuType = MenuControlType.OpenWithScript;
				this.menu.EnablePreloading = EnableContextMenuPreloading;
				using (CodeProfiler.StartProfiling(this.GetType().FullName, "ContextMenuDataProvider"))
				{
					if (this.DataProvider != null) this.menu.DataProvider = this.DataProvider.ContextMenuDataProvider;
				}
				this.Controls.Add(this.menu);

				base.CreateChildControls();
			}
		}

		public override void RenderBeginTag(HtmlTextWriter writer)
		{
			using (CodeProfiler.StartProfiling(this.GetType().FullName, "RenderBeginTag"))
			{
				// An ID is required because the wrapper element's id is built from it below.
				if (ID == null)
				{
					throw new Exception("BreadCrumbControl: You must assign an ID to the control.");
				}
				// Registration happens at render time, after OnPreRender has filled the crumb list
				// and the item table.
				this.ScriptManager.ClientObjects.AddControl("menu", this.menu, ScriptManager.ClientObject.ServerControlType.ClientObject);

				// Each crumb's DOM element, found by its ClientID plus _dom, is declared as a
				// dependency before the scripts below look it up.
				for (int i = 0; i < BreadCrumbItems.Count; i++)
				{
					this.ScriptManager.ClientObjects.AddDependancy("$awc_get('" + ((BreadCrumbItemControl)BreadCrumbItems[i]).ClientID + "_dom')");
				}

				// For each crumb, the script creates a client item stored on window under the
				// crumb's ClientID. It then indexes the item in breadCrumbItems by its escaped
				// value and attaches the DOM element, inner element and text. Crumbs with the same
				// value share one key, so the later crumb replaces the earlier entry. A null URL
				// or value becomes an empty string.
				for (int i = 0; i < BreadCrumbItems.Count; i++)
				{
					string targetUrl = Common.Escaping.Escape(BreadCrumbItems[i].TargetUrl ?? string.Empty, Common.EscapeFor.JavaScript);
					string itemValue = Common.Escaping.Escape(BreadCrumbItems[i].Value ?? string.Empty, Common.EscapeFor.JavaScript);
					this.ScriptManager.ClientObjects.ExecuteScript("window." + ((BreadCrumbItemControl)BreadCrumbItems[i]).ClientID + " = new Brareza_WebControls_BreadCrumbItemControl(#thisObj, '" + targetUrl + "')");
					this.ScriptManager.ClientObjects.ExecuteScript("#thisObj.breadCrumbItems['" + itemValue + "'] = " + ((BreadCrumbItemControl)BreadCrumbItems[i]).ClientID);
					this.ScriptManager.ClientObjects.ExecuteScript("#thisObj.breadCrumbItems['" + itemValue + "'].domElement = $awc_get('" + ((BreadCrumbItemControl)BreadCrumbItems[i]).ClientID + "_dom')");
					this.ScriptManager.ClientObjects.ExecuteScript("#thisObj.breadCrumbItems['" + itemValue + "'].innerDomElement = $awc_get('" + ((BreadCrumbItemControl)BreadCrumbItems[i]).ClientID + "_mainCell').firstChild");
					this.ScriptManager.ClientObjects.ExecuteScript("#thisObj.breadCrumbItems['" + itemValue + "'].text = '" + Common.Escaping.Escape(BreadCrumbItems[i].Text, Common.EscapeFor.JavaScript) + "'");
				}
				this.ScriptManager.ClientObjects.ModifyClientObject("cssClass", "\"" + this.CssClass + "\"");
				this.ScriptManager.ClientObjects.AddControl("breadCrumbItemTable", this.itemTable, ScriptManager.ClientObject.ServerControlType.HtmlElement);
				// Runs after every item and the item table have been registered.
				this.ScriptManager.ClientObjects.ExecuteScript("#thisObj.shrinkBreadCrumb()");
				// This is a single global slot, so with several breadcrumb controls on a page, the
				// last one rendered is the one stored.
				this.ScriptManager.ClientObjects.ExecuteScript("window.awc_breadCrumbControl = #thisObj;");

				// The wrapper div is rendered with the ID plus _dom, the same suffix convention
				// the crumb elements use; the ID is restored right after.
				ID = ID + "_dom";
				base.RenderBeginTag(writer);
				ID = ID.Replace("_dom", "");
			}
		}
		#endregion
	}
}
