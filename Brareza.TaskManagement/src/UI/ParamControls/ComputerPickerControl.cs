/*
 * Task-parameter editor in which the user builds a list of computers or devices in a grid, through
 * quick-add search, a computer selector dialog, target selection or recently used targets, and
 * which returns the chosen GUIDs as the parameter value. The selection lives in a grid data
 * provider kept in session state under a key derived from the grid's SessionGuid, so it survives
 * postbacks and the client callbacks that reach it through CallBackDataUrl.
 * InitializeParameterEdit must supply the task version GUID before load, because the search
 * provider, grid data provider and selector state are all built from it. Client behaviour comes
 * from startup scripts registered in OnPreRender.
 */
namespace Brareza.TaskManagement.UI.ParamControls
{
	using System;
	using System.Collections;
	using System.ComponentModel;
	using System.Data;
	using System.Runtime.InteropServices;
	using System.Web;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using Brareza.NS.Security;
	using Brareza.TaskManagement.UI.Controls.Grid;
	using System.Collections.Generic;
	using Brareza.TaskManagement.UI;
	using Brareza.TaskManagement.Common;
	using Brareza.WebControls;
	using Brareza.WebControls.DataProviders;
	using Brareza.DotNetLib.UI.WebControls;
	using Brareza.Common.Collections.Generic;
    using Brareza.TaskManagement.UI.Controls;
    using Brareza.TaskManagement.UI.DataProviders;
    using Brareza.NS;
    using Brareza.NS.Targeting.DataAcceessLayer;
    using Brareza.DotNetLib;
    using Brareza.NS.Logging;
    using Brareza.DotNetLib.Collections;
    using Brareza.Common;

	[Guid("75f0b4e3-5f6c-43ae-94fc-fb9d27413b7d")]
	public class ComputerPickerControl : Panel, ITaskParameterEditCtrl
	{
		protected string m_callBackDataUrl;
		/// <summary>
		/// Built on first read from the application path, the grid's SessionGuid and the CSRF
		/// token, then reused; assigning a value replaces it. Reading it creates the child controls
		/// so the grid's SessionGuid is available.
		/// </summary>
		public string CallBackDataUrl
		{
			get
			{
				EnsureChildControls();
				if(null == m_callBackDataUrl)
				{
					m_callBackDataUrl = string.Format("{0}/BrarezaNSHttpHandler.aspx?HandlerGuid=4b8f8d46-eb46-40b1-b788-a8db93aef4a6&SessionGuid={1}&CsrfToken={2}",
						HttpContext.Current.Request.ApplicationPath,
						m_grid.Grid.SessionGuid,
                        CsrfToken.FullToken);
				}
				return m_callBackDataUrl;
			}
			set
			{
				m_callBackDataUrl = value;
			}
		}


		protected InitializedViewControl m_initialized = new InitializedViewControl();
		protected GridAndToolbarControl m_grid = new GridAndToolbarControl();
		protected PageInstanceCache m_cache = new PageInstanceCache();

		protected Label m_labelQuickAdd = new Label();
		protected SearchSelectControl m_searchDropDown = new SearchSelectControl();
		protected ToolbarButtonControl m_buttonAdd = new ToolbarButtonControl();
		protected ToolbarButtonControl m_buttonAddComputers = new ToolbarButtonControl();
		protected ToolbarButtonControl m_buttonAddTargets = new ToolbarButtonControl();
        protected ToolbarButtonControl m_buttonAddRecentlyUsedTargets = new ToolbarButtonControl();
        protected ToolbarButtonControl m_buttonDelete = new ToolbarButtonControl();
        protected Brareza.NS.UI.Controls.SelectorWrappers.ComputerSelectorWrapper m_computerSelector = new Brareza.NS.UI.Controls.SelectorWrappers.ComputerSelectorWrapper();


		/// <summary>
		/// Stays EmptyTask until InitializeParameterEdit supplies the task being edited.
		/// </summary>
		protected TaskVersionGuid m_taskVersionGuid = TaskVersionGuid.EmptyTask;

