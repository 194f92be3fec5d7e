using System;
using System.Resources;
using System.Data;
using System.Collections;
using System.Xml;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Brareza.NS.Utilities;
using Brareza.NS.ContextManagement;
using Brareza.NS.Exceptions;
using Brareza.NS.ItemManagement;
using Brareza.NS.ResourceManagement;
using Brareza.AssetContractCommon.Utilities;
using Brareza.Resource;
using Brareza.AssetContractCommon.Controls.EditControls;
using Brareza.Common;
using System.Runtime.InteropServices;
namespace Brareza.AssetContractCommon.Controls
{
    [Guid("312ed72e-2c91-448b-a361-78bb3634e755")]
    public class MetaAssociationControl : MultiRowDataClassExt, INamingContainer
    {
        private string m_childAssociationGuidColumnName = null; //column name that the association points to
        private Guid m_itemReference = Guid.Empty; //itemreference of foreign key that the association points to
        private DataClassForeignKey m_foreignKey = null;  //foreignkey dataclass of foreign key that the association points to
        private AssetSevenResourcePickerCtrl m_pickerOpener = null;
        /// <summary>
        /// Filled once by InitialiseControl from the presentation XML; DataBindTable only shows
        /// associations whose type is in this set.
        /// </summary>
        private GuidCollectionUnique m_permissableAssociations = new GuidCollectionUnique();//all the association types that are permitted
        /// <summary>
        /// Maps each child resource type, including every subtype, to the association type used to
        /// link it; the first association listed for a type wins, so later XML entries never
        /// override it.
        /// </summary>
        private Hashtable m_TypesAndAssociationsMap = new Hashtable(); // hash of <association restype, association type> pairs supported by the control
        private bool m_controlInitialised = false;
        private MetaAssociationControlStrings m_resMgr = null;
        private MetaAssociationControlStrings ResMgr
        {
            get
            {
                if (this.m_resMgr == null)
                {
                    this.m_resMgr = new MetaAssociationControlStrings();
                }
                return this.m_resMgr;
            }
        }
        [Guid("C356F969-DE8F-4957-823A-75634F54F002")]
        protected class MetaAssociationControlStrings : BrarezaResourceManager
        {
            public MetaAssociationControlStrings() :
                base(typeof(MetaAssociationControl)) {}
            public string ownerExpected
            {
                get { return GetString("Owner_expected"); }
            }
        }
        ///<summary>
        /// Bind the Data to the control
        ///</summary>
        public override void DataBind()
        {
            base.DataBind ();
            // Runs only on the first request; on postback the grid keeps its own edited rows, and
            // rebinding here would discard the user's changes.
            ResourceItem item = GetResourceItem();
            if (item != null && !Page.IsPostBack)
            {
                //make a copy of the editable data
                DataTable tableToBind = new DataTable(); 
                // Clone copies only the schema, so rows are imported one by one; the grid edits
                // this copy and the item's own table stays untouched until save.
                tableToBind = ((DataTable) item.Data.Tables[ResourceDataClass.DataTableName]).Clone(); 
                foreach (DataRow orow in item.Data.Tables[ResourceDataClass.DataTableName].Rows)
                {
                    tableToBind.ImportRow (orow); 
                }
                DataBindTable(tableToBind);
                AttribValues = tableToBind;
            }
        }
        ///<summary>
        /// Bind the table to the control
        ///</summary>
        public virtual void DataBindTable(DataTable tableToBind)
        {
            ResourceItem so = GetResourceItem();
            // Adds a row for each associated item that has no row yet, so associations made
            // outside this control still appear in the grid with empty attribute columns.
            foreach (ResourceAssociations ra in so.Data.ParentResourceAssociations)
            {
                if (m_permissableAssociations.Contains(ra.ResourceAssociationType.Guid))
                { //Check if the association is permissable
                    foreach (Guid itemGuid in ra.Resources)
                    { //iterate through all items of that association
                        // The column value is put straight into a DataTable filter; a Guid's
                        // string form has no quotes, so the expression stays well formed.
                        if (tableToBind.Select(string.Format("[{0}]='{1}'", m_childAssociationGuidColumnName, itemGuid.ToString())).Length == 0)
                        { //if the item does not already exist, just add it
                            DataRow row = tableToBind.NewRow(); 
                            row[m_childAssociationGuidColumnName] = itemGuid;
                            tableToBind.Rows.Add(row); 
                        }
                    }
                }
            }
        }
        ///<summary>
        /// Save Attribute Collection by creating associations
        ///</summary>
        public override void saveAttribValues(DataTable dataTable)
        {
            // Removal, base save and re-creation share one database context, so they commit
            // together only when Commit is reached; an exception before that leaves nothing
            // committed.
            using (DatabaseContext dc = DatabaseContext.GetContext(true))
            { //Instantiate the database context
                ResourceItem soHost = GetResourceItem();
                /* remove all associations if any */ 
                if (dataTable != null && dataTable.Rows.Count > 0)
                {
                    // Every row's association is removed first, deleted rows included, so an owner
                    // dropped from the grid loses its link; every row not deleted is linked again
                    // below.
                    foreach (DataRow row in dataTable.Rows)
                    { 
                        ResourceItem so = (Item.GetItem(new Guid(row[m_childAssociationGuidColumnName, row.RowState == DataRowState.Deleted ? DataRowVersion.Original : DataRowVersion.Default].ToString())) as ResourceItem); 
                        if (so != null)
                        {
                            // Assumes the item's type is a key in the map; any other type makes
                            // the unboxing cast fail here, before the clearer
                            // InvalidAssociationException below.
                            GeneralHelpers.RemoveAssociationsVolatile(soHost, new GuidCollection(so.Guid), (Guid) m_TypesAndAssociationsMap[so.ResourceTypeGuid], true); 
                        }
                    }
                }
                /* now save base values */
                base.saveAttribValues(dataTable);
                /* now create all the required associations */
                if (dataTable != null && dataTable.Rows.Count > 0)
                {
                    foreach (DataRow row in dataTable.Rows)
                    {
                        if (row.RowState == DataRowState.Added || row.RowState == DataRowState.Unchanged || row.RowState == DataRowState.Modified)
                        {
                            //Find out the associated Item.
                            ResourceItem so = (Item.GetItem(new Guid(row[m_childAssociationGuidColumnName].ToString())) as ResourceItem);
                            if (so == null)
                            { 
                                // An empty or non-resource owner reaches here; an empty cell
                                // instead fails earlier in the Guid constructor.
                                throw new BrireRenException(String.Format(ResMgr.ownerExpected, m_childAssociationGuidColumnName)); 
                            }
                            if (m_TypesAndAssociationsMap.ContainsKey(so.ResourceTypeGuid))
                            { //if the association type exists
                                GeneralHelpers.SetResourceAssociationsVolatile((Guid) m_TypesAndAssociationsMap[so.ResourceTypeGuid], soHost, new GuidCollection(so.Guid), true, false); 
                            } else {
                                throw new InvalidAssociationException(so.Guid, (GuidCollectionUnique) GuidCollection.FromArray((Guid[]) GeneralHelpers.GetArray(m_TypesAndAssociationsMap.Values), true)); //else throw exception
                            }
                        }
                    }
                }
                dc.Commit();
            }
        }
        #region Picker
        protected void EnsureInitialiseControl()
        {
            // Guards against building the picker twice, which would add a second child control and
            // a second Change handler.
            if (!m_controlInitialised)
            {
                InitialiseControl();
                m_controlInitialised = true;
            }
        }
        protected void InitialiseControl()
        {
            XmlNode xmlnode =  ResourceDataClass.DataClassPresentation.EditControlClassPresentation;
            // Each association type in the XML must resolve to a ResourceAssociationType, or the
            // cast throws; its child type and all subtypes become pickable.
            foreach (XmlNode xmlassocNode in xmlnode.SelectNodes("Association/resourceAssociationType"))
            { 
                //fetch all the resource association types
                ResourceAssociationType so= (ResourceAssociationType) Item.GetItem(new Guid(xmlassocNode.InnerText));
                m_permissableAssociations.Add(so.Guid); 
                GuidCollectionUnique allGuids = new GuidCollectionUnique();
                foreach (Guid subType in AssetResourceHelper.GetResourceSubTypes(so.ChildResourceType))
                {
                    allGuids.Add(subType); 
                }
                allGuids.Add(so.ChildResourceType);
                foreach (Guid subtype in allGuids)
                {
                    if (!m_TypesAndAssociationsMap.ContainsKey(subtype))
                    { //if not already added
                        m_TypesAndAssociationsMap.Add(subtype, so.Guid);
                    }
                }
            }
            // The presentation XML must contain Association/itemReference pointing to a
            // DataClassForeignKey; otherwise the null dereference below throws.
            m_itemReference = new Guid(xmlnode.SelectSingleNode("Association/itemReference").InnerText); //obtain the itemreference from the dataclass
            m_foreignKey = (Item.GetItem(m_itemReference) as DataClassForeignKey); //fetch the dataclasss foreignkey from the itemreference
            m_childAssociationGuidColumnName = m_foreignKey.ColumnName; //set the columnname of the foreignkey
            {
                GuidCollection resourceTypes = new GuidCollection(); 
                foreach (Guid subType in m_TypesAndAssociationsMap.Keys)
                {
                    resourceTypes.Add(subType); 
                }
                m_pickerOpener = new AssetSevenResourcePickerCtrl(); //make a new picker
                m_pickerOpener.PickerResourceTypes = resourceTypes; //all the resource types supported
                // The picker is built hidden and single-select; the grid opens it through
                // GetFunctionCallScript for the owner column.
                m_pickerOpener.SingleSelect = true; 
                m_pickerOpener.ControlVisible = false; 
                m_pickerOpener.UserSettingsKey = ResourceDataClass.Guid.ToString(); 
                m_pickerOpener.Change += new EventHandler(ItemPicker_SelectionChange); 
                this.Controls.Add(m_pickerOpener); //add me
            }
        }
        public AssetSevenResourcePickerCtrl PickerOpener
        {
            get
            {
                if (m_pickerOpener == null)
                {
                    // m_pickerOpener stays null until initialisation, so the first access builds
                    // it.
                    EnsureInitialiseControl();
                }
                return m_pickerOpener;
            }
        }
        protected override string HookPickerOnClickFunction(string gridControlId, string columnName, string pickerControlId, string colNameControlId, string rowNControlId)
        {
            // Only the association column uses the resource picker; other foreign-key columns keep
            // the base picker.
            if (columnName == m_childAssociationGuidColumnName)
            {
                return (PickerOpener.GetFunctionCallScript()); 
            } else
            {
                return base.HookPickerOnClickFunction((string) gridControlId, columnName, pickerControlId, colNameControlId, rowNControlId); 
            }
        }
        protected override void setupHiddenPickersForForeignKeys()
        {
            // Initialisation runs before the read-only check so the picker and column name exist
            // even on read-only pages.
            EnsureInitialiseControl();
            PopulateDlgPickerUrl();
            if (ReadOnly || ForeignKeys == null)
            {
                return; // there are no foreign keys or this is a read only presentation so we dont need to build any hidden pickers
            }
            Pickers.ItemPickerFactory itemPicker = SetupGenericItemPickerCtrl(m_foreignKey, 0); //create the picker
            BindPickerCtrl(itemPicker, m_childAssociationGuidColumnName); //bind it to the grid ctrl
        }
        protected override Pickers.ItemPickerFactory SetupGenericItemPickerCtrl(DataClassForeignKey ForeignKey, int NCount)
        {
            Pickers.ItemPickerFactory itemPicker = new Pickers.ItemPickerFactory(); 
            itemPicker.ID = "MRDCC_ItemPicker_" + NCount;
            itemPicker.SingleSelect = true; 
            itemPicker.IncludeDerivedClasses = true; 
            // The class filter is taken from the resource picker, so both pickers offer the same
            // class.
            itemPicker.ClassGuid = new Guid(PickerOpener.ClassGuid); 
            itemPicker.SelectionChanged += new EventHandler(ItemPicker_SelectionChange); 
            itemPicker.ControlVisible = false; 
            return itemPicker;
        }
        protected override void setupDataTableColumns()
        {
            base.setupDataTableColumns();
            /* Setup the columns on the grid control for the foreign keys and their pickers */
            if (ForeignKeys != null && GridControl.ColumnsAvailable)
            {
                EnsureInitialiseControl();
                foreach (string key in ForeignKeys.Keys)
                {
                    EditableGridControlColumn column = GridControl.getColumn(key+"__DisplayValues__");
                    object hiddenPicker = this.HiddenPickers[key];
                    // Only the association column gets its click rewired to launch the resource
                    // picker as a button.
                    if (hiddenPicker != null && column != null && key == m_childAssociationGuidColumnName)
                    {

                        //setting up picker for child association column
                        Pickers.ItemPickerFactory ctrl = hiddenPicker as Pickers.ItemPickerFactory;
                        if (ctrl != null)
                        {
                            column.onClickFunction = string.Format("MRDCC_LaunchPicker('{0}', '{1}', '{2}', '{3}', '{4}')", GridControl.GridClientID, key, HiddenControlColName.ClientID, HiddenControlRowNumber.ClientID,
                                PickerOpener.GetFunctionCallScript());
							column.columEditMode = EditableGridControlColumn.EditableColumnEditMode.Button;
                        }
                    }
                }
            }
        }
        #endregion

        public class InvalidAssociationException : Exception
        {
            public InvalidAssociationException(Guid InvalidGuid, GuidCollectionUnique permissableAssociations) :
                base(string.Format("The Resource instance guid {0} is invalid for the specified association types for the control {1}", InvalidGuid.ToString("D"), GuidHelper.GetGuidCollectionString(permissableAssociations)))
            {}
        }
    }
}
