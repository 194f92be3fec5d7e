using System;
using System.Reflection;
using System.Text;
using System.Web.UI;
using System.Web.UI.WebControls;
using Brareza.Common;
using Brareza.NS.StandardItems;
using Brareza.NS.UI;
using Brareza.NS.UI.Controls.SelectorWrappers;
using Brareza.NS.UI.DataProviders;
using Brareza.NS.Utilities;
using Brareza.TaskManagement;
using Brareza.NS.Logging;
using Brareza.DotNetLib.Collections;
using System.Web.UI.HtmlControls;
using Brareza.TaskManagement.DisplayTypes;
using Brareza.AssetContractCommon.Operation.DisplayType;
using System.Runtime.InteropServices;

namespace Brareza.AssetContractCommon.Operation.Controls
{
	/// <summary>
	/// GUI element that allows the selection of filters
	/// </summary>
	[Guid("a9c02c82-dab4-4c35-bbb5-e3bb7c3b6968")]
	public class FilterPickerControl : CompositeControl
	{
		private bool m_multiSelect = false;
		private Guid m_ctrlStringGuid = Guid.Empty;
		private string m_pickerDesc = string.Empty;
		private string m_onChangeScriptEventHandler = string.Empty;
		private GenericItemPicker<ResourceSelectorWrapper> filterPicker;
		private BrarezaResourceManager m_resMgr = null;
		private bool m_clientChangesRaised = false;

		private string m_linkText;
		private string m_linkToolTip;

		/// <summary>
		/// Whether or not multiple selects is allowed.
		/// </summary>
		public virtual bool AllowMultipleSelect
		{
			get
			{
				return m_multiSelect;
			}
			set
			{
				m_multiSelect = value;
			}
		}


		/// <summary>
		/// Gets or sets the collection Guid to use for localized strings.
		/// </summary>
		public Guid CtrlStringGuid
		{
			get { return m_ctrlStringGuid; }
			set { m_ctrlStringGuid = value; }
		}

		#region CreateChildControls()
		/// <summary>
		/// Called by the ASP.NET page framework to notify server controls that 
		/// use composition-based implementation to create any child controls 
		/// they contain in preparation for posting back or rendering.
		/// </summary>
		/// 
		protected override void CreateChildControls()
		{
			base.CreateChildControls();

			Controls.Clear();
			// This is essentially a new table
			HtmlTable table = new HtmlTable();

			// Provide a meaningful ID (optional)
			table.ID = "table";

			// Create a new row
			HtmlTableRow row = new HtmlTableRow();

			// Give the row meaningful ID (again, optional)
			row.ID = "row";

			// Create a new table cell
			HtmlTableCell cell = new HtmlTableCell();
			// For resource ctrls we need this wrapper class, as the control needs a method called "GetSelectedItemGuids").
			CreateResourceSelectorWrapper();
			// CreateResourceSelectorWrapper must run first, as it assigns filterPicker.
			filterPicker.AddToControl(cell);

			// Put the cell into our new row
			row.Cells.Add(cell);

			// Put our new row into the original table
			table.Rows.Add(row);

			// Add the original table to the controls collection
			Controls.Add(table);
		}
		protected GenericItemPicker<ResourceSelectorWrapper> CreateResourceSelectorWrapper()
		{
			// CtrlName should be set before the child controls are created, since the picker is
			// named from it here.
			filterPicker = new GenericItemPicker<ResourceSelectorWrapper>(CtrlName);

			filterPicker.Selector.DataProviderType = typeof(CollectionSelectorProvider);
			filterPicker.Selector.EnableOpenSave = false;
			// Strings come from the resources of FilterPickerControl through the ResourceManager
			// property.
			filterPicker.Selector.Title = ResourceManager.GetString("SelectFilters");
			filterPicker.Selector.ResourceType = ResourceManager.GetString("Filters"); //thi is a must setting
			filterPicker.Selector.EnableSelectedCount = true;
			filterPicker.Selector.EnableOutOfWording = true;
			filterPicker.Selector.EnableFolderDropDown = false;//this sets up the button like "--- Show All ---"
			filterPicker.Selector.GridColumnNames.Add("Name");
			filterPicker.Selector.PicklistColumnName = "Name";

			filterPicker.AllowModifySelection = true;
			filterPicker.AllowMultiSelect = AllowMultipleSelect;

			return filterPicker;
		}

