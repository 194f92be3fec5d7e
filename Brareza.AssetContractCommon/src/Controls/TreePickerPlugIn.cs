/*
 * A composite server control that shows one tree selector inside a custom selector dialog, filled
 * from a hierarchy provider for the configured resource type. On every load it wires the provider
 * and tree options into the selector, and it binds the tree there only on postbacks. At render
 * time it writes the tree, then a script that defines the selection function whose name the
 * interface properties return. The script also registers a window load handler that reselects the
 * guid saved in user settings. The saved guids are read only on the first, non-postback request,
 * using the user setting key, so that key and ResourceTypeGuid must be set before load and render.
 */
using System;
using System.Text;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Runtime.InteropServices;

using Brareza.NS.UI.Controls.SelectorWrappers;
using Brareza.AssetContractCommon.DataProviders;
using Brareza.WebControls;
using Brareza.Common;
using Brareza.NS.UI.Controls;
using Brareza.NS.Utilities;


namespace Brareza.AssetContractCommon.Controls
{
    /// <summary>
    /// Implements both selector plug-in interfaces; the Guid attribute fixes the value that
    /// Type.GUID returns for this class.
    /// </summary>
    [Guid( "401A0621-5C36-48CA-A4DB-5F1307B3C42B" )]
    public class TreePickerPlugIn : CompositeControl, ICustomSelectorPluginControl, ICustomSelectorPluginGridControl      
    {
        
        #region Fields

        private const string constDefaultImage = "Brareza/images/icn20Folder.gif";

        // Controls
        protected TreeViewControl m_Selector = new TreeViewControl();
        /// <summary>
        /// String table tied to this control's type, read through the nested class at the end of
        /// the file.
        /// </summary>
        protected TreePickerPligInStrings m_ResMgr = new TreePickerPligInStrings();

        // Variables         
        private Guid m_ResourceTypeGuid;
        /// <summary>
        /// Replaced in LoadLastSelectedItemGuidsSetting by whatever the user setting holds, which
        /// may be null.
        /// </summary>
        private GuidCollection m_LastSelectedItemGuids = new GuidCollection();
        /// <summary>
        /// Key used to read the saved guids; the owner must set it before render for a stored
        /// selection to load.
        /// </summary>
        private string m_LastSelectedItemGuids_UserSettingKey = String.Empty;

        #endregion


        #region  Properties + Literals

        public Guid ResourceTypeGuid
        {
            get { return m_ResourceTypeGuid; }
            set { m_ResourceTypeGuid = value; }
        }

        public GuidCollection LastSelectedItemGuids
        {
            get { return m_LastSelectedItemGuids; }
            set { m_LastSelectedItemGuids = value; }            
        }

        public string LastSelectedItemGuids_UserSettingKey
        {
            get { return m_LastSelectedItemGuids_UserSettingKey; }
            set { m_LastSelectedItemGuids_UserSettingKey = value; }
        }

        #endregion

        #region Controls

        /// <summary>
        /// Clearing first means a repeat call ends with a single selector, not two; setting
        /// ChildControlsCreated keeps EnsureChildControls from running this again.
        /// </summary>
        protected override void CreateChildControls()
        {

            Controls.Clear();

            base.CreateChildControls();


            // Add Tree to container
            m_Selector.ID = "TreePicker";
            // The client id that the script uses to find the tree is built from this ID and the
            // naming container.
            m_Selector.Attributes["style"] = "width: 100%";

            // Add Controls to Custom Entity container
            Controls.Add(m_Selector);


            // Set flag that says we are done adding controls
            ChildControlsCreated = true;

        }


        #endregion


        #region Lifecycle

        /// <summary>
        /// Tree setup runs on every request, after the base load.
        /// </summary>
        protected override void OnLoad( EventArgs e )
        {
            base.OnLoad( e );
            BuildAssetHierarchyAssociationsTree();
        }

        #endregion
        
        #region Private methods

        private void BuildAssetHierarchyAssociationsTree()
        {
            // A new provider is made on each request from the current ResourceTypeGuid, so that
            // property must be set before load.
            ResourceTypeHierarchyProvider provider = new ResourceTypeHierarchyProvider();
            provider.ResourceTypeGuid = this.ResourceTypeGuid;

            m_Selector.EnableDragAndDrop = false;
            m_Selector.EnableNodeEditing = false;
            m_Selector.EnableExpandNodeOnSelect = true;
                        
            m_Selector.DataProvider = provider;
            m_Selector.EnableViewState = false;
            // One node at a time can be selected; the client function likewise returns at most one
            // entry.
            m_Selector.EnableMultipleSelect = false;

            // On the first request the tree is configured here but not bound.
            if( Page.IsPostBack )
            {
                m_Selector.BindTreeControl();
            }
        }



