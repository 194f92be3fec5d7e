/*
 * Defines a typed ADO.NET table and row for software execution records attached to a resource,
 * plus typed change-event arguments. SoftwareExecutionDataClass builds a
 * SoftwareExecutionDataTable and loads it for one resource Guid. The table creates four columns in
 * InitClass and caches them in fields. Clone and deserialization rebind those fields by name
 * through InitVars, and CreateInstance carries the base-class Guids and load flag into new copies.
 * Rows reach their values through the owning table's cached columns, and the table re-raises
 * DataTable row events as typed SoftwareExecutionRowChangeEvent events.
 */
#region

using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using Brareza.Resource;

#endregion

namespace Brareza.SoftwareManagement.DataClasses
{
    /// <summary>
    /// Holds a WindowsOperatingSystemRow and its DataRowAction in readonly fields, so both are
    /// fixed at construction.
    /// </summary>
    [DebuggerStepThrough]
    public class WindowsOperatingSystemRowChangeEvent : EventArgs
    {
        private readonly WindowsOperatingSystemRow eventRow;
        private readonly DataRowAction eventAction;

        public WindowsOperatingSystemRowChangeEvent(WindowsOperatingSystemRow row, DataRowAction action)
        {
            eventRow = row;
            eventAction = action;
        }

        public WindowsOperatingSystemRow Row
        {
            get { return eventRow; }
        }

        public DataRowAction Action
        {
            get { return eventAction; }
        }
    }

    #region SoftwareExecution DataClass

    /// <summary>
    /// The Guid attribute gives this data class a fixed GUID identity.
    /// </summary>
    [Guid("EA478936-3914-4efe-B641-4EEC75BB7D8F")]
    public class SoftwareExecutionDataClass : ResourceDataClass
    {
        /// <summary>
        /// Each call builds a fresh table and fills it through Load for the given resource, so
        /// nothing is cached between calls.
        /// </summary>
        public override IResourceDataTable GetResourceTable(Guid resourceGuid)
        {
            SoftwareExecutionDataTable table = new SoftwareExecutionDataTable(this);
            table.Load(resourceGuid);
            return table;
        }
    }


    /// <summary>
    /// Represents the strongly named DataTable class.
    /// </summary>
    [Serializable()]
    [DebuggerStepThrough()]
    public class SoftwareExecutionDataTable : ResourceDataTable, IEnumerable
    {
        /// <summary>
        /// These cached columns must belong to this table instance; InitClass creates them and
        /// InitVars rebinds them after cloning or deserialization.
        /// </summary>
        private DataColumn column_id;
        private DataColumn column_ResourceGuid;
        private DataColumn column_FileResourceGuid;
        private DataColumn columnMeteringDetail;

        public SoftwareExecutionDataTable(ResourceDataClass dataClass)
            : base(dataClass)
        {
            InitClass();
        }

        /// <summary>
        /// Used by CreateInstance so a copy keeps the data class Guid, table name, resource Guid
        /// and loaded flag.
        /// </summary>
        protected SoftwareExecutionDataTable(Guid resourceDataClassGuid, string tableName, Guid resourceGuid, bool isLoaded)
            : base(resourceDataClassGuid, tableName, resourceGuid, isLoaded)
        {
            InitClass();
        }

        /// <summary>
        /// Deserialization restores the columns in the base constructor and rebinds them through
        /// InitVars, so serialized and freshly built tables share one schema.
        /// </summary>
        protected SoftwareExecutionDataTable(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            InitVars();
        }

        /// <summary>
        /// Browsable(false) hides Count from designer property grids.
        /// </summary>
        [Browsable(false)]
        public int Count
        {
            get { return Rows.Count; }
        }

        internal DataColumn _idColumn
        {
            get { return column_id; }
        }

        internal DataColumn _ResourceGuidColumn
        {
            get { return column_ResourceGuid; }
        }

        internal DataColumn _FileResourceGuidColumn
        {
            get { return column_FileResourceGuid; }
        }

        internal DataColumn MeteringDetailColumn
        {
            get { return columnMeteringDetail; }
        }

        /// <summary>
        /// Casts Rows[index], so the valid index range is that of Rows.
        /// </summary>
        public SoftwareExecutionRow this[int index]
        {
            get { return (SoftwareExecutionRow)Rows[index]; }
        }

        /// <summary>
        /// These four events are raised by the OnRow overrides below after base handling, and only
        /// when they have subscribers.
        /// </summary>
        public event SoftwareExecutionRowChangeEventHandler SoftwareExecutionRowChanged;

