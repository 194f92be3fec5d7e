using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Resources;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Text;
using System.Web;
using System.Web.Caching;
using System.Web.UI.WebControls;
using System.Web.UI.Design.WebControls;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Xml;
using Brareza.Profiling.CodeProfiling;
using ComponentArt.Web.UI;
using ComponentArt.Web.UI.Interfaces;

namespace Brareza.WebControls
{
    /// <summary>
    /// This class is the Brareza TreeViewControl web server control.
    /// </summary>
	[
	Guid("A8445738-3506-41a7-BFC0-3B12A3F09ACB"),
    RenderCssAndJSFiles(true, true),
    ToolboxData("<{0}:TreeViewControl runat=server></{0}:TreeViewControl>"),
    ToolboxBitmap(typeof(TreeViewControl), "TreeViewControl.TreeViewControl.bmp"),
    Designer(typeof(TreeViewControlDesigner))
	]
    public class TreeViewControl : BrarezaCompositeControl
    {
        // The "name" of the field in the collection that identifies the field that
        // specifies the GUID of the node whose properties are represented by the
        // Xml this control is backed by.
        private const String ToXmlFieldName = "ToXml";

        #region Declare protected, private data members for the parent TreeView, callbacks, etc.
        private ComponentArt.Web.UI.TreeView _TreeView = new ComponentArt.Web.UI.TreeView();
        private ComponentArt.Web.UI.CallBack callback = new ComponentArt.Web.UI.CallBack();
        private ComponentArt.Web.UI.CallBack expandCallback;
        private ComponentArt.Web.UI.CallBack renameCallback = new ComponentArt.Web.UI.CallBack();
        private ComponentArt.Web.UI.CallBack moveCallback = new ComponentArt.Web.UI.CallBack();

        private Guid _treeGuid = Guid.Empty;
        private Guid _selGuid = Guid.Empty;

        private bool _EnableFoldersOnly;
        private bool _EnableNavigateOnSelect;
        private bool _EnableRenderRootNode = true;
        private bool _EnableFolderContents;
        private bool _EnableAjaxNodeLoading;

        private ITreeViewProvider _DataProvider;
        private bool _NeedsRebind;
        private XmlDocument _InputDataSet;

        private HtmlInputHidden xmlHiddenField = new HtmlInputHidden();

        private List<ComponentArt.Web.UI.TreeViewNode> NodesToExamineForAjaxLoading = new List<ComponentArt.Web.UI.TreeViewNode>();

        private ResourceManager rm = new ResourceManager(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType);

        #endregion

        #region class constructor
        /// <summary>
        /// TreeViewControl class constructor.
        /// </summary>
        public TreeViewControl()
        {
        	// Moves and renames go through background callbacks rather than postbacks, so
        	// automatic postbacks are turned off at construction.
        	EnablePostBackOnNodeMove = false;
        	EnablePostBackOnNodeRename = false;
        	EnableScriptManager = true;
        }
        #endregion

        #region IDataPresenter properties and methods

        /// <summary>
        /// Gets or sets the data provider type that this control will use to render data. 
        /// </summary>
        public string DataProviderType
        {
            set
            {
                // Passing true makes an unknown type name throw here rather than leave the
                // provider null. The type must have a public parameterless constructor; otherwise
                // GetConstructor returns null and the Invoke call fails.
                Type dataProviderType = Type.GetType(value, true);

                try
                {
                    ConstructorInfo constructor = dataProviderType.GetConstructor(new Type[0]);
                    _DataProvider = (ITreeViewProvider) constructor.Invoke(null);
                }
                catch (Exception exc)
                {
                    throw exc;
                }
            }
        }

        /// <summary>
        /// Gets or sets the data source for this control.
        /// </summary>
		public ITreeViewProvider DataProvider
        {
            get
            {
                return _DataProvider;
            }
            set
            {
                _DataProvider = value;
            }
        }
        #endregion

        /// <summary>
        /// Gets or sets an instance of a TreeView control that will be used to render this control.
        /// </summary>

        protected ComponentArt.Web.UI.TreeView Tree
        {
            get
            {
                using (CodeProfiler.StartProfiling(GetType().FullName, "GetTree"))
                {
                    return _TreeView;
                }
            }
        }

	    /// <summary>
        /// Gets a boolean that indicates whether the control is currently handling a callback process.  This
        /// will help you in your QDF to branch into code that is currently handling a callback process.
	    /// </summary>
		[
		Bindable(true),
		Category("Brareza"),
		Description("Gets a boolean that indicates whether the control is currently handling a callback process."),
		DefaultValue(""),
		Localizable(false)
        ]
        public bool IsCallback
        {
            get
            {
                // This reflects only the main tree callback, not the move, rename or expand
                // callbacks.
                return callback.IsCallback;
            }
        }

        /// <summary>
        /// Gets and sets a boolean that specified ehter or not to allow the user to rename the tree items in-place.
        /// </summary>
		[
		Bindable(true),
		Category("Brareza"),
		Description("Gets and sets a boolean that specifies whether or not to allow the user to rename the tree items in-place."),
		DefaultValue(""),
		Localizable(false)
		]
		public bool EnableNodeEditing
        {
            get
            {
                EnsureChildControls();
                return _TreeView.NodeEditingEnabled;
            }
            set
            {
                EnsureChildControls();
                _TreeView.NodeEditingEnabled = value;
            }
        }

        /// <summary>
        /// Gets and sets a boolean that specifies whether to scroll tree contents as it grows (true), or grow the tree itself.  (false)  Default is true.
        /// </summary>
        [
        Bindable(true),
        Category("Brareza"),
        Description("Gets and sets a boolean that specifies whether to scroll tree contents as it grows (true), or grow the tree itself (false).  Default is true."),
        DefaultValue(""),
        Localizable(false)
        ]
        public bool EnableAutoScroll
        {
            get
            {
                EnsureChildControls();
                return _TreeView.AutoScroll;
            }
            set
            {
                EnsureChildControls();
                _TreeView.AutoScroll = value;
            }
        }

        /// <summary>
        /// Gets and sets a boolean that specifies whether or not to allow the user to drag and drop items within this control.
        /// </summary>
		[
		Bindable(true),
		Category("Brareza"),
		Description("Gets and sets a boolean that specifies whether or not to allow the user to drag and drop items within this control."),
		DefaultValue(""),
		Localizable(false)
		]
		public bool EnableDragAndDrop
        {
            get
            {
                EnsureChildControls();
                return _TreeView.DragAndDropEnabled;
            }
            set
            {
                EnsureChildControls();
                this._TreeView.DragAndDropEnabled = value;
            }
        }

        /// <summary>
        /// Gets and sets a boolean that specifies whether or not to expand the tree branch when selected.
        /// </summary>
		[
		Bindable(true),
		Category("Brareza"),
		Description("Gets and sets a boolean that specifies whether or not to expand the tree branch when selected."),
		DefaultValue(""),
		Localizable(false)
		]
        public bool EnableExpandNodeOnSelect
        {
            get
            {
                EnsureChildControls();

                // skipping the internal tree if we're loading with ajax
                if( EnableAjaxNodeLoading ) return false;

                return _TreeView.ExpandNodeOnSelect;
            }
            set
            {
                EnsureChildControls();
                _TreeView.ExpandNodeOnSelect = value;
            }
        }

