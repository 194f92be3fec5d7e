/*
 * Holds installed-software records for one resource as a strongly typed DataTable, with
 * InstalledSoftwareRow giving typed access to each row's columns. InitClass builds the seven
 * columns when the table is constructed. InitVars only rebinds the column fields by name, which
 * Clone and the deserialization constructor need because their columns are not built by InitClass
 * on this object. Rows the table creates come from NewRowFromBuilder, so they are
 * InstalledSoftwareRow instances and the indexer's cast holds. Each base row event goes first to
 * the base handler and then, if anyone subscribed, to the matching typed event carrying an
 * InstalledSoftwareRowChangeEvent.
 */
using Brareza.Resource;
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Runtime.Serialization;

namespace Brareza.SoftwareManagement.DataClasses {
 [Serializable()]
 [System.Diagnostics.DebuggerStepThrough()]
 public class InstalledSoftwareDataTable : ResourceDataTable, IEnumerable {
  
  /// <summary>
  /// The column fields are set by InitClass or InitVars; every typed row accessor reads through
  /// them, so each must point at a column of this table.
  /// </summary>
  private DataColumn column_id;
  
  private DataColumn column_ResourceGuid;
  
  private DataColumn column_SoftwareComponentGuid;
  
  private DataColumn columnLicenseSerialNumber;
  
  private DataColumn columnInstallDate;
  
  private DataColumn columnInstallFlag;
  
  private DataColumn columnUserGuid;
  
  /// <summary>
  /// The columns exist once this constructor returns, before any Load call fills rows.
  /// </summary>
  public InstalledSoftwareDataTable(ResourceDataClass dataClass) : 
   base(dataClass) {
   this.InitClass();
  }
  
  /// <summary>
  /// CreateInstance uses this so a copy keeps the same data class guid, table name, resource guid
  /// and loaded flag, while InitClass gives it its own column set.
  /// </summary>
  protected InstalledSoftwareDataTable(System.Guid resourceDataClassGuid, string tableName, System.Guid resourceGuid, bool isLoaded) : 
   base(resourceDataClassGuid, tableName, resourceGuid, isLoaded) {
   this.InitClass();
  }
  
  /// <summary>
  /// Deserialization constructor. The column fields are rebound here, after the base has restored its
  /// own state.
  /// </summary>
  protected InstalledSoftwareDataTable(SerializationInfo info, StreamingContext context) : 
   base(info, context) {
   this.InitVars();
  }
  
  /// <summary>
  /// Counts every entry in Rows, including rows marked Deleted whose changes have not yet been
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
  
  internal DataColumn _SoftwareComponentGuidColumn {
   get {
    return this.column_SoftwareComponentGuid;
   }
  }
  
  internal DataColumn LicenseSerialNumberNameColumn {
   get {
    return this.columnLicenseSerialNumber;
   }
  }
  
  internal DataColumn InstallFlagColumn {
   get {
    return this.columnInstallFlag;
   }
  }
  
  internal DataColumn InstallDateColumn {
   get {
    return this.columnInstallDate;
   }
  }
  
  internal DataColumn UserGuidColumn {
   get {
    return this.columnUserGuid;
   }
  }
  
  /// <summary>
  /// An index outside 0 to Count - 1 throws from Rows.
  /// </summary>
  public InstalledSoftwareRow this[int index] {
   get {
    return ((InstalledSoftwareRow)(this.Rows[index]));
   }
  }
  
  public event InstalledSoftwareRowChangeEventHandler InstalledSoftwareRowChanged;
  
  public event InstalledSoftwareRowChangeEventHandler InstalledSoftwareRowChanging;
  
  public event InstalledSoftwareRowChangeEventHandler InstalledSoftwareRowDeleted;
  
  public event InstalledSoftwareRowChangeEventHandler InstalledSoftwareRowDeleting;
  
  /// <summary>
  /// Takes a row made by NewFileDetails; Rows.Add rejects a row that belongs to another table or is
  /// already in this one.
  /// </summary>
  public void AddInstalledSoftwareEntry(InstalledSoftwareRow row) {
   this.Rows.Add(row);
  }
  
  public InstalledSoftwareRow AddInstalledSoftwareEntry(System.Guid gSoftwareGuid, string sLicenseSerialNumber, long lInstallFlag, System.DateTime dtInstallDate, System.Guid gUserGuid) {
   InstalledSoftwareRow rowInstalledSoftwareEntry = ((InstalledSoftwareRow)(this.NewRow()));
   // Values follow the column order from InitClass, not the parameter names: index 0 is _id, 1
   // _ResourceGuid, 2 _SoftwareComponentGuid, and so on up to 6 UserGuid. The null at index 0
   // leaves the auto-increment _id assigned by NewRow untouched, and Guid.Empty satisfies the
   // non-null _ResourceGuid column.
   rowInstalledSoftwareEntry.ItemArray = new object[] {
      null,
      System.Guid.Empty,
      gSoftwareGuid,
      sLicenseSerialNumber,
      lInstallFlag,
      dtInstallDate,
      gUserGuid};
   // Adding the row raises the changing and changed events with action Add.
   this.Rows.Add(rowInstalledSoftwareEntry);
   return rowInstalledSoftwareEntry;
  }
  
