using System;
using System.Collections;
using System.Reflection;
using System.Xml;
using System.Web;
using ComponentArt.Web.UI;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Resources;
using System.Text;
using System.ComponentModel;

using Brareza.NS;
using Brareza.Common;
using Brareza.NS.Utilities;

namespace Brareza.NS.UI.Controls
{
	[DefaultProperty("Text"), 
	ToolboxData("<{0}:AddRemoveCtrl runat=server></{0}:AddRemoveCtrl>"),
	System.Runtime.InteropServices.Guid("ba0cdac6-edea-4e78-8a25-3496164427b5"),
	Obsolete("This class will be made internal to the platform.")]
	public class AggregateAddRemoveCtrl : WebControl, INamingContainer
	{
		//our private variables
		private int m_nTreeHeight;
		private Type m_objSelectableItemType;
		private string m_strItemImageName;
		private string m_strTreeIncludePath;
		private string m_strTreeImageDir;
		private string m_strTreeStructureXml;
		private string m_strTextCssClass;
		private string m_strTextAvailable;
		private string m_strTextSelected;
		private string m_strTextAdd;
		private string m_strTextAvg;
		private string m_strTextMin;
		private string m_strTextMax;
		private string m_strTextSum;
		private string m_strTextCount;
		private string m_strTextRemove;

		private int m_nListHeightRows;
		private bool m_bShowAsTrees;
		private Hashtable m_hashAvailableItems;
		private ArrayList m_collSelectedItems;
		private SelectableItem m_objInvisibleRootItem;
		private Hashtable m_hashCategories;
		private ListBox AvailableListBox;
		private ListBox SelectedListBox;
		private AddRemoveTreeCtrl SelectedTreeEx;
		private AddRemoveTreeCtrl AvailableTreeEx;
		private Button AddButton;
		private Button AvgButton;
		private Button SumButton;
		private Button MinButton;
		private Button MaxButton;
		private Button CountButton;
		private Button RemoveButton;
		[NonSerialized]
		private BrarezaResourceManager m_resMgr;

		/// <summary>
		/// Constructor for the control that we are going to be creating
		/// </summary>
		public AggregateAddRemoveCtrl()
		{
			m_nTreeHeight = 350;
			m_objSelectableItemType = typeof(string);
			m_strItemImageName = "";
			m_strTreeIncludePath = "";
			m_strTreeImageDir = "";
			m_strTreeStructureXml = "<root></root>";
			m_strTextCssClass = "";
			m_strTextAvailable = "";
			m_strTextSelected = "";
			m_strTextAdd = "";
			m_strTextAvg = "";
			m_strTextSum = "";
			m_strTextMin = "";
			m_strTextMax = "";
			m_strTextCount = "";
			m_strTextRemove = "";
			m_nListHeightRows = 20;
			m_bShowAsTrees = true;
			m_hashAvailableItems = new Hashtable();
			m_collSelectedItems = new ArrayList();
			m_hashCategories = new Hashtable();

			//this object is purely  a container for the other selectable items and 
			//works as the root of our system
			m_objInvisibleRootItem = new SelectableItem();
			m_objInvisibleRootItem.Name = "";
			// A random key keeps the hidden root from matching any key that comes from the XML.
			m_objInvisibleRootItem.Key = Guid.NewGuid().ToString("B");
			m_objInvisibleRootItem.Value = null;
			m_objInvisibleRootItem.ContainerOnly = true;
			m_objInvisibleRootItem.ChildKeys = new ArrayList();
		}

		#region Control Overrides
		/// <summary>
		/// This runs right at the very end of the event processing and as such starts drawing things.
		/// </summary>
		protected override void OnPreRender(EventArgs e)
		{
			// Tree mode needs the script registered with the tree client IDs, so both trees must
			// already exist when this runs.
			if(m_bShowAsTrees)//check to see what mode we are in
			{
				//Get our type so that we can find the script functions resource name.
				Type typ = System.Reflection.MethodBase.GetCurrentMethod().ReflectedType;

				//render the client side script if we are in tree mode.
				RenderScript(ResMgr, typ.FullName);

				//On postback the client-side moves live only in the selected tree, so read them back first.
				if(Page.IsPostBack)
				{
					m_collSelectedItems = GetSelectedItems();
				}

				//Ok we are going to build both trees from the base up.
				PopulateTrees();
			}
			else//we are in list box mode
			{
				//we are going to have to do it the sturdy way.
				PopulateListBoxes();
			}
		}

		/// <summary>
		/// This allows us to load the saved state/settings of our control
		/// </summary>
		protected override void LoadViewState(object savedState)
		{
			if (savedState != null)
			{
				// The indices must match the array built in SaveViewState. Entry 11 is the remove
				// text and entries 18 to 22 are the aggregate button texts, which is not the field
				// declaration order.
				object[] myState = (object[]) savedState;
				if (myState[0] != null)
					base.LoadViewState(myState[0]);
				if (myState[1] != null)
					m_nTreeHeight = (int) myState[1];
				if (myState[2] != null)
					m_objSelectableItemType = (Type) myState[2];
				if (myState[3] != null)
					m_strItemImageName = (string) myState[3];
				if (myState[4] != null)
					m_strTreeIncludePath = (string) myState[4];
				if (myState[5] != null)
					m_strTreeImageDir = (string) myState[5];
				if (myState[6] != null)
					m_strTreeStructureXml = (string) myState[6];
				if (myState[7] != null)
					m_strTextCssClass = (string) myState[7];
				if (myState[8] != null)
					m_strTextAvailable = (string) myState[8];
				if (myState[9] != null)
					m_strTextSelected = (string) myState[9];
				if (myState[10] != null)
					m_strTextAdd = (string) myState[10];
				if (myState[11] != null)
					m_strTextRemove = (string) myState[11];
				if (myState[12] != null)
					m_nListHeightRows = (int) myState[12];
				if (myState[13] != null)
					m_bShowAsTrees = (bool) myState[13];
				if (myState[14] != null)
					m_hashAvailableItems = (Hashtable)myState[14];
				if (myState[15] != null)
					m_collSelectedItems = (ArrayList) myState[15];
				if (myState[16] != null)
					m_objInvisibleRootItem = (SelectableItem) myState[16];
				if (myState[17] != null)
					m_hashCategories = (Hashtable) myState[17];
				if (myState[18] != null)
					m_strTextAvg = (string) myState[18];
				if (myState[19] != null)
					m_strTextSum = (string) myState[19];
				if (myState[20] != null)
					m_strTextMin = (string) myState[20];
				if (myState[21] != null)
					m_strTextMax = (string) myState[21];
				if (myState[22] != null)
					m_strTextCount = (string) myState[22];
				
			}//end of if we have some saved state to load
		}//end of LoadViewState(object) method

