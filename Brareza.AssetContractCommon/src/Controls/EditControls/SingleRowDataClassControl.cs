/*
 * Builds a panel that shows one labelled input control per data class column, in the
 * presentation's column order. m_Controls is keyed by column name, and every value transfer loops
 * over it. AttribValues copies the first row of a table into the controls, and DefaultValues fills
 * them from a name/value collection. saveAttribValues reads them back into the first row or a new
 * row, reports every failed column in a single FormatException, and then checks resource keys for
 * duplicates. The controls are created on demand through EnsureChildControls, which reads
 * m_dataClassItem, so the data class must be assigned before any of these members is used.
 */
using System;
using System.Data;
using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Globalization;
using System.Runtime.InteropServices;
using Brareza.NS.ItemManagement;
using Brareza.Resource;
using Brareza.NS.ResourceManagement;
using Brareza.NS.Utilities;
using Brareza.ResourcePlatform.UI.Controls.Exceptions;
using Brareza.AssetContractCommon.Controls.EditControls.AttributeControls;
using Brareza.TaskManagement.UI.Controls;

namespace Brareza.AssetContractCommon.Controls.EditControls
{
	[Guid("AD920770-ADC8-4295-945E-893F7C927922")]
	public class SingleRowDataClassControl : System.Web.UI.WebControls.Panel, System.Web.UI.INamingContainer, IDataClassEditControl2, IDataClassEditControl
	{
		ResourceItem	m_resourceItem = null;
		ResourceDataClass m_dataClassItem = null;
		DataTable		m_dataTable = null;
		/// <summary>
		/// Filled only by createControlsForAttribute; the value for each column is an
		/// IDataClassAttributeCtrl that is also a Control.
		/// </summary>
		Hashtable		m_Controls= new Hashtable();
		bool			m_bReadOnly = false;
		/// <summary>
		/// Defaults to true, so saving checks for duplicate resource keys unless a caller turns it
		/// off.
		/// </summary>
		bool			m_bValidateRowKeys = true;
		string			m_tabName = null;

		#region Member - ResMgr
		Brareza.NS.Utilities.BrarezaResourceManager m_resMgr = null;
		/// <summary>
		/// Created on first use and then reused for every localized string this instance reads.
		/// </summary>
		Brareza.NS.Utilities.BrarezaResourceManager ResMgr {
			get {
				if( m_resMgr == null ) {
					m_resMgr = new Brareza.NS.Utilities.BrarezaResourceManager(typeof(SingleRowDataClassControl));
				}
				return m_resMgr;
			}
		}
		#endregion
		#region Properties

		public bool ValidateRowKeysOnSaveAttribValues {
			get { return this.m_bValidateRowKeys; }
			set { this.m_bValidateRowKeys = value; }
		}
		protected System.Collections.Hashtable DataClassAttributeControls { get { return m_Controls; }}
		#region IDataClassEditControl implementation
		public AssociationTypeEditControlCollection AssociationTypeEditControlCollection {
			set { /*no implementation*/ }
		}

		public DataClassEditControlCollection DataClassEditControlCollection {
			set { /*no implementation*/ }
		}

		public ResourceItem ResourceItem {
			set { m_resourceItem = value; }
		}

		public EditableResourceDataClass ResourceDataClass {
			// The cast throws InvalidCastException when the stored data class is not an
			// EditableResourceDataClass.
			get { return (EditableResourceDataClass)m_dataClassItem; }
			set { m_dataClassItem = value; }
		}

		public ResourceDataClass StandardResourceDataClass {
			get { return m_dataClassItem as ResourceDataClass; }
			set { m_dataClassItem = value; }
		}