        /// <summary>
        /// Doubled braces in the template are literal braces for String.Format. {0} becomes the
        /// escaped client id, used as a client object expression, and {1} becomes the saved guid
        /// string. On a postback {1} is empty, so onTreeLoaded selects nothing.
        /// </summary>
        protected override void Render( HtmlTextWriter writer )
        {
            base.Render(writer);
            
            string template =
@"
<script language=""javascript"">
function GetTreePickerSelected()
{{
	//debugger;
	var retVal = [];
	var objTree = {0};
	if(objTree == null)
		return retVal;
	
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

/* Load last tree selection  */

var onTreeLoaded = function() {{
var objTree = {0};
var LastSelectedGuid = '{1}'
    if(LastSelectedGuid != '')
    {{
        objTree.tree.SelectedNode = objTree.tree.FindNodeById('{1}');	
        objTree.Update();
    }}  
}}

// Note: because we are inside a virtual window, our code doesn't have direct access to 
// the dialog's onload event handler, so the onTreeLoaded function is attached at this stage
if (window.addEventListener)
{{
	window.addEventListener (""load"", onTreeLoaded, false);
}}
else if (window.attachEvent)
{{
	window.attachEvent (""onload"", onTreeLoaded);
}}
</script>
";

            StringBuilder code = new StringBuilder();
            // For saved guids g1 and g2, {1} becomes "g1,g2", and a single guid gives just its
            // string. The client id is escaped for JavaScript because it is placed into script
            // text.
            code.AppendLine(String.Format(
                template,
                Brareza.Common.Escaping.Escape(m_Selector.ClientID, EscapeFor.Javascript),
                LoadLastSelectedItemGuidsSetting()));

            writer.Write(code.ToString());
        }


        #endregion


        #region ICustomSelectorPluginControl Members

        /// <summary>
        /// Both properties return the name of the JavaScript function written in Render, so
        /// renaming that function means changing this string too.
        /// </summary>
        public string CustomSelectorControlOnAddButtonClick
        {
            get { return CustomSelectorControlGetSelection; }
        }

        public string CustomSelectorControlGetSelection
        {
            get { return "GetTreePickerSelected"; }
        }

        /// <summary>
        /// The getter always returns true and the setter discards any value.
        /// </summary>
        public bool AllowMultipleSelect
        {
            get { return true; }
            set { }
        }


        /// <summary>
        /// Runs only on the first request. It casts the stored setting to GuidCollection, so a
        /// stored value of another type throws InvalidCastException. It then keeps the result in
        /// LastSelectedItemGuids and joins the guids with commas. A null collection, or a postback,
        /// returns an empty string.
        /// </summary>
        private string LoadLastSelectedItemGuidsSetting()
        {
            StringBuilder returnValue = new StringBuilder();

            if (!Page.IsPostBack)
            {
                string delim = String.Empty;
                LastSelectedItemGuids = (GuidCollection)UserSettings.LoadSettings(LastSelectedItemGuids_UserSettingKey);

                if (LastSelectedItemGuids != null)
                {
                    foreach (Guid itemGuid in LastSelectedItemGuids)
                    {
                        returnValue.Append(delim);
                        returnValue.Append(itemGuid.ToString());
                        delim = ",";
                    }
                }
            }
            return returnValue.ToString();

        }

        #endregion
        
        #region Resource Manager

        /// <summary>
        /// Each property looks up its localization key through the base manager created for
        /// TreePickerPlugIn's type.
        /// </summary>
        protected class TreePickerPligInStrings: BrarezaResourceManager
        {
            public TreePickerPligInStrings()
                : base(typeof(TreePickerPlugIn))
            { }

            public  string MAKESELECTION { get { return GetString("pageStringLocalization1.ls.makeselection"); } }
            public  string CANNOTSELECTROOTNODE { get { return GetString("pageStringLocalization1.ls.cannotselectrootnode"); } }
            public  string PAGESPIEL { get { return GetString("pageStringLocalization1.ls.pagespiel"); } }
            public  string ERRORPAGELOAD { get { return GetString("pageStringLocalization1.ls.errorpageload"); } }
            public  string ERRORAPPLY { get { return GetString("pageStringLocalization1.ls.errorapply"); } }
            public  string LOADING { get { return GetString("pageStringLocalization1.ls.loading"); } }
            public  string ERRORFOLDER { get { return GetString("pageStringLocalization1.ls.errorfolder"); } }
            public  string ERRORLOADINGTREE { get { return GetString("pageStringLocalization1.ls.errorloadingtree"); } }
            public  string ERRORLOADINGPAGE { get { return GetString("pageStringLocalization1.ls.errorloadingpage"); } }
            public  string TREETYPERESOURCETYPE { get { return GetString("pageStringLocalization1.ls.treetyperesourcetype"); } }
            public  string TREETYPERESOURCEHIERARCHY { get { return GetString("pageStringLocalization1.ls.treetyperesourcehierarchy"); } }
            public  string TREETYPELOCATION { get { return GetString("pageStringLocalization1.ls.treetypelocation"); } }
            public  string TREETYPEDEPARTMENT { get { return GetString("pageStringLocalization1.ls.treetypedepartment"); } }
            public  string TREETYPECOSTCENTER { get { return GetString("pageStringLocalization1.ls.treetypecostcenter"); } }
            public  string TREETYPEASSET { get { return GetString("pageStringLocalization1.ls.treetypeasset"); } }
            public  string ROOTNODELOCATION { get { return GetString("pageStringLocalization1.ls.rootnodelocation"); } }
            public  string ROOTNODEDEPARTMENT { get { return GetString("pageStringLocalization1.ls.rootnodedepartment"); } }
            public  string ROOTNODECOSTCENTER { get { return GetString("pageStringLocalization1.ls.rootnodecostcenter"); } }
            public  string CANCEL { get { return GetString("pageStringLocalization1.ls.cancel"); } }
            public  string DONETIP { get { return GetString("pageStringLocalization1.ls.donetip"); } }
            public  string DONE { get { return GetString("pageStringLocalization1.ls.done"); } }
            public  string CANCELTIP { get { return GetString("pageStringLocalization1.ls.canceltip"); } }
            public  string SINGLEMESSAGE { get { return GetString("pageStringLocalization1.ls.singlemessage"); } }
            public  string MULTIPLEMESSAGE { get { return GetString("pageStringLocalization1.ls.multiplemessage"); } }
        }


        #endregion

    }
}
