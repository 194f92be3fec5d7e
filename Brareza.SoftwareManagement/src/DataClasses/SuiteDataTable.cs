/*
 * Holds a typed ADO.NET table with three columns (_id, _ResourceGuid, SuiteFlag), its typed row
 * class and its event-args class. On construction InitClass creates the columns. After
 * deserialization or Clone, InitVars looks the existing columns up by name and stores them in the
 * fields that the row properties index with. Rows are made through NewRow, which calls
 * NewRowFromBuilder, so each row is a SuiteRow. Each DataTable row notification is passed on to a
 * typed event after the base handler runs.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.ComponentModel;
using Brareza.Resource;

namespace Brareza.SoftwareManagement.DataClasses
{	
	/// <summary>
	///Represents the strongly named DataTable class.
	///</summary>
    [Serializable]
    [DebuggerStepThrough()]
	public class SuiteDataTable : Brareza.Resource.ResourceDataTable , System.Collections.IEnumerable {
    
	    /// <summary>
	    /// Key column: a long that is auto-increment, non-null and read-only.
	    /// </summary>
	    private System.Data.DataColumn column_id;
    
	    /// <summary>
	    /// Required Guid column, filled with Guid.Empty when a row is created without a value.
	    /// </summary>
	    private System.Data.DataColumn column_ResourceGuid;
    
	    /// <summary>
	    /// Long column with no constraints; it may hold DBNull.
	    /// </summary>
	    private System.Data.DataColumn columnSuiteFlag;
    
	    /// <summary>
	    /// The columns are built right after the base constructor, so rows can be added
	    /// immediately.
	    /// </summary>
	    public SuiteDataTable(Brareza.Resource.ResourceDataClass dataClass) : 
			    base(dataClass) {
		    this.InitClass();
	    }
    
	    /// <summary>
	    /// CreateInstance reaches this, carrying over the data class Guid, table name, resource
	    /// Guid and loaded flag.
	    /// </summary>
	    protected SuiteDataTable(System.Guid resourceDataClassGuid, string tableName, System.Guid resourceGuid, bool isLoaded) : 
			    base(resourceDataClassGuid, tableName, resourceGuid, isLoaded) {
		    this.InitClass();
	    }
    
	    /// <summary>
	    /// Deserialization path; the base restores the columns, and the column fields are bound to
	    /// them here.
	    /// </summary>
	    protected SuiteDataTable(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : 
			    base(info, context) {
		    this.InitVars();
	    }
    
	    
	        
	    /// <summary>
	    /// Returns Rows.Count, which still includes deleted rows until changes are accepted.
	    /// </summary>
	    [System.ComponentModel.Browsable(false)]
	    public int Count {
		    get {
			    return this.Rows.Count;
		    }
	    }
    
	    /// <summary>
	    /// Internal column accessors let SuiteRow index values by DataColumn.
	    /// </summary>
	    internal System.Data.DataColumn _idColumn {
		    get {
			    return this.column_id;
		    }
	    }

	    internal System.Data.DataColumn _ResourceGuidColumn {
		    get {
			    return this.column_ResourceGuid;
		    }
	    }
    
	    internal System.Data.DataColumn SuiteFlagColumn {
		    get {
			    return this.columnSuiteFlag;
		    }
	    }
        
		    /// <summary>
		    /// Throws IndexOutOfRangeException outside 0..Count-1; the cast holds since rows are
		    /// built only as SuiteRow.
		    /// </summary>
		    public SuiteRow this[int index] {
			    get {
				    return ((SuiteRow)(this.Rows[index]));
			    }
	    }
    
	    /// <summary>
	    /// These events are raised by the OnRow overrides below, each one after its base handler.
	    /// </summary>
	    public event SuiteRowChangeEventHandler SuiteRowChanged;
    
	    public event SuiteRowChangeEventHandler SuiteRowChanging;
    
	    public event SuiteRowChangeEventHandler SuiteRowDeleted;
    
	    public event SuiteRowChangeEventHandler SuiteRowDeleting;
    
	    /// <summary>
	    /// Accepts only a detached row created by this table; a row already in a table makes
	    /// Rows.Add throw ArgumentException.
	    /// </summary>
	    public void AddSuiteEntry(SuiteRow row) {
		    this.Rows.Add(row);
	    }
    
	    /// <summary>
	    /// The null lets _id auto-increment and Guid.Empty satisfies the required _ResourceGuid
	    /// column; lSuite lands in SuiteFlag as a long.
	    /// </summary>
	    public SuiteRow AddSuiteEntry(long lSuite) {
		    // NewRow goes through NewRowFromBuilder, so the result is a SuiteRow and the cast
		    // holds.
		    SuiteRow rowFileDetails = ((SuiteRow)(this.NewRow()));
		    // The values follow the InitClass column order. For AddSuiteEntry(4) on an empty
		    // table, the row becomes _id 0, _ResourceGuid Guid.Empty and SuiteFlag 4.
		    rowFileDetails.ItemArray = new object[] {
                    null,
                    System.Guid.Empty,
				    lSuite
            };
		    // Rows.Add raises RowChanging and RowChanged with action Add, which fire
		    // SuiteRowChanging and SuiteRowChanged.
		    this.Rows.Add(rowFileDetails);
		    return rowFileDetails;
	    }
    
		/// <summary>
		/// Enumerates the rows as object, deleted ones included; reading a deleted row's current
		/// values throws.
		/// </summary>
		public System.Collections.IEnumerator GetEnumerator() {
			return this.Rows.GetEnumerator();
		}
    
	    /// <summary>
	    /// Rebinds the column fields by name on the copy; without InitVars the typed accessors of
	    /// the clone return null.
	    /// </summary>
	    public override DataTable Clone() {
		    // The cast holds because base.Clone creates the copy through CreateInstance.
		    SuiteDataTable cln = ((SuiteDataTable)(base.Clone()));
		    cln.InitVars();
		    return cln;
	    }
    
	    protected override DataTable CreateInstance() {
		    // The base fields are passed on so the copy belongs to the same resource and data
		    // class.
		    return new SuiteDataTable(m_resourceDataClassGuid,this.TableName,m_resourceGuid,m_bIsLoaded);
	    }
    
	    /// <summary>
	    /// Names must match those in InitClass exactly or the fields end up null.
	    /// </summary>
	    internal void InitVars() {
		    this.column_id = base.Columns["_id"];
		    this.column_ResourceGuid = base.Columns["_ResourceGuid"];
		    this.columnSuiteFlag = base.Columns["SuiteFlag"];
	    }
    
	    /// <summary>
	    /// Column order here fixes the positions used by the ItemArray in AddSuiteEntry.
	    /// </summary>
	    private void InitClass() {
		    this.column_id = new System.Data.DataColumn("_id", typeof(long), null, System.Data.MappingType.Element);
		    base.Columns.Add(this.column_id);
		    this.column_ResourceGuid = new System.Data.DataColumn("_ResourceGuid", typeof(System.Guid), null, System.Data.MappingType.Element);
		    base.Columns.Add(this.column_ResourceGuid);
		    // SuiteFlag gets no AllowDBNull change, so unlike _ResourceGuid it accepts DBNull.
		    this.columnSuiteFlag = new System.Data.DataColumn("SuiteFlag", typeof(long), null, System.Data.MappingType.Element);
		    base.Columns.Add(this.columnSuiteFlag);
		    // Set while the table is empty, so every row later added receives an automatic key.
		    this.column_id.AutoIncrement = true;
		    this.column_id.AllowDBNull = false;
		    this.column_id.ReadOnly = true;
		    this.column_ResourceGuid.AllowDBNull = false;	
	    }
    
	    /// <summary>
	    /// Returns a detached SuiteRow whose SuiteFlag stays DBNull until set; the row joins the
	    /// table only through AddSuiteEntry(row).
	    /// </summary>
	    public SuiteRow NewFileDetails() {
		    return ((SuiteRow)(this.NewRow()));
	    }
    
	    /// <summary>
	    /// All rows of this table are constructed here, which keeps every SuiteRow cast in this
	    /// class valid.
	    /// </summary>
	    protected override DataRow NewRowFromBuilder(DataRowBuilder builder) {
		    return new SuiteRow(builder);
	    }
    
	    protected override System.Type GetRowType() {
		    return typeof(SuiteRow);
	    }
    
	    /// <summary>
	    /// Base handler runs first, then the typed event with the cast row.
	    /// </summary>
	    protected override void OnRowChanged(System.Data.DataRowChangeEventArgs e) {
		    base.OnRowChanged(e);
		    if ((this.SuiteRowChanged != null)) {
			    this.SuiteRowChanged(this, new SuiteRowChangeEvent(((SuiteRow)(e.Row)), e.Action));
		    }
	    }
    
	    protected override void OnRowChanging(System.Data.DataRowChangeEventArgs e) {
		    // A SuiteRowChanging handler that throws stops the pending change.
		    base.OnRowChanging(e);
		    if ((this.SuiteRowChanging != null)) {
			    this.SuiteRowChanging(this, new SuiteRowChangeEvent(((SuiteRow)(e.Row)), e.Action));
		    }
	    }
    
	    protected override void OnRowDeleted(System.Data.DataRowChangeEventArgs e) {
		    // The row is already deleted here, so its current values are not readable.
		    base.OnRowDeleted(e);
		    if ((this.SuiteRowDeleted != null)) {
			    this.SuiteRowDeleted(this, new SuiteRowChangeEvent(((SuiteRow)(e.Row)), e.Action));
		    }
	    }
    
	    protected override void OnRowDeleting(System.Data.DataRowChangeEventArgs e) {
		    base.OnRowDeleting(e);
		    if ((this.SuiteRowDeleting != null)) {
			    this.SuiteRowDeleting(this, new SuiteRowChangeEvent(((SuiteRow)(e.Row)), e.Action));
		    }
	    }
    
	    public void RemoveSuiteRow(SuiteRow row) {
		    // Remove deletes and accepts at once, leaving no pending deletion for the row; the
		    // Deleting and Deleted events still fire.
		    this.Rows.Remove(row);
	    }
    }
    
	/// <summary>
	///Represents strongly named DataRow class.
	///</summary>
    [DebuggerStepThrough()]
	public class SuiteRow : DataRow {
    
	    /// <summary>
	    /// The owning table is set once in the constructor and used by every property to find its
	    /// column.
	    /// </summary>
	    private SuiteDataTable tableSuite;
    
	    /// <summary>
	    /// Sets _ResourceGuid to Guid.Empty when it is unset because that column disallows DBNull.
	    /// </summary>
	    internal SuiteRow(DataRowBuilder rb) : 
			    base(rb) {
		    // The cast holds because only SuiteDataTable.NewRowFromBuilder creates SuiteRow
		    // instances.
		    this.tableSuite = ((SuiteDataTable)(this.Table));
		    if (this.HasVersion(DataRowVersion.Proposed) && this.IsNull(tableSuite._ResourceGuidColumn)) {
			    this[tableSuite._ResourceGuidColumn.ColumnName] = System.Guid.Empty;
		    }
	    }
    
	    /// <summary>
	    /// Names starting with an underscore are not CLS-compliant, hence this attribute.
	    /// </summary>
	    [System.CLSCompliantAttribute(false)]
        public long _id {
		    get {
			    return ((long)(this[this.tableSuite._idColumn]));
		    }
		    set {
			    this[this.tableSuite._idColumn] = value;
		    }
	    }

	    [System.CLSCompliantAttribute(false)]
		public System.Guid _ResourceGuid {
		    get {
			    // The cast is sound on a live row because the column rejects DBNull and the
			    // constructor fills in Guid.Empty.
			    return ((System.Guid)(this[this.tableSuite._ResourceGuidColumn]));
		    }
		    set {
			    this[this.tableSuite._ResourceGuidColumn] = value;
		    }
	    }
    
	    /// <summary>
	    /// SuiteFlag allows DBNull, and reading a null value throws InvalidCastException here since
	    /// no null check method exists.
	    /// </summary>
	    [System.CLSCompliantAttribute(false)]
		public long SuiteFlag {
		    get {
			    return ((long)(this[this.tableSuite.SuiteFlagColumn]));
		    }
		    set {
			    this[this.tableSuite.SuiteFlagColumn] = value;
		    }
	    }
    }
    
	/// <summary>
	///Row change event class.
	///</summary>
    [DebuggerStepThrough()]
	public class SuiteRowChangeEvent : EventArgs {
    
	    /// <summary>
	    /// The row and action are fixed when the event is raised.
	    /// </summary>
	    private SuiteRow eventRow;
    
	    private DataRowAction eventAction;
    
	    public SuiteRowChangeEvent(SuiteRow row, DataRowAction action) {
		    this.eventRow = row;
		    this.eventAction = action;
	    }
        
		    public SuiteRow Row {
			    get {
				    return this.eventRow;
			    }
	    }
    
	    /// <summary>
	    /// The DataRowAction value, such as Add, Change or Delete, tells handlers which operation
	    /// raised the event.
	    /// </summary>
	    public DataRowAction Action {
		    get {
			    return this.eventAction;
		    }
	    }
    }
}