		public string TabName {
			set { m_tabName = value; }
		}
		public bool ReadOnly {
			get { return m_bReadOnly; }
			set { m_bReadOnly = value; }
		}
		/// <summary>
		/// Writes into row 0, or into a new row that is added to the table only after all columns
		/// and the key check have succeeded; a failure in either leaves the new row detached.
		/// </summary>
		public virtual void saveAttribValues(System.Data.DataTable dataTable){

			DataClassPresentation dataClassPres = m_dataClassItem.GetDataClassPresentation(null);
			this.EnsureChildControls();

			DataRow row;
			if (dataTable.Rows.Count==0) {
				row =dataTable.NewRow();
			} else {
				row=dataTable.Rows[0];
			}
			string sErrMsg =  "";
			
			object val;
			foreach (string colName in m_Controls.Keys) {
				val = null;
				IDataClassAttributeCtrl attribCtrl = m_Controls[colName] as IDataClassAttributeCtrl;
                if (attribCtrl != null)
                {
                    try
                    {
                        val = attribCtrl.AttribValue;
                        // String input is trimmed, so a value made only of whitespace becomes
                        // empty and is then stored as DBNull.
                        if (val != null && val is string)
                        {
                            val = val.ToString().Trim();
                        }
                    } catch (FormatException){
						// The old row value stays for a column whose control threw; the column is
						// skipped, so it is left untouched.
						sErrMsg += "\'" + dataClassPres.GetDataClassColumnPresentation(colName).LocalisedDisplayName + "\', ";
						continue;
					}
				} else {
					// Throwing here leaves any columns written earlier in this loop already
					// changed in the row.
					throw new System.ArgumentNullException(ResMgr.GetString("errmsg_unknowntype"));
				}

				if (val==null || val.ToString()=="") val =System.DBNull.Value;

				// Values are compared by their string form, so a cell is only assigned when its
				// text differs. For example, the text "5" against an int cell holding 5 is
				// skipped. An assignment that fails, such as a conversion error, is collected as
				// an error instead of stopping the loop.
				if (val.ToString() != row[colName].ToString() ) {
					try {
						row[colName] =val;
					} catch (System.Exception) {
						sErrMsg += "\'" + dataClassPres.GetDataClassColumnPresentation(colName).LocalisedDisplayName + "\', ";
					}
				}
			}
			// Each failed name is appended with a trailing ", ", so removing the last two
			// characters turns "'Cost', 'Size', " into "'Cost', 'Size'".
			int errLen = sErrMsg.Length;
			if (errLen>1) {
				sErrMsg = sErrMsg.Remove(errLen-2,2);

				// Earlier successful assignments in row 0 are kept when this throws.
				throw new System.FormatException(String.Format(ResMgr.GetString("errmsg_numerictype"), sErrMsg));						
			}

			ValidateRowKeys(row);
			if (dataTable.Rows.Count==0){dataTable.Rows.Add(row);}
		}

		public ResourceItem GetResourceItem() {
			return m_resourceItem;
		}
		#endregion

		/// <summary>
		/// Returns true for the nine integral, floating-point and decimal CLR types listed; any
		/// other column type gives false.
		/// </summary>
		private bool isDecimalType(DataColumn col){
			if (col.DataType ==typeof(System.Int16)) { return true;}
			if (col.DataType ==typeof(System.Int32)) { return true;}
			if (col.DataType ==typeof(System.Int64)) { return true;}
			if (col.DataType ==typeof(System.Decimal)) { return true;}
			if (col.DataType ==typeof(System.Double)){ return true;}
			if (col.DataType ==typeof(System.Single)) { return true;}
			if (col.DataType ==typeof(System.UInt16)) { return true;}
			if (col.DataType ==typeof(System.UInt32)) { return true;}
			if (col.DataType ==typeof(System.UInt64)) { return true;}
			return false;
		}
		/// <summary>
		/// Goes through each key of the item's resource type that is bound to this data class, and
		/// searches for a resource whose key values match the row. A match on another resource
		/// throws DataClassDuplicateResourceKeyException naming that key. A match on the item
		/// itself is allowed, so re-saving an existing resource does not conflict with its own
		/// stored row.
		/// </summary>
		private void ValidateRowKeys(System.Data.DataRow row) {
			if (!ValidateRowKeysOnSaveAttribValues) {
				return;
			}

			string resourceTypeKeyName = "";
			try {
				Brareza.Resource.ResourceTypeItem rti = Item.GetItem(m_resourceItem.ResourceTypeGuid) as  ResourceTypeItem;
				System.Collections.Specialized.ListDictionary ldKeys = rti.ResourceKeys;
				ResourceTypeKey rtKey = null;
				foreach (string key in ldKeys.Keys) {
					// Each key item is loaded with NoCache rather than from the item cache.
					rtKey = Item.GetItem((Guid)ldKeys[key], ItemLoadFlags.NoCache) as ResourceTypeKey;
					// Keys that have no data class, or that belong to another data class, are not
					// checked against this row.
					if (rtKey.DataClassGuid == System.Guid.Empty) continue;
					if (rtKey.DataClassGuid != m_dataClassItem.Guid) continue;

					Guid resGuid = rtKey.FindResource(row, m_resourceItem.ResourceTypeGuid , true);
					if (resGuid != System.Guid.Empty && resGuid != m_resourceItem.Guid ) {
						resourceTypeKeyName = key;
						throw new DataClassDuplicateResourceKeyException(m_dataClassItem.Name, resourceTypeKeyName, null);
					}
				}
			}
			catch(Brareza.Resource.BrireRenDuplicatedKeyValueException aeEx){
				// When the lookup itself reports a duplicate, resourceTypeKeyName has not been set
				// yet, so the wrapped exception carries an empty key name.
				throw new DataClassDuplicateResourceKeyException(m_dataClassItem.Name, resourceTypeKeyName, aeEx);
			}
		}