		[Obsolete("Do not use this function.  Override CreatePickerGridDataProvider instead.")]
		protected virtual IGridDataTableProvider CreateGridDataProvider()
		{
			// Kept only as a forwarder, so an override of CreatePickerGridDataProvider takes
			// effect here too.
			return this.CreatePickerGridDataProvider();
		}

		/// <summary>
		/// Called once per session key by CachedGridDataProvider, so the provider keeps the task
		/// version GUID that was current when it was first created.
		/// </summary>
		protected virtual ComputerPickerControlGridDataProvider CreatePickerGridDataProvider()
		{
			return new ComputerPickerControlGridDataProvider(m_taskVersionGuid);
		}

        protected virtual IBaseTask Task
        {
            get
            {
                // Loads the task version on every read; the cast assumes the item is an IBaseTask.
                return (IBaseTask)VersionItem.GetVersion(m_taskVersionGuid);
            }
        }

        [Obsolete("This is no longer used.")]
        protected virtual string SelectedItemsSessionName
        {
            get
            {
                EnsureChildControls();
                // Session key of the form "{SessionGuid}.SelectedItems", unique to this grid
                // instance.
                return string.Format("{0}.SelectedItems", m_grid.Grid.SessionGuid);
            }
        }


        [Obsolete("This is no longer used.  Used CachedSelectedItemsSet instead.")]
        protected virtual List<Guid> CachedSelectedItems
        {
            get
            {
                // Every get and set logs a warning before touching the session list, so remaining
                // callers show up in the event log.
                EventLog.ReportWarning("ComputerPickerControl.CachedSelectedItems.get(): obsolete CachedSelectedItems accessed.");
                return HttpContext.Current.Session[SelectedItemsSessionName] as List<Guid>;
            }
            set
            {
                EventLog.ReportWarning("ComputerPickerControl.CachedSelectedItems.set(): obsolete CachedSelectedItems accessed.");
                HttpContext.Current.Session[SelectedItemsSessionName] = value;
            }
        }

		/// <summary>
		/// The selection is held by the session-cached grid data provider, so the grid and the
		/// parameter value share one set.
		/// </summary>
		protected virtual Set<Guid> CachedSelectedItemsSet
		{
			get
			{
				EnsureChildControls();
				return this.CachedGridDataProvider.SelectedItemsSet;
			}
			set
			{
				EnsureChildControls();
				this.CachedGridDataProvider.SelectedItemsSet = value;
			}
		}

		protected virtual ISearchSelectProvider CachedSearchSelectProvider
		{
			get
			{
				EnsureChildControls();
				// Session key "{SessionGuid}.CachedSearchSelectProvider"; once a provider is
				// stored it is returned on later requests without being rebuilt.
				ISearchSelectProvider cachedValue = HttpContext.Current.Session[string.Format("{0}.CachedSearchSelectProvider", this.m_grid.Grid.SessionGuid)] as ISearchSelectProvider;
				if(null != cachedValue)
				{
					return cachedValue;
				}

				// The new provider is limited by the task's filter collections, so Task must
				// resolve to a valid task version at this point.
				ISearchSelectProvider newProvider = new FilteredTaskDeviceSearchSelectProviderEx(this.Task.FilterCollectionGuids);
				HttpContext.Current.Session[string.Format("{0}.CachedSearchSelectProvider", this.m_grid.Grid.SessionGuid)] = newProvider;
				return newProvider;
			}
		}

		protected virtual string CachedGridDataProviderName
		{
			get
			{
				return string.Format("{0}.ComputerPickerDataProvider", this.m_grid.Grid.SessionGuid);
			}
		}
		/// <summary>
		/// Creates and stores the provider in session on first access under the key from
		/// CachedGridDataProviderName, and returns that same instance afterwards.
		/// </summary>
		protected virtual ComputerPickerControlGridDataProvider CachedGridDataProvider
		{
			get
			{
				if(null == HttpContext.Current.Session[CachedGridDataProviderName])
				{
					HttpContext.Current.Session[CachedGridDataProviderName] = this.CreatePickerGridDataProvider();
				}
				return (ComputerPickerControlGridDataProvider)HttpContext.Current.Session[CachedGridDataProviderName];
			}
		}


		public ComputerPickerControl() : base()
		{
			// Block display with relative positioning, so content inside can be placed relative to
			// this panel.
			Style["display"] = "block";
			Style["position"] = "relative";
		}