        /// <summary>
        /// Gets and sets a boolean that specifies whether or not to collapse the tree branch when selected.
        /// </summary>
		[
		Bindable(true),
		Category("Brareza"),
		Description("Gets and sets a boolean that specifies whether or not to collapse the tree branch when selected."),
		DefaultValue(""),
		Localizable(false)
		]
		public bool EnableCollapseNodeOnSelect
        {
            get
            {
                EnsureChildControls();
                return _TreeView.CollapseNodeOnSelect;
            }
            set
            {
                EnsureChildControls();
                _TreeView.CollapseNodeOnSelect = value;
            }
        }

        /// <summary>
        /// Gets and sets a boolean that specifies whether or not to allow multiple selected items.
        /// </summary>
		[
		Bindable(true),
		Category("Brareza"),
		Description("Gets and sets a boolean that specifies whether or not to allow multiple selected items."),
		DefaultValue(""),
		Localizable(false)
		]
		public bool EnableMultipleSelect
        {
            get
            {
                EnsureChildControls();
                return _TreeView.MultipleSelectEnabled;
            }
            set
            {
                EnsureChildControls();
                _TreeView.MultipleSelectEnabled = value;
            }
        }

        /// <summary>
        /// Gets and sets a boolean that specifies whether or not to allow dragging and dropping nodes between tree controls.
        /// </summary>
		[
        Bindable(true),
        Category("Brareza"),
        Description("Gets and sets a boolean that specifies whether or not to allow dragging and dropping nodes between tree controls."),
		DefaultValue(""),
		Localizable(false)
		]
		public bool EnableDragAndDropAcrossTrees
        {
            get
            {
                EnsureChildControls();
                return _TreeView.DragAndDropAcrossTreesEnabled;
            }
            set
            {
                EnsureChildControls();
                _TreeView.DragAndDropAcrossTreesEnabled = value;
            }
        }

        /// <summary>
        /// Enable verbose logging of activities.  For development purposes only.
        /// </summary>
		[
		Bindable(true),
		Category("Brareza"),
		Description("Enable verbose logging of activities. For development purposes only."),
		DefaultValue(""),
		Localizable(false)
		]
		public bool EnableDebugMode
        {
            get
            {
                // Debug mode applies only to the main callback.
                return callback.Debug;
            }
            set
            {
                callback.Debug = value;
            }
        }

        /// <summary>
        /// Gets and sets a string that specifies the target window name where navigation will be directed to.
        /// </summary>
		[
		Bindable(true),
		Category("Brareza"),
		Description("Gets and sets a string that specifies the target window name where navigation will be directed to."),
		DefaultValue(""),
		Localizable(false)
		]
		public string DefaultTarget
        {
            get
            {
                EnsureChildControls();
                return _TreeView.DefaultTarget;
            }
            set
            {
                EnsureChildControls();
                _TreeView.DefaultTarget = value;
            }
        }

        private string _ClientSideOnContextMenu = "";
        /// <summary>
        /// Gets and sets a string that specifies the name of a client-side method that will be called when a user right-clicks on a node.
        /// </summary>
		[
		Bindable(true),
		Category("Brareza"),
		Description("Gets and sets a string that specifies the name of a client-side method that will be called when a user right-clicks on a node."),
		DefaultValue(""),
		Localizable(false)
		]
		public string ClientSideOnContextMenu
        {
            get
            {
                return this._ClientSideOnContextMenu;
            }
            set
            {
                this._ClientSideOnContextMenu = value;
            }
        }

        /// <summary>
        /// Gets and sets a string that specifies the base URL path to the folder that contains icons used for
        /// items in the tree.  This path will be prepended to the ImageUrl property of the
        /// tree node.
        /// </summary>
		[
		Bindable(true),
		Category("Brareza"),
		Description("Gets and sets a string that specifies the base URL path to the folder that contains icons used for items in the tree. This path will be prepended to the ImageUrl property of the tree node."),
		DefaultValue(""),
		Localizable(false)
		]
		public string ImagesBaseUrl
        {
            get
            {
                EnsureChildControls();
                return _TreeView.ImagesBaseUrl;
            }
            set
            {
                EnsureChildControls();
                _TreeView.ImagesBaseUrl = value;
            }
        }

        /// <summary>
        /// Gets and sets a boolean that specifies whether to allow dropping nodes.
        /// </summary>
		[
		Bindable(true),
		Category("Brareza"),
		Description("Gets and sets a boolean that specifies whether to allow dropping nodes."),
		DefaultValue(""),
		Localizable(false)
		]
		public bool EnableDroppingNodes
        {
            get
            {
                EnsureChildControls();
                return _TreeView.DropRootEnabled;
            }
            set
            {
                EnsureChildControls();
                _TreeView.DropRootEnabled = value;
            }
        }

        /// <summary>
        /// Gets and sets a boolean that specifies whether to allow dropping between nodes (as a sibling).
        /// </summary>
		[
		Bindable(true),
		Category("Brareza"),
		Description("Gets and sets a boolean that specifies whether to allow dropping between nodes (as a sibling)."),
		DefaultValue(""),
		Localizable(false)
		]
		public bool EnableDroppingSiblings
        {
            get
            {
                EnsureChildControls();
                return _TreeView.DropSiblingEnabled;
            }
            set
            {
                EnsureChildControls();
                _TreeView.DropSiblingEnabled = value;
            }
        }

        /// <summary>
        /// Gets and sets a boolean that specifies whether to allow dropping on a node to end up as a child of that node.
        /// </summary>
		[
		Bindable(true),
		Category("Brareza"),
		Description("Gets and sets a boolean that specifies whether to allow dropping on a node to end up as a child of that node."),
		DefaultValue(""),
		Localizable(false)
		]
		public bool EnableDropAsChild
        {
            get
            {
                EnsureChildControls();
                return _TreeView.DropChildEnabled;
            }
            set
            {
                EnsureChildControls();
                _TreeView.DropChildEnabled = value;
            }
        }

        /// <summary>
        /// Gets and sets a boolean that specifies whether to perform a postback after a node has been moved (dragged
        /// to another parent)
        /// </summary>
		[
		Bindable(true),
		Category("Brareza"),
		Description("Gets and sets a boolean that specifies whether to perform a postback after a node has been moved (dragged to another parent)"),
		DefaultValue(""),
		Localizable(false)
		]
		public bool EnablePostBackOnNodeMove
        {
            get
            {
                EnsureChildControls();
                return _TreeView.AutoPostBackOnNodeMove;
            }
            set
            {
                EnsureChildControls();
                _TreeView.AutoPostBackOnNodeMove = value;
            }
        }

