/*
 * Keeps the alternate version strings recorded for one resource in a three-column DataTable: an
 * auto-numbered _id, the owning _ResourceGuid, and Version. VersionKnownAsDataClass creates the
 * table with itself as the data class and then loads it for a resource GUID. Construction builds
 * the columns in InitClass; deserialization and Clone instead re-bind the column fields by name in
 * InitVars. NewRow yields VersionKnownAsRow objects, and each base row notification is raised
 * again as a typed VersionKnownAsRowChangeEvent after the base handlers run.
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
    public  class VersionKnownAsDataTable : Brareza.Resource.ResourceDataTable, System.Collections.IEnumerable {
        
        /// <summary>
        /// These fields are used by the internal column properties and by every VersionKnownAsRow
        /// property, so they must refer to columns in the current Columns collection.
        /// </summary>
        private DataColumn column_id;
        
        private DataColumn column_ResourceGuid;
        
        private DataColumn columnVersion;
        
        public VersionKnownAsDataTable(Brareza.Resource.ResourceDataClass dataClass) : 
                base(dataClass) {
            this.InitClass();
        }

        protected VersionKnownAsDataTable(System.Guid resourceDataClassGuid, string tableName, Guid resourceGuid, bool isLoaded) : 
                base(resourceDataClassGuid, tableName, resourceGuid, isLoaded) {
            this.InitClass();
        }

        /// <summary>
        /// The columns come from the serialized state, so only the fields are re-bound; calling
        /// InitClass here would add duplicate column names.
        /// </summary>
        protected VersionKnownAsDataTable(SerializationInfo info, StreamingContext context) : 
                base(info, context) {
            this.InitVars();
        }

        /// <summary>
        /// Includes rows marked Deleted that have not yet been accepted.
        /// </summary>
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
        
        internal DataColumn VersionColumn {
            get {
                return this.columnVersion;
            }
        }
        
        /// <summary>
        /// Rows made by NewRowFromBuilder are VersionKnownAsRow objects, so the cast holds; an
        /// out-of-range index throws from Rows.
        /// </summary>
        public VersionKnownAsRow this[int index] {
            get {
                return ((VersionKnownAsRow)(this.Rows[index]));
            }
        }

        /// <summary>
        /// Raised from the OnRow overrides after the base events, and only when a handler is
        /// attached.
        /// </summary>
        public event VersionKnownAsRowChangeEventHandler VersionKnownAsRowChanged;

        public event VersionKnownAsRowChangeEventHandler VersionKnownAsRowChanging;

        public event VersionKnownAsRowChangeEventHandler VersionKnownAsRowDeleted;

        public event VersionKnownAsRowChangeEventHandler VersionKnownAsRowDeleting;


        public void AddVersionKnownAsEntry(VersionKnownAsRow row) {
            this.Rows.Add(row);
        }
        
        /// <summary>
        /// For "2.0 SP1" the row gets {null, Guid.Empty, "2.0 SP1"}: _id keeps its auto-increment
        /// value because ItemArray skips null items, and Guid.Empty fills the owner column, which
        /// rejects DBNull.
        /// </summary>
        public VersionKnownAsRow AddVersionKnownAsEntry(string sVersion) {
            VersionKnownAsRow rowVersionKnownAsEntry = ((VersionKnownAsRow)(this.NewRow()));
            // Item positions must match the column order set in InitClass.
            rowVersionKnownAsEntry.ItemArray = new object[] {
                    null,
                    System.Guid.Empty,
                    sVersion};
            this.Rows.Add(rowVersionKnownAsEntry);
            return rowVersionKnownAsEntry;
        }

        public IEnumerator GetEnumerator() {
            return this.Rows.GetEnumerator();
        }
        
        /// <summary>
        /// The copy's columns come from this table rather than from its own InitClass, so InitVars
        /// re-reads the fields by name.
        /// </summary>
        public override DataTable Clone() {
            VersionKnownAsDataTable cln = ((VersionKnownAsDataTable)(base.Clone()));
            cln.InitVars();
            return cln;
        }
        
        /// <summary>
        /// Carries the data class GUID, table name, resource GUID and loaded flag over to the new
        /// instance.
        /// </summary>
        protected override DataTable CreateInstance() {
            return new VersionKnownAsDataTable(m_resourceDataClassGuid, this.TableName, m_resourceGuid, m_bIsLoaded);
        }
        
        /// <summary>
        /// A name not found in Columns leaves the matching field null.
        /// </summary>
        internal void InitVars() {
            this.column_id = base.Columns["_id"];
            this.column_ResourceGuid = base.Columns["_ResourceGuid"];
            this.columnVersion = base.Columns["Version"];
        
        }
        
        private void InitClass() {
            this.column_id = new DataColumn("_id", typeof(System.Int64), null, System.Data.MappingType.Element);
            base.Columns.Add(this.column_id);
            this.column_ResourceGuid = new DataColumn("_ResourceGuid", typeof(System.Guid), null, System.Data.MappingType.Element);
            base.Columns.Add(this.column_ResourceGuid);
            this.columnVersion = new DataColumn("Version", typeof(string), null, System.Data.MappingType.Element);
            base.Columns.Add(this.columnVersion);
            // The default seed 0 and step 1 number rows 0, 1, 2 in the order they are added.
            this.column_id.AutoIncrement = true;
            this.column_id.AllowDBNull = false;
            this.column_id.ReadOnly = true;
            this.column_ResourceGuid.AllowDBNull = false;
        }
        
        /// <summary>
        /// Returns a detached row, which is not in Rows until it is passed to
        /// AddVersionKnownAsEntry.
        /// </summary>
        public VersionKnownAsRow NewFileDetails() {
            return ((VersionKnownAsRow)(this.NewRow()));
        }
        
        /// <summary>
        /// Hook through which DataTable builds every new row as a VersionKnownAsRow.
        /// </summary>
        protected override DataRow NewRowFromBuilder(DataRowBuilder builder) {
            return new VersionKnownAsRow(builder);
        }
        
        protected override Type GetRowType() {
            return typeof(VersionKnownAsRow);
        }
        
        /// <summary>
        /// Base handlers run before the typed event; the three overrides below follow the same
        /// order.
        /// </summary>
        protected override void OnRowChanged(DataRowChangeEventArgs e) {
            base.OnRowChanged(e);
            if ((this.VersionKnownAsRowChanged != null)) {
                this.VersionKnownAsRowChanged(this, new VersionKnownAsRowChangeEvent(((VersionKnownAsRow)(e.Row)), e.Action));
            }
        }
        
        protected override void OnRowChanging(DataRowChangeEventArgs e) {
            base.OnRowChanging(e);
            if ((this.VersionKnownAsRowChanging != null)) {
                this.VersionKnownAsRowChanging(this, new VersionKnownAsRowChangeEvent(((VersionKnownAsRow)(e.Row)), e.Action));
            }
        }
        
        protected override void OnRowDeleted(DataRowChangeEventArgs e) {
            base.OnRowDeleted(e);
            if ((this.VersionKnownAsRowDeleted != null)) {
                this.VersionKnownAsRowDeleted(this, new VersionKnownAsRowChangeEvent(((VersionKnownAsRow)(e.Row)), e.Action));
            }
        }
        
        protected override void OnRowDeleting(DataRowChangeEventArgs e) {
            base.OnRowDeleting(e);
            if ((this.VersionKnownAsRowDeleting != null)) {
                this.VersionKnownAsRowDeleting(this, new VersionKnownAsRowChangeEvent(((VersionKnownAsRow)(e.Row)), e.Action));
            }
        }
        
        /// <summary>
        /// Removes the row outright, as Delete followed by AcceptChanges, so no row in the Deleted
        /// state remains.
        /// </summary>
        public void RemoveVersionKnownAsRow(VersionKnownAsRow row) {
            this.Rows.Remove(row);
        }
    }
    
    /// <summary>
    ///Represents strongly named DataRow class.
    ///</summary>
    [DebuggerStepThrough()]
    public class VersionKnownAsRow : DataRow {
        
        private VersionKnownAsDataTable tableVersionKnownAs;
        
        internal VersionKnownAsRow(DataRowBuilder rb) : 
                base(rb) {
            this.tableVersionKnownAs = ((VersionKnownAsDataTable)(this.Table));
            // When a new row has a proposed version but no owner GUID yet, Guid.Empty is written
            // so that the row meets the column's non-null rule.
            if (this.HasVersion(DataRowVersion.Proposed) && this.IsNull(this.tableVersionKnownAs._ResourceGuidColumn)) {
                this[this.tableVersionKnownAs._ResourceGuidColumn.ColumnName] = System.Guid.Empty;
            }
        }
        
        /// <summary>
        /// The auto-increment key, held as Int64 in a ReadOnly column.
        /// </summary>
        [CLSCompliant(false)]
        public Int64 _id {
            get {
                return ((long)(this[this.tableVersionKnownAs._idColumn]));
            }
            set {
                this[this.tableVersionKnownAs._idColumn] = value;
            }
        }
        
        [CLSCompliant(false)]
        public Guid _ResourceGuid {
            get {
                return ((Guid)(this[this.tableVersionKnownAs._ResourceGuidColumn]));
            }
            set {
                this[this.tableVersionKnownAs._ResourceGuidColumn] = value;
            }
        }
        
        /// <summary>
        /// DBNull reads as String.Empty rather than throwing, so an unset Version and an empty one
        /// look the same.
        /// </summary>
        public string Version {
            get {
                try {
                    if (!IsNull(this.tableVersionKnownAs.VersionColumn)) {
                        return ((string)(this[this.tableVersionKnownAs.VersionColumn]));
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
                this[this.tableVersionKnownAs.VersionColumn] = value;
            }
        }
    }
    
    [DebuggerStepThrough()]
    public class VersionKnownAsRowChangeEvent : EventArgs {
        
        private VersionKnownAsRow eventRow;
        
        private DataRowAction eventAction;
        
        public VersionKnownAsRowChangeEvent(VersionKnownAsRow row, DataRowAction action) {
            this.eventRow = row;
            this.eventAction = action;
        }
        
        public VersionKnownAsRow Row {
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