		/// <summary>
		/// Ensures the controls exist before filling them. An empty table leaves the controls
		/// unchanged, and a table that lacks a control's column throws from the row indexer.
		/// </summary>
		public System.Data.DataTable AttribValues {
			set { 
				this.EnsureChildControls();
				this.m_dataTable = value;
				if (m_dataTable.Rows.Count==0) {return;}
				DataRow row = m_dataTable.Rows[0];
				object val;
				foreach (string colName in m_Controls.Keys) {
					val =row[colName];

					IDataClassAttributeCtrl attribCtrl = m_Controls[colName] as IDataClassAttributeCtrl;
					if (attribCtrl != null) {
						attribCtrl.AttribValue=val;
					} else {
						throw new System.ArgumentNullException(ResMgr.GetString("errmsg_unknowntype"));
					}
				}
			}

		}
		/// <summary>
		/// The key is lower-cased before the lookup; when several values share the key, the first
		/// one is used.
		/// </summary>
		private string getDefaultValueForKey(string key, System.Collections.Specialized.NameValueCollection defaults){
			string [] sKeys =defaults.GetValues(key.ToLower());
			if (sKeys!=null && sKeys.Length>0) {
				return sKeys[0];
			}
			return null;
		}

		/// <summary>
		/// For each column, tries three keys from most to least specific. For class "Server" and
		/// column "Cpu" it tries "Server.Cpu", then "&lt;class guid&gt;.Cpu", then "Cpu". Blank
		/// values are skipped, and a value the control rejects is ignored so the control keeps its
		/// current state.
		/// </summary>
		public System.Collections.Specialized.NameValueCollection DefaultValues {
			set { 
				this.EnsureChildControls();

				string val;
				foreach (string colName in this.m_Controls.Keys) {
					val =null;
					//	highest level of specificity: (className.[attibUidOrName])
					val =getDefaultValueForKey(m_dataClassItem.Name +"."+ colName, value);
					//	Next highest level of specificity: (classGuid.[attribUidOrName])
					if (val==null) {
						val = getDefaultValueForKey(m_dataClassItem.Guid+"."+colName, value);
					}

					//	next: (attribGuid
					if (val==null) {
						val = getDefaultValueForKey(colName, value);
					}
					if (val!=null && val.Trim() !=string.Empty) {
						IDataClassAttributeCtrl attribCtrl = m_Controls[colName] as IDataClassAttributeCtrl;
						if (attribCtrl != null) {
							try {
								attribCtrl.AttribValue=val;
							} catch (System.Exception){
								//	ignore
							}
						} else {
							throw new System.ArgumentNullException(ResMgr.GetString("errmsg_unknowntype"));
						}
					}
				}
			}
		}
		#endregion