		[
		Bindable(true),
		Category("Brareza"),
		Description("Gets and sets a string that specifies the client-side function thas is called when a node is selected."),
		DefaultValue(""),
		Localizable(false)
		]
		public bool EnablePostBackOnNodeRename
        {
            get
            {
                EnsureChildControls();
                return _TreeView.AutoPostBackOnNodeRename;
            }
            set
            {
                EnsureChildControls();
                _TreeView.AutoPostBackOnNodeRename = value;
            }
        }
        /// <summary>
        /// Gets and sets a boolean that specifies whether to perform a postback after a node is selected.
        /// </summary>
		[
		Bindable(true),
		Category("Brareza"),
		Description("Gets and sets a boolean that specifies whether to perform a postback after a node is selected."),
		DefaultValue(false),
		Localizable(false)
		]
		public bool EnablePostBackOnNodeSelect
        {
            get
            {
                EnsureChildControls();
                return _TreeView.AutoPostBackOnSelect;
            }
            set
            {
                EnsureChildControls();
                _TreeView.AutoPostBackOnSelect = value;
            }
        }

        string _ClientSideOnNodeSelect = "";
        /// <summary>
        /// Gets and sets a string that specifies the client-side function thas is called when a node is selected.
        /// </summary>
		[
		Bindable(true),
		Category("Brareza"),
		Description("Gets and sets a string that specifies the client-side function thas is called when a node is selected."),
		DefaultValue(""),
		Localizable(false)
		]
		public string ClientSideOnNodeSelect
        {
            get
            {
                EnsureChildControls();
                return (_ClientSideOnNodeSelect);
            }
            set
            {
                EnsureChildControls();
                _ClientSideOnNodeSelect = value;
            }
        }

        private string _ClientSideOnNodeCheckChange = string.Empty;
        /// <summary>
        /// Specifies the client-side function that will be called when a node checkbox is clicked.
        /// </summary>
		[
		Bindable(true),
		Category("Brareza"),
		Description("Specifies the client-side function that will be called when a node checkbox is clicked."),
		DefaultValue(""),
		Localizable(false)
		]
		public string ClientSideOnNodeCheckChange
        {
            get
            {
                return _ClientSideOnNodeCheckChange;
            }
            set
            {
                _ClientSideOnNodeCheckChange = value;
            }
        }

        /// <summary>
        /// Specifies the client-side function that will be called when a node receives a drop.
        /// </summary>
		[
		Bindable(true),
		Category("Brareza"),
		Description("Specifies the client-side function that will be called when a node receives a drop."),
		DefaultValue(""),
		Localizable(false)
		]
		public string ClientSideOnNodeExternalDrop
        {
            get
            {
                EnsureChildControls();
                return _TreeView.ClientSideOnNodeExternalDrop;
            }
            set
            {
                EnsureChildControls();
                _TreeView.ClientSideOnNodeExternalDrop = value;
            }
        }

        /// <summary>
        /// A comma-delimited list of IDs of DOM elements on which dropping nodes from this TreeView is allowed.
        /// </summary>
		[
		Bindable(true),
		Category("Brareza"),
		Description("A comma-delimited list of IDs of DOM elements on which dropping nodes from this TreeView is allowed."),
		DefaultValue(""),
		Localizable(false)
		]
		public string ExternalDropTargets
        {
            get
            {
                EnsureChildControls();
                return _TreeView.ExternalDropTargets;
            }
            set
            {
                EnsureChildControls();
                _TreeView.ExternalDropTargets = value;
            }
        }

        /// <summary>
        /// Gets and sets a string that specifies the client-side function that will be called after a callback process is complete.  This is during the callback process itself, not after the results are rendered on the client.
        /// </summary>
		[
		Bindable(true),
		Category("Brareza"),
		Description("Gets and sets a string that specifies the client-side function that will be called after a callback process is complete."),
		DefaultValue(""),
		Localizable(false)
		]
		public string ClientSideOnCallbackComplete
        {
            get
            {
                EnsureChildControls();
                return this.callback.ClientSideOnCallbackComplete;
            }
            set
            {
                EnsureChildControls();
                this.callback.ClientSideOnCallbackComplete = value;
            }
        }

        /// <summary>
        /// A list of GUIDs that should be included in this tree.  These nodes will appear as additional root nodes, if supplied.
        /// This list is checked at databinding (render) time, not at event handling time (callbacks on user action.)
        /// </summary>
		[
		Bindable(true),
		Category("Brareza"),
		Description("Gets a list of GUIDs that should be included in this tree. These nodes will appear as additional root nodes, if supplied."),
		DefaultValue(""),
		Localizable(false)
		]
        public IList<Guid> RootNodes = new List<Guid>();

        /// <summary>
        /// Use RootNodes instead. Gets and sets the GUID of the item in the tree that will be displayed as the top, root node in this tree.
        /// </summary>
		[
		Bindable(true),
		Category("Brareza"),
		Description("Gets and sets the GUID of the item in the tree that will be displayed as the top, root node in this tree."),
		DefaultValue(""),
		Localizable(false)
		]
		public Guid RootNodeGuid
        {
            get
            {
                // With no root nodes this returns Guid.Empty. Otherwise it returns only the first
                // entry of RootNodes.
                if (RootNodes.Count == 0) 
                    return Guid.Empty;
                return RootNodes[0];
            }
            set
            {
                // Setting this replaces the whole RootNodes list with a single entry.
                RootNodes.Clear();
                RootNodes.Add(value);
            }
        }

        /// <summary>
        /// Gets and sets a boolean that specifies whether to render the root node (as opposed to rendering only children of the root node).
        /// </summary>
		[
		Bindable(true),
		Category("Brareza"),
		Description("Gets and sets a boolean that specifies whether to render the root node (as opposed to rendering only children of the root node)."),
		DefaultValue(""),
		Localizable(false)
		]
		public bool EnableRenderRootNode
        {
            get
            {
                return _EnableRenderRootNode;
            }
            set
            {
                _EnableRenderRootNode = value;
            }
        }

        /// <summary>
        /// Gets and sets a boolean that specifies whether to demand-load the nodes represented by the IncludeRootNodes list (as opposed to fetching
        /// and loading all the nodes all at once and dumping to the browser).
        /// </summary>
		[
		Bindable(true),
		Category("Brareza"),
		Description("Gets and sets a boolean that specifies whether to demand-load the nodes represented by the IncludeRootNodes list (as opposed to fetching and loading all the nodes all at once and dumping to the browser)."),
		DefaultValue(""),
		Localizable(false)
		]
		public bool EnableAjaxNodeLoading
        {
            get
            {
                return _EnableAjaxNodeLoading;
            }
            set
            {
                // Turning Ajax loading on also switches off expand-on-select on the inner
                // TreeView. Turning it off again does not restore that setting.
                _EnableAjaxNodeLoading = value;
                if (value)
                {
                    EnableExpandNodeOnSelect = false;
                }
            }
        }

        /// <summary>
        /// Gets and sets the selected node's GUID in the treeView.
        /// </summary>
		[
		Bindable(true),
		Category("Brareza"),
		Description("Gets and sets the selected node's GUID in the treeView."),
		DefaultValue(""),
		Localizable(false)
		]
		public Guid SelectedGuid
        {
            get
            {
                EnsureChildControls();

                // The GUID is read from the selected node's ID when that ID parses. Otherwise the
                // last stored or set value is returned, which is Guid.Empty if none was ever set.
                if( _TreeView != null )
                {
                    if( _TreeView.SelectedNode != null )
                    {
                        try
                        {
                            _selGuid = new Guid( _TreeView.SelectedNode.ID );
                        }
                        catch( Exception )
                        {
                            // Eat the exception; at some point this Guid was properly set.
                        }
                    }
                }

                return _selGuid;
            }
            set
            {
                _selGuid = value;
            }
        }

