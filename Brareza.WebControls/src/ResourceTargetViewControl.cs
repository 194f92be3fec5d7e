/*
 * Shows a session-held set of resource target guids in a grid that switches between Targets,
 * AppliedBy, Resources, Computers and Users views, and lets users add targets through a quick
 * apply popup or builder buttons and remove them from the grid. The set lives in session under a
 * key built from the request's Guid or ItemGuid parameter plus the control ID; the current view
 * lives under a key built from the query-less URL and UniqueID. OnInit reloads the set from a
 * posted hidden XML field, OnLoad builds the child controls, grid callbacks and OnPreRender rebind
 * the grid from the set and view, and RenderBeginTag passes everything to the client object.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Xml;
using ComponentArt.Web.UI;
using Brareza.WebControls.DataProviders;
using Brareza.Common.Collections.Generic;
using Grid = ComponentArt.Web.UI.Grid;
using Brareza.Profiling.CodeProfiling;
using Path = System.IO.Path;
using ResourceManager = System.Resources.ResourceManager;
using Brareza.WebControls.Secure;
using LabelControl = Brareza.WebControls.Secure.LabelControl;
using CodeProfiling = Brareza.Profiling.CodeProfiling;

namespace Brareza.WebControls
{
    /// <summary>
	/// Control to view a resource target, that can also allow modification of the target if enabled
	/// </summary>
	[ToolboxData("<{0}:ResourceTargetViewControl runat=server></{0}:ResourceTargetViewControl>")]
    [System.Runtime.InteropServices.Guid("DEC53374-0F79-4e41-9421-A594699EBE49")]
    [ToolboxBitmap(typeof(ResourceTargetViewControl), "ResourceTargetViewControl.ResourceTargetViewControl.bmp")]
    [Designer(typeof(ResourceTargetViewControlDesigner))]
    [RenderCssAndJSFiles(true, true)]
    [InternalReadOnlyHandling]
    public class ResourceTargetViewControl : BrarezaCompositeControl, IHierarchy, IPersonalization
    {

        #region Constants
        /// <summary>
        /// ID given to the hidden XML field in OnLoad. OnInit finds the posted value by matching a
        /// form key equal to UniqueID plus one separator character plus this name; for a UniqueID
        /// of "ctl00$rtv" (9 chars) that is "ctl00$rtv$ToXml", 9 + 1 + 5 = 15 characters.
        /// </summary>
        private const string ToXmlFieldName = "ToXml";
        #endregion
        #region Fields

        /// <summary>
        /// Cached result of ResourceTargetsMagicSessionKey; null until the first read, after which
        /// the same key is reused for the life of this control instance.
        /// </summary>
        string m_sResourceTargetsMagicSessionKey = null;
        /// <summary>
        /// Resource lookup keyed by the declaring type; every visible label, heading and client
        /// string in this control comes from rm.GetString with a short key.
        /// </summary>
        private System.Resources.ResourceManager rm = new ResourceManager(MethodBase.GetCurrentMethod().ReflectedType);
        /// <summary>
        /// Source of all grid data, the quick apply list and the save service for quick apply
        /// targets. OnLoad throws if it is still null, so it must be assigned before the Load
        /// phase.
        /// </summary>
        public IResourceTargetViewProvider DataProvider;

		private string _ClientSideOnGridRowDoubleClick;
        private string _ClientSideOnChange;
        private PageDirtyControl _PageDirtyControl;
		private bool _ReadOnly;
		private bool _ShowActionsButton;
		private bool _EnableAppliedByViewType;
		private bool _EnableResourcesViewType;
		private bool _ShowAppliedByViewStatusColumn;
		private bool _ShowTargetsViewStatusColumn;
		private bool _ShowResourcesViewStatusColumn;
		private bool _ShowComputersViewStatusColumn;
		private bool _ShowUsersViewStatusColumn;
		private ResourceTargetViewType _viewType;
		/// <summary>
		/// Set once the session target set has been replaced or assigned during this request, so
		/// the ResourceTargets getter does not wipe the set again on later reads in the same first
		/// GET request.
		/// </summary>
		private bool _TargetsHaveBeenReset;

		/// <summary>
		/// The single grid reused across all five views; its columns are cleared and rebuilt by
		/// ConfigureGridColumns whenever the view or data changes.
		/// </summary>
		private GridControl grid = new GridControl();

		private ToolbarButtonControl quickApply = new ToolbarButtonControl();
		private ToolbarButtonControl computerBuilder = new ToolbarButtonControl();
		private ToolbarButtonControl userBuilder = new ToolbarButtonControl();
		private ToolbarButtonControl resourceBuilder = new ToolbarButtonControl();
		private VirtualWindowControl quickApplyWindow = new VirtualWindowControl();
		private HtmlSelect viewSelect = new HtmlSelect();
		/// <summary>
		/// Search-select dropdown inside the quick apply window; its data comes from
		/// DataProvider.QuickApplyDataProvider and its highlight and autocomplete events drive the
		/// member count shown below it.
		/// </summary>
		private SearchSelectControl ssc = new SearchSelectControl();
		/// <summary>
		/// Empty-grid text per view, keyed by the enum name ("AppliedBy", "Targets", "Resources",
		/// "Computers", "Users"). Entries exist only after the matching *EmptyGridText setter has
		/// run, so reading one of those getters first throws KeyNotFoundException.
		/// </summary>
		private Dictionary<string, string> gridTextDictionary = new Dictionary<string, string>();
		private HtmlInputButton quickApplyApply = new HtmlInputButton();

        private bool _EnableSettingPageDirtyOnChange = true;
		private bool _ShowEditButton = true;
		private bool _EnableComputersViewType = true;
		private bool _EnableUsersViewType = true;
		private bool _EnableComputerTargetBuilder = true;
		private bool _EnableUserTargetBuilder = true;
		private bool _EnableResourceTargetBuilder = true;
		/// <summary>
		/// Pixel width passed to the client as tbWidth for the target builder window.
		/// </summary>
		private int _TargetBuilderWindowWidth = 900;
		private bool _UseRowEnabledColumn = true;
		private bool _ShowAppliedByViewOwnerColumn = true;
		private bool _ShowAppliedByViewResourceColumn = true;
		private bool _ShowAppliedByViewApplyDateColumn = true;
		private bool _ShowTargetsViewNameColumn = true;
		private bool _ShowTargetsViewOwnerColumn = true;
		private bool _ShowTargetsViewCountColumn = true;
		private bool _ShowTargetsViewApplyDateColumn = true;
		private bool _ShowResourcesViewNameColumn = true;
		private bool _ShowResourcesViewTypeColumn = true;
		private bool _ShowResourcesViewDomainColumn = true;
		private bool _ShowResourcesViewApplyDateColumn = true;
		private bool _ShowComputersViewNameColumn = true;
		private bool _ShowComputersViewDomainColumn = true;
		private bool _ShowComputersViewApplyDateColumn = true;
		private bool _ShowUsersViewNameColumn = true;
		private bool _ShowUsersViewDomainColumn = true;
		private bool _ShowUsersViewApplyDateColumn = true;

        /// <summary>
        /// The first view-type session key computed by GetProperSessionKeyName in this instance;
        /// later keys that differ from it are stored as aliases pointing back to it.
        /// </summary>
        private string FirstViewTypeKeyName = "";

		/// <summary>
		/// Callback that saves a quick apply target; its result is written back and the client's
		/// callbackComplete runs afterwards.
		/// </summary>
		private CallBack callback = new CallBack();
		/// <summary>
		/// Callback that returns the member count of the highlighted quick apply item as plain
		/// text.
		/// </summary>
		private CallBack infoCallback = new CallBack();
		/// <summary>
		/// Reused by OnInit to parse the posted targets XML; each LoadXml replaces its previous
		/// content.
		/// </summary>
		private XmlDocument ResourceTargetsXml = new XmlDocument();
		private HiddenField xmlField = new HiddenField();
		/// <summary>
		/// Default target builder page, sent to the client as targetBuilderUrl; it is a
		/// site-relative path, so it assumes that page exists on the same site.
		/// </summary>
		private string _TargetBuilderUrl = @"/brareza/ns/admin/dialogs/ResourceTargetBuilderControlStandAlone.aspx";

		#endregion

		#region Constructors
		/// <summary>
		/// Constructor
		/// </summary>
		public ResourceTargetViewControl() : base()
		{
			// Everything client-facing in this control is wired through
			// ScriptManager.ClientObjects, so the script manager must be enabled before any
			// lifecycle method touches it.
			this.EnableScriptManager = true;
		}
		#endregion

        #region Properties

        /// <summary>
        /// Builds the key prefix for the session target set. The request's Guid parameter wins,
        /// then ItemGuid, then the page class's type GUID; Request.Params searches query string,
        /// form, cookies and server variables. With Guid=X the key is
        /// "ItemOrPage_X_ResourceTargets", and ResourceTargets appends the control ID to it.
        /// </summary>
        private string ResourceTargetsMagicSessionKey
        {
            get
            {
                if (m_sResourceTargetsMagicSessionKey == null)
                {
                    string sGuid = this.Page.Request.Params["Guid"];
                    if (string.IsNullOrEmpty(sGuid))
                    {
                        sGuid = this.Page.Request.Params["ItemGuid"];

                        if (string.IsNullOrEmpty(sGuid))
                        {
                            // No item guid available; fall back to the page type's guid.
                            sGuid = this.Page.GetType().GUID.ToString();
                        }
                    }

                    m_sResourceTargetsMagicSessionKey = string.Format("ItemOrPage_{0}_ResourceTargets", sGuid);
                }

                return m_sResourceTargetsMagicSessionKey;
            }
        }

        #region GridPageSize
        /// <summary>
        /// Gets/Sets the grid's page size
        /// </summary>
        [Description("Gets/Sets the grid's page size")]
        public int GridPageSize
        {
            get
            {
                // No backing field: the value is stored directly on the grid, so it can be set
                // before or after OnLoad and still take effect.
                return this.grid.PageSize;
            }
            set
            {
                this.grid.PageSize = value;
            }
        }
        #endregion
        #region EnableGridContextMenu
        /// <summary>
        /// Gets/Sets whether to enable the context menu for the grid
        /// </summary>
        [Description("Gets/Sets whether to enable the context menu for the grid")]
        public bool EnableGridContextMenu
        {
            get
            {
                // Also delegates straight to the grid, so the grid's own default applies until
                // this is set.
                return this.grid.EnableContextMenu;
            }
            set
            {
                this.grid.EnableContextMenu = value;
            }
		}
		#endregion
		#region QuickApplyDropDownMaxHeight
		/// <summary>
		/// Gets/Sets the maximum height of the quick apply dropdown
		/// </summary>
		[Description("Gets/Sets the maximum height of the quick apply dropdown")]
		public int QuickApplyDropDownMaxHeight
		{
			get
			{
				// Stored on the quick apply dropdown itself.
				return this.ssc.MaxHeight;
			}
			set
			{
				this.ssc.MaxHeight = value;
			}
		}
		#endregion
		#region AppliedByViewTypeEmptyGridText
		/// <summary>
		/// Gets/Sets the text to show for the AppliedBy view when the grid is empty
		/// </summary>
		[Description("Gets/Sets the text to show for the AppliedBy view when the grid is empty")]
		public string AppliedByViewTypeEmptyGridText
		{
			get
			{
				// Throws KeyNotFoundException if read before any value has been set, because the
				// dictionary starts empty.
				return this.gridTextDictionary["AppliedBy"];
			}
			set
			{
				this.gridTextDictionary["AppliedBy"] = value;
			}
		}
		#endregion

		#region ClientSideOnGridRowDoubleClick
		/// <summary>
		/// Gets/Sets a function to run on grid row double clicking
		/// </summary>
		[Description("Gets/Sets a function to run on grid row double clicking")]
		public string ClientSideOnGridRowDoubleClick
		{
			get
			{
				// Used in RenderBeginTag as the grid's row double-click handler; when null or
				// empty the control's own openTarget client method is used.
				return this._ClientSideOnGridRowDoubleClick;
			}
			set
			{
				this._ClientSideOnGridRowDoubleClick = value;
			}
        }
        #endregion
        #region ClientSideOnChange

        /// <summary>
        /// Gets/Sets a function to run when changes are made.
        /// </summary>
        [Bindable(true), Category("Brareza")]
        [Description("Gets/Sets a function to run when changes are made.")]
        [DefaultValue("")]
        [Localizable(false)]
        public string ClientSideOnChange
        {
            get
            {
                // Pushed to the client object as clientSideOnChange in RenderBeginTag, and only
                // when non-empty; the string is written as-is, so it must be valid script for that
                // assignment.
                return this._ClientSideOnChange;
            }
            set
            {
                this._ClientSideOnChange = value;
            }
        }

        #endregion
        #region ComputersViewTypeEmptyGridText
        /// <summary>
		/// Gets/Sets the text to show for the Computers view when the grid is empty
		/// </summary>
		[Description("Gets/Sets the text to show for the AppliedBy view when the grid is empty")]
		public string ComputersViewTypeEmptyGridText
		{
			get
			{
				return this.gridTextDictionary["Computers"];
			}
			set
			{
				this.gridTextDictionary["Computers"] = value;
			}
		}
		#endregion
		#region UsersViewTypeEmptyGridText
		/// <summary>
		/// Gets/Sets the text to show for the Users view when the grid is empty
		/// </summary>
		[Description("Gets/Sets the text to show for the AppliedBy view when the grid is empty")]
		public string UsersViewTypeEmptyGridText
		{
			get
			{
				return this.gridTextDictionary["Users"];
			}
			set
			{
				this.gridTextDictionary["Users"] = value;
			}
		}
		#endregion
		#region ResourcesViewTypeEmptyGridText
		/// <summary>
		/// Gets/Sets the text to show for the Resources view when the grid is empty
		/// </summary>
		[Description("Gets/Sets the text to show for the AppliedBy view when the grid is empty")]
		public string ResourcesViewTypeEmptyGridText
		{
			get
			{
				return this.gridTextDictionary["Resources"];
			}
			set
			{
				this.gridTextDictionary["Resources"] = value;
			}
		}
		#endregion
		#region TargetsViewTypeEmptyGridText
		/// <summary>
		/// Gets/Sets the text to show for the Targets view when the grid is empty
		/// </summary>
		[Description("Gets/Sets the text to show for the AppliedBy view when the grid is empty")]
		public string TargetsViewTypeEmptyGridText
		{
			get
			{
				return this.gridTextDictionary["Targets"];
			}
			set
			{
				this.gridTextDictionary["Targets"] = value;
			}
		}
		#endregion

        /// <summary>
        /// Sets the PageDirtyControl to use
        /// </summary>
        [Bindable(true), Category("Brareza")]
        [Description("Sets the PageDirtyControl to use")]
        [DefaultValue("")]
        [Localizable(false)]
        [Obsolete("This property no longer does anything. Use EnableSettingPageDirtyOnChange in conjunction with a PageDirtyControl on the page.")]
        public PageDirtyControl PageDirtyControl
        {
            get
            {
                return this._PageDirtyControl;
            }
            set
            {
                this._PageDirtyControl = value;
            }
        }

        #region EnableSettingPageDirtyOnChange
        /// <summary>
        /// Gets/Sets whether to mark the page dirty on changes
        /// </summary>
        [Description("Gets/Sets whether to mark the page dirty on changes")]
        [Category("Behavior")]
        public bool EnableSettingPageDirtyOnChange
        {
            get
            {
                // Defaults to true; when true RenderBeginTag sets the client member setPageDirty
                // to true.
                return _EnableSettingPageDirtyOnChange;
            }
            set
            {
                _EnableSettingPageDirtyOnChange = value;
            }
        }
        #endregion



        #region ReadOnly
        /// <summary>
		/// Gets/Sets whether this control is read-only
		/// </summary>
		public bool ReadOnly
		{
			get
			{
				// Drives three things: RenderBeginTag leaves the quick apply, builder, highlight
				// and delete handlers unwired, the client delete/edit checks return false, and
				// OnPreRender and the pre-callback handler set grid.ReadOnly per view.
				return this._ReadOnly;
			}
			set
			{
				this._ReadOnly = value;
			}
		}
		#endregion
		#region Enabled
		/// <summary>
		/// Gets/Sets whether this control is enabled.  This is the opposite of ReadOnly.
		/// </summary>
		public bool Enabled
		{
			get
			{
				// Shares the ReadOnly field, so setting either property changes the other; there
				// is no separate enabled state.
				return !this.ReadOnly;
			}
			set
			{
				this.ReadOnly = !value;
			}
		}
		#endregion
		#region ShowActionsButton
		/// <summary>
		/// Gets/Sets whether to show the actions button (top-right)
		/// </summary>
		public bool ShowActionsButton
		{
			get
			{
				// Copied to grid.ShowActions in OnLoad, so a change after OnLoad does not reach
				// the grid for that request.
				return this._ShowActionsButton;
			}
			set
			{
				this._ShowActionsButton = value;
			}
		}
		#endregion
		#region ShowEditButton
		/// <summary>
		/// Gets/Sets whether to show the editt button on the grid (toolbar)
		/// </summary>
		public bool ShowEditButton
		{
			get
			{
				// Copied to grid.ShowEdit in OnLoad, with the same timing rule as
				// ShowActionsButton.
				return this._ShowEditButton;
			}
			set
			{
				this._ShowEditButton = value;
			}
		}
		#endregion
		#region EnableAppliedByViewType
		/// <summary>
		/// Gets/Sets whether to allow this target to be modified from the "AppliedBy" view
		/// </summary>
		public bool EnableAppliedByViewType
		{
			get
			{
				// Defaults to false while ViewType defaults to AppliedBy, so with default settings
				// the first OnLoad finds AppliedBy disabled and switches the stored view to
				// Targets; the AppliedBy option is also left out of the view dropdown.
				return this._EnableAppliedByViewType;
			}
			set
			{
				this._EnableAppliedByViewType = value;
			}
		}
		#endregion
		#region EnableResourcesViewType
		/// <summary>
		/// Gets/Sets whether to allow the Resources View of this target to be viewed/modified
		/// </summary>
		public bool EnableResourcesViewType
		{
			get
			{
				// Defaults to false; when false OnLoad moves a stored Resources view to Targets
				// and omits the option from the dropdown.
				return this._EnableResourcesViewType;
			}
			set
			{
				this._EnableResourcesViewType = value;
			}
		}
		#endregion
		#region EnableComputersViewType
		/// <summary>
		/// Gets/Sets whether to allow the Compupters View of this target to be viewed/modified
		/// </summary>
		public bool EnableComputersViewType
		{
			get
			{
				// Defaults to true; when false a stored Computers view is moved to Targets in
				// OnLoad and the option is omitted.
				return this._EnableComputersViewType;
			}
			set
			{
				this._EnableComputersViewType = value;
			}
		}
		#endregion
		#region EnableUsersViewType
		/// <summary>
		/// Gets/Sets whether to allow the Users View of this target to be viewed/modified
		/// </summary>
		public bool EnableUsersViewType
		{
			get
			{
				// Defaults to true; when false a stored Users view is moved to Targets in OnLoad
				// and the option is omitted.
				return this._EnableUsersViewType;
			}
			set
			{
				this._EnableUsersViewType = value;
			}
		}
		#endregion

		#region EnableComputerTargetBuilder
		/// <summary>
		/// Gets/Sets whether to allow the user to use the computer target builder
		/// </summary>
		public bool EnableComputerTargetBuilder
		{
			get
			{
				// Controls whether the "groups" entry appears under Apply To. If all three builder
				// flags are false, OnLoad adds no Apply To button at all, which also hides the
				// quick apply entry.
				return this._EnableComputerTargetBuilder;
			}
			set
			{
				this._EnableComputerTargetBuilder = value;
			}
		}
		#endregion
		#region EnableUserTargetBuilder
		/// <summary>
		/// Gets/Sets whether to allow the user to use the user target builder
		/// </summary>
		public bool EnableUserTargetBuilder
		{
			get
			{
				// Controls whether the "users" entry appears under Apply To.
				return this._EnableUserTargetBuilder;
			}
			set
			{
				this._EnableUserTargetBuilder = value;
			}
		}
		#endregion
		#region EnableResourceTargetBuilder
		/// <summary>
		/// Gets/Sets whether to allow the user to use the generic target builder
		/// </summary>
		public bool EnableResourceTargetBuilder
		{
			get
			{
				// Controls whether the "resources" entry appears under Apply To; on the client it
				// opens the builder with the value "All".
				return this._EnableResourceTargetBuilder;
			}
			set
			{
				this._EnableResourceTargetBuilder = value;
			}
		}
		#endregion

		#region EnableGrouping
		/// <summary>
		/// Gets/Sets whether to support grouping. This is always false for the current release.
		/// </summary>
		public bool EnableGrouping
		{
			get
			{
				// Fixed at false and the setter discards its value, so the grouping branches in
				// OnLoad and the pre-callback handler are skipped and the client receives
				// enableGrouping = false.
				return false;
			}
			set{}
		}
		#endregion
		#region TargetBuilderWindowWidth
		/// <summary>
		/// Gets/Sets the width (in pixels) of the target builder popup window
		/// </summary>
		public int TargetBuilderWindowWidth
		{
			get
			{
				// No range check; the value is passed to the client unchanged.
				return this._TargetBuilderWindowWidth;
			}
			set
			{
				this._TargetBuilderWindowWidth = value;
			}
		}
		#endregion

		#region UseRowEnabledColumn
		/// <summary>
		/// Get/Sets whether the grid will support the managing of which members are enabled on a row by row basis.
		/// </summary>
		public bool UseRowEnabledColumn
		{
			get
			{
				// Only affects the Targets view, and only when the grid's DataSource is a DataSet
				// whose first table has a RowEnabled column; otherwise ConfigureGridColumns turns
				// it off for that pass.
				return this._UseRowEnabledColumn;
			}
			set
			{
				this._UseRowEnabledColumn = value;
			}
		}
		#endregion
		#region ShowAppliedByViewOwnerColumn
		/// <summary>
		/// Gets/Sets whether to show the "Owner" column in the "AppliedBy" grid view type
		/// </summary>
		public bool ShowAppliedByViewOwnerColumn
		{
			get
			{
				// Like the other non-status column flags, this only sets the column's Visible; the
				// column is still added and bound when hidden.
				return this._ShowAppliedByViewOwnerColumn;
			}
			set
			{
				this._ShowAppliedByViewOwnerColumn = value;
			}
		}
		#endregion
		#region ShowAppliedByViewResourceColumn
		/// <summary>
		/// Get/Sets whether to show the "Resource" column in the "AppliedBy" grid view type
		/// </summary>
		public bool ShowAppliedByViewResourceColumn
		{
			get
			{
				return this._ShowAppliedByViewResourceColumn;
			}
			set
			{
				this._ShowAppliedByViewResourceColumn = value;
			}
		}
		#endregion
		#region ShowAppliedByViewApplyDateColumn
		/// <summary>
		/// Get/Sets whether to show the "Apply Date" column in the "AppliedBy" grid view type
		/// </summary>
		public bool ShowAppliedByViewApplyDateColumn
		{
			get
			{
				return this._ShowAppliedByViewApplyDateColumn;
			}
			set
			{
				this._ShowAppliedByViewApplyDateColumn = value;
			}
		}
		#endregion
		#region ShowAppliedByViewStatusColumn
		/// <summary>
		/// Get/Sets whether to show the "Status" column in the "AppliedBy" grid view type
		/// </summary>
		public bool ShowAppliedByViewStatusColumn
		{
			get
			{
				// Defaults to false, and unlike the other column flags a false value means
				// ConfigureGridColumns does not add the Status column at all; the same holds for
				// the status flags of the other four views.
				return this._ShowAppliedByViewStatusColumn;
			}
			set
			{
				this._ShowAppliedByViewStatusColumn = value;
			}
		}
		#endregion

		#region ShowTargetsViewStatusColumn
		/// <summary>
		/// Get/Sets whether to show the "Status" column in the "Targets" grid view type
		/// </summary>
		public bool ShowTargetsViewStatusColumn
		{
			get
			{
				return this._ShowTargetsViewStatusColumn;
			}
			set
			{
				this._ShowTargetsViewStatusColumn = value;
			}
		}
		#endregion
		#region ShowTargetsViewNameColumn
		/// <summary>
		/// Get/Sets whether to show the "Name" column in the "Targets" grid view type
		/// </summary>
		public bool ShowTargetsViewNameColumn
		{
			get
			{
				return this._ShowTargetsViewNameColumn;
			}
			set
			{
				this._ShowTargetsViewNameColumn = value;
			}
		}
		#endregion
		#region ShowTargetsViewOwnerColumn
		/// <summary>
		/// Get/Sets whether to show the "Owner" column in the "Targets" grid view type
		/// </summary>
		public bool ShowTargetsViewOwnerColumn
		{
			get
			{
				return this._ShowTargetsViewOwnerColumn;
			}
			set
			{
				this._ShowTargetsViewOwnerColumn = value;
			}
		}
		#endregion
		#region ShowTargetsViewCountColumn
		/// <summary>
		/// Get/Sets whether to show the "Count" column in the "Targets" grid view type
		/// </summary>
		public bool ShowTargetsViewCountColumn
		{
			get
			{
				return this._ShowTargetsViewCountColumn;
			}
			set
			{
				this._ShowTargetsViewCountColumn = value;
			}
		}
		#endregion
		#region ShowTargetsViewApplyDateColumn
		/// <summary>
		/// Get/Sets whether to show the "Apply Date" column in the "Targets" grid view type
		/// </summary>
		public bool ShowTargetsViewApplyDateColumn
		{
			get
			{
				return this._ShowTargetsViewApplyDateColumn;
			}
			set
			{
				this._ShowTargetsViewApplyDateColumn = value;
			}
		}
		#endregion

		#region ShowResourcesViewStatusColumn
		/// <summary>
		/// Get/Sets whether to show the "Status" column in the "Resources" grid view type
		/// </summary>
		public bool ShowResourcesViewStatusColumn
		{
			get
			{
				return this._ShowResourcesViewStatusColumn;
			}
			set
			{
				this._ShowResourcesViewStatusColumn = value;
			}
		}
		#endregion
		#region ShowResourcesViewNameColumn
		/// <summary>
		/// Get/Sets whether to show the "Name" column in the "Resources" grid view type
		/// </summary>
		public bool ShowResourcesViewNameColumn
		{
			get
			{
				return this._ShowResourcesViewNameColumn;
			}
			set
			{
				this._ShowResourcesViewNameColumn = value;
			}
		}
		#endregion
		#region ShowResourcesViewTypeColumn
		/// <summary>
		/// Get/Sets whether to show the "Type" column in the "Resources" grid view type
		/// </summary>
		public bool ShowResourcesViewTypeColumn
		{
			get
			{
				return this._ShowResourcesViewTypeColumn;
			}
			set
			{
				this._ShowResourcesViewTypeColumn = value;
			}
		}
		#endregion
		#region ShowResourcesViewDomainColumn
		/// <summary>
		/// Get/Sets whether to show the "Domain" column in the "Resources" grid view type
		/// </summary>
		public bool ShowResourcesViewDomainColumn
		{
			get
			{
				return this._ShowResourcesViewDomainColumn;
			}
			set
			{
				this._ShowResourcesViewDomainColumn = value;
			}
		}
		#endregion
		#region ShowResourcesViewApplyDateColumn
		/// <summary>
		/// Get/Sets whether to show the "Apply Date" column in the "Resources" grid view type
		/// </summary>
		public bool ShowResourcesViewApplyDateColumn
		{
			get
			{
				return this._ShowResourcesViewApplyDateColumn;
			}
			set
			{
				this._ShowResourcesViewApplyDateColumn = value;
			}
		}
		#endregion

		#region ShowComputersViewStatusColumn
		/// <summary>
		/// Get/Sets whether to show the "Status" column in the "Computers" grid view type
		/// </summary>
		public bool ShowComputersViewStatusColumn
		{
			get
			{
				return this._ShowComputersViewStatusColumn;
			}
			set
			{
				this._ShowComputersViewStatusColumn = value;
			}
		}
		#endregion
		#region ShowComputersViewNameColumn
		/// <summary>
		/// Get/Sets whether to show the "Name" column in the "Computers" grid view type
		/// </summary>
		public bool ShowComputersViewNameColumn
		{
			get
			{
				return this._ShowComputersViewNameColumn;
			}
			set
			{
				this._ShowComputersViewNameColumn = value;
			}
		}
		#endregion
		#region ShowComputersViewDomainColumn
		/// <summary>
		/// Get/Sets whether to show the "Domain" column in the "Computers" grid view type
		/// </summary>
		public bool ShowComputersViewDomainColumn
		{
			get
			{
				return this._ShowComputersViewDomainColumn;
			}
			set
			{
				this._ShowComputersViewDomainColumn = value;
			}
		}
		#endregion
		#region ShowComputersViewApplyDateColumn
		/// <summary>
		/// Get/Sets whether to show the "Apply Date" column in the "Computers" grid view type
		/// </summary>
		public bool ShowComputersViewApplyDateColumn
		{
			get
			{
				return this._ShowComputersViewApplyDateColumn;
			}
			set
			{
				this._ShowComputersViewApplyDateColumn = value;
			}
		}
		#endregion

		#region ShowUsersViewStatusColumn
		/// <summary>
		/// Get/Sets whether to show the "Status" column in the "Users" grid view type
		/// </summary>
		public bool ShowUsersViewStatusColumn
		{
			get
			{
				return this._ShowUsersViewStatusColumn;
			}
			set
			{
				this._ShowUsersViewStatusColumn = value;
			}
		}
		#endregion
		#region ShowUsersViewNameColumn
		/// <summary>
		/// Get/Sets whether to show the "Name" column in the "Users" grid view type
		/// </summary>
		public bool ShowUsersViewNameColumn
		{
			get
			{
				return this._ShowUsersViewNameColumn;
			}
			set
			{
				this._ShowUsersViewNameColumn = value;
			}
		}
		#endregion
		#region ShowUsersViewDomainColumn
		/// <summary>
		/// Get/Sets whether to show the "Domain" column in the "Users" grid view type
		/// </summary>
		public bool ShowUsersViewDomainColumn
		{
			get
			{
				return this._ShowUsersViewDomainColumn;
			}
			set
			{
				this._ShowUsersViewDomainColumn = value;
			}
		}
		#endregion
		#region ShowUsersViewApplyDateColumn
		/// <summary>
		/// Get/Sets whether to show the "Apply Date" column in the "Users" grid view type
		/// </summary>
		public bool ShowUsersViewApplyDateColumn
		{
			get
			{
				return this._ShowUsersViewApplyDateColumn;
			}
			set
			{
				this._ShowUsersViewApplyDateColumn = value;
			}
		}
		#endregion

		#region ViewType
		/// <summary>
		/// Gets/Sets the view type of the control.
		/// </summary>
		[Bindable( true )]
		[Category( "Brareza" )]
		[Localizable( false )]
		[DefaultValue( ResourceTargetViewType.AppliedBy )]
		[Description( "Gets/Sets the view type of the control." )]
		public ResourceTargetViewType ViewType
		{
			// Reads the view from session under GetProperSessionKeyName. Any exception in the
			// lookup, including a missing entry whose ToString fails on null, leaves the string
			// empty and yields the default AppliedBy. The stored value may be the enum itself
			// (from the setter) and ToString turns it back into its name, so Computers round-trips
			// as "Computers".
			get
			{
				string val = string.Empty;
				try
				{
					val = this.Context.Session[GetProperSessionKeyName()].ToString();
				}
				catch { }
				if (val != string.Empty)
				{
					// Parsing is outside the try, so a stored string that is not a member name
					// throws ArgumentException here.
					return (ResourceTargetViewType)Enum.Parse( typeof( ResourceTargetViewType ), val );
				}
				return ResourceTargetViewType.AppliedBy;
			}
			set
			{
				// Chooses the empty-grid text for the new view: the configured text when one was
				// set for that view's name, otherwise the localized NoResTypeFound string.
				if( this.gridTextDictionary.ContainsKey( value.ToString() ) )
					this.grid.EmptyGridText = this.gridTextDictionary[value.ToString()];
				else
					this.grid.EmptyGridText = rm.GetString( "NoResTypeFound" );

                // Stores the enum value itself, not its name; every reader converts with ToString
                // and Enum.Parse, so either form is accepted.
                this.Context.Session[GetProperSessionKeyName()] = value;
                _viewType = value;
			}
		}

        /// <summary>
        /// Gets the unique key to use for different instances of this control
        /// </summary>
        /// <returns></returns>
        private string GetProperSessionKeyName()
        {
            // Keys the view type by page URL and UniqueID so two instances, or the same control on
            // two pages, keep separate views. Returns null when UniqueID is empty.
            using ( CodeProfiler.StartProfiling( GetType().FullName, "GetProperSessionKeyName()" ) )
            {
                // The Session key name needs to be unique for each item.
                // This name is used to hold on to what type is being viewed.

                if ( !string.IsNullOrEmpty( UniqueID ) )
                {
                    // This is the actual local Url
                    string tmp = Context.Request.Url.ToString();

                    // If the URL has query string params at the end... remove them
                    if ( tmp.IndexOf( "?" ) > 0 )
                    {
                        // Strips the query so that requests differing only in query parameters
                        // share one view key; a '?' at index 0 is left in place because the check
                        // is > 0.
                        tmp = tmp.Substring( 0, tmp.IndexOf( "?" ) );
                    }

                    // For a URL "U?a=1" and UniqueID "ctl00$rtv" this gives
                    // "U_ctl00$rtv_ViewType".
                    string retSessionKey = tmp + "_" + UniqueID + "_ViewType";

                    if ( this.FirstViewTypeKeyName == "" )
                    {
                        // The first key seen in this instance becomes the canonical one.
                        this.FirstViewTypeKeyName = retSessionKey;
                    }
                    else if ( FirstViewTypeKeyName != retSessionKey )
                    {
                        // When a later call in the same instance produces a different key (for
                        // example after UniqueID changes), the new key is stored in session as an
                        // alias whose value is the canonical key's name.
                        this.Context.Session[retSessionKey] = this.FirstViewTypeKeyName;
                    }

                    // A string value under the key is treated as an alias and its target key is
                    // returned; view values themselves are stored as enums, which is what keeps
                    // the two apart. Only one level of alias is followed.
                    if ( ( this.Context.Session[retSessionKey] != null ) && ( this.Context.Session[retSessionKey] is String ) )
                    {
                        return ( string ) this.Context.Session[retSessionKey];
                    }

                    return retSessionKey;
                }

                return null;
            }
        }

		#endregion
		#region ResourceTargets
		/// <summary>
		/// Gets/Sets the resource targets (a set of guids) to display to the user
		/// </summary>
		public Brareza.Common.Collections.Generic.ISet<Guid> ResourceTargets
		{
			// Returns the session-held guid set, creating an empty one when needed. Setting the
			// property marks the set as already reset, so a page that assigns targets during its
			// first GET keeps them instead of having them cleared by the first read.
			get
            {
                // On the first read of a plain GET (no postback, no callback) in this instance the
                // stored set is replaced with an empty one, so revisiting the page starts fresh;
                // on postbacks and callbacks the existing set is kept unless it is missing. A null
                // assigned through the setter is replaced here on the next read.
                if((!this._TargetsHaveBeenReset && !Page.IsPostBack && !this.IsCallback) || this.Context.Session[ResourceTargetsMagicSessionKey + this.ID] == null)
                {
                    //Setup a new array for the session variable
                    this._TargetsHaveBeenReset = true;
                    this.Context.Session[ResourceTargetsMagicSessionKey + this.ID] = new Set<Guid>();
                }
				// Cast to the collection interface; the session slot must hold that type or null,
				// which is why the setter and this getter share the same key.
				return ( Brareza.Common.Collections.Generic.ISet<Guid> )this.Context.Session[ResourceTargetsMagicSessionKey + this.ID];
			}
			set
            {
                // Stores the caller's set directly under the session key; later Add, Remove and
                // Clear calls through the getter change that same object.
                this.Context.Session[ResourceTargetsMagicSessionKey + this.ID] = value;
                this._TargetsHaveBeenReset = true;
            }
        }
        #endregion
        #region TargetBuilderUrl
        /// <summary>
        /// Sets the url that the window should navigate to
        /// for use with target builder 
        /// default url instantiate component
        /// and can be changed to navigate the use of target builder
        /// to other applications.
        /// </summary>
        public string TargetBuilderUrl
        {
            get
            {
                return this._TargetBuilderUrl;
            }
            set
            {
                this._TargetBuilderUrl = value;
            }
        }
		#endregion
		#endregion

		#region Methods

        /// <summary>
        /// Parses data posted from the client on a postback.
        /// </summary>
		protected override void OnInit( EventArgs e )
		{
            //Only reload the targets set on a page postback since the control will load it's own targets from the session
			if ( this.Page.IsPostBack )
			{
				// Runs before OnLoad adds the hidden field, so it reads the raw posted form. The
				// three-part test matches only this control's own ToXml field and not a longer key
				// from a nested control that happens to share the prefix and suffix.
				foreach ( string key in this.Page.Request.Form.Keys )
				{
					// get the parameters
					if ( key.StartsWith( UniqueID ) && key.EndsWith( ToXmlFieldName ) && key.Length == UniqueID.Length + 1 + ToXmlFieldName.Length )
					{	
						string targetsXml = this.Page.Request.Form[key];
						// An empty or missing value leaves the session set untouched; only a
						// non-empty field replaces it.
						if ( !string.IsNullOrEmpty( targetsXml ) )
						{
							// Resolves no external resources while loading XML that came from the
							// client.
							ResourceTargetsXml.XmlResolver = null;
							ResourceTargetsXml.LoadXml( targetsXml );
							// Expects <targets> as the root with one element child per target,
							// each carrying its guid in an id attribute; every child must be an
							// element for the foreach cast to succeed.
							XmlElement root = ( XmlElement ) ResourceTargetsXml.SelectSingleNode( "targets" );
							// The posted list fully replaces the stored set rather than merging
							// into it.
							this.ResourceTargets.Clear();
							foreach ( XmlElement target in root.ChildNodes )
							{
								try
								{
									this.ResourceTargets.Add( new Guid( target.Attributes["id"].Value ) );
								}
								catch ( Exception err )
								{
									// A missing id attribute or a value Guid cannot parse ends the
									// request with this message; the inner exception's text is
									// appended to the message rather than kept as InnerException.
									throw new Exception( "A non-guid value was sent as a target." + err );
								}
							}
						}
					}
				}
			}
			base.OnInit( e );
		}

		/// <summary>
		/// Enters event handlers against the client-side components.
		/// Adds controls to the control collection.
		/// </summary>
		protected override void OnLoad( EventArgs e )
		{

			#region Callbacks

			//Set the up the callback control that will save our dialog data.
			this.callback.ID = "cb1";
			// Both callbacks are invisible helpers; their handlers are attached on every load so
			// the callback request that arrives later finds them.
			this.callback.Style.Add( HtmlTextWriterStyle.Display, "none" );
			this.callback.Callback += new CallBack.CallbackEventHandler( callback_Callback );
			this.Controls.Add( this.callback );

			this.infoCallback.ID = "cb2";
			this.infoCallback.Style.Add( HtmlTextWriterStyle.Display, "none" );
			this.infoCallback.Callback += new CallBack.CallbackEventHandler( infoCallback_Callback );
			this.Controls.Add( this.infoCallback );
			#endregion

			/*******************************************************************************************************************************************/
			#region Make sure everything is ok
			using( CodeProfiler.StartProfiling( GetType().FullName, "OnLoad" ) )
            {
                // Each check reads the stored view and, when that view is disabled, writes Targets
                // back to session; Targets is always allowed, so after these checks the stored
                // view is one the dropdown can show.
                if (this.EnableAppliedByViewType == false && (int)this.ViewType == (int)ResourceTargetViewType.AppliedBy)
                    this.ViewType = ResourceTargetViewType.Targets;

                if(this.EnableResourcesViewType == false && this.ViewType == ResourceTargetViewType.Resources)
                    this.ViewType = ResourceTargetViewType.Targets;

                if(this.EnableComputersViewType == false && this.ViewType == ResourceTargetViewType.Computers)
                    this.ViewType = ResourceTargetViewType.Targets;

                if(this.EnableUsersViewType == false && this.ViewType == ResourceTargetViewType.Users)
                    this.ViewType = ResourceTargetViewType.Targets;

                // Checked after the view checks and before the first use of DataProvider further
                // down.
                if(this.DataProvider == null)
                    throw new Exception("ResourceTargetViewControl: No DataProvider has been assigned. i.e. Brareza.WebControls.DataProviders.NSResourceTargetViewProvider");
            #endregion
            /*******************************************************************************************************************************************/

            #region Setup the XmlField (the hidden field that will store the serialized resource targets)
			this.xmlField.ID = ResourceTargetViewControl.ToXmlFieldName;
			this.Controls.Add( this.xmlField );
			#endregion

			#region Setup the grid
			// These flags are copied once per load, so later changes to ShowActionsButton or
			// ShowEditButton in the same request are not seen by the grid.
			this.grid.ShowActions = this.ShowActionsButton;
			this.grid.AllowGrouping = this.EnableGrouping;
			this.grid.AllowSearching = true;
			this.grid.AllowUpdate = true;
			this.grid.AllowEdit = false;
			this.grid.ShowRefresh = false;
			this.grid.EnableSpecialCaseColumnSizing = true;
			this.grid.ShowDelete = true;
			this.grid.ShowEdit = this.ShowEditButton;
			this.grid.ShowAdvancedSearchContent = false;
			this.grid.UseInternalGridCallback = false;

			// Every grid callback path (pre-callback, scroll, sort, delete) rebuilds the data
			// provider from the session set, because nothing else keeps the provider alive between
			// requests.
			this.grid.OnPreGridCallback += new GridPreCallbackEventHandler( grid_OnPreGridCallback );
			this.grid.GridScroll += new ComponentArt.Web.UI.Grid.ScrollEventHandler( grid_GridScroll );
			this.grid.GridSort += new ComponentArt.Web.UI.Grid.SortCommandEventHandler( grid_GridSort );
			if( this.EnableGrouping )
				this.grid.GridGroup += new ComponentArt.Web.UI.Grid.GroupCommandEventHandler( grid_GridGroup );
			
			this.grid.ItemDelete += new ComponentArt.Web.UI.Grid.GridItemEventHandler( grid_ItemDelete );

			this.grid.Width = Unit.Percentage( 100 );
			this.grid.EnableDataSourceResetOnCallback = false;
			// Deriving the grid ID from ClientID keeps grids of several instances on one page
			// distinct.
			this.grid.ID = this.ClientID + "_ResourceTargetViewGrid";
            // Matches the hidden ItemGuid column that ConfigureGridColumns always adds first and
            // the field grid_ItemDelete reads.
            this.grid.DataKeyField = "ItemGuid";

			// Configure the grid columns
			this.ConfigureGridColumns( this.grid, this.ViewType );
			this.Controls.Add( this.grid );

			if( this.EnableGrouping )
			{
				// When grouping is enabled, the start group is based on the view type
				if ( (int)this.ViewType == (int)ResourceTargetViewType.AppliedBy )
				{
					this.grid.GroupBy = "User";
				}
				else
				{
					this.grid.GroupBy = "";
				}
			}
			#endregion

            #region Setup the ToolbarLeft area of the grid
			// Create the "View" label
			Label viewLabel = new Label();
			// The non-breaking space separates the label from the dropdown that follows it in
			// MiddleControls.
			viewLabel.Text = rm.GetString( "view" ) + "&nbsp;";
			viewLabel.Style.Add(HtmlTextWriterStyle.WhiteSpace, "nowrap");
			this.grid.Toolbar.MiddleControls.Add( viewLabel );

			// Create the part of the UI that allows changing the user's view
			viewSelect.Style.Add(HtmlTextWriterStyle.FontSize, "11px"); 
			// Targets is always offered; the other options are added only when their view is
			// enabled, mirroring the checks at the top of OnLoad so the selected view always has
			// an option.
			ListItem targetViewType = new ListItem();
			targetViewType.Text = rm.GetString( "targets" );
			targetViewType.Value = "Targets";
			this.viewSelect.Items.Add( targetViewType );

			ListItem appliedByViewType = new ListItem();
			appliedByViewType.Text = rm.GetString( "appliedBy" );
			appliedByViewType.Value = "AppliedBy";
            if (this.EnableAppliedByViewType)
                this.viewSelect.Items.Add(appliedByViewType);

			ListItem resourcesViewType = new ListItem();
			resourcesViewType.Text = rm.GetString( "resources" );
			resourcesViewType.Value = "Resources";
            if (this.EnableResourcesViewType)
			    this.viewSelect.Items.Add( resourcesViewType );

			ListItem computersViewType = new ListItem();
			computersViewType.Text = rm.GetString( "computers" );
			computersViewType.Value = "Computers";
            if (this.EnableComputersViewType)
			    this.viewSelect.Items.Add( computersViewType );

			ListItem usersViewType = new ListItem();
			usersViewType.Text = rm.GetString( "users" );
			usersViewType.Value = "Users";
            if (this.EnableUsersViewType)
			    this.viewSelect.Items.Add( usersViewType );
			
            // Marks the dropdown option for the current view and tells the data provider which
            // view to serve; each case reads ViewType from session again.
            switch ( this.ViewType )
            {
                case ResourceTargetViewType.AppliedBy:
                    appliedByViewType.Selected = true;
                    resourcesViewType.Selected = false;
                    computersViewType.Selected = false;
                    usersViewType.Selected = false;
                    targetViewType.Selected = false;
                    using ( CodeProfiling.CodeProfiler.StartProfiling( GetType().FullName, "settingViewType" ) )
                    {
                        this.DataProvider.ViewType = ResourceTargetViewType.AppliedBy;
                    }
                    break;
                case ResourceTargetViewType.Resources:
                    appliedByViewType.Selected = false;
                    resourcesViewType.Selected = true;
                    computersViewType.Selected = false;
                    usersViewType.Selected = false;
                    targetViewType.Selected = false;
                    using ( CodeProfiling.CodeProfiler.StartProfiling( GetType().FullName, "settingViewType" ) )
                    {
                        this.DataProvider.ViewType = ResourceTargetViewType.Resources;
                    }
                    break;
                case ResourceTargetViewType.Computers:
                    appliedByViewType.Selected = false;
                    computersViewType.Selected = true;
                    usersViewType.Selected = false;
                    resourcesViewType.Selected = false;
                    targetViewType.Selected = false;
                    using ( CodeProfiling.CodeProfiler.StartProfiling( GetType().FullName, "settingViewType" ) )
                    {
                        this.DataProvider.ViewType = ResourceTargetViewType.Computers;
                    }
                    break;
                case ResourceTargetViewType.Users:
                    appliedByViewType.Selected = false;
                    computersViewType.Selected = false;
                    usersViewType.Selected = true;
                    resourcesViewType.Selected = false;
                    targetViewType.Selected = false;
                    using ( CodeProfiling.CodeProfiler.StartProfiling( GetType().FullName, "settingViewType" ) )
                    {
                        this.DataProvider.ViewType = ResourceTargetViewType.Users;
                    }
                    break;
                case ResourceTargetViewType.Targets:
                    appliedByViewType.Selected = false;
                    computersViewType.Selected = false;
                    usersViewType.Selected = false;
                    resourcesViewType.Selected = false;
                    targetViewType.Selected = true;
                    using ( CodeProfiling.CodeProfiler.StartProfiling( GetType().FullName, "settingViewType" ) )
                    {
                        this.DataProvider.ViewType = ResourceTargetViewType.Targets;
                    }
                    break;

                default:
                    // Any value outside the five named cases is replaced by Targets both in
                    // session and on the provider.
                    this.ViewType = ResourceTargetViewType.Targets;
                    appliedByViewType.Selected = false;
                    resourcesViewType.Selected = false;
                    computersViewType.Selected = false;
                    usersViewType.Selected = false;
                    targetViewType.Selected = true;
                    using ( CodeProfiling.CodeProfiler.StartProfiling( GetType().FullName, "settingViewType" ) )
                    {
                        this.DataProvider.ViewType = ResourceTargetViewType.Targets;
                    }
                    break;
            }
			#endregion

            #region Setup the ToolbarRight area of the grid
			// The Apply To menu only exists when at least one builder is enabled; its enabled
			// state follows the control's Enabled at load time.
			if( this.EnableComputerTargetBuilder || this.EnableUserTargetBuilder || this.EnableResourceTargetBuilder )
			{
				// Create the "Apply To->" button
				ToolbarButtonControl applyToButton = new ToolbarButtonControl();
				applyToButton.LeftIconUrl = ResourceDealer.GetResourceLink("applyTo.gif", "ResourceTargetViewControl");
				applyToButton.Text = rm.GetString( "applyto" );
				applyToButton.RightIconUrl = ResourceDealer.GetResourceLink( "drop_down.gif" , "MenuButtonControl");
				applyToButton.Enabled = this.Enabled;
				this.grid.Toolbar.ToolbarButtons.Add( applyToButton );

				// Add the quickApply button to the list of apply items
				this.quickApply.Text = rm.GetString( "quickApply" );
				this.quickApply.LeftIconUrl = ResourceDealer.GetResourceLink("quickApply.gif", "ResourceTargetViewControl");
				this.quickApply.RightIconUrl = ResourceDealer.GetResourceLink("arrow_right.gif", "Common");
				applyToButton.ToolbarButtons.Add( this.quickApply );
				ToolbarBreakItemControl toolbarBreakItemControl = new ToolbarBreakItemControl();
				applyToButton.ToolbarButtons.Add( toolbarBreakItemControl );

				// Add the options (that exist) to the list 
				if( this.EnableComputerTargetBuilder )
				{
					this.computerBuilder.Text = rm.GetString( "groups" );
					this.computerBuilder.LeftIconUrl = ResourceDealer.GetResourceLink("empty.gif", "ResourceTargetViewControl");
					applyToButton.ToolbarButtons.Add( this.computerBuilder );
				}
				if( this.EnableUserTargetBuilder )
				{
					this.userBuilder.Text = rm.GetString( "users" );
					this.userBuilder.LeftIconUrl = ResourceDealer.GetResourceLink("empty.gif", "ResourceTargetViewControl");
					applyToButton.ToolbarButtons.Add( this.userBuilder );
				}
				if( this.EnableResourceTargetBuilder )
				{
					this.resourceBuilder.Text = rm.GetString( "resources" );
					this.resourceBuilder.LeftIconUrl = ResourceDealer.GetResourceLink("empty.gif", "ResourceTargetViewControl");
					applyToButton.ToolbarButtons.Add( this.resourceBuilder );
				}
			}

			// Added after the "View" label so the label sits to its left in the toolbar.
			this.grid.Toolbar.MiddleControls.Add( this.viewSelect );
			#endregion

			#region Setup the QuickApply Box
			// A draggable, non-resizable popup hosting the quick apply dropdown, member count and
			// apply button; it closes on Escape.
			this.quickApplyWindow.ID = "quickApplyWindow";
			this.quickApplyWindow.AllowDragging = true;
			this.quickApplyWindow.AllowResizing = false;
			this.quickApplyWindow.EnableTitlebar = true;
			this.quickApplyWindow.DisableBackground = false;
			this.quickApplyWindow.EnableCloseOnEscape = true;
			this.quickApplyWindow.EnableHorizontalScrolling = false;
			this.quickApplyWindow.EnableVerticalScrolling = false;
			this.quickApplyWindow.HeaderText = rm.GetString( "quickApply" );
			this.quickApplyWindow.ContentDivStyle.Add( HtmlTextWriterStyle.BackgroundColor, "#ffeec2" );

			// "Select a target/filter/group to quickly apply:"
			HtmlGenericControl quickApplyWindowDiv = new HtmlGenericControl( "div" );
			quickApplyWindowDiv.Style.Add( HtmlTextWriterStyle.Padding, "10px" );

			LabelControl quickApplyWindowLabel = new LabelControl();
			quickApplyWindowLabel.Style.Add(HtmlTextWriterStyle.Display, "block");
			quickApplyWindowLabel.Style.Add(HtmlTextWriterStyle.MarginBottom, "5px");
			quickApplyWindowLabel.Style.Add(HtmlTextWriterStyle.FontFamily, "Verdana, Arial, sans-serif");
			quickApplyWindowLabel.Style.Add(HtmlTextWriterStyle.FontSize, "11px");
			quickApplyWindowLabel.Text = rm.GetString( "instructions" );
			quickApplyWindowDiv.Controls.Add( quickApplyWindowLabel );

			this.ssc.ID = "quickApplySSC";
			// Registered here as quickApplySSC and again as quickApply in RenderBeginTag, so the
			// client object can reach the dropdown under both names.
			this.ScriptManager.ClientObjects.AddControl( "quickApplySSC", this.ssc, ScriptManager.ClientObject.ServerControlType.ClientObject );
			this.ssc.ShowDropDownArrow = true;
			this.ssc.EnableDelayedListPopulation = true;
			this.ssc.EnableAbsolutePositioning = false;
			// The same provider object is later tested in infoCallback_Callback for the
			// member-count interface.
			this.ssc.DataProvider = this.DataProvider.QuickApplyDataProvider;
			this.ssc.DefaultText = rm.GetString( "selectTarget" );
			this.ssc.EnableItemToolTips = true;
			// Only items of type "group" get tooltips; the three image entries map item types to
			// their icons.
			this.ssc.ToolTipItemTypes.Add( "group" );
			this.ssc.ToolTipPrefix = rm.GetString( "tooltipPrefix" );
			this.ssc.ImageUrls.Add( new KeyValuePair<string,string>( "group",  ResourceDealer.GetResourceLink("group.gif", "ResourceTargetViewControl") ) );
			this.ssc.ImageUrls.Add( new KeyValuePair<string,string>( "filter",  ResourceDealer.GetResourceLink("filter.gif", "ResourceTargetViewControl") ) );
			this.ssc.ImageUrls.Add( new KeyValuePair<string,string>( "target",  ResourceDealer.GetResourceLink("target.gif", "ResourceTargetViewControl") ) );
			quickApplyWindowDiv.Controls.Add( this.ssc );

			// Child count label
			LabelControl childCountText = new LabelControl();
			childCountText.ID = "cct";
			// Initial count text "0 " followed by the localized example string, registered as
			// childCountText so the client can replace it after each info callback.
			childCountText.Text = "0 " + rm.GetString( "example" );
			childCountText.Style.Add( HtmlTextWriterStyle.Display, "block" );
			childCountText.Style.Add( HtmlTextWriterStyle.MarginTop, "10px" );
			childCountText.Style.Add( HtmlTextWriterStyle.FontFamily, "Verdana, Arial, sans-serif" );
			childCountText.Style.Add( HtmlTextWriterStyle.FontSize, "11px" );
			this.ScriptManager.ClientObjects.AddControl( "childCountText", childCountText, ScriptManager.ClientObject.ServerControlType.HtmlElement );
			quickApplyWindowDiv.Controls.Add( childCountText );


			this.quickApplyApply.ID = "qab";
            this.quickApplyApply.Style.Add(HtmlTextWriterStyle.FontSize, "11px"); 
			this.quickApplyApply.Style.Add( HtmlTextWriterStyle.Padding, "0px 15px" );
			this.quickApplyApply.Style.Add( HtmlTextWriterStyle.Position, "absolute" );
			// Pins the apply button to the window's lower right corner, 6 pixels from the bottom
			// and 10 from the right.
			this.quickApplyApply.Style.Add( "bottom", "6px" );
			this.quickApplyApply.Style.Add( "right", "10px" );
			this.quickApplyApply.Value = rm.GetString( "apply" );
			// Clicking Apply runs the client object's quickApplySave; RenderBeginTag adds the same
			// call for the Enter key.
			this.ScriptManager.ClientEvents.Add( this.quickApplyApply, "click", "#thisObj.quickApplySave();" );

			quickApplyWindowDiv.Controls.Add( this.quickApplyApply );

			this.quickApplyWindow.Controls.Add( quickApplyWindowDiv );
			this.Controls.Add( this.quickApplyWindow );
			#endregion

			// Called last inside the profiling scope so all child controls are already in the
			// collection when the base load runs.
			base.OnLoad( e );
			}

			// Set outside the profiling block but still on every load, overriding any earlier
			// value.
			this.grid.EnableAdvancedSearch = false;
			this.grid.ShowAdvancedSearchButton = false;

			// This will need adding to always because the events in this control can call script-file stuff from the "wmc" javascript object.
			VirtualWindowManagerControl virtualWindowManager = new VirtualWindowManagerControl();
			// Added on every load so the client-side window manager exists even when no popup has
			// been opened yet.
			virtualWindowManager.ID = "vwmc";
			this.Controls.Add( virtualWindowManager );
        }

		/// <summary>
		/// Returns how many members the highlighted quick apply item has. Requires a non-empty
		/// parameter and at least four parameter entries, with the third as the item type and the
		/// fourth as its tooltip; the first two go to the item constructor.
		/// </summary>
		void infoCallback_Callback( object sender, CallBackEventArgs e )
		{
            // the 3rd element in the array is the type identifier

			if( this.ssc.DataProvider is ISearchSelectProviderPlus && !String.IsNullOrEmpty( e.Parameter ) )
			{
				SearchSelectItemPlus item = new SearchSelectItemPlus( e.Parameters[0], e.Parameters[1] );
				item.Type = e.Parameters[2];
				item.Tooltip = e.Parameters[3];
				// Cast through object to the plus interface, already confirmed by the is-check
				// above; the count is written as plain digits for the client.
				int children = ( ( ISearchSelectProviderPlus )( object )this.ssc.DataProvider ).GetMemberCount( item );

				e.Output.Write( children.ToString() );
			}
			else
			{
				// Returned when the provider lacks the count method or the parameter is empty; the
				// client receives this text in place of a number.
				e.Output.Write( "no count method available." );
			}
		}

        /// <summary>
        /// Saves a quick apply target and writes the result back to the client
        /// </summary>
		void callback_Callback( object sender, CallBackEventArgs e )
		{
			// Builds the quick apply target from callback parameters: the fifth is the XML, the
			// third becomes its name and the sixth its autoNamed flag; source and type are fixed
			// to quickapply and new.
			XmlDocument doc = new XmlDocument();
			doc.XmlResolver = null;
			// The XML must begin directly with its root element, because FirstChild is cast to
			// XmlElement and a leading declaration or comment would fail that cast.
			doc.LoadXml( e.Parameters[4] );
			( ( XmlElement ) doc.FirstChild ).SetAttribute( "name", e.Parameters[2] );
			( ( XmlElement ) doc.FirstChild ).SetAttribute( "source", "quickapply" );
			( ( XmlElement ) doc.FirstChild ).SetAttribute( "type", "new" );
			( ( XmlElement ) doc.FirstChild ).SetAttribute( "autoNamed", e.Parameters[5] );
			string output;

			using ( CodeProfiler.StartProfiling( GetType().FullName, "OpenSaveSaveObject" ) )
			{
				// The save result is written back verbatim; the client's callbackComplete handler
				// receives it.
				output = this.DataProvider.ResourceTargetBuilderDataProvider.OpenSaveDataProvider.SaveObject( doc );
			}
			e.Output.Write( output );
		}

        /// <summary>
		/// Specifies client code for auto ui and controls that need pre render processing.
		/// </summary>
		protected override void OnPreRender( EventArgs e )
		{
            // Registers once per ClientID a startup script that creates _wizardDelegateArray if
            // needed and pushes a function calling this control's saveState, so an enclosing
            // wizard can save the targets before moving on.
            if ( !Page.ClientScript.IsStartupScriptRegistered( typeof( ResourceTargetViewControl ), this.ClientID + "_WizardCustomPreNextProxy" ) )
            {
                Page.ClientScript.RegisterStartupScript( typeof( ResourceTargetViewControl ), this.ClientID + "_WizardCustomPreNextProxy",
                    "if ( typeof(_wizardDelegateArray) == 'undefined' ) _wizardDelegateArray = new Array(); _wizardDelegateArray.push( function() { " + this.ClientID + ".saveState() } );", true );
            }

            #region Make sure we update the Datagrid
            // If not a callback, setup the dataprovider
            if ( !grid.IsCallback )
            {
                // In read-only mode the grid itself is read-only only for Computers and Users;
                // Targets, AppliedBy and Resources keep grid.ReadOnly false, and the client
                // delete/edit checks are switched off separately in RenderBeginTag.
                if ( ReadOnly )
                {
                    if ( ViewType == ResourceTargetViewType.Computers || ViewType == ResourceTargetViewType.Users )
                    {
                        grid.ReadOnly = true;
                    }
                    else
                    {
                        grid.ReadOnly = false;
                    }
                }

                // When no text is configured for this view, the text chosen by the ViewType
                // setter, if any ran this request, stays in place.
                if ( this.gridTextDictionary.ContainsKey( this.ViewType.ToString() ) )
                    this.grid.EmptyGridText = this.gridTextDictionary[this.ViewType.ToString()];

                // The cache is cleared before the new provider is attached so rows reflect the
                // current session set rather than an earlier binding.
                this.grid.ClearGridDataCache();

                using ( CodeProfiler.StartProfiling( GetType().FullName, "GetGridDataProvider" ) )
                {
                    grid.DataProvider = this.DataProvider.GetGridDataProvider( this.ResourceTargets );
                }
                // Configure the grid columns
                ConfigureGridColumns( this.grid, ViewType );

                grid.DataBind();
            }
            #endregion

			base.OnPreRender( e );
        }

        /// <summary>
        /// This clears the grid, forcing a rebind of the data.
        /// </summary>
        public void ClearGridDataCache()
        {
            // Lets page code force the next bind to fetch fresh rows, for example after it changes
            // ResourceTargets.
            this.grid.ClearGridDataCache();
        }

		#region Grid Event Handlers
		
        /// <summary>
        /// Updates the datasource before a delete operation
        /// </summary>
		private void grid_ItemDelete( object sender, GridItemEventArgs e )
		{
			// Removes the row's ItemGuid from the session set first, so the provider built next no
			// longer includes it; the value must parse as a Guid.
			this.ResourceTargets.Remove( new Guid( e.Item[ "ItemGuid" ].ToString() ) );
            using ( CodeProfiler.StartProfiling( GetType().FullName, "GetGridDataProvider" ) )
            {
                this.grid.DataProvider = this.DataProvider.GetGridDataProvider( this.ResourceTargets );
            }
			// Clears the cache and the columns before binding so the deleted row is not served
			// from cached data.
			this.grid.ClearGridDataCache();
			this.grid.ClearGridColumns();
            // Seeds the view key when session has none: reading ViewType then returns AppliedBy,
            // so an empty session leads to an AppliedBy provider. ToString followed by Enum.Parse
            // accepts either an enum or a name stored under the key.
            this.Context.Session[GetProperSessionKeyName()] = this.Context.Session[GetProperSessionKeyName()] != null ? this.Context.Session[GetProperSessionKeyName()] : this.ViewType;
			this.DataProvider.ViewType = ( ResourceTargetViewType ) Enum.Parse( typeof( ResourceTargetViewType ), this.Context.Session[GetProperSessionKeyName()].ToString() );
			this.grid.DataBind();
		}

        /// <summary>
        /// Updates the datasource before a sort operation
        /// </summary>
		private void grid_GridSort( object sender, GridSortCommandEventArgs e )
		{
			// Sorting rebinds with the same target set and stored view; unlike delete, the data
			// cache is not cleared here.
			this.grid.GridControlColumns.Clear();
            this.Context.Session[GetProperSessionKeyName()] = this.Context.Session[GetProperSessionKeyName()] != null ? this.Context.Session[GetProperSessionKeyName()] : this.ViewType;
			this.DataProvider.ViewType = ( ResourceTargetViewType ) Enum.Parse( typeof( ResourceTargetViewType ), this.Context.Session[GetProperSessionKeyName()].ToString() );
            using ( CodeProfiler.StartProfiling( GetType().FullName, "GetGridDataProvider" ) )
            {
                this.grid.DataProvider = this.DataProvider.GetGridDataProvider( this.ResourceTargets );
            }
			this.grid.DataBind();
		}

        /// <summary>
        /// Updates the datasource before a group operation
        /// </summary>
        private void grid_GridGroup( object sender, GridGroupCommandEventArgs e )
		{
			// Only attached when EnableGrouping is true in OnLoad.
			this.grid.GridControlColumns.Clear();
            this.Context.Session[GetProperSessionKeyName()] = this.Context.Session[GetProperSessionKeyName()] != null ? this.Context.Session[GetProperSessionKeyName()] : this.ViewType;
			this.DataProvider.ViewType = ( ResourceTargetViewType ) Enum.Parse( typeof( ResourceTargetViewType ), this.Context.Session[GetProperSessionKeyName()].ToString() );
            using ( CodeProfiler.StartProfiling( GetType().FullName, "GetGridDataProvider" ) )
            {
                this.grid.DataProvider = this.DataProvider.GetGridDataProvider( this.ResourceTargets );
            }
			this.grid.DataBind();
		}

        /// <summary>
        /// Updates the datasource before a page flip
        /// </summary>
        private void grid_GridScroll( object sender, GridScrollEventArgs e )
		{
			// Scrolling or paging rebinds the same way as sorting, with the view taken from
			// session.
			this.grid.GridControlColumns.Clear();
			this.Context.Session[GetProperSessionKeyName()] = this.Context.Session[GetProperSessionKeyName()] != null ? this.Context.Session[GetProperSessionKeyName()] : this.ViewType; 
			this.DataProvider.ViewType = ( ResourceTargetViewType ) Enum.Parse( typeof( ResourceTargetViewType ), this.Context.Session[GetProperSessionKeyName()].ToString() );
            using ( CodeProfiler.StartProfiling( GetType().FullName, "GetGridDataProvider" ) )
            {
                this.grid.DataProvider = this.DataProvider.GetGridDataProvider( this.ResourceTargets );
            }
			this.grid.DataBind();
		}

		/// <summary>
		/// Runs before each grid callback to restore the state the callback needs: the target list,
		/// the view type and the provider, then the columns for that view.
		/// </summary>
		private void grid_OnPreGridCallback( object sender, CallBackEventArgs e )
		{
			this.grid.ClearGridDataCache();

			ResourceTargetViewType viewType;

			// Re/Initialize the list of guid targets
			if( e.Parameters != null && e.Parameters.Length > 1 && !String.IsNullOrEmpty( e.Parameters[1] ) && e.Parameters[1] != "undefined" )
			{
				XmlDocument doc = new XmlDocument();
				doc.XmlResolver = null;
				doc.LoadXml( e.Parameters[1] );
				this.ResourceTargets.Clear();
				XmlElement root = ( XmlElement ) doc.SelectSingleNode( "targets" );
				foreach ( XmlElement target in root.ChildNodes )
				{
					// Unlike OnInit there is no wrapping here, so a bad id surfaces as the Guid
					// constructor's own exception.
					this.ResourceTargets.Add( new Guid( target.Attributes[ "id" ].Value ) );
				}

                using ( CodeProfiler.StartProfiling( GetType().FullName, "GetGridDataProvider" ) )
                {
                    this.grid.DataProvider = this.DataProvider.GetGridDataProvider( this.ResourceTargets );
                }
			}

			// A parameter of the form "VIEWTYPE~~Name" switches views: for "VIEWTYPE~~Users",
			// Substring(10) gives "Users", which is parsed and stored; a name that is not a member
			// throws.
			if( e.Parameter != null && e.Parameter != "undefined" && e.Parameter != "Refresh" && e.Parameter.IndexOf( "VIEWTYPE~~" ) == 0 )
			{
				viewType = ( ResourceTargetViewType ) Enum.Parse( typeof( ResourceTargetViewType ), e.Parameter.Substring( 10 ) );
				this.Context.Session[GetProperSessionKeyName()] = ( ResourceTargetViewType ) Enum.Parse( typeof( ResourceTargetViewType ), e.Parameter.Substring( 10 ) );
			}
			else
			{
				// Without a view switch the stored view is reused, seeding it with the ViewType
				// default when session has none.
				this.Context.Session[GetProperSessionKeyName()] = this.Context.Session[GetProperSessionKeyName()] != null ? this.Context.Session[GetProperSessionKeyName()] : this.ViewType;
				viewType = ( ResourceTargetViewType ) Enum.Parse( typeof( ResourceTargetViewType ), this.Context.Session[GetProperSessionKeyName()].ToString() );
			}

			// Assigning through the property also refreshes the empty-grid text and writes the
			// view to session again.
			this.ViewType = viewType;

			if( this.ReadOnly )
			{
				if( this.ViewType == ResourceTargetViewType.Computers || this.ViewType == ResourceTargetViewType.Users )
				{
					this.grid.ReadOnly = true;
				}
				else
				{
					this.grid.ReadOnly = false;
				}
			}

			if( this.EnableGrouping )
			{
				if ( viewType == ResourceTargetViewType.AppliedBy  )
				{
					this.grid.GroupBy = "User";
				}
				else
				{
					this.grid.GroupBy = String.Empty;
				}
			}

			// The provider's view must be set before GetGridDataProvider so the returned data
			// matches the columns configured next.
			this.DataProvider.ViewType = viewType;
            using ( CodeProfiler.StartProfiling( GetType().FullName, "GetGridDataProvider" ) )
            {
                this.grid.DataProvider = this.DataProvider.GetGridDataProvider( this.ResourceTargets );
            }
			ConfigureGridColumns( this.grid, viewType );
		}

        #endregion

        /// <summary>
        /// Helper function to make a client template based on the grid values.
        /// Used primarily for performance reasons.
        /// </summary>
        /// <param name="cell"></param>
        /// <returns></returns>
        private string CreateClientTemplate( string cell )
        {
            // Returns a client template ID for a Targets column: for "Name" the ID is
            // "NameTemplate". Each template wraps the cell value in a div whose class is
            // isDisabledFalse when the row's RowEnabled text is "false" in any case, and
            // isDisabledTrue otherwise.
            GridControlClientTemplate template = new GridControlClientTemplate();

            string templateID = cell + "Template";
            template.ID = templateID;
            template.Controls.Add( new LiteralControl( @"<div class=isDisabled## DataItem.GetMember('RowEnabled').Text.toLowerCase() == 'false' ? 'False' : 'True' ##>## DataItem.GetMember('" + cell + @"').Value ##</div>" ) );

            // Each call adds a new template to the grid, and the column refers to it by the
            // returned ID.
            grid.GridControlClientTemplates.Add( template );
            return templateID;
        }

        /// <summary>
        /// Populates a grid (that has just been cleared) based on the current view type.
        /// </summary>
        private void ConfigureGridColumns( GridControl grid, ResourceTargetViewType viewType )
		{
			// Clears whatever columns exist, then always adds the hidden ItemGuid column first,
			// because DataKeyField and row deletion depend on it in every view.
			grid.ClearGridColumns();

            GridControlColumn ItemGuidColumn = new GridControlColumn();
            ItemGuidColumn.Visible = false;
            ItemGuidColumn.DataField = "ItemGuid";
            grid.GridControlColumns.Add( ItemGuidColumn );

			// Depending on the "ViewType", add a different set of columns
			switch ( viewType )
			{
				case ResourceTargetViewType.AppliedBy: 
					#region AppliedBy

                    GridControlColumn ownerC = new GridControlColumn();
                    ownerC.Visible = this.ShowAppliedByViewOwnerColumn;
                    ownerC.DataField = "User";
                    ownerC.HeadingText = rm.GetString( "owner" );
                    grid.GridControlColumns.Add( ownerC );

                    GridControlColumn resourceC = new GridControlColumn();
                    resourceC.Visible = this.ShowAppliedByViewResourceColumn;
                    resourceC.DataField = "Resource";
                    resourceC.HeadingText = rm.GetString( "resource" );
                    grid.GridControlColumns.Add( resourceC );

                    GridControlColumn applyDateC = new GridControlColumn();
                    applyDateC.Visible = this.ShowAppliedByViewApplyDateColumn;
                    applyDateC.DataField = "AppliedOn";
                    applyDateC.HeadingText = rm.GetString( "applyDate" );
                    grid.GridControlColumns.Add( applyDateC );

                    if ( ShowAppliedByViewStatusColumn )
                    {
                        GridControlColumn statusC = new GridControlColumn();
                        statusC.Visible = this.ShowAppliedByViewStatusColumn;
                        statusC.DataField = "Status";
                        statusC.HeadingText = rm.GetString( "status" );
                        grid.GridControlColumns.Add( statusC );
                    }


					break;
					#endregion
				case ResourceTargetViewType.Targets: 
					#region Targets
					bool useRowEnabled = this.UseRowEnabledColumn;
					// Row-enabled styling needs the DataSource to be a DataSet whose first table
					// has a RowEnabled column; with a null DataSource it is turned off for this
					// pass, and any DataSource that is not a DataSet fails the cast.
					if( grid.DataSource == null || (((DataSet)grid.DataSource).Tables[0].Columns.Contains( "RowEnabled" )) == false )
						useRowEnabled = false;

                    GridControlColumn targets_nameC = new GridControlColumn();
					targets_nameC.Visible = ShowTargetsViewNameColumn;
                    targets_nameC.DataField = "Name";
                    targets_nameC.HeadingText = rm.GetString( "name" );
                    grid.GridControlColumns.Add( targets_nameC );
					// With row-enabled styling on and the default flags, Name, User, Count and
					// AppliedOn each get a template; Status gets one only when its column is
					// shown.
					if ( useRowEnabled )
						targets_nameC.DataCellClientTemplateId = CreateClientTemplate( "Name" );


					GridControlColumn targets_ownerC = new GridControlColumn();
                    targets_ownerC.Visible = ShowTargetsViewOwnerColumn;
                    targets_ownerC.DataField = "User";
                    targets_ownerC.HeadingText = rm.GetString( "owner" );
                    grid.GridControlColumns.Add( targets_ownerC );
					if ( useRowEnabled )
						targets_ownerC.DataCellClientTemplateId = CreateClientTemplate( "User" );


					GridControlColumn targets_countC = new GridControlColumn();
                    targets_countC.Visible = ShowTargetsViewCountColumn;
                    targets_countC.DataField = "Count";
                    targets_countC.HeadingText = rm.GetString( "count" );
                    grid.GridControlColumns.Add( targets_countC );
					if ( useRowEnabled )
						targets_countC.DataCellClientTemplateId = CreateClientTemplate( "Count" );


					GridControlColumn targets_applyDateC = new GridControlColumn();
                    targets_applyDateC.Visible = ShowTargetsViewApplyDateColumn;
                    targets_applyDateC.DataField = "AppliedOn";
                    targets_applyDateC.HeadingText = rm.GetString( "applyDate" );
                    grid.GridControlColumns.Add( targets_applyDateC );
					if ( useRowEnabled )
						targets_applyDateC.DataCellClientTemplateId = CreateClientTemplate( "AppliedOn" );

                    // Mode is always bound but hidden in the Targets view, so row data carries it
                    // for client use.
                    GridControlColumn targets_modeColumn = new GridControlColumn();
                    targets_modeColumn.DataField = "Mode";
                    targets_modeColumn.Visible = false;
                    grid.GridControlColumns.Add( targets_modeColumn );

					// The hidden RowEnabled column must be present for the templates'
					// GetMember('RowEnabled') to find a value.
					if ( useRowEnabled )
					{
						// The column doesn't need to and should not be visible.
						GridControlColumn targets_RowEnabled = new GridControlColumn();
						targets_RowEnabled.DataField = "RowEnabled";
						targets_RowEnabled.Visible = false;
						grid.GridControlColumns.Add( targets_RowEnabled );
					}

					if( this.ShowTargetsViewStatusColumn )
					{
                        GridControlColumn statusC = new GridControlColumn();
                        statusC.Visible = ShowTargetsViewStatusColumn;
                        statusC.DataField = "Status";
                        statusC.HeadingText = rm.GetString( "status" );
                        grid.GridControlColumns.Add( statusC );

						if ( useRowEnabled )
							statusC.DataCellClientTemplateId = CreateClientTemplate( "Status" );
					}

					break;
				#endregion
				case ResourceTargetViewType.Resources: 
					#region Resources
					GridControlColumn resources_nameC = new GridControlColumn();
                    resources_nameC.Visible = ShowResourcesViewNameColumn;
                    resources_nameC.DataField = "Name";
                    resources_nameC.HeadingText = rm.GetString( "name" );
                    grid.GridControlColumns.Add( resources_nameC );

                    GridControlColumn resource_typeC = new GridControlColumn();
                    resource_typeC.Visible = ShowResourcesViewTypeColumn;
                    resource_typeC.DataField = "Type";
                    resource_typeC.HeadingText = rm.GetString("type");
                    grid.GridControlColumns.Add(resource_typeC);


                    GridControlColumn resource_applyDateC = new GridControlColumn();
                    resource_applyDateC.Visible = ShowResourcesViewApplyDateColumn;
                    resource_applyDateC.DataField = "AppliedOn";
                    resource_applyDateC.HeadingText = rm.GetString( "applyDate" );
                    grid.GridControlColumns.Add( resource_applyDateC );

					if( this.ShowResourcesViewStatusColumn )
					{
                        GridControlColumn statusC = new GridControlColumn();
                        statusC.Visible = ShowResourcesViewStatusColumn;
                        statusC.DataField = "Status";
                        statusC.HeadingText = rm.GetString( "status" );
                        grid.GridControlColumns.Add( statusC );
					}
					
					break;
				#endregion
				case ResourceTargetViewType.Computers:
					#region Computers
                    GridControlColumn comp_nameC = new GridControlColumn();
                    comp_nameC.Visible = ShowComputersViewNameColumn;
                    comp_nameC.DataField = "Name";
                    comp_nameC.HeadingText = rm.GetString( "name" );
                    grid.GridControlColumns.Add( comp_nameC );

                    GridControlColumn comp_domainC = new GridControlColumn();
                    comp_domainC.Visible = ShowComputersViewDomainColumn;
                    comp_domainC.DataField = "Domain";
                    comp_domainC.HeadingText = rm.GetString( "domain" );
                    grid.GridControlColumns.Add( comp_domainC );

                    GridControlColumn comp_applyDateC = new GridControlColumn();
                    comp_applyDateC.Visible = ShowComputersViewApplyDateColumn;
                    comp_applyDateC.DataField = "AppliedOn";
                    comp_applyDateC.HeadingText = rm.GetString( "applyDate" );
                    grid.GridControlColumns.Add( comp_applyDateC );

					if( this.ShowComputersViewStatusColumn )
					{
                        GridControlColumn statusC = new GridControlColumn();
                        statusC.Visible = ShowComputersViewStatusColumn;
                        statusC.DataField = "Status";
                        statusC.HeadingText = rm.GetString( "status" );
                        grid.GridControlColumns.Add( statusC );
					}

					break;
				#endregion
				case ResourceTargetViewType.Users:
					#region Users
                    GridControlColumn user_nameC = new GridControlColumn();
                    user_nameC.Visible = ShowUsersViewNameColumn;
                    user_nameC.DataField = "Name";
                    user_nameC.HeadingText = rm.GetString( "name" );
                    grid.GridControlColumns.Add( user_nameC );

                    GridControlColumn user_domainC = new GridControlColumn();
                    user_domainC.Visible = ShowUsersViewDomainColumn;
                    user_domainC.DataField = "Domain";
                    user_domainC.HeadingText = rm.GetString( "domain" );
                    grid.GridControlColumns.Add( user_domainC );

                    GridControlColumn user_applyDateC = new GridControlColumn();
                    user_applyDateC.Visible = ShowUsersViewApplyDateColumn;
                    user_applyDateC.DataField = "AppliedOn";
                    user_applyDateC.HeadingText = rm.GetString( "applyDate" );
                    grid.GridControlColumns.Add( user_applyDateC );

					if( this.ShowUsersViewStatusColumn )
					{
                        GridControlColumn statusC = new GridControlColumn();
                        statusC.Visible = ShowUsersViewStatusColumn;
                        statusC.DataField = "Status";
                        statusC.HeadingText = rm.GetString( "status" );
                        grid.GridControlColumns.Add( statusC );
					}

					break;
				    #endregion
			}
		}

		/// <summary>
		/// Specifies client code for controls.
		/// </summary>
		public override void RenderBeginTag( HtmlTextWriter writer )
		{
            // Runs just before rendering, after OnPreRender, so the client object receives the
            // final property values, target set and view for this request.
            if ( !string.IsNullOrEmpty( ClientSideOnChange ) )
            {
                this.ScriptManager.ClientObjects.ModifyClientObject("clientSideOnChange", ClientSideOnChange);
            }

            // When either callback finishes, the client object's matching method runs;
            // callbackComplete follows a quick apply save, infoUpdateComplete follows a member
            // count.
            this.callback.ClientEvents.CallbackComplete = new ClientEvent( "function(){" + this.ClientID + ".callbackComplete();}" );
			this.infoCallback.ClientEvents.CallbackComplete = new ClientEvent( "function(){" + this.ClientID + ".infoUpdateComplete();}" );
			// Key code 13 is Enter, so pressing it on the focused Apply button saves just like
			// clicking it.
			this.quickApplyApply.Attributes.Add("onkeypress", "if(getKeyCode(event) == 13) " + this.ClientID + ".quickApplySave();");

            if (EnableSettingPageDirtyOnChange)
            {
                ((ScriptManager)this.ScriptManager).ClientObjects.ModifyClientObject("setPageDirty", "true");
            }

			// Builds a script array literal of the target guids as quoted strings: two targets
			// give new Array("g1", "g2"), an empty set gives new Array().
			string members = "new Array(";
			bool needComma = false;
			foreach ( Guid member in ResourceTargets )
			{
				if ( needComma )
					members += ", ";
				members += "\"" + member.ToString() + "\"";
				needComma = true;
			}
			members += ")";
			this.ScriptManager.ClientObjects.ModifyClientObject( "resourceTargets", members );

            

			// Handlers are wired only when editable; the three builder buttons share
			// openTargetBuilder and are told apart by their values Computers, Users and All.
			if( !this.ReadOnly )
			{
				this.quickApply.ClientSideOnClick = this.ClientID + ".openQuickApplyBox";
				this.computerBuilder.Value = "Computers";
				this.computerBuilder.ClientSideOnClick = this.ClientID + ".openTargetBuilder";
				this.userBuilder.Value = "Users";
				this.userBuilder.ClientSideOnClick = this.ClientID + ".openTargetBuilder";
				this.resourceBuilder.Value = "All";
				this.resourceBuilder.ClientSideOnClick = this.ClientID + ".openTargetBuilder";
				this.ssc.ClientSideOnHighlightChange = this.ClientID + ".quickApplyInfoUpdate";
				this.ssc.ClientSideOnAutoComplete = this.ClientID + ".quickApplyInfoUpdate";
				this.grid.ClientSideOnDeleteButtonClick = this.ClientID + ".deleteSelected()";
			}

			// A custom double-click handler replaces the default openTarget method entirely.
			if( !String.IsNullOrEmpty( this.ClientSideOnGridRowDoubleClick ) )
				this.grid.ClientSideOnRowDoubleClick = this.ClientSideOnGridRowDoubleClick;
			else
				this.grid.ClientSideOnRowDoubleClick = this.ClientID + ".openTarget";

			// The dropdown's option values are the enum names, the same names the pre-callback
			// handler parses after the VIEWTYPE~~ prefix.
			this.viewSelect.Attributes.Add( "onChange", this.ClientID + ".changeView(this.options[this.selectedIndex].value);" );

            // Sent as a quoted string so client checks such as viewType == 'Targets' compare
            // names.
            this.ScriptManager.ClientObjects.ModifyClientObject("viewType", "\"" + this.ViewType.ToString() + "\"");
			this.ScriptManager.ClientObjects.AddControl( "quickApplyApply", this.quickApplyApply, ScriptManager.ClientObject.ServerControlType.HtmlElement );
			this.ScriptManager.ClientObjects.AddControl( "infoCallback", this.infoCallback, ScriptManager.ClientObject.ServerControlType.ClientObject );
			this.ScriptManager.ClientObjects.AddControl( "targetCallback", this.callback, ScriptManager.ClientObject.ServerControlType.ClientObject );
			this.ScriptManager.ClientObjects.AddControl( "quickApplyWindow", this.quickApplyWindow, ScriptManager.ClientObject.ServerControlType.ClientObject );
			this.ScriptManager.ClientObjects.AddControl( "quickApply", this.ssc, ScriptManager.ClientObject.ServerControlType.ClientObject ); // Quick Apply Dropdown
			this.ScriptManager.ClientObjects.AddControl( "toolbar", this.grid.Toolbar, ScriptManager.ClientObject.ServerControlType.ClientObject ); // We add this so that we can modify the grid's dropdown menu easier

			this.ScriptManager.ClientObjects.AddControl( "grid", this.grid, ScriptManager.ClientObject.ServerControlType.ClientObject );
			this.ScriptManager.ClientObjects.ModifyClientObject( "quickApplyPrompt","\"" + rm.GetString("quickApplyPrompt") + "\"" );
			this.ScriptManager.ClientObjects.ModifyClientObject( "tbWidth", this.TargetBuilderWindowWidth.ToString() );
			this.ScriptManager.ClientObjects.ModifyClientObject( "enableGrouping", this.EnableGrouping.ToString().ToLower() );

			// The strings array must be created before the keyed entries below are assigned into
			// it.
			this.ScriptManager.ClientObjects.ModifyClientObject( "strings", "new Array();" );
			this.ScriptManager.ClientObjects.ModifyClientObject( "strings['all']", "\"" + rm.GetString( "all" ) + "\"" );
			this.ScriptManager.ClientObjects.ModifyClientObject( "strings['computersCount']", "\"" + rm.GetString( "computersCount" ) + "\"" );
			this.ScriptManager.ClientObjects.ModifyClientObject( "strings['example']", "\"" + rm.GetString( "example" ) + "\"" );
			this.ScriptManager.ClientObjects.ModifyClientObject( "strings['calculating']", "\"" + rm.GetString( "calculating" ) + "\"" );
			this.ScriptManager.ClientObjects.ModifyClientObject( "strings['intersect']", "\"" + rm.GetString( "intersect" ) + "\"" );
			this.ScriptManager.ClientObjects.ModifyClientObject( "strings['group']", "\"" + rm.GetString( "group" ) + "\"" );
			this.ScriptManager.ClientObjects.ModifyClientObject( "strings['filter']", "\"" + rm.GetString( "filter" ) + "\"" );
			this.ScriptManager.ClientObjects.ModifyClientObject( "strings['exclude']", "\"" + rm.GetString( "exclude" ) + "\"" );
			this.ScriptManager.ClientObjects.ModifyClientObject( "strings['items']", "\"" + rm.GetString( "items" ) + "\"" );
			this.ScriptManager.ClientObjects.ModifyClientObject( "strings['not']", "\"" + rm.GetString( "not" ) + "\"" );
			this.ScriptManager.ClientObjects.ModifyClientObject( "strings['in']", "\"" + rm.GetString( "in" ) + "\"" );

			this.ScriptManager.ClientObjects.AddControl( "xmlField", this.xmlField, ScriptManager.ClientObject.ServerControlType.HtmlElement );

			// Enabled: delete is allowed only in the Targets view, and edit also requires
			// isItemEditable to accept the first selected item. Read-only: both checks always
			// return false.
			if( this.Enabled )
			{
				this.ScriptManager.ClientObjects.ExecuteScript( "#thisObj.grid.checkForDeleteEnable = function(){return #thisObj.viewType == 'Targets'}" );
				this.ScriptManager.ClientObjects.ExecuteScript( "#thisObj.grid.checkForEditEnable = function(){return (#thisObj.viewType == 'Targets' && #thisObj.isItemEditable(#thisObj.grid.getSelectedItems()[0])) ? true : false;}" );
			}
			else
			{
				this.ScriptManager.ClientObjects.ExecuteScript( "#thisObj.grid.checkForDeleteEnable = function(){return false;}" );
				this.ScriptManager.ClientObjects.ExecuteScript( "#thisObj.grid.checkForEditEnable = function(){return false;}" );
			}
			// Queued after all client members above are set, so saveState sees the final target
			// list and field references.
			this.ScriptManager.ClientObjects.ExecuteScript( "#thisObj.saveState()" );

			// Toggle the DataGrid's internal Toolbar button for Edit/Delete
            this.ScriptManager.ClientObjects.ExecuteScript("#thisObj.toggleEditDelete(\"" + this.ViewType.ToString() + "\");");

            this.ScriptManager.ClientObjects.ModifyClientObject("targetBuilderUrl", "\"" + this.TargetBuilderUrl + "\"");
        	
            base.RenderBeginTag( writer );
        }


        #region IPersonalization Members


        private string _clientSideOnPersonalizationCallBack = string.Empty;

        public string ClientSideOnPersonalizationCallBack
        {
            get
            {
                // Defaults to calling the control's own saveSettings, for example
                // "ctl00_rtv.saveSettings();" when ClientID is ctl00_rtv.
                if ( string.IsNullOrEmpty( this._clientSideOnPersonalizationCallBack ) )
                {
                    return string.Format( "{0}.saveSettings();", ClientID );
                }

                return _clientSideOnPersonalizationCallBack;
            }
            set
            {
                _clientSideOnPersonalizationCallBack = value;
            }
        }

        /// <summary>
        /// Applies a saved view preference given as an enum name; it is skipped on callbacks so a
        /// stored preference does not override the view chosen during a grid callback, and an
        /// unknown name throws from Enum.Parse.
        /// </summary>
        public void LoadUserSettings( string properties )
        {
            if ( !string.IsNullOrEmpty( properties ) && !IsCallback )
            {
                ViewType = ( ResourceTargetViewType ) Enum.Parse( typeof( ResourceTargetViewType ), properties ); 
            }
        }
        #endregion

        #endregion
    }
}
