using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Drawing;
using ComponentArt.Web.UI;
using ComponentArt.Web.UI.DesignTime;
using System.Runtime.InteropServices;
using System.Collections;
using System.Text.RegularExpressions;
using System.Security.Permissions;

using System.Configuration;


using System.Data.SqlClient;

using System.Security.Principal;

using Brareza;
using Brareza.Common;
using Brareza.Profiling;

// Designer-friendly namespace of the GridControl and GridControl datascope
namespace Brareza.WebControls
{
	/// <summary>
	/// Class encompassing a grid that has a built-in toolbar supplying basic administrative operations, along with other things
	/// </summary>
	[AspNetHostingPermission(SecurityAction.Demand, Level=AspNetHostingPermissionLevel.Minimal)]
	[AspNetHostingPermission(SecurityAction.InheritanceDemand, Level=AspNetHostingPermissionLevel.Minimal)]



	[ToolboxData("<{0}:GridControl runat=server></{0}:GridControl>")]
	[ToolboxBitmap(typeof(GridControl), "GridControl.GridControl.bmp")]
	[Guid("CCC679BC-F25A-4a7f-BDB6-42E97876AFF2")]
    [Designer(typeof(Brareza.WebControls.GridControlDesigner))]
	[DefaultProperty("Text")]
	[RenderCssAndJSFiles(true, true)]
	public partial class GridControl : BrarezaCompositeControl, IPersonalization
	{
  #region GridControl Controls

		/// <summary>
		/// The text to put if there are no items in the grid.
		/// </summary>
        [Bindable(true)]
        [Category("Brareza")]
        [DefaultValue("")]
        [Description("Gets or sets the text to be displayed if the grid is empty.")]
        [Localizable(false)]
		public string EmptyGridText
		{
			get { return Grid.EmptyGridText; }

			// Single quotes are encoded as &#39; after the general escaping. The getter therefore
			// returns the encoded text, not the string that was assigned.
			set	{ Grid.EmptyGridText = Escaping.Escape(value, EscapeFor.Unknown).Replace("'", "&#39;"); }
		}

        [Obsolete("Use IsCallback")]
        public bool IsCallBack
        {
            get
            {
                // Obsolete alias that returns the same result as IsCallback.
                return this.IsCallback;
            }
        }


		/// <summary>
		/// Know - if this is a callback
		/// </summary>
        [Description("Gets whether the callback request was called from the Grid control.")]
        [Bindable(true)]
        [DefaultValue("")]
        [Localizable(false)]
        [Category("Brareza")]
        public bool IsCallback
        {
			// Reports the inner grid's callback state only. Callbacks from the column picker or
			// the general callback are not included.
			get { return Grid.IsCallback; }
		}

        [Description("Gets whether the grid's context menu caused the callback.")]
        [Bindable(true)]
        [DefaultValue("")]
        [Localizable(false)]
        [Category("Brareza")]
        public bool ContextMenuCausedCallback
        {
            get
            {
                // Request parameters are only scanned during a grid callback. Any other request
                // reports false straight away.
                if (this.IsCallback == true)
                {
                    bool returns = false;
                    // The menu's client ID appears in callback parameter names with '$', '{', '}'
                    // and ':' turned into underscores, so the same substitution is applied before
                    // it is used in a pattern.
                    string id = menu.ClientID.Replace("$", "_").Replace("{", "_").Replace("}", "_").Replace(":", "_");
                    string id2 = this.ClientID;
                    // Two name forms are accepted: one built from the cleaned menu ID alone, and
                    // one prefixed with this control's ClientID followed by the menu's raw
                    // ClientID. The middle segment may be any run of letters and digits.
                    Regex id1 = new Regex("Cart_" + id + "_[a-zA-Z0-9]*_Callback");
                    Regex id3 = new Regex("Cart_" + id2 + "_" + menu.ClientID + "_[a-zA-Z0-9]*_Callback");

                    // Request.Params can hold entries without a name, which show up as null keys.
                    // Those are skipped before matching.
                    foreach ( string param in Context.Request.Params.AllKeys)
                    {
                        if (param != null)
                        {
                            // The first matching key is enough, so the scan stops there.
                            if (id1.IsMatch(param) == true || id3.IsMatch(param))
                            {
                                returns = true;
                                break;
                            }
                        }
                    }
                    return returns;

                }
                return false;
            }
        }