		/// <summary>
		/// Builds the grid with its quick-add toolbar, the Add menu and its sub-items, the computer
		/// selector and the delete button, then binds the grid to the session-cached provider. The
		/// fixed IDs keep client IDs and posted state stable across requests.
		/// </summary>
		protected override void CreateChildControls()
		{
			m_initialized.ID = "computerPicker_m_initialized";
			this.Controls.Add(m_initialized);

			m_cache.ID = "m_cache";
			this.Controls.Add(m_cache);

			m_grid.ID = "m_grid";
			this.Controls.Add(m_grid);

			//pregrid controls
			m_labelQuickAdd.ID = "m_labelQuickAdd";
			m_labelQuickAdd.Style["white-space"] = "nowrap";

			m_searchDropDown.ID = "m_searchDropDown";
			m_grid.Toolbar.LeftControls.Add(m_labelQuickAdd);
			m_grid.Toolbar.LeftControls.Add(m_searchDropDown);
			m_searchDropDown.Width = Unit.Pixel(300);


			//grid manipulation
			FixupGrid();

			m_buttonAdd.ID = "m_buttonAdd";
			m_buttonAdd.Text = Resources.GetString("add");
			m_buttonAdd.Style.Add(HtmlTextWriterStyle.WhiteSpace, "nowrap");
			m_buttonAdd.RightIconUrl = "/Brareza/Taskmanagement/images/DropDownArrow1.gif";
			m_grid.Toolbar.ToolbarButtons.Add(m_buttonAdd);


			//dialog controls

			m_computerSelector.ID = "m_computerSelector";
			m_computerSelector.Width = Unit.Pixel(900);
			m_computerSelector.DataProviderType = typeof(FilteredTaskDeviceSelectorProvider);
			// The selector is limited to devices the task's filters allow; the state is set again
			// on load, once InitializeParameterEdit has supplied the task version GUID.
			m_computerSelector.DataProviderStateString = FilteredTaskDeviceSelectorProvider.GetStateString(this.m_taskVersionGuid.Guid);
			// Points the selector's open/save requests at the OpenSaveProvider type, passing its
			// type name and assembly name URL-escaped as query parameters after the selector's own
			// open/save URL.
			string selectorOpenSaveUrl = string.Format("{0}?DataProviderType={1}&DataProviderTypeAssembly={2}",
				m_computerSelector.OpenSaveUrl,
				Escaping.Escape(typeof(FilteredTaskDeviceSelectorProvider.OpenSaveProvider).FullName, EscapeFor.UrlParameter),
				Escaping.Escape(typeof(FilteredTaskDeviceSelectorProvider.OpenSaveProvider).Assembly.FullName, EscapeFor.UrlParameter));
			m_computerSelector.OpenSaveUrl = selectorOpenSaveUrl;
			m_computerSelector.ReturnIdsOnly = true;

			this.Controls.Add(m_computerSelector);


            m_buttonAddComputers.ID = "m_buttonAddComputers";
            m_buttonAddComputers.Text = Resources.GetString("computersOrDevices");
            m_buttonAddComputers.ToolTip = Resources.GetString("computersToolTip");
            m_buttonAdd.ToolbarButtons.Add(m_buttonAddComputers);

            m_buttonAddTargets.ID = "m_buttonAddTargets";
            m_buttonAddTargets.Text = Resources.GetString("target");
            m_buttonAddTargets.ToolTip = Resources.GetString("resourceTargetsToolTip");
            m_buttonAdd.ToolbarButtons.Add(m_buttonAddTargets);

            m_buttonAddRecentlyUsedTargets.ID = "m_buttonAddRecentlyUsedTargets";
            m_buttonAddRecentlyUsedTargets.Text = Resources.GetString("recentlyUsedTargets");
            m_buttonAddRecentlyUsedTargets.ToolTip = Resources.GetString("recentlyUsedTargetsToolTip");
            m_buttonAddRecentlyUsedTargets.RightIconUrl = "/Brareza/TaskManagement/images/arrow.gif";
            m_buttonAdd.ToolbarButtons.Add(m_buttonAddRecentlyUsedTargets);

            // Runs while the child controls are being built, so the recently-used list is read
            // from the data layer each time the controls are created.
            AddRecentlyUsedTargets(m_buttonAddRecentlyUsedTargets);

            //delete row controls
            m_buttonDelete.ID = "m_bd";
            m_buttonDelete.Text = string.Empty;
            m_buttonDelete.ToolTip = Resources.GetString("removeSelectedItem");
            m_buttonDelete.LeftIconUrl = "/Brareza/TaskManagement/images/16x16/delete.gif";
            m_grid.Toolbar.ToolbarButtons.Add(m_buttonDelete);



			// Binding to the session-cached provider lets the grid show the selection kept from
			// earlier requests.
			m_grid.Grid.DataProvider = this.CachedGridDataProvider;
		}