		/// <summary>
		/// The localized strings are emitted on every pre-render. The script include is registered
		/// once per page under the "checkAllAttributes" key, so several instances on the same page
		/// share it.
		/// </summary>
		protected override void OnPreRender(EventArgs e){
			//	Add some client scripts
			EditControlHelper.JavaScriptRenderResourceStringsNVC(ResMgr, Page, "SRDCC_LocStr") ;
			if (!Page.ClientScript.IsClientScriptBlockRegistered("checkAllAttributes"))
			{
				string baseAddr = "/Brareza/AssetContractCommon";
				Page.ClientScript.RegisterClientScriptBlock(this.GetType(), 
					"checkAllAttributes"
					, String.Format(@"
					<script src='{0}/Include/SingleRowDataClassControl.js' type='text/javascript'></script>"
					,baseAddr));
			}
		}

		/// <summary>
		/// Adds a section spacer, then a bold, HTML-encoded label with the description as its
		/// tooltip. For a neutral or English UI culture and an exact EditableResourceDataClass,
		/// every "Global" in the name is removed, so "Global Contacts" becomes " Contacts".
		/// </summary>
		private void AddDcNmeControls(string displayName){

			this.Controls.Add(EditControlHelper.CreateSectionSpacer());

			// add the name of the data class
			Label dcNameLabel = new Label();
			System.Globalization.CultureInfo ci = CultureInfo.CurrentUICulture;
			bool bIsEnglish = ci.IsNeutralCulture || ci.TwoLetterISOLanguageName == "en";

            if(bIsEnglish && m_dataClassItem.GetType() == typeof(EditableResourceDataClass))
            {
                displayName = displayName.Replace("Global", "");
            }

			dcNameLabel.Text = Page.Server.HtmlEncode(displayName);
			dcNameLabel.Style.Add("font-weight", "bolder");
			dcNameLabel.ToolTip = m_dataClassItem.Description;
			
			this.Controls.Add(dcNameLabel);
		}
		/// <summary>
		/// Clearing first lets a repeated call rebuild from scratch. TabName and InvClassGuid are
		/// added as attributes on the panel's rendered element.
		/// </summary>
		protected override void CreateChildControls(){
			this.Controls.Clear();

			base.CreateChildControls ();

			this.Attributes.Add("TabName", m_tabName);
			this.Attributes.Add("InvClassGuid", m_dataClassItem.Guid.ToString());

            // Needed for spacing from the toolbar
            Literal breakLiteral = new Literal();
            breakLiteral.Text = "<br>";
            this.Controls.Add(breakLiteral);
			string displayName = m_dataClassItem.Name;
			AddDcNmeControls(displayName);

			HtmlTable table = new HtmlTable();
			table.Width="95%";
			this.Controls.Add(table);

			//	Insert filler
			table.Rows.Add(EditControlHelper.CreateHtmlRowFiller());


			//	Get dataClassInformation
			Hashtable fkItems =DataClassForeignKey.GetForeignKeyItemsForDataClass(m_dataClassItem.Guid);
			StringCollection scColumns = m_dataClassItem.GetDataClassPresentation(null).GetOrderedColumnList();
			HtmlTableRow tblRow = null;

			// Each column gets its own table row. A column id with no matching attribute still
			// adds an empty row.
			foreach (string dcColumnUid in scColumns) {
				tblRow = new HtmlTableRow();
				table.Rows.Add(tblRow);
				DataClassAttribute dcColumn = m_dataClassItem.Attributes.GetAttribute(dcColumnUid);


				if (dcColumn != null) {

					DataClassForeignKey fk = null;
					if (fkItems!=null) {
						fk = fkItems[dcColumn.columnName] as DataClassForeignKey;
					}
					// Only a data class whose single column is a string of length 1000 or more
					// gets the wide text area spanning both cells.
					if (dcColumn.IsString && dcColumn.Length>=1000 && scColumns.Count==1){
						createControlsForAttribute(tblRow,dcColumn, fk, true);
					}else {
						createControlsForAttribute(tblRow,dcColumn, fk, false);
					}
				}
			}
			ChildControlsCreated=true;
		}