        [Description("Gets or sets whether the grid is readonly.")]
        [Bindable(true)]
        [DefaultValue(false)]
        [Localizable(false)]
        [Category("Brareza")]
        public bool ReadOnly
        {
            get
            {
                return _readOnly;
            }
            set
            {
                _readOnly = value;
                // Turning ReadOnly on clears AllowEdit and AllowDelete. Turning it off again does
                // not restore them.
                if (value == true)
                {
                    AllowEdit = false;
                    AllowDelete = false;
                }
            }
        }


		/// <summary>
		/// Whether this is a callback caused by our column picker
		/// </summary>
        [Description("Gets whether this is a callback request of the column picker.")]
        [Bindable(true)]
        [DefaultValue("")]
        [Localizable(false)]
        [Category("Brareza")]
		public bool IsColumnCallback 
		{
			get 
			{
				// When the grid's own callback is used, the column picker callback is not
				// consulted and this is always false.
				if (this.UseInternalGridCallback == true) 
					return false;
				else
				{
					// The column picker runs its own callback, separate from the grid's.
					return columnCallback.IsCallback;
				}
			}
		}

		/// <summary>
		/// Whether we're in a callback caused by this control
		/// </summary>
        [Description("Whether we are in a callback caused by this control")]
        [Bindable(true)]
        [DefaultValue("")]
        [Localizable(false)]
        [Category("Brareza")]
		public bool CausedCallback
		{
			get 
			{
                // True if the grid, the general callback or the column picker callback raised the
                // current callback.
                bool ret = Grid.CausedCallback ||
                           caCallback.CausedCallback ||
                           columnCallback.CausedCallback;
				return ret;             
			}

		}

		// Sorting
		private System.Web.UI.WebControls.SortDirection _SortOrder;
		/// <summary>
		/// Direction the grid should be initially sorted.
		/// </summary>
        [Description("Gets or sets whether the grid is sorted ascending or descending.")]
        [Bindable(true)]
        [DefaultValue(false)]
        [Localizable(false)]
        [Category("Brareza")]
		public System.Web.UI.WebControls.SortDirection SortOrder
		{
			get { return _SortOrder; }

			set
			{
				// The direction is also written to session state under the sort key name plus
				// "_Direction". Setting this property therefore needs a current request with
				// session state available.
				this.Context.Session[ getSortSessionKeyName() + "_Direction" ] = value;
				_SortOrder = value;
			}
		}

		private string _SortBy = "";
		/// <summary>
		/// Column the grid should be initially sorted by.
		/// </summary>
        [Description("Gets or sets the column name the grid should be sorted by.  If this is not set, the grid will not be sorted initially.")]
        [Bindable(true)]
        [DefaultValue(false)]
        [Localizable(false)]
        [Category("Brareza")]
		public string SortBy
		{
			get { return _SortBy; }

			set
			{
				// The column is also written to session state under the sort key name plus
				// "_Column". Setting this property therefore needs a current request with session
				// state available.
				this.Context.Session[ getSortSessionKeyName() + "_Column" ] = value;
				_SortBy = value;
			}
		}

		private string _FilterBy = "";
		/// <summary>
		/// Filter string the grid should be initially filtered by.
		/// </summary>
        [Description("Gets or sets the string the grid should be filtered by.  If this is not set, the grid will not be filtered initially.")]
        [Bindable(true)]
        [DefaultValue(false)]
		[Localizable(false)]
		[Category("Brareza")]
		internal string FilterBy
		{
			get { return _FilterBy; }

			set
			{
				// Stored as given, with no escaping or checking.
				this._FilterBy = value;
			}
		}

		/// <summary>
		/// URL of image to load for ascending sort indicators.
		/// </summary>
        [Description("Url of the image to use for the ascending indicator.")]
        [Bindable(true)]
        [DefaultValue("awc.axd?r=asc.gif&d=GridControl")]
		[Localizable(false)]
		[Category("Brareza")]
		public string SortAscendingImageUrl
		{
			// The image URL lives on the grid level, not on the grid itself.
			get { return caGridLevel.SortAscendingImageUrl; }
			set { caGridLevel.SortAscendingImageUrl = value; }
		}