		/// <summary>
		/// This allows us to save the state of our control
		/// </summary>
		protected override object SaveViewState()
		{
			object baseState = base.SaveViewState();
			int nTreeHeight = m_nTreeHeight;
			Type objValueType = m_objSelectableItemType;
			string strItemImageName = m_strItemImageName;
			string strTreePath = m_strTreeIncludePath;
			string strTreeImageDir = m_strTreeImageDir;
			string strTreeStructure = m_strTreeStructureXml;
			string strCssClass = m_strTextCssClass;
			string strAvailable = m_strTextAvailable;
			string strSelected = m_strTextSelected;
			string strAdd = m_strTextAdd;
			string strAvg = m_strTextAvg;
			string strSum = m_strTextSum;
			string strMin = m_strTextMin;
			string strMax = m_strTextMax;
			string strCount = m_strTextCount;
			string strRemove = m_strTextRemove;
			int nHeight = m_nListHeightRows;
			bool bTreeMode = m_bShowAsTrees;
			Hashtable hashItems = m_hashAvailableItems;
			ArrayList collSelectItems = m_collSelectedItems;
			SelectableItem objRoot = m_objInvisibleRootItem;
			Hashtable hashCats = m_hashCategories;

			// Slot order is the view-state contract: LoadViewState reads index 11 as the remove
			// text and 18 to 22 as avg, sum, min, max and count. Moving or inserting an entry here
			// without mirroring it there restores values into the wrong fields.
			object state = new object[]{baseState, nTreeHeight, objValueType, strItemImageName,
										   strTreePath, strTreeImageDir, strTreeStructure, strCssClass, 
										   strAvailable, strSelected, strAdd, strRemove, nHeight, 
										   bTreeMode, hashItems, collSelectItems, objRoot, hashCats, strAvg, strSum, strMin, 
										   strMax, strCount};
			
			return state;
		}