        /// <summary>
        /// Gets and sets the selected node in the treeView.
        /// </summary>
		[
		Bindable(true),
		Category("Brareza"),
		Description("Gets and sets the selected node in the treeView."),
		DefaultValue(""),
		Localizable(false)
		]
		public ComponentArt.Web.UI.TreeViewNode SelectedNode
        {
            get
            {
                EnsureChildControls();
                return this._TreeView.SelectedNode;
            }
            set
            {
                EnsureChildControls();
                this._TreeView.SelectedNode = value;
            }
        }

		/// <summary>
        /// Sets/Gets whether the tree needs a rebind
		/// </summary>
		[
		Bindable(true),
		Category("Brareza"),
		Description("Sets/Gets whether the tree needs a rebind"),
		DefaultValue(""),
		Localizable(false)
		]
		public bool NeedsRebind
        {
            get
            {
                return _NeedsRebind;
            }
            set
            {
                _NeedsRebind = value;
            }
        }

        /// <summary>
        /// Gets and sets a list multi-selected nodes in the tree.
        /// </summary>
		[
		Bindable(true),
		Category("Brareza"),
		Description("Gets and sets a list multi-selected nodes in the tree."),
		DefaultValue(""),
		Localizable(false)
		]
		public ComponentArt.Web.UI.TreeViewNode[] MultipleSelectedNodes
        {
            get
            {
                EnsureChildControls();
                return _TreeView.MultipleSelectedNodes;
            }
        }

        /// <summary>
        /// Gets a list of root nodes in the tree.
        /// </summary>
		[
		Bindable(true),
		Category("Brareza"),
		Description("Gets a list of root nodes in the tree."),
		DefaultValue(""),
		Localizable(false)
		]
		public TreeViewNodeCollection Nodes
        {
            get
            {
                EnsureChildControls();
                return this._TreeView.Nodes;
            }
        }

        /// <summary>
        /// Gets a list of the TreeViewNodes.
        /// </summary>
        public IList<ITreeViewNode> TreeViewNodes
        {
            get
            {
                EnsureChildControls();
                return generateNodesList(this._TreeView.Nodes);
            }
        }


        /// <summary>
        /// Copies the ComponentArt nodes, recursively, into the control's own ITreeViewNode
        /// objects. The result is a snapshot, so changes to it do not reach the rendered tree.
        /// </summary>
        internal static IList<ITreeViewNode> generateNodesList(TreeViewNodeCollection nodes)
        {
            IList<ITreeViewNode> returnValue = new List<ITreeViewNode>();

            TreeViewNode tempNode;

            foreach (ComponentArt.Web.UI.TreeViewNode node in nodes)
            {
                tempNode = new TreeViewNode();
                tempNode.Expanded = node.Expanded;
                tempNode.ImageUrl = node.ImageUrl;
                tempNode.Selectable = node.Selectable;
                tempNode.Selected = node.IsSelected;
                tempNode.Id = node.ID;
                tempNode.ShowCheckBox = node.ShowCheckBox;
                tempNode.Text = node.Text;
                tempNode.ChildNodes = TreeViewControl.generateNodesList(node.Nodes);

                returnValue.Add(tempNode);
            }

            return returnValue;
        }

        /// <summary>
        /// Gets and sets a boolean that specifies whether to navigate to the item's page when selected (or clicked).
        /// </summary>
		[
		Bindable(true),
		Category("Brareza"),
		Description("Gets and sets a boolean that specifies whether to navigate to the item's page when selected (or clicked)."),
		DefaultValue(""),
		Localizable(false)
		]
		public bool EnableNavigateOnSelect
        {
            get
            {
                return this._EnableNavigateOnSelect;
            }
            set
            {
                _EnableNavigateOnSelect = value;
            }
        }

        /// <summary>
        /// Gets and sets a boolean that specifies whether to display leaf items (children in folders) or just the folders in the tree.
        /// </summary>
		[
		Bindable(true),
		Category("Brareza"),
		Description("Gets and sets a boolean that specifies whether to display leaf items (children in folders) or just the folders in the tree."),
		DefaultValue(""),
		Localizable(false)
		, Obsolete("EnableFoldersOnly has been obsoleted. If you do not want to display children in folders, your provider should only return folders without children.")
		]
		public bool EnableFoldersOnly
        {
            get
            {
                return _EnableFoldersOnly;
            }
            set
            {
                _EnableFoldersOnly = value;
            }
        }

        /// <summary>
        /// Gets and sets a boolean that specifies whether to display the items represented beneath FolderLinks as disabled.
        /// </summary>
		[
		Bindable(true),
		Category("Brareza"),
		Description("Gets and sets a boolean that specifies whether to display the items represented beneath FolderLinks as disabled."),
		DefaultValue(""),
		Localizable(false)
		]
		public bool EnableFolderContents
        {
            get
            {
                return _EnableFolderContents;
            }
            set
            {
                _EnableFolderContents = value;
            }
        }

        /// <summary>
        /// Gets and sets the width of the control.
        /// </summary>
		[
		Bindable(true),
		Category("Brareza"),
		Description("Gets and sets the width of the control."),
		DefaultValue(""),
		Localizable(false)
		]
		public override Unit Width
        {
            get
            {
                EnsureChildControls();
                return (_TreeView.Width);
            }
            set
            {
                EnsureChildControls();
                _TreeView.Width = value;
            }
        }

		/// <summary>
		/// Gets and sets the height of the control.
		/// </summary>
		[
		Bindable(true),
		Category("Brareza"),
		Description("Gets and sets the height of the control."),
		DefaultValue(""),
		Localizable(false)
		]
		public override Unit Height
        {
            get
            {
                EnsureChildControls();
                return (_TreeView.Height);
            }
            set
            {
                EnsureChildControls();
                _TreeView.Height = value;
            }
        }

        /// <summary>
        /// Gets a string that specifies the client-side identifier of the inner TreeView control.
        /// </summary>
		[
		Bindable(true),
		Category("Brareza"),
		Description("Gets a string that specifies the client-side identifier of the inner TreeView control."),
		DefaultValue(""),
		Localizable(false)
		]
		public string TreeControlID
        {
            get
            {
                EnsureChildControls();
                return (_TreeView.ID);
            }
        }
        /// <summary>
        /// Gets or sets the dataset used to render the tree
        /// </summary>
		[
		Bindable(true),
		Category("Brareza"),
		Description("Gets or sets the dataset used to render the tree"),
		DefaultValue(""),
		Localizable(false)
		]
		public XmlDocument InputDataSet
        {
            get
            {
                return _InputDataSet;
            }
            set
            {
                _InputDataSet = value;
            }
        }

        /// <summary>
        /// Gets the underlying ComponentArt TreeView object.
        /// </summary>
		[
		Bindable(true),
		Category("Brareza"),
		Description("Gets the underlying ComponentArt TreeView object."),
		DefaultValue(""),
		Localizable(false)
		]
		public ComponentArt.Web.UI.TreeView TreeView
        {
            get
            {
                return Tree;
            }
        }