		/// <summary>
		/// URL of image to load for descending sort indicators.
		/// </summary>
        [Description("Url of the image to use for the descending indicator.")]
        [Bindable(true)]
        [DefaultValue("awc.axd?r=desc.gif&d=GridControl")]
		[Localizable(false)]
		[Category("Brareza")]
		public string SortDescendingImageUrl
		{
			// The image URL lives on the grid level, not on the grid itself.
			get { return caGridLevel.SortDescendingImageUrl; }
			set { caGridLevel.SortDescendingImageUrl = value; }
		}

		/// <summary>
		/// Number of rows to show per page.
		/// </summary>
        [Description("Gets or sets the number of rows shown.")]
        [Bindable(true)]
        [DefaultValue(20)]
		[Localizable(false)]
		[Category("Brareza")]
		public int PageSize
		{
			// The inner grid holds the page size, so no separate copy is kept here.
			get { return Grid.PageSize; }

			set
			{
				// The grouping page size is kept equal to the normal page size, so grouped and
				// ungrouped views show the same number of rows per page.
				Grid.PageSize = value;
				Grid.GroupingPageSize = value;
			}
		}

		/// <summary>
		/// Whether the grid pages its data manually.
		/// </summary>
		public bool EnableManualPagingMode
		{
			get { return _EnableManualPagingMode; }
			set { _EnableManualPagingMode = value; }
		}


		/// <summary>
		/// Whether or not the grid should support client-side group by.
		/// </summary>
        [Description("Gets or sets whether grouping can be applied to the grid.")]
        [Bindable(true)]
        [DefaultValue(true)]
		[Localizable(false)]
		[Category("Brareza")]
		public bool AllowGrouping
		{
			get { return _allowGrouping; }
			set { _allowGrouping = value;  }
		}

		/// <summary>
		/// Whether or not the grid should allow HTML in the content
		/// </summary>
        [Description("Whether to allow HTML in the content for the grid.")]
        [Bindable(true)]
        [DefaultValue(false)]
        [Localizable(false)]
        [Category("Brareza")]
		public bool AllowHtmlContent
		{
			// Passed straight to the inner grid.
			get { return Grid.AllowHtmlContent; }
			set { Grid.AllowHtmlContent = value;  }
		}


		/// <summary>
		/// Optional GROUP BY clause to set after retrieving the grid's data,
		/// as an initial state.
		/// </summary>
        [Description("The grouping (SQL GROUP BY expression) to use on the data.")]
        [Bindable(true)]
        [DefaultValue("")]
		[Localizable(false)]
		[Category("Brareza")]
		public string GroupBy
		{
			// Passed straight to the inner grid, with no checking of the expression here.
			get { return Grid.GroupBy;  }
			set { Grid.GroupBy = value;  }
		}

		/// <summary>
		/// Whether to show the 'Actions' menu in the toolbar.
		/// </summary>
        [Description("Whether to show the actions menu in the toolbar. A column named 'ItemGuid' or 'Guid' must be present in the datasource and Grid columns.")]
        [Bindable(true)]
        [DefaultValue(true)]
		[Localizable(false)]
		[Category("Brareza")]
		public bool ShowActions
		{
			get { return _showActions;  }
			set { _showActions = value;  }
		}


		/// <summary>
		/// Whether to show the 'Delete' button in the toolbar.
		/// </summary>
        [Description("Whether to show the delete button in the toolbar.")]
        [Bindable(true)]
        [DefaultValue(true)]
		[Localizable(false)]
		[Category("Brareza")]
		public bool ShowDelete
		{
			get { return _showDelete;  }
			set { _showDelete = value;  }
		}

		/// <summary>
		/// Whether to show the 'Edit' button in the toolbar.
		/// </summary>
        [Description("Whether to show the edit button in the toolbar.")]
        [Bindable(true)]
        [DefaultValue(true)]
		[Localizable(false)]
		[Category("Brareza")]
		public bool ShowEdit
		{
			get { return _showEdit;  }
			set { _showEdit = value;  }
		}

		private bool _showDetailsCheckbox = false;
		/// <summary>
		/// Whether to show the 'Details' checkbox in the toolbar.
		/// </summary>
        [Description("Whether to show the 'Show Details' checkbox in the toolbar.")]
        [Bindable(true)]
        [DefaultValue(false)]
		[Localizable(false)]
		[Category("Brareza")]
		public bool ShowDetailsCheckbox
		{
			get { return _showDetailsCheckbox;  }
			set { _showDetailsCheckbox = value;  }
		}