		private event EventHandler m_SelectedCollectionsChanged;
		public event EventHandler SelectedCollectionsChanged
		{
			add { m_SelectedCollectionsChanged += value; }
			remove { m_SelectedCollectionsChanged -= value; }
		}

		/// <summary>
		/// Javascript function name for the onChange script handler.
		/// </summary> 
		public string OnChangeScriptEventHandlerName
		{
			get
			{
				return m_onChangeScriptEventHandler;
			}

			set
			{
				m_onChangeScriptEventHandler = value;
			}
		}

		/// <summary>
		/// Enable or disable the controls on the 
		/// </summary>
		public bool Enabled
		{
			get
			{
				EnsureChildControls();

				// Reading or writing Enabled creates the child controls first, so filterPicker is
				// never null here.
				return filterPicker.Enabled;
			}

			set
			{
				EnsureChildControls();

				filterPicker.Enabled = value;
			}
		}

		/// <summary>
		/// Selector label text with {0} in place of count
		/// </summary>
		public string PickerDescription
		{
			get
			{
				return m_pickerDesc;
			}

			set
			{
				// Null is rejected because the description is used as a format template in
				// ProcessPreRender.
				if (value != null)
				{
					m_pickerDesc = value;
				}
				else throw new ArgumentNullException("PickerDescription");
			}
		}

		private string PickerDescriptionTemplate
		{
			get
			{
				return PickerDescription;
			}
		}
		/// <summary>
		/// Gets or sets the LinkText.
		/// </summary>
		public string LinkText
		{
			get { return m_linkText; }
			set { m_linkText = value; }
		}

		/// <summary>
		/// Gets or sets the LinkToolTip.
		/// </summary>
		public string LinkToolTip
		{
			get { return m_linkToolTip; }
			set { m_linkToolTip = value; }
		}

		private string LinkTextTemplate
		{
			get
			{
				return LinkText;
			}
		}

		private string LinkToolTipTemplate
		{
			get
			{
				return LinkToolTip;
			}
		}

		/// <summary>
		/// Returns a list of selected collection guids.
		/// </summary>
		public GuidCollection SelectedGuids
		{

			get
			{
				// Make sure the control is created.
				EnsureChildControls();

				// Save any client-side changes
				ProcessClientSideChanges();
				// Returns a new collection, so changing it does not alter the picker's selection.
				return new GuidCollection((filterPicker.SelectedItemGuids));

			}

			set
			{
				EnsureChildControls();

				// clear any current selections.
				filterPicker.ClearSelectedItems();

				// set the new selections.
				filterPicker.SetSelectedItems(value);
			}
		}


		private BrarezaResourceManager ResourceManager
		{
			get
			{
				if (m_resMgr == null)
				{
					m_resMgr = new BrarezaResourceManager(MethodInfo.GetCurrentMethod().ReflectedType);
				}

				return m_resMgr;
			}
		}
		#endregion

		#region LoadViewState(...) / SaveViewState()

		/// <summary>
		/// Called by the ASP.NET page framework to notify server controls that use 
		/// composition-based implementation to restore any view state that was 
		/// saved in an earlier request.
		/// </summary>
		/// <param name="savedState">An System.Object that represents the user interface 
		/// state of this control, or one or more of its composite child controls, 
		/// that was previously saved. </param>
		protected override void LoadViewState(object savedState)
		{
			EnsureChildControls();
			//
			// Restore the state of the composite object. 
			//
			if (savedState != null)
			{
				object[] myState = (object[])savedState;
				// Slot 0 holds the base state and slot 1 the description, matching the order
				// written in SaveViewState.
				if (myState[0] != null)
				{
					base.LoadViewState(myState[0]);
				}

				if (myState[1] != null)
				{
					m_pickerDesc = (string)myState[1];
				}
			}
		}

