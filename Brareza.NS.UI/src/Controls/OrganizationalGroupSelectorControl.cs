/*
 * Composite control that shows a label and a dropdown containing a tree of organizational groups,
 * and keeps the chosen group's GUID in a hidden field. The tree gets its nodes from a scoped tree
 * provider. By default that provider disables the resource views folder and scope-set nodes.
 * OnPreRender can also disable read-only groups. Render writes a client script: when a node is
 * picked, the script puts its ID into the hidden field, shows its text in the dropdown and closes
 * it. On postback, Render rebinds the tree and reselects the node whose ID matches the hidden
 * field.
 */
using System;
using System.ComponentModel;
using System.Text;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web;
using ComponentArt.Web.UI;
using Brareza.NS.Utilities;
using Brareza.WebControls;
using Brareza.NS.StandardItems;
using Brareza.NS.StandardItems.Collection.Scoping;
using Brareza.NS.UI.DataProviders;
using Brareza.NS.ItemManagement;

namespace Brareza.NS.UI.Controls
{
	/// <summary>
	/// This control provides a dropdown displaying a treeview allocated with organizational groups.
	/// </summary>
	[ToolboxData("<{0}:OrganizationalGroupSelectorControl runat=server></{0}:OrganizationalGroupSelectorControl>")]
    [DefaultProperty("Text")]
    [System.Runtime.InteropServices.Guid("8FC0358D-AD8D-4211-BC1F-3332D11C5AB6")]
    public class  OrganizationalGroupSelectorControl : CompositeControl
    {

		/// <summary>
		/// Created on first use by the ResourceManager property.
		/// </summary>
		private BrarezaResourceManager _rm;
		private Label _label;
		private CustomDropDownControl _dropdown;
		private TreeViewControl _treeview;
		private HiddenField _hiddenField;
		private bool _disableReadOnlyOG;

		private BrarezaResourceManager ResourceManager
		{
			get
			{
        if (_rm == null)
        {
          // Called from this class's own getter, so ReflectedType is this control type and strings
          // are looked up under it.
          _rm = new BrarezaResourceManager( System.Reflection.MethodBase.GetCurrentMethod().ReflectedType );
        }
        return _rm;
			}
		}

    /// <summary>
    /// Gets/sets the label's text.
    /// </summary>
		[
			PersistenceMode( PersistenceMode.InnerDefaultProperty ),
			Bindable( false ),
			Category( "Appearance" ),
			Localizable( true )
		]
		public virtual string LabelText
		{
			get
			{
				// Every property calls EnsureChildControls first, so it can be read or set before
				// CreateChildControls has run without hitting null child fields.
				EnsureChildControls();
				return _label.Text;
			}
			set
			{
				EnsureChildControls();
				_label.Text = value;
			}
		}


    /// <summary>
    /// Gets/sets whether to show the label or not.
    /// </summary>
		[
			Bindable( false ),
			Category( "Appearance" ),
			PersistenceMode( PersistenceMode.InnerDefaultProperty )
		]
		public virtual bool ShowLabel
		{
			get
			{
				EnsureChildControls();
				return _label.Visible;
			}
			set
			{
				EnsureChildControls();
				_label.Visible = value;
			}
		}

    /// <summary>
    /// Gets/sets the control's data provider to bind to. 
    /// 
		/// If you just want a simple, system wide, typical default usage, do not explicitly set the DataProvider property,
		/// and simply use the control from within Organizational Group selector dropdowns.
		/// 
		/// If you want organizational group selection restricted for each user, set the dataprovider explicitly before the control prerenders.
    /// </summary>
		[
    Bindable(false),
    Category("Appearance"),
    PersistenceMode(PersistenceMode.InnerDefaultProperty)
    ]
		public virtual ITreeViewProvider DataProvider
		{
			get
			{
				EnsureChildControls();
				return _treeview.DataProvider;
			}
			set
			{
				EnsureChildControls();
				_treeview.DataProvider = value;
			}
		}

    /// <summary>
    /// Gets/sets the control's dropdown width.
    /// </summary>
		[
		Bindable( false ),
		Category( "Appearance" ),
		PersistenceMode( PersistenceMode.InnerDefaultProperty ),
		]
		public virtual Unit DropDownWidth
		{
			get
			{
				EnsureChildControls();
				return _dropdown.Width;
			}
			set
			{
				EnsureChildControls();
				_dropdown.Width = value;
			}
		}


    /// <summary>
    /// Gets/sets the control's dropdown max height (in pixels).
    /// </summary>
		[
		Bindable( false ),
		Category( "Appearance" ),
		PersistenceMode( PersistenceMode.InnerDefaultProperty )
		]
		public virtual int DropDownMaxHeight
		{
			get
			{
				EnsureChildControls();
				return _dropdown.DropDownMaxHeight;
			}
			set
			{
				EnsureChildControls();
				_dropdown.DropDownMaxHeight = value;
			}
		}