		private bool _showDetailsPanel = false;
		/// <summary>
		/// If true, show the div panel that will contain the selected
		/// object's details.
		/// </summary>
        [Description("Whether to show the details panel on the right side of the grid.")]
        [Bindable(true)]
        [DefaultValue(false)]
        [Localizable(false)]
        [Category("Brareza")]
		public bool ShowDetailsPanel
		{
			get { return _showDetailsPanel;  }
			set { _showDetailsPanel = value;  }
		}

		private int _gridWidthWhenDetailsVisible = 350;
		/// <summary>
		/// If the details panel is enabled, determine the width of the grid when the
		/// details panel is shown.  Details panel should move to this position, and
		/// take all remaining width of the grid.
		/// </summary>
        [Description("Width of the grid, in pixels, when the details panel is shown.  The details panel will get all remaining width of the GridControl.")]
        [Bindable(true)]
        [DefaultValue(350)]
        [Localizable(false)]
        [Category("Brareza")]
		public int GridWidthWhenDetailsVisible
		{
			get { return _gridWidthWhenDetailsVisible;  }
            set
            {
                // Zero or a negative width throws, and the previous width is kept.
                if (value <= 0) { throw (new Exception("The value for GridWidth must be greater than zero.")); }
                _gridWidthWhenDetailsVisible = value;
            }
		}

		private bool _enableDetailsPanel = false;
		/// <summary>
		/// Whether the grid we're going to construct should have the ability to
		/// accomodate the details panel functionality.
		/// </summary>
        [Description("Gets/sets whether the details panel functionality will be available.  When this is enabled, the grid will allow client-side handling of showing/hiding a details panel to the right of the grid.  Associated properties control the width of the grid, whether the details panel is to start in a 'shown' state, and whether the 'show details' checkbox should be available on the toolbar.")]
        [Bindable(true)]
        [DefaultValue(false)]
        [Localizable(false)]
        [Category("Brareza")]
		public bool EnableDetailsPanel
		{
			get { return _enableDetailsPanel;  }
			set { _enableDetailsPanel = value;  }
		}


		/// <summary>
		/// Whether to show the 'Add/Remove' dropdown in the toolbar.
		/// </summary>
        [Description("Whether to show the add/remove dropdown in the toolbar.")]
        [Bindable(true)]
        [DefaultValue(false)]
        [Localizable(false)]
        [Category("Brareza")]
		public bool ShowAddRemoveColumns
		{
			get { return _showAddRemoveColumns;  }
			set { _showAddRemoveColumns = value;  }
		}

		/// <summary>
		/// Whether or not to show the 'Refresh' button in the Toolbar.
		/// </summary>
        [Description("Whether to show the grid's refresh button in the toolbar.")]
        [Bindable(true)]
        [DefaultValue(true)]
		[Localizable(false)]
		[Category("Brareza")]
		public bool ShowRefresh
		{
			get { return _showRefresh;  }
			set { _showRefresh = value;  }
		}

		/// <summary>
		/// Whether or not to show the 'Refresh Options' menu in the Toolbar.
		/// </summary>
        [Description("Whether to show the grid's auto refresh menu in the toolbar.  If this value is set to true, ShowRefresh will be set to true.")]
        [Bindable(true)]
        [DefaultValue(true)]
		[Localizable(false)]
		[Category("Brareza")]
		public bool ShowAutoRefresh
		{
			get { return _showAutoRefresh;  }
			set 
			{
				// Showing the auto-refresh menu forces the refresh button on. Hiding the menu
				// leaves the refresh button as it is.
				if (value == true)
				{
					// Assigned through the property, so any logic in the ShowRefresh setter also
					// runs.
					this.ShowRefresh = true;
				}
				_showAutoRefresh = value;  
			}
		}

		private bool _AutoRefresh = false;
		/// <summary>
		/// Whether or not to turn on 'Auto-Refresh' checkbox on grid.
		/// </summary>
        [Description("Whether to turn on the auto-refresh and set its checkbox state.  If this value is set to true, ShowRefresh and ShowAutoRefresh will be set to true.")]
        [Bindable(true)]
        [DefaultValue(false)]
		[Localizable(false)]
		[Category("Brareza")]
		public bool AutoRefresh
		{
			get { return _AutoRefresh;  }
			set 
			{
				// Assigning the current value does nothing. Turning auto-refresh on also shows the
				// refresh button and the auto-refresh menu. Turning it off hides neither.
				if (_AutoRefresh != value)
				{
					if (value == true)
					{
						// The order matters little: both setters only switch displays on, and
						// ShowAutoRefresh also switches ShowRefresh on itself.
						this.ShowRefresh = true;
						this.ShowAutoRefresh = true;
					}
					_AutoRefresh = value;  
				}
			}
		}