  /// <summary>
  /// Yields rows typed as object, so a foreach over the table must cast each item to
  /// InstalledSoftwareRow.
  /// </summary>
  public IEnumerator GetEnumerator() {
   return this.Rows.GetEnumerator();
  }
  
  /// <summary>
  /// base.Clone builds the copy through CreateInstance; InitVars then points the column fields at
  /// the copy's own columns, so its typed accessors do not read this table's columns.
  /// </summary>
  public override DataTable Clone() {
   InstalledSoftwareDataTable cln = ((InstalledSoftwareDataTable)(base.Clone()));
   cln.InitVars();
   return cln;
  }
  
  protected override DataTable CreateInstance() {
   return new InstalledSoftwareDataTable(this.m_resourceDataClassGuid, this.TableName, this.m_resourceGuid, this.m_bIsLoaded);
  }
  
  /// <summary>
  /// Only looks columns up by name, so a column missing from the restored or cloned schema leaves
  /// its field null and the matching accessor fails.
  /// </summary>
  internal void InitVars() {
   this.column_id = base.Columns["_id"];
   this.column_ResourceGuid = base.Columns["_ResourceGuid"];
   this.column_SoftwareComponentGuid = base.Columns["_SoftwareComponentGuid"];
   this.columnLicenseSerialNumber = base.Columns["LicenseSerialNumber"];
   this.columnInstallFlag = base.Columns["InstallFlag"];
   this.columnInstallDate = base.Columns["InstallDate"];
   this.columnUserGuid = base.Columns["UserGuid"];
  }
  
  private void InitClass() {
   // Columns are added in the order that the ItemArray in AddInstalledSoftwareEntry expects;
   // adding, removing or reordering one here means changing that array too.
   this.column_id = new DataColumn("_id", typeof(long), null, MappingType.Element);
   base.Columns.Add(this.column_id);
   this.column_ResourceGuid = new DataColumn("_ResourceGuid", typeof(System.Guid), null, MappingType.Element);  
   base.Columns.Add(this.column_ResourceGuid);
   this.column_SoftwareComponentGuid = new DataColumn("_SoftwareComponentGuid", typeof(System.Guid), null, MappingType.Element);
   base.Columns.Add(this.column_SoftwareComponentGuid);
   this.columnLicenseSerialNumber = new DataColumn("LicenseSerialNumber", typeof(string), null, MappingType.Element);
   base.Columns.Add(this.columnLicenseSerialNumber);
   this.columnInstallFlag = new DataColumn("InstallFlag", typeof(long), null, MappingType.Element);
   base.Columns.Add(this.columnInstallFlag);
   this.columnInstallDate = new DataColumn("InstallDate", typeof(System.DateTime), null, MappingType.Element);
   base.Columns.Add(this.columnInstallDate);
   this.columnUserGuid = new DataColumn("UserGuid", typeof(System.Guid), null, MappingType.Element);
   base.Columns.Add(this.columnUserGuid);
   // _id is generated, required and read-only, so callers never supply it. _ResourceGuid must
   // never hold DBNull, which is why new rows get Guid.Empty.
   this.column_id.AutoIncrement = true;
   this.column_id.AllowDBNull = false;
   this.column_id.ReadOnly = true;
   this.column_ResourceGuid.AllowDBNull = false;
  }
  
  /// <summary>
  /// Returns a detached row that is not in the table until it is passed to
  /// AddInstalledSoftwareEntry.
  /// </summary>
  public InstalledSoftwareRow NewFileDetails() {
   return ((InstalledSoftwareRow)(this.NewRow()));
  }
  
  protected override DataRow NewRowFromBuilder(DataRowBuilder builder) {
   return new InstalledSoftwareRow(builder);
  }
  
  protected override System.Type GetRowType() {
   return typeof(InstalledSoftwareRow);
  }
  
  /// <summary>
  /// Base handling runs first, then the typed event fires only when it has subscribers; the other
  /// three overrides follow the same order.
  /// </summary>
  protected override void OnRowChanged(DataRowChangeEventArgs e) {
   base.OnRowChanged(e);
   if ((this.InstalledSoftwareRowChanged != null)) {
    this.InstalledSoftwareRowChanged(this, new InstalledSoftwareRowChangeEvent(((InstalledSoftwareRow)(e.Row)), e.Action));
   }
  }
  
  protected override void OnRowChanging(DataRowChangeEventArgs e) {
   base.OnRowChanging(e);
   if ((this.InstalledSoftwareRowChanging != null)) {
    this.InstalledSoftwareRowChanging(this, new InstalledSoftwareRowChangeEvent(((InstalledSoftwareRow)(e.Row)), e.Action));
   }
  }
  
  protected override void OnRowDeleted(DataRowChangeEventArgs e) {
   base.OnRowDeleted(e);
   if ((this.InstalledSoftwareRowDeleted != null)) {
    this.InstalledSoftwareRowDeleted(this, new InstalledSoftwareRowChangeEvent(((InstalledSoftwareRow)(e.Row)), e.Action));
   }
  }
  