		/// <summary>
		/// Called by the ASP.NET page framework to notify server controls 
		/// that use composition-based implementation to save the user interface
		/// state of a composite control.
		/// </summary>
		/// <returns>Returns the user interface state of this object and any
		/// composite controls. </returns>
		protected override object SaveViewState()
		{
			// apply any client-side changes to the viewstate
			EnsureChildControls();


			object baseState = base.SaveViewState();
			// The third slot is always left null.
			object[] allStates = new object[3];
			allStates[0] = baseState;
			allStates[1] = m_pickerDesc;

			return allStates;
		}
		#endregion

		#region Client Sync / OnPreRender(EventArgs e)

		/// <summary>
		/// Event handler for Page.PreRender.
		/// </summary>
		/// <param name="e">The EventArgs that are associated with the event.</param>
		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);
			// this is required as the listing of filters and ctrl selectedItem are
			// changed by a client side script
			ProcessPreRender();
		}


		/// <summary>
		/// This function should be called from overriden versions of OnPreRender.
		/// </summary>
		protected void ProcessPreRender()
		{
			ProcessClientSideChanges();
			// The description template takes the selected count, e.g. "{0} filters" with two
			// picked shows "2 filters"; a template with another placeholder such as {1} throws
			// FormatException.
			filterPicker.SelectorLabelText = string.Format(PickerDescriptionTemplate, filterPicker.SelectedItemGuids.Count);

			// The link text for an empty selection depends on state: a disabled picker shows
			// "None", an enabled one shows LinkText or the default picker text.
			if (SelectedGuids.Count == 0)
			{
				if (Enabled)
				{
					if (LinkText != null)
					{
						filterPicker.NothingSelectedLinkText = LinkTextTemplate;
					}
					else
					{
						filterPicker.NothingSelectedLinkText = ResourceManager.GetString("PickerText");
					}
				}
				else
				{
					filterPicker.NothingSelectedLinkText = ResourceManager.GetString("None");
				}
			}

			if (Enabled)
			{
				filterPicker.ClientSideSelectorOnOkClick = OnChangeScriptEventHandlerName;

				// expand the name if from a guid.
				if (CtrlStringGuid != Guid.Empty)
				{
					StringManager.GetString(CtrlStringGuid, "presentationName");
				}
				else
				{
					ResourceManager.GetString("PickerText");
				}
			}
			else
			{
				// A disabled picker clears the client OK handler so no script runs.
				filterPicker.ClientSideSelectorOnOkClick = string.Empty;
			}
		}

		/// <summary>
		/// Function handles updating client side changes to server side. 
		/// </summary>
		private void ProcessClientSideChanges()
		{
			// make sure controls are made.
			EnsureChildControls();

			// Raised once per postback while a handler is attached, whether or not the selection
			// changed.
			if (!m_clientChangesRaised && Page != null && Page.IsPostBack && (m_SelectedCollectionsChanged != null))
			{         
                m_clientChangesRaised = true;
                // raise the event with empty event args, as there is no event source data in this control when it is a selector wrapper
                m_SelectedCollectionsChanged(this, System.EventArgs.Empty);
			}
		}
        #endregion Client Sync / OnPreRender(EventArgs e)

        #region OnInit(EventArgs e)
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            // Client-side selection changes are handled on Load, early enough for handlers to read
            // SelectedGuids during the request.
            Load += new System.EventHandler(FilterPickerControl_Load);
        }
        #endregion

        #region Default_Load(...)
        private void FilterPickerControl_Load(object sender, EventArgs e)
        {
            ProcessClientSideChanges();
        }
        #endregion

        string ctrlName;
        public string CtrlName
        {
            get{return ctrlName;}
            set{ctrlName = value;}
        }

	}
}