		private int _RefreshInterval = 30;
		/// <summary>
		/// Sets the initial refresh interval for the auto-refresh functionality.
		/// Changing it turns on the refresh button and the auto-refresh menu.
		/// </summary>
        [Description("Sets the initial interval to be used by auto-refresh.  If this value is set to true, ShowRefresh and ShowAutoRefresh will be set to true.")]
        [Bindable(true)]
        [DefaultValue(30)]
		[Localizable(false)]
		[Category("Brareza")]
		public int RefreshInterval
		{
			get { return _RefreshInterval;  }
			set 
			{
				// Any change of interval, up or down, shows the refresh button and the
				// auto-refresh menu. Assigning the current value, 30 by default, leaves them
				// alone.
				if (_RefreshInterval != value)
				{
					// Assigned before the field changes, so both displays are on even if the
					// interval is later set back.
					this.ShowRefresh = true;
					this.ShowAutoRefresh = true;
					_RefreshInterval = value;  
				}
			}
		}

        private System.Collections.ArrayList _refreshItems = new ArrayList();
		/// <summary>
		/// Collection of GridRefreshControlItems.
		/// </summary>        
        [Bindable(true)                                          ]
		[PersistenceModeAttribute(PersistenceMode.InnerDefaultProperty)]
		[Category("Brareza")                              ]
		[Description("Collection of webcontrols to put into the 'refresh' dropdown.")                               ]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[NotifyParentProperty(true)]
        [DefaultValue("")]
		[Localizable(false)]
		private System.Collections.ArrayList RefreshItems
		{
			get { return _refreshItems;  }
		}


		/// <summary>
		/// Collection of GridControlColumns.
		/// </summary>        
        [Bindable(true)                                          ]
		[PersistenceModeAttribute(PersistenceMode.InnerDefaultProperty)]
		[Category("Behavior")                              ]
		[Description("Collection of GridControlColumns.")                               ]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[NotifyParentProperty(true)]  
		public GridControlColumnCollection GridControlColumns
		{
			get { return _gridControlColumns;  }
		}