		/// <summary>
		/// This method handles the actual drawing of the control... Also used to know when we should draw the control.
		/// </summary>
		protected override void CreateChildControls()
		{
			//Clear out any controls we may already have in our system.  This should make
			//this method dynamic and only have to recalculate the controls based on the 
			//dynamic structure
			Controls.Clear();

			//ensure that base child controls are created
			base.CreateChildControls();

			//create our items and add them to our collection of child controls
			Table mainTable = new Table();
			mainTable.CellPadding = 2;
			mainTable.CellSpacing = 0;
			mainTable.BorderWidth = Unit.Pixel(0);
			mainTable.Width = Unit.Percentage(100);

			//create our label row
			TableRow labelRow = new TableRow();

			//label for available box
			TableCell labelAvailCell = new TableCell();
			labelAvailCell.Text = AvailableLabelText;
			if(CssClass != "")
			{
				labelAvailCell.CssClass = CssClass;
			}
			labelAvailCell.Width = Unit.Percentage(45);
			labelRow.Cells.Add(labelAvailCell);

			//spacer cell
			TableCell spaceCell = new TableCell();
			spaceCell.Text = "&nbsp;";
			spaceCell.Width = Unit.Percentage(10);
			labelRow.Cells.Add(spaceCell);

			//label for selected box
			TableCell labelSelectCell = new TableCell();
			labelSelectCell.Text = SelectedLabelText;
			if(CssClass != "")
			{
				labelSelectCell.CssClass = CssClass;
			}
			labelSelectCell.Width = Unit.Percentage(45);
			labelRow.Cells.Add(labelSelectCell);
			mainTable.Rows.Add(labelRow);
			
			//Create our row where our boxes will actually go
			TableRow interactionRow = new TableRow();

			//available list cell
			TableCell availCell = new TableCell();
			if(m_bShowAsTrees)//two types of boxes
			{
				//create our trees
				AvailableTreeEx = new AddRemoveTreeCtrl();
				AvailableTreeEx.ID = "igAvailableEx";
				AvailableTreeEx.TreeHeight = TreeHeight;
				AvailableTreeEx.ImageDirectory = ImageDirectory;
				if(m_strItemImageName != "")
				{
					AvailableTreeEx.SetNodeImage("default", m_strItemImageName);
				}
				foreach(string strKey in m_hashCategories.Keys)
				{
					AvailableTreeEx.AddContainerImage(strKey, m_hashCategories[strKey].ToString());
				}
				availCell.Controls.Add(AvailableTreeEx);
			}
			else
			{
				//create our list boxes
				AvailableListBox = new ListBox();
				AvailableListBox.ID = "lbAvailable";
				AvailableListBox.Width = Unit.Percentage(100);
				AvailableListBox.Rows = ListRows;
				AvailableListBox.SelectionMode = ListSelectionMode.Multiple;
				availCell.Controls.Add(AvailableListBox);
			}
			interactionRow.Cells.Add(availCell);

			//middle cell
			TableCell middleCell = new TableCell();
			middleCell.HorizontalAlign = HorizontalAlign.Center;
			middleCell.VerticalAlign = VerticalAlign.Middle;
			AddButton = new Button();
			AddButton.Width = Unit.Pixel(70);
			AddButton.Text = AddButtonText;
			if(m_bShowAsTrees)
			{
				// In tree mode, moves happen in client script and return false, so no postback is
				// made. The selection is read back from the selected tree.
				AddButton.Attributes.Add("onclick", string.Format("javascript:{0}_Add();return false;", this.ClientID));
			}
			else
			{
				AddButton.Click += new EventHandler(AddButton_Click);
			}
			middleCell.Controls.Add(AddButton);

			//create our line breaks
			HtmlGenericControl objLineBreak = new HtmlGenericControl("br");
			middleCell.Controls.Add(objLineBreak);
			RemoveButton = new Button();
			RemoveButton.Width = Unit.Pixel(70);
			RemoveButton.Text = RemoveButtonText;
			if(m_bShowAsTrees)
			{
				RemoveButton.Attributes.Add("onclick", string.Format("javascript:{0}_Remove();return false;", this.ClientID));
			}
			else
			{
				RemoveButton.Click += new EventHandler(RemoveButton_Click);
			}
			middleCell.Controls.Add(RemoveButton);
			//create our line breaks
			objLineBreak = new HtmlGenericControl("br");
			middleCell.Controls.Add(objLineBreak);
			objLineBreak = new HtmlGenericControl("br");
			middleCell.Controls.Add(objLineBreak);
			AvgButton = new Button();
			AvgButton.Width = Unit.Pixel(70);
			AvgButton.Text = AvgButtonText;
			if(m_bShowAsTrees)
			{
				// Every aggregate button performs the same add as the Add button; the shown code
				// records no per-aggregate choice.
				AvgButton.Attributes.Add("onclick", string.Format("javascript:{0}_Add();return false;", this.ClientID));
			}
			else
			{
				AvgButton.Click += new EventHandler(AddButton_Click);
			}
			middleCell.Controls.Add(AvgButton);

			objLineBreak = new HtmlGenericControl("br");
			middleCell.Controls.Add(objLineBreak);
			SumButton = new Button();
			SumButton.Width = Unit.Pixel(70);
			SumButton.Text = SumButtonText;
			if(m_bShowAsTrees)
			{
				SumButton.Attributes.Add("onclick", string.Format("javascript:{0}_Add();return false;", this.ClientID));
			}
			else
			{
				SumButton.Click += new EventHandler(AddButton_Click);
			}
			middleCell.Controls.Add(SumButton);
			//create our line breaks
			objLineBreak = new HtmlGenericControl("br");
			middleCell.Controls.Add(objLineBreak);
			MinButton = new Button();
			MinButton.Width = Unit.Pixel(70);
			MinButton.Text = MinButtonText;
			if(m_bShowAsTrees)
			{
				MinButton.Attributes.Add("onclick", string.Format("javascript:{0}_Add();return false;", this.ClientID));
			}
			else
			{
				MinButton.Click += new EventHandler(AddButton_Click);
			}
			middleCell.Controls.Add(MinButton);
			//create our line breaks
			objLineBreak = new HtmlGenericControl("br");
			middleCell.Controls.Add(objLineBreak);
			MaxButton = new Button();
			MaxButton.Width = Unit.Pixel(70);
			MaxButton.Text = MaxButtonText;
			if(m_bShowAsTrees)
			{
				MaxButton.Attributes.Add("onclick", string.Format("javascript:{0}_Add();return false;", this.ClientID));
			}
			else
			{
				MaxButton.Click += new EventHandler(AddButton_Click);
			}
			middleCell.Controls.Add(MaxButton);
			//create our line breaks
			objLineBreak = new HtmlGenericControl("br");
			middleCell.Controls.Add(objLineBreak);
			CountButton = new Button();
			CountButton.Width = Unit.Pixel(70);
			CountButton.Text = CountButtonText;
			if(m_bShowAsTrees)
			{
				CountButton.Attributes.Add("onclick", string.Format("javascript:{0}_Add();return false;", this.ClientID));
			}
			else
			{
				CountButton.Click += new EventHandler(AddButton_Click);
			}
			middleCell.Controls.Add(CountButton);
			interactionRow.Cells.Add(middleCell);
			
			//selected list cell
			TableCell selectCell = new TableCell();
			if(m_bShowAsTrees)//two types of boxes
			{
				//create our trees
				SelectedTreeEx = new AddRemoveTreeCtrl();
				SelectedTreeEx.ID = "igSelectedEx";
				SelectedTreeEx.TreeHeight = TreeHeight;
				SelectedTreeEx.ImageDirectory = ImageDirectory;
				if(m_strItemImageName != "")
				{
					SelectedTreeEx.SetNodeImage("default", m_strItemImageName);
				}
				foreach(string strKey in m_hashCategories.Keys)
				{
					SelectedTreeEx.AddContainerImage(strKey, m_hashCategories[strKey].ToString());
				}
				selectCell.Controls.Add(SelectedTreeEx);
			}
			else
			{
				//create our list boxes
				SelectedListBox = new ListBox();
				SelectedListBox.ID = "lbSelected";
				SelectedListBox.Width = Unit.Percentage(100);
				SelectedListBox.Rows = ListRows;
				SelectedListBox.SelectionMode = ListSelectionMode.Multiple;
				selectCell.Controls.Add(SelectedListBox);
			}
			interactionRow.Cells.Add(selectCell);
			mainTable.Rows.Add(interactionRow);
			
			this.Controls.Add(mainTable);

			//indicate that we are done creating the controls for our system
			ChildControlsCreated = true;
		}

		/// <summary>
		/// Loads the XML structure on the first request and makes sure the child controls exist.
		/// </summary>
		protected override void OnLoad(EventArgs e)
		{
			// The XML is parsed only on first load. On postback the item table and selection come
			// back from view state instead.
			if(!Page.IsPostBack)
			{
				ProcessIncomingXml();
			}
			// Child controls must exist before postback events fire, because the list-mode button
			// handlers read the list boxes.
			EnsureChildControls();
			base.OnLoad(e);
		}
		#endregion
		#region Public Control Properties
		/// <summary>
		/// Type of value that we are expecting to be selected.
		/// </summary>
		public Type SelectableItemValueType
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
		/// Default image name that we are going to use for our selectable items.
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
		/// Path to where traversal is started in the Xml.
		/// </summary>
		public string IncludePath
		{
			get
			{
				return m_strTreeIncludePath;
			}
			set
			{
				// A trailing '/' is added unless the value already ends in '/' or '\', so "img"
				// becomes "img/". An empty string is kept as is, and null throws.
				if(value.Length > 0)
				{
					if(value[value.Length - 1] != '/' && value[value.Length - 1] != '\\')
					{
						m_strTreeIncludePath = value + '/';
					}
					else
					{
						m_strTreeIncludePath = value;
					}
				}
				else
				{
					m_strTreeIncludePath = value;
				}
			}
		}

