/*
 * Edit control for one task input parameter, laid out as a one-row table with a caption label and
 * a text box. InitializeParameterEdit takes the display type and caption string from the
 * parameter's attribute, builds the children and loads any default value; ParameterValue then
 * converts the typed text through that display type. At pre-render a small script is registered
 * and tied to the text box's change event so that editing marks the page dirty.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using Brareza.NS.ItemManagement;
using Brareza.NS.Utilities;
using Brareza.Resource;
using Brareza.Resource.StandardResources;
using Brareza.WebControls;
using Brareza.TaskManagement;
using Brareza.TaskManagement.Common;
using Brareza.TaskManagement.DisplayTypes;
using Brareza.TaskManagement.UI.Attributes;
using Brareza.TaskManagement.UI;
using Brareza.TaskManagement.Data;

using Brareza.AssetContractCommon.Operation.PresentationAttributes;
using System.Runtime.InteropServices;

namespace Brareza.AssetContractCommon.Operation.Controls
{
    [Guid("eacbf585-c739-43fb-8416-a1d0c3122584")]
    public class TaskTextBox : CompositeControl, ITaskParameterEditCtrlAsset
    {

        TextBox tb = new TextBox();
        Guid stringGuid = Guid.Empty;
        /// <summary>
        /// Set only by InitializeParameterEdit; the ParameterValue getter relies on it.
        /// </summary>
        BasePropertyDisplayType m_displayType = null;

        #region page events

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
        }

        #endregion

        protected override void CreateChildControls()
        {
            base.CreateChildControls();

            Table tab = new Table();
            TableRow row = new TableRow();
            TableCell cell = new TableCell();
            tab.Rows.Add(row);
            row.Cells.Add(cell);
            Label lbl = new Label();
            // The caption is read once when the children are built, so stringGuid has to be set
            // before then.
            lbl.Text = StringManager.GetString(stringGuid, "presentationName");
            cell.Controls.Add(lbl);

            cell = new TableCell();
            row.Cells.Add(cell);
            cell.Controls.Add(tb);

            row.Cells.Add(cell);
            this.Controls.Add(tab);

            ChildControlsCreated = true;
        }

        private string m_ctrlName;

        public string CtrlName
        {
            get { return m_ctrlName; }
            set { m_ctrlName = value; }
        }

        #region ITaskParameterEditCtrl Members

        /// <summary>
        /// The parameters that have been defined on the sendJobAction allows the
        /// control to display based upon the specified properties.
        /// </summary>
        /// <param name="paramEditAttr">the attribute defined to further specify aspects about the control</param>
        /// <param name="info">The task property info</param>
        public void InitializeParameterEdit(Attribute paramEditAttr, TaskPropertyInfo info)
        {
            // Attributes that do not implement IDisplayTypeConverterAttribute are ignored: no
            // display type, caption or default value is set.
            if (paramEditAttr is IDisplayTypeConverterAttribute)
            {
                IDisplayTypeConverterAttribute presAttr = paramEditAttr as IDisplayTypeConverterAttribute;

                InputParamPresentationAttribute attr = paramEditAttr as InputParamPresentationAttribute;
                m_displayType = Item.GetItem(presAttr.DisplayTypeConverter) as BasePropertyDisplayType;

                this.stringGuid = attr.StringGuid;

                // Comes after stringGuid is assigned because CreateChildControls reads it for the
                // caption.
                EnsureChildControls();

                if (info.DefaultValue != null)
                {
                    // The default goes through ParameterValue and so appears as its ToString()
                    // text.
                    this.ParameterValue = info.DefaultValue;
                }
            }
        }

        public object ParameterValue
        {
            get
            {
                EnsureChildControls();
                // The raw text is handed to the display type; with the double display type "2.5"
                // becomes 2.5 and unparsable text becomes 0.
                return m_displayType.Convert(tb.Text);
            }
            set
            {
                EnsureChildControls();
                // A null value keeps the current text instead of clearing it.
                if (value != null)
                {
                    tb.Text = value.ToString();
                }
            }
        }

        /// <summary>
        /// Performs no checks; any text is accepted.
        /// </summary>
        public void Validate() { }

        #endregion

        // Sync the isDirty flag with this control - so when
        // typing into this control, the parent frame will ask
        // if ok to exit?
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);

            // The registration key uses CtrlName, so controls sharing a CtrlName register only one
            // block, while the function name comes from ID; for ID "Name" the block defines
            // Name_ProcessDirty(), which calls m_basePageDirtyCtrl.setDirty().
            Page.ClientScript.RegisterClientScriptBlock(
                typeof(TaskTextBox),
                CtrlName + "_TaskTextBox_Script",
                string.Format(@"<script language='javascript'>

								function {0}_ProcessDirty( )
								{{
									m_basePageDirtyCtrl.setDirty( );
								}}

							    </script>", this.ID));

            tb.Attributes.Add("onChange", string.Format("{0}_ProcessDirty()", this.ID));

        }
    }
}
