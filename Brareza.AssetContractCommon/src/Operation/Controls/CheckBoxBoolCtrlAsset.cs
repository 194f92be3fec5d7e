using System;
using System.Runtime.InteropServices;
using Brareza.TaskManagement;
using Brareza.TaskManagement.UI;
using Brareza.TaskManagement.UI.Attributes;
using Brareza.TaskManagement.UI.ParamControls;
using Brareza.NS.Security;
using Brareza.NS.Utilities;

namespace Brareza.AssetContractCommon.Operation.Controls
{
    /// <summary>
    /// Summary description for CheckBoxBoolCtrl.
    /// </summary>
    [Guid("8e4455bf-dba4-415a-9f44-29dc2214d372")]
    public class CheckBoxBoolCtrlAsset : CheckBoxBoolCtrl, ITaskParameterEditCtrlAsset
    {
        private string m_ctrlName;

        public string CtrlName
        {
            get { return m_ctrlName; }
            set { m_ctrlName = value; }
        }

        //Initializing parameter edit
        // Pulls the label from the string table if available
        public override void InitializeParameterEdit(Attribute paramEditAttr, TaskPropertyInfo info)
        {
            // Delegate to base implementation
            base.InitializeParameterEdit(paramEditAttr, info);

            // Only the presentation attribute supplies a label string guid and a default override.
            // For other attributes the base setup is all that runs.
            if (paramEditAttr is InputParamPresentationAttribute)
            {
                InputParamPresentationAttribute inputAttrEdit = paramEditAttr as InputParamPresentationAttribute;
                stringGuid = inputAttrEdit.StringGuid;
                // Called here so that the setting of ParameterValue below applies to child
                // controls that already exist.
                EnsureChildControls();
                // Check if default has been overwritten
                if (info.DefaultValue != null)
                {
                    // A null default keeps the value the base control set.
                    ParameterValue = info.DefaultValue;
                }
            }
        }

        /// <summary>
        /// An empty stringGuid keeps the label the base control produced.
        /// </summary>
        protected override void CreateChildControls()
        {
            base.CreateChildControls();
            // label text from the string with the given guid / presentationName value
            if (stringGuid != Guid.Empty)
                Text = StringManager.GetString(stringGuid, "presentationName");
        }

        private Guid stringGuid = Guid.Empty;
    }
}