		/// <summary>
		/// Directory relative to the current solution where the tree images are located.
		/// </summary>
		public string ImageDirectory
		{
			get
			{
				return m_strTreeImageDir;
			}
			set
			{
				if(value.Length > 0)
				{
					if(value[value.Length - 1] != '/' && value[value.Length - 1] != '\\')
					{
						m_strTreeImageDir = value + '/';
					}
					else
					{
						m_strTreeImageDir = value;
					}
				}
				else
				{
					m_strTreeImageDir = value;
				}
			}
		}

		/// <summary>
		/// The mode of the control we are going to be in.  True is tree mode, false is list mode.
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
		/// The height of the tree we are going to draw.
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
		/// The text for the available label.
		/// </summary>
		public string AvailableLabelText
		{
			get
			{
				return m_strTextAvailable;
			}
			set
			{
				m_strTextAvailable = value;
			}
		}

		/// <summary>
		/// The text for the selected label.
		/// </summary>
		public string SelectedLabelText
		{
			get
			{
				return m_strTextSelected;
			}
			set
			{
				m_strTextSelected = value;
			}
		}

		/// <summary>
		/// The text on the add button.
		/// </summary>
		public string AddButtonText
		{
			get
			{
				return m_strTextAdd;
			}
			set
			{
				m_strTextAdd = value;
			}
		}

		/// <summary>
		/// The text on the Average button.
		/// </summary>
		public string AvgButtonText
		{
			get
			{
				return m_strTextAvg;
			}
			set
			{
				m_strTextAvg = value;
			}
		}

		/// <summary>
		/// The text on the Sum button.
		/// </summary>
		public string SumButtonText
		{
			get
			{
				return m_strTextSum;
			}
			set
			{
				m_strTextSum = value;
			}
		}

		/// <summary>
		/// The text on the Minimum button.
		/// </summary>
		public string MinButtonText
		{
			get
			{
				return m_strTextMin;
			}
			set
			{
				m_strTextMin = value;
			}
		}

		/// <summary>
		/// The text on the Maximum button.
		/// </summary>
		public string MaxButtonText
		{
			get
			{
				return m_strTextMax;
			}
			set
			{
				m_strTextMax = value;
			}
		}

		/// <summary>
		/// The text on the count button.
		/// </summary>
		public string CountButtonText
		{
			get
			{
				return m_strTextCount;
			}
			set
			{
				m_strTextCount = value;
			}
		}

		/// <summary>
		/// The text on the remove button.
		/// </summary>
		public string RemoveButtonText
		{
			get
			{
				return m_strTextRemove;
			}
			set
			{
				m_strTextRemove = value;
			}
		}

		/// <summary>
		/// The CSS that we will be using for rendering.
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
		/// The height of the list box mode control.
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
		/// The XML to be parsed for this item.
		/// </summary>
		public string Xml
		{
			// Write-only. Setting it re-parses at once and replaces both the item table and the
			// current selection.
			set
			{
				m_strTreeStructureXml = value;
				ProcessIncomingXml();
			}
		}

		/// <summary>
		/// Returns the name / value pairs of the selected objects.  Uses the SelectableItemValueType to determine the type of object
		/// to return.
		/// </summary>
		public Hashtable SelectedItemsNameValues
		{
			get
			{
				Hashtable hashTable = new Hashtable();
				//get our selected keys from the tree if in tree mode
				if(m_bShowAsTrees)
				{
					// In tree mode the client-side moves are only reflected in the selected tree,
					// so the selection is rebuilt from that tree before reading it.
					m_collSelectedItems = GetSelectedItems();
				}
					
				//iterate through our collection and get all of those objects
				foreach(string strKey in m_collSelectedItems)
				{
					SelectableItem selectedItem = (SelectableItem)m_hashAvailableItems[strKey];
					// Categories are skipped, so only leaf items are returned.
					if(selectedItem.ContainerOnly == false)
					{
						string strName = selectedItem.Name;
						object objValue = null;
						if(SelectableItemValueType == typeof(Guid))
						{
							// Values are converted back to the configured type. Two selected items
							// with equal values make Hashtable.Add throw.
							objValue = new Guid(selectedItem.Value.ToString());
						}
						else
						{
							objValue = Convert.ChangeType(selectedItem.Value, SelectableItemValueType);
						}
						hashTable.Add(objValue, strName);
					}
				}

				return hashTable;
			}
		}
		#endregion
		#region Public Access Methods
		/// <summary>
		/// Adds / registers a selectable item type.
		/// </summary>
		/// <param name="strTypeName">The name of the type of object</param>
		/// <param name="strImageName">The name of the image to associate with this type of object.</param>
		public void CreateCategoryType(string strTypeName, string strImageName)
		{
			try
			{
				// A category type name that is already registered makes the Add throw, which is
				// rethrown with a wrapped message.
				m_hashCategories.Add(strTypeName, strImageName); 
			}
			catch(Exception e)
			{
				throw new Brareza.NS.Exceptions.BrireRenException("Failed to create and add a new selectable type.", e);
			}
		}
		#endregion
		#region Private Tree Methods
		private ArrayList GetSelectedItems()
		{
			ArrayList collReturn;
			try
			{
				collReturn = new ArrayList();
				SelectableItem node;
				
				//Iterate through the tree looking for selected nodes
				foreach(AddRemoveTreeCtrl.AddRemoveTreeNode treeNode in SelectedTreeEx.Items)
				{
					node = (SelectableItem)m_hashAvailableItems[(string)treeNode.Key];
					//check to see if we are not a container only
					if(node.ContainerOnly == false)
					{
						collReturn.Add(node.Key);
					}
				}
			}
			catch(Exception e)
			{
				throw new Brareza.NS.Exceptions.BrireRenException("Failed to get the selectable items from the selected tree.", e);
			}

			return collReturn;
		}