		/// <summary>
        /// CSS style to use for the inner tree control.
		/// </summary>
		[
		Bindable(true),
		Category("Brareza"),
		Description("CSS style to use for the inner tree control."),
		DefaultValue("TreeView"),
		Localizable(false)
		]
		public string CssClassTree
        {
            get
            {
                EnsureChildControls();
                return (_TreeView.CssClass);
            }
            set
            {
                EnsureChildControls();
                _TreeView.CssClass = value;
            }
        }

        /// <summary>
        /// CSS style to use for the in-place editing text box control.
        /// </summary>
		[
		Bindable(true),
		Category("Brareza"),
		Description("CSS style to use for the in-place editing text box control."),
		DefaultValue("NodeEdit"),
		Localizable(false)
		]
		public string CssClassNodeEdit
        {
            get
            {
                EnsureChildControls();
                return (_TreeView.NodeEditCssClass);
            }
            set
            {
                EnsureChildControls();
                _TreeView.NodeEditCssClass = value;
            }
        }

        /// <summary>
        /// CSS style to use for the selected nodes.
        /// </summary>
		[
		Bindable(true),
		Category("Brareza"),
		Description("CSS style to use for the selected nodes."),
		DefaultValue("SelectedTreeNode"),
		Localizable(false)
		]
		public string CssClassSelectedNode
        {
            get
            {
                EnsureChildControls();
                return (_TreeView.SelectedNodeCssClass);
            }
            set
            {
                EnsureChildControls();
                _TreeView.SelectedNodeCssClass = value;
            }
        }

        /// <summary>
        /// CSS style to use for the nodes beneath the mouse cursor when dragging nodes.
        /// </summary>
		[
		Bindable(true),
		Category("Brareza"),
		Description("CSS style to use for the nodes beneath the mouse cursor when dragging nodes."),
		DefaultValue("DropTargetNode"),
		Localizable(false)
		]
		public string CssClassDropChild
        {
            get
            {
                EnsureChildControls();
                return (_TreeView.DropChildCssClass);
            }
            set
            {
                EnsureChildControls();
                _TreeView.DropChildCssClass = value;
            }
        }

        /// <summary>
        /// CSS style to use when the mouse is over the top of a node (not during drag/drop.
        /// </summary>
		[
		Bindable(true),
		Category("Brareza"),
		Description("CSS style to use when the mouse is over the top of a node (not during drag/drop."),
		DefaultValue("HoverTreeNode"),
		Localizable(false)
		]
		public string CssClassHoverNode
        {
            get
            {
                EnsureChildControls();
                return (_TreeView.HoverNodeCssClass);
            }
            set
            {
                EnsureChildControls();
                _TreeView.HoverNodeCssClass = value;
            }
        }

        /// <summary>
        /// CSS style to use for default, normal nodes.
        /// </summary>
		[
		Bindable(true),
		Category("Brareza"),
		Description("CSS style to use for default, normal nodes."),
		DefaultValue("TreeNode"),
		Localizable(false)
		]
		public string CssClassNode
        {
            get
            {
                EnsureChildControls();
                return (_TreeView.NodeCssClass);
            }
            set
            {
                EnsureChildControls();
                _TreeView.NodeCssClass = value;
            }
        }

        /// <summary>
        /// This method will expand all nodes in the tree, and preform databinding again.
        /// </summary>
        public void ExpandAll()
        {
            // Only the inner TreeView's nodes are expanded. No data binding happens here.
            _TreeView.ExpandAll();
        }

        /// <summary>
        /// Gets and sets a string that specifies the client-side function that will be called when a node is moved (dragged to another parent).
        /// </summary>
		[
		Bindable(true),
		Category("Brareza"),
		Description("Gets and sets a string that specifies the client-side function name that will be called when a node is moved (dragged to another parent)."),
		DefaultValue(""),
		Localizable(false)
		]
		public string ClientSideOnNodeMove = string.Empty;

        /// <summary>
        /// Gets and sets a string that specifies the client-side function that will be called when a node is renamed (in-place).
        /// </summary>
		[
		Bindable(true),
		Category("Brareza"),
		Description("Gets and sets a string that specifies the client-side function that will be called when a node is renamed (in-place)."),
		DefaultValue(""),
		Localizable(false)
		]
		public string ClientSideOnNodeRename = string.Empty;

        private ComponentArt.Web.UI.CallBack.CallbackEventHandler Event_Callback;
        /// <summary>
        /// Occurs when a callback is executed.
        /// </summary>
        public event ComponentArt.Web.UI.CallBack.CallbackEventHandler Callback
        {
            add
            {
                this.Event_Callback += value;
            }
            remove
            {
                this.Event_Callback -= value;
            }
        }

        /// <summary>
        /// Raised when a node is selected.
        /// </summary>
        public event ComponentArt.Web.UI.TreeView.NodeSelectedEventHandler NodeSelected
        {
            add
            {
                EnsureChildControls();
                this._TreeView.NodeSelected += value;

            }
            remove
            {
                EnsureChildControls();
                this._TreeView.NodeSelected -= value;
            }
        }

        /// <summary>
        /// Raised when the state of a checkbox on a node is changed.
        /// </summary>
        public event ComponentArt.Web.UI.TreeView.NodeCheckChangedEventHandler NodeCheckChanged
        {
            add
            {
                EnsureChildControls();
                this._TreeView.NodeCheckChanged += value;
            }
            remove
            {
                EnsureChildControls();
                this._TreeView.NodeCheckChanged -= value;
            }
        }

        #region OnInit
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            EnsureChildControls();

