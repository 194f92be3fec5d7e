using System;
using System.Collections.Generic;
using System.Drawing.Design;
using System.Runtime.InteropServices;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml.Serialization;
using Brareza.Common;
using Brareza.Common.Collections.Generic;
using Brareza.NS;
using Brareza.NS.Exceptions;
using Brareza.NS.ItemManagement;
using Brareza.NS.ResourceManagement;
using Brareza.NS.Security;
using Brareza.NS.Utilities;
using Brareza.Parameters;
using Brareza.Reporting.Common;
using Brareza.Reporting.Parameters;
using Brareza.Reporting.UI.Controls;
using Brareza.TaskManagement;
using Brareza.WebControls;
using Brareza.AssetContractCommon.Operation.ItemActions;
using Brareza.AssetContractCommon.Operation.Controls;
using Brareza.AssetContractCommon.Utilities;

namespace Brareza.AssetContractCommon.Controls.Pickers
{
    /// <summary>
    /// Summary description for ResourceTypeReportControl.
    /// </summary>
    [Guid("2c61f917-4e4e-43b7-ac50-306895e9ccb6")]
    [ToolboxData("<{0}:ResourceTypeReportControl runat=\"server\"></{0}:ResourceTypeReportControl>")]
    public class ResourceTypeReportControl : MultiReportDisplayControl, IActivatable
    {
        private DropDownList ddlResourceType = new DropDownList();
        private Dictionary<string, object> m_colParam = new Dictionary<string, object>();
        #region Property: ResourceTypeGuids
        private GuidCollection m_resourceTypeGuids = new GuidCollection();
        /// <summary>
        /// The ResourceTypeGuids provided by the container
        /// </summary>
        public GuidCollection ResourceTypeGuids
        {
            get { return m_resourceTypeGuids; }
            set { m_resourceTypeGuids = value; }
        }
        #endregion
        #region Property: SelectedResourceTypeGuid
        private Guid m_SelectedResourceTypeGuid = Guid.Empty;
        /// <summary>
        /// An explicitly stored guid wins. Otherwise a single type is used directly. With several
        /// types the dropdown selection is used, or else the first item, which throws if the
        /// dropdown has no items.
        /// </summary>
        public Guid SelectedResourceTypeGuid
        {
            get
            {
                //if we have a guid to come back to give it first priority
                if (this.m_SelectedResourceTypeGuid != Guid.Empty)
                {
                    return this.m_SelectedResourceTypeGuid;
                }
                //check the ResourceTypeGuids collection and process accordingly
                if (ResourceTypeGuids.Count == 0)
                {
                    return Guid.Empty;
                }
                else if (ResourceTypeGuids.Count == 1)
                {
                    return ResourceTypeGuids[0];
                }
                else
                {
                    EnsureChildControls();
                    if (ddlResourceType.SelectedIndex != -1)
                    {
                        return new Guid(ddlResourceType.SelectedValue);
                    }
                    else
                    {
                        return new Guid(ddlResourceType.Items[0].Value);
                    }
                }
            }
            set
            {
                //store the value if it is set to override controls control state
                m_SelectedResourceTypeGuid = value;
            }
        }
        #endregion
        #region Event: SelectedResourceTypeChanged
        public event EventHandler SelectedResourceTypeChanged;
        #endregion
        #region Setup UserControl
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

            ddlResourceType.AutoPostBack = true;
            ddlResourceType.CausesValidation = true;
            ddlResourceType.SelectedIndexChanged += new EventHandler(ResourceTypeSelection_SelectedIndexChanged);
            // Required so that ResourceTypeGuids survives postbacks through SaveControlState and
            // LoadControlState.
            Page.RegisterRequiresControlState(this);
        }

        protected override void OnLoad(EventArgs e)
        {
            // Keeps the posted selection across repopulating; with no resource types the stored
            // selection is left unset.
            string previousSelection = ddlResourceType.SelectedValue;
            PopulateResourceTypeSelection();
            ddlResourceType.SelectedIndex = RestoreSelectedItem(ddlResourceType, previousSelection);
            if (ddlResourceType.Items.Count > 0)
                SelectedResourceTypeGuid = new Guid(ddlResourceType.SelectedValue);
            ReportGuids.Clear();
            ReportGuids.AddRange(GetReports());
            //correction for when no reports are found
            if (ReportGuids.Count == 0)
            {
                // Never reached, because GetReports already adds the generic report when the list
                // is empty.
                ReportGuids.Add(GeneralConstants.constGenericResourceTypePickerReportGuid); // generic picker report
            }
            base.OnLoad(e);
        }

