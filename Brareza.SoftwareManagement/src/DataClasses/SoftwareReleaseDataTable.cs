/*
 * A strongly typed DataTable holds software release records: an auto-numbered id, an owning
 * resource GUID, and version, mask, product type and platform fields. SoftwareReleaseRow gives
 * typed access to each column, and SoftwareReleaseRowChangeEvent carries a row and its action to
 * typed listeners. On construction InitClass creates the ten columns in a fixed order, and the
 * positional ItemArray in AddSoftwareReleaseRow depends on that order. After deserialization or
 * Clone, InitVars binds the column fields to the existing columns by name, so the column names in
 * both methods must match. NewRowFromBuilder makes every row a SoftwareReleaseRow, which the casts
 * in the indexer, the events and NewSoftwareReleaseRow rely on.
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
	public class SoftwareReleaseDataTable : Brareza.Resource.ResourceDataTable , System.Collections.IEnumerable {
    
	    /// <summary>
	    /// Each column field is set by InitClass or rebound by InitVars, and SoftwareReleaseRow
	    /// reads it through the internal *Column properties.
	    /// </summary>
	    private System.Data.DataColumn column_id;
    
	    private System.Data.DataColumn column_ResourceGuid;
    
	    private System.Data.DataColumn columnVersion;
    
	    private System.Data.DataColumn columnMajorVersion;
    
	    private System.Data.DataColumn columnMinorVersion;
    
	    private System.Data.DataColumn columnMiscMask;
    
	    private System.Data.DataColumn columnMiscMaskValue;
    
	    private System.Data.DataColumn columnMiscMaskComparision;
    
	    private System.Data.DataColumn columnProductType;
    
	    private System.Data.DataColumn columnPlatformId;
    
	    /// <summary>
	    /// Builds the empty schema for a table tied to the given data class; rows are added
	    /// afterwards.
	    /// </summary>
	    public SoftwareReleaseDataTable(Brareza.Resource.ResourceDataClass dataClass) : 
			    base(dataClass) {
		    this.InitClass();
	    }
    
	    /// <summary>
	    /// Used by CreateInstance so that a clone keeps the data class GUID, table name, resource
	    /// GUID and loaded flag of its source.
	    /// </summary>
	    protected SoftwareReleaseDataTable(System.Guid resourceDataClassGuid, string tableName, System.Guid resourceGuid, bool isLoaded) : 
			    base(resourceDataClassGuid, tableName, resourceGuid, isLoaded) {
		    this.InitClass();
	    }
    
	    /// <summary>
	    /// Deserialization path; the base restores the columns, and the column fields are bound to
	    /// them here.
	    /// </summary>
	    protected SoftwareReleaseDataTable(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : 
			    base(info, context) {
		    this.InitVars();
	    }
    
	    
	        
	    /// <summary>
	    /// Same as Rows.Count; Browsable(false) keeps it out of designer property grids.
	    /// </summary>
	    [System.ComponentModel.Browsable(false)]
	    public int Count {
		    get {
			    return this.Rows.Count;
		    }
	    }
    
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
    
	    internal System.Data.DataColumn VersionColumn {
		    get {
			    return this.columnVersion;
		    }
	    }
    
	    internal System.Data.DataColumn MajorVersionColumn {
		    get {
			    return this.columnMajorVersion;
		    }
	    }
    
	    internal System.Data.DataColumn MinorVersionColumn {
		    get {
			    return this.columnMinorVersion;
		    }
	    }
    
	    internal System.Data.DataColumn MiscMaskColumn {
		    get {
			    return this.columnMiscMask;
		    }
	    }
    
	    internal System.Data.DataColumn MiscMaskValueColumn {
		    get {
			    return this.columnMiscMaskValue;
		    }
	    }
    
	    internal System.Data.DataColumn MiscMaskComparisionColumn {
		    get {
			    return this.columnMiscMaskComparision;
		    }
	    }
    
	    internal System.Data.DataColumn ProductTypeColumn {
		    get {
			    return this.columnProductType;
		    }
	    }
    
	    internal System.Data.DataColumn PlatformIdColumn {
		    get {
			    return this.columnPlatformId;
		    }
	    }
        
		    /// <summary>
		    /// Casts the row at that position; an index outside 0..Count-1 fails in the
		    /// DataRowCollection indexer.
		    /// </summary>
		    public SoftwareReleaseRow this[int index] {
			    get {
				    return ((SoftwareReleaseRow)(this.Rows[index]));
			    }
	    }
    
	    /// <summary>
	    /// The four typed events are raised from the OnRow* overrides below, each after the
	    /// matching base handler has run.
	    /// </summary>
	    public event SoftwareReleaseRowChangeEventHandler SoftwareReleaseRowChanged;
    
	    public event SoftwareReleaseRowChangeEventHandler SoftwareReleaseRowChanging;
    
	    public event SoftwareReleaseRowChangeEventHandler SoftwareReleaseRowDeleted;
    
	    public event SoftwareReleaseRowChangeEventHandler SoftwareReleaseRowDeleting;
    
	    public void AddSoftwareReleaseRow(SoftwareReleaseRow row) {
		    this.Rows.Add(row);
	    }
    
	    /// <summary>
	    /// Fills the values by column position and adds the row. For example, on a new table the
	    /// first call gets _id 0 and the second gets _id 1, because of the default auto-increment
	    /// seed and step.
	    /// </summary>
	    public SoftwareReleaseRow AddSoftwareReleaseRow(string Version, int MajorVersion, int MinorVersion, int MiscMask, int MiscMaskValue, string MiscMaskComparision, int ProductType, int PlatformId) {
		    SoftwareReleaseRow rowSoftwareReleaseRow = ((SoftwareReleaseRow)(this.NewRow()));
		    // The order must match InitClass. A null _id lets AutoIncrement assign the next
		    // number. Guid.Empty fills _ResourceGuid, which does not accept DBNull.
		    rowSoftwareReleaseRow.ItemArray = new object[] {
                    null,
                    System.Guid.Empty,
				    Version,
				    MajorVersion,
				    MinorVersion,
				    MiscMask,
				    MiscMaskValue,
				    MiscMaskComparision,
				    ProductType,
				    PlatformId};
		    // Adding the row raises the changing and changed notifications, so typed listeners
		    // also see rows added here.
		    this.Rows.Add(rowSoftwareReleaseRow);
		    return rowSoftwareReleaseRow;
	    }

		/// <summary>
		/// Makes foreach over the table go through its rows; each item is a SoftwareReleaseRow
		/// typed as object.
		/// </summary>
		public System.Collections.IEnumerator GetEnumerator() {
			return this.Rows.GetEnumerator();
		}
    
	    /// <summary>
	    /// base.Clone builds the copy through CreateInstance and copies this table's schema into
	    /// it. InitVars then points the clone's column fields at the clone's own columns rather
	    /// than at this table's.
	    /// </summary>
	    public override DataTable Clone() {
		    SoftwareReleaseDataTable cln = ((SoftwareReleaseDataTable)(base.Clone()));
		    cln.InitVars();
		    return cln;
	    }
    
	    protected override DataTable CreateInstance() {
		    // The m_ fields come from the base class. Passing them keeps the clone attached to the
		    // same resource and loaded state.
		    return new SoftwareReleaseDataTable(m_resourceDataClassGuid,this.TableName,m_resourceGuid,m_bIsLoaded);
	    }
    
	    /// <summary>
	    /// Looks up each column by name. A name missing from Columns leaves its field null, and the
	    /// typed accessors that use that field then fail.
	    /// </summary>
	    internal void InitVars() {
		    this.column_id = base.Columns["_id"];
		    this.column_ResourceGuid = base.Columns["_ResourceGuid"];
		    this.columnVersion = base.Columns["Version"];
		    this.columnMajorVersion = base.Columns["MajorVersion"];
		    this.columnMinorVersion = base.Columns["MinorVersion"];
		    this.columnMiscMask = base.Columns["MiscMask"];
		    this.columnMiscMaskValue = base.Columns["MiscMaskValue"];
		    this.columnMiscMaskComparision = base.Columns["MiscMaskComparision"];
		    this.columnProductType = base.Columns["ProductType"];
		    this.columnPlatformId = base.Columns["PlatformId"];
	    }
    
	    /// <summary>
	    /// Columns are added in ItemArray order. Name and type changes here must be matched in
	    /// InitVars, AddSoftwareReleaseRow and the row accessors.
	    /// </summary>
	    private void InitClass() {
		    this.column_id = new System.Data.DataColumn("_id", typeof(long), null, System.Data.MappingType.Element);
		    base.Columns.Add(this.column_id);
		    this.column_ResourceGuid = new System.Data.DataColumn("_ResourceGuid", typeof(System.Guid), null, System.Data.MappingType.Element);
		    base.Columns.Add(this.column_ResourceGuid);
		    this.columnVersion = new System.Data.DataColumn("Version", typeof(string), null, System.Data.MappingType.Element);
		    base.Columns.Add(this.columnVersion);
		    this.columnMajorVersion = new System.Data.DataColumn("MajorVersion", typeof(int), null, System.Data.MappingType.Element);
		    base.Columns.Add(this.columnMajorVersion);
		    this.columnMinorVersion = new System.Data.DataColumn("MinorVersion", typeof(int), null, System.Data.MappingType.Element);
		    base.Columns.Add(this.columnMinorVersion);
		    this.columnMiscMask = new System.Data.DataColumn("MiscMask", typeof(int), null, System.Data.MappingType.Element);
		    base.Columns.Add(this.columnMiscMask);
		    this.columnMiscMaskValue = new System.Data.DataColumn("MiscMaskValue", typeof(int), null, System.Data.MappingType.Element);
		    base.Columns.Add(this.columnMiscMaskValue);
		    this.columnMiscMaskComparision = new System.Data.DataColumn("MiscMaskComparision", typeof(string), null, System.Data.MappingType.Element);
		    base.Columns.Add(this.columnMiscMaskComparision);
		    this.columnProductType = new System.Data.DataColumn("ProductType", typeof(int), null, System.Data.MappingType.Element);
		    base.Columns.Add(this.columnProductType);
		    this.columnPlatformId = new System.Data.DataColumn("PlatformId", typeof(int), null, System.Data.MappingType.Element);
		    base.Columns.Add(this.columnPlatformId);
		    // _id is generated by the table, cannot be null, and is read-only, so callers are not
		    // expected to supply it.
		    this.column_id.AutoIncrement = true;
		    this.column_id.AllowDBNull = false;
		    this.column_id.ReadOnly = true;
		    // Only _id and _ResourceGuid reject DBNull; every other column may be null, which is
		    // why the row has Is*Null and Set*Null helpers.
		    this.column_ResourceGuid.AllowDBNull = false;
		    // String lengths are enforced on set. A Version of 17 characters, or a
		    // MiscMaskComparision of 6, is rejected with an ArgumentException.
		    this.columnVersion.MaxLength = 16;
		    this.columnMiscMaskComparision.MaxLength = 5;	
	    }
    
	    public SoftwareReleaseRow NewSoftwareReleaseRow() {
		    return ((SoftwareReleaseRow)(this.NewRow()));
	    }
    
	    /// <summary>
	    /// Called by DataTable.NewRow, so every new row in this table is a SoftwareReleaseRow.
	    /// </summary>
	    protected override DataRow NewRowFromBuilder(DataRowBuilder builder) {
		    return new SoftwareReleaseRow(builder);
	    }
    
	    /// <summary>
	    /// Tells the DataTable machinery which row type this table produces.
	    /// </summary>
	    protected override System.Type GetRowType() {
		    return typeof(SoftwareReleaseRow);
	    }
    
	    /// <summary>
	    /// The base notification runs first, then the change is rewrapped with the typed row and
	    /// the same DataRowAction for SoftwareReleaseRowChanged.
	    /// </summary>
	    protected override void OnRowChanged(System.Data.DataRowChangeEventArgs e) {
		    base.OnRowChanged(e);
		    if ((this.SoftwareReleaseRowChanged != null)) {
			    this.SoftwareReleaseRowChanged(this, new SoftwareReleaseRowChangeEvent(((SoftwareReleaseRow)(e.Row)), e.Action));
		    }
	    }
    
	    protected override void OnRowChanging(System.Data.DataRowChangeEventArgs e) {
		    base.OnRowChanging(e);
		    if ((this.SoftwareReleaseRowChanging != null)) {
			    this.SoftwareReleaseRowChanging(this, new SoftwareReleaseRowChangeEvent(((SoftwareReleaseRow)(e.Row)), e.Action));
		    }
	    }
    
	    protected override void OnRowDeleted(System.Data.DataRowChangeEventArgs e) {
		    base.OnRowDeleted(e);
		    if ((this.SoftwareReleaseRowDeleted != null)) {
			    this.SoftwareReleaseRowDeleted(this, new SoftwareReleaseRowChangeEvent(((SoftwareReleaseRow)(e.Row)), e.Action));
		    }
	    }
    
	    protected override void OnRowDeleting(System.Data.DataRowChangeEventArgs e) {
		    base.OnRowDeleting(e);
		    if ((this.SoftwareReleaseRowDeleting != null)) {
			    this.SoftwareReleaseRowDeleting(this, new SoftwareReleaseRowChangeEvent(((SoftwareReleaseRow)(e.Row)), e.Action));
		    }
	    }
    
	    /// <summary>
	    /// Removes the row from the collection entirely, unlike Delete, which only marks it.
	    /// </summary>
	    public void RemoveSoftwareReleaseRow(SoftwareReleaseRow row) {
		    this.Rows.Remove(row);
	    }

		/// <summary>
		/// Typed view of the base SingletonRow; the as cast gives null when the base returns null
		/// or a row of another type.
		/// </summary>
		public SoftwareReleaseRow SingletonRow
		{
			get
			{
				return base.SingletonRow as SoftwareReleaseRow;
			}
		}
    }
    
	/// <summary>
	///Represents strongly named DataRow class.
	///</summary>
    [DebuggerStepThrough()]
	public class SoftwareReleaseRow : DataRow {
    
	    /// <summary>
	    /// Typed owning table, cached once so each accessor can reach its column objects without
	    /// casting again.
	    /// </summary>
	    private SoftwareReleaseDataTable tableSoftwareRelease;
    
	    /// <summary>
	    /// Fills an unset _ResourceGuid with Guid.Empty at creation because that column rejects DBNull;
	    /// without it a row added before the resource is set would fail the null check.
	    /// </summary>
	    internal SoftwareReleaseRow(DataRowBuilder rb) : 
			    base(rb) {
		    this.tableSoftwareRelease = ((SoftwareReleaseDataTable)(this.Table));
		    if (this.HasVersion(DataRowVersion.Proposed) && this.IsNull(tableSoftwareRelease._ResourceGuidColumn)) {
			    this[tableSoftwareRelease._ResourceGuidColumn.ColumnName] = System.Guid.Empty;
		    }
	    }
    
	    /// <summary>
	    /// CLSCompliant(false) is needed because identifiers beginning with an underscore are not
	    /// CLS-compliant. No DBNull wrapper is needed here because the column is auto-numbered and
	    /// non-null.
	    /// </summary>
	    [System.CLSCompliantAttribute(false)]
        public long _id {
		    get {
			    return ((long)(this[this.tableSoftwareRelease._idColumn]));
		    }
		    set {
			    this[this.tableSoftwareRelease._idColumn] = value;
		    }
	    }

	    /// <summary>
	    /// Has no DBNull guard because the constructor and AddSoftwareReleaseRow both fill
	    /// Guid.Empty and the column rejects DBNull.
	    /// </summary>
	    [System.CLSCompliantAttribute(false)]
		public System.Guid _ResourceGuid {
		    get {
			    return ((System.Guid)(this[this.tableSoftwareRelease._ResourceGuidColumn]));
		    }
		    set {
			    this[this.tableSoftwareRelease._ResourceGuidColumn] = value;
		    }
	    }
    
	    /// <summary>
	    /// Every nullable getter casts the stored value. A DBNull fails that cast, and the
	    /// InvalidCastException is rethrown as StrongTypingException with the original as inner
	    /// exception. Callers check IsVersionNull first to avoid this.
	    /// </summary>
	    public string Version {
		    get {
			    try {
				    return (string)(this[this.tableSoftwareRelease.VersionColumn]);
			    }
			    catch (System.InvalidCastException e) {
				    throw new StrongTypingException("Cannot get value because it is DBNull.",e);
			    }
		    }
		    set {
			    this[this.tableSoftwareRelease.VersionColumn] = value;
		    }
	    }
    
	    public int MajorVersion {
		    get {
			    try {
				    return ((int)(this[this.tableSoftwareRelease.MajorVersionColumn]));
			    }
			    catch (System.InvalidCastException e) {
				    throw new StrongTypingException("Cannot get value because it is DBNull.",e);
			    }
		    }
		    set {
			    this[this.tableSoftwareRelease.MajorVersionColumn] = value;
		    }
	    }
    
	    public int MinorVersion {
		    get {
			    try {
				    return ((int)(this[this.tableSoftwareRelease.MinorVersionColumn]));
			    }
			    catch (System.InvalidCastException e) {
				    throw new StrongTypingException("Cannot get value because it is DBNull.",e);
			    }
		    }
		    set {
			    this[this.tableSoftwareRelease.MinorVersionColumn] = value;
		    }
	    }
    
	    public int MiscMask {
		    get {
			    try {
				    return ((int)(this[this.tableSoftwareRelease.MiscMaskColumn]));
			    }
			    catch (System.InvalidCastException e) {
				    throw new StrongTypingException("Cannot get value because it is DBNull.",e);
			    }
		    }
		    set {
			    this[this.tableSoftwareRelease.MiscMaskColumn] = value;
		    }
	    }
    
	    public int MiscMaskValue {
		    get {
			    try {
				    return ((int)(this[this.tableSoftwareRelease.MiscMaskValueColumn]));
			    }
			    catch (System.InvalidCastException e) {
				    throw new StrongTypingException("Cannot get value because it is DBNull.",e);
			    }
		    }
		    set {
			    this[this.tableSoftwareRelease.MiscMaskValueColumn] = value;
		    }
	    }
    
	    public string MiscMaskComparision {
		    get {
			    try {
				    return ((string)(this[this.tableSoftwareRelease.MiscMaskComparisionColumn]));
			    }
			    catch (System.InvalidCastException e) {
				    throw new StrongTypingException("Cannot get value because it is DBNull.",e);
			    }
		    }
		    set {
			    this[this.tableSoftwareRelease.MiscMaskComparisionColumn] = value;
		    }
	    }
    
	    public int ProductType {
		    get {
			    try {
				    return ((int)(this[this.tableSoftwareRelease.ProductTypeColumn]));
			    }
			    catch (System.InvalidCastException e) {
				    throw new StrongTypingException("Cannot get value because it is DBNull.",e);
			    }
		    }
		    set {
			    this[this.tableSoftwareRelease.ProductTypeColumn] = value;
		    }
	    }
    
	    public int PlatformId {
		    get {
			    try {
				    return ((int)(this[this.tableSoftwareRelease.PlatformIdColumn]));
			    }
			    catch (System.InvalidCastException e) {
				    throw new StrongTypingException("Cannot get value because it is DBNull.",e);
			    }
		    }
		    set {
			    this[this.tableSoftwareRelease.PlatformIdColumn] = value;
		    }
	    }
    
	    /// <summary>
	    /// Each Is*Null method pairs with its getter and tells callers whether reading that getter
	    /// would throw.
	    /// </summary>
	    public bool IsVersionNull() {
		    return this.IsNull(this.tableSoftwareRelease.VersionColumn);
	    }
    
	    /// <summary>
	    /// Convert.DBNull is DBNull.Value; after this call IsVersionNull returns true and the
	    /// Version getter throws.
	    /// </summary>
	    public void SetVersionNull() {
		    this[this.tableSoftwareRelease.VersionColumn] = System.Convert.DBNull;
	    }
    
	    public bool IsMajorVersionNull() {
		    return this.IsNull(this.tableSoftwareRelease.MajorVersionColumn);
	    }
    
	    public void SetMajorVersionNull() {
		    this[this.tableSoftwareRelease.MajorVersionColumn] = System.Convert.DBNull;
	    }
    
	    public bool IsMinorVersionNull() {
		    return this.IsNull(this.tableSoftwareRelease.MinorVersionColumn);
	    }
    
	    public void SetMinorVersionNull() {
		    this[this.tableSoftwareRelease.MinorVersionColumn] = System.Convert.DBNull;
	    }
    
	    public bool IsMiscMaskNull() {
		    return this.IsNull(this.tableSoftwareRelease.MiscMaskColumn);
	    }
    
	    public void SetMiscMaskNull() {
		    this[this.tableSoftwareRelease.MiscMaskColumn] = System.Convert.DBNull;
	    }
    
	    public bool IsMiscMaskValueNull() {
		    return this.IsNull(this.tableSoftwareRelease.MiscMaskValueColumn);
	    }
    
	    public void SetMiscMaskValueNull() {
		    this[this.tableSoftwareRelease.MiscMaskValueColumn] = System.Convert.DBNull;
	    }
    
	    public bool IsMiscMaskComparisionNull() {
		    return this.IsNull(this.tableSoftwareRelease.MiscMaskComparisionColumn);
	    }
    
	    public void SetMiscMaskComparisionNull() {
		    this[this.tableSoftwareRelease.MiscMaskComparisionColumn] = System.Convert.DBNull;
	    }
    
	    public bool IsProductTypeNull() {
		    return this.IsNull(this.tableSoftwareRelease.ProductTypeColumn);
	    }
    
	    public void SetProductTypeNull() {
		    this[this.tableSoftwareRelease.ProductTypeColumn] = System.Convert.DBNull;
	    }
    
	    public bool IsPlatformIdNull() {
		    return this.IsNull(this.tableSoftwareRelease.PlatformIdColumn);
	    }
    
	    public void SetPlatformIdNull() {
		    this[this.tableSoftwareRelease.PlatformIdColumn] = System.Convert.DBNull;
	    }
    }
    
	/// <summary>
	///Row change event class.
	///</summary>
    [DebuggerStepThrough()]
	public class SoftwareReleaseRowChangeEvent : EventArgs {
    
	    /// <summary>
	    /// Holds the row and action passed to the constructor, unchanged, for handlers of the four
	    /// typed events.
	    /// </summary>
	    private SoftwareReleaseRow eventRow;
    
	    private DataRowAction eventAction;
    
	    public SoftwareReleaseRowChangeEvent(SoftwareReleaseRow row, DataRowAction action) {
		    this.eventRow = row;
		    this.eventAction = action;
	    }
        
		    public SoftwareReleaseRow Row {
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