		private GridAddRemoveColumnItemCollection _gridAddRemoveColumnItems = new GridAddRemoveColumnItemCollection();
		/// <summary>
		/// Collection of GridAddRemoveColumnItems.
		/// </summary>
        [Bindable(true)]
		[PersistenceModeAttribute(PersistenceMode.InnerDefaultProperty)]
		[Category("Brareza")]
		[Description("Collection of GridAddRemoveColumnItems.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[NotifyParentProperty(true)]
        [DefaultValue("")]
        [Localizable(false)]
		public GridAddRemoveColumnItemCollection GridAddRemoveColumnItems
		{
			get { return _gridAddRemoveColumnItems;  }
		}

        [Bindable(true)]
        [Category("Brareza")]
        [DefaultValue("")]
        [Description("Setting this on OnInit - this will be called by the PagePersonalizationCtrl object.")]
        [Localizable(false)]
        public string ClientSideOnPersonalizationCallBack
        {
            // Builds a client-side script call that passes the grid's client ID and this control's
            // client ID as double-quoted string arguments.
            get { return "SaveGridSettingsWebService(\"" + GridClientID + "\",\"" + this.ClientID + "\");"; }
        }


		/// <summary>
		/// Whether multiple rows of the grid can be selected.
		/// </summary>
        [Description("Whether multiple rows in the grid can be selected.")]
        [Bindable(true)]
        [DefaultValue(true)]
        [Localizable(false)]
        [Category("Brareza")]
		public bool AllowMultipleSelect
		{
			get { return Grid.AllowMultipleSelect;  }
			// Passed straight to the inner grid.
			set { Grid.AllowMultipleSelect = value;  }
		}


		/// <summary>
		/// Whether to set the selected item into edit mode when clicked.
		/// </summary>
        [Description("Gets or sets whether to switch a selected item into edit mode when clicked.")]
        [Bindable(true)]
        [DefaultValue(false)]
        [Localizable(false)]
        [Category("Brareza")]
		public bool EnableEditOnItemClick
		{
			get { return Grid.EditOnClickSelectedItem;  }
			// Maps to the inner grid's EditOnClickSelectedItem.
			set { Grid.EditOnClickSelectedItem = value;  }
		}


		/// <summary>
		/// GridDataBind event.
		/// </summary>
		public event GridDataBindEventHandler GridDataBind { add { _DataBind += value; } remove { _DataBind -= value; } }


		/// <summary>
		/// ToolbarButtonClick event.
		/// </summary>
        [Description("ToolbarButtonClick event.")]
        [Bindable(true)]
        [DefaultValue("")]
        [Localizable(false)]
        [Category("Brareza")]
        public event ToolbarControl.ButtonClickEventHandler ToolbarButtonClick
        {
            // Handlers are attached straight to the toolbar's event. Toolbar starts as null, so
            // subscribing before a toolbar is assigned throws.
            add { Toolbar.ButtonClick += value; }
            remove { Toolbar.ButtonClick -= value; }
        }


        [Description("ItemUpdate event.  Fires after an update to the grid takes place.")]
        [Bindable(true)]
        [DefaultValue("")]
        [Localizable(false)]
        [Category("Brareza")]
        public event ComponentArt.Web.UI.Grid.GridItemEventHandler ItemUpdate
        {
            // Handlers are attached straight to the inner grid's UpdateCommand event.
            add { Grid.UpdateCommand += value; }
            remove { Grid.UpdateCommand -= value; }
        }

        [Description("ItemCheckChanged event.  Fires after an item is checked or unchecked.")]
        [Bindable(true)]
        [DefaultValue("")]
        [Localizable(false)]
        [Category("Brareza")]
        public event ComponentArt.Web.UI.Grid.ItemCheckChangedEventHandler ItemCheckChanged
        {
            // Handlers are attached straight to the inner grid's ItemCheckChanged event.
            add { Grid.ItemCheckChanged += value; }
            remove { Grid.ItemCheckChanged -= value; }
        }


		/// <summary>
		/// GridPreCallback event.
		/// </summary>
        [Description("GridPreCallback event.  This event is fired by the GridControl's callback event handler before it does any processing of its own.")]
        [Bindable(true)]
        [DefaultValue("")]
        [Localizable(false)]
        [Category("Brareza")]
		public event GridPreCallbackEventHandler OnPreGridCallback;
		public event GridControlPreCallbackEventHandler OnPreGridControlCallback;

		/// <summary>
		/// GridPostCallback event.
		/// </summary>
        [Description("GridPostCallback event.  This event is fired by the GridControl's callback event handler at the end of its own processing.")]
        [Bindable(true)]
        [DefaultValue("")]
        [Localizable(false)]
        [Category("Brareza")]
		public event GridPostCallbackEventHandler OnPostGridCallback;
		public event GridControlPostCallbackEventHandler OnPostGridControlCallback;


		/// <summary>
		/// GridAfterCallback event.
		/// </summary>
        [Description("GridAfterCallback event.  This event is fired at the end of the server-side callback handling cycle.")]
        [Bindable(true)]
        [DefaultValue("")]
        [Localizable(false)]
        [Category("Brareza")]
		public event GridCallbackEventHandler GridAfterCallback { add { _DoGridCallbackExecuted += value; } remove { _DoGridCallbackExecuted -= value; } }


		/// <summary>
		/// GridBeforeCallback event.
		/// </summary>
        [Description("GridBeforeCallback event.  This event is fired at the beginning of the server-side callback handling cycle.")]
        [Bindable(true)]
        [DefaultValue("")]
        [Localizable(false)]
        [Category("Brareza")]
		public event GridCallbackEventHandler GridBeforeCallback { add { _DoGridCallbackBeingExecuted += value; } remove { _DoGridCallbackBeingExecuted -= value; } }

		///<summary>
        ///    The grid fires its Scroll event after a user scrolls the scrollable grid.
        ///    Please note that the scroll event will fire only in scrollable mode, and when server-side scrolling is enabled.
        ///</summary>
        [Description("GridScroll event.  Fires after the grid is scrolled.")]
        [Bindable(true)]
        [DefaultValue("")]
        [Localizable(false)]
        [Category("Brareza")]
        public event ComponentArt.Web.UI.Grid.ScrollEventHandler GridScroll
        {
            // Handlers are attached straight to the inner grid's Scroll event.
            add { Grid.Scroll += value; }
            remove { Grid.Scroll -= value; }
        }


        /// <summary>
        ///   The grid fires its ItemContentCreated event when a server template is instantiated for a cell in a grid item.
        /// </summary>
        [Description("ItemContentCreated event.  Fires when a server template is instantiated for a cell in a GridItem.")]
        [Bindable(true)]
        [DefaultValue("")]
        [Localizable(false)]
        [Category("Brareza")]
        public event ComponentArt.Web.UI.Grid.ItemContentCreatedEventHandler ItemContentCreated
        {
            add { Grid.ItemContentCreated += value; }
            remove { Grid.ItemContentCreated -= value; }
        }


		/// <summary>
        ///    The grid fires its Sort event after a user sorts the grid.
		/// </summary>
        [Description("GridSort event.  Fires after the grid is sorted.")]
        [Bindable(true)]
        [DefaultValue("")]
        [Localizable(false)]
        [Category("Brareza")]
        public event ComponentArt.Web.UI.Grid.SortCommandEventHandler GridSort
        {
            // Handlers are attached straight to the inner grid's SortCommand event.
            add { Grid.SortCommand += value; }
            remove { Grid.SortCommand -= value; }
        }


		/// <summary>
		///     The grid fires its Group event after a user groups the grid.
		/// </summary>
        [Description("GridGroup event.  Fires after a group request is made.")]
        [Bindable(true)]
        [DefaultValue("")]
        [Localizable(false)]
        [Category("Brareza")]
        public event ComponentArt.Web.UI.Grid.GroupCommandEventHandler GridGroup
        {
            // Handlers are attached straight to the inner grid's GroupCommand event.
            add { Grid.GroupCommand += value; }
            remove { Grid.GroupCommand -= value; }
        }

		/// <summary>
		/// ColumnUpdateCallback event.
		/// </summary>
        [Description("ColumnUpdateCallback event.")]
        [Bindable(true)]
        [DefaultValue("")]
        [Localizable(false)]
        [Category("Brareza")]
		public event ComponentArt.Web.UI.CallBack.CallbackEventHandler ColumnUpdateCallback
		{
		  // Handlers are collected in a list instead of being wired to a control, so they run only
		  // when that list is invoked.
		  add { _ColumnUpdateCallbackHandler.Add(value); }
		  remove { _ColumnUpdateCallbackHandler.Remove(value); }
		}

		/// <summary>
		/// NewItemInsert event.
		/// </summary>
        [Description("ItemInsert event.  Fires after a new item is created.")]
        [Bindable(true)]
        [DefaultValue("")]
        [Localizable(false)]
        [Category("Brareza")]
        [Obsolete("'Insert' functionality has been removed from GridControl.  11/08/07")]
		public event ComponentArt.Web.UI.Grid.GridItemEventHandler ItemInsert
		{
			// Added handlers are discarded, so subscribers to ItemInsert are never called.
			add {}
			remove {}
		}

		private bool _showToolbar = true;
		/// <summary>
		/// Controls whether the toolbar is shown.
		/// </summary>
        [Description("Whether to show the toolbar.")]
        [Bindable(true)]
        [DefaultValue(true)]
        [Localizable(false)]
        [Category("Brareza")]
		public bool ShowToolbar
		{
			get { return _showToolbar; }
			set { _showToolbar = value; }
		}

		private bool _EnableClientSideInitiatedFirstLoad = false;

        [Obsolete("This is unused by GridControl and will be removed.  Obsoleted on 7/5/2007.")]
		public bool EnableClientSideInitiatedFirstLoad
		{
			get { return _EnableClientSideInitiatedFirstLoad; }
			set { _EnableClientSideInitiatedFirstLoad = value; }
		}

		private bool _EnablePersonalization = false;
		/// <summary>
		/// Setting this on OnInit - this will be called by the PagePersonalizationCtrl
		/// object.
		/// </summary>
		[Bindable(true)                                                      ]
		[Category("Brareza")                                            ]
		[DefaultValue("")                                                              ]
		[Description("Setting this on OnInit - this will be called by the PagePersonalizationCtrl object.")                        ]
		[Localizable(false)                                               ]
		public bool EnablePersonalization
		{
			get { return _EnablePersonalization;  }
			set { _EnablePersonalization = value;  }
		}


		private ToolbarControl _Toolbar = null;
		/// <summary>
		/// Null until assigned. Members that forward toolbar events depend on it being set first.
		/// </summary>
		public ToolbarControl Toolbar
		{
			get { return _Toolbar;  }
			set { _Toolbar = value;  }
		}

		/// <summary>
		/// Whether the actions button in the toolbar posts back or not.
		/// </summary>
		[Description("Whether to show the actions menu in the toolbar. A column named 'ItemGuid' or 'Guid' must be present in the datasource and Grid columns.")]
		[Bindable(true)]
		[DefaultValue(true)]
		[Localizable(false)]
		[Category("Brareza")]
		public bool EnableActionsButton
		{
			get { return _enableActionsButton;  }
			set { _enableActionsButton = value;  }
		}

		private bool _EnableEditButton = false;
		/// <summary>
		/// Whether the edit toolbar button in the toolbar posts back or not.
		/// </summary>
        [Description("Gets or sets whether the edit toolbar button is enabled.")]
        [Bindable(true)]
        [DefaultValue(false)]
        [Localizable(false)]
        [Category("Brareza")]
		public bool EnableEditButton
		{
			get { return _EnableEditButton;  }
			set { _EnableEditButton = value;  }
		}

		private bool _EnablePostBackOnEditButtonClick = false;
		/// <summary>
		/// Whether the edit button in the toolbar posts back or not.
		/// </summary>
        [Description("Whether the edit button in the toolbar posts back or not.")]
        [Bindable(true)]
        [DefaultValue(false)]
        [Localizable(false)]
        [Category("Brareza")]
		public bool EnablePostBackOnEditButtonClick
		{
			get { return _EnablePostBackOnEditButtonClick;  }
			set { _EnablePostBackOnEditButtonClick = value;  }
		}

		private bool _EnableDeleteButton = false;
		/// <summary>
		/// Whether the delete toolbar button in the toolbar posts back or not.
		/// </summary>
        [Description("Gets or sets whether the delete toolbar button is enabled.")]
        [Bindable(true)]
        [DefaultValue(false)]
        [Localizable(false)]
        [Category("Brareza")]
		public bool EnableDeleteButton
		{
			get { return _EnableDeleteButton;  }
			set { _EnableDeleteButton = value;  }
		}

		private bool _EnablePostBackOnDeleteButtonClick = false;
		/// <summary>
		/// Whether the delete button in the toolbar posts back or not.
		/// </summary>
        [Description("Whether the delete button in the toolbar posts back or not.")]
        [Bindable(true)]
        [DefaultValue(false)]
        [Localizable(false)]
        [Category("Brareza")]
        [Obsolete("This is obsoleted due to it being misspelled.  Use EnablePostBackOnDeleteButtonClick.  Obsoleted on 7/5/07")]
        public bool EnabledPostBackOnDeleteButtonClick
		{
			// This shares its backing field with EnablePostBackOnDeleteButtonClick, so setting
			// either one changes both.
			get { return _EnablePostBackOnDeleteButtonClick;  }
			set { _EnablePostBackOnDeleteButtonClick = value;  }
		}


        [Description("Whether the delete button in the toolbar posts back or not.")]
        [Bindable(true)]
        [DefaultValue(false)]
        [Localizable(false)]
        [Category("Brareza")]
        public bool EnablePostBackOnDeleteButtonClick
        {
            // Uses the same field as the obsolete EnabledPostBackOnDeleteButtonClick.
            get { return _EnablePostBackOnDeleteButtonClick; }
            set { _EnablePostBackOnDeleteButtonClick = value; }
        }


		///<summary>
		///    Whether the contained grid should take on the size of it's containing
		///    element.
		///</summary>
        [Description("Whether the contained grid should take on the size of its containing element.  Setting this to true can sometimes solve grid rendering/resizing problems.")]
        [Bindable(true)]
        [DefaultValue("false")]
        [Localizable(false)]
        [Category("Brareza")]
		public bool FillContainer
		{
			get { return Grid.FillContainer;  }			
			// Assignments are ignored, and the value is always read from the inner grid.
			set { }
		}

        #endregion

	}
}