        protected override void CreateChildControls()
        {
            ddlResourceType.ID = "ddlResourceType";
            Controls.Add(ddlResourceType);
            base.CreateChildControls();
        }

        protected override void LoadControlState(object savedState)
        {
            // The layout must match SaveControlState: slot 0 holds the base state and slot 1 holds
            // ResourceTypeGuids.
            object[] ctlParentState = (object[])savedState;
            base.LoadControlState(ctlParentState[0]);
            //load the ResourceTypeGuids
            this.ResourceTypeGuids = (GuidCollection)ctlParentState[1];
        }

        /// <summary>
        /// This method saves the ParentState and includes this controls control state in that.
        /// </summary>
        protected override object SaveControlState()
        {
            object[] ctlParentState = new object[2];
            ctlParentState[0] = base.SaveControlState();
            ctlParentState[1] = this.ResourceTypeGuids;
            return ctlParentState;
        }
        #endregion

        #region Data Helpers
        private void PopulateResourceTypeSelection()
        {
            ddlResourceType.Items.Clear();
            ListItem li;
            foreach (Guid guid in ResourceTypeGuids)
            {
                li = new ListItem(Item.GetName(guid), guid.ToString());
                ddlResourceType.Items.Add(li);
            }
        }

        private void ResourceTypeSelection_SelectedIndexChanged(object sender,
                                                                EventArgs e)
        {
            SelectedResourceTypeGuid = new Guid(ddlResourceType.SelectedValue);
            //notify the subscribers of the change
            if (SelectedResourceTypeChanged != null)
                SelectedResourceTypeChanged(sender, e);
        }
        #endregion

