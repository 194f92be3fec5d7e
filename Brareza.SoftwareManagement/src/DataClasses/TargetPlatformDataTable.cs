/*
 * Holds the target-platform entries of one resource in a DataTable with four columns: an
 * auto-numbered _id, the owning _ResourceGuid, and the ProcessorType and OSType strings. InitClass
 * builds those columns when the table is constructed. After deserialization or Clone the columns
 * come from elsewhere, so InitVars instead re-binds the column fields by name. NewRow goes through
 * NewRowFromBuilder, so each new row is a TargetPlatformRow whose properties read and write
 * through the table's column fields. Each OnRow override lets the base DataTable raise its own
 * event first, then raises the matching typed event.
 */
namespace Brareza.SoftwareManagement.DataClasses {
    using System;
    using System.Diagnostics;
    using System.Xml.Serialization;
    using System.Runtime.Serialization;
    using System.Data;
    using System.ComponentModel;
    using System.Collections;
    using System.Data.SqlTypes;
    using System.Runtime.InteropServices;

    /// <summary>
    ///Represents the strongly named DataTable class.
    ///</summary>
    [Serializable()]
    [DebuggerStepThrough()]
    public  class TargetPlatformDataTable : Brareza.Resource.ResourceDataTable, System.Collections.IEnumerable {
        
        /// <summary>
        /// Each column field is set by InitClass or InitVars and must refer to a column in the
        /// current Columns collection, because the internal column properties and every
        /// TargetPlatformRow property read through these fields.
        /// </summary>
        private DataColumn column_id;
        
        private DataColumn column_ResourceGuid;
        
        private DataColumn columnProcessorType;
        
        private DataColumn columnOSType;
        
        /// <summary>
        /// Builds the schema at once, so rows can be created or loaded straight after construction.
        /// </summary>
        public TargetPlatformDataTable(Brareza.Resource.ResourceDataClass dataClass) : 
                base(dataClass) {
            this.InitClass();
        }

        /// <summary>
        /// Used by CreateInstance; it rebuilds the same schema from base state values rather than
        /// from a data class object.
        /// </summary>
        protected TargetPlatformDataTable(System.Guid resourceDataClassGuid, string tableName, Guid resourceGuid, bool isLoaded) : 
                base(resourceDataClassGuid, tableName, resourceGuid, isLoaded) {
            this.InitClass();
        }

        /// <summary>
        /// The serialized state supplies the columns, so only InitVars runs to point the fields at
        /// them; running InitClass as well would try to add columns whose names already exist.
        /// </summary>
        protected TargetPlatformDataTable(SerializationInfo info, StreamingContext context) : 
                base(info, context) {
            this.InitVars();
        }

        [Browsable(false)]
        public int Count {
            get {
                return this.Rows.Count;
            }
        }
        
        internal DataColumn _idColumn {
            get {
                return this.column_id;
            }
        }
        
        internal DataColumn _ResourceGuidColumn {
            get {
                return this.column_ResourceGuid;
            }
        }
        
        internal DataColumn ProcessorTypeColumn {
            get {
                return this.columnProcessorType;
            }
        }
        
        internal DataColumn OSTypeColumn {
            get {
                return this.columnOSType;
            }
        }
        
        /// <summary>
        /// The cast holds for rows this table created, because NewRowFromBuilder makes
        /// TargetPlatformRow objects; an index outside 0 to Count - 1 throws from Rows.
        /// </summary>
        public TargetPlatformRow this[int index] {
            get {
                return ((TargetPlatformRow)(this.Rows[index]));
            }
        }
        
        /// <summary>
        /// Each of these is raised by its OnRow override after the base DataTable event, and only
        /// when a handler is attached; the row arrives already cast to TargetPlatformRow.
        /// </summary>
        public event TargetPlatformRowChangeEventHandler TargetPlatformRowChanged;
        public event TargetPlatformRowChangeEventHandler TargetPlatformRowChanging;
        public event TargetPlatformRowChangeEventHandler TargetPlatformRowDeleted;
        public event TargetPlatformRowChangeEventHandler TargetPlatformRowDeleting;
        
        public void AddTargetPlatformEntry(TargetPlatformRow row) {
            this.Rows.Add(row);
        }
        