        /// <summary>
        /// Adds one child button per recently used target of the current user, looked up for the
        /// current UI culture, with the HTML-escaped name as text and the target GUID as value.
        /// Every child calls the same ClientID-prefixed client handler. When the list is empty the
        /// parent button is hidden.
        /// </summary>
        private void AddRecentlyUsedTargets(ToolbarButtonControl tbb)
        {
            Guid userGuid = SecurityContextManager.GetGuidUserFromContext();

            List<Brareza.NS.ResourceManagement.DataAccessLayer.GuidNameRow> recentlyUsedTargets = Brareza.NS.DataAccessLayer.DataAccessLayer<ResourceTargetingDAL>.Instance.spGetRecentlyUsedTargets(userGuid, System.Globalization.CultureInfo.CurrentUICulture.Name, 5);
            if(recentlyUsedTargets.Count > 0)
            {
                ToolbarButtonControl childtbb;
                foreach (Brareza.NS.ResourceManagement.DataAccessLayer.GuidNameRow guidName in recentlyUsedTargets)
                {
                    childtbb = new ToolbarButtonControl();
                    childtbb.Text = Escaping.Escape(guidName.Name, EscapeFor.HtmlBody);
                    childtbb.Value = guidName.Guid.ToString();
                    childtbb.ClientSideOnClick = this.ClientID + "AddRecentTarget";

                    tbb.ToolbarButtons.Add(childtbb);
                }
            }
            else
            {
                tbb.Visible = false;
            }
        }
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad (e);
			EnsureChildControls();

			m_labelQuickAdd.Text = Resources.GetString("quickAdd");
			m_searchDropDown.DataProvider = this.CachedSearchSelectProvider;
			m_searchDropDown.EnableDelayedListPopulation = true;
			// Set again here because InitializeParameterEdit may have changed the task version
			// GUID after CreateChildControls first set this state.
			m_computerSelector.DataProviderStateString = FilteredTaskDeviceSelectorProvider.GetStateString(this.m_taskVersionGuid.Guid);
		}

		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender (e);

			// Each script is registered under a ClientID-prefixed key and receives ClientID as its
			// first format argument, so several pickers on one page keep separate registrations
			// and separate client functions.
			Page.ClientScript.RegisterStartupScript(
				typeof(string),
				string.Format("{0}QuickAdd", this.ClientID),		// key
				string.Format(Resources.GetString("ComputerPickerQuickAdd_nonlocalized"),
					this.ClientID,
					m_searchDropDown.ClientID,
					this.CallBackDataUrl,
					this.m_grid.Grid.ClientSideRefreshFunction));

			//Add the client side events
			m_grid.Grid.ClientSideOnRowDoubleClick = string.Format("{0}GridRowDrilldown",this.ClientID);
			// The handler names assigned in this method are built with the same ClientID prefix
			// that each registered script receives.
			m_searchDropDown.ClientSideOnSelectionChange = string.Format("{0}QuickAdd", this.ClientID);

			Page.ClientScript.RegisterStartupScript(
				typeof(string),
				string.Format("{0}DeleteGridItem", this.ClientID),		// key
				string.Format(Resources.GetString("ComputerPickerDeleteGridItem_nonlocalized"),
					this.ClientID,
					m_grid.Grid.ClientSideGridObject,
					this.CallBackDataUrl,
					this.m_grid.Grid.ClientSideRefreshFunction));