		/// <summary>
		/// We are going to run the script from within the console code resource package, not
		/// this wild embedded resource stuff.
		/// </summary>
		private void RenderScript(ResourceManager rm, string typeName)
		{
			try
			{
				StringBuilder sb = new StringBuilder();

				// Placeholders {0}, {1} and {2} in the resource script receive this control's
				// client ID and those of the available and selected trees, in that order.
				sb.Append(rm.GetString("ScriptFunctions_nonlocalized"));
                
				// Keying the block by UniqueID lets several instances on one page each register
				// their own script.
				Page.ClientScript.RegisterClientScriptBlock(typeof(AggregateAddRemoveCtrl), 
					this.UniqueID + "_ScriptFunctions", 
					string.Format(sb.ToString(), this.ClientID, AvailableTreeEx.ClientID, SelectedTreeEx.ClientID));
			}
			catch(Exception e)
			{
				throw new Brareza.NS.Exceptions.BrireRenException("Failed to render the client side script.", e);
			}
		}

		private void PopulateTrees()
		{
			try
			{
				//make sure that we are populating valid objects
				if(AvailableTreeEx != null && SelectedTreeEx != null)
				{
					//Clear out our objects
					AvailableTreeEx.ClearAll();
					SelectedTreeEx.ClearAll();
					//get our sorted list of top level items
					ArrayList keys = SortChildren(m_objInvisibleRootItem);

					//Iterate through our list of starting items.
					foreach(string strKey in keys)
					{
						//Build up both trees 
						BuildAvailableTree((SelectableItem)m_hashAvailableItems[strKey], "");
						BuildSelectedTree((SelectableItem)m_hashAvailableItems[strKey], "");
					}
				}
			}
			catch(Exception e)
			{
				throw new Brareza.NS.Exceptions.BrireRenException("An error occurred populating the available items in the trees.", e);
			}
		}
		#endregion
		#region Recursive Tree Methods
		/// <summary>
		/// This recursive function builds up the available items tree.
		/// </summary>
		private void BuildAvailableTree(SelectableItem currentItem, string strParentKey)
		{
			try
			{
				bool bAdd = false;
				//If the item is not in the selected list then let's add it... Both Containers and Regular Nodes.
				if(m_collSelectedItems.Contains(currentItem.Key) == false)
				{
					//we have an item we are going to need to add
					bAdd = true;
				}
			
				//If we are a container and we are flagged as selected
				//then let's check to see if we have any children who are not selected.
				if(currentItem.ContainerOnly && bAdd == false)
				{
					if(HasDeselectedChild(currentItem))
					{
						bAdd = true;
					}
				}

				string strKey = "", strName = "";
				//Check to see if we need to add the node.
				if(bAdd)
				{
					strName = currentItem.Name;
					strKey = currentItem.Key;
				
					if(currentItem.ContainerOnly)
					{
						//see if we have a special type of container
						if(m_hashCategories.ContainsKey(currentItem.Value.ToString()))
						{
							string strType = currentItem.Value.ToString();
							AvailableTreeEx.AddContainer(strKey, strName, strParentKey, strType);
						}
						else
						{	//It's a normal type container
							AvailableTreeEx.AddContainer(strKey, strName, strParentKey, "");
						}
					}
					else
					{	//It's a nom container type of node.
						AvailableTreeEx.AddNode(strKey, currentItem.Name, strParentKey);
					}
				}
				
				//get all of our children... sorted... in a list...
				ArrayList keys = SortChildren(currentItem);

				//Iterate through each item in our list and process it...
				foreach(string childKey in keys)
				{
					//Check to see if we have a valid node to serve as a parent
					if(strKey != "")
					{
						BuildAvailableTree((SelectableItem)m_hashAvailableItems[childKey], strKey);
					}
					else
					{
						//just use what we got from above.
						BuildAvailableTree((SelectableItem)m_hashAvailableItems[childKey], strParentKey);
					}
				}
			}
			catch(Exception e)
			{
				throw new Brareza.NS.Exceptions.BrireRenException("Failed to build the available item tree.", e);
			}
		}

		/// <summary>
		/// This recursive function builds up the Selected Items Tree.
		/// </summary>
		private void BuildSelectedTree(SelectableItem currentItem, string strParentKey)
		{
			try
			{
				bool bAdd = false;
				
				//See if we have an item that is in the selected collection.
				if(m_collSelectedItems.Contains(currentItem.Key))
				{
					bAdd = true;
				}
			
				//If we are a container and we are not flagged as selected
				//let's check to see if we should add it... if it has any selected children.
				if(currentItem.ContainerOnly && bAdd == false)
				{
					if(HasSelectedChild(currentItem))
					{
						bAdd = true;
					}
				}

				string strKey = "", strName = "";
				//Check to see if we need to add the node.
				if(bAdd)
				{
					strName = currentItem.Name;
					strKey = currentItem.Key;
				
					if(currentItem.ContainerOnly)
					{
						//see if we have a special type of container
						if(m_hashCategories.ContainsKey(currentItem.Value.ToString()))
						{
							string strType = currentItem.Value.ToString();
							SelectedTreeEx.AddContainer(strKey, strName, strParentKey, strType);
						}
						else
						{	//It's a normal type container
							SelectedTreeEx.AddContainer(strKey, strName, strParentKey, "");
						}
					}
					else
					{	//It's a non container type of node.
						SelectedTreeEx.AddNode(strKey, currentItem.Name, strParentKey);
					}
				}
				
				//get all of our children... sorted... in a list...
				ArrayList keys = SortChildren(currentItem);

				//Iterate through each item in our list and process it...
				foreach(string childKey in keys)
				{
					//Check to see if we have a valid node to serve as a parent
					if(strKey != "")
					{
						BuildSelectedTree((SelectableItem)m_hashAvailableItems[childKey], strKey);
					}
					else
					{
						//just use what we got from above.
						BuildSelectedTree((SelectableItem)m_hashAvailableItems[childKey], strParentKey);
					}
				}
			}
			catch(Exception e)
			{
				throw new Brareza.NS.Exceptions.BrireRenException("Failed to build the selected item tree.", e);
			}
		}
		#endregion
		#region List Box Methods
		private void PopulateListBoxes()
		{
			try
			{
				//make sure we have valid list boxes to work with
				if(AvailableListBox != null && SelectedListBox != null)
				{
					//clear out the current items in the boxes.
					AvailableListBox.Items.Clear();
					SelectedListBox.Items.Clear();
					//get our sorted list of top level items
					ArrayList keys = SortChildren(m_objInvisibleRootItem);

					//Iterate through our list of starting items.
					foreach(string strKey in keys)
					{
						//add these items to both list boxes
						AddItemListBoxes((SelectableItem)m_hashAvailableItems[strKey], "");
					}
				}
			}
			catch(Exception e)
			{
				throw new Brareza.NS.Exceptions.BrireRenException("An error occurred populating the available items in a list box.", e);
			}
		}