        /// <summary>
        /// Creates and adds a row in one call. For ("x86", "Windows") the ItemArray is {null,
        /// Guid.Empty, "x86", "Windows"}: ItemArray skips the null item, so _id keeps its
        /// auto-increment value, and Guid.Empty satisfies the non-null _ResourceGuid column until
        /// an owner is set.
        /// </summary>
        public TargetPlatformRow AddTargetPlatformEntry(string sProcessorType, string sOSType) {
            TargetPlatformRow rowTargetPlatformEntry = ((TargetPlatformRow)(this.NewRow()));
            // Values are matched to columns by position, so this order must stay in step with the
            // order in which InitClass adds the columns.
            rowTargetPlatformEntry.ItemArray = new object[] {
                    null,
                    System.Guid.Empty,
                    sProcessorType,
                    sOSType};
            this.Rows.Add(rowTargetPlatformEntry);
            return rowTargetPlatformEntry;
        }

        public IEnumerator GetEnumerator() {
            return this.Rows.GetEnumerator();
        }
        
        /// <summary>
        /// base.Clone builds the copy through CreateInstance and then gives it the source's
        /// columns, so the fields set by the copy's InitClass may no longer refer to its columns;
        /// InitVars re-reads them by name.
        /// </summary>
        public override DataTable Clone() {
            TargetPlatformDataTable cln = ((TargetPlatformDataTable)(base.Clone()));
            cln.InitVars();
            return cln;
        }
        
        /// <summary>
        /// Passes the base fields on, so a clone keeps this table's data class GUID, table name,
        /// resource GUID and loaded flag.
        /// </summary>
        protected override DataTable CreateInstance() {
            return new TargetPlatformDataTable(m_resourceDataClassGuid, this.TableName, m_resourceGuid, m_bIsLoaded);
        }
        
        /// <summary>
        /// Looks up each column by name; a name missing from Columns leaves its field null, and any
        /// row property that uses that field then fails.
        /// </summary>
        internal void InitVars() {
            this.column_id = base.Columns["_id"];
            this.column_ResourceGuid = base.Columns["_ResourceGuid"];
            this.columnProcessorType = base.Columns["ProcessorType"];
            this.columnOSType = base.Columns["OSType"];
        }
        
        private void InitClass() {
            this.column_id = new DataColumn("_id", typeof(System.Int64), null, System.Data.MappingType.Element);
            base.Columns.Add(this.column_id);
            this.column_ResourceGuid = new DataColumn("_ResourceGuid", typeof(System.Guid), null, System.Data.MappingType.Element);
            base.Columns.Add(this.column_ResourceGuid);
            this.columnProcessorType = new DataColumn("ProcessorType", typeof(string), null, System.Data.MappingType.Element);
            base.Columns.Add(this.columnProcessorType);
            this.columnOSType = new DataColumn("OSType", typeof(string), null, System.Data.MappingType.Element);
            base.Columns.Add(this.columnOSType);
            // With the default seed 0 and step 1, the first row added gets _id 0, the next 1, then
            // 2; ReadOnly stops the key from being changed once the row is in the table.
            this.column_id.AutoIncrement = true;
            this.column_id.AllowDBNull = false;
            this.column_id.ReadOnly = true;
            // Because _ResourceGuid rejects DBNull, both AddTargetPlatformEntry and the
            // TargetPlatformRow constructor put Guid.Empty there until the owning resource is set.
            this.column_ResourceGuid.AllowDBNull = false;
        }
        
        /// <summary>
        /// Returns a detached TargetPlatformRow, which is not part of Rows until it is passed to
        /// AddTargetPlatformEntry.
        /// </summary>
        public TargetPlatformRow NewFileDetails() {
            return ((TargetPlatformRow)(this.NewRow()));
        }
        
        /// <summary>
        /// DataTable calls this for each new row, including rows made while data is loaded, which
        /// is why the indexer and the events can cast rows to TargetPlatformRow.
        /// </summary>
        protected override DataRow NewRowFromBuilder(DataRowBuilder builder) {
            return new TargetPlatformRow(builder);
        }
        
        protected override Type GetRowType() {
            return typeof(TargetPlatformRow);
        }
        
        /// <summary>
        /// Base handlers run first, and the typed event is skipped when nobody has subscribed; the
        /// Changing, Deleted and Deleting overrides below follow the same order.
        /// </summary>
        protected override void OnRowChanged(DataRowChangeEventArgs e) {
            base.OnRowChanged(e);
            if ((this.TargetPlatformRowChanged != null)) {
                this.TargetPlatformRowChanged(this, new TargetPlatformRowChangeEvent(((TargetPlatformRow)(e.Row)), e.Action));
            }
        }
        
        protected override void OnRowChanging(DataRowChangeEventArgs e) {
            base.OnRowChanging(e);
            if ((this.TargetPlatformRowChanging != null)) {
                this.TargetPlatformRowChanging(this, new TargetPlatformRowChangeEvent(((TargetPlatformRow)(e.Row)), e.Action));
            }
        }
        