        #region Report Helpers
        /// <summary>
        /// We override OnPrerender so we can adjust the 
        /// ddlResourceType and report guids beforte rendering.
        /// </summary>
        protected override void OnPreRender(EventArgs e)
        {
            //we need to make sure we grab the selected report as well as supply it back
            //before we reinitilize the report ddl in PopulateSelectedReportDropDownList
            DropDownList ddlSelectedReportGuid = GetSelectedReportGuid();
            // grab reported chosen in ddl
            string selectedReport = ddlSelectedReportGuid.SelectedValue;
            // synchronize dropdownlist with SelectedResourceTypeGuid
            ddlResourceType.SelectedIndex = RestoreSelectedItem(ddlResourceType, this.m_SelectedResourceTypeGuid.ToString());
            // rediscover the reports that are valid for this guid
            ReportGuids.Clear(); // must clear the reportGuids first
            // The selected report value is captured first because repopulating the report dropdown
            // discards its selection. If that value is no longer present, the index becomes -1.
            ReportGuids.AddRange(GetReports());
            // repopulate the Report dropdown.
            this.PopulateDropDownList();
            // retrieve the report that we were using before re-asigning the dropdown contents
            ddlSelectedReportGuid.SelectedIndex = RestoreSelectedItem(ddlSelectedReportGuid, selectedReport);
            SetReportToSelected();
            // Re-read after the restore above, so the stored override and the dropdown agree
            // before the parameters are set.
            if (ddlResourceType.Items.Count > 0)
                SelectedResourceTypeGuid = new Guid(ddlResourceType.SelectedValue);
            SetReportParameter("Resource Type", SelectedResourceTypeGuid);
            SetReportParameter("BaseResourceTypeGuid", SelectedResourceTypeGuid);
            SetOrAddReportParameter();
            // only show the resource type selection when there is a choice
            ddlResourceType.Visible = ddlResourceType.Items.Count > 1;
            //call base
            base.OnPreRender(e);
        }
        private int RestoreSelectedItem(DropDownList ddlCtrl, string previouslySelectedValue)
        {
            for (int i = 0; i < ddlCtrl.Items.Count; i++)
            {
                if (ddlCtrl.Items[i].Value == previouslySelectedValue)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Finds the first dropdown child other than ddlResourceType, taken to be the base report
        /// dropdown. Returns null if there is none.
        /// </summary>
        protected DropDownList GetSelectedReportGuid()
        {
            foreach (Control ctrl in Controls)
            {
                if ((ctrl is DropDownList) && (ctrl != this.FindControl("ddlResourceType")))
                {
                    return ctrl as DropDownList;
                }
            }
            return null;
        }

        protected Brareza.Common.Collections.Generic.ISet<Guid> GetReports()
        {
            Brareza.Common.Collections.Generic.ISet<Guid> reportGuids = new Set<Guid>();
            // use the itemReferences to discover if there is reports attached
            ItemReferenceCollection refcol = ItemReferenceHelper.Load(SelectedResourceTypeGuid);
            foreach (ItemReference itemRef in refcol)
            {
                if ((itemRef.Hint == "resourcelistreport") || (itemRef.Hint == "pickerreport"))
                {
                    if (ItemHelper.IsItemInstanceOfClass(itemRef.ChildItemGuid,
                                GeneralConstants.ReportManagementItemClassGuid))
                    {
                        // found a report instance
                        reportGuids.Add(itemRef.ChildItemGuid);
                    }
                }
            }
            Brareza.Common.Collections.Generic.ISet<Guid> requiredPermissions = new Set<Guid>();
            requiredPermissions.Add(SecurityPermissionConstant.Read);
            // Drops reports the current user cannot read. An empty result falls back to the
            // generic picker report, so the set is never empty.
            reportGuids = SecurityCache.Demand(reportGuids, requiredPermissions);
            // make sure the generic is in the list, by default we should have at least one available item
            if (reportGuids.Count == 0)
            {
                reportGuids.Add(GeneralConstants.constGenericResourceTypePickerReportGuid); // the generic Inventory picker report
            }
            return reportGuids;
        }
        /// <summary>
        /// This method allows the user to programmaticly set values for report
        /// parameters.  The values are applied to the report parameters when the
        /// control is prerendered.
        /// </summary>
        public void SetReportParameter(string key, object val)
        {
            if (m_colParam.ContainsKey(key) == true)
                m_colParam[key] = val;
            else
                m_colParam.Add(key, val);
        }
        /// <summary>
        /// Stored parameters are pushed on every prerender, and a later value overwrites an earlier
        /// one with the same key.
        /// </summary>
        private void SetOrAddReportParameter()
        {
            foreach (string key in m_colParam.Keys)
            {
                if (ParameterValues == null)
                {
                    ParameterValues = new ParameterValueCollection();
                }
                if (ParameterValues.Contains(key))
                {
                    ParameterValues[key] = m_colParam[key];
                }
                else
                {
                    ParameterValues.Add(key, m_colParam[key]);
                }
                }
                }
                #endregion

        #region Activatable Interface Implementation
        /// <summary>
        /// The array order must match InitializeWithState: resource types, multi-select flag,
        /// hidden parameter names.
        /// </summary>
        public static string GetStateString(Guid[] resourceTypes, bool allowMultipleSelect, string[] hiddenParameterNames)
        {
            // Serialize the state data arguments required to activate this control.
            return ActivationHelper.SerializeStateDataToBase64String(new object[] { resourceTypes, allowMultipleSelect, hiddenParameterNames });
        }

        void IActivatable.InitializeWithState(string stateString)
        {
            // Deserialize the primitive state data from the state string.
            object[] stateData = null;
            try
            {
                stateData = (object[])ActivationHelper.DeserializeStateDataFromBase64String(stateString);
            }
            catch (InvalidCastException ex)
            {
                throw new BrireRenException("Could not cast state data to an object array.", ex);
            }

            // Process the state data as expected (see the GetStateString method).
            try
            {
                // Exactly three elements are expected. Any other count, or a wrong element type,
                // raises BrireRenException.
                if (stateData.Length == 3)
                {
                    // Ensure that child controls are built before setting exposed query properties.
                    EnsureChildControls();

                    ResourceTypeGuids = new GuidCollection();
                    ResourceTypeGuids.AddRange((Guid[]) stateData[0]); // list of resourceTypeGuids
                    AllowMultipleSelect = (bool)stateData[1]; // AllowMultipleSelect
                    HiddenParameterNames = (string[])stateData[2]; // HiddenParameterNames to hide from the Resource type picker
                }
                else
                {
                    throw new BrireRenException("Did not find the expected number of arguments in the state string.");
                }
            }
            catch (InvalidCastException ex)
            {
                throw new BrireRenException("Unable to cast a state string value to its expected type.", ex);
            }
        }
        #endregion
    }
}