        public event SoftwareExecutionRowChangeEventHandler SoftwareExecutionRowChanging;

        public event SoftwareExecutionRowChangeEventHandler SoftwareExecutionRowDeleted;

        public event SoftwareExecutionRowChangeEventHandler SoftwareExecutionRowDeleting;

        public void AddSoftwareExecutionEntry(SoftwareExecutionRow row)
        {
            Rows.Add(row);
        }

        /// <summary>
        /// Values follow the column order set in InitClass. The null for _id leaves that column to
        /// AutoIncrement. _ResourceGuid gets Guid.Empty because that column disallows DBNull.
        /// </summary>
        public SoftwareExecutionRow AddSoftwareExecutionEntry(Guid gFileResourceGuid, string sMeteringDetail)
        {
            SoftwareExecutionRow rowSoftwareExecution = (SoftwareExecutionRow)NewRow();
            rowSoftwareExecution.ItemArray = new object[]
                    {
                              null, //_id - autoincrement
                              Guid.Empty,
                              gFileResourceGuid,
                              sMeteringDetail
                    };
            Rows.Add(rowSoftwareExecution);
            return rowSoftwareExecution;
        }

        public IEnumerator GetEnumerator()
        {
            return Rows.GetEnumerator();
        }

        /// <summary>
        /// base.Clone copies the schema into a table from CreateInstance; InitVars then rebinds the
        /// cached fields to the clone's own columns so its typed accessors do not read another
        /// table's columns.
        /// </summary>
        public override DataTable Clone()
        {
            SoftwareExecutionDataTable cln = (SoftwareExecutionDataTable)base.Clone();
            cln.InitVars();
            return cln;
        }

        protected override DataTable CreateInstance()
        {
            return new SoftwareExecutionDataTable(m_resourceDataClassGuid, TableName, m_resourceGuid, m_bIsLoaded);
        }

        internal void InitVars()
        {
            // Lookups go by column name, so these strings must stay equal to the names given in
            // InitClass.
            column_id = Columns["_id"];
            column_ResourceGuid = Columns["_ResourceGuid"];
            column_FileResourceGuid = Columns["_FileResourceGuid"];
            columnMeteringDetail = Columns["MeteringDetail"];
        }

        private void InitClass()
        {
            // The order of these Add calls fixes the ItemArray positions used in
            // AddSoftwareExecutionEntry.
            column_id = new DataColumn("_id", typeof(Int64), null, MappingType.Element);
            Columns.Add(column_id);
            column_ResourceGuid = new DataColumn("_ResourceGuid", typeof(Guid), null, MappingType.Element);
            Columns.Add(column_ResourceGuid);
            column_FileResourceGuid = new DataColumn("_FileResourceGuid", typeof(Guid), null, MappingType.Element);
            Columns.Add(column_FileResourceGuid);
            columnMeteringDetail = new DataColumn("MeteringDetail", typeof(string), null, MappingType.Element);
            Columns.Add(columnMeteringDetail);

            // _id is generated, non-null and read-only once in the table; _ResourceGuid is the
            // only other column that rejects DBNull.
            column_id.AutoIncrement = true;
            column_id.AllowDBNull = false;
            column_id.ReadOnly = true;

            column_ResourceGuid.AllowDBNull = false;
        }

        /// <summary>
        /// Returns a detached row, which joins the table only after AddSoftwareExecutionEntry(row).
        /// </summary>
        public SoftwareExecutionRow NewSoftwareExecution()
        {
            return (SoftwareExecutionRow)NewRow();
        }

        /// <summary>
        /// Makes NewRow produce a SoftwareExecutionRow, which the casts in NewSoftwareExecution,
        /// the indexer and the event overrides depend on.
        /// </summary>
        protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
        {
            return new SoftwareExecutionRow(builder);
        }

        protected override Type GetRowType()
        {
            return typeof(SoftwareExecutionRow);
        }

        /// <summary>
        /// Base handling runs first, then the typed event gets e.Row cast to SoftwareExecutionRow.
        /// </summary>
        protected override void OnRowChanged(DataRowChangeEventArgs e)
        {
            base.OnRowChanged(e);
            if (SoftwareExecutionRowChanged != null)
            {
                SoftwareExecutionRowChanged(this, new SoftwareExecutionRowChangeEvent(((SoftwareExecutionRow)(e.Row)), e.Action));
            }
        }