		private void AddItemListBoxes(SelectableItem currentItem, string strPrepend)
		{
			try
			{
				bool bAvail = false;
				bool bSel = false;
				
				//see where we are going to need to add this item.
				if(m_collSelectedItems.Contains(currentItem.Key))
				{
					bSel = true;
				}
				else
				{
					bAvail = true;
				}
			
				//Ok if we are a container then we really should be searching through our
				//children to ensure that we are either in the selected or available list.
				if(currentItem.ContainerOnly)
				{
					if(bSel == false)
					{
						if(HasSelectedChild(currentItem))
						{
							bSel = true;
						}
					}
					if(bAvail == false)
					{
						if(HasDeselectedChild(currentItem))
						{
							bAvail = true;
						}
					}
				}

				//Ok so we have a string that we are going to use as text in the list box.
				string strOutput = "";
				if(strPrepend != "")
				{
					// Display text is the backslash-joined ancestor path. Example: category "A"
					// holding item "B" shows as "A\B", while the list value stays the item key.
					strOutput = strPrepend + "\\";
				}
				//check to see if we are going to be adding anything to the available list.
				if(bAvail)
				{
					ListItem avail =  new ListItem(strOutput + currentItem.Name, currentItem.Key);
					AvailableListBox.Items.Add(avail);
				}
				
				//Check to see if we are going to add this to the selected list.
				if(bSel)
				{
					ListItem selected = new ListItem(strOutput + currentItem.Name, currentItem.Key);
					SelectedListBox.Items.Add(selected);
				}

				//Build our path... we need it to represent child items
				strOutput += currentItem.Name;
				
				//Now get to build our children
				ArrayList keys = SortChildren(currentItem);
				
				//Iterate through each child.
				foreach(string strKey in keys)
				{
					AddItemListBoxes((SelectableItem)m_hashAvailableItems[strKey], strOutput);
				}
			}
			catch(Exception e)
			{
				throw new Brareza.NS.Exceptions.BrireRenException("Failed to add item to list box.", e);
			}
		}
		#endregion
		#region Recursive Methods
		/// <summary>
		/// This method checks to see if the item has any bottom levels that are selected.
		/// </summary>
		private bool HasSelectedChild(SelectableItem currentItem)
		{
			bool bReturn = false;
			try
			{
				//Get the children of this element.
				foreach(string strKey in currentItem.ChildKeys)
				{
					// Only the direct children and their descendants count, never the item itself.
					// Once a match is found, bReturn stays true and deeper recursion is skipped
					// for the remaining children.
					if(m_collSelectedItems.Contains(strKey))
					{
						bReturn = true;
					}
					if(bReturn == false)
					{
						bReturn = HasSelectedChild((SelectableItem)m_hashAvailableItems[strKey]);
					}
				}
			}
			catch(Exception e)
			{
				throw new Brareza.NS.Exceptions.BrireRenException("Failed to check if the item had selected children.", e);
			}
			return bReturn;
		}

		/// <summary>
		/// This method checks to see if the item has any bottom levels that are deselected.
		/// </summary>
		private bool HasDeselectedChild(SelectableItem currentItem)
		{
			bool bReturn = false;
			try
			{
				//Get the children of this element.
				foreach(string strKey in currentItem.ChildKeys)
				{
					// A child that is missing from the selected list is enough. Deeper levels are
					// searched only while every child seen so far is selected.
					if(m_collSelectedItems.Contains(strKey) == false)
					{
						bReturn = true;
					}
					if(bReturn == false)
					{
						bReturn = HasDeselectedChild((SelectableItem)m_hashAvailableItems[strKey]);
					}
				}
			}
			catch(Exception e)
			{
				throw new Brareza.NS.Exceptions.BrireRenException("Failed to check if the item had any non selected children.", e);
			}
			return bReturn;
		}
		#endregion
		#region General Helper Methods
		/// <summary>
		/// This method returns back an alphabetically sorted List of Keys...
		/// This makes my life easier than having to implement comparers for
		/// sortedlist objects.
		/// </summary>
		private ArrayList SortChildren(SelectableItem currentItem)
		{
			ArrayList coll = new ArrayList();
			try
			{
				// Names are sorted separately and each is then looked up back in a list keyed by
				// item key. Example: children a="Beta", b="Alpha" give ValueList [Alpha, Beta],
				// then the key lookups give [b, a].
				ArrayList ValueList = new ArrayList();
				SortedList sortedList = new SortedList();
				
				//get our list of children keys
				foreach(string key in currentItem.ChildKeys)
				{
					//get the name out of the child item.
					ValueList.Add(((SelectableItem)m_hashAvailableItems[key]).Name);
					// Adding a child key that is already in the list throws, so a key listed twice
					// under one parent fails the sort.
					sortedList.Add(key, ((SelectableItem)m_hashAvailableItems[key]).Name);
				}

				//Sort the value list
				ValueList.Sort();
				int index;
				string strKey;
				//for each value entry
				foreach(string value in ValueList)
				{
					//Get the index of that item in the sorted list.
					index = sortedList.IndexOfValue(value);
					strKey = sortedList.GetKey(index).ToString();
					coll.Add(strKey);
					sortedList.RemoveAt(index);
				}
			}
			catch(Exception e)
			{
				throw new Brareza.NS.Exceptions.BrireRenException("An error occurred sorting the children of an item.", e);
			}

			return coll;
		}
		#endregion

