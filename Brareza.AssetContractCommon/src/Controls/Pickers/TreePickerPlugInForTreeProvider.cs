using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Web.UI;
using System.Web.UI.WebControls;

using Brareza.WebControls;
using Brareza.NS;
using Brareza.NS.UI.DataProviders;
using Brareza.NS.UI.Controls.SelectorWrappers;
using Brareza.NS.Utilities;
using Brareza.NS.Exceptions;
using Brareza.Common;

namespace Brareza.AssetContractCommon.Controls.Pickers
{
    /// <summary>
    /// Plug-in control for the custom selector that shows the tree from a provider activated by
    /// ProviderGuid and hands the selected node back to the page through a client-side script
    /// function.
    /// </summary>
    [Guid("AE86A5E7-04A0-4844-9A49-F64DEDCC31AA")]
    public class TreePickerPlugInForTreeProvider : CompositeControl, IActivatable, ICustomSelectorPluginGridControl, ICustomSelectorPluginControl
    {
        protected class TreePickerPlugInForTreeProviderStrings : Brareza.NS.Utilities.BrarezaResourceManager
        {
            public TreePickerPlugInForTreeProviderStrings() : base(typeof(TreePickerPlugInForTreeProvider)) { }


            public string ERRORLOADINGTREE
            {
                get
                {
                    return GetString("pageStringLocalization1.ls.errorloadingtree");
                }
            }

            public string LOADING
            {
                get
                {
                    return GetString("pageStringLocalization1.ls.loading");
                }
            }

        }

        protected TreePickerPlugInForTreeProviderStrings m_ResMgr = new TreePickerPlugInForTreeProviderStrings();
        protected TreeViewControl m_Selector = new TreeViewControl();
        private Guid m_ProviderGuid;
        private string m_LastSelectedItemGuids = string.Empty;
        private const string constDefaultImage = "Brareza/images/icn20Folder.gif";
        NSTreeViewProvider m_TreeProvider;
        bool m_AllowMultipleSelect;

        public Guid ProviderGuid
        {
            get { return m_ProviderGuid; }
            set { m_ProviderGuid = value; }
        }

        public string LastSelectedItemGuids
        {
            get { return m_LastSelectedItemGuids; }
            set { m_LastSelectedItemGuids = value; }
        }

        public NSTreeViewProvider TreeProvider
        {
            get { return m_TreeProvider; }
            set { m_TreeProvider = value; }
        }

        /// <summary>
        /// This method override is for preparing all child controls.
        /// </summary>
        protected override void CreateChildControls()
        {
            // Clearing first means a repeated call never leaves a second tree control in the
            // collection.
            Controls.Clear();

            base.CreateChildControls();

            // The fixed ID keeps the tree's ClientID stable across postbacks, and Render embeds
            // that ClientID in the script.
            m_Selector.ID = "TreePicker";
            ((WebControl)m_Selector).Attributes["style"] = "width: 100%";
            Controls.Add(m_Selector);

            ChildControlsCreated = true;
        }

        /// <summary>
        /// This method re-creates the internal states of the object when it was serialized and stored in the database (or in this case to a base 64 string)
        /// 
        /// NOTE: We can't call the base.InitializeWithState because it doesn't know about our internal object state info. We have to do that ourselves
        /// </summary>
        /// <param name="stateString">The base 64 encoded string that represents the object serialized to a string</param>
        public void InitializeWithState(string stateString)
        {
            object[] stateArray = null;
            try
            {
                // State is a base-64 serialized object array. Anything that is not an object array
                // is reported as an BrireRenException and not as a bare cast error.
                stateArray = (object[])ActivationHelper.DeserializeStateDataFromBase64String(stateString);
            }
            catch (InvalidCastException icex)
            {
                throw new BrireRenException("Could not cast state data to an object array.", icex);
            }

            try
            {
                // Exactly three elements are required, but only the first two are read: index 0 is
                // the provider Guid and index 1 is the multi-select flag.
                if (stateArray.Length == 3) // expecting a certain number of arguments
                {
                    // Child controls are created before the state is applied, so the tree exists
                    // once OnLoad configures it.
                    EnsureChildControls();
                    ProviderGuid = (Guid)stateArray[0];
                    AllowMultipleSelect = (bool)stateArray[1];
                }
                else
                {
                    throw new BrireRenException("Did not find the expected number of arguments in the state string.");
                }
            }
            catch (InvalidCastException icex)
            {
                throw new BrireRenException("Unable to cast a state string value to its expected type.", icex);
            }
        }

        /// <summary>
        /// The Add button and the selection lookup both use the same client function name, which
        /// must match the function emitted in Render.
        /// </summary>
        public string CustomSelectorControlOnAddButtonClick
        {
            get { return CustomSelectorControlGetSelection; }
        }

        public string CustomSelectorControlGetSelection
        {
            get { return "GetTreePickerSelected"; }
        }

        public bool AllowMultipleSelect
        {
            get { return m_AllowMultipleSelect; }
            set { m_AllowMultipleSelect = value; }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // The provider is activated on every load from ProviderGuid, so InitializeWithState
            // must run before OnLoad or an empty Guid is activated.
            TreeProvider = (NSTreeViewProvider)ClassActivator.CreateInstance(ProviderGuid);

            BuildAssetHierarchyAssociationsTree();

        }

        void BuildAssetHierarchyAssociationsTree()
        {
            // Multiple selection stays off here whatever AllowMultipleSelect holds, and the client
            // script reads only a single selected node.
            this.m_Selector.EnableMultipleSelect = false;
            this.m_Selector.EnableDragAndDrop = false;
            this.m_Selector.EnableNodeEditing = false;
            m_Selector.DataProvider = TreeProvider;
            m_Selector.EnableExpandNodeOnSelect = true;
        }


        // Draw the script to get the selected nodes back to our calling page
        protected override void Render(HtmlTextWriter writer)
        {
            base.Render(writer);

            // The ClientID is escaped for JavaScript because it is written into the script as an
            // expression.
            string clientIdForJs = Brareza.Common.Escaping.Escape(this.m_Selector.ClientID, Common.EscapeFor.JavaScript);


            // This is a format string, so literal script braces are doubled and {0} is the tree's
            // client object. The function returns an empty array when nothing is selected.
            string strScript = @"
<script language=""javascript"">
function GetTreePickerSelected()
        {{
            // get selected items 
            var retVal = [];
            var objTree = {0};
            var selectedGuids ='';
            var selectedNames = ''; 
            var strReturn ;
            
            if(objTree != null)
            {{

                node = objTree.getSelectedNode();
                    if(node != null)
                    {{
                        retVal.push({{ guid: node.get_id(), name: node.get_text() }});
                    }}                        
            }}
            return retVal;             
        }}
</script>
";
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(string.Format(strScript, clientIdForJs));
            writer.Write(sb.ToString());

        }

    } // End class
}