        protected override void OnRowDeleted(DataRowChangeEventArgs e) {
            base.OnRowDeleted(e);
            if ((this.TargetPlatformRowDeleted != null)) {
                this.TargetPlatformRowDeleted(this, new TargetPlatformRowChangeEvent(((TargetPlatformRow)(e.Row)), e.Action));
            }
        }
        
        protected override void OnRowDeleting(DataRowChangeEventArgs e) {
            base.OnRowDeleting(e);
            if ((this.TargetPlatformRowDeleting != null)) {
                this.TargetPlatformRowDeleting(this, new TargetPlatformRowChangeEvent(((TargetPlatformRow)(e.Row)), e.Action));
            }
        }
        
        /// <summary>
        /// Rows.Remove deletes the row and accepts that change at once, so the Deleting and Deleted
        /// events fire and no row is left behind in the Deleted state.
        /// </summary>
        public void RemoveTargetPlatformRow(TargetPlatformRow row) {
            this.Rows.Remove(row);
        }
    }
    
    [DebuggerStepThrough()]
    public class TargetPlatformRow : DataRow {
        
        private TargetPlatformDataTable tableTargetPlatform;
        
        internal TargetPlatformRow(DataRowBuilder rb) : 
                base(rb) {
            this.tableTargetPlatform = ((TargetPlatformDataTable)(this.Table));
            // Fills the non-null _ResourceGuid column at creation when it holds no value, so a new
            // row passes the AllowDBNull check before its owner is known.
            if (this.HasVersion(DataRowVersion.Proposed) && this.IsNull(this.tableTargetPlatform._ResourceGuidColumn)) {
                this[this.tableTargetPlatform._ResourceGuidColumn.ColumnName] = System.Guid.Empty;
            }
        }
        
        /// <summary>
        /// Reads the auto-increment key stored as Int64; the column is ReadOnly, so the setter is
        /// bound by that flag once the row is in a table.
        /// </summary>
        [CLSCompliant(false)]
        public Int64 _id {
            get {
                return ((long)(this[this.tableTargetPlatform._idColumn]));
            }
            set {
                this[this.tableTargetPlatform._idColumn] = value;
            }
        }
        
        [CLSCompliant(false)]
        public Guid _ResourceGuid {
            get {
                return ((Guid)(this[this.tableTargetPlatform._ResourceGuidColumn]));
            }
            set {
                this[this.tableTargetPlatform._ResourceGuidColumn] = value;
            }
        }
        
        /// <summary>
        /// A DBNull cell reads as String.Empty, so callers cannot tell a missing value from an
        /// empty string; OSType below follows the same rule.
        /// </summary>
        public string ProcessorType {
            get {
                try {
                    if (!IsNull(this.tableTargetPlatform.ProcessorTypeColumn)) {
                        return ((string)(this[this.tableTargetPlatform.ProcessorTypeColumn]));
                    }
                    else {
                        return String.Empty;
                    }
                }
                catch (InvalidCastException e) {
                    throw new StrongTypingException("Cannot get value because it is DBNull.", e);
                }
            }
            set {
                this[this.tableTargetPlatform.ProcessorTypeColumn] = value;
            }
        }
        
        public string OSType {
            get {
                try {
                    if (!IsNull(this.tableTargetPlatform.OSTypeColumn)) {
                        return ((string)(this[this.tableTargetPlatform.OSTypeColumn]));
                    }
                    else {
                        return String.Empty;
                    }
                }
                catch (InvalidCastException e) {
                    throw new StrongTypingException("Cannot get value because it is DBNull.", e);
                }
            }
            set {
                this[this.tableTargetPlatform.OSTypeColumn] = value;
            }
        }
    }
    
    /// <summary>
    /// Event data that pairs the row with the DataRowAction reported by the base event, such as
    /// Add, Change or Delete.
    /// </summary>
    [DebuggerStepThrough()]
    public class TargetPlatformRowChangeEvent : EventArgs {
        
        private TargetPlatformRow eventRow;
        
        private DataRowAction eventAction;
        
        public TargetPlatformRowChangeEvent(TargetPlatformRow row, DataRowAction action) {
            this.eventRow = row;
            this.eventAction = action;
        }
        
        public TargetPlatformRow Row {
            get {
                return this.eventRow;
            }
        }
        
        public DataRowAction Action {
            get {
                return this.eventAction;
            }
        }
    }
}