    /// <summary>
    /// Gets/sets the label's css class.
    /// </summary>
		[
		Category( "Appearance" ),
		Bindable( false ),
		PersistenceMode( PersistenceMode.InnerDefaultProperty )
		]
		public virtual string LabelCssClass
		{
			get
			{
				EnsureChildControls();
				return _label.CssClass;
			}
			set
			{
				EnsureChildControls();
				_label.CssClass = value;
			}
		}

    /// <summary>
    /// Gets/sets the selected guid
    /// Returns Guid.Empty if no node is yet selected; setting Guid.Empty leaves the selection unchanged.
    /// </summary>
		[
		Bindable( false ),
		Category( "Appearance" ),
		PersistenceMode( PersistenceMode.InnerDefaultProperty )
		]
		public virtual Guid SelectedGuid
		{
			get
			{
				EnsureChildControls();
				// An empty hidden field returns Guid.Empty. Any other value is parsed by the Guid
				// constructor, which throws FormatException on text that is not a GUID.
				return _hiddenField.Value == string.Empty ? Guid.Empty : new Guid( _hiddenField.Value );
			}
			set
			{
				EnsureChildControls();
				if ( value == Guid.Empty )
					return;
				// Stored in lower case, the same form the client script and SetSelectedNode work
				// with.
				_hiddenField.Value = value.ToString().ToLower();
			}
		}

		/// <summary>
		/// Name of a client function to call after a node is selected; empty means no extra call is
		/// written.
		/// </summary>
		private string _clientSideOnNodeSelected = string.Empty;

    /// <summary>
    /// Gets/sets a function name to execute when a node is selected
    /// ie. OrganizationalGroupSelectorControl1 or "OrganizationalGroupSelectorControl1_nodeSelected"
    /// </summary>
		[
		Bindable( true ),
		PersistenceMode( PersistenceMode.InnerDefaultProperty ),
		Category( "Appearance" ),
		]
		public virtual string ClientSideOnNodeSelected
		{
			get
			{
				EnsureChildControls();
				return _clientSideOnNodeSelected;
			}
			set
			{
				EnsureChildControls();
				_clientSideOnNodeSelected = value;
			}
		}

    /// <summary>
    /// Gets/sets whether read-only Organizational groups are disabled
    /// </summary>
		[
		Category( "Appearance" ),
		Bindable( true ),
		PersistenceMode( PersistenceMode.InnerDefaultProperty )
		]
		public virtual bool DisableReadOnlyOG
		{
			get
			{
				EnsureChildControls();
				return _disableReadOnlyOG;
			}
			set
			{
				EnsureChildControls();
				_disableReadOnlyOG = value;
			}
		}

    #region Protected Methods

    protected override void OnPreRender( EventArgs e )
    {
      // The DataProvider is cast to NSScopedTreeViewProvider, so if a caller assigned a provider
      // of another type, the cast throws InvalidCastException. Besides the fixed class GUID, every
      // item carrying the ReadOnly attribute is disabled.
      if ( DisableReadOnlyOG )
      {
        ( ( NSScopedTreeViewProvider ) ( _treeview.DataProvider ) ).DisableByClassGuid.Add( new Guid( "BA71450C-9CD5-4FC5-9A3F-42512DC8FFD0" ) );
        ( ( NSScopedTreeViewProvider ) ( _treeview.DataProvider ) ).DisableByItemAttributes = ItemAttributes.ReadOnly;
      }

      base.OnPreRender( e );
    }

    protected override void CreateChildControls()
    {

      // Clearing first keeps a second creation pass from adding duplicate children.
      Controls.Clear();
			
			// Each instance gets its own default provider. Setting DataProvider afterwards
			// replaces it, including these two disable rules.
			NSScopedTreeViewProvider dataProvider = new NSScopedTreeViewProvider();
      dataProvider.DisableByInstanceGuid.Add( ScopeHelper.ResourceViewsFolderGuid );
      dataProvider.DisableByClassGuid.Add( typeof( ScopeSet ).GUID );

			_hiddenField = new HiddenField();
			_hiddenField.ID = "hidden";
			_hiddenField.EnableViewState = true;
			_label = new Label();
			_label.ID = "label";
			_label.Text = ResourceManager.GetString("Group:");
			_dropdown = new CustomDropDownControl();
			_dropdown.ID = "dropdown";
			_dropdown.Width = new Unit(300, UnitType.Pixel);
			_dropdown.DropDownWidth = new Unit(400, UnitType.Pixel);
			_dropdown.DropDownMaxHeight = 350;
			_treeview = new TreeViewControl();
			_treeview.ID = "treeview";
			_treeview.EnableDragAndDrop = false;
			_treeview.EnableNodeEditing = false;
			_treeview.DataProvider = dataProvider;

			Controls.Add( _hiddenField );
			Controls.Add( _label );
			Controls.Add( _dropdown );
			// The tree goes inside the dropdown instead of this control, so it renders within the
			// dropdown.
			_dropdown.Controls.Add( _treeview );
    }