			m_buttonDelete.ClientSideOnClick = string.Format("{0}DeleteGridItems()", this.ClientID);





			Page.ClientScript.RegisterStartupScript(
				typeof(string),
				string.Format("{0}AddItems", this.ClientID),		// key
				string.Format(Resources.GetString("ComputerPickerAddItems_nonlocalized"),
					this.ClientID,
					this.CallBackDataUrl,
					this.m_grid.Grid.ClientSideRefreshFunction,
					this.m_grid.Grid.ClientSideGridObject,
					this.m_computerSelector.ClientID));

			m_buttonAddComputers.ClientSideOnClick = string.Format("{0}showComputerSelector()", this.ClientID);
			m_computerSelector.ClientSideOnOkClick = string.Format("{0}submitComputerSelector", this.ClientID);

			m_buttonAddTargets.ClientSideOnClick = string.Format("{0}ShowGroupSelector()", this.ClientID);

			// The version query string is part of the include URL for both shared client scripts.
			Page.ClientScript.RegisterClientScriptInclude("common.js", "/Brareza/TaskManagement/script/common.js?v=8.1.4511");
			Page.ClientScript.RegisterClientScriptInclude("XmlHttpHelpers.js", "/Brareza/TaskManagement/script/XmlHttpHelpers.js?v=8.1.4511");
		}

		/// <summary>
		/// Sets the grid height to 120 pixels, hides group-by, text search, options and refresh,
		/// and defines the columns; the hidden ItemGuid and DrilldownUrl columns carry data for
		/// client-side use, ahead of the visible Name and Description columns.
		/// </summary>
		protected virtual void FixupGrid()
		{
			m_grid.Grid.Height = Unit.Pixel(120);

			m_grid.DropGroupBy.Visible = false;
			m_grid.TextSearch.Visible  = false;
			m_grid.OptionsControl.Visible = false;
			m_grid.RefreshControl.Visible = false;

			//not to be seen or sorted
			m_grid.Options.AddColumn(string.Empty, "ItemGuid", "{ItemGuid}", 10, false, true, false);
			m_grid.Options.AddColumn(string.Empty, "DrilldownUrl", "{DrilldownUrl}", 10, false, true, false);

			//these are the visuals
			m_grid.Options.AddColumn(Resources.GetString("name"), "Name", string.Empty, 160, true, false, false);
			m_grid.Options.AddColumn(Resources.GetString("description"), "Description", string.Empty, 350, true, false, false);
		}



		#region ITaskParameterEditCtrl Members

		public object ParameterValue
		{
			get
			{
				// Returns a new GuidCollection copied from the selection, so callers get a
				// snapshot rather than the session-held set.
				GuidCollection guidCollection = new GuidCollection(CachedSelectedItemsSet.Count);
				guidCollection.AddRange(CachedSelectedItemsSet);

				return guidCollection;
			}
			set
			{
				// Any value that is not an IEnumerable of Guid, including null, is ignored and
				// leaves the selection unchanged.
				IEnumerable<Guid> valueColletion = value as IEnumerable<Guid>;
				if(null == valueColletion)
				{
					return;
				}
				// Otherwise the selection is replaced: a missing set is created, an existing one
				// is cleared, and then all given GUIDs are added.
				if(null == this.CachedSelectedItemsSet)
				{
					this.CachedSelectedItemsSet = new Set<Guid>();
				}
				else
				{
					this.CachedSelectedItemsSet.Clear();
				}
				IEnumerable<Guid> guidColletion = valueColletion;
				this.CachedSelectedItemsSet.AddRange(guidColletion);
			}
		}

		public void InitializeParameterEdit(System.Attribute paramEditAttr, TaskPropertyInfo info)
		{
			// Must be called before OnLoad, because the search provider, grid data provider and
			// selector state read this GUID.
			this.m_taskVersionGuid = info.TaskVersionGuid;
		}


		public void Validate()
		{
			// An empty selection fails validation with a localized message.
			if(this.CachedSelectedItemsSet.Count == 0)
			{
				throw new UI.Exceptions.UIValidationException(Resources.GetString("scheduleWindowSelectResource"));
			}
		}
		#endregion
	}
}
