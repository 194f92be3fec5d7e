/*
 * Stores operating-system version records for a resource in a DataTable of eleven columns: an
 * auto-numbered _id, the owning _ResourceGuid, eight integer fields and a CSDDescription string
 * capped at 128 characters. WindowsOperatingSystemDataClass creates the table and loads it for one
 * resource GUID. InitClass builds the schema when the table is constructed, and InitVars re-binds
 * the column fields by name after deserialization or Clone. Rows are WindowsOperatingSystemRow
 * objects whose properties go through those fields. The service pack, suite mask, product type and
 * description columns have null test and null set helpers and turn a DBNull read into
 * StrongTypingException.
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
    public  class WindowsOperatingSystemDataTable : Brareza.Resource.ResourceDataTable, System.Collections.IEnumerable {
        
        /// <summary>
        /// Column fields set by InitClass or InitVars; the column properties and every
        /// WindowsOperatingSystemRow property read through them, so they must refer to columns in
        /// the current Columns collection.
        /// </summary>
        private DataColumn column_id;
        
        private DataColumn column_ResourceGuid;
        
        /// <summary>
        /// The eight integer columns from MajorVersion to ProductType are created without a
        /// non-null rule, so each of them can hold DBNull.
        /// </summary>
        private DataColumn columnMajorVersion;
        
        private DataColumn columnMinorVersion;
        
        private DataColumn columnBuildNumber;
        
        private DataColumn columnPlatformId;
        
        private DataColumn columnServicePackMajor;
        
        private DataColumn columnServicePackMinor;
        
        private DataColumn columnSuiteMask;
        
        private DataColumn columnProductType;
        
        private DataColumn columnCSDDescription;
        
        /// <summary>
        /// Builds all eleven columns at once, so the table is ready for
        /// WindowsOperatingSystemDataClass to load rows into it.
        /// </summary>
        public WindowsOperatingSystemDataTable(Brareza.Resource.ResourceDataClass dataClass) : 
                base(dataClass) {
            this.InitClass();
        }

        /// <summary>
        /// Used by CreateInstance; it takes the base state directly and builds the same schema.
        /// </summary>
        protected WindowsOperatingSystemDataTable(System.Guid resourceDataClassGuid, string tableName, Guid resourceGuid, bool isLoaded) : 
                base(resourceDataClassGuid, tableName, resourceGuid, isLoaded) {
            this.InitClass();
        }

        /// <summary>
        /// The serialized state brings the columns back, so InitVars only re-binds the fields;
        /// InitClass would add a second set of columns with the same names.
        /// </summary>
        protected WindowsOperatingSystemDataTable(SerializationInfo info, StreamingContext context) : 
                base(info, context) {
            this.InitVars();
        }

        /// <summary>
        /// Counts all rows in Rows, including Deleted rows whose deletion has not yet been
        /// accepted.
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
        
        internal DataColumn MajorVersionColumn {
            get {
                return this.columnMajorVersion;
            }
        }
        
        internal DataColumn MinorVersionColumn {
            get {
                return this.columnMinorVersion;
            }
        }
        
        internal DataColumn BuildNumberColumn {
            get {
                return this.columnBuildNumber;
            }
        }
        
        internal DataColumn PlatformIdColumn {
            get {
                return this.columnPlatformId;
            }
        }
        
        internal DataColumn ServicePackMajorColumn {
            get {
                return this.columnServicePackMajor;
            }
        }
        
        internal DataColumn ServicePackMinorColumn {
            get {
                return this.columnServicePackMinor;
            }
        }
        
        internal DataColumn SuiteMaskColumn {
            get {
                return this.columnSuiteMask;
            }
        }
        
        internal DataColumn ProductTypeColumn {
            get {
                return this.columnProductType;
            }
        }
        
        internal DataColumn CSDDescriptionColumn {
            get {
                return this.columnCSDDescription;
            }
        }
        
        /// <summary>
        /// Rows built by NewRowFromBuilder are WindowsOperatingSystemRow objects, so the cast holds
        /// for any index from 0 to Count - 1.
        /// </summary>
        public WindowsOperatingSystemRow this[int index] {
            get {
                return ((WindowsOperatingSystemRow)(this.Rows[index]));
            }
        }
        
        /// <summary>
        /// Each is raised by the matching OnRow override after the base DataTable event, and only
        /// when a handler is attached.
        /// </summary>
        public event WindowsOperatingSystemRowChangeEventHandler WindowsOperatingSystemRowChanged;
        public event WindowsOperatingSystemRowChangeEventHandler WindowsOperatingSystemRowChanging;
        public event WindowsOperatingSystemRowChangeEventHandler WindowsOperatingSystemRowDeleted;
        public event WindowsOperatingSystemRowChangeEventHandler WindowsOperatingSystemRowDeleting;
        
        /// <summary>
        /// Adds a row from NewWindowsOperatingSystemRow; Rows.Add refuses a row that already
        /// belongs to a table.
        /// </summary>
        public void AddWindowsOperatingSystemRow(WindowsOperatingSystemRow row) {
            this.Rows.Add(row);
        }

        /// <summary>
        /// Every integer argument is boxed into a non-null item, so those eight cells always get a
        /// value here, and only CSDDescription can be left out. For (6, 1, 100, 2, 1, 0, 0, 1,
        /// null) the row gets eleven items; the null description is skipped and stays DBNull, so
        /// reading CSDDescription later throws StrongTypingException.
        /// </summary>
        public WindowsOperatingSystemRow AddWindowsOperatingSystemRow(int MajorVersion, int MinorVersion, int BuildNumber, int PlatformId, int ServicePackMajor, int ServicePackMinor, int SuiteMask, int ProductType, string CSDDescription) {
            WindowsOperatingSystemRow rowWindowsOperatingSystemRow = ((WindowsOperatingSystemRow)(this.NewRow()));
            // Items are matched to columns by position, in the order InitClass adds them; the
            // leading null lets the auto-increment counter supply _id.
            rowWindowsOperatingSystemRow.ItemArray = new object[] {
                    null,
                    System.Guid.Empty,
                    MajorVersion,
                    MinorVersion,
                    BuildNumber,
                    PlatformId,
                    ServicePackMajor,
                    ServicePackMinor,
                    SuiteMask,
                    ProductType,
                    CSDDescription};
            this.Rows.Add(rowWindowsOperatingSystemRow);
            return rowWindowsOperatingSystemRow;
        }

        /// <summary>
        /// Yields the untyped rows of Rows, so each item must be cast to WindowsOperatingSystemRow.
        /// </summary>
        public IEnumerator GetEnumerator() {
            return this.Rows.GetEnumerator();
        }
        
        /// <summary>
        /// base.Clone creates the copy through CreateInstance and then gives it this table's
        /// columns, so the fields filled by the copy's InitClass may point at columns it no longer
        /// has; InitVars re-reads them by name.
        /// </summary>
        public override DataTable Clone() {
            WindowsOperatingSystemDataTable cln = ((WindowsOperatingSystemDataTable)(base.Clone()));
            cln.InitVars();
            return cln;
        }
        
        /// <summary>
        /// Passes on the data class GUID, table name, resource GUID and loaded flag from the base
        /// fields, so the clone belongs to the same resource.
        /// </summary>
        protected override DataTable CreateInstance() {
            return new WindowsOperatingSystemDataTable(m_resourceDataClassGuid, this.TableName, m_resourceGuid, m_bIsLoaded);
        }
        
        /// <summary>
        /// Each lookup is by column name; a missing name leaves its field null, and the row
        /// properties that use it then fail.
        /// </summary>
        internal void InitVars() {
            this.column_id = base.Columns["_id"];
            this.column_ResourceGuid = base.Columns["_ResourceGuid"];
            this.columnMajorVersion = base.Columns["MajorVersion"];
            this.columnMinorVersion = base.Columns["MinorVersion"];
            this.columnBuildNumber = base.Columns["BuildNumber"];
            this.columnPlatformId = base.Columns["PlatformId"];
            this.columnServicePackMajor = base.Columns["ServicePackMajor"];
            this.columnServicePackMinor = base.Columns["ServicePackMinor"];
            this.columnSuiteMask = base.Columns["SuiteMask"];
            this.columnProductType = base.Columns["ProductType"];
            this.columnCSDDescription = base.Columns["CSDDescription"];
        
        }
        
        /// <summary>
        /// The column order here fixes the item positions used by AddWindowsOperatingSystemRow.
        /// </summary>
        private void InitClass() {
            this.column_id = new DataColumn("_id", typeof(System.Int64), null, System.Data.MappingType.Element);
            base.Columns.Add(this.column_id);
            this.column_ResourceGuid = new DataColumn("_ResourceGuid", typeof(System.Guid), null, System.Data.MappingType.Element);
            base.Columns.Add(this.column_ResourceGuid);
            this.columnMajorVersion = new DataColumn("MajorVersion", typeof(int), null, System.Data.MappingType.Element);
            base.Columns.Add(this.columnMajorVersion);
            this.columnMinorVersion = new DataColumn("MinorVersion", typeof(int), null, System.Data.MappingType.Element);
            base.Columns.Add(this.columnMinorVersion);
            this.columnBuildNumber = new DataColumn("BuildNumber", typeof(int), null, System.Data.MappingType.Element);
            base.Columns.Add(this.columnBuildNumber);
            this.columnPlatformId = new DataColumn("PlatformId", typeof(int), null, System.Data.MappingType.Element);
            base.Columns.Add(this.columnPlatformId);
            this.columnServicePackMajor = new DataColumn("ServicePackMajor", typeof(int), null, System.Data.MappingType.Element);
            base.Columns.Add(this.columnServicePackMajor);
            this.columnServicePackMinor = new DataColumn("ServicePackMinor", typeof(int), null, System.Data.MappingType.Element);
            base.Columns.Add(this.columnServicePackMinor);
            this.columnSuiteMask = new DataColumn("SuiteMask", typeof(int), null, System.Data.MappingType.Element);
            base.Columns.Add(this.columnSuiteMask);
            this.columnProductType = new DataColumn("ProductType", typeof(int), null, System.Data.MappingType.Element);
            base.Columns.Add(this.columnProductType);
            this.columnCSDDescription = new DataColumn("CSDDescription", typeof(string), null, System.Data.MappingType.Element);
            base.Columns.Add(this.columnCSDDescription);
            // With the default seed 0 and step 1, rows added one after another get _id 0, 1, 2;
            // ReadOnly stops the key from being changed once the row is in the table.
            this.column_id.AutoIncrement = true;
            this.column_id.AllowDBNull = false;
            this.column_id.ReadOnly = true;
            // Apart from _id, _ResourceGuid is the only column that rejects DBNull, which is why
            // new rows start with Guid.Empty there.
            this.column_ResourceGuid.AllowDBNull = false;
            // Assigning a CSDDescription longer than 128 characters is rejected with an
            // ArgumentException; exactly 128 characters is accepted.
            this.columnCSDDescription.MaxLength = 128;
        }
        
        /// <summary>
        /// Returns a detached row, which is not in Rows until it is passed to
        /// AddWindowsOperatingSystemRow.
        /// </summary>
        public WindowsOperatingSystemRow NewWindowsOperatingSystemRow() {
            return ((WindowsOperatingSystemRow)(this.NewRow()));
        }
        
        /// <summary>
        /// DataTable routes new rows, including those created while data is loaded, through this
        /// override, so rows of this table are WindowsOperatingSystemRow objects.
        /// </summary>
        protected override DataRow NewRowFromBuilder(DataRowBuilder builder) {
            return new WindowsOperatingSystemRow(builder);
        }
        
        /// <summary>
        /// Declares the row class DataTable should expect.
        /// </summary>
        protected override Type GetRowType() {
            return typeof(WindowsOperatingSystemRow);
        }
        
        /// <summary>
        /// Base handlers run first, then the typed event; the Changing, Deleted and Deleting
        /// overrides below use the same order.
        /// </summary>
        protected override void OnRowChanged(DataRowChangeEventArgs e) {
            base.OnRowChanged(e);
            if ((this.WindowsOperatingSystemRowChanged != null)) {
                this.WindowsOperatingSystemRowChanged(this, new WindowsOperatingSystemRowChangeEvent(((WindowsOperatingSystemRow)(e.Row)), e.Action));
            }
        }
        
        protected override void OnRowChanging(DataRowChangeEventArgs e) {
            base.OnRowChanging(e);
            if ((this.WindowsOperatingSystemRowChanging != null)) {
                this.WindowsOperatingSystemRowChanging(this, new WindowsOperatingSystemRowChangeEvent(((WindowsOperatingSystemRow)(e.Row)), e.Action));
            }
        }
        
        protected override void OnRowDeleted(DataRowChangeEventArgs e) {
            base.OnRowDeleted(e);
            if ((this.WindowsOperatingSystemRowDeleted != null)) {
                this.WindowsOperatingSystemRowDeleted(this, new WindowsOperatingSystemRowChangeEvent(((WindowsOperatingSystemRow)(e.Row)), e.Action));
            }
        }
        
        protected override void OnRowDeleting(DataRowChangeEventArgs e) {
            base.OnRowDeleting(e);
            if ((this.WindowsOperatingSystemRowDeleting != null)) {
                this.WindowsOperatingSystemRowDeleting(this, new WindowsOperatingSystemRowChangeEvent(((WindowsOperatingSystemRow)(e.Row)), e.Action));
            }
        }
        
        /// <summary>
        /// Rows.Remove acts as Delete followed by AcceptChanges: the Deleting and Deleted events
        /// fire and the row leaves Rows at once instead of staying in the Deleted state.
        /// </summary>
        public void RemoveWindowsOperatingSystemRow(WindowsOperatingSystemRow row) {
            this.Rows.Remove(row);
        }
    }
    
    [DebuggerStepThrough()]
    public class WindowsOperatingSystemRow : DataRow {
        
        /// <summary>
        /// The owning table, captured once by the constructor so that each property can reach its
        /// column field.
        /// </summary>
        private WindowsOperatingSystemDataTable tableWindowsOperatingSystem;
        
        internal WindowsOperatingSystemRow(DataRowBuilder rb) : 
                base(rb) {
            this.tableWindowsOperatingSystem = ((WindowsOperatingSystemDataTable)(this.Table));
            // Only a new row with a proposed version and a null owner GUID gets Guid.Empty, which
            // keeps it within the column's non-null rule; rows that already hold a GUID are left
            // alone.
            if (this.HasVersion(DataRowVersion.Proposed) && this.IsNull(this.tableWindowsOperatingSystem._ResourceGuidColumn)) {
                this[this.tableWindowsOperatingSystem._ResourceGuidColumn.ColumnName] = System.Guid.Empty;
            }
        }
        
        /// <summary>
        /// Reads the auto-increment key as Int64; the column is ReadOnly, so the setter is bound by
        /// that flag once the row is in a table.
        /// </summary>
        [CLSCompliant(false)]
        public Int64 _id {
            get {
                return ((long)(this[this.tableWindowsOperatingSystem._idColumn]));
            }
            set {
                this[this.tableWindowsOperatingSystem._idColumn] = value;
            }
        }
        
        /// <summary>
        /// The cast needs no DBNull guard, because the column rejects nulls and new rows start with
        /// Guid.Empty.
        /// </summary>
        [CLSCompliant(false)]
        public Guid _ResourceGuid {
            get {
                return ((Guid)(this[this.tableWindowsOperatingSystem._ResourceGuidColumn]));
            }
            set {
                this[this.tableWindowsOperatingSystem._ResourceGuidColumn] = value;
            }
        }
        
        /// <summary>
        /// Unlike the service pack and later fields, this getter has no StrongTypingException
        /// wrapper: a DBNull cell makes the cast throw InvalidCastException directly. MinorVersion,
        /// BuildNumber and PlatformId behave the same way.
        /// </summary>
        public int MajorVersion {
            get {
                return ((int)(this[this.tableWindowsOperatingSystem.MajorVersionColumn]));
            }
            set {
                this[this.tableWindowsOperatingSystem.MajorVersionColumn] = value;
            }
        }
        
        public int MinorVersion {
            get {
                return ((int)(this[this.tableWindowsOperatingSystem.MinorVersionColumn]));
            }
            set {
                this[this.tableWindowsOperatingSystem.MinorVersionColumn] = value;
            }
        }
        
        public int BuildNumber {
            get {
                return ((int)(this[this.tableWindowsOperatingSystem.BuildNumberColumn]));
            }
            set {
                this[this.tableWindowsOperatingSystem.BuildNumberColumn] = value;
            }
        }
        
        public int PlatformId {
            get {
                return ((int)(this[this.tableWindowsOperatingSystem.PlatformIdColumn]));
            }
            set {
                this[this.tableWindowsOperatingSystem.PlatformIdColumn] = value;
            }
        }
        
        /// <summary>
        /// A DBNull cell makes the cast fail, and that failure is rethrown as
        /// StrongTypingException, so check IsServicePackMajorNull first when the value may be
        /// unset. ServicePackMinor, SuiteMask and ProductType follow the same rule.
        /// </summary>
        public int ServicePackMajor {
            get {
                try {
                    return ((int)(this[this.tableWindowsOperatingSystem.ServicePackMajorColumn]));
                }
                catch (InvalidCastException e) {
                    throw new StrongTypingException("Cannot get value because it is DBNull.", e);
                }
            }
            set {
                this[this.tableWindowsOperatingSystem.ServicePackMajorColumn] = value;
            }
        }
        
        public int ServicePackMinor {
            get {
                try {
                    return ((int)(this[this.tableWindowsOperatingSystem.ServicePackMinorColumn]));
                }
                catch (InvalidCastException e) {
                    throw new StrongTypingException("Cannot get value because it is DBNull.", e);
                }
            }
            set {
                this[this.tableWindowsOperatingSystem.ServicePackMinorColumn] = value;
            }
        }
        
        public int SuiteMask {
            get {
                try {
                    return ((int)(this[this.tableWindowsOperatingSystem.SuiteMaskColumn]));
                }
                catch (InvalidCastException e) {
                    throw new StrongTypingException("Cannot get value because it is DBNull.", e);
                }
            }
            set {
                this[this.tableWindowsOperatingSystem.SuiteMaskColumn] = value;
            }
        }
        
        public int ProductType {
            get {
                try {
                    return ((int)(this[this.tableWindowsOperatingSystem.ProductTypeColumn]));
                }
                catch (InvalidCastException e) {
                    throw new StrongTypingException("Cannot get value because it is DBNull.", e);
                }
            }
            set {
                this[this.tableWindowsOperatingSystem.ProductTypeColumn] = value;
            }
        }
        
        /// <summary>
        /// Unlike the string properties of the other tables, a DBNull description throws
        /// StrongTypingException instead of reading as String.Empty.
        /// </summary>
        public string CSDDescription {
            get {
                try {
                    return ((string)(this[this.tableWindowsOperatingSystem.CSDDescriptionColumn]));
                }
                catch (InvalidCastException e) {
                    throw new StrongTypingException("Cannot get value because it is DBNull.", e);
                }
            }
            set {
                this[this.tableWindowsOperatingSystem.CSDDescriptionColumn] = value;
            }
        }
        
        /// <summary>
        /// True when the cell holds DBNull, as it does for a row from NewWindowsOperatingSystemRow
        /// until a value is assigned, and after SetServicePackMajorNull.
        /// </summary>
        public bool IsServicePackMajorNull() {
            return this.IsNull(this.tableWindowsOperatingSystem.ServicePackMajorColumn);
        }
        
        /// <summary>
        /// Writes DBNull, after which the ServicePackMajor getter throws StrongTypingException
        /// until a value is set again.
        /// </summary>
        public void SetServicePackMajorNull() {
            this[this.tableWindowsOperatingSystem.ServicePackMajorColumn] = System.Convert.DBNull;
        }
        
        /// <summary>
        /// The same DBNull test for ServicePackMinor; SuiteMask and ProductType have matching pairs
        /// below.
        /// </summary>
        public bool IsServicePackMinorNull() {
            return this.IsNull(this.tableWindowsOperatingSystem.ServicePackMinorColumn);
        }
        
        public void SetServicePackMinorNull() {
            this[this.tableWindowsOperatingSystem.ServicePackMinorColumn] = System.Convert.DBNull;
        }
        
        public bool IsSuiteMaskNull() {
            return this.IsNull(this.tableWindowsOperatingSystem.SuiteMaskColumn);
        }
        
        public void SetSuiteMaskNull() {
            this[this.tableWindowsOperatingSystem.SuiteMaskColumn] = System.Convert.DBNull;
        }
        
        public bool IsProductTypeNull() {
            return this.IsNull(this.tableWindowsOperatingSystem.ProductTypeColumn);
        }
        
        public void SetProductTypeNull() {
            this[this.tableWindowsOperatingSystem.ProductTypeColumn] = System.Convert.DBNull;
        }
        
        /// <summary>
        /// Lets callers test for an unset description without going through the CSDDescription
        /// getter, which throws on DBNull.
        /// </summary>
        public bool IsCSDDescriptionNull() {
            return this.IsNull(this.tableWindowsOperatingSystem.CSDDescriptionColumn);
        }
        
        /// <summary>
        /// Writes DBNull, which the column accepts because it has no non-null rule.
        /// </summary>
        public void SetCSDDescriptionNull() {
            this[this.tableWindowsOperatingSystem.CSDDescriptionColumn] = System.Convert.DBNull;
        }
    }
}
