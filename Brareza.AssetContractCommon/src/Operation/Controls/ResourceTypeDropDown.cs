/*
 * Shows a labelled drop-down of resource types for editing a Guid task parameter, and keeps the
 * chosen value in the session key "ResourceType". The list is filled once from the resource merge
 * rule data layer for the current UI culture. A flag saved in view state records that the list was
 * filled, so on postbacks the drop-down's own restored items are used instead of a new load.
 * Initialization, selection changes and filling can each write the session key, and unload removes
 * it, so the key lasts for a single request. A client script marks the page dirty whenever the
 * user changes the selection.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Brareza.AssetContractCommon;
using Brareza.AssetContractCommon.DataAccessLayer;
using Brareza.AssetContractCommon.Operation;
using Brareza.NS.DataAccessLayer;
using Brareza.NS.Utilities;
using Brareza.NS;
using Brareza.TaskManagement;
using Brareza.TaskManagement.UI;
using Brareza.TaskManagement.UI.Attributes;
using Brareza.TaskManagement.Common;
using Brareza.NS.ItemManagement;
using Brareza.AssetContractCommon.Operation.PresentationAttributes;

namespace Brareza.AssetContractCommon.Operation.Controls
{
    [Guid("d702377e-baed-4509-a907-68d34a6489e5")]
    public class ResourceTypeDropDown : CompositeControl, ITaskParameterEditCtrlAsset
    {
        #region attribute
        private Guid m_StrGuid;
        /// <summary>
        /// Key passed to StringManager for the label text and tooltip, so it must be set before
        /// child controls are created.
        /// </summary>
        public Guid StrGuid
        {
            get { return m_StrGuid; }
            set { m_StrGuid = value; }
        }
        #endregion

        /// <summary>
        /// Takes the string key from the presentation attribute when it carries a display type
        /// converter. When the default value is a Guid, it fills the list before selecting it, so
        /// the selection has an item to match.
        /// </summary>
        public void InitializeParameterEdit(Attribute paramEditAttr, TaskPropertyInfo info)
        {
            if (paramEditAttr is IDisplayTypeConverterAttribute)
            {
                IDisplayTypeConverterAttribute displayTypeConverterAttribute = paramEditAttr as IDisplayTypeConverterAttribute;
                Item.GetItem(displayTypeConverterAttribute.DisplayTypeConverter);

                InputParamPresentationAttribute inputParamPresentationAttribute = paramEditAttr as InputParamPresentationAttribute;
                this.StrGuid = inputParamPresentationAttribute.StringGuid;
            }

            if (info.DefaultValue != null)
            {
                if (info.DefaultValue is Guid)
                {
                    // this will make sure the dropdown fills in before 
                    // setting the parameter value if the dropdown is empty.
                    this.EnsureChildControls();
                    RetrieveResourceTypes();
                    if (this.Page != null)
                        this.Page.Session["ResourceType"] = info.DefaultValue;
                    this.ParameterValue = info.DefaultValue;
                }                 
            }   
        }

        /// <summary>
        /// Builds a one-row table with the label and the drop-down side by side. Both IDs end with
        /// CtrlName, so several instances on one page get distinct IDs.
        /// </summary>
        protected override void CreateChildControls()
        {
            base.CreateChildControls();

            Table table = new Table();

            TableRow labelRow = new TableRow();
            table.Rows.Add(labelRow);

            TableCell labelCell = new TableCell();
            labelRow.Cells.Add(labelCell);

            Label label = new Label();
            label.ID = "label" + this.CtrlName;
            label.Text = StringManager.GetString(this.StrGuid, "presentationName");
            labelCell.Controls.Add(label);
            
            dDown.ToolTip = StringManager.GetString(this.StrGuid, "presentationDesc");
            dDown.ID = "Resources" + this.CtrlName;
            // Posting back on change lets SelectedIndexChanged fire on the server and update the
            // session key.
            dDown.AutoPostBack = true;

            TableCell dDownCell = new TableCell();
            dDownCell.Controls.Add(dDown);
            labelRow.Cells.Add(dDownCell);

            this.Controls.Add(table);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
        }

        private void dDown_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Stores the string form of the Guid, whereas InitializeParameterEdit stores a Guid
            // object, so readers of the key can see either type.
            this.Page.Session["ResourceType"] = dDown.SelectedValue;
        }

        /// <summary>
        /// Filling again here means the list has items at render even if nothing else filled it.
        /// The script function name starts with this control's ID, so each instance registers its
        /// own function. The function calls a page-level m_basePageDirtyCtrl object.
        /// </summary>
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);

            //Make sure the dropdown is filled
            RetrieveResourceTypes();

            // this is for detecting detect dirty at the client side
            this.Page.ClientScript.RegisterClientScriptBlock(typeof(Brareza.AssetContractCommon.Operation.Controls.ResourceTypeDropDown), "ParameterPickerFilter_Script_" + this.ID,
                string.Format(@"<script language='javascript'>

								function {0}_ProcessDirty( )
								{{
									m_basePageDirtyCtrl.setDirty( );
								}}

							    </script>", this.ID));
            // implentment processdirty on your own...
            dDown.Attributes.Add("onChange", string.Format("{0}_ProcessDirty()", this.ID));
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

            // Wired in OnInit, before postback data is processed, so selection changes made on
            // postback raise the event.
            dDown.SelectedIndexChanged += new EventHandler(dDown_SelectedIndexChanged);
        }

        /// <summary>
        /// On the first fill, rows are kept by Guid and later duplicates are skipped. For example,
        /// two rows sharing one Guid named "Server" then "Host" give the single item "Server". The
        /// session key is then seeded with the current selection if it is still empty.
        /// </summary>
        public void RetrieveResourceTypes()
        {
            if (firstLoad)
            {
                Dictionary<Guid, string> rows = new Dictionary<Guid, string>();
                List<ResTypeRow> list = ResourceMergeRulePageDAL.Instance.spCMDB_ResourceMergeRulePage_RetrieveResourceTypes(System.Threading.Thread.CurrentThread.CurrentUICulture.ToString());
                Guid guid;
                foreach (ResTypeRow row in list)
                {
                    guid = row.Guid;
                    if (!rows.ContainsKey(guid))
                    {
                        rows.Add(guid, row.Name);
                        this.dDown.Items.Add(new ListItem(row.Name, guid.ToString()));
                    }
                }
                // Later requests get the items back from the drop-down's view state, so a second
                // load would add them twice.
                this.firstLoad = false;
            }
            if (this.Page != null)
            {
                if (this.Page.Session["ResourceType"] == null)
                    this.Page.Session["ResourceType"] = dDown.SelectedValue;
            }
        }

        /// <summary>
        /// The getter parses the selected item's value as a Guid. The setter ignores null, non-Guid
        /// values and Guids not in the list, leaving the current selection unchanged.
        /// </summary>
        public object ParameterValue
        {
            get
            {
                this.EnsureChildControls();
                return new Guid(dDown.SelectedValue);
            }
            set
            {
                if (value != null)
                {
                    RetrieveResourceTypes();

                    if (value is System.Guid)
                    {
                        // make sure it is in the list first...
                        string rtguid = ((Guid)value).ToString();
                        ListItem li = dDown.Items.FindByValue(rtguid);
                        if (li != null)
                            dDown.SelectedIndex = dDown.Items.IndexOf(li);
                    }
                }
            }
        }

        /// <summary>
        /// No checks are made here. Any value the list offers is accepted.
        /// </summary>
        public void Validate()
        {
        }

        private DropDownList dDown = new DropDownList();
        private bool firstLoad = true;
        private string m_ctrlName;

        public string CtrlName
        {
            get { return m_ctrlName; }
            set { m_ctrlName = value; }
        }


        protected override void LoadViewState(object savedState)
        {
            base.LoadViewState(savedState);

            // Restores the flag saved by SaveViewState, so the list is not fetched again on
            // postback.
            this.firstLoad = (bool)this.ViewState["FirstLoad"];
        }

        protected override object SaveViewState()
        {
            // Written before the base call so the flag is part of the saved state.
            this.ViewState["FirstLoad"] = firstLoad;

            return base.SaveViewState();
        }
        /// <summary>
        /// Removing the key here means the next request starts without it and seeds it again when
        /// the list is filled.
        /// </summary>
        protected override void OnUnload(EventArgs e)
        {
            base.OnUnload(e);
            this.Page.Session.Remove("ResourceType");
        }
    }
}