		private void ClearTrees()
		{
			//Clear keys from object
			if(m_objInvisibleRootItem.ChildKeys.Count > 0)
			{
				m_objInvisibleRootItem.ChildKeys.Clear();
			}
			
			//clear items from available collection
			if(m_hashAvailableItems != null && m_hashAvailableItems.Count > 0)
			{
				m_hashAvailableItems.Clear();
			}

			//clear items from selected collection
			if(m_collSelectedItems != null && m_collSelectedItems.Count > 0)
			{
				m_collSelectedItems.Clear();
			}
		}

		private void ProcessIncomingXml()
		{
			try
			{
				//Clear out trees... since it is possible to do multiple loads.
				ClearTrees();
				
				//just going to assume we have valid Xml...
				//we need to create our starting Xml node.
				XmlDocument doc = new XmlDocument();
				// With no resolver set, external entities and DTDs are not fetched while the
				// supplied XML is parsed.
				doc.XmlResolver = null;
				doc.LoadXml(m_strTreeStructureXml);
				
				//Get our document element
				XmlNode rootNode = doc.DocumentElement;
				//Start processing our root nodes
				XmlNodeList items = rootNode.SelectNodes("./item");
				// All top-level items are added before any top-level categories, so document order
				// between the two kinds is not kept. SortChildren later reorders children by name
				// anyway.
				foreach(XmlNode node in items)
				{
					//Passing an item across will automatically cause the processor
					//to perform some processing to the object.
					m_objInvisibleRootItem.ChildKeys.Add(ProcessItemNode(node, m_objInvisibleRootItem, false).Key);
				}

				//Get any categories under the root level
				XmlNodeList categories = rootNode.SelectNodes("./category");
				foreach(XmlNode node in categories)
				{
					//handle sending a category node
					m_objInvisibleRootItem.ChildKeys.Add(ProcessCategoryNode(node, m_objInvisibleRootItem, false).Key);
				}
			}
			catch(Exception e)
			{
				throw new Brareza.NS.Exceptions.BrireRenException("An error occurred when loading in the XML for the control.", e);
			}
		}

		/// <summary>
		/// Processes the category node for us and performs the actual recursive calls
		/// </summary>
		private SelectableItem ProcessCategoryNode(System.Xml.XmlNode nodeCategory, SelectableItem parentItem, bool bParentSelected)
		{
			//init our item
			bool bSelectable = false;
			SelectableItem returnItem = new SelectableItem();
			returnItem.ChildKeys = new ArrayList();
			try
			{
				//parse our name
				if(nodeCategory.Attributes["name"] != null)
				{	//it's a required attribute
					returnItem.Name = nodeCategory.Attributes["name"].Value;
				}
				else
				{
					throw new Brareza.NS.Exceptions.BrireRenException("The category has no name attribute.");
				}

				//get our key for this item
				if(nodeCategory.Attributes["key"] != null)
				{
					returnItem.Key = nodeCategory.Attributes["key"].Value;
				}
				else
				{
					returnItem.Key = Guid.NewGuid().ToString("B");
				}

				//get our value of the node
				if(nodeCategory.Attributes["type"] != null)
				{
					// A category's type attribute becomes its Value. The tree builders compare it
					// against registered category names to choose a container image.
					returnItem.Value = nodeCategory.Attributes["type"].Value;
				}
				else
				{
					throw new Brareza.NS.Exceptions.BrireRenException("The item has no value attribute.");
				}

				//get our selected flag.
				if(bParentSelected)
				{	//if our parent category is marked as selected then all below should be as well.
					// A selected parent forces every descendant to be selected, and the
					// descendant's own selected attribute is ignored.
					bSelectable = bParentSelected;
				}
				else if(nodeCategory.Attributes["selected"] != null)
				{
					string strSelect = nodeCategory.Attributes["selected"].Value;
					// Only a case-insensitive "true" selects. Any other value, or no attribute,
					// leaves the item unselected.
					if(strSelect.ToLower() == "true")
					{
						bSelectable = true;
					}
				}
				
				//containers are not system selectable.
				returnItem.ContainerOnly = true;
				
				//get our items
				XmlNodeList items = nodeCategory.SelectNodes("./item");
				foreach(XmlNode node in items)
				{
					//Build the child nodes beneath this node
					returnItem.ChildKeys.Add(ProcessItemNode(node, returnItem, bSelectable).Key);
				}

				//Get any categories under this category.
				XmlNodeList categories = nodeCategory.SelectNodes("./category");
				foreach(XmlNode node in categories)
				{
					//handle sending a category node
					returnItem.ChildKeys.Add(ProcessCategoryNode(node, returnItem, bSelectable).Key);
				}
	
				//Add this object to the collection of objects.
				m_hashAvailableItems.Add(returnItem.Key, returnItem);
				//check to see if we are want to add this to the selected collection.
				if(bSelectable)
				{
					m_collSelectedItems.Add(returnItem.Key);
				}
			}
			catch(Exception e)
			{
				throw new Brareza.NS.Exceptions.BrireRenException(string.Format("Failed to process category node. XML='{0}'", nodeCategory.OuterXml), e);
			}

			return returnItem;
		}

