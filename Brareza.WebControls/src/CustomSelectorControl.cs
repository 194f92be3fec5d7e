/*
 * Builds a two-pane selection dialog as one absolutely positioned div: a title, a left cell
 * holding the caller's Plugin control, and, in picklist mode, a column of move buttons and a grid
 * of chosen items, with a status bar and OK/Cancel buttons at the bottom. The constructor prepares
 * two-column tables keyed on ItemGuid. OnLoad builds the child tree and points the grid at this
 * control as its data provider. OnPreRender wires or disables the buttons, and RenderBeginTag
 * registers client objects and events. Grid callbacks edit the picklist table on the server. The
 * hidden OK callback either sends the chosen rows back to the browser or rebuilds them from client
 * parameters, then raises OkClicked.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Drawing.Design;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Xml;
using System.Resources;
using System.Reflection;
using System.Runtime.InteropServices;

using ComponentArt.Web.UI;

using Brareza.WebControls.Secure;
using Brareza.Profiling.CodeProfiling;

namespace Brareza.WebControls
{
	#region SelectorControlBase
	/// <summary>
	/// The base component for Association related modals.
	/// </summary>
	[
	ToolboxData("<{0}:SelectorControlBase runat=server></{0}:SelectorControlBase>"),
	ToolboxBitmap(typeof(CustomSelectorControl), "SelectorControlBase.SelectorControlBase.bmp"),
	RenderCssAndJSFiles(true, true),
	Guid("ba8cfbd0-8021-4b35-bea6-caa8074af32f")
	]
	public class CustomSelectorControl : BrarezaCompositeControl, IGridProvider, IProvider
	{
		#region Member Variables

		public event Brareza.WebControls.SelectorEventHandler OkClicked;

		/// <summary>
		/// GetCurrentMethod here runs inside this class's constructor, so ReflectedType is
		/// CustomSelectorControl even for a subclass, and every rm.GetString lookup reads this
		/// type's resources.
		/// </summary>
		protected ResourceManager rm = new ResourceManager(MethodInfo.GetCurrentMethod().ReflectedType);
		/// <summary>
		/// Must be set before OnLoad; it is placed in the left cell only when non-null.
		/// </summary>
		public WebControl Plugin;
		/// <summary>
		/// Grid that shows the chosen items in picklist mode; its rows come from picklistDataTable
		/// and are keyed by the ItemGuid column.
		/// </summary>
		protected GridControl picklist = new GridControl();
		private HtmlInputButton okButton = new HtmlInputButton();
		private HtmlInputButton cancelButton = new HtmlInputButton();
		/// <summary>
		/// Hidden server callback; its Callback event runs OnOkCallback, and on the client its
		/// completion calls okClicked.
		/// </summary>
		private CallBack okCallback = new CallBack();
		private HtmlInputButton addAll = new HtmlInputButton();
		private HtmlInputButton delButton = new HtmlInputButton();
		private HtmlInputButton addButton = new HtmlInputButton();
		private HtmlInputButton delAll = new HtmlInputButton();

		/// <summary>
		/// Container returned by GetGridData; the constructor adds picklistDataTable to it.
		/// </summary>
		private DataSet picklistData = new DataSet();
		private DataTable picklistDataTable = new DataTable();
		private string _AvailableResourceTypeText;
		private string _SelectedResourceTypeText;
		private string _NoResourceTypeFoundText;
		private string _NoResourceTypeSelectedText;
		private bool _ReadOnly;
		private string _ClientSideOnOkClick;
		private string _ClientSideOnCancelClick;

		private string selectionScript;

		//IProvider memebers
		private bool _ShowOkCancelButtons = true;
		/// <summary>
		/// Backing table for SelectedItems when UsePicklist is false; in picklist mode the getter
		/// ignores it.
		/// </summary>
		private DataTable _SelectedItems = new DataTable();
		private string _Title = string.Empty;
		private string _PicklistColumnName = string.Empty;
		private bool _UsePicklist = true;
		private bool _EnableAddAllButton = true;
		private string _ClientSideOnAddAllButtonClick = string.Empty;
		private string _ClientSideOnAddButtonClick = string.Empty;
		private string _ClientSideOnStatusUpdate = string.Empty;
		#endregion

		/// <summary>
		/// Constructor
		/// </summary>
		public CustomSelectorControl()
		{
			// Resource-driven defaults are set here, so a page that assigns these properties
			// afterwards overrides them.
			PicklistColumnName = rm.GetString("name");
			picklist.ID = "picklist";
			this.Title = rm.GetString("title");

			this.EnableScriptManager = true;
			
			// Columns added by name only have the string type, which lets OkSubmit_Click cast
			// their values with (string).
			_SelectedItems.Columns.Add("ItemGuid");
			_SelectedItems.Columns.Add("Name");
			// The ItemGuid primary key is what lets Rows.Contains and Rows.Find take a bare id in
			// AddSelectedItem, RemoveSelectedItem and the addItems callback, and it makes adding a
			// duplicate id throw.
			_SelectedItems.PrimaryKey = new DataColumn[] { _SelectedItems.Columns["ItemGuid"] };

			picklistDataTable.Columns.Add("ItemGuid");
			picklistDataTable.Columns.Add("Name");
			// Same shape and key as _SelectedItems, so either table works with the same row code.
			picklistDataTable.PrimaryKey = new DataColumn[] { picklistDataTable.Columns["ItemGuid"] };
			picklistData.Tables.Add(picklistDataTable);

			AvailableResourceTypeText = rm.GetString("availResType");
			SelectedResourceTypeText = rm.GetString("selectedResType");
			NoResourceTypeSelectedText = rm.GetString("NoResTypeSelected");
		}

		#region Public Properties
		[Description("Gets/Sets the text for the 'Available resources' label")]
		public string AvailableResourceTypeText
		{
			get{ return _AvailableResourceTypeText; }
			set{ _AvailableResourceTypeText = value; }
		}
		[Description("Gets/Sets the text for the 'Selected resources' label")]
		public string SelectedResourceTypeText
		{
			get{ return _SelectedResourceTypeText; }
			set{ _SelectedResourceTypeText = value; }
		}
		[Description("Gets/Sets the text for the 'No Resources Found' label")]
		public string NoResourceTypeFoundText
		{
			get{ return _NoResourceTypeFoundText; }
			set{ _NoResourceTypeFoundText = value; }
		}
		[Description("Gets/Sets the text for the 'No Resources Selected' label")]
		public string NoResourceTypeSelectedText
		{
			get{ return _NoResourceTypeSelectedText; }
			set{ _NoResourceTypeSelectedText = value; }
		}
		[Category( "Brareza" )]
		[Description("This property is meant to be used by a HierarchyControl or a ReadOnlyControl on the page.  Setting this property manually without having one of those controls will result in not all controls being disabled/enabled correctly.")]
		[Localizable(false)]
		public new bool Enabled
		{
			// Inverted view of the same _ReadOnly flag as ReadOnly: Enabled = false is exactly
			// ReadOnly = true. Because of new, the base WebControl.Enabled is left unchanged.
			get{ return !_ReadOnly; }
			set{ _ReadOnly = !value; }
		}
		[Description("This property is meant to be used by a HierarchyControl or a ReadOnlyControl on the page.  Setting this property manually without having one of those controls will result in not all controls being disabled/enabled correctly.")]
		[Category( "Brareza" )]
		[Localizable(false)]
		public bool ReadOnly
		{
			get{ return _ReadOnly; }
			set{ _ReadOnly = value; }
		}
		[Bindable(true)]
		[Category("Brareza")]
		[DefaultValue("")]
		[Localizable(false)]
		[Description("Enables whether the Ok and cancel buttons will be shown.")]
		public bool ShowOkCancelButtons
		{
			get{return _ShowOkCancelButtons;}
			set{_ShowOkCancelButtons = value;}
		}
		[Category( "Brareza" )]
		[Bindable(true)]
		[Localizable(true)]
		[DefaultValue("")]
		[Description("Gets/Sets the selected items.")]
		public DataTable SelectedItems
		{
			// In picklist mode the getter returns picklistDataTable, otherwise it returns
			// _SelectedItems. The setter writes the session entry and _SelectedItems.
			get
			{
				using(CodeProfiler.StartProfiling(this.GetType().FullName, "GetSelectedItems"))
				{
					if(UsePicklist)
					{
						return picklistDataTable;
					}
					else
					{
						return _SelectedItems;
					}
				}
			}
			set
			{
				if(UsePicklist)
				{
					// The session key is built from ID, e.g. ID "sel" gives
					// "SelectorPicklist_sel"; this needs a live HttpContext with session state.
					this.Context.Session["SelectorPicklist_" + ID] = value;
				}
				_SelectedItems = value;
			}
		}
		[Bindable(true)]
		[Localizable(false)]
		[Category( "Brareza" )]
		[DefaultValue("")]
		[Description("Gets/Sets the title at the top of the control.")]
		public string Title
		{
			get{return _Title;}
			set{_Title = value;}
		}
		[Bindable(true)]
		[Category( "Brareza" )]
		[Localizable(false)]
		[DefaultValue("")]
		[Description("Gets/Sets the text for the name column in the picklist")]
		public string PicklistColumnName
		{
			get{return _PicklistColumnName;}
			set{_PicklistColumnName = value;}
		}
		public override string ID
		{
			get{return base.ID;}
			set{base.ID = value;}
		}
		public bool UsePicklist
		{
			get{return _UsePicklist;}
			set{_UsePicklist = value;}
		}
		public bool EnableAddAllButton
		{
			get{return _EnableAddAllButton;}
			set{_EnableAddAllButton = value;}
		}
		public string ClientSideOnAddAllButtonClick
		{
			get{return _ClientSideOnAddAllButtonClick;}
			set{_ClientSideOnAddAllButtonClick = value;}
		}
		public string ClientSideOnAddButtonClick
		{
			get{return _ClientSideOnAddButtonClick;}
			set{_ClientSideOnAddButtonClick = value;}
		}
		public string ClientSideOnStatusUpdate
		{
			get{return _ClientSideOnStatusUpdate;}
			set{_ClientSideOnStatusUpdate = value;}
		}
		public string ClientSideOnOkClick
		{
			get{return _ClientSideOnOkClick;}
			set{_ClientSideOnOkClick = value;}
		}
		public string ClientSideOnCancelClick
		{
			get{return _ClientSideOnCancelClick;}
			set{_ClientSideOnCancelClick = value;}
		}

		#endregion Public Properties

		#region Public Methods

		public void AddSelectedItem(string name, string id)
		{
			// SelectedItems picks the table by mode. An id already present is ignored, so adding
			// ("Alice", "g1") twice leaves one row.
			if(!SelectedItems.Rows.Contains(id))
			{
				DataRow row = SelectedItems.NewRow();
				row["ItemGuid"] = id;
				row["Name"] = name;
				SelectedItems.Rows.Add(row);
			}
		}

		public void RemoveSelectedItem(string id)
		{
			// An unknown id is a no-op; Find relies on the ItemGuid primary key.
			if(SelectedItems.Rows.Contains(id))
			{
				DataRow row = SelectedItems.Rows.Find(id);
				SelectedItems.Rows.Remove(row);
			}
		}

		protected override void AddAttributesToRender(HtmlTextWriter writer)
		{
			// Absolute position with full width lets the inner divs anchor their top and bottom
			// offsets to this element.
			Style.Add( HtmlTextWriterStyle.Position, "absolute" );
			Style.Add( HtmlTextWriterStyle.Width, "100%" );
			base.AddAttributesToRender (writer);
		}


		protected override HtmlTextWriterTag TagKey
		{
			get
			{
				// The outer element is a div, so the style set here and in RenderBeginTag goes on
				// that div.
				return HtmlTextWriterTag.Div;
			}
		}

		public void ClearDataCache()
		{
			// Delegates to the grid to drop its cached data and its columns.
			picklist.ClearGridDataCache();
			picklist.ClearGridColumns();
		}

		#endregion

		#region Page Event Handlers

		/// <summary>
		/// The OnLoad override, needed in order to process WebControl child 
		/// controls.
		/// </summary>
		protected override void OnLoad( EventArgs e )
		{
			using(CodeProfiler.StartProfiling(this.GetType().FullName, "OnLoad"))
			{
				// The grid is told to pull data from this control, and the working table is then
				// read back from the grid's DataSource as its first table, so later row edits act
				// on that table.
				picklist.DataProvider = this;
				picklistDataTable = ((DataSet)picklist.DataSource).Tables[0];

				DialogTitleControl dtc = new DialogTitleControl();
				dtc.ID = "dtc";

				// Registered under "dialogTitle" so client script can reach the title control by
				// that name.
				this.ScriptManager.ClientObjects.AddControl("dialogTitle", dtc, ScriptManager.ClientObject.ServerControlType.ClientObject );

				dtc.Text = this.Title;
				this.Controls.Add(dtc);

				HtmlGenericControl gridDiv = new HtmlGenericControl("div");
				gridDiv.ID = "gridDiv";
				gridDiv.Style.Add(HtmlTextWriterStyle.Position, "absolute");
				// Top 40px and bottom 42px leave room for the title above and the status bar
				// below, and left/right 11px inset the panes.
				gridDiv.Style.Add(HtmlTextWriterStyle.Top, "40px");
				gridDiv.Style.Add("bottom", "42px");
				gridDiv.Style.Add("left", "11px");
				gridDiv.Style.Add("right", "11px");
				this.ScriptManager.ClientObjects.AddControl("gridDiv", gridDiv, ScriptManager.ClientObject.ServerControlType.HtmlElement );
			
				HtmlTable container = new HtmlTable();
				HtmlTableRow containerRow = new HtmlTableRow();

				container.Style.Add(HtmlTextWriterStyle.Width, "100%");
				container.Style.Add(HtmlTextWriterStyle.Height, "100%");
				container.Style.Add(HtmlTextWriterStyle.BackgroundColor, "white");
				container.Style.Add(HtmlTextWriterStyle.Position, "relative");

				// The header row has three cells that line up with the plugin cell, the button
				// column and the selected-items cell in the row below; it is only built when those
				// columns exist.
				if(UsePicklist)
				{
					HtmlTableRow headerRow = new HtmlTableRow();
					HtmlTableCell headerLableCell = new HtmlTableCell();

					headerLableCell.Style.Add(HtmlTextWriterStyle.Padding, "2px 0px 3px 3px");
					headerLableCell.Style.Add(HtmlTextWriterStyle.Height, "16px");	// Kludge, table will not size properly without this.
					LabelControl headerLable = new LabelControl();
					headerLable.Style.Add(HtmlTextWriterStyle.FontSize, "11px");
					headerLable.Style.Add(HtmlTextWriterStyle.FontFamily, "Verdana, Arial, Sans-serif");
					headerLable.Style.Add(HtmlTextWriterStyle.WhiteSpace, "nowrap");
					headerLable.Text = this.AvailableResourceTypeText + ":";
					headerLableCell.Controls.Add(headerLable);
					headerRow.Cells.Add(headerLableCell);

					// Empty cell that sits above the move-button column.
					HtmlTableCell headerSpacer = new HtmlTableCell();
					headerRow.Cells.Add(headerSpacer);

					HtmlTableCell selectedResourceLabelCell = new HtmlTableCell();
					selectedResourceLabelCell.Style.Add(HtmlTextWriterStyle.Padding, "2px 0px 3px 3px");
					selectedResourceLabelCell.Style.Add(HtmlTextWriterStyle.Height, "16px");	// Kludge, table will not size properly without this.
					LabelControl selectedResourceLabel = new LabelControl();
					selectedResourceLabel.Style.Add(HtmlTextWriterStyle.FontSize, "11px");
					selectedResourceLabel.Style.Add(HtmlTextWriterStyle.FontFamily, "Verdana, Arial, Sans-serif");
					selectedResourceLabel.Style.Add(HtmlTextWriterStyle.WhiteSpace, "nowrap");
					selectedResourceLabel.Text = this.SelectedResourceTypeText + ":";
					selectedResourceLabelCell.Controls.Add(selectedResourceLabel);
					headerRow.Cells.Add(selectedResourceLabelCell);
					// Putting the header in the table
					container.Rows.Add(headerRow);
				}

				
				//--------------------------------- Available Resources Columns

				// Available Resources
				// Container Td
				HtmlTableCell containerTd = new HtmlTableCell();
				containerTd.Style.Add(HtmlTextWriterStyle.VerticalAlign, "top");
				containerTd.Style.Add(HtmlTextWriterStyle.Position, "relative");
				containerTd.Style.Add(HtmlTextWriterStyle.Padding, "0px");
				containerTd.Style.Add(HtmlTextWriterStyle.Height, "100%");
				containerTd.Style.Add("border", "1px solid silver");

				// With no Plugin the left cell stays empty but is still added.
				if(this.Plugin != null)
				{
					containerTd.Controls.Add(this.Plugin);
				}
				
				
				containerRow.Cells.Add(containerTd);
				//--------------------------------- Add Remove Buttons Column
				HtmlTableCell selectorButtons;

				// Without a picklist the content row holds only the plugin cell, and no move
				// buttons or grid are created.
				if(UsePicklist)
				{
					// Selector Buttons
					selectorButtons = new HtmlTableCell();
					selectorButtons.Style.Add(HtmlTextWriterStyle.Padding, "42px 3px 60px 3px");
					selectorButtons.Style.Add(HtmlTextWriterStyle.TextAlign, "center");
					selectorButtons.Style.Add(HtmlTextWriterStyle.VerticalAlign, "middle");
					selectorButtons.Style.Add(HtmlTextWriterStyle.Width, "30px");

					// When add-all is off the button is never added to the tree, and OnPreRender
					// and ReadOnly handling skip it as well.
					if(EnableAddAllButton)
					{
						this.addAll.Style.Add(HtmlTextWriterStyle.Margin, "auto");
						this.addAll.Style.Add(HtmlTextWriterStyle.Display, "block");
						this.addAll.Style.Add(HtmlTextWriterStyle.Padding, "0px");
						this.addAll.Style.Add(HtmlTextWriterStyle.Width, "30px");
						// Button captions are fixed glyphs; only the tooltips come from resources.
						this.addAll.Value = ">>";
						this.addAll.Attributes.Add("title", this.rm.GetString("addAll"));
						selectorButtons.Controls.Add(this.addAll);
					}
				
					this.addButton.Style.Add(HtmlTextWriterStyle.Margin, "auto");
					this.addButton.Style.Add(HtmlTextWriterStyle.Display, "block");
					this.addButton.Style.Add(HtmlTextWriterStyle.Padding, "0px");
					this.addButton.Style.Add(HtmlTextWriterStyle.Width, "30px");
					this.addButton.Value = ">";
					this.addButton.Attributes.Add("title", this.rm.GetString("AddSelected"));
					selectorButtons.Controls.Add(this.addButton);

					this.delButton.Style.Add(HtmlTextWriterStyle.Margin, "auto");
					this.delButton.Style.Add(HtmlTextWriterStyle.Display, "block");
					this.delButton.Style.Add(HtmlTextWriterStyle.Padding, "0px");
					this.delButton.Style.Add(HtmlTextWriterStyle.Width, "30px");
					this.delButton.Value = "<";
					this.delButton.Attributes.Add("title", this.rm.GetString("removeFromSelected"));
					selectorButtons.Controls.Add(this.delButton);

					this.delAll.Style.Add(HtmlTextWriterStyle.Margin, "auto");
					this.delAll.Style.Add(HtmlTextWriterStyle.Display, "block");
					this.delAll.Style.Add(HtmlTextWriterStyle.Padding, "0px");
					this.delAll.Style.Add(HtmlTextWriterStyle.Width, "30px");
					this.delAll.Value = "<<";
					this.delAll.Attributes.Add("title", this.rm.GetString("removeAll"));
					selectorButtons.Controls.Add(this.delAll);

					//------------------------------------------------- Selected Resources Columns
					// Selected Resources
					// Container Td
					HtmlTableCell containerSelecteTd = new HtmlTableCell();
					containerSelecteTd.Style.Add(HtmlTextWriterStyle.VerticalAlign, "top");
					containerSelecteTd.Style.Add(HtmlTextWriterStyle.Position, "relative");
					containerSelecteTd.Style.Add(HtmlTextWriterStyle.BackgroundColor, "aliceblue");
					containerSelecteTd.Style.Add(HtmlTextWriterStyle.Padding, "0px");
					containerSelecteTd.Style.Add("border", "1px solid silver");
					containerSelecteTd.Style.Add(HtmlTextWriterStyle.Width, "260px");
					// GridControl
					this.picklist.EnableViewState=false;

					this.picklist.ShowEdit = false;
					this.picklist.ShowRefresh = false;
					this.picklist.ShowAdvancedSearchButton = false;
					this.picklist.ShowSearch = false;
					this.picklist.AllowGrouping = false;
					this.picklist.EnableContextMenu = false;
					this.picklist.AllowEdit = false;
					this.picklist.ShowDelete = false;
					this.picklist.FillContainer = false;
					this.picklist.UseInternalGridCallback=true;
					// Matches the ItemGuid primary key, so grid rows and table rows share one id.
					this.picklist.DataKeyField = "ItemGuid";
					this.picklist.ScrollbarMode = ScrollbarModes.On;
					this.picklist.EmptyGridText = NoResourceTypeSelectedText;
					this.picklist.CssClassRow="SelectorRow";
					this.picklist.CssClassAlternatingRow="SelectorRowEvens";

					GridControlColumn guidColumn = new GridControlColumn();
					// The id column is hidden but kept so each grid row still carries its
					// ItemGuid, while only Name is shown.
					guidColumn.Visible = false;
					guidColumn.EnableSearching = false;
					guidColumn.DataField = "ItemGuid";
					this.picklist.GridControlColumns.Add(guidColumn);

					GridControlColumn nameColumn = new GridControlColumn();
					nameColumn.DataField = "Name";
					nameColumn.HeadingText = this.PicklistColumnName;
					this.picklist.GridControlColumns.Add(nameColumn);

					containerSelecteTd.Controls.Add(this.picklist);
				

    				//------------------------------------------------- 
					containerRow.Cells.Add(selectorButtons);
					containerRow.Cells.Add(containerSelecteTd);
					// Grid callbacks such as remove, removeAll, loadXml and addItems reach
					// picklist_GridBeforeCallback only in picklist mode, where this handler is
					// attached.
					picklist.GridBeforeCallback += new Brareza.WebControls.GridCallbackEventHandler(picklist_GridBeforeCallback);
				}

				//------------------------------------------------- End Table
				container.Rows.Add(containerRow);
				//------------------------------------------------- 
				gridDiv.Controls.Add(container);
				//------------------------------------------------- 
				this.Controls.Add(gridDiv);
				//------------------------------------------------- Start of status controls
				HtmlGenericControl statusDiv = new HtmlGenericControl("div");
				statusDiv.Style.Add(HtmlTextWriterStyle.FontWeight, "bold");
				statusDiv.Style.Add(HtmlTextWriterStyle.FontSize, "11px");
				statusDiv.Style.Add(HtmlTextWriterStyle.FontFamily, "Verdana, Arial, sans-serif");
				statusDiv.Style.Add(HtmlTextWriterStyle.BackgroundColor, "whitesmoke");
				statusDiv.Style.Add(HtmlTextWriterStyle.PaddingBottom, "5px");
				statusDiv.Style.Add(HtmlTextWriterStyle.PaddingTop, "5px");
				statusDiv.Style.Add(HtmlTextWriterStyle.TextAlign, "right");
				statusDiv.Style.Add(HtmlTextWriterStyle.WhiteSpace, "nowrap");
				statusDiv.Style.Add("border-top", "1px solid lightgrey");
				statusDiv.Style.Add("bottom", "0px");
				statusDiv.Style.Add(HtmlTextWriterStyle.Width, "100%");
				statusDiv.Style.Add(HtmlTextWriterStyle.Position, "absolute");
				
				LabelControl selectedLable = new LabelControl();
				selectedLable.ID = "statusText";
				statusDiv.Controls.Add(selectedLable);
				// Registered as "selectedNumberCell" so client script can write the selected count
				// into this label.
				this.ScriptManager.ClientObjects.AddControl("selectedNumberCell", selectedLable, ScriptManager.ClientObject.ServerControlType.HtmlElement );

				okButton.ID = "okButton";

				// Wrapped in double quotes so the client object receives these values as string
				// literals rather than raw script.
				this.ScriptManager.ClientObjects.ModifyClientObject("pleaseWaitText", "\"" + rm.GetString("pleaseWait") + "\"" );
				this.ScriptManager.ClientObjects.ModifyClientObject("okText", "\"" + rm.GetString("ok") + "\"" );

				okButton.Value = rm.GetString("ok");
				okButton.Style.Add(HtmlTextWriterStyle.Width, "75px");
				okButton.Style.Add(HtmlTextWriterStyle.FontSize, "11px");
				okButton.Style.Add(HtmlTextWriterStyle.MarginRight, "3px");
				okButton.Style.Add(HtmlTextWriterStyle.MarginLeft, "10px");

				cancelButton.ID = "cancelButton";
				cancelButton.Value = rm.GetString("cancel");
				cancelButton.Style.Add(HtmlTextWriterStyle.Width, "75px");
				cancelButton.Style.Add(HtmlTextWriterStyle.MarginRight, "10px");
				cancelButton.Style.Add(HtmlTextWriterStyle.FontSize, "11px");

				// Both buttons are configured whatever the setting, but they only join the control
				// tree, and get client handlers, when ShowOkCancelButtons is true.
				if( ShowOkCancelButtons == true )
				{
					this.ScriptManager.ClientObjects.AddControl("okButton", okButton, ScriptManager.ClientObject.ServerControlType.HtmlElement );
					// This click handler swaps in the wait text; RenderBeginTag adds a second
					// click handler on the same button that starts the OK flow.
					this.ScriptManager.ClientEvents.Add( okButton, "click", "#thisObj.setOkWaitText()" );
					statusDiv.Controls.Add(okButton);
					statusDiv.Controls.Add(cancelButton);
				}
				//-------------------------------------------------
				Controls.Add(statusDiv);
				//-------------------------------------------------
				okCallback.ID = "okCallback";
				// The callback is hidden; it is only a transport for the OK round trip.
				okCallback.Style.Add(HtmlTextWriterStyle.Display, "none");
				// When the callback is called OnOkCallback will be sent a callback event
				okCallback.Content = new ComponentArt.Web.UI.CallBackContent();
				okCallback.Callback += new ComponentArt.Web.UI.CallBack.CallbackEventHandler(OnOkCallback);
				Controls.Add(okCallback);
				//-------------------------------------------------

				base.OnLoad(e);
			}
		}

		protected override void OnPreRender( System.EventArgs e )
		{

			// Read-only turns off the OK button and every move button, whatever client handlers
			// were supplied.
			if( ReadOnly )
			{
				okButton.Attributes.Add("disabled", "true");

				if( UsePicklist )
				{
					if(EnableAddAllButton)
					{
						addAll.Attributes.Add("disabled", "true");
					}

					delButton.Disabled = true;
					addButton.Disabled = true;
					delAll.Disabled = true;
				}
			}


			if(UsePicklist)
			{
					
				// Rebinding here, after any callback handler has changed picklistDataTable, makes
				// the grid render the current rows.
				picklist.DataSource = picklistDataTable;
				// Handler names are built from ClientID, e.g. ClientID "ctl00_sel" gives
				// "ctl00_sel.removeItems", so a double-clicked row is removed from the selection.
				picklist.ClientSideOnRowDoubleClick = this.ClientID + ".removeItems";
				picklist.ClientSideOnCallbackComplete = this.ClientID + ".updateSelectedCount";
		
				if(EnableAddAllButton)
				{
					// Add-all is only live when a client handler name is given and the control is
					// editable; otherwise it is disabled. The handler name is passed to the client
					// object.
					if(! String.IsNullOrEmpty(ClientSideOnAddAllButtonClick) && !this.ReadOnly)
					{
						addAll.Attributes.Add("onclick", this.ClientID + ".addAllItems(); return false;");
						this.ScriptManager.ClientObjects.ModifyClientObject("clientSideOnAddAllButton", ClientSideOnAddAllButtonClick );
					}
					else
					{
						addAll.Disabled = true;
					}
				}			

				// Same rule as add-all: no handler name or read-only means a disabled add button.
				if(! String.IsNullOrEmpty(ClientSideOnAddButtonClick) && !this.ReadOnly)
				{
					addButton.Attributes.Add("onclick", this.ClientID + ".addItems(); return false;");
					this.ScriptManager.ClientObjects.ModifyClientObject("clientSideOnAddButton", ClientSideOnAddButtonClick );
				}
				else
				{
					addButton.Disabled = true;
				}
			
				// Remove buttons need no external handler; they are only wired when editable, and
				// when read-only they were already disabled above.
				if(!this.ReadOnly)
				{
					delButton.Attributes.Add("onclick", this.ClientID + ".removeItems(); return false;");
					delAll.Attributes.Add("onclick", this.ClientID + ".removeAllItems(); return false;");
				}
			}



			base.OnPreRender(e);
		}



		public override void RenderBeginTag(HtmlTextWriter writer)
		{
			using(CodeProfiler.StartProfiling(this.GetType().FullName, "RenderBeginTag"))
			{
				// Full height plus the stylesheet below make the control fill the browser window.
				Style.Add(HtmlTextWriterStyle.FontSize, "11px" );
				Style.Add(HtmlTextWriterStyle.FontFamily, "Verdana, arial, Sans-serif" );
				Style.Add(HtmlTextWriterStyle.Height, "100%");

				// These rules go to the whole page, not only this control: html, body and form
				// lose margins, take full height and hide overflow.
				writer.WriteLine("<style type=\"text/css\">");
				writer.WriteLine("HTML{margin: 0px;padding: 0px;height: 100%;overflow: hidden;}");
				writer.WriteLine("body{margin: 0px;padding: 0px;height: 100%;overflow: hidden;}");
				writer.WriteLine("form{margin: 0px;padding: 0px;height: 100%;overflow: hidden;}");
				writer.WriteLine("</style>");
			
				writer.WriteLine(this.selectionScript);

				// The grid is only exposed to script when it was built in OnLoad.
				if( this.UsePicklist )
				{
					this.ScriptManager.ClientObjects.AddControl("picklist", picklist, ScriptManager.ClientObject.ServerControlType.ClientObject );
				}

				this.ScriptManager.ClientObjects.AddControl( "okCallback", okCallback, ScriptManager.ClientObject.ServerControlType.ClientObject );

				this.ScriptManager.ClientObjects.ModifyClientObject( "defaultTitle", "\"" + this.Title + "\"" );
				// Written as a bare JavaScript boolean: ReadOnly false gives "true".
				this.ScriptManager.ClientObjects.ModifyClientObject( "enabled", (! _ReadOnly).ToString().ToLower() );
				this.ScriptManager.ClientObjects.ModifyClientObject("selectedText", "\"" + rm.GetString("itemsSelected") + "\"" );

				// Optional handlers are only passed to the client object when a name was given.
				if( this.ClientSideOnOkClick != null && this.ClientSideOnOkClick != String.Empty )
				{
					this.ScriptManager.ClientObjects.ModifyClientObject("clientSideOnOkClick", this.ClientSideOnOkClick );
				}
				
				if( this.ClientSideOnStatusUpdate != null && this.ClientSideOnStatusUpdate != String.Empty )
				{
					this.ScriptManager.ClientObjects.ModifyClientObject("clientSideOnStatusUpdate", this.ClientSideOnStatusUpdate );
				}
 
				// fixIE runs once at startup and again on every window resize.
				this.ScriptManager.ClientEvents.Add( "window", "resize", "#thisObj.fixIE()" );
				this.ScriptManager.ClientObjects.ExecuteScript("#thisObj.fixIE()");


				// After the OK callback returns, the client object's okClicked runs, so in
				// picklist mode the server has already raised OkClicked before the client-side OK
				// logic.
				okCallback.ClientEvents.CallbackComplete = new ClientEvent( "function(){" + this.ClientID + ".okClicked();}" ); 

				if( this.ShowOkCancelButtons == true )
				{
					// In picklist mode OK first posts to okCallback so the server can report the
					// chosen rows; otherwise the client handles OK directly and its callback must
					// send the guid and name lists as parameters.
					if( UsePicklist )
					{
						this.ScriptManager.ClientEvents.Add( okButton, "click", "#thisObj.okCallback.callback();" );
					}
					else
					{
						this.ScriptManager.ClientEvents.Add( okButton, "click", "#thisObj.okClicked();" );
					}
				}

				string cancelString = string.Empty;
				// A given cancel handler is called before the dialog's own cancel, e.g. "closeMe"
				// gives "closeMe(); #thisObj.onDialogCancel();".
				if( this.ClientSideOnCancelClick != null && this.ClientSideOnCancelClick != String.Empty )
				{
					cancelString = cancelString + ClientSideOnCancelClick + "(); ";
				}
				cancelString = cancelString + "#thisObj.onDialogCancel();";
				if( this.ShowOkCancelButtons == true )
				{
					this.ScriptManager.ClientEvents.Add( cancelButton, "click", cancelString );
				}


				// dom
				this.ID += "_dom";
				// The outer div is written while ID carries the "_dom" suffix added above, and the
				// next line strips it again so ID is unchanged after rendering.
				base.RenderBeginTag (writer);
				this.ID = this.ID.Replace("_dom","");
			}
		}

		#endregion

		#region Submit Button Event Handlers

		private void OkSubmit_Click(object sender, System.EventArgs e)
		{
			// Both arrays are sized to the row count and filled in row order, so selectedGuids[i]
			// and selectedNames[i] describe the same row.
			SelectorEventArgs selectorEventArgs = new SelectorEventArgs();
			selectorEventArgs.selectedGuids = new string[SelectedItems.Rows.Count];
			selectorEventArgs.selectedNames = new string[SelectedItems.Rows.Count];


			for(int counter = 0;counter<SelectedItems.Rows.Count;counter++)
			{
				selectorEventArgs.selectedGuids[counter] = (string)SelectedItems.Rows[counter]["ItemGuid"];
				selectorEventArgs.selectedNames[counter] = (string)SelectedItems.Rows[counter]["Name"];
			}

			// The event is raised only when a handler is attached.
			if(OkClicked != null)
				OkClicked(this, selectorEventArgs);
		}

		private void OnOkCallback(object sender, CallBackEventArgs e)
		{
			string[] guids = null, names = null;
			string joinedGuids = "", joinedNames = "";

			// In picklist mode the server is the source of truth, so the chosen rows are
			// serialized back to the browser.
			if(UsePicklist)
			{
				// Construct a string of "guid~~~guid~~~guid~~~guid~+~name~~~name~~~name~~~name"
				guids = new string[SelectedItems.Rows.Count];
				names = new string[SelectedItems.Rows.Count];
				int counter = 0;

				foreach(DataRow row in SelectedItems.Rows)
				{
					guids[counter] = row["ItemGuid"].ToString();
					names[counter] = row["Name"].ToString();

					// Each value is followed by "~~~"; the trailing separator is cut below. Rows
					// g1/Alice and g2/Bob give "g1~~~g2~+~Alice~~~Bob".
					joinedGuids = joinedGuids + row["ItemGuid"].ToString() + "~~~";
					joinedNames = joinedNames + row["Name"].ToString() + "~~~";
					counter++;
				}

				// The trim only runs when there is at least one row, so an empty selection sends
				// just "~+~".
				if(guids.Length >= 1)
				{
					joinedGuids = joinedGuids.Substring(0, joinedGuids.Length - 3);
				}
				if(names.Length >= 1)
				{
					joinedNames = joinedNames.Substring(0, joinedNames.Length - 3);
				}

				// Format: "guid~~~guid~~~guid~~~guid~+~name~~~name~~~name~~~name"

				string callback = joinedGuids + "~+~" + joinedNames;
				// The text is HTML-encoded before it is rendered into the callback output.
				this.okCallback.Content.Controls.Add(new LiteralControl( HttpUtility.HtmlEncode( callback ) ));
				okCallback.Content.RenderControl( e.Output );
			}

			// In picklist mode the rows were already sent above; in the other mode nothing happens
			// at all unless a handler is attached, because the parameter parsing below sits inside
			// this check.
			if(OkClicked != null)
			{
				// Create an argument to send to the event handler
				SelectorEventArgs selectorEventArgs = new SelectorEventArgs();

				if(UsePicklist)
				{
					selectorEventArgs.selectedGuids = guids;
					selectorEventArgs.selectedNames = names;

					// Send it on up
					OkClicked(this, selectorEventArgs);

					// Returning here keeps the picklist path from falling into the parameter
					// parsing below.
					return;
				}

				// Split our comaertd strings up so we can build a DataTable
				string[] parms1 = e.Parameters[0].Split(new string[] { "~~~" }, StringSplitOptions.None);
				guids = parms1;
				string[] parms2 = e.Parameters[1].Split(new string[] { "~~~" }, StringSplitOptions.None);
				names = parms2;

				selectorEventArgs.selectedGuids = guids;
				selectorEventArgs.selectedNames = names;

				// SelectedItems is _SelectedItems here, and it is emptied before the refill. Names
				// are matched to guids by index, so fewer names than guids throws, and a repeated
				// guid breaks the primary key.
				SelectedItems.Clear();

				for(int i = 0; i < guids.Length; i++)
				{
					DataRow row = SelectedItems.NewRow();
					row["ItemGuid"] = guids[i];
					row["Name"] = names[i];
					SelectedItems.Rows.Add(row);
				}

				// Send it on up
				OkClicked(this, selectorEventArgs);
			}
		}

		#endregion Submit Button Event Handlers

		#region IPicklistProvider Published Interface

		/// <summary>
		/// Gets the full data container to be bound to control appointed to a property in 
		/// control on webpage or wizard.
		/// </summary>
		/// <returns>DataContainer</returns>
		public DataSet GetGridData()
		{
			// Both overloads return the same DataSet built in the constructor.
			return picklistData;
		}

		/// <summary>
		/// Gets the full data container; the id is not used.
		/// </summary>
		/// <param name="id">The cache id.</param>
		/// <returns>Data container</returns>
		public DataSet GetGridData(string id)
		{
			return GetGridData();
		}
		#endregion

		#region Filter Clientside Callback
		
		private void picklist_GridBeforeCallback(GridControlCallbackEventArgs e)
		{
			// Parameters[0] names the command and any later entries are its arguments; an empty or
			// null list does nothing, and an unknown command is ignored.
			if(e.Parameters != null && e.Parameters.Length > 0)
			{
				switch(e.Parameters[0])
				{
					case "remove":
						// Every entry except the "remove" command word is treated as an id, e.g.
						// ["remove", "g1", "g3"] removes rows g1 and g3.
						foreach(string guid in e.Parameters)
						{
							if(guid != "remove")
							{
								// Find the matching rows				
								foreach(DataRow row in SelectedItems.Rows)
								{
									if((string)row["ItemGuid"] == guid)
									{
										picklistDataTable.Rows.Remove( row );;
										break;
									}
								}
							}
						}
						break;
					case "removeAll":
						// Clear empties the table but keeps its columns and primary key.
						picklistDataTable.Clear();
						break;
					case "loadXml":
						// The XML must have a root "items" whose child elements carry "value" and
						// "text" attributes. For example, <items><item value="g1"
						// text="Alice"/></items> replaces the table with one row. A missing root
						// or attribute throws.
						XmlDocument xmldoc = new XmlDocument();
						// With a null resolver, external resources referenced by the XML are not
						// fetched while loading.
						xmldoc.XmlResolver = null;
						xmldoc.LoadXml(e.Parameters[1]);

						// loadXml replaces the whole selection instead of merging into it.
						picklistDataTable.Clear();

						foreach(XmlElement elmt in  xmldoc.SelectSingleNode("items").ChildNodes)
						{
							DataRow dr = picklistDataTable.NewRow();
							dr["ItemGuid"] = (string) elmt.Attributes["value"].Value;
							dr["Name"] = (string) elmt.Attributes["text"].Value;
							picklistDataTable.Rows.Add( dr );
						}
						break;
					case "addItems":
						string[] guids = null, names = null;
						string[] parms;

						if(e.Parameters.Length > 1)
						{
							// Parameters[1] looks like "g1,g2#~#Alice,Bob": ids, then "#~#", then
							// names, with each list joined by commas. Names are matched to ids by
							// position. The names are split into no more pieces than there are ids,
							// so the last name keeps any comma it holds, and an empty names part
							// gives one empty name.
							// If there are fewer names than ids, names[i] throws.
							parms = e.Parameters[1].Split(new String[] {"#~#"}, StringSplitOptions.None);
							guids = parms[0].Split(',');
							names = parms[1].Split(new char[] {','}, guids.Length);
						}

						if(guids != null)
						{
							for(int i = 0; i < guids.Length; i++)
							{
								// Empty ids are skipped, so "g1,,g2" adds two rows, and ids
								// already present are skipped, so sending the same add twice
								// leaves the table unchanged.
								if(! String.IsNullOrEmpty( guids[i] ) && !picklistDataTable.Rows.Contains(guids[i]))
								{
									DataRow dr = picklistDataTable.NewRow();
									dr["ItemGuid"] = guids[i];
									dr["Name"] = names[i];
									picklistDataTable.Rows.Add( dr );
								}
							}
						}
						break;
				}
			}
		}

		#endregion
		#region IContextMenuDataProvider Members
		public Brareza.WebControls.IMenuProvider ContextMenuDataProvider
		{
			get
			{
				throw new Exception("The method or operation is not implemented.");
			}
		}

		#endregion

		#region IGridProvider Members


		public string SelectedId
		{
			get
			{
				throw new Exception("The method or operation is not implemented.");
			}
			set
			{
				throw new Exception("The method or operation is not implemented.");
			}
		}

		public System.Xml.XmlDocument FilterXml
		{
			get
			{
				throw new Exception("The method or operation is not implemented.");
			}
			set
			{
				throw new Exception("The method or operation is not implemented.");
			}
		}

		public bool IsGridDataComplete
		{
			get
			{
				throw new Exception("The method or operation is not implemented.");
			}
		}

		#endregion
	}
	#endregion SelectorControlBase
}