            string what = "";
            {
                // The loading markup combines the spinner image from embedded resources with the
                // localized "msgLoading" text.
                what = @"<span style=""white-space: nowrap; font-size: 10px; font-family: verdana, arial, sans-serif;""><img src=""" + ResourceDealer.GetResourceLink("spinner.gif", "TreeViewControl") + @""" style=""width: 11px; height: 11px; border: 0px; vertical-align: bottom;"">&nbsp;";
                ResourceManager rm = new ResourceManager(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType);
                what += rm.GetString("msgLoading");
                what += @"</span>";
            }
        } 
        #endregion

        /// <summary>
        /// Pre-rendering events
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPreRender(EventArgs e)
        {
            DataBindControl();
            base.OnPreRender(e);
        }

        #region Create the child controls 
        /// <summary>
        /// This is called by the page lifecycle.  It's where we actually create our controls.
        /// </summary>
        protected override void CreateChildControls()
        {
            using (CodeProfiler.StartProfiling(GetType().FullName, "CreateChildControls"))
            {
                base.CreateChildControls();

                // Add our hidden field to the collection of controls.
                xmlHiddenField.ID = TreeViewControl.ToXmlFieldName;
                this.Controls.Add(xmlHiddenField);

                callback.ID = "cb1";
                // The callback wrapper takes the control's width so the tree inside it has room to
                // show.
                callback.Width = Width; // Mainly to show the tree.

                #region Set up the ComponentArt TreeView
                _TreeView.EnableViewState = true;
                _TreeView.AccessKey = AccessKey;
                // Both images come from the control's embedded resources through ResourceDealer.
                // Leaf and parent nodes share the same folder icon.
                _TreeView.CollapseImageUrl = ResourceDealer.GetResourceLink("exp.gif", "TreeViewControl");
                _TreeView.ExpandImageUrl = ResourceDealer.GetResourceLink("col.gif", "TreeViewControl");
                _TreeView.LeafNodeImageUrl = ResourceDealer.GetResourceLink("folder.gif", "TreeViewControl");
                _TreeView.ParentNodeImageUrl = ResourceDealer.GetResourceLink("folder.gif", "TreeViewControl");

                _TreeView.NodeLabelPadding = 1;
                _TreeView.NodeIndent = 17;
                _TreeView.ExpandCollapseImageHeight = 15;
                _TreeView.ExpandCollapseImageWidth = 17;
                _TreeView.DefaultImageHeight = 18;
                _TreeView.DefaultImageWidth = 18;
                _TreeView.KeyboardEnabled = true;
                // Width is copied from the designer value here. A skin set later can still
                // override it.
                _TreeView.Width = Width; // Laregely because this gets set in the Visual Studio designer.  Let a skin override.

                _TreeView.DropRootEnabled = false;
                _TreeView.MultipleSelectEnabled = false;
                _TreeView.CollapseNodeOnSelect = false;
                _TreeView.AutoScroll = true;

                //Set appropriate css classes on tree control
                _TreeView.CssClass = "TreeView";
                _TreeView.NodeEditCssClass = "NodeEdit";
                _TreeView.SelectedNodeCssClass = "SelectedTreeNode";
                _TreeView.DropChildCssClass = "DropTargetNode";
                _TreeView.MultipleSelectedNodeCssClass = "SelectedTreeNode";
                _TreeView.HoverNodeCssClass = "HoverTreeNode";
                _TreeView.NodeCssClass = "TreeNode";

                //move ID to here before databinding
                _TreeView.ID = ID + "_treeCtrl";

                //move setting and clearing  of treenodes to main render so we don't get duplicate trees in callback. 
                if (callback.Content == null) callback.Content = new CallBackContent();
                // The TreeView lives inside the main callback's content, so that callback
                // re-renders it in place rather than adding a second tree.
                callback.Content.Controls.Add(Tree);

                #endregion

                #region Set up the callbacks, including content callbacks
                callback.EnableViewState = true;
                // The move, rename and expand callbacks only return scripts, so they are hidden
                // and take no space on the page.
                moveCallback.Style.Add(HtmlTextWriterStyle.Display, "none");
                renameCallback.Style.Add(HtmlTextWriterStyle.Display, "none");
                moveCallback.ID = "mcb";
                renameCallback.ID = "rcb";

                this.Controls.Add(callback);
                this.Controls.Add(moveCallback);
                this.Controls.Add(renameCallback);

                // Each callback has its own handler: cb1 re-renders the tree, mcb moves, rcb
                // renames and ecb loads children. The client scripts rely on these fixed short IDs
                // through each callback's ClientID.
                callback.Callback += new CallBack.CallbackEventHandler(OnCallback);
                moveCallback.Callback += new CallBack.CallbackEventHandler(OnMoveCallback);
                renameCallback.Callback += new CallBack.CallbackEventHandler(OnRenameCallback);

                expandCallback = new CallBack();
                expandCallback.ID = "ecb";
                expandCallback.Style.Add(HtmlTextWriterStyle.Display, "none");
                this.Controls.Add(expandCallback);
                expandCallback.Callback += new CallBack.CallbackEventHandler(OnExpandCallback);
                #endregion
                // Setting this prevents EnsureChildControls, which many property accessors call,
                // from running creation a second time.
                this.ChildControlsCreated = true;
            }
            
        }
        #endregion
        #region Render the begining of the tag for updating the tree using .NET's QueryString
        /// <summary>
        /// Overriden to create tree update code.
        /// </summary>
        /// <param name="writer"></param>
        public override void RenderBeginTag(HtmlTextWriter writer)
        {
            // Only one move callback may be in flight at a time. A second drag arriving during a
            // move is retried every 100 ms until IsInMoveCallback is cleared. The function returns
            // false so the TreeView does not move the node itself; the server's moveNode script
            // does it after the provider accepts.
            string treeFuncs = @"
				<script type='text/javascript'>
				function {0}_TreeNodeMove(treeNode, parentTreeNode)
				{{
					if(!{0}.IsInMoveCallback){{
						{0}.IsInMoveCallback = true;
						{1}.callback(treeNode.ID, parentTreeNode.ID);
					}}else{{
						setTimeout(function(){{{0}_TreeNodeMove(treeNode, parentTreeNode);}}, 100);
					}}
					return false;
				}}
				</script>
			";
            // Placeholder {0} is the control's client object and {1} is the move callback. The
            // literal braces in the script are doubled so string.Format leaves them alone.
            string realTreeFuncs = string.Format(treeFuncs, this.ClientID, moveCallback.ClientID);
            writer.WriteLine(realTreeFuncs);

            StringBuilder renameFunc = new StringBuilder();
            renameFunc.Append(@"<script type='text/javascript'>
function " + this.ClientID + "_TreeNodeRename(treeNode, newName)\r\n{\r\n" 
    + renameCallback.ClientID + ".callback(treeNode.ID, newName);\r\nreturn false;}\r\n</script>\r\n");
                              
            writer.Write(renameFunc.ToString());

            StringBuilder expandFunc = new StringBuilder();
            // A node still carrying a ContentCallbackUrl has not been loaded yet. The URL is
            // cleared before the callback, so later expansions of the same node do not fetch its
            // children again. Returning true lets normal expansion proceed for nodes that are
            // already loaded.
            expandFunc.Append(@"<script type='text/javascript'>
function " + this.ClientID + @"_TreeNodeExpand(treeNode){
	if(treeNode.ContentCallbackUrl){
		treeNode.set_contentCallbackUrl("""");
		treeNode.set_expanded(true);
		" + expandCallback.ClientID + @".callback(treeNode.ID);
		return false;	}
	return true;}
</script>
");

            writer.Write(expandFunc.ToString());

            // These handler names must match the functions written above, which are named after
            // ClientID.
            _TreeView.ClientSideOnNodeMove = this.ClientID + "_TreeNodeMove";
            _TreeView.ClientSideOnNodeRename = this.ClientID + "_TreeNodeRename";
            _TreeView.ClientSideOnNodeExpand = this.ClientID + "_TreeNodeExpand";
            _TreeView.ClientSideOnNodeSelect = _ClientSideOnNodeSelect;

            // The context menu handler name is fixed. The page's own handler is passed separately
            // through QWCClientSideOnContextMenu below.
            _TreeView.OnContextMenu = "getContextMenu";

            ScriptManager.ClientObjects.AddControl("tree", _TreeView, ScriptManager.ClientObject.ServerControlType.ClientObject);
            ScriptManager.ClientObjects.AddControl("callback", callback, ScriptManager.ClientObject.ServerControlType.ClientObject);

            // The selected GUID is written as a quoted string literal into the client object.
            ScriptManager.ClientObjects.ModifyClientObject("SelectedGuid", "\"" + this.SelectedGuid.ToString() + "\"");