        protected override void OnRowChanging(DataRowChangeEventArgs e)
        {
            base.OnRowChanging(e);
            if (SoftwareExecutionRowChanging != null)
            {
                SoftwareExecutionRowChanging(this, new SoftwareExecutionRowChangeEvent(((SoftwareExecutionRow)(e.Row)), e.Action));
            }
        }

        protected override void OnRowDeleted(DataRowChangeEventArgs e)
        {
            base.OnRowDeleted(e);
            if (SoftwareExecutionRowDeleted != null)
            {
                SoftwareExecutionRowDeleted(this, new SoftwareExecutionRowChangeEvent(((SoftwareExecutionRow)(e.Row)), e.Action));
            }
        }

        protected override void OnRowDeleting(DataRowChangeEventArgs e)
        {
            base.OnRowDeleting(e);
            if (SoftwareExecutionRowDeleting != null)
            {
                SoftwareExecutionRowDeleting(this, new SoftwareExecutionRowChangeEvent(((SoftwareExecutionRow)(e.Row)), e.Action));
            }
        }

        /// <summary>
        /// Rows.Remove takes the row out of the collection outright rather than leaving it in a
        /// Deleted state.
        /// </summary>
        public void RemoveSoftwareExecutionRow(SoftwareExecutionRow row)
        {
            Rows.Remove(row);
        }
    }

    /// <summary>
    /// Represents strongly named DataRow class. 
    /// </summary>
    [DebuggerStepThrough()]
    public class SoftwareExecutionRow : DataRow
    {
        private SoftwareExecutionDataTable tableSoftwareExecution;

        /// <summary>
        /// Caches the owning table for the property accessors. A row with a proposed version and a
        /// null _ResourceGuid is given Guid.Empty to respect that column's non-null rule.
        /// </summary>
        internal SoftwareExecutionRow(DataRowBuilder rb)
            : base(rb)
        {
            tableSoftwareExecution = (SoftwareExecutionDataTable)Table;
            if (this.HasVersion(DataRowVersion.Proposed) && this.IsNull(tableSoftwareExecution._ResourceGuidColumn))
                this[tableSoftwareExecution._ResourceGuidColumn.ColumnName] = Guid.Empty;
        }

        /// <summary>
        /// These getters cast the stored value directly, so reading a DBNull value, for example an
        /// unset _FileResourceGuid, throws InvalidCastException.
        /// </summary>
        [CLSCompliant(false)]
        public Int64 _id
        {
            get { return ((Int64)(this[tableSoftwareExecution._idColumn])); }
            set { this[tableSoftwareExecution._idColumn] = value; }
        }

        [CLSCompliant(false)]
        public Guid _ResourceGuid
        {
            get { return ((Guid)(this[tableSoftwareExecution._ResourceGuidColumn])); }
            set { this[tableSoftwareExecution._ResourceGuidColumn] = value; }
        }

        [CLSCompliant(false)]
        public Guid _FileResourceGuid
        {
            get { return ((Guid)(this[tableSoftwareExecution._FileResourceGuidColumn])); }
            set { this[tableSoftwareExecution._FileResourceGuidColumn] = value; }
        }

        /// <summary>
        /// DBNull reads as an empty string; only a non-string stored value reaches the cast
        /// failure, which is rethrown as StrongTypingException.
        /// </summary>
        public string MeteringDetail
        {
            get
            {
                try
                {
                    if (!IsNull(tableSoftwareExecution.MeteringDetailColumn))
                    {
                        return (string)this[tableSoftwareExecution.MeteringDetailColumn];
                    }
                    else
                    {
                        return string.Empty;
                    }
                }
                catch (InvalidCastException e)
                {
                    throw new StrongTypingException("Cannot get value because it is DBNull.", e);
                }
            }
            set { this[tableSoftwareExecution.MeteringDetailColumn] = value; }
        }
    }

    /// <summary>
    /// Event arguments for the table's four typed SoftwareExecutionRow events, pairing the row with
    /// its DataRowAction.
    /// </summary>
    [DebuggerStepThrough()]
    public class SoftwareExecutionRowChangeEvent : EventArgs
    {
        private SoftwareExecutionRow eventRow;
        private DataRowAction eventAction;

        public SoftwareExecutionRowChangeEvent(SoftwareExecutionRow row, DataRowAction action)
        {
            eventRow = row;
            eventAction = action;
        }

        public SoftwareExecutionRow Row
        {
            get { return eventRow; }
        }

        public DataRowAction Action
        {
            get { return eventAction; }
        }
    }
    #endregion
}
