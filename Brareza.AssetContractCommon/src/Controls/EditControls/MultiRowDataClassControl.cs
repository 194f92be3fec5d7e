/*
 * Shows the rows of one data class table in a client-editable grid inside an ASP.NET panel, with a
 * toolbar for adding, removing, looking up and browsing rows, and hidden picker controls that fill
 * foreign key cells. OnInit builds the control tree through CreateChildControls, which reads the
 * data class, so ResourceDataClass or StandardResourceDataClass must be set before init. DataBind
 * rebuilds the working table from the database schema and either the AttribValues rows or
 * DefaultValues, fills localized display names for foreign keys, and then configures the grid
 * columns. Before a postback, client script writes the chosen cell's column name and row number
 * into two hidden inputs, and ItemPicker_SelectionChange and the lookup handler read them to find
 * that cell. Dialog picker URLs and the URL-column flag are kept in view state, and
 * saveAttribValues copies the edited grid back into a caller's table.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Runtime.InteropServices;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Globalization;
using Brareza.Common;
using Brareza.Database.DataAccessLayer;
using Brareza.Resource;
using Brareza.NS.Logging;
using Brareza.NS.ResourceManagement;
using Brareza.NS.ItemManagement;
using Brareza.WebControls;
using Brareza.NS.Utilities;
using Brareza.NS.StandardItems;
using Brareza.NS;
using Brareza.AssetContractCommon.Controls.Pickers;
using Brareza.NS.DataAccessLayer;
using Brareza.AssetContractCommon.Controls.DataAccessLayer;
using Brareza.AssetContractCommon.Controls.Adapters;
using Brareza.NS.ContextManagement;
using Brareza.AssetContractCommon.Interfaces;

namespace Brareza.AssetContractCommon.Controls.EditControls
{
	#region Class - MultiRowDataClassControl

	/// <summary>
	/// Extension base class of MultiRowDataClassControl.  
	/// This allows for better extensibility of the control.
	/// </summary>
	[Guid("6EA81B1F-7585-4783-9CDD-0E55635644D2")]
	public class MultiRowDataClassControl : Panel, INamingContainer, IDataClassEditControl2
	{
		#region Constants

		/// <summary>
		/// View state key for the column-to-dialog-URL table. SaveViewState writes it and
		/// LoadViewState reads it back on postback.
		/// </summary>
		protected const string DIALOG_URLS_VIEW_STATE  = "MultoRowDataClassExt.DialogUrls";
        /// <summary>
        /// View state key for the URL-column flag, so OnPreRender can still show or hide the Browse
        /// button after a postback.
        /// </summary>
        protected const string HAS_URL_COLUMN_STATE    = "m_hasUrlColumn";
		protected static readonly Unit StandardButtonWidth = Unit.Pixel(100);

		#endregion

		#region Fields

		/// <summary>
		/// Column name to hidden picker control, filled by setupHiddenPickersForForeignKeys.
		/// CreateChildControls adds these pickers to the control tree, and setupDataTableColumns
		/// uses them to build each cell's click script.
		/// </summary>
		private Hashtable m_hiddenPickers = new Hashtable();
		/// <summary>
		/// Column name to Type for extra query columns. They are added to the working table but are
		/// not copied from the bound rows, and the grid marks them ignored.
		/// </summary>
		private ListDictionary m_additionalPresentationColumns = new ListDictionary();
		protected string GridToolBarIconPath = "/Brareza/AssetContractCommon/Images/GridToolbar";

		/// <summary>
		/// The data class whose attributes, table name and presentation define the grid. It must be
		/// set before child controls are created, because CreateChildControls and ForeignKeys
		/// dereference it.
		/// </summary>
		private ResourceDataClass m_dataClassItem;
		/// <summary>
		/// The same object as m_dataClassItem when that object is editable, and null otherwise.
		/// Presentation lookups and dialog URL loading read through this field, so those paths need
		/// an editable class.
		/// </summary>
		private EditableResourceDataClass m_EditableDataClassItem;
        private bool m_bReadOnly;

		private EditableGridControl		m_editGrid;
		/// <summary>
		/// Holds the caller's table as given through AttribValues, until setupEditGridForCreate
		/// swaps in a table built from the data class columns and copies the rows across.
		/// </summary>
		private DataTable				m_dataTable;
		/// <summary>
		/// Hidden input that client script fills with the selected grid row before a postback. The
		/// lookup handler treats this value as 1-based.
		/// </summary>
		private HtmlInputHidden			m_hiddenRowNumberCtrl;
		/// <summary>
		/// Hidden input that client script fills with the column name of the clicked cell, so
		/// server handlers know which column to update.
		/// </summary>
		private HtmlInputHidden			m_hiddenColumnNameCtrl;
		/// <summary>
		/// Cache behind the ForeignKeys property.
		/// </summary>
		private Hashtable				m_foreignKeys;
		private string					m_tabName;
		/// <summary>
		/// Default cell values keyed by lowercase "dataclassname.column" or lowercase "column". A
		/// key may carry several values, and value i goes to row i.
		/// </summary>
		private NameValueCollection		m_defaultValues;
        /// <summary>
        /// Set to true by doDataClassPresentationExtensions when any column is a URL, and carried
        /// across postbacks in view state.
        /// </summary>
        private bool m_hasUrlColumn;
        
		/// <summary>
		/// Column name to URL-decoded dialog URL. A value containing "ResourceTypes:" is instead
		/// read as a comma-separated list of resource type GUIDs for a resource picker.
		/// </summary>
		private Hashtable				m_dlgPickerURLs=new Hashtable();

		private ResourceItem m_resourceItem;

		protected ToolbarControl			m_toolBar;
        protected ToolbarButtonWithPostback m_oBtnAdd;
		protected ToolbarButtonWithPostback m_oBtnDel;
		protected ToolbarButtonWithPostback m_oBtnLkUp;
		private ToolbarButtonControl		m_oBtnGoUrl;

		#endregion

		#region Properties

		/// <summary>
		/// These are additional columns that are part of the query, 
		/// but not part of the dataclass definition.  
		/// As previosly defined my MRDCC, then only columns defined 
		/// via the datadictionary can be edited, or saved back
		/// </summary>
		public ListDictionary AdditionalPresentationColumns
		{
			get
			{
				return m_additionalPresentationColumns;
			}
			set
			{
				m_additionalPresentationColumns = value;
			}
		}

		private MultiRowDataClassControlStrings m_resMgr=null;
		/// <summary>
		/// Creates the string resource manager on first use and reuses it for later lookups.
		/// </summary>
		private MultiRowDataClassControlStrings ResMgr
		{
			get 
			{
				if (m_resMgr == null)
					m_resMgr = new MultiRowDataClassControlStrings();
				return m_resMgr;
			}
		}

		/// <summary>
		/// Resource manager bound to the MultiRowDataClassControl type. It supplies the localized
		/// toolbar text and client error messages.
		/// </summary>
		[Guid("0df0a128-d5c9-481a-b385-03f5b0f0bb7e")]
		protected class MultiRowDataClassControlStrings : BrarezaResourceManager
		{
			public MultiRowDataClassControlStrings()
				: base( typeof( MultiRowDataClassControl ) )
			{
			}
		}

		protected Hashtable HiddenPickers
		{
			get {return m_hiddenPickers;}
		}

		protected EditableGridControl GridControl
		{
			get { return m_editGrid; }
		}

		protected HtmlInputHidden HiddenControlColName
		{
			get { return m_hiddenColumnNameCtrl; }
		}

		protected HtmlInputHidden HiddenControlRowNumber
		{
			get { return m_hiddenRowNumberCtrl; }
		}

		#endregion

		#region Overrides

		/// <summary>
		/// Building the children during init means the grid, the hidden inputs and the pickers
		/// already exist when view state and posted data are loaded, so their change and click
		/// events can fire.
		/// </summary>
		protected override void OnInit(System.EventArgs e)
		{
			base.OnInit(e);
			EnsureChildControls();
		}

		#endregion

		#region Helper Methods

		#region "Control Tree Creation Methods"

		/// <summary>
		/// Every occurrence of "Global" is removed from the class name; for example
		/// "GlobalLicenses" becomes "Licenses". The tooltip shows the class description.
		/// </summary>
		protected virtual void CreateCellHeadingPane( HtmlTableCell oCell )
		{
            Label lblHeader = new Label();
            lblHeader.Text = m_dataClassItem.Name.Replace("Global", string.Empty);
            lblHeader.ToolTip = m_dataClassItem.Description;
            lblHeader.Style.Add("color", "black");
            lblHeader.Style.Add("font-weight", "bolder");
            oCell.Controls.Add(lblHeader); 
		}

		/// <summary>
		/// Must run before AddToolBarButtons, which adds its buttons to m_toolBar.
		/// </summary>
		protected void CreateToolBar( HtmlTableCell oCell )
		{
			m_toolBar = new ToolbarControl();
			oCell.Controls.Add( m_toolBar );
		}

		/// <summary>
		/// Add and Remove appear only when the control is not read-only, Lookup only when the data
		/// class has foreign keys, and Browse always (OnPreRender hides it when there is no URL
		/// column). The scripts embed the grid and hidden input client IDs, so the grid and the
		/// hidden inputs must already exist.
		/// </summary>
		protected virtual void AddToolBarButtons()
		{
            if (!ReadOnly)
            {
                m_oBtnAdd = AddToolBarScriptButton(
                    "GridCtrl_BtnAdd",
                    ResMgr.GetString("Add"),
                    ResMgr.GetString("AddTip"),
                    GridToolBarIconPath + "/add16.png",
                    string.Format(
                        "EditableGridCtrl_AddRowAtEnd('{0}'); attributeChange(); ",
                        GridControl.ClientID));

                m_oBtnDel = AddToolBarScriptButton(
                    "GridCtrl_BtnDel",
                    ResMgr.GetString("Remove"),
                    ResMgr.GetString("RemoveTip"),
                    GridToolBarIconPath + "/remove16.png",
                    "EditableGridCtrl_RemoveRow('" + GridControl.ClientID + "'); attributeChange();return true;");

                // Made a postback button for remove so that EditableGridCtrl_RemoveRow can
                // execute the button.enabled = false check
                m_oBtnDel.RealEnablePostback = true;
                m_oBtnDel.Click += new EventHandler(m_oBtnDel_Click);
            }

			// The Lookup script passes the grid, the hidden column input and the hidden row input,
			// so the client can record the selected cell before posting back to m_oBtnLkUp_Click.
			if (ForeignKeys != null)
			{
				m_oBtnLkUp = AddToolBarScriptButton(
					"GridCtrl_BtnLkUp",
					ResMgr.GetString("Lookup"),
					ResMgr.GetString("LookupTip"),
					GridToolBarIconPath + "/lookup16.png",
					string.Format(
					    "return MRDCC_Lookup('{0}', '{1}', '{2}', '{3}', '{4}')",
                        new object[] {
					        GridControl.ClientID, GridControl.GridClientID, m_hiddenColumnNameCtrl.ClientID,
					        m_hiddenRowNumberCtrl.ClientID, string.Empty}));

                // A real postback is needed so that m_oBtnLkUp_Click runs on the server after the
                // script stores the selected cell.
                m_oBtnLkUp.RealEnablePostback = true;
                m_oBtnLkUp.Click += new EventHandler(m_oBtnLkUp_Click);
			}

			m_oBtnGoUrl = AddToolBarScriptButton(
				"GridCtrl_BtnGoUrl",
				ResMgr.GetString("Browse"),
				ResMgr.GetString("BrowseTip"),
				GridToolBarIconPath + "/browse_url16.png",
				string.Format(
				    "return MRDCC_BrowseUrl('{0}', '{1}')", GridControl.ClientID, GridControl.GridClientID));
		}

        private void m_oBtnDel_Click(object sender, EventArgs e)
        {
            //Maintain this as empty. 
            //The only reason is because the m_oBtnDel needs to be a real button 
            //with post back to get the property 'enable' to work, and we must register a Click event handler
        }

        /// <summary>
        /// Adds a break item before every button except the first, so the buttons are visually
        /// separated. Each button starts with postback turned off and only runs its script; callers
        /// turn on RealEnablePostback when they need a server Click. A null icon leaves IconUrl
        /// unset.
        /// </summary>
        protected virtual ToolbarButtonWithPostback AddToolBarScriptButton(
            string buttonId, string text, string tooltip, string icon, string script )
        {
			if ( m_toolBar.LeftControls.Count != 0 )
			{
				ToolbarBreakItemControl OBrk = new ToolbarBreakItemControl();
				m_toolBar.LeftControls.Add( OBrk );
			}

			ToolbarButtonWithPostback oBtn = new ToolbarButtonWithPostback();
			oBtn.ID				= buttonId;
			oBtn.Text			= text;
			oBtn.ToolTip		= tooltip;
			oBtn.ClientSideScript=script;
            oBtn.EnablePostBack = false;

			if (icon != null)
			{
				oBtn.IconUrl = icon;
			}
			
			m_toolBar.LeftControls.Add(oBtn);

			return oBtn;
		}

		/// <summary>
		/// The grid ID includes the data class GUID, so several of these controls on one page get
		/// distinct grid IDs.
		/// </summary>
		protected virtual void CreateCellGridPane( HtmlTableCell oCell )
		{
			// create a client-editable grid control
			m_editGrid = new EditableGridControl();
			m_editGrid.MaxGridHeight = 209;
			m_editGrid.GridHeight = 150;
			m_editGrid.ID = "editctrl_" + m_dataClassItem.Guid.ToString();
			oCell.Controls.Add(m_editGrid);
		}
		
		/// <summary>
		/// Empty hook that derived classes can override to put content into the footer row.
		/// </summary>
		protected virtual void CreateCellFooterPane( HtmlTableCell oCell )
		{
		}

		#endregion

		#region Methods

        /// <summary>
        /// EnsureChildControls does nothing here when OnInit has already built the children.
        /// </summary>
        protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			EnsureChildControls();
        }

		public AssociationTypeEditControlCollection AssociationTypeEditControlCollection
		{
			set{}
		}

       
		public DataClassEditControlCollection DataClassEditControlCollection
		{
			set{}
		}

		public ResourceItem ResourceItem
		{
			set{ m_resourceItem = value; }
		}


		/// <summary>
		/// The value is already editable, so the cast cannot fail, and both fields end up pointing
		/// at the same object.
		/// </summary>
		public EditableResourceDataClass ResourceDataClass
		{
			set
			{ 
				// Set the shared Instance variable to point to this value
				m_dataClassItem = value; // deprecated
				m_EditableDataClassItem = (EditableResourceDataClass)m_dataClassItem;
			}
			get
			{
				return m_EditableDataClassItem;
			}
		}

		/// <summary>
		/// The as-cast leaves m_EditableDataClassItem null for a plain data class, and
		/// ResourceDataClass then returns null.
		/// </summary>
		public ResourceDataClass StandardResourceDataClass
		{
			get
			{
				return m_dataClassItem;
			}
			set
			{ 
				// Set the shared Instance variable to point to this value
				m_dataClassItem = value;
				// If the value we are getting from the standard is also an editable item, then cast it to one
				m_EditableDataClassItem = m_dataClassItem as EditableResourceDataClass;
			}
		}



		public string TabName
		{
			set{m_tabName=value;}
		}

		/// <summary>
		/// The rows to show. When this is null, the rows are built from DefaultValues instead.
		/// </summary>
		public DataTable AttribValues
		{
			set
			{
				m_dataTable = value;
			}
		}

		public NameValueCollection DefaultValues
		{
			set{m_defaultValues=value;}
		}

		/// <summary>
		/// First rebuilds the working table. Then, for each foreign key column that has a display
		/// column, it collects every non-null GUID, fetches localized names for the current UI
		/// culture in one call, and writes each name into the row's display cell. A GUID with no
		/// returned name leaves its display cell empty.
		/// </summary>
		private void setupDataTable()
		{
			setupEditGridForCreate();

			if (ForeignKeys != null)
			{
				// With no rows there is nothing to look up, so the database call is skipped.
				if (m_dataTable.Rows.Count >= 1)
				{
					foreach (string colName in ForeignKeys.Keys)
					{
						// setupEditGridForCreate creates a display column only for foreign key
						// columns it added, so this check skips keys whose attribute is not among
						// the presentation columns.
						if (m_dataTable.Columns[colName + "__DisplayValues__"] != null)
						{
							DataColumn dc=m_dataTable.Columns[colName];
							if (dc==null)
							{
								EventLog.ReportWarning("Found DataClassForeignKey on dataclass attribute that does not exist.");
								continue;
							}
							List<Guid> ids = new List<Guid>();
							foreach (DataRow dr in m_dataTable.Rows)
							{
								object value = dr[colName];
								if (value != null && value != DBNull.Value)
								{
									// Going through Convert.ToString means a cell stored as Guid
									// or as string both parse. Text that is not a GUID throws
									// FormatException.
									ids.Add(new Guid(Convert.ToString(value)));
								}
							}

							if (ids.Count > 0)
							{
								// Get localised item names
								Dictionary<Guid, string> ItemNames = new Dictionary<Guid, string>();
								TypedRecordset<ItemNameRow> rsItemName = DataAccessLayer<ControlsDAL>.Instance.spCMDB_GetLocalisedItemNames(ids, CultureInfo.CurrentUICulture.Name);
								foreach (ItemNameRow row in rsItemName)
								{
									// Assigning through the indexer keeps the last name if the
									// same GUID comes back twice.
									ItemNames[row.Guid] = row.Name;
								}

								foreach (DataRow dr in m_dataTable.Rows)
								{
									object value = dr[colName];
									if (value != null && value != DBNull.Value)
									{
										if (ItemNames.ContainsKey(new Guid(value.ToString())))
										{
											dr[colName + "__DisplayValues__"] = ItemNames[new Guid(value.ToString())];
										}
									}
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Loads the column name to DataClassForeignKey map for this data class on first access and
		/// caches it. A null result is not cached, so the loader runs again on the next access.
		/// Callers treat null as "no foreign keys".
		/// </summary>
		protected Hashtable ForeignKeys
		{
			get
			{
				if (m_foreignKeys == null)
					m_foreignKeys = DataClassForeignKey.GetForeignKeyItemsForDataClass(m_dataClassItem.Guid);
				return m_foreignKeys;
			}
		}

        /// <summary>
        /// The order matters: the grid must exist, and the table must be rebuilt before
        /// setupDataTableColumns binds it and configures its columns.
        /// </summary>
        public override void DataBind()
        {
            EnsureChildControls();
            setupDataTable();
            setupDataTableColumns();
            base.DataBind();
        }

        public bool ReadOnly
        {
            get { return m_bReadOnly; }
            set { m_bReadOnly = value; }
        }

		/// <summary>
		/// Lowercases the key and returns its value at the given index, or null when the key is
		/// missing or has too few values. For example, key "Cost" with values {"5","7"} gives "7"
		/// at index 1 and null at index 2.
		/// </summary>
		private string getDefaultValueForKey( string key, NameValueCollection defaults, int index )
		{
			string[] values = defaults.GetValues( key.ToLower() );
			if ( values != null && values.Length > index )
			{
				return values[index];
			}
			return null;
		}

		/// <summary>
		/// Builds a new table with one column per presentation attribute, in presentation order.
		/// Each column takes its type from the database schema and falls back to string. A string
		/// display column follows each foreign key column, and the additional columns come last.
		/// The bound rows are then copied by column name, or, when no table was bound, maxCount
		/// rows are built from the default values.
		/// </summary>
		private void setupEditGridForCreate()
		{
			int maxCount = 0;
			DataTable tempDataTable = m_dataTable;

			m_dataTable = new DataTable();
			DataColumnCollection columns = null;

			using (DatabaseContext db = DatabaseContext.GetContext())
			{
				DataTable schemaTable = new DataTable();
				// TOP 0 returns only the schema, with no rows. Any "]" in the table name is
				// doubled so the name stays inside the bracketed identifier.
				SqlDataAdapter da = db.CreateDataAdapter(string.Format("SELECT TOP 0 * FROM [{0}]", m_dataClassItem.DataTableName.Replace("]", "]]"))) as SqlDataAdapter;
				da.FillSchema(schemaTable, SchemaType.Source);
				columns = schemaTable.Columns;
			}

			foreach( string colName in m_dataClassItem.GetDataClassPresentation( null ).GetOrderedColumnList() )
			{
				// The ordered presentation names are looked up among the data class attributes,
				// and the attribute's columnName names the table column.
				DataClassAttribute att = m_dataClassItem.Attributes.GetAttribute( colName );
				Type colType = typeof(string);
			    if(columns != null)
			    {
				    DataColumn column = columns[att.columnName];
				    if(column != null) 
				    {
						colType = column.DataType;
				    }
			    }

                m_dataTable.Columns.Add( att.columnName, colType);
				// The display column goes right after its source column and holds the localized
				// item name shown in place of the GUID.
				if(ForeignKeys != null && ForeignKeys[att.columnName] != null)
				{
					m_dataTable.Columns.Add( att.columnName + "__DisplayValues__", typeof(string) );
				}
				// maxCount becomes the largest value count among the keys checked. The bare column
				// key is checked whenever the qualified key does not raise the maximum. For
				// example, "contracts.cost" with 3 values and "vendor" with 2 values give maxCount
				// 3.
				if ( m_defaultValues != null )
				{
					string classKey = m_dataClassItem.Name + "." + att.columnName;
					string[] values = m_defaultValues.GetValues( classKey.ToLower() );

					if ( values != null && values.Length > maxCount )
					{
						maxCount = values.Length;
					}
					else
					{
						values = m_defaultValues.GetValues( att.columnName.ToLower() );
						if ( values != null && values.Length > maxCount )
						{
							maxCount = values.Length;
						}
					}
				}
			}

			// The additional columns are added after the data class columns, so they come last in
			// the grid.
			AddAdditionalPresentationColumns(m_dataTable);
			
			if ( tempDataTable != null )
			{
				// transfer all values from the "bound" table to
				//the one we just created avoiding new columns
				foreach ( DataRow oldRow in tempDataTable.Rows )
				{
					DataRow newRow = m_dataTable.NewRow();
					foreach ( DataColumn newColumn in m_dataTable.Columns )
					{
						// Display and additional columns are skipped because the bound table may
						// not have them. Every other column must exist in the old row under the
						// same name, or the indexer throws.
						if ( newColumn.ColumnName.IndexOf("__DisplayValues__") < 0 && !AdditionalPresentationColumns.Contains( newColumn.ColumnName ) )
						{
							newRow[newColumn.ColumnName] = oldRow[newColumn.ColumnName];
						}
					}		
					m_dataTable.Rows.Add( newRow );
				}
			}
			else
			{
				// Row i takes the i-th default of each attribute, trying the qualified key first
				// and then the bare key. Where neither key has an i-th value, the cell stays
				// DBNull; for example, with "cost" holding 3 values and "vendor" 2, row 2 has a
				// cost but no vendor.
				for ( int i = 0; i < maxCount; ++i )
				{
					// The array has one entry per attribute, in attribute order. Each value is
					// written to the row by column name, so display columns do not shift them.
					string[] rowValues = new string[m_dataClassItem.Attributes.Count];
					int colIndex = 0;
					DataRow newRow = m_dataTable.NewRow();

					foreach ( DataClassAttribute att in m_dataClassItem.Attributes )
					{
						rowValues[colIndex] = getDefaultValueForKey( m_dataClassItem.Name + "." + att.columnName, m_defaultValues, i );
						if ( rowValues[colIndex] == null )
						{
							rowValues[colIndex] = getDefaultValueForKey( att.columnName, m_defaultValues, i );
						}
						// Attributes that are not among the presentation columns have no table
						// column, so their defaults are dropped.
						if ( rowValues[colIndex] != null && m_dataTable.Columns.Contains( att.columnName ) )
						{
							newRow[att.columnName] = rowValues[colIndex];
						}

						colIndex++;
					}

					m_dataTable.Rows.Add( newRow );
				}
			}
		}

		/// <summary>
		/// Adds one column per additional presentation column, using the Type stored under its
		/// name.
		/// </summary>
		private void AddAdditionalPresentationColumns(DataTable table)
		{
			foreach ( string name in AdditionalPresentationColumns.Keys )
			{
				table.Columns.Add( name, AdditionalPresentationColumns[name] as Type );
			}
		}

		/// <summary>
		/// Dialog URLs are loaded first, before the read-only check, so IsCustomPickerType and view
		/// state have them even on read-only pages. Then one hidden picker is made per foreign key,
		/// chosen in this order: custom dialog, resource key, item key with a dialog URL, and
		/// generic item picker. count gives each picker a distinct ID suffix, and an unknown key
		/// type throws.
		/// </summary>
		protected virtual void setupHiddenPickersForForeignKeys()
		{
			PopulateDlgPickerUrl();

			if ( ReadOnly || ForeignKeys == null )
				return;

			int count = 0;

			foreach ( string colName in ForeignKeys.Keys )
			{
				DataClassForeignKey fk = ForeignKeys[colName] as DataClassForeignKey;

				// The custom check comes first, so a column's dialog URL takes priority over its
				// key type.
				if ( IsCustomPickerType(fk) == true )
				{
					WebControl customPicker = SetupCustomPickerCtrl(fk, count);
					BindPickerCtrl(customPicker, colName);
				}
				else if ( fk.GetType() == typeof(DataClassResourceForeignKey) )
				{
					WebControl picker = SetupResourcePickerCtrl(fk, count);
					BindPickerCtrl(picker, colName);
				} 
				else if ( fk.GetType() == typeof(DataClassItemForeignKey) )
				{
					// A non-empty URL reaches this branch only when it contains "ResourceTypes:",
					// because any other URL has already been taken by the custom branch.
					string itemUrlPickerDialogUrl = m_dlgPickerURLs[fk.ColumnName] as string;
					if (!string.IsNullOrEmpty(itemUrlPickerDialogUrl))
					{
						ItemUrlPickerCtrl picker = SetupItemUrlPickerCtrl(itemUrlPickerDialogUrl, count);
						BindPickerCtrl(picker, colName);
					}
					else
					{
						ItemPickerFactory picker = SetupGenericItemPickerCtrl(fk, count);
						BindPickerCtrl(picker, colName);
					}
				}
				else
				{
					throw new ArgumentException( "DataClassForeignKey type not supported." );
				}

				count++;
			}
		}

        /// <summary>
        /// Builds a hidden single-select generic picker that opens the column's dialog URL. A
        /// selection raises ItemPicker_SelectionChange, and NCount keeps the ID unique.
        /// </summary>
        protected virtual WebControl SetupCustomPickerCtrl(DataClassForeignKey ForeignKey, int NCount)
        {
            //This method should be overridden if you want to setup a custom picker
            GenericItemPickerCtrlEx itemPicker = new GenericItemPickerCtrlEx();
            itemPicker.ID = "MRDCCExt_CustomItemPicker_" + NCount;
            itemPicker.SingleSelect = true;
            itemPicker.ClassGuid = string.Empty;
            itemPicker.EditButtonVisible = false;
            itemPicker.Change += new EventHandler(ItemPicker_SelectionChange);
            itemPicker.ControlVisible = false;
            itemPicker.DialogUrl = m_dlgPickerURLs[ForeignKey.ColumnName] as string;
            return itemPicker;
        }    

		/// <summary>
		/// Expects an item foreign key, whose class GUID and derived-class flag limit the items
		/// offered. The change function is set to the picker's own postback reference, so a
		/// selection posts back and raises SelectionChanged.
		/// </summary>
		protected virtual ItemPickerFactory SetupGenericItemPickerCtrl( DataClassForeignKey ForeignKey, int NCount )
		{
			DataClassItemForeignKey fk = ForeignKey as DataClassItemForeignKey;
			ItemPickerFactory itemPicker = new ItemPickerFactory();
			itemPicker.ID = "MRDCC_ItemPicker_" + NCount;
			itemPicker.SingleSelect = true;
			itemPicker.IncludeDerivedClasses = fk.includeDerivedClasses;
			itemPicker.ClassGuid = fk.ClassGuid;
			itemPicker.SelectionChanged += new EventHandler(ItemPicker_SelectionChange);
			itemPicker.ControlVisible = false;
            itemPicker.ClientSideOnChangeFunction = itemPicker.PostBackReference;
			return itemPicker;
		}

        /// <summary>
        /// A hidden single-select picker that opens the given page URL and reports its selection
        /// through ItemPicker_SelectionChange.
        /// </summary>
        protected virtual ItemUrlPickerCtrl SetupItemUrlPickerCtrl(string pickerDialogUrl, int NCount)
        {
            ItemUrlPickerCtrl itemPicker = new ItemUrlPickerCtrl();
            itemPicker.ID = "MRDCC_ItemUrlPicker_" + NCount;
            itemPicker.SingleSelect = true;
            itemPicker.EditButtonVisible = false;
            itemPicker.Change += new EventHandler(ItemPicker_SelectionChange);
            itemPicker.PickerPageUrl = pickerDialogUrl;
            return itemPicker;
        }

		/// <summary>
		/// Binds the picker and registers it under its column. Hashtable.Add throws if the same
		/// column is registered twice.
		/// </summary>
		protected virtual void BindPickerCtrl(WebControl picker, string ColumnName)
		{
            picker.DataBind();
			m_hiddenPickers.Add(ColumnName, picker);
		}

		/// <summary>
		/// When the column's dialog URL contains "ResourceTypes:", the rest of it is split on
		/// commas, and each piece must parse as a GUID; for example "ResourceTypes:g1,g2" adds two
		/// types. Otherwise the foreign key's own resource type is used. UserSettingsKey is read
		/// through ResourceDataClass, so the data class must be editable.
		/// </summary>
		protected virtual WebControl SetupResourcePickerCtrl( DataClassForeignKey foreignKey, int NCount )
		{
			DataClassResourceForeignKey resourceForeignKey = foreignKey as DataClassResourceForeignKey;
			AssetSevenResourcePickerCtrl picker = new AssetSevenResourcePickerCtrl();
			picker.ID = "MRDCC_ResourcePicker_" + NCount;
			picker.SingleSelect = true;
            if (m_dlgPickerURLs[foreignKey.ColumnName] != null && ((string)m_dlgPickerURLs[foreignKey.ColumnName]).Contains("ResourceTypes:"))
            {
                string unstrippedQueryString = ((string)m_dlgPickerURLs[foreignKey.ColumnName]).Replace("ResourceTypes:", string.Empty);
                string[] guidsString = unstrippedQueryString.Split(new char[] { ',' });
                foreach (string guidString in guidsString)
                {
                    picker.PickerResourceTypes.Add(new Guid(guidString));
                }
            }
            else
            {
                picker.PickerResourceTypes.Add(resourceForeignKey.ResourceType);
            }
                       
            picker.ControlVisible = false;
			picker.UserSettingsKey = ResourceDataClass.Guid.ToString();
			picker.Change += new EventHandler(ItemPicker_SelectionChange);
			return picker;
		}

		public ResourceItem GetResourceItem()
		{
			return m_resourceItem;
		}

		/// <summary>
		/// Binds the working table to the grid, hides the internal _ResourceGuid and _id columns,
		/// marks the additional columns ignored, and applies presentation settings. Then, for each
		/// foreign key, it hides the GUID column and turns its display column into a button that
		/// launches the hidden picker.
		/// </summary>
		protected virtual void setupDataTableColumns()
		{
			m_editGrid.GridDataValues = m_dataTable;

			EditableGridControlColumn column = m_editGrid.getColumn( "_ResourceGuid" );
			if (column != null)
			{
				column.bIgnoreColumn = true;
                column.bIsVisible = false;
			}

			column = m_editGrid.getColumn( "_id" );
			if (column != null)
			{
                column.bIgnoreColumn = true;
                column.bIsVisible = false;
			}

			foreach ( string name in AdditionalPresentationColumns.Keys )
			{
				column = m_editGrid.getColumn( name );
				if ( column != null )
				{
					column.bIgnoreColumn = true;					
				}
			}

			doDataClassPresentationExtensions();
			
			// Column settings can only be changed once the grid has produced its columns from the
			// bound table.
			if ( ForeignKeys != null && m_editGrid.ColumnsAvailable )
			{
				foreach( string colName in ForeignKeys.Keys )
				{
					DataClassForeignKey fk = ForeignKeys[colName] as DataClassForeignKey;
					EditableGridControlColumn srcColumn = m_editGrid.getColumn( colName );
					EditableGridControlColumn pickerColumn = m_editGrid.getColumn( colName + "__DisplayValues__" );

					if ( srcColumn != null )
					{
						srcColumn.bIsVisible = false;

						if ( pickerColumn != null )
						{
							// The display column takes the source column's label, with "*" added
							// when the source is not nullable; for example "Vendor" becomes
							// "Vendor*". It is marked ignored because it holds only the name text,
							// not the stored value.
							pickerColumn.displayName = srcColumn.displayName;
							
							if (!srcColumn.bIsNullable)
							{
								pickerColumn.displayName = pickerColumn.displayName + "*";
							}
							pickerColumn.sqlType = "nvarchar(255)";

							pickerColumn.bIgnoreColumn = true;
							// There is no picker when the control is read-only, and the display
							// cell then stays a plain cell.
							object obj = m_hiddenPickers[colName];
							if ( obj != null )
							{
                                if (this.IsCustomPickerType(fk) == true)
                                {
                                    // The cell will call this function onClick
                                    // It is important that if the function definition is changed
                                    // then this should change as well.
                                    WebControl picker = obj as WebControl;
                                    if (picker != null)
                                    {
                                        // The picker script is passed as a quoted string argument,
                                        // so it is escaped here and the client function unescapes
                                        // it before eval. Escaped quotes are replaced first, so
                                        // their backslash survives as %5c; for example f('a')
                                        // becomes f(%27a%27).
                                        pickerColumn.onClickFunction = string.Format(
                                            ("MRDCC_LaunchPicker('{0}', '{1}', '{2}', '{3}', '{4}')"),
                                            GridControl.GridClientID,
                                            colName,
                                            // IDs of the Hidden values that are passed to function
                                            HiddenControlColName.ClientID,
                                            HiddenControlRowNumber.ClientID,
                                            this.HookPickerOnClickFunction(this.GridControl.GridClientID, colName, picker.ClientID,
                                                HiddenControlColName.ClientID, HiddenControlRowNumber.ClientID).Replace(@"\'", "%5c%27").Replace("'", "%27")
                                                );

                                        pickerColumn.columEditMode = EditableGridControlColumn.EditableColumnEditMode.Button;
                                    }
                                }
								else
                                if ( fk.GetType() == typeof(DataClassResourceForeignKey) )
								{	
									BasePickerCtrl picker = obj as BasePickerCtrl;
									if ( picker != null )
									{
										// The cell will call this function onClick
										// It is important that if the function definition is changed
										// then this should change as well.
										pickerColumn.onClickFunction = string.Format(
											"MRDCC_LaunchPicker('{0}', '{1}', '{2}', '{3}', '{4}');",
											GridControl.GridClientID, 
											colName,
											// IDs of the Hidden values that are passed to function
											HiddenControlColName.ClientID,
											HiddenControlRowNumber.ClientID,
											picker.GetFunctionCallScript().Replace(@"\'", "%5c%27").Replace("'", "%27")
											);

										pickerColumn.columEditMode = EditableGridControlColumn.EditableColumnEditMode.Button;
									}
								}
								else if( fk.GetType() == typeof(DataClassItemForeignKey) )
								{
									// Item pickers give their launch call directly through
									// ShowPickerFunction.
									ItemPickerFactory factory = obj as ItemPickerFactory;
									if ( factory != null )
									{
										// The cell will call this function onClick
										// It is important that if the function definition is changed
										// then this should change as well.
										pickerColumn.onClickFunction = string.Format(
											"MRDCC_LaunchPicker('{0}', '{1}', '{2}', '{3}', '{4}')",
											GridControl.GridClientID, 
											colName,
											// IDs of the Hidden values that are passed to function
											HiddenControlColName.ClientID,
											HiddenControlRowNumber.ClientID,
											factory.ShowPickerFunction
											);

										pickerColumn.columEditMode = EditableGridControlColumn.EditableColumnEditMode.Button;
									}
								}
							}
						}
					}
				}
			}
		}

        /// <summary>
        /// True when the column has a dialog URL that is not a "ResourceTypes:" list.
        /// </summary>
        protected virtual bool IsCustomPickerType(DataClassForeignKey fk)
        {
            return (m_dlgPickerURLs.Contains(fk.ColumnName)) 
                && !((string)m_dlgPickerURLs[fk.ColumnName]).Contains("ResourceTypes:");
        }

        /// <summary>
        /// The base version uses only the picker's client ID, and builds a call to that picker's
        /// modal-open function. Overrides receive the grid and hidden input IDs as well.
        /// </summary>
        protected virtual string HookPickerOnClickFunction(string gridControlId, string columnName, string pickerControlId, string colNControlId, string rowNControlId)
        {
            return pickerControlId + "_ModalSend_OpenModal()";
        }

		/// <summary>
		/// For each attribute that has a grid column, this copies the key, SQL type and nullability
		/// from the attribute, and the localized name, mask and URL flag from the presentation.
		/// Ranged and enumerated columns become drop-down lists.
		/// </summary>
		protected virtual void doDataClassPresentationExtensions()
		{
			DataClassPresentation dcPresentation = m_EditableDataClassItem.DataClassPresentation;
			DataClassColumnPresentation dcColPresentation = null;
			EditableGridControlColumn column;

			foreach( DataClassAttribute dcColumn in m_dataClassItem.Attributes )
			{
				column = m_editGrid.getColumn( dcColumn.columnName );

				if ( column != null )
				{
					column.bIsKey = dcColumn.isKey;
					column.sqlType = dcColumn.sqlType;
					column.bIsNullable = dcColumn.isNullable;
					
					dcColPresentation =dcPresentation.GetDataClassColumnPresentation( dcColumn.columnName );
					column.displayName = dcColPresentation.LocalisedDisplayName;
					column.dataMask = dcColPresentation.DataMask;

                    column.bIsUrl = dcColPresentation.IsUrl;
                    // The OR keeps the flag true once any column is a URL.
                    m_hasUrlColumn |= dcColPresentation.IsUrl;

					if ( dcColPresentation.DisplayListType ==
						DataClassColumnPresentation.DisplayList.Ranged ||
						dcColPresentation.DisplayListType ==
						DataClassColumnPresentation.DisplayList.Enumerated)
					{
						column.columEditMode = EditableGridControlColumn.EditableColumnEditMode.List;
						column.ListItems = dcColPresentation.GetDisplayList( );
					}
				}
			}
		}

		/// <summary>
		/// Looks up the localized string stored under the data class GUID with the key "column."
		/// followed by the column name.
		/// </summary>
		private string GetColumnDisplayName( Brareza.NS.ResourceManagement.DataClassAttribute dcColumn )
		{
			return StringManager.GetString(m_dataClassItem.Guid , "column." + dcColumn.columnName);
		}

		/// <summary>
		/// The grid must exist before its edited values can be written into the caller's table.
		/// </summary>
		public virtual void saveAttribValues( DataTable dataTable )
		{
			this.EnsureChildControls();
			m_editGrid.saveValuesToExistingDataTable( dataTable );
		}

		#endregion

		#region "UI Creation and setup code"

		/// <summary>
		/// Clearing first prevents duplicate children if this runs again. The control builds the
		/// hidden inputs, a spacer and a three-row layout of heading, toolbar with grid, and
		/// footer. The toolbar buttons and pickers are created last because their scripts use the
		/// grid and hidden input client IDs. Adding the pickers here puts them in the tree early
		/// enough to raise events on postback.
		/// </summary>
		protected override void CreateChildControls()
		{
			Controls.Clear();

			base.CreateChildControls ();

				// The data class GUID is rendered as an InvClassGuid attribute on the panel
				// element.
				this.Attributes.Add("InvClassGuid", m_dataClassItem.Guid.ToString());

				m_hiddenColumnNameCtrl = new HtmlInputHidden();
				m_hiddenColumnNameCtrl.ID = "MRDCCHiddenCtrl_ColumnName";
				m_hiddenColumnNameCtrl.Value = "";
				Controls.Add(m_hiddenColumnNameCtrl);

				m_hiddenRowNumberCtrl = new HtmlInputHidden();
				m_hiddenRowNumberCtrl.ID = "MRDCCHiddenCtrl_RowNumber";
				m_hiddenRowNumberCtrl.Value = "";
				Controls.Add(m_hiddenRowNumberCtrl);

				// This is completely pointless, but if I don't add it the layout gets messed up
				Literal line=new Literal();
				line.Text = "<br>";
				Controls.Add(line);

				// Create the main control layout table
				HtmlTable Table=new HtmlTable();
				Table.Width = Unit.Percentage(99).ToString();
				Controls.Add(Table);

				// Add the heading line
				HtmlTableRow HeaderRow=new HtmlTableRow();
				Table.Controls.Add(HeaderRow);
				HtmlTableCell cell=new HtmlTableCell();
				cell.ColSpan = 2;
				cell.Align = HorizontalAlign.Left.ToString();
				cell.VAlign = VerticalAlign.Top.ToString();
				cell.Width = Unit.Percentage(100).ToString();
				HeaderRow.Controls.Add(cell);
				CreateCellHeadingPane(cell);

				HeaderRow=new HtmlTableRow();
				Table.Controls.Add(HeaderRow);
				cell=new HtmlTableCell();
				cell.ColSpan = 2;
				cell.Align = HorizontalAlign.Left.ToString();
				cell.VAlign = VerticalAlign.Top.ToString();
				cell.Width = Unit.Percentage(100).ToString();
				HeaderRow.Controls.Add(cell);
				//******* Top section - Toolbar and grid*******


				HtmlTable GridTable=new HtmlTable();
				GridTable.CellPadding=0;
				GridTable.CellSpacing=0;
				GridTable.Border=0;
				GridTable.Width="100%";
				GridTable.Height="100%";

				// Row 0 holds the toolbar and row 1 holds the grid.
				GridTable.Rows.Add(new HtmlTableRow());
				GridTable.Rows.Add(new HtmlTableRow());
				
				// Toolbar cell
				GridTable.Rows[0].Cells.Add(new HtmlTableCell());
				// Grid Cell
				GridTable.Rows[1].Cells.Add(new HtmlTableCell());

				cell.Controls.Add(GridTable);
								
				CreateToolBar(GridTable.Rows[0].Cells[0]);
				CreateCellGridPane(GridTable.Rows[1].Cells[0]);
				


				//********************

				HeaderRow=new HtmlTableRow();
				Table.Controls.Add(HeaderRow);
				cell=new HtmlTableCell();
				cell.ColSpan = 2;
				cell.Align = HorizontalAlign.Left.ToString();
				cell.VAlign = VerticalAlign.Top.ToString();
				cell.Width = Unit.Percentage(100).ToString();
				HeaderRow.Controls.Add(cell);
				CreateCellFooterPane(cell);

				AddToolBarButtons();

				setupHiddenPickersForForeignKeys();
				// Add hidden pickers
				if ( HiddenPickers != null )
				{
					foreach( Control control in HiddenPickers.Values )
					{
						Controls.Add( control );
					}
				}

				// Set explicitly so that later EnsureChildControls calls do not rebuild the tree.
				ChildControlsCreated = true;
		}

		#endregion

		/// <summary>
		/// Registers the picker launcher only when pickers exist, and only once per page even with
		/// several instances. The launcher returns when no row is selected. Otherwise it stores the
		/// column and the first selected row in the hidden inputs, prepares the grid for postback,
		/// and evals the unescaped picker script.
		/// </summary>
		protected override void OnPreRender(System.EventArgs e)
		{
			if ( HiddenPickers.Count > 0 &&
				!Page.ClientScript.IsClientScriptBlockRegistered( "MRDCC_HiddenPickerScript" ) )
			{
				Page.ClientScript.RegisterClientScriptBlock(
					GetType(),
					"MRDCC_HiddenPickerScript",
					@"
						<script language=""javascript"">
							function MRDCC_LaunchPicker(gridCtrlId, colName, hidColId, hidRowId, jsCode)
							{{
								var objGrid = document.getElementById(gridCtrlId);
								if (objGrid == null) return;
								if (objGrid.SelectedRows == 0) return;

								var objHiddenColumnNameElem = document.getElementById(hidColId);
								objHiddenColumnNameElem.value = colName;

								var objHiddenRowNumberElem = document.getElementById(hidRowId);
								objHiddenRowNumberElem.value = objGrid.SelectedRow(0);

								_editableGridCtrl_PrepareAllForPostBack();

								if ((jsCode != null) && (jsCode.length > 0))
								{{
									attributeChange();
									eval(unescape(jsCode));
								}}
							}}
						</script>"
					);
			}

			if (!Page.ClientScript.IsClientScriptIncludeRegistered("MRCC_Include"))
			{
				Page.ClientScript.RegisterClientScriptInclude("MCC_Include", "/Brareza/AssetContractCommon/Include/MultiRowDataClassControl.js");
			} 
			
			if ( !Page.ClientScript.IsClientScriptBlockRegistered( "MRDCC_Functions" ) )
			{
				// Localized error messages are JavaScript-encoded into page variables for the
				// lookup and browse scripts.
				Page.ClientScript.RegisterStartupScript(
					GetType(),
					"MRDCC_Functions",
					string.Format( @"
                        <script language=""javascript"">
                            var ErrMsgLookupNoSelection = ""{0}"";
                            var ErrMsgLookupInvalidRef =  ""{1}"";
                            var ErrMsgBrowseNoSelection = ""{2}"";
                            var ErrMsgBrowseNoUrl =       ""{3}"";
                        </script>",
                        EditControlHelper.JavaScriptEncode( ResMgr.GetString( "ErrMsgLookupNoSelection" ) ),
                        EditControlHelper.JavaScriptEncode( ResMgr.GetString( "ErrMsgLookupInvalidRef" ) ),
						EditControlHelper.JavaScriptEncode( ResMgr.GetString( "ErrMsgBrowseNoSelection" ) ),
						EditControlHelper.JavaScriptEncode( ResMgr.GetString( "ErrMsgBrowseNoUrl" ) ) )
					);
			}

            // The flag comes from doDataClassPresentationExtensions during DataBind, or from view
            // state on a postback without a rebind.
            if (m_oBtnGoUrl != null)
            {
                // make the browse button hidden when there are no URL columns
                m_oBtnGoUrl.Visible = m_hasUrlColumn;
            }

			base.OnPreRender(e);
		}

		/// <summary>
		/// Finds the target cell from the hidden inputs that MRDCC_LaunchPicker filled, and reads
		/// the sender's selection through a picker adapter. Only the first selected GUID is used:
		/// its item name goes into the display column and the GUID into the source column. An empty
		/// selection leaves the cell unchanged, and the row value must parse as an int.
		/// </summary>
		protected virtual void ItemPicker_SelectionChange(object sender, EventArgs e)
		{
			if (HiddenControlColName != null && !String.IsNullOrEmpty(HiddenControlColName.Value))
			{
                int nRow = int.Parse(HiddenControlRowNumber.Value);
                string colName = HiddenControlColName.Value;
				GuidCollection oItemGuids = null;

                IPicker adapter = PickerAdapterFactory.CreatePickerAdapter(sender);

                if (adapter != null)
                {
                    oItemGuids = adapter.SelectedItems;
                }
				
				if ( oItemGuids != null && oItemGuids.Count > 0 )
				{
					GridControl.SetGridCellValue(
						nRow, 
						colName + "__DisplayValues__",
                        Item.GetItem(oItemGuids[0]).Name);
					GridControl.SetGridCellValue(
						nRow,
						colName,
						oItemGuids[0]);
				}
			}
		}

		/// <summary>
		/// Opens the edit page of the item referenced by the selected cell. The stored row number
		/// is 1-based, so a value of 3 reads rows[2]. The handler returns quietly when there is no
		/// cell, the cell is empty, the item is not found, or the item has no URL.
		/// </summary>
		private void m_oBtnLkUp_Click(object sender, EventArgs e)
		{
			DataTable dt = m_editGrid.GridDataValues;
            DataRowCollection rows = dt == null ? null : dt.Rows;

			if (dt != null && rows.Count > 0)
			{
				string columName = m_hiddenColumnNameCtrl.Value;
				int rowNum = int.Parse(m_hiddenRowNumberCtrl.Value);

				if (columName == string.Empty || rowNum < 1)
				{
					return;
				}

				DataRow dr = rows[rowNum - 1];

				if (dr == null) return;

				object obj = dr[columName];
				if (obj == null || obj.ToString() == string.Empty)
				{
					return;
				}

				Item item = Item.GetItem(new Guid(obj.ToString())) as Item;
				if (item == null)
				{
					return;
				}

				Hashtable h = new Hashtable();
				h.Add("viewMode", "edit");

				string url = EditControlHelper.GetItemUrl(item.Guid, h);
				if (String.IsNullOrEmpty(url))
				{
					return;
				}

				// The window is opened from a startup script when the page loads, and is
				// registered at most once per request.
				if (!this.Page.IsStartupScriptRegistered("MRDCC_LaunchLookup"))
				{
					string script = string.Format(
						@"
						<script language=""javascript"">
							window.attachEvent(""onload"", MRDCC_LaunchLookup);

							function MRDCC_LaunchLookup()
							{{
								window.open(""{0}"", ""_WinLookupRes"").focus();
							}}
						</script>",
					url);

					this.Page.RegisterStartupScript(
						"MRDCC_LaunchLookup",
						script);
				}
			}
		}

		#region Dialog Picker URL Handling

		public Hashtable DlgPickerURLs
		{
			get { return m_dlgPickerURLs; }
			set { this.m_dlgPickerURLs = value; }
		}

        /// <summary>
        /// Restores the dialog URLs and the URL flag after the base state, so later picker setup
        /// and OnPreRender can see them.
        /// </summary>
        protected override void LoadViewState(object savedState)
        {
			base.LoadViewState(savedState);
            DlgPickerURLs = (Hashtable)ViewState[DIALOG_URLS_VIEW_STATE];
            m_hasUrlColumn = (bool)ViewState[HAS_URL_COLUMN_STATE];
		}

		/// <summary>
		/// The values are written before the base call, so they are included in the state the base
		/// call returns.
		/// </summary>
		protected override object SaveViewState()
		{
			ViewState[DIALOG_URLS_VIEW_STATE] = DlgPickerURLs;
            ViewState[HAS_URL_COLUMN_STATE] = m_hasUrlColumn;

            return base.SaveViewState();
        }

		/// <summary>
		/// Copies each presentation column's non-empty dialog URL, URL-decoded, into DlgPickerURLs.
		/// Entries already present, such as ones restored from view state, are kept; for example
		/// "ResourceTypes%3Ag1%2Cg2" is stored as "ResourceTypes:g1,g2".
		/// </summary>
		protected virtual void PopulateDlgPickerUrl()
		{
			EditableResourceDataClass dc = ResourceDataClass;
			DataClassPresentation dcPresentation = dc.DataClassPresentation;
			foreach(DataClassColumnPresentation colpres in dcPresentation.DataClassPresentationColumns.Values)
			{
				if (!String.IsNullOrEmpty(colpres.DlgPickerURL))
				{
					if (!DlgPickerURLs.Contains(colpres.ColumnName))
						DlgPickerURLs.Add(colpres.ColumnName, HttpUtility.UrlDecode(colpres.DlgPickerURL));   
				}
			}
		}
		#endregion
		#endregion
	}

	#endregion
}