  protected override void OnRowDeleting(DataRowChangeEventArgs e) {
   base.OnRowDeleting(e);
   if ((this.InstalledSoftwareRowDeleting != null)) {
    this.InstalledSoftwareRowDeleting(this, new InstalledSoftwareRowChangeEvent(((InstalledSoftwareRow)(e.Row)), e.Action));
   }
  }
  
  /// <summary>
  /// Rows.Remove drops the row at once rather than marking it Deleted, so it leaves no pending
  /// deletion in the table.
  /// </summary>
  public void RemoveInstalledSoftwareRow(InstalledSoftwareRow row) {
   this.Rows.Remove(row);
  }
 }
  
 [System.Diagnostics.DebuggerStepThrough()]
 public class InstalledSoftwareRow : DataRow {
  
  private InstalledSoftwareDataTable tableInstalledSoftware;
  
  /// <summary>
  /// Caches the owning table so the properties can reach its column fields. If the new row has a
  /// proposed version whose _ResourceGuid is still null, it is filled with Guid.Empty so the
  /// column's non-null rule holds.
  /// </summary>
  internal InstalledSoftwareRow(DataRowBuilder rb) : 
   base(rb) {
   this.tableInstalledSoftware = ((InstalledSoftwareDataTable)(this.Table));
   if (this.HasVersion(DataRowVersion.Proposed) && this.IsNull(this.tableInstalledSoftware._ResourceGuidColumn)) {
    this[this.tableInstalledSoftware._ResourceGuidColumn.ColumnName] = System.Guid.Empty;
   }
  }
  
  [CLSCompliant(false)]
  public long _id {
   get {
    return ((long)(this[this.tableInstalledSoftware._idColumn]));
   }
   set {
    this[this.tableInstalledSoftware._idColumn] = value;
   }
  }
  
  [CLSCompliant(false)]
  public System.Guid _ResourceGuid {
   get {
    return ((System.Guid)(this[this.tableInstalledSoftware._ResourceGuidColumn]));
   }
   set {
    this[this.tableInstalledSoftware._ResourceGuidColumn] = value;
   }
  }
  
  /// <summary>
  /// _SoftwareComponentGuid, InstallFlag and UserGuid cast straight from the column, so reading one
  /// that holds DBNull throws InvalidCastException without the StrongTypingException wrapper.
  /// </summary>
  [CLSCompliant(false)]
  public System.Guid _SoftwareComponentGuid {
   get {
    return ((System.Guid)(this[this.tableInstalledSoftware._SoftwareComponentGuidColumn]));
   }
   set {
    this[this.tableInstalledSoftware._SoftwareComponentGuidColumn] = value;
   }
  }
  
  /// <summary>
  /// DBNull reads back as string.Empty, so callers cannot tell an empty serial number from a
  /// missing one.
  /// </summary>
  public string LicenseSerialNumber {
   get {
    try {
     if ((this.IsNull(this.tableInstalledSoftware.LicenseSerialNumberNameColumn) != true)) {
      return ((string)(this[this.tableInstalledSoftware.LicenseSerialNumberNameColumn]));
     }
     else {
      return string.Empty;
     }
    }
    catch (System.InvalidCastException e) {
     throw new StrongTypingException("Cannot get value because it is DBNull.", e);
    }
   }
   set {
    this[this.tableInstalledSoftware.LicenseSerialNumberNameColumn] = value;
   }
  }
  
  [CLSCompliant(false)]
  public long InstallFlag {
   get {
    return ((long)(this[this.tableInstalledSoftware.InstallFlagColumn]));
   }
   set {
    this[this.tableInstalledSoftware.InstallFlagColumn] = value;
   }
  }
  
  /// <summary>
  /// Unlike LicenseSerialNumber, a DBNull date is not replaced with a default: the cast fails and
  /// is rethrown as StrongTypingException.
  /// </summary>
  public System.DateTime InstallDate {
   get {
    try {
     return ((System.DateTime)(this[this.tableInstalledSoftware.InstallDateColumn]));
    }
    catch (System.InvalidCastException e) {
     throw new StrongTypingException("Cannot get value because it is DBNull.", e);
    }
   }
   set {
    this[this.tableInstalledSoftware.InstallDateColumn] = value;
   }
  }
  
  [CLSCompliant(false)]
  public System.Guid UserGuid {
   get {
    return ((System.Guid)(this[this.tableInstalledSoftware.UserGuidColumn]));
   }
   set {
    this[this.tableInstalledSoftware.UserGuidColumn] = value;
   }
  }
 }
  
 [System.Diagnostics.DebuggerStepThrough()]
 public class InstalledSoftwareRowChangeEvent : EventArgs {
  
  private InstalledSoftwareRow eventRow;
  
  private DataRowAction eventAction;
  
  public InstalledSoftwareRowChangeEvent(InstalledSoftwareRow row, DataRowAction action) {
   this.eventRow = row;
   this.eventAction = action;
  }
  
  public InstalledSoftwareRow Row {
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
