/*
 * Renders a task parameter editor: a one-row table with a localized label and a drop-down whose
 * entries are the DuplicateUserMergeOptions values that have a resource string.
 * InitializeParameterEdit stores the label's string Guid, builds the controls and applies the
 * default value. ParameterValue converts between the selected item's value and the enum. At
 * pre-render, a script function is registered and hooked to the drop-down's change event to mark
 * the page dirty.
 */
using System;
using System.Text;

using Brareza.TaskManagement;
using Brareza.TaskManagement.UI;
using Brareza.TaskManagement.UI.Attributes;
using Brareza.WebControls;
using Brareza.AssetContractCommon;
using Brareza.AssetContractCommon.Utilities;
using Brareza.Resource;
using Brareza.Resource.StandardResources;
using Brareza.NS;
using System.Data;
using Brareza.NS.Logging;
using Brareza.NS.Exceptions;
using Brareza.NS.ItemManagement;

using System.Web.UI;
using Brareza.NS.Security;
using System.Resources;
using System.Web.UI.WebControls;
using Brareza.NS.Utilities;
using System.Runtime.InteropServices;

namespace Brareza.AssetContractCommon.Operation.Controls
{
    /// <summary>
    /// Summary description for UserMergeOptionCtrl.
    /// </summary>
    [Guid("a38bd654-de57-46f4-aed8-6770d491e03b")]
    public class UserMergeOptionCtrl : WebControl, ITaskParameterEditCtrlAsset
    {
        /// <summary>
        /// The label text is looked up with this value, so InitializeParameterEdit sets it before
        /// calling EnsureChildControls.
        /// </summary>
        private Guid stringGuid;
        private BrarezaResourceManager m_resMgr;
        private string m_ctrlName;

        /// <summary>
        /// Created on first use and keyed to the DuplicateUserMerge settings type; the option
        /// display names are looked up through it.
        /// </summary>
        private BrarezaResourceManager ResMgr
        {
            get 
            {
                if (m_resMgr == null)
                {
                    m_resMgr = new BrarezaResourceManager(typeof(Brareza.AssetContractCommon.Settings.DuplicateUserMerge));
                }
                return m_resMgr; 
            }
        }
        protected override void CreateChildControls()
        {            
            base.CreateChildControls();
            CreateControlsInternal();
        }
        private DropDownList ddlKeyType = new DropDownList();
        private enum KeyTypeValuesIndex
        {
            ktvAssetTag = 0,
            ktvSerialNumber = 1,
            ktvAssetTagSerialNumber = 2
        }
        private void CreateControlsInternal()
        {
            // The drop-down is a field created with the control, so it is filled only while empty,
            // which keeps a rebuild from adding each option twice. The table and label are
            // recreated on every call. Options whose resource lookup returns null are left out,
            // and each item's value is the enum member name.
            if (ddlKeyType.Items.Count < 1)
            {
                foreach (Settings.DuplicateUserMerge.DuplicateUserMergeOptions option in Enum.GetValues(typeof(Settings.DuplicateUserMerge.DuplicateUserMergeOptions)))
                {
                    string itemText = ResMgr.GetString(option.ToString());
                    if (itemText != null)
                    {
                        ddlKeyType.Items.Add(new ListItem(itemText, option.ToString()));
                    }
                }
            }

            Table masterTable = new Table();

            TableRow row = new TableRow();
            masterTable.Rows.Add(row);

            TableCell cell = new TableCell();
            Label label = new Label();
            label.Text = StringManager.GetString(stringGuid, "presentationName");
            cell.Controls.Add(label);
            row.Cells.Add(cell);

            cell = new TableCell();
            cell.Controls.Add(ddlKeyType);
            row.Cells.Add(cell);

            Controls.Add(masterTable);
        }
        public string CtrlName
        {
            get { return m_ctrlName; }
            set { m_ctrlName = value; }
        }
        #region ITaskParameterEditCtrl Members

        public void InitializeParameterEdit(Attribute paramEditAttr, TaskPropertyInfo info)
        {
            if (paramEditAttr is InputParamPresentationAttribute)
            {
                InputParamPresentationAttribute attr = paramEditAttr as InputParamPresentationAttribute;
                stringGuid = attr.StringGuid;

                // Builds the child controls now, so the drop-down holds its items before the
                // default value is selected.
                EnsureChildControls();

                if (info.DefaultValue != null)
                {
                    ParameterValue = info.DefaultValue;
                }
            }
        }

        public object ParameterValue
        {
            get
            {
                Settings.DuplicateUserMerge.DuplicateUserMergeOptions val;
                // Parses the selected item's value back into the enum, ignoring case. If the list
                // has no items, SelectedValue is empty and Enum.Parse throws.
                val = (Settings.DuplicateUserMerge.DuplicateUserMergeOptions)Enum.Parse(typeof(Settings.DuplicateUserMerge.DuplicateUserMergeOptions), ddlKeyType.SelectedValue, true);

                return val;
            }
            set
            {
                if (value != null)
                {                    
                    EnsureChildControls();
                    
                    // Index 0 is the fallback when no item's value equals the given option's name.
                    // For example, an option whose resource string was missing has no item.
                    ddlKeyType.SelectedIndex = 0;
				    Settings.DuplicateUserMerge.DuplicateUserMergeOptions val;

                    foreach (ListItem item in ddlKeyType.Items)
                    {   
                        val = (Settings.DuplicateUserMerge.DuplicateUserMergeOptions)value;
                        
                        if (item.Value == val.ToString())
                        {
                            ddlKeyType.SelectedValue = item.Value;
                            break;
                        }
                    }
                }
            }
        }

        public void Validate()
        {
        }

        #endregion

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);

            // The function name is prefixed with the control's ID, and the onChange attribute set
            // below calls that same name. A change in the drop-down therefore calls
            // m_basePageDirtyCtrl.setDirty on the page.
            Page.ClientScript.RegisterClientScriptBlock(
                typeof(DuplicateComputerMergeKey),
                "ParameterPickerFilter_Script",
                String.Format(@"<script language='javascript'>

								function {0}_ProcessDirty( )
								{{
									m_basePageDirtyCtrl.setDirty( );
								}}

							    </script>", this.ID)
                );

            ddlKeyType.Attributes.Add("onChange", String.Format("{0}_ProcessDirty()", this.ID));
        }

    }
}
