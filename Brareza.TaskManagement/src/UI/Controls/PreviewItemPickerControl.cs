/*
 * Builds a two-pane item picker. The left pane holds an optional search box, a hidden spinner and
 * a callback-driven item tree. The right pane holds an iframe preview, a help message and a hidden
 * input that carries the selected item guid. Tree filter settings pass straight through to the
 * inner tree. CreateChildControls builds the layout, OnLoad turns on multi-select when requested,
 * and OnPreRender wires the search box events and may preload the preview. OnPreRender also emits
 * client script that selects a node once the tree loads, loads the preview through the callback
 * page on each later click, and filters the tree by search text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Resources;
using System.Runtime.InteropServices;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Brareza.Common;
using Brareza.DotNetLib;
using Brareza.DotNetLib.UI.WebControls;
using Brareza.NS.ItemManagement;
using Brareza.NS.Utilities;
using Brareza.TaskManagement.Common;
using Brareza.TaskManagement.UI.XmlCallback;

namespace Brareza.TaskManagement.UI.Controls
{
    [Guid( "c07c5813-0c37-4fe5-8757-e9a1da1bea32" )]
    public class PreviewItemPickerControl : SimpleVerticalSplitter
    {
        #region Constants of the class

        /// <summary>
        /// Supplies the default search prompt and the help HTML shown in the right pane.
        /// </summary>
        private static readonly BrarezaResourceManager _rm = BrarezaResourceManager.GetResourceManager( typeof( PreviewItemPickerControl ) );

        #endregion

        #region Fields of the class

        /// <summary>
        /// Default prompt shown in the empty search box; comparing the box text against it tells
        /// the prompt apart from real search text, both here and in the emitted script.
        /// </summary>
        private string _sSearchText;

        private Panel _lp = new Panel( );
		private BrarezaCallbackItemTree _tree = new BrarezaCallbackItemTree( );
        private Panel _rp = new Panel();
        private HtmlIframe _inlineFrame = new HtmlIframe( );
        private HtmlGenericControl _divHelp = new HtmlGenericControl( "div" );
        private HtmlGenericControl _divSearch = new HtmlGenericControl( "div" );
        private HtmlGenericControl _divTree = new HtmlGenericControl( "div" );
        private TextBox _txtSearch = new TextBox( );
        private HtmlGenericControl _divSearching = new HtmlGenericControl( "div" );
        /// <summary>
        /// Round-trips the selected item guid: SelectedItemGuid reads and writes it on the server,
        /// and the tree-loaded script reads it to choose which node to select.
        /// </summary>
        private HiddenInputCtrl _inputSelectedItem = new HiddenInputCtrl( );

        /// <summary>
        /// Queried by the client script with function=getItemBaseUrl and the clicked node's value;
        /// the response plus '&amp;Preview=true' becomes the iframe source.
        /// </summary>
        private string _itemCallbackUrl = "/Brareza/TaskManagement/PreviewItemPickerHelper.aspx";

        /// <summary>
        /// The tree-loaded script removes this item's node from the tree so it cannot be picked;
        /// with the empty value the removal is skipped.
        /// </summary>
        private NSItemGuid _itemGuid = NSItemGuid.EmptyItem;
        #endregion

		#region Properties of the class
		/// <summary>
		/// Gets or sets the collection of permissions required to select an item.
		/// </summary>
		/// <value>An array of the required permissions.</value>
		public Guid[] RequiredPermissions
		{
			get
			{
				return _tree.RequiredPermissions;
			}
			set
			{
				_tree.RequiredPermissions = value;
			}
		}

        /// <summary>
        /// Gets or sets an interface that returns ( deeper levels will be excluded, 
        /// folders will be included ) items must implement in order to be listed.
        /// </summary>
        /// <value>An IGuid.</value>
        public NSInterfaceGuid ExcludeInterface
        {
            get
            {
                return _tree.ExcludeInterface;
            }
            set
            {
                _tree.ExcludeInterface = value;
            }
        }

        /// <summary>
        /// Gets or sets an interface that returns ( items will always be included, 
        /// folders will be included ) items must implement in order to be listed.
        /// </summary>
        /// <value>An IGuid.</value>
        public NSInterfaceGuid IncludeInterface
        {
            get
            {
                return _tree.IncludeInterface;
            }
            set
            {
                _tree.IncludeInterface = value;
            }
        }

		/// <summary>
		/// Gets or sets the item to list the folder for.
		/// </summary>
		/// <value> A list of TreeAndItemPair objects.</value>
        public List<TreeAndItemPair> RootFolders
        {
            get
            {
                return _tree.RootFolders;
            }
            set
            {
                _tree.RootFolders = value;
            }
        }

        /// <summary>
        /// Gets or sets the class guid items must be in order to be listed.
        /// </summary>
        /// <value>An IGuid.</value>
        public NSClassGuid BaseClassGuid
        {
            get
            {
                return _tree.BaseClassGuid;
            }
            set
            {
                _tree.BaseClassGuid = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating if the root item will be shown.
        /// </summary>
        /// <value><c>true</c> to show the root item; otherwise <c>false</c>.</value>
        public bool ShowRootItem
        {
            get
            {
                return _tree.ShowRootItem;
            }
            set
            {
                _tree.ShowRootItem = value;
            }
        }

        /// <summary>
        /// Read in OnLoad, so it must be set before the load phase to take effect.
        /// </summary>
        public bool MultiselectAllowed { get; set; }
        /// <summary>
        /// Read in OnPreRender; when false the search div is hidden and the tree div gets the
        /// TreeOnly class.
        /// </summary>
        public bool ShowSearch { get; set; }
        #endregion

        public PreviewItemPickerControl( ) : base( )
        {
            // Width of the left tree pane, handed to the splitter base class.
            SplitterPosition = 225;

            // Falls back to the literal 'Search' when the resource lookup returns null; the box
            // starts out showing this prompt with the DefaultSearch style.
            _sSearchText = _rm.GetString( "strSearch" ) ?? "Search";
            _txtSearch.Text = _sSearchText;
            _txtSearch.CssClass = "DefaultSearch";
        }

        #region Implementation methods

        protected override void CreateChildControls( )
        {
            // The base splitter must build its sections first, because LeftSection and
            // RightSection are filled below.
            base.CreateChildControls( );

            _lp.ID = "m_lp";
            LeftSection.Controls.Add( _lp );
            _lp.CssClass = "BrarezaFullSizeAbsoluteDiv";
            _lp.Style[ "border-right" ] = "solid 1px black";
            // The '#'-prefixed CSS expression is read only by older Internet Explorer, where it
            // sizes the pane one pixel narrower than its parent to leave room for the right
            // border.
            _lp.Style[ "#width" ] = "expression(eval(this.parentElement.clientWidth-1))";

			_divSearch.ID = "m_divSearch";
			_divSearch.Attributes.Add( "class", "Search" );
			_lp.Controls.Add( _divSearch );

			_txtSearch.ID = "m_txtSearch";
            _txtSearch.Attributes.Add("style", "margin-right:10px;");
			_divSearch.Controls.Add( _txtSearch );

			_divTree.ID = "m_divTree";
			_lp.Controls.Add( _divTree );

			_divSearching.ID = "m_divSearching";
			_divSearching.Attributes.Add( "class", "Searching" );
			// Hidden until a search starts; the client search function shows it and doSearch hides
			// it again.
			_divSearching.Style[ HtmlTextWriterStyle.Display ] = "none";
        	_lp.Controls.Add( _divSearching );

			HtmlImage imgSearching = new HtmlImage();
			imgSearching.Src = "/brareza/ns/images/spinner.gif";
        	imgSearching.Attributes.Add( "class", "Searching" );
			_divSearching.Controls.Add( imgSearching );

            _tree.ID = "m_tree";
			_divTree.Controls.Add( _tree );

			_tree.InnerTree.Width = Unit.Percentage( 100 );
			_tree.InnerTree.Height = Unit.Percentage( 100 );
			// Selection stays on the client: choosing a node runs the NodeClick script instead of
			// posting back.
			_tree.InnerTree.AutoPostBackOnSelect = false;

			_rp.ID = "m_rp";
			RightSection.Controls.Add( _rp );
            _rp.CssClass = "BrarezaFullSizeAbsoluteDiv";

            _inlineFrame.ID = "m_i";
            _rp.Controls.Add( _inlineFrame );
            // A src of '#' marks the frame as empty; OnPreRender preloads a preview only while the
            // src is still '#'.
            _inlineFrame.Src = "#";
            _inlineFrame.Style.Add( "display", "block" );
            _inlineFrame.Style.Add( "position", "relative" );
            _inlineFrame.Style.Add( "left", "0px" );
            _inlineFrame.Style.Add( "right", "0px" );
            _inlineFrame.Style.Add( "top", "0px" );
            _inlineFrame.Style.Add( "bottom", "0px" );
            _inlineFrame.Style.Add( "overflow", "auto" );
            _inlineFrame.Style.Add( "padding", "0px" );
            _inlineFrame.Style.Add( "border", "0px" );
            _inlineFrame.Style.Add( "margin", "0px" );
            _inlineFrame.Style.Add( "width", "100%" );
            _inlineFrame.Style.Add( "height", "100%" );
            _inlineFrame.Style.Add( "#width", "expression(eval(parentElement.clientWidth))" );
            _inlineFrame.Style.Add( "#height", "expression(eval(parentElement.clientHeight)" );

            _divHelp.ID = "m_divHelp";
            _rp.Controls.Add( _divHelp );
            // showJobsAndTasksFolder toggles this div against the frame: help is shown while
            // initialLoad is true, and the frame is shown otherwise.
            _divHelp.InnerHtml = _rm.GetString( "helpText" );
			_divHelp.Style.Add( "text-align", "center" );
			_divHelp.Style.Add( "padding-top", "25px" );

            _inputSelectedItem.ID = "m_isi";
            // Placed in the right pane so its client ID can be passed to the tree-loaded script.
            _rp.Controls.Add( _inputSelectedItem );
        }

        protected override void OnPreRender( EventArgs e )
        {
            base.OnPreRender( e );

			// Handler names are prefixed with ClientID and match the functions emitted in the
			// script below.
			_txtSearch.Attributes.Add( "onkeyup", ClientID + "_OnKeyUp();" );
			_txtSearch.Attributes.Add( "onmouseup", ClientID + "_OnMouseUp();" );
			// Swallows Enter (key code 13), so typing in the search box never submits the form.
			_txtSearch.Attributes.Add( "onkeypress", "if(getKeyCode(event) == 13) return false;" );
			_txtSearch.Attributes.Add( "onfocus", ClientID + "_OnFocus();" );
			_txtSearch.Attributes.Add( "onblur", ClientID + "_OnBlur();" );
			// A posted-back box that still holds the prompt keeps the DefaultSearch style; any
			// other text gets the normal Search style.
			_txtSearch.CssClass = ( _txtSearch.Text == _sSearchText ? "DefaultSearch" : "Search" );

			if ( ShowSearch )
			{
				_divTree.Attributes.Add( "class", "TreeBelowSearch" );
			}
			else
			{
				_divTree.Attributes.Add( "class", "TreeOnly" );
				_divSearch.Style[ HtmlTextWriterStyle.Display ] = "none";
			}

			IItemPresentation itemPresentation;
			// Preloads the preview only when the frame is still empty, a selection exists and the
			// item resolves; for example, an empty SelectedItemGuid skips this and leaves the
			// frame at '#'. The item URL is extended with fixed tab, console and tree guids and
			// Preview=true.
			if ( _inlineFrame.Src == "#" && !( (BrarezaGuid)SelectedItemGuid ).IsEmpty( ) &&
				 Item.TryGetItem( ( (BrarezaGuid)SelectedItemGuid ).SafeGuid( ), out itemPresentation ) )
			{
				_inlineFrame.Src = String.Format( "{0}&TabGuid=95fb00ce-06d1-4830-9bed-98458cfcdf77&ConsoleGuid=1b22db4e-a898-443f-9b99-855b1653d3f5&TreeGuid=a57fb0e9-0676-4e00-929a-6bb37dc1f888&Preview=true", itemPresentation.GetUrl( new System.Collections.Hashtable( ) ) );
			}

            // set up the script we need to load this control
            _tree.ClientSideOnNodeSelect = String.Format( "{0}NodeClick", ClientID );
            // The tree calls back the NodeClick and TreeLoaded functions emitted below, both named
            // from ClientID.
            _tree.ClientSideOnTreeLoaded = String.Format( "{0}TreeLoaded", ClientID );

            // Collects one startup script; it passes through String.Format, so literal JavaScript
            // braces are doubled. After the tree loads, the script removes the ItemGuid node and
            // selects the guid from the hidden input, or else the first node. It then calls
            // expandLessThan(3) and renders. On each later click it asks the callback page for the
            // item's base URL and points the frame there. GetSelected returns a comma-joined list
            // of values when multiple nodes are selected, else the single selected value, else
            // null.
            StringWriter script = new StringWriter( );
            // Each key-up except Tab (code 9) shows the spinner and restarts a 1000 ms timer; a
            // timer that fires while a search runs stores its text for the running loop to pick
            // up. Matching is a case-insensitive substring test of the trimmed query against leaf
            // text. A folder stays visible only when some descendant is visible, and an empty
            // query shows every leaf. Before filtering, folders holding matching leaves in the XML
            // are expanded outermost first, so each parent is expanded before its child.
            script.WriteLine( @"<script type=""text/javascript"">" );
            // Arguments in order: {0} ClientID, {1} frame, {2} callback URL, {3} inner tree, {4}
            // item tree, {5} hidden selection input, {6} initialLoad, {7} help div, {8} right
            // panel, {9} ItemGuid, {10} search box, {11} JS-escaped prompt, {12} spinner div.
            // initialLoad is true only when RootFolders[0] has one fixed guid and no item is
            // selected, so RootFolders must hold an entry here. While initialLoad is true, the
            // first NodeClick only clears the flag and the help text stays visible.
            script.WriteLine( @"
var initialLoad = {6};

function showJobsAndTasksFolder()
{{
	if(initialLoad)
	{{
		document.getElementById( '{1}' ).style.display = 'none';
		document.getElementById( '{7}' ).style.display = 'block';
	}}
	else
	{{
		document.getElementById( '{1}' ).style.display = 'block';
		document.getElementById( '{7}' ).style.display = 'none';
	}}
}}

showJobsAndTasksFolder();

function {0}NodeClick( node )
{{
	var frm = document.getElementById( '{1}' );

	if(!initialLoad)
	{{
		// build the url to get the data for the item
		var url = '{2}' + '?function=getItemBaseUrl&itemGuid=' + node.Value;
		var result = getResponseXmlString( url );
		// change the right-hand frame source
		frm.src = result + '&Preview=true';

		showJobsAndTasksFolder();
	}}
	else
	{{
		initialLoad = false;
	}}
}}
function {0}TreeLoaded()
{{
	var tree = window.{3};
	var treeVar = g_{4}_tree;
	var selectedItemInput = document.getElementById( '{5}' );
					
	// make sure we have something in the tree
	if( 0 != tree.Nodes().length )
	{{
        //Remove the parent Job/Task for which this screen is opening. User should not be able to select the same Job/Task 
        // as it will create recurrance relationship which will end up with infinite loop
        var treeItemGuid = '{9}';
        if(treeItemGuid != null && treeItemGuid != '00000000-0000-0000-0000-000000000000')
        {{
            var item = treeVar.recurseSelectTreeItem( treeVar.m_tree, '{9}' );
            if(item != null) {{item.Remove();}}
        }}

		var guidToSelect = selectedItemInput.value;
		if( null == guidToSelect || 0 == guidToSelect.length )
			guidToSelect = tree.Nodes()[ 0 ].Value;

		// select the item in the tree
		treeVar.selectTreeItem( guidToSelect );
		// expand as necessary
		treeVar.expandLessThan( 3 );
		// render the tree
		treeVar.render();
	}}
}}
function {0}GetSelected()
{{
	var tree = window.{3};
	var selectedItemGuid = null;
					
	if (tree.MultipleSelectedNodes)
	{{
		var arIds = [];
		var x = tree.MultipleSelectedNodes;
		for (var i = 0; i < tree.MultipleSelectedNodes.length; i++)
		{{
			arIds.push(tree.MultipleSelectedNodes[i].Value);
		}}
		selectedItemGuid = arIds.join(',');
	}}
	else
	{{
		if( null != tree.SelectedNode )
			selectedItemGuid = tree.SelectedNode.Value;
	}}


	return selectedItemGuid;
}}
function setProperFrameHeight()
{{
    document.getElementById( '{1}' ).style.height=document.getElementById( '{8}' ).offsetHeight;
	document.getElementById( '{1}' ).style.width=document.getElementById( '{8}' ).offsetWidth;
}}  

setProperFrameHeight();  

var {0}_SearchBox = document.getElementById('{10}');
var {0}_DefaultSearchText = '{11}';
var {0}_searchTimer = null;
var {0}_isSearching = false;
var {0}_queuedSearch = null;
	
function {0}_OnKeyUp()
{{
	if (getKeyCode(event) != 9)
		{0}_search();
}}
				
function {0}_OnMouseUp()
{{
	if ({0}_SearchBox.value == '')
	{{
		return;
	}}

	//Clear button in inputs does not produce events, so we'll use hack with onmouseup
	setTimeout(function()
	{{
		var sNewValue = {0}_SearchBox.value;
		if (sNewValue == '')
		{{
			{0}_search();
		}}
	}}, 10);
}}
				
function {0}_OnFocus()
{{
	if ({0}_SearchBox.value == {0}_DefaultSearchText)
	{{
		{0}_SearchBox.value = '';
		{0}_SearchBox.className = 'Search';
	}}
}}

function {0}_OnBlur()
{{
	if ({0}_SearchBox.value == '')
	{{
		{0}_SearchBox.value = {0}_DefaultSearchText;
		{0}_SearchBox.className = 'DefaultSearch';
	}}
}}

function {0}_search()
{{
	var divSearching = document.getElementById('{12}');
	divSearching.style.display = '';

	var text = {0}_SearchBox.value.trim().toLowerCase();
		
	//we're starting another search so clear the timeout on the previous one if it exists.
	clearTimeout({0}_searchTimer);

	var setTimeOutFunc = function ()
	{{
		if ({0}_isSearching == false)
		{{
			{0}_isSearching = true;
				
			// do search here
			{0}_doSearch(text);
			while ({0}_queuedSearch != null && {0}_queuedSearch != text)
			{{
				text = {0}_queuedSearch;
				{0}_queuedSearch = null;
				{0}_doSearch(text);
			}}

			{0}_isSearching = false;
		}}
		else
		{{
			{0}_queuedSearch = text;
		}}
	}};
	{0}_searchTimer = setTimeout(setTimeOutFunc, 1000);
}}

function {0}_doSearch(text)
{{
	if (text != null && text != '')
		{0}_EnsureNodesExpanded(text);
	var arNodes = {3}.Nodes();
	{0}_doSubNodeSearch(arNodes, text);
	{3}.Render();
	var divSearching = document.getElementById('{12}');
	divSearching.style.display = 'none';
}}

function {0}_doSubNodeSearch(arNodes, text)
{{
	var nVisibleCount = 0;
	for (var i = 0; i < arNodes.length; i++)
	{{
		var arSubNodes = arNodes[i].Nodes();
		if (arSubNodes != null && arSubNodes.length > 0)
		{{
			var nSubVisibleCount = {0}_doSubNodeSearch(arSubNodes, text);
			arNodes[i].SetProperty('Visible', nSubVisibleCount > 0);
			if (nSubVisibleCount > 0)
			{{
				nVisibleCount++;
				if (text != null && text != '')
					arNodes[i].set_expanded(true);
			}}
		}}
		else
		{{
			if (text == null || text == '')
			{{
				if (!arNodes[i].Visible)
					arNodes[i].SetProperty('Visible', true);
				nVisibleCount++;
			}}
			else
			{{
				if (arNodes[i].Value != null && arNodes[i].Value != '')
				{{
					var sName = arNodes[i].Text.toLowerCase();
					var bVisible = sName.indexOf(text) >= 0;
					arNodes[i].SetProperty('Visible', bVisible);
					if (bVisible)
						nVisibleCount++;
				}}
			}}
		}}
	}}
		
	return nVisibleCount;
}}

function {0}_EnsureNodesExpanded(sSearchText)
{{
	if (g_{4}_tree.m_folders.itemCount > 0)
	{{
		var arFolderIds = [];

		// Find folders containing searched leafs
		var xmlRootNode = g_{4}_tree.m_folders.items[0].m_xmlNode.ownerDocument.documentElement;
		var lstLeafNodes = xmlRootNode.selectNodes(""//node[@isFolder='False']"");
		for (var i = 0; i < lstLeafNodes.length; i++)
		{{
			var node = lstLeafNodes[i];
			var sName = node.getAttribute('name').toLowerCase();
			var bMatch = sName.indexOf(sSearchText) >= 0;
			if (bMatch)
			{{
				var arPathIds = {0}_GetNodePath(node);
				for (var j = arPathIds.length - 1; j >= 0; j--)
				{{
					if (arFolderIds.indexOf(arPathIds[j]) < 0)
						arFolderIds.push(arPathIds[j]);
				}}
			}}
		}}

		// Expand foldres if necessary
		if (arFolderIds.length > 0)
		{{
			for (var k = 0; k < arFolderIds.length; k++)
			{{
				var id = arFolderIds[k];
				var entryToFind = new BrarezaItemTreeFolderEntry(id, null);
				var folder = g_{4}_tree.m_folders.find(entryToFind);
				if (folder != null)
				{{
					var treeNode = {3}.FindNodeByProperty('Value', id);
					if (treeNode != null)
					{{
						g_{4}_tree.m_folders.remove(entryToFind);
						g_{4}_tree.expandNode(treeNode, folder);
					}}
				}}
			}}
		}}
	}}
}}

function {0}_GetNodePath(node)
{{
	var arNodes = [];
	var parentFolderNode = node.parentNode.parentNode;
	while (parentFolderNode != null)
	{{
		if (parentFolderNode.nodeName != 'node')
			break;
		var id = parentFolderNode.getAttribute('itemGuid');
		arNodes.push(id);
		parentFolderNode = parentFolderNode.parentNode.parentNode;
	}}
	return arNodes;
}}

",
ClientID,
_inlineFrame.ClientID,
_itemCallbackUrl,
_tree.InnerTree.ClientID,
_tree.ClientID,
_inputSelectedItem.ClientID,
(BrarezaGuid)this.RootFolders[0].ItemGuid == new Guid("455ae0db-ec74-455b-b262-89421c96908d") && ((BrarezaGuid)this.SelectedItemGuid).IsEmpty() ? "true" : "false",
_divHelp.ClientID,
_rp.ClientID,
_itemGuid,
_txtSearch.ClientID,
Escaping.Escape(_sSearchText, EscapeFor.JsString),
_divSearching.ClientID
           );
            script.WriteLine( "</script>" );

            // Keyed by type and ClientID, so each picker instance registers its own script once
            // per page.
            Page.ClientScript.RegisterStartupScript( GetType( ), ClientID, script.ToString( ) );
            // The emitted script calls getKeyCode and getResponseXmlString, which it does not
            // define itself.
            Page.ClientScript.RegisterClientScriptInclude( "common.js", "/Brareza/TaskManagement/script/common.js?v=8.1.4511" );
            Page.ClientScript.RegisterClientScriptInclude( "XmlHttpHelpers.js", "/Brareza/TaskManagement/script/XmlHttpHelpers.js?v=8.1.4511" );
        }
  
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad( e );

            // Enables multi-select, which makes GetSelected return a comma-joined guid list.
            if ( MultiselectAllowed )
            {
                _tree.InnerTree.MultipleSelectEnabled = true;
                _tree.InnerTree.MultipleSelectedNodeCssClass = "SelectedTreeNode";
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Read in OnPreRender when the script is built, so a change made after that has no effect
        /// on the current render.
        /// </summary>
        protected virtual string ItemCallbackUrl
        {
            get { return _itemCallbackUrl; }
            set { _itemCallbackUrl = value; }
        }

        /// <summary>
        /// Gets or sets the guid of the item to display.
        /// </summary>
        public virtual NSItemGuid ItemGuid
        {
            get { return _itemGuid; }
            set { _itemGuid = value; }
        }

        /// <summary>
        /// Gets or sets the guid of the item selected in the tree.
        /// </summary>
        public virtual NSItemGuid SelectedItemGuid
        {
            get
            {
                // Child controls must exist before the hidden input is read; an empty input yields
                // NSItemGuid.EmptyItem instead of a parse.
                EnsureChildControls( );
                NSItemGuid result = NSItemGuid.EmptyItem;
                if ( !string.IsNullOrEmpty( _inputSelectedItem.Value ) )
                {
                    result = new NSItemGuid( _inputSelectedItem.Value );
                }
                return result;
            }
            set
            {
                EnsureChildControls( );
                // Stored as text so the tree-loaded script can select the node with this guid.
                _inputSelectedItem.Value = value.ToString( );
            }
        }
        /// <summary>
        /// Gets the name of the client-side function
        /// to get the item that was selected
        /// </summary>
        /// <value>A <see cref="string"/>.</value>
        public virtual string ClientSideGetSelectedItemFunction
        {
            get
            {
                // Without a Page the ClientID is not usable, so the property throws.
                if ( Page == null )
                {
                    throw new Exception( "This control must be added to the tree and have a valid client ID before this property can be used" );
                }

                // Names the emitted GetSelected function; for example, ClientID 'ctl00_picker'
                // gives 'ctl00_pickerGetSelected'.
                return string.Format( "{0}GetSelected", ClientID );
            }
        }
        #endregion
    }
}