    /// <summary>
    /// Only ensures the children exist, so the existing children are never cleared and rebuilt, and
    /// property values already set on them are kept.
    /// </summary>
    protected override void RecreateChildControls()
    {
      EnsureChildControls();
    }

    protected override void Render( HtmlTextWriter writer )
    {
			// On postback the nodes are cleared and bound again from the provider, so the tree
			// reflects the current provider settings.
			if( Page.IsPostBack )
			{
				_treeview.Nodes.Clear();
				_treeview.BindTreeControl();
			}

      // This name matches the {0}_nodeSelect function written into the script below.
      _treeview.ClientSideOnNodeSelect = _treeview.ClientID + "_nodeSelect";

			string selectedGuid = string.Empty;
			if( _hiddenField.Value != string.Empty )
			{
				selectedGuid = _hiddenField.Value;
			}

			// The lower-cased ID from the hidden field selects the matching node and shows its
			// text in the dropdown.
			if( !string.IsNullOrEmpty( selectedGuid ) )
				SetSelectedNode( selectedGuid.ToLower()  );

			// {0} is the tree ClientID, {1} the dropdown's client object, {2} the hidden field's
			// ClientID and {3} the optional user callback. Doubled braces are literal. Writing
			// node.ID into the hidden field is what makes the choice post back and appear in
			// SelectedGuid.
			string script = @"<script type='text/javascript'>
										function {0}_nodeSelect( node )
										{{
											document.getElementById( '{2}' ).value = node.ID;
											{1}.setSelectText( node.Text );
											{1}.close();

											if ( typeof OrganizationalGroupSelectorControl_OnChange == 'function' )
											{{
												OrganizationalGroupSelectorControl_OnChange( this );
											}}

                                            {3}
										}}
									</script>";

      // Allow user to hook OnNodeSelected via C# property, if they choose to
      string onNodeSelected = string.Format("if (typeof {0} == 'function') {{ {0}(node); }}", _clientSideOnNodeSelected);

      // When ClientSideOnNodeSelected is "MyFn", {3} becomes "if (typeof MyFn == 'function') {
      // MyFn(node); }". When it is empty, {3} is empty.
      writer.Write( script, _treeview.ClientID, _dropdown.ClientID, _hiddenField.ClientID, string.IsNullOrEmpty(_clientSideOnNodeSelected) ? String.Empty : onNodeSelected);
      
			// A span carrying the control's own attributes wraps the hidden field and a one-row
			// table. The label cell is added only when the label is visible.
			AddAttributesToRender( writer );
			writer.RenderBeginTag( HtmlTextWriterTag.Span );

			_hiddenField.RenderControl( writer );

			writer.AddAttribute( HtmlTextWriterAttribute.Cellpadding, "0", false );
			writer.AddAttribute( HtmlTextWriterAttribute.Cellspacing, "0", false );
			writer.AddAttribute( HtmlTextWriterAttribute.Width, Width.ToString() );
			writer.RenderBeginTag( HtmlTextWriterTag.Table );
			writer.RenderBeginTag( HtmlTextWriterTag.Tr );

			if( _label.Visible )
			{
				writer.RenderBeginTag( HtmlTextWriterTag.Td );
				_label.RenderControl( writer );
				writer.RenderEndTag();
			}

			writer.RenderBeginTag( HtmlTextWriterTag.Td );
			_dropdown.RenderControl( writer );
			writer.RenderEndTag();

			// These close the tr, table and span, in that order.
			writer.RenderEndTag();
			writer.RenderEndTag();
			writer.RenderEndTag();
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// Each root is searched depth-first, and the first match is selected and its text used as the
    /// dropdown's default text. If nothing matches, the selection and text stay as they were.
    /// </summary>
    private void SetSelectedNode( string id )
    {
      ComponentArt.Web.UI.TreeViewNode resultNode;
      foreach ( ComponentArt.Web.UI.TreeViewNode rootNode in _treeview.Nodes )
      {
        resultNode = RecursiveSearch( id.ToLower(), rootNode );
        if ( null != resultNode )
        {
          _treeview.SelectedNode = resultNode;
          _dropdown.DefaultText = resultNode.Text;
          break;
        }
      }
    }

    private ComponentArt.Web.UI.TreeViewNode RecursiveSearch( string id, ComponentArt.Web.UI.TreeViewNode rootNode )
    {
      // Both sides are lower-cased, so IDs match regardless of case.
      if ( rootNode.ID.ToLower() == id ) return rootNode;
      foreach ( ComponentArt.Web.UI.TreeViewNode childNode in rootNode.Nodes )
      {
        ComponentArt.Web.UI.TreeViewNode output = RecursiveSearch( id, childNode );
        if ( null != output ) return output;
      }
      return null;
    }

    #endregion

  }
}
