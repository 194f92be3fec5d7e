/*
 * Presents the merge keys of a resource type as a drop-down task parameter whose value is the
 * selected key's GUID. The resource type comes from the "ResourceType" session entry. The list is
 * rebuilt from the database each time it is filled: when child controls are created, on every
 * pre-render, and whenever ParameterValue is assigned. Each rebuild restores the current choice by
 * its value, so a selection survives the refresh as long as that key is still returned. StrGuid
 * and CtrlName must be set before child controls are created, because the label text, the tooltip
 * and all child IDs are derived from them there.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Resources;
using System.ComponentModel;
using System.Runtime.InteropServices;

using Brareza.AssetContractCommon.DataAccessLayer;

using Brareza.NS.Utilities;
using Brareza.NS.DataAccessLayer;
using Brareza.NS.StandardItems;
using Brareza.NS.StandardItems.Policies;
using Brareza.NS.ItemManagement;

using Brareza.NS;
using Brareza.TaskManagement;
using Brareza.TaskManagement.UI;
using Brareza.TaskManagement.UI.Attributes;
using Brareza.TaskManagement.UI.Exceptions;

using Brareza.AssetContractCommon.Operation.PresentationAttributes;


namespace Brareza.AssetContractCommon.Operation.Controls
{
    [Guid("724515df-45a7-439a-b250-949fcb66a772")]
    public class MergeKeyDDown : CompositeControl, ITaskParameterEditCtrlAsset
    {
        private DropDownList ddlKeyType = new DropDownList();
        private bool firstLoad = true;
        private Guid m_StrGuid = Guid.Empty;

        /// <summary>
        /// Does nothing when the control has no page or the session holds no resource type, leaving
        /// the current items in place. A session value that is not a GUID string makes the Guid
        /// constructor throw.
        /// </summary>
        private void FillMergeKeyListForSelectedResourceType()
        {
            //after the page load we need to repopulate the DDL with formatted key strings for resources
            if (this.Page != null)
            {
                object resourceTypeGuidObject = this.Page.Session["ResourceType"];
                if (resourceTypeGuidObject != null)
                {
                    string resourceTypeGuidString = resourceTypeGuidObject.ToString();
                    Guid resourceType = new Guid(resourceTypeGuidString);

                    //Fill the drop down with retrieved data
                    Dictionary<Guid, string> typeKeys = new Dictionary<Guid, string>();
                    RetrieveMergeKeysForResourceType(resourceType, typeKeys);

                    // Items are rebuilt on every fill, so the selection is restored by value;
                    // a key no longer in the list leaves the default selection.
                    string ddlCurrValue = ddlKeyType.SelectedValue;
                    ddlKeyType.Items.Clear();
                    foreach (KeyValuePair<Guid, string> pair in typeKeys)
                    {
                        ddlKeyType.Items.Add(new ListItem(pair.Value.ToString(), pair.Key.ToString()));
                    }
                    //set index back
                    ListItem currItem = ddlKeyType.Items.FindByValue(ddlCurrValue);
                    if (currItem != null)
                    {
                        ddlKeyType.SelectedIndex = ddlKeyType.Items.IndexOf(currItem);
                    }
                }
            }
        }
        private void RetrieveMergeKeysForResourceType(Guid resourceType, Dictionary<Guid, string> typeKeys)
        {
            // Key names are localized for the current UI culture. A key GUID repeated in the
            // result would make Dictionary.Add throw.
            List<ResTypeRow> resListOfTypes = DataAccessLayer<ResourceMergeRulePageDAL>.Instance.spCMDB_ResourceMergeRulePage_RetrieveMergeKeysForResourceType(resourceType, System.Threading.Thread.CurrentThread.CurrentUICulture.ToString());
            foreach (ResTypeRow row in resListOfTypes)
            {
                typeKeys.Add(row.Guid, row.Name);
            }
        }

        /// <summary>
        /// String-table key used in CreateChildControls to look up the label text
        /// ("presentationName") and the tooltip ("presentationDesc").
        /// </summary>
        public Guid StrGuid
        {
            get
            {
                return m_StrGuid;
            }
            set
            {
                m_StrGuid = value;
            }
        }
        
        #region ITaskParameterEditCtrl Members

        /// <summary>
        /// StrGuid is set only when the attribute implements IDisplayTypeConverterAttribute, and it
        /// is then read through the InputParamPresentationAttribute cast. A default value is
        /// applied only when it is a non-empty Guid. Child controls are ensured first so that the
        /// drop-down is in the control tree before it is filled and selected.
        /// </summary>
        public void InitializeParameterEdit(Attribute paramEditAttr, TaskPropertyInfo info)
        {
            if (paramEditAttr is IDisplayTypeConverterAttribute)
            {
                IDisplayTypeConverterAttribute attribute = paramEditAttr as IDisplayTypeConverterAttribute;
                Item.GetItem(attribute.DisplayTypeConverter);

                InputParamPresentationAttribute attribute2 = paramEditAttr as InputParamPresentationAttribute;

                StrGuid = attribute2.StringGuid;
            }

            if (info.DefaultValue != null && info.DefaultValue is Guid && ((Guid)info.DefaultValue) != Guid.Empty)
            {
                this.EnsureChildControls();
                this.ParameterValue = info.DefaultValue; 
            }
        }
        #endregion

        #region IDataClassRendering Members

        protected override void CreateChildControls()
        {
            base.CreateChildControls();

            // Initialize the outer table
            Table tableParameterPicker = new Table();
            // Child IDs are built from CtrlName; for example, "Key1" gives "tableKey1", "rowKey1",
            // "labelKey1" and "MergeKeyDDownKey1". CtrlName therefore has to be set and distinct
            // per instance before this runs.
            tableParameterPicker.ID = "table" + CtrlName;

            // Put everything in one table row
            TableRow myRow = new TableRow();
            myRow.ID = "row" + CtrlName;
            tableParameterPicker.Rows.Add(myRow);

            TableCell myCell = new TableCell();
            myRow.Cells.Add(myCell);
            Label lblRdedKey = new Label();
            lblRdedKey.ID = "label" + CtrlName;
            lblRdedKey.Text = StringManager.GetString(StrGuid, "presentationName");
            myCell.Controls.Add(lblRdedKey);

            ddlKeyType.ToolTip = StringManager.GetString(StrGuid, "presentationDesc"); ;
            ddlKeyType.ID = "MergeKeyDDown" + CtrlName; 
            myCell = new TableCell();
            myCell.Controls.Add(ddlKeyType);
            myRow.Cells.Add(myCell);

            // Add the parameter picker to the controls collection
            this.Controls.Add(tableParameterPicker);

            // Filling after the drop-down is added means the list exists as soon as
            // EnsureChildControls returns, which the ParameterValue getter and
            // InitializeParameterEdit rely on.
            FillMergeKeyListForSelectedResourceType();

            ChildControlsCreated = true;
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);

            // The list is refilled here so it reflects the session's resource type at render time,
            // keeping the selection by value. The script block below is keyed by the control ID,
            // so each instance registers its own function. With ID "mk" it defines
            // mk_ProcessDirty, which the onChange attribute calls to mark the page dirty; the
            // doubled braces in the format string come out as single braces.
            FillMergeKeyListForSelectedResourceType();

            // Attach some script code for dirty processing
            this.Page.ClientScript.RegisterClientScriptBlock(typeof(MergeKeyDDown), "ParameterPickerFilter_Script_" + ID,
                string.Format
                    (@"<script language='javascript'>

								function {0}_ProcessDirty( )
								{{
									m_basePageDirtyCtrl.setDirty( );
								}}

							    </script>", ID)
            );

            // Attach the script event handler for dirty processing
            ddlKeyType.Attributes.Add("onChange", string.Format("{0}_ProcessDirty()", ID));
        }

        // Get and set the parameter value
        public object ParameterValue
        {
            get
            {
                EnsureChildControls();
                // Returns an empty GUID when nothing is selected.
                return string.IsNullOrEmpty(ddlKeyType.SelectedValue) ? Guid.Empty : new Guid(ddlKeyType.SelectedValue);
            }
            set
            {
                // A null value leaves both the list and the selection untouched. Any other value
                // refills the list, but only a Guid that matches an item changes the selection. A
                // Guid absent from the refilled list keeps whatever the fill restored.
                if (value != null)
                {
                    //Fill the drop down lists
                    FillMergeKeyListForSelectedResourceType();

                    //Select the appropriate values in the DDL
                    if (value is Guid && ddlKeyType.Items.Count > 0)
                    {

                        ListItem item = ddlKeyType.Items.FindByValue(value.ToString());
                        if (item != null)
                        {
                            ddlKeyType.SelectedIndex = ddlKeyType.Items.IndexOf(item);
                        }
                    }
                }
            }
        }

        #region IParameterEdit members

        public void Validate()
        {
            // Doesn't do any validation
        }

        #endregion

        #endregion

        private string m_ctrlName;
        public string CtrlName
        {
            get
            {
                return m_ctrlName;
            }
            set
            {
                m_ctrlName = value;
            }
        }

        protected override void LoadViewState(object savedState)
        {
            base.LoadViewState(savedState);
            firstLoad = (bool)this.ViewState["FirstLoad"];
            // not currently used, may be useful if things become complicated
            string dDownSelectedVal = (string)this.ViewState["dDownSelectedVal"];
        }

        protected override object SaveViewState()
        {
            // The flag is stored before base.SaveViewState so it is part of the returned state.
            // LoadViewState reads it back only after base.LoadViewState has restored ViewState.
            this.ViewState["FirstLoad"] = firstLoad;
            return base.SaveViewState();
        }
    }
}
