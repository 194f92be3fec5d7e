namespace Brareza.NS.UI.Controls
{
	using System;
	using System.Reflection;
	using System.Text;
	using System.Xml;
	using System.Resources;
	using System.Collections;
	using System.ComponentModel;
	using System.Web.UI;
	using System.Web.UI.HtmlControls;
	using System.Web.UI.WebControls;
	using Brareza.NS.Utilities;
	using Brareza.NS.Exceptions;

	/// <summary>
	///		Server control that provides a user interface for selecting items in an add/remove style display.
	/// </summary>
	[DefaultProperty("Text"), ToolboxData("<{0}:AddRemoveCtrl runat=server></{0}:AddRemoveCtrl>"), System.Runtime.InteropServices.GuidAttribute("F1A555A3-62C5-4f95-851B-F5DDC94C8F50")]
	[Obsolete("This class will be made internal to the platform.")]
	public class AddRemoveCtrl : System.Web.UI.WebControls.WebControl, INamingContainer
	{
		/// <summary>
		/// This is the value giving the height of the trees in the control.
		/// </summary>
		private int m_nTreeHeight = 350;

		/// <summary>
		/// The data type of the items that will be selectable using the control.
		/// </summary>
		private System.Type m_objSelectableItemType = typeof (System.String);

		/// <summary>
		/// The name of the image that will represent the selecctable items when the control is used in tree mode.
		/// Note, category nodes have their own image.
		/// </summary>
		private string m_strItemImageName = "";

		/// <summary>
		/// Specifies a different base include path where the includes for this control are located,
		/// allowing you to metagen these includes separately from the skin.
		/// The default is "".
		/// </summary>
		private string m_strTreeIncludePath = "";

		/// <summary>
		/// Specifies a different base image path where the images for this control are located,
		/// allowing you to metagen the images separately from the skin.
		/// The default is "" and it means that the default image path will be used.
		/// </summary>
		private string m_strTreeImageDir = "";

		/// <summary>
		/// The XML that will form the basis of the tree of selectable items.
		/// </summary>
		private string m_strTreeStructureXml = "<root></root>";

		/// <summary>
		/// CSS class used with control.
		/// </summary>
		private string m_strTextCssClass = "";

		/// <summary>
		/// Text that is displayed next to the 'available items' manager.
		/// </summary>
		private string m_strTextAvailable = "";

		/// <summary>
		/// Text that is displayed next to the 'selected items' manager.
		/// </summary>
		private string m_strTextSelected = "";

		/// <summary>
		/// Text displayed for the add button.
		/// </summary>
		private string m_strTextAdd = "";

		/// <summary>
		/// Text displayed for the remove button.
		/// </summary>
		private string m_strTextRemove = "";

		/// <summary>
		/// The number of rows to be displayed in the list boxes used when the control is not in tree mode.
		/// </summary>
		private int m_nListHeightRows = 20;

		/// <summary>
		/// Determine whether the manager is displayed as a tree or not.
		/// </summary>
		private bool m_bShowAsTrees = true;

		/// <summary>
		/// This hash table contains the available items for selection as represented by key value pairs.
		/// All of these items can be candidates for selection.
		/// </summary>
		private Hashtable m_hashAvailableItems = new Hashtable();

		/// <summary>
		/// This collection contains a subset of the available items that are already selected.
		/// </summary>
		private ArrayList m_collSelectedItems = new ArrayList();

		/// <summary>
		/// A struct for holding data about a selectable item.  Selectable items have a name, a key, a value, and 
		/// a collection of child items.  In the hash keys are used as opposed to straight references to other
		/// selectable items.  This allows us to support making a selectable item a child of another selectable
		/// item while still having a way to delete it.  In a hash table of pure value objects (as opposed to references)
		/// deleting the item from the hash table removes it from the other item's collections, nicely managing the
		/// task of keeping track of the whole set of selectable items.
		/// </summary>
		[Serializable]
		private struct SelectableItem
		{
			/// <summary>
			/// The name of the selectable item.  This will be the text displayed in the treenode.
			/// </summary>
			public string Name;
            
			/// <summary>
			/// The key that uniquely identifies the selectable item to our control.
			/// </summary>
			public string Key;

			/// <summary>
			/// All selectable items must have some value associated with them, even tree nodes for the categories.
			/// </summary>
			public object Value;

			/// <summary>
			/// A collection of keys of the child items contained beneath this item.
			/// </summary>
			public ArrayList ChildKeys;

			/// <summary>
			/// TRUE only if this item is only a container and not an actual value item.
			/// If it is only a container its value string will be the "category name" string
			/// (e.g.: resource association, view, ...).
			/// </summary>
			public bool ContainerOnly;
		}

		/// <summary>
		/// An invisible root item that has no meaning except in that it holds the references to the
		/// root items for the control.
		/// </summary>
		private SelectableItem m_objInvisibleRootItem;

		/// <summary>
		/// A collection of the categories that this selectable item manager handles.
		/// </summary>
		private Hashtable m_hashCategories = new Hashtable();

		/// <summary>
		/// If this flag is set, the control will allow only one item to be selected.  Note
		/// that is works for both the tree and list boxes.
		/// </summary>
		private bool m_singleSelectOnly = false;

		/// <summary>
		/// This web control list box is where the items are placed that are available for selection when the control is in list mode.
		/// </summary>
		private ListBox AvailableListBox = null;
		
		/// <summary>
		/// This web control list box is where the items are placed that are already selected when the control is in list mode.
		/// </summary>
		private ListBox SelectedListBox = null;
				
		/// <summary>
		/// This web control add remove tree is where the items are placed that are already selected when the control is in tree mode.
		/// </summary>
		private AddRemoveTreeCtrl SelectedTreeEx = null;

		/// <summary>
		/// This web control add remove tree is where the items are placed that are available for selection when the control is in tree mode.
		/// </summary>
		private AddRemoveTreeCtrl AvailableTreeEx = null;

		/// <summary>
		/// The add button for adding selectable items to the selected items collection.
		/// </summary>
		private Button AddButton = null;

		/// <summary>
		/// The remove button for removing selectable items from the selected items collection.
		/// </summary>
		private Button RemoveButton = null;

		/// <summary>
		/// This is the resource manager for the control, created as needed by the ResMgr property.
		/// </summary>
		[NonSerialized()]
		private BrarezaResourceManager m_resMgr = null;

		/// <summary>
		/// this is the constructor.
		/// </summary>
		public AddRemoveCtrl() : base()
		{
			// Here we build an invisible root item that the control will use as the topmost root node
			// for all the trees.
			m_objInvisibleRootItem.Name = "";
			// The root gets its own braced GUID key so it cannot collide with keys read from the
			// XML. The root itself is never put into m_hashAvailableItems; only its ChildKeys are
			// walked.
			m_objInvisibleRootItem.Key = Guid.NewGuid().ToString("B");
			m_objInvisibleRootItem.Value = null;
			m_objInvisibleRootItem.ContainerOnly = true;
			m_objInvisibleRootItem.ChildKeys = new ArrayList();
		}
	
		/// <summary>
		/// Called by the framework prior to rendering the control.
		/// </summary>
		/// <param name="e"></param>
		protected override void OnPreRender(EventArgs e)
		{
			// Easier to understand here is where we process the XML
			// the mgr is going to be populated with.  All prior manner of populations
			// are going to go by the wayside.
			if (m_bShowAsTrees)
			{
				// Get the type.
				System.Type objType = MethodInfo.GetCurrentMethod().ReflectedType;

				// Add the client side script to the page.
				RenderScript(ResMgr, objType.FullName);
				
				// On postback the client-side moves live only in the selected tree, so read them back first.
				if (this.Page.IsPostBack)
				{
					m_collSelectedItems = GetSelectedItems();
				}

				// populate the trees.
				PopulateTrees();
			}
			else
			{
				// Otherwise, we're in list mode.  Populate the list boxes.
				PopulateListBoxes();
			}
		}

		/// <summary>
		/// Called by the framework to have design time constraints load the viewstate.
		/// </summary>
		/// <param name="savedState">Saved state the framework wanted returned via LoadViewState.</param>
		protected override void LoadViewState(object savedState)
		{
			// The index order here must match the array built in SaveViewState exactly: 0 is base
			// state, then 1 to 18 in field order. Adding or moving an entry means changing both
			// methods together.
			if (savedState != null)
			{
				// SaveViewState should have saved an array of object because
				// we made it do that explicitly.
				object[] myState = (object[]) savedState;

				// the first element in the array must be the object state of teh base class.
				if (myState[0] != null)
				{
					// Base state goes first so the WebControl's own properties are restored before
					// this control's fields.
					base.LoadViewState(myState[0]);
				}

				if (myState[1] != null)
				{
					m_nTreeHeight = (int) myState[1];
				}

				if (myState[2] != null)
				{
					m_objSelectableItemType = (System.Type) myState[2];
				}

				if (myState[3] != null)
				{
					m_strItemImageName = (string) myState[3];
				}

				if (myState[4] != null)
				{
					m_strTreeIncludePath = (string) myState[4];
				}

				if (myState[5] != null)
				{
					m_strTreeImageDir = (string) myState[5];
				}

				if (myState[6] != null)
				{
					m_strTreeStructureXml = (string) myState[6];
				}

				if (myState[7] != null)
				{
					m_strTextCssClass = (string) myState[7];
				}

				if (myState[8] != null)
				{
					m_strTextAvailable = (string) myState[8];
				}

				if (myState[9] != null)
				{
					m_strTextSelected = (string) myState[9];
				}

				if (myState[10] != null)
				{
					m_strTextAdd = (string) myState[10];
				}

				if (myState[11] != null)
				{
					m_strTextRemove = (string) myState[11];
				}

				if (myState[12] != null)
				{
					m_nListHeightRows = (int) myState[12];
				}

				if (myState[13] != null)
				{
					m_bShowAsTrees = (bool) myState[13];
				}

				if (myState[14] != null)
				{
					m_hashAvailableItems = (Hashtable) myState[14];
				}

				if (myState[15] != null)
				{
					m_collSelectedItems = (ArrayList) myState[15];
				}

				if (myState[16] != null)
				{
					// The restored struct brings back the root's key and the ChildKeys list saved
					// with it, so the root and the item hash stay consistent across postbacks.
					m_objInvisibleRootItem = (SelectableItem) myState[16];
				}

				if (myState[17] != null)
				{
					m_hashCategories = (Hashtable) myState[17];
				}

				if (myState[18] != null)
				{
					// This goes through the property rather than the field. If the child trees
					// already exist, the available tree's single-select flag is updated too;
					// otherwise only the field is set, and OnLoad applies it later.
					this.SingleSelectOnly = (bool) myState[18];
				}
			}
		}

		/// <summary>
		/// This property allows the consumer of the control to specifiy whether or not he
		/// only wants single item selection mode or not.
		/// </summary>
		public bool SingleSelectOnly
		{
			get
			{
				return m_singleSelectOnly;
			}

			// Only the available tree or list ever receives the single-select flag. On the selected
			// side the user marks nodes for removal, so it keeps allowing several.
			set
			{
				// If we've already created the child controls, 
				// then we're not going back in time and remove the
				// selected nodes from the available tree.  However, 
				// we can set the available tree to single select mode
				// so that they cannot select more than one selected
				// node.  The tree on which nodes are really selected
				// is never in single select mode.
				if (this.ChildControlsCreated && AvailableTreeEx != null)
				{
					AvailableTreeEx.SingleSelect = value;
				}
				if (this.ChildControlsCreated && AvailableListBox != null)
				{
					AvailableListBox.SelectionMode = value ? ListSelectionMode.Single : ListSelectionMode.Multiple;
				}
				m_singleSelectOnly = value;
			}
		}

		/// <summary>
		/// Called by the framework to have design time constraints save the viewstate.
		/// </summary>
		protected override object SaveViewState()
		{
			// Each element is a plain value or a serializable object, which view state can
			// persist. SelectableItem is marked Serializable for this reason.
			object baseState = base.SaveViewState();
			
			// note you must use implicit assignments for all the below calls.
			int theTreeHeight = m_nTreeHeight;
			System.Type theSelectableItemType = m_objSelectableItemType;
			string theItemImageName = m_strItemImageName;
			string theTreeIncludePath = m_strTreeIncludePath;
			string theTreeImageDir = m_strTreeImageDir;
			string theTreeStructureXml = m_strTreeStructureXml;
			string theTextCssClass = m_strTextCssClass;
			string theTextAvailable = m_strTextAvailable;
			string theTextSelected = m_strTextSelected;
			string theTextAdd = m_strTextAdd;
			string theTextRemove = m_strTextRemove;
			int theListHeightRows = m_nListHeightRows;
			bool theShowAsTrees = m_bShowAsTrees;
			Hashtable theAvailableItems = m_hashAvailableItems;
			ArrayList theSelectedItems = m_collSelectedItems;
			SelectableItem theInvisibleRoot = m_objInvisibleRootItem;
			Hashtable theCategories = m_hashCategories;
			bool theSingleSelectOnly = m_singleSelectOnly;

			// The order of this array is the contract with LoadViewState: index 0 is base state,
			// and the rest follow the field list.
			return new object[] {baseState, 
									theTreeHeight, 
									theSelectableItemType,
									theItemImageName,
									theTreeIncludePath,
									theTreeImageDir,
									theTreeStructureXml,
									theTextCssClass,
									theTextAvailable,
									theTextSelected,
									theTextAdd,
									theTextRemove,
									theListHeightRows,
									theShowAsTrees,
									theAvailableItems,
									theSelectedItems,
									theInvisibleRoot,
									theCategories,
									theSingleSelectOnly};
		}

		/// <summary>
		/// Build a child control tree that represents the control.
		/// </summary>
		protected override void CreateChildControls()
		{
			// Clearing first means a repeated call rebuilds the table instead of appending a
			// second copy.
			this.Controls.Clear();

			base.CreateChildControls ();

			// Create a table to hold the two sides of the manager.
			Table objTable = new Table();
			objTable.CellPadding = 2;
			objTable.CellSpacing = 0;
			objTable.BorderWidth = Unit.Pixel(0);
			objTable.Width = Unit.Percentage(100);

			// Add a row.
			TableRow objRow = new TableRow();

			// Add a cell for the title of the available items.
			TableCell objCell = new TableCell();
			objCell.Text = this.AvailableLabelText;
			if (this.CssClass != "") 
			{
				objCell.CssClass = this.CssClass;
			}
			objCell.Width = Unit.Percentage(45);
			objRow.Cells.Add(objCell);

			// Add a spacer cell above the buttons.
			objCell = new TableCell();
			objCell.Text = "&nbsp;";
			objCell.Width = Unit.Percentage(10);
			objRow.Cells.Add(objCell);

			// Add a cell for the title of the selected items.
			objCell = new TableCell();
			objCell.Text = this.SelectedLabelText;
			if (this.CssClass != "") 
			{
				objCell.CssClass = this.CssClass;
			}
			objCell.Width = Unit.Percentage(45);
			objRow.Cells.Add(objCell);
			
			// Add the row to the table tree.
			objTable.Rows.Add(objRow);
			
			// Create a second row for the objects in the two sides of the manager.
			objRow = new TableRow();

			// Add a cell for the available items manager.
			objCell = new TableCell();

			// if in tree mode, then we're using the add/remove tree control for the two managers.
			if (m_bShowAsTrees)
			{
				// Create the tree control object, and add it to the cell.
				AvailableTreeEx = new AddRemoveTreeCtrl();
				// These fixed IDs, combined with the naming container, produce the client IDs that
				// RenderScript passes into the script.
				AvailableTreeEx.ID = "igAvailableEx";
				AvailableTreeEx.TreeHeight = this.TreeHeight;
				AvailableTreeEx.ImageDirectory = this.ImageDirectory;
				
				if (m_strItemImageName != "") 
				{
					// Set the image of an actual item node.
					AvailableTreeEx.SetNodeImage("default", m_strItemImageName);
				}

				// Category images are registered only when the trees are created.
				// CreateCategoryType must therefore be called before child controls are built, or
				// the tree will not know that category's image.
				foreach (string container in m_hashCategories.Keys)
				{
					// Add all the custom categories here.
					AvailableTreeEx.AddContainerImage(container, m_hashCategories[container].ToString());
				}

				objCell.Controls.Add(this.AvailableTreeEx);
			}
			else
			{
				// If not in tree mode, we are using list boxes.
				// Create a list box as the available item repository,
				this.AvailableListBox = new ListBox();
				this.AvailableListBox.ID = "lbAvailable";
				this.AvailableListBox.Width = Unit.Percentage(100);
				this.AvailableListBox.Rows = this.ListRows;
				this.AvailableListBox.SelectionMode = ListSelectionMode.Multiple;

				objCell.Controls.Add(this.AvailableListBox);
			}

			objRow.Cells.Add(objCell);

			// Create a second cell this time for the add and remove buttons.
			objCell = new TableCell();
			objCell.HorizontalAlign = HorizontalAlign.Center;
			objCell.VerticalAlign = VerticalAlign.Middle;
			this.AddButton = new Button();
			this.AddButton.Width = 70;
			this.AddButton.Text = this.AddButtonText;
			this.AddButton.CssClass = "buttonSizer";

			// Add the add button to the cell.
			if (m_bShowAsTrees)
			{
				// In tree mode, add and remove happen in client script, and "return false" stops
				// the button from posting back. The server reads the result later through
				// SelectedItemsNameValues.
				AddButton.Attributes.Add("onclick", string.Format("javascript:{0}_Add();return false;", this.ClientID));
			}
			else
			{
				// In list mode there is no client script, so moving items requires a postback
				// handled by the server click event.
				AddButton.Click += new System.EventHandler (this.AddButton_Click);
			}
			
			objCell.Controls.Add(this.AddButton);

			HtmlGenericControl objLinebreak = new HtmlGenericControl("br");
			objCell.Controls.Add(objLinebreak);

			this.RemoveButton = new Button();
			this.RemoveButton.Width = 70;
			this.RemoveButton.Text = this.RemoveButtonText;
			this.RemoveButton.CssClass = "buttonSizer";
			
			// Add the remove button to the cell.
			if (m_bShowAsTrees)
			{
				RemoveButton.Attributes.Add("onclick", string.Format("javascript:{0}_Remove();return false;", this.ClientID));
			}
			else
			{
				RemoveButton.Click += new System.EventHandler (this.RemoveButton_Click);
			}

			objCell.Controls.Add(this.RemoveButton);

			objRow.Cells.Add(objCell);

			// add a cell for the selected items manager.
			objCell = new TableCell();

			// If tree mode...
			if (m_bShowAsTrees)
			{
				this.SelectedTreeEx = new AddRemoveTreeCtrl();
				this.SelectedTreeEx.ID = "igSelectedEx";
				this.SelectedTreeEx.TreeHeight = this.TreeHeight;
				this.SelectedTreeEx.ImageDirectory = this.ImageDirectory;
				
				if (m_strItemImageName != "") 
				{
					SelectedTreeEx.SetNodeImage("default", m_strItemImageName);
				}

				foreach (string container in m_hashCategories.Keys)
				{
					SelectedTreeEx.AddContainerImage(container, m_hashCategories[container].ToString());
				}

				objCell.Controls.Add(this.SelectedTreeEx);
			}
			else
			{
				// not tree mode, so it is list boxes used again...
				this.SelectedListBox = new ListBox();
				this.SelectedListBox.ID = "lbSelected";
				this.SelectedListBox.Width = Unit.Percentage(100);
				this.SelectedListBox.Rows = this.ListRows;
				this.SelectedListBox.SelectionMode = ListSelectionMode.Multiple;
				
				objCell.Controls.Add(this.SelectedListBox);
			}

			objRow.Cells.Add(objCell);
			
			// Add the row to the table tree.
			objTable.Rows.Add(objRow);

			// Add the table tree to the control.
			this.Controls.Add(objTable);

			// Note that we have fully created the child controls for this control.
			this.ChildControlsCreated = true;
		}

		/// <summary>
		/// This method is called by the framework as the page loads.  We handle it to force the child controls to
		/// be created when the control loads.
		/// </summary>
		/// <param name="e">eventargs from the framework.</param>
		protected override void OnLoad(System.EventArgs e)
		{
			// First time through...
			if (!this.Page.IsPostBack)
			{
				// Process the incoming XML which has the assigned values for the trees.
				ProcessIncomingXml();
			}

			// This call forces the CreateChildControls virtual method to be
			// called by the framework if the method is overriden.
			this.EnsureChildControls();

			// Apply the single select flag to the actual control.
			this.SingleSelectOnly = m_singleSelectOnly;

			base.OnLoad (e);
		}
        
		/// <summary>
		/// The value of this property indicates the type of value of the selectable items in the control.
		/// </summary>
		public System.Type SelectableItemValueType
		{
			get
			{
				return m_objSelectableItemType;
			}
			set
			{
				m_objSelectableItemType = value;
			}
		}


		/// <summary>
		/// When in tree mode, the non-category selectable items are drawn with this image.
		/// </summary>
		public string SelectableItemImageName
		{
			get
			{
				return m_strItemImageName;
			}
			set
			{
				m_strItemImageName = value;
			}
		}


		/// <summary>
		/// Specifies a different base include path if you want to metagen the script includes separately
		/// from the skin.  The default value is "".
		/// </summary>
		public string IncludePath
		{
			get
			{
				return m_strTreeIncludePath;
			}
			set
			{
				// Places a forward slash on the end of the path if it wasn't supplied by the consumer.
				if (value.Length > 0 && value[value.Length - 1] != '/' && value[value.Length - 1] != '\\') 
				{
					m_strTreeIncludePath = value + '/';
				}
				else 
				{
					m_strTreeIncludePath = value;
				}
			}
		}


		/// <summary>
		/// Specifies a different path for the images required by this control (different from the skin).
		/// The default value is "" and the images will use the skin's image path.
		/// </summary>
		public string ImageDirectory
		{
			get
			{
				return m_strTreeImageDir;
			}
			set
			{
				// Places a forward slash on the end of the path if it wasn't supplied by the consumer.
				if (value.Length > 0 && value[value.Length - 1] != '/' && value[value.Length - 1] != '\\') 
				{
					m_strTreeImageDir = value + '/';
				}
				else 
				{
					m_strTreeImageDir = value;
				}
			}
		}

		
		/// <summary>
		/// Returns whether or not the control is rendered with a tree mode setting.  If not
		/// the control is rendered with a list box setting.
		/// </summary>
		public bool TreeMode
		{
			get
			{
				return m_bShowAsTrees;
			}
			set
			{
				m_bShowAsTrees = value;
			}
		}


		/// <summary>
		/// Gets or sets the height that the trees in the control will be set to.
		/// </summary>
		public int TreeHeight
		{
			get
			{
				return m_nTreeHeight;
			}
			set
			{
				m_nTreeHeight = value;
			}
		}

		
		/// <summary>
		/// Gets or sets the text that is used as a label over the available manager.
		/// </summary>
		public string AvailableLabelText
		{
			set
			{
				m_strTextAvailable = value;
			}
			get
			{
				return m_strTextAvailable;
			}
		}

			
		/// <summary>
		/// Gets or sets the text that is used as a label over the selected manager.
		/// </summary>
		public string SelectedLabelText
		{
			set
			{
				m_strTextSelected = value;
			}
			get
			{
				return m_strTextSelected;
			}
		}
			
		
		/// <summary>
		/// Gets or sets the text that is used as in the add button.
		/// </summary>
		public string AddButtonText
		{
			set
			{
				m_strTextAdd = value;
			}
			get
			{
				return m_strTextAdd;
			}
		}

			
		/// <summary>
		/// Gets or sets the text that is used as in the remove button.
		/// </summary>
		public string RemoveButtonText
		{
			set
			{
				m_strTextRemove = value;
			}
			get
			{
				return m_strTextRemove;
			}
		}

			
		/// <summary>
		/// Gets or sets the cascading style sheet class used with the control.  Changes text label appearance.
		/// </summary>
		public override string CssClass
		{
			get
			{
				return m_strTextCssClass;
			}
			set
			{
				m_strTextCssClass = value;
			}
		}

			
		/// <summary>
		/// Gets or sets the number of rows shown by the list boxes.
		/// </summary>
		public int ListRows
		{
			get
			{
				return m_nListHeightRows;
			}
			set
			{
				m_nListHeightRows = value;
			}
		}

		
		/// <summary>
		/// This property sets the incoming XML that will form the basis of the tree structure for
		/// the control.
		/// </summary>
		public string Xml
		{
			set
			{
				// Set the incoming XML to our variable of what we maintain the XML.
				m_strTreeStructureXml = value;
				
				// Process the incoming XML.  Use it to build the trees and track all
				// available items.  Plus select all items that are to start off selected.
				ProcessIncomingXml();
			}
		}


		/// <summary>
		/// Returns an array of name value pairs for the selected tree nodes.
		/// </summary>
		public System.Collections.ArrayList SelectedItemsNameValues
		{
			get
			{
				// Create an array list that we'll be returning 
				ArrayList collRetVal = new ArrayList();

				// If we're in tree mdoe, then regenerate the list of selected
				// items since they could have changed.
				if (m_bShowAsTrees)
				{
					m_collSelectedItems = GetSelectedItems();
				}
			
				foreach (string strKey in m_collSelectedItems)
				{
					// The selectable item's value defaults to a string, but 
					// the user of this control should be able to specify
					// the type of the selectable item they're going to be dealing with.
					// That's why we did a conversion here.

					// if the current selected item is a container node, then do not put it into 
					// the list.
					if (!((SelectableItem)m_hashAvailableItems[strKey]).ContainerOnly)
					{
						// add the name.
						string strName = ((SelectableItem)m_hashAvailableItems[strKey]).Name;

						// add the value.
						object objValue = null;
						// Guid does not implement IConvertible, so Convert.ChangeType cannot
						// produce one. It is parsed from the string form instead.
						if (this.SelectableItemValueType == typeof(System.Guid)) 
						{
							objValue = new System.Guid(((SelectableItem)m_hashAvailableItems[strKey]).Value.ToString());
						}
						else
						{
							objValue = Convert.ChangeType(((SelectableItem)m_hashAvailableItems[strKey]).Value, this.SelectableItemValueType);
						}

						// Create an object array of this pair			
						object[] objValuePair = new object[2] {objValue, strName};				
						// Each entry is an object[2] in the order {value, name}. For example, a
						// Guid value with the name "Server1" becomes {Guid, "Server1"}.
						collRetVal.Add(objValuePair);					
					}
				}
		
				return collRetVal;
			}
		}

		/// <summary>
		/// This method is used to create new selectable item categories to be displayed in the control.
		/// For instance, Agent and Package could be categories of a control containing a client's
		/// SMP's agents and packages.
		/// Create this category first, and then use it for the category types parameter in new selectable items.
		/// </summary>
		/// <param name="strTypeName">The category label to display inthe control.</param>
		/// <param name="strImageName">The image to use for that category container.</param>
		public void CreateCategoryType(string strTypeName, string strImageName)
		{
			// Category names must be unique. A repeated name makes Hashtable.Add throw, and that
			// error is wrapped here.
			try
			{
				m_hashCategories.Add(strTypeName, strImageName);
			}
			catch(Exception e)
			{
				throw new BrireRenException("Failed to create and add a new selectable type.", e);
			}
		}
			
		/// <summary>
		/// Gets the selected items as a set of key values from the selected tree items.
		/// </summary>
		/// <returns>An array list of collected keys.</returns>
		private ArrayList GetSelectedItems()
		{
			try
			{
				ArrayList collKeys = new ArrayList();

				// For all the nodes in the tree...
				foreach (AddRemoveTreeCtrl.AddRemoveTreeNode objTreeNode in this.SelectedTreeEx.Items)
				{
					// Get the corresponding selectable items.
					SelectableItem objItem = (SelectableItem) m_hashAvailableItems[objTreeNode.Key];
					// Container nodes can appear in the selected tree only to show the path to
					// their children, so they are skipped here.
					if (!objItem.ContainerOnly)
					{
						collKeys.Add(objItem.Key);
					}
				}

				return collKeys;
			}
			catch(Exception e)
			{
				throw new BrireRenException("Failed to get the selectable items from the selected tree.", e);
			}
		}
		
		/// <summary>
		/// This method is used to generate the client side script for dealing with adding and removing nodes
		/// from the trees and managing the states of the trees.
		/// </summary>
		/// <param name="rm">The resource manager that holds the client side script.</param>
		/// <param name="typeName">The full name of the class's type.</param>
		private void RenderScript(ResourceManager rm, string typeName)
		{
			// The script resource is a format string. {0} is this control's client ID, {1} the
			// available tree, {2} the selected tree, and {3} the single-select flag as "True" or
			// "False". Any literal braces in it must be doubled.
			try
			{
				// Create a new string buffer to hold the javascript.
				StringBuilder buff = new StringBuilder();
			
				// Append the script.
				buff.Append(rm.GetString("ScriptFunctions_nonlocalized"));

				// Register the client side script.
				this.Page.ClientScript.RegisterClientScriptBlock(typeof(AddRemoveCtrl), this.UniqueID + "_ScriptFunctions", string.Format(buff.ToString(), this.ClientID, AvailableTreeEx.ClientID, SelectedTreeEx.ClientID, this.SingleSelectOnly.ToString()));
			}
			catch (Exception e)
			{
				throw new BrireRenException("Failed to render the client side script.", e);
			}
		}

		/// <summary>
		/// This method cleans up the selectable items trees, and then uses the currently alive
		/// hashtable of selectable items to populate the tree with available items and again with
		/// the itmes that are currently selected.
		/// </summary>
		private void PopulateTrees()
		{
			// Each render rebuilds both trees from scratch out of the hash and the selected keys,
			// so nothing added directly to the tree controls survives.
			try
			{
				// quickly make sure the trees are valid.
				if (this.AvailableTreeEx != null && this.SelectedTreeEx != null)
				{
					// Clear the trees.
					this.AvailableTreeEx.ClearAll();
					// The root's children are walked in sorted order, and each one is placed into
					// both trees. An entry appears in the available tree, the selected tree, or,
					// for containers, possibly both.
					this.SelectedTreeEx.ClearAll();

					// Generate the sorted version of the children of the root.
					ArrayList collChildren = SortChildren(m_objInvisibleRootItem);

					// Fun with recursion!  In this case we're flattening the graph 
					// of the tree structure into the two linear managers.
					foreach(string strKey in collChildren)
					{
						// process the available nodes first.
						BuildAvailableTree((SelectableItem) m_hashAvailableItems[strKey], "");

						// lastly, build the selected tree.
						BuildSelectedTree((SelectableItem) m_hashAvailableItems[strKey], "");
					}
				}
			}
			catch (Exception e)
			{
				throw new BrireRenException("An error occurred populating the available items in the trees.", e);
			}
		}
		
		/// <summary>
		/// This recursive algorithm builds the available tree from the selectable items.
		/// </summary>
		/// <param name="currentItem">The start item to build the tree from.</param>
		/// <param name="strParentKey">The parent's key, the parent of the start item.  If empty string, the item is a child of the tree root.</param>
		private void BuildAvailableTree(SelectableItem currentItem, string strParentKey)
		{
			try
			{
				// first determine whether or not this item should be added to the tree.
				// if it is NOT being selected, then it should be added to the available tree.
				bool bAddToTree = false;
				// This compares keys, not item values, so two entries with the same value but
				// different keys are tracked separately.
				if (m_collSelectedItems.Contains(currentItem.Key) == false)
				{
					bAddToTree = true;
				}

				// Next we need to finish our determination in the case that we're talking
				// about a container of the tree nodes.  In this case we're creating a 
				// hierarchical container for the tree nodes so that they are arranged logically.
				// Here we're testing this known case.
				if (currentItem.ContainerOnly && bAddToTree == false)
				{
					// If this container node has even a single child
					// then we need to add it as well so that the user
					// can drill down to his child item.
					if (HasDeselectedChild(currentItem))
					{
						// A selected container still shows on the available side if something
						// beneath it is unselected, so the path down to that child stays visible.
						bAddToTree = true;
					}
				}

				// If it has been determined that the item is going to be added,
				// then do so.
				string strAddedKey = "";
				string strAddedName = "";
				if (bAddToTree == true)
				{					
					strAddedName = currentItem.Name;
					strAddedKey = currentItem.Key;

					// there are two different types of selectable items for the control.
					// one is a real value item, the other is a container node, which
					// helps allow us to otherwise arrange the tree in a logical way for
					// consumption by the user.
					if (currentItem.ContainerOnly)
					{
						// same as the available tree, here we're adding extra container images for custom node types.
						if (m_hashCategories.ContainsKey(currentItem.Value.ToString()))
						{
							string strImage = currentItem.Value.ToString();
							this.AvailableTreeEx.AddContainer(strAddedKey, strAddedName, strParentKey, strImage);
						}
						else
						{
							this.AvailableTreeEx.AddContainer(strAddedKey, strAddedName, strParentKey, "");
						}
					}
					else
					{
						this.AvailableTreeEx.AddNode(strAddedKey, currentItem.Name, strParentKey);
					}
				}

				ArrayList collChildren = SortChildren(currentItem);
				
				// There are children so recurse...
				foreach(string strKey in collChildren)
				{
					// When this item was not added, its children attach to the nearest added
					// ancestor instead. For example, if A is added and B is skipped, A\B\C is
					// shown as C directly under A.
					if (strAddedKey != "")
					{
						// we've added this parent so pass it to the recursed call.
						BuildAvailableTree((SelectableItem) m_hashAvailableItems[strKey], strAddedKey);
					}
					else
					{
						// we didn't pass the parent.
						BuildAvailableTree((SelectableItem) m_hashAvailableItems[strKey], strParentKey);
					}
				}
			}
			catch (Exception e)
			{
				throw new BrireRenException("Failed to build the available item tree.", e);
			}
		}

		/// <summary>
		/// This recursive method builds hte selected tree.
		/// </summary>
		/// <param name="currentItem">Selectable item who tree we're going to build.</param>
		/// <param name="strParentKey">Key of parent if there is one, otherwise empty string.</param>
		private void BuildSelectedTree(SelectableItem currentItem, string strParentKey)
		{
			try
			{
				// first determine whether or not this item should be added to the tree.
				// if it is being selected, then it should be added to the selected tree.
				bool bAddToTree = false;
				// This mirrors BuildAvailableTree with the test reversed. Keep the two methods in
				// step when changing either one.
				if (m_collSelectedItems.Contains(currentItem.Key) == true)
				{
					bAddToTree = true;
				}

				// Next we need to finish our determination in the case that we're talking
				// about a container of the tree nodes.  In this case we're creating a 
				// hierarchical container for the tree nodes so that they are arranged logically.
				// Here we're testing this known case.
				if (currentItem.ContainerOnly && bAddToTree == false)
				{
					// If this container node has even a single child
					// that has been selected then the container node
					// itself needs to be added to the selected tree.
					if (HasSelectedChild(currentItem))
					{
						// An unselected container is still shown on the selected side when any
						// descendant is selected, so the selected child keeps its path.
						bAddToTree = true;
					}
				}

				// If it has been determined that the item is going to be added,
				// then do so.
				string strAddedName = "";
				string strAddedKey = "";
				if (bAddToTree == true)
				{
					strAddedName = currentItem.Name;
					strAddedKey = currentItem.Key;

					if (currentItem.ContainerOnly)
					{
						// if the category has a custom image...
						if (m_hashCategories.ContainsKey(currentItem.Value.ToString()))
						{
							string strImage = currentItem.Value.ToString();
							this.SelectedTreeEx.AddContainer(strAddedKey, strAddedName, strParentKey, strImage);
						}
						else
						{
							// otherwise reuse the default.
							this.SelectedTreeEx.AddContainer(strAddedKey, strAddedName, strParentKey, "");
						}
					}
					else
					{
						this.SelectedTreeEx.AddNode(strAddedKey, currentItem.Name, strParentKey);
					}
				}

				ArrayList strChildren = SortChildren(currentItem);
				
				// There are children so recurse...
				foreach(string strKey in strChildren)
				{
					// Skipped items are left out of the selected tree in the same way, and their
					// children hang from the nearest added ancestor.
					if (strAddedKey != "")
					{
						// pass the parent key.
						BuildSelectedTree((SelectableItem) m_hashAvailableItems[strKey], strAddedKey);
					}
					else
					{
						// don't pass the parent key.
						BuildSelectedTree((SelectableItem) m_hashAvailableItems[strKey], strParentKey);
					}
				}
			}
			catch (Exception e)
			{
				throw new BrireRenException("Failed to build the selected item tree.", e);
			}
		}

		/// <summary>
		/// This method is used to populate the list box used when the control is
		/// in list mode.
		/// </summary>
		private void PopulateListBoxes()
		{
			try
			{
				// if both list boxes are valid...
				if (this.AvailableListBox != null && this.SelectedListBox != null)
				{
					// Clear the list boxes.
					this.AvailableListBox.Items.Clear();
					this.SelectedListBox.Items.Clear();

					// Generate the sorted version of the children of the root.
					ArrayList collChildren = SortChildren(m_objInvisibleRootItem);

					// Fun with recursion!  In this case we're flattening the graph 
					// of the tree structure into the two linear managers.
					foreach(string strKey in collChildren)
					{
						// The empty prefix marks top-level entries, so they are shown without a
						// leading backslash.
						AddItemListBoxes((SelectableItem) m_hashAvailableItems[strKey], "");
					}
				}
			}
			catch (Exception e)
			{
				throw new BrireRenException("An error occurred populating the available items in a list box.", e);
			}
		}

		/// <summary>
		/// This recursive method is used to add an item to the list boxes.
		/// </summary>
		/// <param name="currentItem">The item to add.</param>
		/// <param name="strPrepend">The prepended path.</param>
		private void AddItemListBoxes(SelectableItem currentItem, string strPrepend)
		{
			try
			{
				// First determine whether or not this item should be added to the available list box.
				// If it is NOT being selected, then it should be added to the available list box.
				bool bAddToAvailBox = false;
				bool bAddToSelectedBox = false;
				if (m_collSelectedItems.Contains(currentItem.Key) == false)
				{
					bAddToAvailBox = true;
				}
				else
				{
					bAddToSelectedBox = true;
				}

				// Next we need to decide whether the item should be added in any case.
				// Only if the item isn't a containeronly are we definitely going to do so
				// otherwise it is determined by the contents of this container's children.
				if (currentItem.ContainerOnly)
				{
					// if nothing was found, then check to see if selected children were found...
					if (!bAddToSelectedBox && HasSelectedChild(currentItem))
					{
						// A container can land in both boxes when it has some selected and some
						// unselected descendants.
						bAddToSelectedBox = true;
					}

					// if nothing was found, then check to see if deselected children were found...
					if (!bAddToAvailBox && HasDeselectedChild(currentItem))
					{
						bAddToAvailBox = true;
					}
				}

				// The fully qualified name for the list item is built here.
				string strTest = "";
				if (strPrepend != "")
				{
					// The display text is the full path joined with backslashes. For example,
					// category "Agents" holding item "X" is listed as "Agents\X". The list item's
					// value stays the key.
					strTest = strPrepend + "\\";
				}

				if (bAddToAvailBox == true)
				{
					// Create a list item.
					ListItem objNewItem = new ListItem(strTest + currentItem.Name, currentItem.Key);
					
					// Add it to the list box.
					this.AvailableListBox.Items.Add(objNewItem);
				}
				
				// Repeat the above adding process for the selected list.
				if (bAddToSelectedBox == true)
				{
					// Create a list item.
					ListItem objNewItem = new ListItem(strTest + currentItem.Name, currentItem.Key);
					
					// Add it to the list box.
					this.SelectedListBox.Items.Add(objNewItem);
				}

				// Children inherit this item's full path as their prefix even when the item itself
				// was not listed.
				strTest += currentItem.Name;

				// Sort the children of this item.
				ArrayList collChildren = SortChildren(currentItem);
				
				// There are children so recurse...
				foreach(string strKey in collChildren)
				{
					// Continue on the recursion path.
					AddItemListBoxes((SelectableItem) m_hashAvailableItems[strKey], strTest);
				}
			}
			catch(Exception e)
			{
				throw new BrireRenException("Failed to add item to list box.", e);
			}
		}

		/// <summary>
		/// Returns true if any descendant of the current item is selected.
		/// </summary>
		/// <param name="currentItem">item to start the descendant search from</param>
		/// <returns>bool - descendants are selected</returns>
		private bool HasSelectedChild(SelectableItem currentItem)
		{
			bool bSelectedChild = false;

			try
			{
				foreach(string strKey in currentItem.ChildKeys)
				{
					if (m_collSelectedItems.Contains(strKey))
					{
						// Once a selected descendant is found, the flag stays true and no further
						// subtrees are searched.
						bSelectedChild = true;
					}

					if (bSelectedChild == false)
					{
						// This recurses only through children that are not selected themselves,
						// looking deeper for a selected descendant.
						bSelectedChild = HasSelectedChild((SelectableItem) m_hashAvailableItems[strKey]);
					}
				}
			}
			catch(Exception e)
			{
				throw new BrireRenException("Failed to check if the item had selected children.", e);
			}

			return bSelectedChild;
		}

		/// <summary>
		/// Returns true if any descendant of the current item is NOT selected.
		/// </summary>
		/// <param name="currentItem">item to start the descendant search from</param>
		/// <returns>bool - descendants are NOT selected</returns>
		private bool HasDeselectedChild(SelectableItem currentItem)
		{
			bool bSelectedChild = false;

			try
			{
				foreach(string strKey in currentItem.ChildKeys)
				{
					if (!m_collSelectedItems.Contains(strKey))
					{
						// An item with no children returns false. Any unselected direct child, or
						// a deeper one, makes the result true.
						bSelectedChild = true;
					}
					
					if (bSelectedChild == false)
					{
						bSelectedChild = HasDeselectedChild((SelectableItem) m_hashAvailableItems[strKey]);
					}
				}
			}
			catch(Exception e)
			{
				throw new BrireRenException("Failed to check if the item had any non selected children.", e);
			}

			return bSelectedChild;
		}

		/// <summary>
		/// Returns items in a sorted array where only items of the same level are sorted.
		/// </summary>
		/// <param name="currentItem">Item to sort the children of.</param>
		/// <returns>An arraylist of keys sorted alphabetically.</returns>
		private ArrayList SortChildren(SelectableItem currentItem)
		{			
			ArrayList collChildKeys = new ArrayList();
			bool bMustSort = false;

			try
			{
				ArrayList names = new ArrayList();
				SortedList mapper = new SortedList();
				
				// loop throught key's child keys...
				foreach (string childKey in currentItem.ChildKeys)
				{
					// The names list decides the output order, and the mapper recovers the key for
					// each name.
					names.Add(((SelectableItem) m_hashAvailableItems[childKey]).Name);
					// SortedList is keyed by the child key. Repeated keys would throw here, but
					// repeated names are allowed.
					mapper.Add(childKey, ((SelectableItem) m_hashAvailableItems[childKey]).Name);

					// Sorting happens only when at least one child has children of its own.
					// Sibling sets made up only of leaves keep their XML order, with items first
					// and then categories.
					if (((SelectableItem) m_hashAvailableItems[childKey]).ChildKeys.Count > 0)
					{
						// if there are at least one child, then it must be sorted
						bMustSort = true;
					}
				}
				
				// We can only sort the children if children nodes are present under this node.
				// Otherwise there's nothing to sort and the sorter mechanism will go into an
				// infinite loop because of this.
				if (bMustSort)
				{
					// now sort the names.
					names.Sort();
				}

				// for each child name in sorted order.
				foreach (string currName in names)
				{
					// locate the index of this name.
					int nIndex = mapper.IndexOfValue(currName);

					// What is the key at that index?
					string strChildKey = mapper.GetKey(nIndex).ToString();

					// Add the key to the sorted tree.
					collChildKeys.Add(strChildKey);

					// now remove from sorted list so if there are two items with same name
					// it will just pick the next key.
					mapper.RemoveAt(nIndex);
				}
			}
			catch (Exception e)
			{
				throw new BrireRenException("An error occurred sorting the children of an item.", e);
			}
			
			// return the keys.
			return collChildKeys;
		}

		/// <summary>
		/// This method removes all elements from the three major hashes used to build the 
		/// trees.. the available items, the root node's child key list, and then selected
		/// collection.  This is called before beginning to load in new XML.
		/// </summary>
		private void ClearTrees()
		{
			// The root's key is kept. Only its child list, the item hash and the selected keys are
			// emptied.
			if (m_objInvisibleRootItem.ChildKeys.Count > 0)
			{
				m_objInvisibleRootItem.ChildKeys.Clear();
			}

			if (m_hashAvailableItems != null && m_hashAvailableItems.Count > 0)
			{
				m_hashAvailableItems.Clear();
			}

			if (m_collSelectedItems != null && m_collSelectedItems.Count > 0)
			{
				m_collSelectedItems.Clear();
			}
		}

		/// <summary>
		/// This method is used to parse the incoming XML and use it to build trees in the control's
		/// ui and to select some trees as according to the XML selected attribute settings.
		/// </summary>
		private void ProcessIncomingXml()
		{
			try
			{
				// clear out the previously loaded items.
				ClearTrees();

				// create a new doc.
				XmlDocument doc = new XmlDocument();
				// With no resolver set, external DTDs and entities are not fetched while the XML
				// loads.
				doc.XmlResolver = null;

				// Load in the incoming XML.
				doc.LoadXml(m_strTreeStructureXml);

				// Get the root node.
				XmlNode root = doc.DocumentElement;

				XmlNodeList nodes;

				// populate all the first level children item nodes...
				nodes = root.SelectNodes("./item");
				foreach(XmlNode node in nodes)
				{
					// Top-level item elements are read before category elements, and that sets the
					// unsorted order. Only direct children named "item" or "category" are read;
					// other elements are ignored.
					m_objInvisibleRootItem.ChildKeys.Add(ProcessItemNode(node, m_objInvisibleRootItem, false).Key);
				}

				// populate all the first level children category nodes...
				nodes = root.SelectNodes("./category");
				foreach(XmlNode node in nodes)
				{
					m_objInvisibleRootItem.ChildKeys.Add(ProcessCategoryNode(node, m_objInvisibleRootItem, false).Key);
				}
			}
			catch (Exception e)
			{
				throw new BrireRenException("An error occurred when loading in the XML for the control.", e);
			}
		}

		/// <summary>
		/// This is called when a category node is encountered in the XML.
		/// </summary>
		/// <param name="nodeCategory">The XML node of the category.</param>
		/// <param name="parentItem">The parent selectable item.</param>
		/// <param name="bParentSelected">Whether or not the parent is selected.</param>
		/// <returns>The created selectable item from the XML.</returns>
		private SelectableItem ProcessCategoryNode(XmlNode nodeCategory, SelectableItem parentItem, bool bParentSelected)
		{
			bool bAmSelected = false;

			SelectableItem retVal = new SelectableItem();
			retVal.ChildKeys = new ArrayList();

			try
			{
				// Get required name, and make sure it is present.
				if (nodeCategory.Attributes["name"] != null)
				{
					retVal.Name = nodeCategory.Attributes["name"].Value;
				}
				else
				{
					// A category needs a name and a type. Without either, parsing stops and the
					// error is wrapped with the node's XML.
					throw new BrireRenException("The category has no name attribute.");
				}

				// Get the key if it is present
				if (nodeCategory.Attributes["key"] != null)
				{
					// key must be unique among all keys.
					retVal.Key = nodeCategory.Attributes["key"].Value;
				}
				else
				{
					// Otherwsie we need to generate a unique key for the item.
					retVal.Key = System.Guid.NewGuid().ToString("B");
				}

				// Get required value.
				if (nodeCategory.Attributes["type"] != null)
				{
					// The category's type string becomes its Value. This is what
					// BuildAvailableTree and BuildSelectedTree look up in m_hashCategories for the
					// image.
					retVal.Value = nodeCategory.Attributes["type"].Value;
				}
				else
				{
					throw new BrireRenException("The item has no value attribute.");
				}

				// Get whether or not selected if present.
				if (bParentSelected)
				{
					// if the parent is selected, then inherit it down to the child.
					bAmSelected = bParentSelected;
				}
				else if (nodeCategory.Attributes["selected"] != null)
				{				
					// get the value.
					string strValue = nodeCategory.Attributes["selected"].Value;
					// The comparison ignores case, so "TRUE" counts as selected. Any other text,
					// including "1" or "yes", leaves the entry unselected.
					if (strValue.ToLower() == "true")
					{
						bAmSelected = true;
					}
				}
				
				// now process child nodes, first item children nodes...

				// Fsrst set the mode for the current item to be containeronly which simply
				// means that this node's value actually is the category type so it needs to 
				// be derendered in that way.
				retVal.ContainerOnly = true;

				XmlNodeList nodeItems = nodeCategory.SelectNodes("./item");
				foreach (XmlNode childItem in nodeItems)
				{
					retVal.ChildKeys.Add(ProcessItemNode(childItem, retVal, bAmSelected).Key);
				}

				// category children nodes
				XmlNodeList nodeCats = nodeCategory.SelectNodes("./category");
				foreach (XmlNode childCat in nodeCats)
				{
					// Children are stored in m_hashAvailableItems before their parent. A repeated
					// key anywhere makes Hashtable.Add throw, and that aborts the whole load.
					retVal.ChildKeys.Add(ProcessCategoryNode(childCat, retVal, bAmSelected).Key);
				}

				// add the current item to the hash.
				m_hashAvailableItems.Add(retVal.Key, retVal);

				if (bAmSelected)
				{
					// add the key to the selected items collection.
					m_collSelectedItems.Add(retVal.Key);
				}
			}
			catch (Exception e)
			{
				throw new BrireRenException(string.Format("Failed to process category node. XML='{0}'", nodeCategory.OuterXml), e);
			}

			return retVal;
		}

		/// <summary>
		/// This is called when a item node is encountered in the XML.
		/// </summary>
		/// <param name="nodeItem">The XML node of the item.</param>
		/// <param name="parentItem">The parent selectable item.</param>
		/// <param name="bParentSelected">Whether or not the parent is selected.</param>
		/// <returns>The created selectable item from the XML.</returns>
		private SelectableItem ProcessItemNode(XmlNode nodeItem, SelectableItem parentItem, bool bParentSelected)
		{
			bool bAmSelected = false;

			SelectableItem retVal = new SelectableItem();
			retVal.ChildKeys = new ArrayList();

			try
			{
				// Get required name, and make sure it is present.
				if (nodeItem.Attributes["name"] != null)
				{
					retVal.Name = nodeItem.Attributes["name"].Value;
				}
				else
				{
					throw new BrireRenException("The item has no name attribute.");
				}

				// Get the key if it is present
				if (nodeItem.Attributes["key"] != null)
				{
					// key must be unique among all keys.
					retVal.Key = nodeItem.Attributes["key"].Value;
				}
				else
				{
					// Otherwsie we need to generate a unique key for the item.
					retVal.Key = System.Guid.NewGuid().ToString("B");
				}
                
				// Get required value.
				if (nodeItem.Attributes["value"] != null)
				{
					// get the string value
					string strVal = nodeItem.Attributes["value"].Value;
					// The value is converted when it is read, so a value that cannot be converted
					// to SelectableItemValueType fails the load here. Set SelectableItemValueType
					// before assigning Xml.
					if (this.SelectableItemValueType == typeof(System.Guid)) 
					{
						retVal.Value = new System.Guid(strVal);
					}
					else
					{
						// Convert.ChangeType uses the current culture, so numbers and dates are
						// parsed by that culture's rules.
						retVal.Value = Convert.ChangeType(strVal, this.SelectableItemValueType);
					}
				}
				else
				{
					throw new BrireRenException("The item has no value attribute.");
				}

				// Get whether or not selected if present.
				if (bParentSelected)
				{
					// if the parent is selected, then inherit it down to the child.
					bAmSelected = bParentSelected;
				}
				else if (nodeItem.Attributes["selected"] != null)
				{				
					// get the value.
					string strValue = nodeItem.Attributes["selected"].Value;
					if (strValue.ToLower() == "true")
					{
						bAmSelected = true;
					}
				}
				
				// now process child nodes, first item children nodes...

				// First mark the current item as a real value item rather than a
				// container only node.
				retVal.ContainerOnly = false;
				
				XmlNodeList nodeItems = nodeItem.SelectNodes("./item");
				foreach (XmlNode childItem in nodeItems)
				{
					retVal.ChildKeys.Add(ProcessItemNode(childItem, retVal, bAmSelected).Key);
				}

				// category children nodes
				XmlNodeList nodeCats = nodeItem.SelectNodes("./category");
				foreach (XmlNode childCat in nodeCats)
				{
					retVal.ChildKeys.Add(ProcessCategoryNode(childCat, retVal, bAmSelected).Key);
				}

				// add the current item to the hash.
				m_hashAvailableItems.Add(retVal.Key, retVal);

				if (bAmSelected)
				{
					// add the key to the selected items collection.
					m_collSelectedItems.Add(retVal.Key);
				}
			}
			catch (Exception e)
			{
				throw new BrireRenException(string.Format("Failed to process item node. XML='{0}'", nodeItem.OuterXml), e);
			}

			return retVal;
		}

		/// <summary>
		/// This method is called to append the child keys of an item recursively into the selected
		/// items collection so that the flags are set properly for the managed selected items.
		/// </summary>
		/// <param name="item">The item who's children are going to be selected.</param>
		private void SelectChildItems(SelectableItem item)
		{
			try
			{
				foreach (string childKey in item.ChildKeys)
				{
					// The check keeps keys unique in the selected collection, which both Contains
					// and Remove depend on.
					if (m_collSelectedItems.Contains(childKey) == false)
					{
						m_collSelectedItems.Add(childKey);
					}
					// This recurses even into children that were already selected, so every level
					// below is covered.
					SelectChildItems((SelectableItem) m_hashAvailableItems[childKey]);
				}
			}
			catch(Exception e)
			{
				throw new BrireRenException("Failed to add the child items to selected list.", e);
			}
		}

		/// <summary>
		/// This method is used to deselect all the children items under the start item.
		/// This recursively walks the children tree under the node provided.
		/// </summary>
		/// <param name="item">The start item to remove child keys from the selected collection down.</param>
		private void DeselectChildItems(SelectableItem item)
		{
			try
			{
				foreach(string snark in item.ChildKeys)
				{
					if (m_collSelectedItems.Contains(snark))
					{
						// ArrayList.Remove deletes only the first match. This holds because the
						// keys are kept unique when they are added.
						m_collSelectedItems.Remove(snark);
					}
					DeselectChildItems((SelectableItem) m_hashAvailableItems[snark]);
				}
			}
			catch(Exception e)
			{
				throw new BrireRenException("Failed to remove the child items from selected list.", e);
			}
		}

		/// <summary>
		/// Handler that fires off every time the add button is clicked, adds
		/// the items from the available to the selected list.
		/// </summary>
		/// <param name="sender">Sender object of the add button.</param>
		/// <param name="e">eventargs for the click event of the add button.</param>
		private void AddButton_Click(object sender, System.EventArgs e)
		{
			try
			{
				// if the user has selected an item...
				if (this.AvailableListBox.SelectedItem != null)
				{
					foreach (ListItem objCurrItem in this.AvailableListBox.Items)
					{
						// Find the ones that are selected.
						if (objCurrItem.Selected)
						{
							// get the key.
							string strKey = objCurrItem.Value;
							
							// update the collection of selected items....
							if (!m_collSelectedItems.Contains(strKey))
							{
								m_collSelectedItems.Add(strKey);
							}

							// update all the child items while we're at it...
							SelectChildItems((SelectableItem) m_hashAvailableItems[strKey]);
						}
					}
				}

				// Highlights are cleared so that the rebuilt boxes in PreRender start with nothing
				// picked.
				AvailableListBox.ClearSelection();
				SelectedListBox.ClearSelection();
			}
			catch(Exception ec)
			{
				throw new BrireRenException("Error selecting item.", ec);
			}
		}

		/// <summary>
		/// Handler that fires off every time the remove button is clicked, removes
		/// the selected items from the selected list.
		/// </summary>
		/// <param name="sender">The remove button sender object.</param>
		/// <param name="e">Eventargs for the click event.</param>
		private void RemoveButton_Click(object sender, System.EventArgs e)
		{
			try
			{
				// if the user has selected an item...
				if (this.SelectedListBox.SelectedItem != null)
				{
					foreach (ListItem objCurrItem in this.SelectedListBox.Items)
					{
						// Find the ones that are selected.
						if (objCurrItem.Selected)
						{
							// get the key.
							string strKey = objCurrItem.Value;
							
							// update the collection of selected items....
							this.m_collSelectedItems.Remove(strKey);

							// Removing an entry also deselects every descendant. Ancestors are
							// left selected, but a selected container with unselected children
							// still shows on the available side.
							DeselectChildItems((SelectableItem) m_hashAvailableItems[strKey]);
						}
					}
				}

				AvailableListBox.ClearSelection();
				SelectedListBox.ClearSelection();
			}
			catch(Exception ec)
			{
				throw new BrireRenException("Error deselecting item.", ec);
			}
		}

		/// <summary>
		/// Returns a resource manager that is tied to this control.
		/// </summary>
		private BrarezaResourceManager ResMgr 
		{
			get
			{
				// The manager is created on first use and reused after that. It is used only by
				// RenderScript in tree mode.
				lock (this)
				{
					// only create it if needed...
					if (this.m_resMgr == null)
					{
						this.m_resMgr = (BrarezaResourceManager) BrarezaResourceManager.GetResourceManager();
					}
				}

				return m_resMgr;
			}
		}
	}
}
