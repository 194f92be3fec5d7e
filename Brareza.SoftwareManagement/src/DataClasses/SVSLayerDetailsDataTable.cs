/*
 * Holds a typed ADO.NET table with three columns (_id, _ResourceGuid, LayerGuid), its typed row
 * class and its event-args class. On construction the table creates its columns in InitClass.
 * After deserialization or Clone it instead rebinds its column fields by name through InitVars.
 * Each row caches its owning table and reads values through that table's column fields. Rows are
 * built through NewRow and NewRowFromBuilder, so every row is an SVSLayerDetailsRow. The DataTable
 * overrides forward each add, change and delete to the matching typed event.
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
	public class SVSLayerDetailsDataTable : Brareza.Resource.ResourceDataTable , System.Collections.IEnumerable {
    
	    /// <summary>
	    /// Key column: a long that is auto-increment, non-null and read-only, as configured at the
	    /// end of InitClass.
	    /// </summary>
	    private System.Data.DataColumn column_id;
    
	    /// <summary>
	    /// Required Guid column; the row constructor and the Guid overload of
	    /// AddSVSLayerDetailsEntry put Guid.Empty here, so a new row does not hold DBNull in it.
	    /// </summary>
	    private System.Data.DataColumn column_ResourceGuid;
    
	    /// <summary>
	    /// Guid column with no constraints, so it may hold DBNull.
	    /// </summary>
	    private System.Data.DataColumn columnLayerGuid;
    
	    /// <summary>
	    /// The columns are created after the base constructor returns, so the table is usable as
	    /// soon as it exists.
	    /// </summary>
	    public SVSLayerDetailsDataTable(Brareza.Resource.ResourceDataClass dataClass) : 
			    base(dataClass) {
		    this.InitClass();
	    }
    
	    /// <summary>
	    /// CreateInstance reaches this with the table's own base fields, so a copy keeps the same
	    /// data class, table name, resource Guid and loaded flag.
	    /// </summary>
	    protected SVSLayerDetailsDataTable(System.Guid resourceDataClassGuid, string tableName, System.Guid resourceGuid, bool isLoaded) : 
			    base(resourceDataClassGuid, tableName, resourceGuid, isLoaded) {
		    this.InitClass();
	    }
    
	    /// <summary>
	    /// Deserialization path; the base restores the columns, and the column fields are bound to
	    /// them here.
	    /// </summary>
	    protected SVSLayerDetailsDataTable(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : 
			    base(info, context) {
		    this.InitVars();
	    }
    
	    
	        
	    /// <summary>
	    /// Counts every entry of Rows, including rows deleted but not yet accepted.
	    /// </summary>
	    [System.ComponentModel.Browsable(false)]
	    public int Count {
		    get {
			    return this.Rows.Count;
		    }
	    }
    
	    /// <summary>
	    /// The column fields are exposed internally so the row class can index by DataColumn
	    /// instead of by name.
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
    
	    internal System.Data.DataColumn LayerGuidColumn {
		    get {
			    return this.columnLayerGuid;
		    }
	    }
        
		    /// <summary>
		    /// An index outside 0..Count-1 throws IndexOutOfRangeException; the cast succeeds
		    /// because NewRowFromBuilder builds only SVSLayerDetailsRow.
		    /// </summary>
		    public SVSLayerDetailsRow this[int index] {
			    get {
				    return ((SVSLayerDetailsRow)(this.Rows[index]));
			    }
	    }
    
	    /// <summary>
	    /// The four typed events are raised from the OnRow overrides below, each after the base
	    /// handler has run.
	    /// </summary>
	    public event SVSLayerDetailsRowChangeEventHandler SVSLayerDetailsRowChanged;
    
	    public event SVSLayerDetailsRowChangeEventHandler SVSLayerDetailsRowChanging;
    
	    public event SVSLayerDetailsRowChangeEventHandler SVSLayerDetailsRowDeleted;
    
	    public event SVSLayerDetailsRowChangeEventHandler SVSLayerDetailsRowDeleting;
    
	    /// <summary>
	    /// The row must come from this table's NewRow or NewFileDetails and must not already be in
	    /// a table; otherwise Rows.Add throws ArgumentException.
	    /// </summary>
	    public void AddSVSLayerDetailsEntry(SVSLayerDetailsRow row) {
		    this.Rows.Add(row);
	    }
    
	    /// <summary>
	    /// The null lets _id auto-increment and Guid.Empty fills the required _ResourceGuid; the
	    /// layer Guid goes into LayerGuid.
	    /// </summary>
	    public SVSLayerDetailsRow AddSVSLayerDetailsEntry(System.Guid gLayerGuid) {
		    SVSLayerDetailsRow rowFileDetails = ((SVSLayerDetailsRow)(this.NewRow()));
		    // The array order must match the column order from InitClass: _id, _ResourceGuid,
		    // LayerGuid. With the default seed 0 and step 1, the first row added gets _id 0 and
		    // the next gets 1.
		    rowFileDetails.ItemArray = new object[] {
                    null,
                    System.Guid.Empty,
				    gLayerGuid
            };
		    // Adding raises RowChanging and RowChanged with action Add, so the typed Changing and
		    // Changed events fire here.
		    this.Rows.Add(rowFileDetails);
		    return rowFileDetails;
	    }
    
		/// <summary>
		/// Yields the rows as object, including rows marked deleted, whose current values throw
		/// DeletedRowInaccessibleException when read.
		/// </summary>
		public System.Collections.IEnumerator GetEnumerator() {
			return this.Rows.GetEnumerator();
		}
    
	    /// <summary>
	    /// Rebinds the column fields on the copy; without InitVars the typed accessors of the clone
	    /// return null.
	    /// </summary>
	    public override DataTable Clone() {
		    // base.Clone builds the copy through CreateInstance, which is why this cast holds.
		    SVSLayerDetailsDataTable cln = ((SVSLayerDetailsDataTable)(base.Clone()));
		    cln.InitVars();
		    return cln;
	    }
    
	    protected override DataTable CreateInstance() {
		    return new SVSLayerDetailsDataTable(m_resourceDataClassGuid,this.TableName,m_resourceGuid,m_bIsLoaded);
	    }
    
	    /// <summary>
	    /// Names must match those in InitClass exactly or the fields end up null.
	    /// </summary>
	    internal void InitVars() {
		    this.column_id = base.Columns["_id"];
		    this.column_ResourceGuid = base.Columns["_ResourceGuid"];
		    this.columnLayerGuid = base.Columns["LayerGuid"];
	    }
    
	    /// <summary>
	    /// Columns are added in the order the ItemArray in AddSVSLayerDetailsEntry relies on;
	    /// reordering them shifts every value into the wrong column.
	    /// </summary>
	    private void InitClass() {
		    this.column_id = new System.Data.DataColumn("_id", typeof(long), null, System.Data.MappingType.Element);
		    base.Columns.Add(this.column_id);
		    this.column_ResourceGuid = new System.Data.DataColumn("_ResourceGuid", typeof(System.Guid), null, System.Data.MappingType.Element);
		    base.Columns.Add(this.column_ResourceGuid);
		    this.columnLayerGuid = new System.Data.DataColumn("LayerGuid", typeof(System.Guid), null, System.Data.MappingType.Element);
		    base.Columns.Add(this.columnLayerGuid);
		    // These constraints are set before any row exists, so each row added gets an automatic
		    // key.
		    this.column_id.AutoIncrement = true;
		    this.column_id.AllowDBNull = false;
		    this.column_id.ReadOnly = true;
		    // Only _ResourceGuid is made required; LayerGuid keeps the default and accepts DBNull.
		    this.column_ResourceGuid.AllowDBNull = false;	
	    }
    
	    /// <summary>
	    /// Returns a detached row, which enters the table only when passed to
	    /// AddSVSLayerDetailsEntry(row).
	    /// </summary>
	    public SVSLayerDetailsRow NewFileDetails() {
		    return ((SVSLayerDetailsRow)(this.NewRow()));
	    }
    
	    /// <summary>
	    /// Every row the table creates is built here, which keeps the casts in the indexer and the
	    /// event overrides valid.
	    /// </summary>
	    protected override DataRow NewRowFromBuilder(DataRowBuilder builder) {
		    return new SVSLayerDetailsRow(builder);
	    }
    
	    protected override System.Type GetRowType() {
		    return typeof(SVSLayerDetailsRow);
	    }
    
	    /// <summary>
	    /// Base handler runs first, then the typed event with the cast row.
	    /// </summary>
	    protected override void OnRowChanged(System.Data.DataRowChangeEventArgs e) {
		    base.OnRowChanged(e);
		    if ((this.SVSLayerDetailsRowChanged != null)) {
			    this.SVSLayerDetailsRowChanged(this, new SVSLayerDetailsRowChangeEvent(((SVSLayerDetailsRow)(e.Row)), e.Action));
		    }
	    }
    
	    protected override void OnRowChanging(System.Data.DataRowChangeEventArgs e) {
		    // If a handler of SVSLayerDetailsRowChanging throws, the change is stopped and no
		    // Changed event follows.
		    base.OnRowChanging(e);
		    if ((this.SVSLayerDetailsRowChanging != null)) {
			    this.SVSLayerDetailsRowChanging(this, new SVSLayerDetailsRowChangeEvent(((SVSLayerDetailsRow)(e.Row)), e.Action));
		    }
	    }
    
	    protected override void OnRowDeleted(System.Data.DataRowChangeEventArgs e) {
		    // By the time this runs, the row has been deleted and its current values can no longer
		    // be read.
		    base.OnRowDeleted(e);
		    if ((this.SVSLayerDetailsRowDeleted != null)) {
			    this.SVSLayerDetailsRowDeleted(this, new SVSLayerDetailsRowChangeEvent(((SVSLayerDetailsRow)(e.Row)), e.Action));
		    }
	    }
    
	    protected override void OnRowDeleting(System.Data.DataRowChangeEventArgs e) {
		    base.OnRowDeleting(e);
		    if ((this.SVSLayerDetailsRowDeleting != null)) {
			    this.SVSLayerDetailsRowDeleting(this, new SVSLayerDetailsRowChangeEvent(((SVSLayerDetailsRow)(e.Row)), e.Action));
		    }
	    }
    
	    public void RemoveSVSLayerDetailsRow(SVSLayerDetailsRow row) {
		    // Rows.Remove deletes and accepts in one step, so the row leaves the table with no
		    // pending deletion; the Deleting and Deleted events still fire.
		    this.Rows.Remove(row);
	    }
    }
    
	/// <summary>
	///Represents strongly named DataRow class.
	///</summary>
    [DebuggerStepThrough()]
	public class SVSLayerDetailsRow : DataRow {
    
	    /// <summary>
	    /// The owning table is cached once in the constructor, and every property reads through its
	    /// column fields.
	    /// </summary>
	    private SVSLayerDetailsDataTable tableSVSLayerDetails;
    
	    /// <summary>
	    /// Sets _ResourceGuid to Guid.Empty when it is unset because that column disallows DBNull.
	    /// </summary>
	    internal SVSLayerDetailsRow(DataRowBuilder rb) : 
			    base(rb) {
		    // The cast holds because only this table's NewRowFromBuilder calls this constructor.
		    this.tableSVSLayerDetails = ((SVSLayerDetailsDataTable)(this.Table));
		    if (this.HasVersion(DataRowVersion.Proposed) && this.IsNull(tableSVSLayerDetails._ResourceGuidColumn)) {
			    this[tableSVSLayerDetails._ResourceGuidColumn.ColumnName] = System.Guid.Empty;
		    }
	    }
    
	    /// <summary>
	    /// Names starting with an underscore are not CLS-compliant, which is why both underscore
	    /// properties carry this attribute.
	    /// </summary>
	    [System.CLSCompliantAttribute(false)]
        public long _id {
		    get {
			    return ((long)(this[this.tableSVSLayerDetails._idColumn]));
		    }
		    set {
			    this[this.tableSVSLayerDetails._idColumn] = value;
		    }
	    }

	    [System.CLSCompliantAttribute(false)]
		public System.Guid _ResourceGuid {
		    get {
			    // The cast does not meet DBNull on a live row, since the column rejects DBNull and
			    // the constructor fills in Guid.Empty.
			    return ((System.Guid)(this[this.tableSVSLayerDetails._ResourceGuidColumn]));
		    }
		    set {
			    this[this.tableSVSLayerDetails._ResourceGuidColumn] = value;
		    }
	    }
    
	    /// <summary>
	    /// LayerGuid allows DBNull, and reading a null value throws InvalidCastException since
	    /// there is no null check method.
	    /// </summary>
	    [System.CLSCompliantAttribute(false)]
		public System.Guid LayerGuid {
		    get {
			    return ((System.Guid)(this[this.tableSVSLayerDetails.LayerGuidColumn]));
		    }
		    set {
			    this[this.tableSVSLayerDetails.LayerGuidColumn] = value;
		    }
	    }
    }
    
	/// <summary>
	///Row change event class.
	///</summary>
    [DebuggerStepThrough()]
	public class SVSLayerDetailsRowChangeEvent : EventArgs {
    
	    /// <summary>
	    /// The row and action are captured when the event is raised and are not changed afterwards.
	    /// </summary>
	    private SVSLayerDetailsRow eventRow;
    
	    private DataRowAction eventAction;
    
	    public SVSLayerDetailsRowChangeEvent(SVSLayerDetailsRow row, DataRowAction action) {
		    this.eventRow = row;
		    this.eventAction = action;
	    }
        
		    public SVSLayerDetailsRow Row {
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