		/// <summary>
		/// Chooses the input control in a fixed order: a resource or item picker for a foreign key,
		/// then a date control for datetime, then a dropdown for preset or SQL lists, then a
		/// checkbox for bit, and otherwise a text box. The control is stored in m_Controls under
		/// the column name.
		/// </summary>
		private void createControlsForAttribute(HtmlTableRow tblRow, DataClassAttribute dcColumn, DataClassForeignKey foreignKey, bool bShowVeryLargeTextArea) {
            DataClassColumnPresentation dcColumnPres = null;
            if (m_dataClassItem.GetDataClassPresentation(null) != null)
            {
                dcColumnPres = m_dataClassItem.GetDataClassPresentation(null).GetDataClassColumnPresentation(dcColumn.columnName);
            }
			string sqlType = dcColumn.sqlType;
			string columnName = dcColumn.columnName;
			bool bIsNullable = dcColumn.isNullable;


			string sDescription =  getAttributeDescription(sqlType, bIsNullable, dcColumn, dcColumnPres);

			string sMask = (dcColumnPres != null) ? dcColumnPres.DataMask : string.Empty;
			// The mask text is appended only when both the description and the mask are non-empty.
			if( !string.IsNullOrEmpty(sDescription) && !string.IsNullOrEmpty(sMask) )
			{
				sDescription += String.Format(ResMgr.GetString("fmtstr_colmaskdesc"), sMask);
			}

			if (bShowVeryLargeTextArea) {
				HtmlTableCell tblCell;
				tblCell = new HtmlTableCell();
				tblCell.ColSpan=2;
				tblRow.Cells.Add(tblCell);

				IDataClassAttributeCtrl attribCtrl =new LargeTextArea(m_dataClassItem.Guid,m_dataClassItem.Name,dcColumnPres, columnName, sqlType, bIsNullable, m_bReadOnly, sDescription, sMask);
				m_Controls[columnName] = attribCtrl;

				tblCell.Controls.Add((Control) attribCtrl);
				return;
			}


			HtmlTableCell dcColumnCell, inputCell;

			dcColumnCell = new HtmlTableCell();
			dcColumnCell.VAlign = System.Web.UI.WebControls.VerticalAlign.Top.ToString();
			tblRow.Cells.Add(dcColumnCell);

			string localisedDisplayName = (dcColumnPres!= null) ? dcColumnPres.LocalisedDisplayName : columnName;
			Label columnDescription = new Label();
			columnDescription.Text = Page.Server.HtmlEncode(localisedDisplayName) +":";
			// Columns that are not nullable are marked with a red asterisk after the label.
			if (!bIsNullable) {
				columnDescription.Text += "<font color=\"red\">&nbsp;*</font>";
			}
			columnDescription.ToolTip = sDescription;
			dcColumnCell.Controls.Add(columnDescription);

			inputCell = new HtmlTableCell();
			tblRow.Cells.Add(inputCell);
			if (foreignKey !=null) {
				// The type test is exact, so a subclass of either foreign key type falls through
				// to the ArgumentException.
				if (foreignKey.GetType()==typeof(DataClassResourceForeignKey)) {
					DataClassResourceForeignKey resFK = foreignKey as DataClassResourceForeignKey;
					ResourcePickerAttributeControl resPickCtrl = new ResourcePickerAttributeControl(resFK, m_dataClassItem.Name, columnName, localisedDisplayName, bIsNullable,m_bReadOnly);
					
					m_Controls[columnName] = resPickCtrl;
					inputCell.Controls.Add(resPickCtrl);
					// For foreign key columns the tooltip replaces the type description built
					// above.
					columnDescription.ToolTip = ResMgr.GetString("txtstr_attrtakerfk");
					if (!bIsNullable) {	
						columnDescription.ToolTip += ResMgr.GetString("txtstr_attrmusthavevalidref");
					}
				} else if (foreignKey.GetType()==typeof(DataClassItemForeignKey)) {
					DataClassItemForeignKey itemFK = foreignKey as DataClassItemForeignKey;
					ItemPickerAttributeControl itemPickCtrl = new ItemPickerAttributeControl(itemFK, m_dataClassItem.Name, columnName, localisedDisplayName, bIsNullable,m_bReadOnly);
					m_Controls[columnName] = itemPickCtrl;
					inputCell.Controls.Add(itemPickCtrl);
					columnDescription.ToolTip = ResMgr.GetString("txtstr_attrtakeifk");
					if (!bIsNullable) {	
						columnDescription.ToolTip += ResMgr.GetString("txtstr_attrmusthavevalidref");
					}
				} else {
					throw new System.ArgumentException(ResMgr.GetString("errmsg_unknowndcfk"));
				}
			} else {
				IDataClassAttributeCtrl columnInputField;
				
				if (sqlType.ToLower() == "datetime") {
					columnInputField=new DateTimeAttributeControl(m_dataClassItem.Guid, m_dataClassItem.Name, dcColumnPres, columnName, sqlType, bIsNullable, m_bReadOnly, sDescription);
				}
				else if (dcColumnPres!=null && (dcColumnPres.DisplayListType==DataClassColumnPresentation.DisplayList.UsePresetValues 
						|| dcColumnPres.DisplayListType == DataClassColumnPresentation.DisplayList.UseSqlQuery)
					) {
					columnInputField=new DropdownListAttributeControl(m_dataClassItem.Guid, m_dataClassItem.Name, dcColumnPres, columnName, sqlType, bIsNullable, m_bReadOnly, sDescription);
				} else {
					if (sqlType.ToLower() == "bit") {
						columnInputField =new CheckBoxAttributeControl(m_dataClassItem.Guid, m_dataClassItem.Name, dcColumnPres, columnName, sqlType, bIsNullable, m_bReadOnly, sDescription);
					} else {
						columnInputField =new TextBoxAttributeControl(m_dataClassItem.Guid, m_dataClassItem.Name, dcColumnPres, columnName, sqlType, bIsNullable, m_bReadOnly, sDescription, sMask);
					}
				}
				m_Controls[columnName] = columnInputField;
				inputCell.Controls.Add((Control) columnInputField);
			}
		}
		/// <summary>
		/// Concatenates, in this order, the presentation's description, a text for the SQL type,
		/// and the required-value text for columns that are not nullable. The type is matched
		/// case-insensitively: a type starting with nvarchar, such as "nvarchar(50)", is formatted
		/// with the length taken from the type. Any other unlisted type is formatted with the raw
		/// type string.
		/// </summary>
		private string getAttributeDescription(string sqlType, bool bIsNullable, DataClassAttribute dcColumn, DataClassColumnPresentation dcColumnPres) {
			string sAttribDesc = string.Empty;
			switch (sqlType.ToLower()) {
				case "int":
					sAttribDesc = this.ResMgr.GetString("fmtstr_int");
					break;
				case "float":
					sAttribDesc = this.ResMgr.GetString("fmtstr_float");
					break;
				case "datetime":
					sAttribDesc = this.ResMgr.GetString("fmtstr_date");
					break;
				case "bit":
					sAttribDesc = this.ResMgr.GetString("fmtstr_bool");
					break;
				default:
					if( sqlType.ToLower().StartsWith("nvarchar") )
					{
						sAttribDesc = String.Format(this.ResMgr.GetString("fmtstr_string"), ResourceUtility.getLengthFromSqlType(sqlType));
					}
					else
					{
						sAttribDesc = String.Format(this.ResMgr.GetString("fmtstr_generic"), sqlType);
					}
					break;
			}

			string sDescription = string.Empty;
			if (dcColumnPres != null && !String.IsNullOrEmpty(dcColumnPres.Description))
			{
				sDescription += dcColumnPres.Description;
			}

			sDescription += sAttribDesc;
			if (!bIsNullable) {
				sDescription += this.ResMgr.GetString("txtstr_attrmusthavevalidref");
			}
			return sDescription;
			
		}
	}
}