            if (_ClientSideOnContextMenu != null && _ClientSideOnContextMenu.Length > 0)
            {
                ScriptManager.ClientObjects.ExecuteScript("#thisObj.tree.QWCClientSideOnContextMenu = '" + _ClientSideOnContextMenu + "'");
            }

            //Setup the hidden field!!
            if (!_TreeView.EnableViewState)
            {
                Page.ClientScript.RegisterHiddenField(string.Format("{0}_SelectedNode", _TreeView.ID), "");
                Page.ClientScript.RegisterHiddenField(string.Format("{0}_EditEvents", _TreeView.ID), "");
                Page.ClientScript.RegisterHiddenField(string.Format("{0}_MoveEvents", _TreeView.ID), "");
            }

            //Replace the ID for the div
            ID = ID + "_dom";
            base.RenderBeginTag(writer);
            // This must run after base.RenderBeginTag. Swapping the order would render the tag
            // without the "_dom" suffix.
            ID = ID.Replace("_dom", "");
        } 
        #endregion
        #region Handle data binding of the control
        /// <summary>
        /// Calls BindControl to attach a data source to this control.
        /// </summary>
        public void DataBindControl()
        {
            // Nodes are built only on a first request that is not this control's own callback, or
            // when NeedsRebind forces it. On ordinary postbacks the tree is rebuilt from view
            // state. Building again here would add every node a second time.
            if ((!Page.IsPostBack && !(callback.IsCallback && callback.CausedCallback)) || NeedsRebind)
            {
                // BindTreeControl only appends nodes and never clears them. Callers that set
                // NeedsRebind on a postback get the provider's nodes added to whatever view state
                // already restored.
                BindTreeControl();
            }
        }

        /// <summary>
        /// Binds data to the tree control using the parameters initialized with this control.  This is
        /// the code that actually handles the nuts and bolts of rendering the tree's content when
        /// not in a callback scenario.
        /// </summary>
        public void BindTreeControl()
        {
            using (CodeProfiler.StartProfiling(GetType().FullName, "BindTreeControl"))
            {
                if (DataProvider != null)
                {
                    IList<ITreeViewNode> nodes = new List<ITreeViewNode>();

                    if (EnableAjaxNodeLoading)
                    {
                        using (CodeProfiler.StartProfiling(GetType().FullName, "GetTreeNodes"))
                        {
                            // A depth of 1 fetches only the top level for demand loading.
                            // int.MaxValue asks the provider for the whole tree in one request.
                            nodes = DataProvider.GetTreeNodes(1);
                        }
                    }
                    else
                    {
                        using (CodeProfiler.StartProfiling(GetType().FullName, "GetTreeNodes"))
                        {
                            nodes = DataProvider.GetTreeNodes(int.MaxValue);
                        }
                    }
                    
                    foreach (ITreeViewNode node in nodes)
                    {
                        AddNode(node, _TreeView);
                    }
                }
            }
        } 
        #endregion
        private void AddNode(ITreeViewNode node, Object parent)
        {
            using (CodeProfiler.StartProfiling(GetType().FullName, "AddNode"))
            {
                ComponentArt.Web.UI.TreeViewNode treeViewNode = new ComponentArt.Web.UI.TreeViewNode();

                treeViewNode.Text = node.Text;
                treeViewNode.ID = node.Id;
                treeViewNode.ImageUrl = node.ImageUrl;
                treeViewNode.Selectable = node.Selectable;

                // Checked state is copied only from providers whose nodes implement
                // ICheckableTreeViewNode. Other nodes keep the default.
                if ((node as ICheckableTreeViewNode) != null)
                {
                    treeViewNode.Checked = ((ICheckableTreeViewNode) node).Checked;
                }

                if (EnableAjaxNodeLoading)
                {
                    // Any non-empty ContentCallbackUrl makes the client treat the node as
                    // expandable. The client expand handler clears this value and fetches children
                    // through expandCallback, so the page at this URL is never meant to be loaded.
                    treeViewNode.ContentCallbackUrl = "/Brareza/WebControls/NoFile.aspx";
                    // Nodes start collapsed in Ajax mode because their children have not been
                    // fetched. Starting them expanded would show an empty branch.
                    treeViewNode.Expanded = false;
                }
                else
                {
                    treeViewNode.Expanded = node.Expanded;
                }

                // ShowCheckBox is copied only when true, so a node keeps the TreeView default when
                // the provider says false.
                if( node.ShowCheckBox )
                {
                    treeViewNode.ShowCheckBox = node.ShowCheckBox;
                }

                // This is set on the shared TreeView for every node added, not per node. Setting
                // it once per bind would give the same result.
                if (ClientSideOnNodeCheckChange != string.Empty)
                {
                    // The handler name is wrapped in a ClientEvent so the TreeView calls that
                    // function when a checkbox changes.
                    this._TreeView.ClientEvents.NodeCheckChange = new ClientEvent(ClientSideOnNodeCheckChange);
                }

                // The root call passes the TreeView itself. Every recursive call passes the
                // ComponentArt node created one level up.
                if (parent is ComponentArt.Web.UI.TreeView)
                {
                    _TreeView.Nodes.Add(treeViewNode);
                }
                else
                {
                    ((ComponentArt.Web.UI.TreeViewNode) parent).Nodes.Add(treeViewNode);
                }

                // With several nodes marked Selected, SelectedNode ends up as the last one in
                // depth-first order. In multi-select mode each one is also flagged as multiply
                // selected.
                if (node.Selected)
                {
                    if ( _TreeView.MultipleSelectEnabled )
                    {
                        treeViewNode.IsMultipleSelected = true;
                    }

                    _TreeView.SelectedNode = treeViewNode;
                }

                foreach (ITreeViewNode childNode in node.ChildNodes)
                {
                    AddNode(childNode, treeViewNode);
                }
            }
        }

        /// <summary>
        /// Called when a callback is performed.
        /// </summary>
        private void OnCallback(object sender, CallBackEventArgs e)
        {
            // When a page has subscribed to Callback, that handler runs first. The tree is then
            // rebuilt and rendered on its own, without the client update script that follows.
            if (Event_Callback != null)
            {
                Event_Callback(sender, e);
                // The page handler runs before the rebind, so it can change provider state or set
                // up data that the rebuilt tree will show.
                BindTreeControl();
                this._TreeView.RenderControl(e.Output);
                return;
            }

            #region ---- render client updating code ----
            // The callback parameter is a semicolon-separated list. Both branches below read up to
            // index 2, so it must contain at least three parts or the lookup throws. In Ajax mode
            // an empty first part skips the client-side reselect.
            string[] keys = e.Parameter.Split(';');
            StringBuilder sbuilder = new StringBuilder();
            sbuilder.AppendLine(@"<script>");
            // The client object's tree reference is pointed at the freshly rendered TreeView,
            // because the callback output replaces the previous tree instance on the page.
            sbuilder.AppendLine(this.ClientID + ".tree = " + this._TreeView.ClientID + ";"); 

            if (!EnableAjaxNodeLoading)
            {
                // With all nodes loaded, the third key is a node ID that already exists in the
                // rendered tree, so it can be selected directly. In Ajax mode the node may not be
                // loaded yet, so all three keys go to a client helper instead.
                sbuilder.AppendLine(this.ClientID + ".tree.SelectNodeById('" + HttpUtility.JavaScriptStringEncode(keys[2]) + "');");
            }
            else
            {
                if (!String.IsNullOrEmpty(keys[0]))
                {
                    sbuilder.AppendLine(this.ClientID + ".selectAfterUpdateInAjaxLoadMode(\"" + HttpUtility.JavaScriptStringEncode(keys[0]) + "\",\"" + HttpUtility.JavaScriptStringEncode(keys[1]) + "\",\"" + HttpUtility.JavaScriptStringEncode(keys[2]) + "\");");
                }
            }


            sbuilder.AppendLine(this.ClientID + ".saveState();");

            sbuilder.AppendLine(@"</script>");
            #endregion
            using (CodeProfiler.StartProfiling(GetType().FullName, "BindTreeControl In Callback"))
            {
                if (DataProvider != null)
                {
                    IList<ITreeViewNode> nodes = new List<ITreeViewNode>();

                    using (CodeProfiler.StartProfiling(GetType().FullName, "GetTreeNodes"))
                    {
                        if (EnableAjaxNodeLoading)
                        {
                            nodes = DataProvider.GetTreeNodes(1);
                        }
                        else
                        {
                            nodes = DataProvider.GetTreeNodes(int.MaxValue);
                        }
                    }


                    foreach (ITreeViewNode node in nodes)
                    {
                        AddNode(node, _TreeView);
                    }
                }
            }
            // The tree markup is written before the script. The script refers to the tree's client
            // object, so it must come after it in the output.
            this._TreeView.RenderControl(e.Output);
            e.Output.Write(sbuilder.ToString());
        }
        private void OnMoveCallback(object sender, CallBackEventArgs e)
        {
            string returnData = string.Empty;
            returnData += @"<script type='text/javascript'>";

            string cannotMove = string.Empty;

            using (CodeProfiler.StartProfiling(GetType().FullName, "CanMoveTreeNode"))
            {
                 // An empty string from CanMoveTreeNode means the move is allowed. Any other text
                 // is the reason it was refused, and it is passed on to the page's move handler.
                 cannotMove = DataProvider.CanMoveTreeNode(e.Parameters[0], e.Parameters[1]);
            }

            if (cannotMove == string.Empty)
            {
                using (CodeProfiler.StartProfiling(GetType().FullName, "MoveTreeNode"))
                {
                    DataProvider.MoveTreeNode(e.Parameters[0], e.Parameters[1]);
                }
                returnData += this.ClientID + ".moveNode('" + HttpUtility.JavaScriptStringEncode(e.Parameters[0]) + "', '" + HttpUtility.JavaScriptStringEncode(e.Parameters[1]) + "');";
            }
            // endMoveNode runs whether the move succeeded or not, so the client always releases
            // its pending-move state.
            returnData += this.ClientID + ".endMoveNode();";
            if (!string.IsNullOrEmpty(this.ClientSideOnNodeMove))
            {
                // The page handler receives the node ID, the new parent ID, a success flag and the
                // refusal reason, which is empty on success.
                returnData += this.ClientSideOnNodeMove + "(\"" + HttpUtility.JavaScriptStringEncode(e.Parameters[0]) + "\", \"" + HttpUtility.JavaScriptStringEncode(e.Parameters[1]) + "\", " + (cannotMove == string.Empty? "true" : "false") + ", \"" + HttpUtility.JavaScriptStringEncode(cannotMove) + "\");";
            }
            returnData += this.ClientID + ".saveState();";
            returnData += "</script>";
            e.Output.Write(returnData);
        }
        private void OnRenameCallback(object sender, CallBackEventArgs e)
        {
            string returnData = string.Empty;
            returnData += @"<script type='text/javascript'>";

            string cannotRename = string.Empty;

            using (CodeProfiler.StartProfiling(GetType().FullName, "CanRenameTreeNode"))
            {
                // CanRenameTreeNode follows the same rule as the move check: an empty string
                // allows the rename, and any other text is shown in an alert.
                cannotRename = DataProvider.CanRenameTreeNode(e.Parameters[0], e.Parameters[1]);
            }


            if (cannotRename != string.Empty)
            {
                returnData += "alert('" + HttpUtility.JavaScriptStringEncode(cannotRename) + "');";
            }
            else
            {
                using (CodeProfiler.StartProfiling(GetType().FullName, "RenameTreeNode"))
                {
                    DataProvider.RenameTreeNode(e.Parameters[0], e.Parameters[1]);
                }
                // The client node text is updated only after the provider has renamed it, so a
                // refused rename leaves the old text on screen.
                returnData += _TreeView.ClientID + ".findNodeById('" + HttpUtility.JavaScriptStringEncode(e.Parameters[0]) + "').set_text('" + HttpUtility.JavaScriptStringEncode(e.Parameters[1]) + "');";
            }
            returnData += this.ClientID + ".saveState();";
            //Added ability to have ClientSideFunction fire on rename
            if (!string.IsNullOrEmpty(this.ClientSideOnNodeRename))
            {
                // The page rename handler runs whether or not the rename was allowed.
                returnData += this.ClientSideOnNodeRename + "(\"" + HttpUtility.JavaScriptStringEncode(e.Parameters[0]) + "\", \"" + HttpUtility.JavaScriptStringEncode(e.Parameters[1]) + "\");";
            }
            returnData += "</script>";            
            e.Output.Write(returnData);
        }
        private void OnExpandCallback(object sender, CallBackEventArgs e)
        {
            string returnData = string.Empty;
            returnData += "<script type='text/javascript'>";

            ITreeViewNode node;
            using (CodeProfiler.StartProfiling(GetType().FullName, "GetTreeNode"))
            {
                // Depth 1 returns the node with its direct children only. Each child becomes a new
                // demand-loaded node on the client when added through addNode.
                node = DataProvider.GetTreeNode(e.Parameters[0], 1);
            }
            // No children means only the saveState script is written. The node then stays expanded
            // and empty on the client, because the client expand handler already cleared its
            // callback URL.
            if (node.ChildNodes.Count == 0)
            {
                e.Output.Write(string.Empty);
            }
            else
            {
                // Adding all children between beginUpdate and endUpdate lets the client tree
                // redraw once per expansion rather than once per child.
                returnData += this.ClientID + ".tree.beginUpdate();";
                foreach(ITreeViewNode childnode in node.ChildNodes)
                {
                    // Every value placed inside quotes is JavaScript-encoded, so text containing
                    // quotes or line breaks cannot break the generated script. The fifth argument
                    // is always false, and the last is an unquoted boolean literal.
                    returnData += string.Format("{0}.addNode('{1}','{2}','{3}','{4}','{5}',{6});", this.ClientID, HttpUtility.JavaScriptStringEncode(childnode.Id), HttpUtility.JavaScriptStringEncode(e.Parameters[0]), HttpUtility.JavaScriptStringEncode(childnode.Text), HttpUtility.JavaScriptStringEncode(childnode.ImageUrl), "false", childnode.ShowCheckBox ? "true" : "false");
                }
                returnData += this.ClientID + ".tree.endUpdate();";
            }
            returnData += this.ClientID + ".saveState();";
            returnData += "</script>";
            e.Output.Write(returnData);
        }
    }
}