		/// <summary>
		/// This is the basic building block for the entire control.  It should 
		/// be the method that is recalled in every recursive function and performs
		/// the heavy lifting as far as actual processing of new items, etc.
		/// </summary>
		private SelectableItem ProcessItemNode(System.Xml.XmlNode nodeItem, SelectableItem parentItem, bool bParentSelected)
		{
			bool bSelectable = false;
			SelectableItem returnItem = new SelectableItem();
			returnItem.ChildKeys = new ArrayList();
			try
			{
				//parse our name
				if(nodeItem.Attributes["name"] != null)
				{	//it's a required attribute
					returnItem.Name = nodeItem.Attributes["name"].Value;
				}
				else
				{
					throw new Brareza.NS.Exceptions.BrireRenException("The item has no name attribute.");
				}
				
				//get our key for this item
				if(nodeItem.Attributes["key"] != null)
				{
					returnItem.Key = nodeItem.Attributes["key"].Value;
				}
				else
				{
					returnItem.Key = Guid.NewGuid().ToString("B");
				}

				//get our value of the node
				if(nodeItem.Attributes["value"] != null)
				{
					//get our value.
					string strValue = nodeItem.Attributes["value"].Value;
					// Guid needs special handling because Convert.ChangeType cannot produce a Guid
					// from a string. A value that does not parse as the configured type throws
					// here.
					if(SelectableItemValueType == typeof(Guid))
					{
						returnItem.Value = new Guid(strValue);
					}
					else
					{
						returnItem.Value = Convert.ChangeType(strValue, SelectableItemValueType);
					}
				}
				else
				{
					throw new Brareza.NS.Exceptions.BrireRenException("The item has no value attribute.");
				}

				//get our selected flag.
				if(bParentSelected)
				{	//if our parent category is marked as selected then all below should be as well.
					bSelectable = bParentSelected;
				}
				else if(nodeItem.Attributes["selected"] != null)
				{
					string strSelect = nodeItem.Attributes["selected"].Value;
					if(strSelect.ToLower() == "true")
					{
						bSelectable = true;
					}
				}
				
				//containers are not system selectable.
				returnItem.ContainerOnly = false;

				//get our items
				XmlNodeList items = nodeItem.SelectNodes("./item");
				foreach(XmlNode node in items)
				{
					//Build the child nodes beneath this node
					returnItem.ChildKeys.Add(ProcessItemNode(node, returnItem, bSelectable).Key);
				}

				//Get any categories under this category.
				XmlNodeList categories = nodeItem.SelectNodes("./category");
				foreach(XmlNode node in categories)
				{
					//handle sending a category node
					returnItem.ChildKeys.Add(ProcessCategoryNode(node, returnItem, bSelectable).Key);
				}
	
				//Add this object to the collection of objects.
				m_hashAvailableItems.Add(returnItem.Key, returnItem);
				//check to see if we are want to add this to the selected collection.
				if(bSelectable)
				{
					m_collSelectedItems.Add(returnItem.Key);
				}
			}
			catch(Exception e)
			{
				throw new Brareza.NS.Exceptions.BrireRenException(string.Format("Failed to process item node. XML='{0}'", nodeItem.OuterXml), e);
			}
			return returnItem;
		}

		private void SelectChildItems(SelectableItem item)
		{
			try
			{
				foreach(string strKey in item.ChildKeys)
				{
					if(m_collSelectedItems.Contains(strKey) == false)
					{
						m_collSelectedItems.Add(strKey);
					}
					SelectChildItems((SelectableItem)m_hashAvailableItems[strKey]);
				}
			}
			catch(Exception e)
			{
				throw new Brareza.NS.Exceptions.BrireRenException("Failed to add the child items to selected list.", e);
			}
		}

		private void DeselectChildItems(SelectableItem item)
		{
			try
			{
				foreach(string strKey in item.ChildKeys)
				{
					//remove from our selected items list.
					if(m_collSelectedItems.Contains(strKey))
					{
						m_collSelectedItems.Remove(strKey);
					}

					//invoke our method recursively
					DeselectChildItems((SelectableItem)m_hashAvailableItems[strKey]);
				}
			}
			catch(Exception e)
			{
				throw new Brareza.NS.Exceptions.BrireRenException("Failed to remove the child items from selected list.", e);
			}
		}
		#region List Box Methods
		private void AddButton_Click(object sender, EventArgs e)
		{
			try
			{
				if(AvailableListBox.SelectedItem != null)
				{
					//Iterate through our selected item collection processing the items
					//1) to check if already in our collection and to add to collection
					//2) to select all child items and add to the collection.
					foreach(ListItem item in AvailableListBox.Items)
					{
						if(item.Selected)
						{
							string strKey = item.Value;
							if(m_collSelectedItems.Contains(strKey) == false)
							{
								m_collSelectedItems.Add(strKey);
							}
							// Adding an item also selects all of its descendants, and the Contains
							// checks keep keys unique in the list.
							SelectChildItems((SelectableItem)m_hashAvailableItems[strKey]);
						}
					}
				}
				AvailableListBox.ClearSelection();
				SelectedListBox.ClearSelection();
			}
			catch(Exception er)
			{
				throw new Brareza.NS.Exceptions.BrireRenException("Error selecting item.", er);
			}
		}

		private void RemoveButton_Click(object sender, EventArgs e)
		{
			try
			{
				if(SelectedListBox.SelectedItem != null)
				{
					//Iterate through our selected item collection removing each child item from
					//1) our selected collection
					//2) children items from selected collection
					foreach(ListItem item in SelectedListBox.Items)
					{
						if(item.Selected)
						{
							string strKey = item.Value;
							// Removing an item also deselects all of its descendants. Its
							// ancestors stay selected.
							m_collSelectedItems.Remove(strKey);
							DeselectChildItems((SelectableItem)m_hashAvailableItems[strKey]);
						}
					}
				}
				AvailableListBox.ClearSelection();
				SelectedListBox.ClearSelection();
			}
			catch(Exception er)
			{
				throw new Brareza.NS.Exceptions.BrireRenException("Error deselecting item.", er);
			}
		}
		#endregion
		#region Properties
		private BrarezaResourceManager ResMgr
		{
			get
			{
				// Lazy creation of the resource manager, done once per control instance.
				lock(this)
				{
					if(m_resMgr == null)
					{
						m_resMgr = (BrarezaResourceManager)BrarezaResourceManager.GetResourceManager();
					}
					return m_resMgr;
				}
			}
		}  
		#endregion

		/// <summary>
		/// Stored by value in the item table and in view state, so it must stay serializable.
		/// Because it is a struct, a copy taken out of the table carries the same ChildKeys list
		/// reference but its own Name, Key and Value.
		/// </summary>
		[Serializable]
		private struct SelectableItem
		{
			public string Name;
			public string Key;
			public object Value;
			public ArrayList ChildKeys;
			public bool ContainerOnly;
		}
	}
}
