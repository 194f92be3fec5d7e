/*
 * Defines typed ADO.NET tables and rows for resource data classes: file details for one resource
 * (size, extension, protected flag), a list of installed files, and error code rows, plus data
 * class types whose GetResourceTable builds the matching table for a resource guid and loads it.
 * The two file tables build their columns in InitClass when created, or rebind their column fields
 * by name in InitVars after cloning or deserialization. They produce their typed row class through
 * NewRowFromBuilder, so NewRow, the Add helpers and loading all yield typed rows. Row properties
 * read and write through column fields cached on the owning table, so those fields must be bound
 * before any row accessor runs. Row change and delete notifications from the base DataTable are
 * re-raised as typed events that carry the typed row and its action.
 */
namespace Brareza.SoftwareManagement.DataClasses
{
    using System;
    using System.Collections;
    using System.ComponentModel;
    using System.Data;
    using System.Runtime.Serialization;
    using System.Xml.Serialization;
    using System.Diagnostics;    
	using System.Runtime;       
    using Brareza.Resource;    
    using Brareza.SoftwareManagement.DataClasses;      
             


    /// <summary>
    /// Typed row over an ErrorCodeDetailsDataTable. Every property reads or writes a column taken
    /// from that table, so the row only works when that table's row builder creates it.
    /// </summary>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class ErrorCodeRow : System.Data.DataRow
    {
        
        /// <summary>
        /// Owning table, cached once in the constructor. Its column properties are the keys for
        /// every accessor below.
        /// </summary>
        private ErrorCodeDetailsDataTable tableErrorCode;

        internal ErrorCodeRow(System.Data.DataRowBuilder rb) : 
                base(rb)
        {
            // The cast requires the builder to belong to an ErrorCodeDetailsDataTable; a row built
            // for any other table type fails here with InvalidCastException.
            this.tableErrorCode = ((ErrorCodeDetailsDataTable)(this.Table));
            // A freshly built row that holds a proposed version, as a row from NewRow does, gets
            // Guid.Empty in place of a null _ResourceGuid. The _ResourceGuid getter casts without
            // a null check, so it then returns Guid.Empty instead of throwing.
            if (this.HasVersion(DataRowVersion.Proposed) && this.IsNull(this.tableErrorCode._ResourceGuidColumn))
                this[this.tableErrorCode._ResourceGuidColumn.ColumnName] = System.Guid.Empty;
        }
        
        [System.CLSCompliant(false)]
        public long _id
        {
            get
            {
                // Cast with no null check or catch: a DBNull value here reaches the caller as
                // InvalidCastException.
                return ((long)(this[this.tableErrorCode._idColumn]));
            }
            set
            {
                this[this.tableErrorCode._idColumn] = value;
            }
        }
        
        [System.CLSCompliant(false)]
        public System.Guid _ResourceGuid
        {
            get
            {
                // Direct cast. The constructor's Guid.Empty default keeps this from seeing DBNull
                // on new rows unless null is stored later.
                return ((System.Guid)(this[this.tableErrorCode._ResourceGuidColumn]));
            }
            set
            {
                this[this.tableErrorCode._ResourceGuidColumn] = value;
            }
        }
        
        /// <summary>
        /// A null code is read back as string.Empty, so callers cannot tell a missing code from an
        /// empty one.
        /// </summary>
        public string ErrorCode
        {
            get
            {
                try
                {
                    if (this.IsNull(this.tableErrorCode.ErrorCodeColumn))
                    {
                        return string.Empty;
                    }
                    else
                    {
                        return ((string)(this[this.tableErrorCode.ErrorCodeColumn]));
                    }
                }
                catch (System.InvalidCastException e)
                {
                    // A failed cast is rethrown as StrongTypingException, with the original cast
                    // error kept as the inner exception.
                    throw new System.Data.StrongTypingException("Cannot get value because it is DBNull.", e);
                }
            }
            set
            {
                this[this.tableErrorCode.ErrorCodeColumn] = value;
            }
        }
        
        /// <summary>
        /// Same null handling as ErrorCode: a null description reads as string.Empty.
        /// </summary>
        public string ErrorDescription
        {
            get
            {
                try
                {
                    if (this.IsNull(this.tableErrorCode.ErrorDescriptionColumn))
                    {
                        return string.Empty;
                    }
                    else
                    {
                        return ((string)(this[this.tableErrorCode.ErrorDescriptionColumn]));
                    }
                }
                catch (System.InvalidCastException e)
                {
                    throw new System.Data.StrongTypingException("Cannot get value because it is DBNull.", e);
                }
            }
            set
            {
                this[this.tableErrorCode.ErrorDescriptionColumn] = value;
            }
        }
        
        [System.CLSCompliant(false)]
        public System.Guid SIFTypeGuid
        {
            get
            {
                // Like _ResourceGuid, this casts without a null check, but no constructor default
                // covers it, so a row that never had it set throws InvalidCastException here.
                return ((System.Guid)(this[this.tableErrorCode.SIFTypeGuidColumn]));
            }
            set
            {
                this[this.tableErrorCode.SIFTypeGuidColumn] = value;
            }
        }
        
        /// <summary>
        /// Locale text for the row; a null value reads back as string.Empty.
        /// </summary>
        public string Locale
        {
            get
            {
                try
                {
                    if (this.IsNull(this.tableErrorCode.LocaleColumn))
                    {
                        return string.Empty;
                    }
                    else
                    {
                        return ((string)(this[this.tableErrorCode.LocaleColumn]));
                    }
                }
                catch (System.InvalidCastException e)
                {
                    throw new System.Data.StrongTypingException("Cannot get value because it is DBNull.", e);
                }
            }
            set
            {
                this[this.tableErrorCode.LocaleColumn] = value;
            }
        }
    }
    
    /// <summary>
    ///Row event argument class
    ///</summary>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class ErrorCodeRowChangeEvent : System.EventArgs
    {
        
        /// <summary>
        /// Row and action are fixed when the event is created and exposed read-only to handlers.
        /// </summary>
        private ErrorCodeRow eventRow;

        private System.Data.DataRowAction eventAction;

        public ErrorCodeRowChangeEvent(ErrorCodeRow row, System.Data.DataRowAction action)
        {
            this.eventRow = row;
            this.eventAction = action;
        }
        
        public ErrorCodeRow Row
        {
            get
            {
                return this.eventRow;
            }
        }
        
        public System.Data.DataRowAction Action
        {
            get
            {
                return this.eventAction;
            }
        }
    }
}

namespace Brareza.SoftwareManagement.DataClasses
{
    using System;
    using System.Runtime.InteropServices;
    using Brareza.Resource;
    using Brareza.NS.Logging;
    using Brareza.NS.DataAccessLayer;
    /// <summary>
    /// Data class used to store file details
    /// </summary>
    [GuidAttribute("61CEFD9A-025F-4bda-A457-CFC9AD353E58")]
    public class FileDetailsDataClass : ResourceDataClass
    {
        /// <summary>
        /// Builds a FileDetailsDataTable bound to this data class, calls Load with resourceGuid on
        /// it, and returns the filled table through the IResourceDataTable interface.
        /// </summary>
        public override IResourceDataTable GetResourceTable(Guid resourceGuid)
        {
            FileDetailsDataTable FileDetails = new FileDetailsDataTable(this);
            FileDetails.Load(resourceGuid);
            return FileDetails;
        }

        /// <summary>
        /// Runs one stored procedure before the base save, and only when the database has it. The
        /// existence check and the call share one try block, so a failure in either is written to
        /// the event log and swallowed. base.OnSave runs afterwards in every case, for new and
        /// existing items alike.
        /// </summary>
        protected override void OnSave(bool bExistingItem)
        {
            try
            {
                // The query yields 1 when sys.procedures holds a procedure with that exact name
                // and no row otherwise. Only a non-zero result leads to the procedure call, so a
                // database without it skips the step instead of failing on a missing object.
                if (DatabaseAbilities.ExecuteScalarInt("SELECT top 1 1 FROM sys.procedures WHERE name = 'spSWMgmtUpdateInvFileDetailsDataclass'", 0) != 0)// Checking for object existance
                    DataAccessLayer<SoftwareManagementFrameworkDAL>.Instance.spSWMgmtUpdateInvFileDetailsDataclass();
            }
            catch (Exception ex)
            {
                // Logged and not rethrown, so a failed update does not stop the data class save
                // that follows.
                EventLog.ReportException("Failed to update the Inv File Details Column type", ex);
            }
            // Sits outside the try/catch, so the save goes ahead whether or not the procedure ran
            // or threw.
            base.OnSave(bExistingItem);
        }


    }

}

namespace Brareza.SoftwareManagement.DataClasses
{
    using System;
    using System.Collections;
    using System.ComponentModel;
    using System.Data;
    using System.Runtime.Serialization;
    using System.Xml.Serialization;
    using System.Diagnostics;
    using Brareza.Resource;  
    
    
    /// <summary>
    /// Typed table of file details for one resource, with columns _id, _ResourceGuid, FileSize,
    /// FileExtention and Protected in that order. Rows are FileDetailsRow and changes are re-raised
    /// as typed events. The resource data class guid, resource guid and load flag given to the
    /// constructors are kept by the ResourceDataTable base and passed on again by CreateInstance.
    /// </summary>
    [SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class FileDetailsDataTable : ResourceDataTable, System.Collections.IEnumerable
    {        
        /// <summary>
        /// Column references that FileDetailsRow accessors use as keys. InitClass sets them on
        /// creation and InitVars after clone or deserialization; they stay null until one of these
        /// runs.
        /// </summary>
        private DataColumn column_id;

        private DataColumn column_ResourceGuid;

        private DataColumn columnFileSize;

        private DataColumn columnFileExtention;

        private DataColumn columnProtected;
        /// <summary>
        /// Each typed event fires after the matching base DataTable handler and only while at least
        /// one handler is attached.
        /// </summary>
        public event FileDetailsRowChangeEventHandler FileDetailsRowChanged;

        public event FileDetailsRowChangeEventHandler FileDetailsRowChanging;

        public event FileDetailsRowChangeEventHandler FileDetailsRowDeleted;

        public event FileDetailsRowChangeEventHandler FileDetailsRowDeleting;

        /// <summary>
        /// Public constructor for a table tied to a data class. InitClass builds all five columns
        /// here, so the table is ready for Load, NewRow or the Add helpers once constructed.
        /// </summary>
        public FileDetailsDataTable(ResourceDataClass dataClass) : 
                base(dataClass)
        {
            this.InitClass();
        }

        /// <summary>
        /// Used by CreateInstance to make an empty table with the same data class guid, table name,
        /// resource guid and load flag. It builds its own columns through InitClass.
        /// </summary>
        protected FileDetailsDataTable(System.Guid resourceDataClassGuid, string tableName, System.Guid resourceGuid, bool isLoaded) : 
                base(resourceDataClassGuid, tableName, resourceGuid, isLoaded)
        {
            this.InitClass();
        }

        /// <summary>
        /// The deserialization constructor runs InitVars to bind the column fields to the restored
        /// columns; the other constructors run InitClass.
        /// </summary>
        protected FileDetailsDataTable(SerializationInfo info, StreamingContext context) : 
                base(info, context)
        {
            this.InitVars();
        }
        
        /// <summary>
        /// Counts every entry in Rows, including rows marked Deleted but not yet accepted; an empty
        /// table gives 0.
        /// </summary>
        [Browsable(false)]
        public int Count
        {
            get
            {
                return this.Rows.Count;
            }
        }
        
        /// <summary>
        /// These internal accessors are the only way FileDetailsRow reaches its columns; each
        /// returns the field InitClass or InitVars last set.
        /// </summary>
        internal DataColumn _idColumn
        {
            get
            {
                return this.column_id;
            }
        }
        
        internal DataColumn _ResourceGuidColumn
        {
            get
            {
                return this.column_ResourceGuid;
            }
        }
        
        internal DataColumn FileSizeColumn
        {
            get
            {
                return this.columnFileSize;
            }
        }
        
        internal DataColumn FileExtentionColumn
        {
            get
            {
                return this.columnFileExtention;
            }
        }
        
        internal DataColumn ProtectedColumn
        {
            get
            {
                return this.columnProtected;
            }
        }
        
        /// <summary>
        /// Positional access over Rows cast to FileDetailsRow. The index must lie in 0..Count-1,
        /// otherwise the underlying collection throws.
        /// </summary>
        public FileDetailsRow this[int index]
        {
            get
            {
                return ((FileDetailsRow)(this.Rows[index]));
            }
        }

        /// <summary>
        /// Attaches a row made by NewFileDetails. DataRowCollection.Add rejects a row that already
        /// belongs to this or another table.
        /// </summary>
        public void AddFileDetails(FileDetailsRow row)
        {
            this.Rows.Add(row);
        }
        
        /// <summary>
        /// Creates, fills and attaches a row in one call and returns it already in the table.
        /// </summary>
        public FileDetailsRow AddFileDetails(int FileSize, string FileExtention, bool IsProtected)
        {
            FileDetailsRow rowFileDetails = ((FileDetailsRow)(this.NewRow()));
            // Positions follow InitClass's column order, so reordering or inserting columns there
            // shifts every value here. The null means no value, so _id takes its auto-increment
            // value: in a fresh table with the default seed 0 and step 1, the first three calls
            // give _id 0, 1 and 2. Guid.Empty meets the non-null rule on _ResourceGuid.
            rowFileDetails.ItemArray = new object[] {
                    null,
                    System.Guid.Empty,
                    FileSize,
                    FileExtention,
                    IsProtected};
            // Rows.Add raises RowChanging and RowChanged with action Add, so
            // FileDetailsRowChanging and FileDetailsRowChanged handlers see the new row.
            this.Rows.Add(rowFileDetails);
            return rowFileDetails;
        }
                
        /// <summary>
        /// Enumerates Rows directly. Items are FileDetailsRow instances typed as object, and rows
        /// marked Deleted but not yet accepted are included.
        /// </summary>
        public System.Collections.IEnumerator GetEnumerator()
        {
            return this.Rows.GetEnumerator();
        }
        
        /// <summary>
        /// base.Clone copies the schema into a new table obtained from CreateInstance. InitVars
        /// then binds the clone's column fields by name to the clone's own columns, so its rows use
        /// its columns and not the source table's.
        /// </summary>
        public override DataTable Clone()
        {
            FileDetailsDataTable cln = ((FileDetailsDataTable)(base.Clone()));
            cln.InitVars();
            return cln;
        }
        
        /// <summary>
        /// DataTable calls this when it needs an empty table of the same type, as Clone does.
        /// Passing the base fields keeps the copy tied to the same data class, resource and load
        /// state.
        /// </summary>
        protected override DataTable CreateInstance()
        {
            return new FileDetailsDataTable(this.m_resourceDataClassGuid, this.TableName, this.m_resourceGuid, this.m_bIsLoaded);
        }
        
        /// <summary>
        /// Looks each column up by the name InitClass gives it. A name missing from Columns leaves
        /// its field null, and any row accessor that uses that field then fails.
        /// </summary>
        internal void InitVars()
        {
            this.column_id = base.Columns["_id"];
            this.column_ResourceGuid = base.Columns["_ResourceGuid"];
            this.columnFileSize = base.Columns["FileSize"];
            this.columnFileExtention = base.Columns["FileExtention"];
            this.columnProtected = base.Columns["Protected"];
        }
        
        /// <summary>
        /// Creates the five columns in the order the ItemArray in AddFileDetails expects and adds
        /// each to the table.
        /// </summary>
        private void InitClass()
        {
            this.column_id = new DataColumn("_id", typeof(long), null, System.Data.MappingType.Element);
            base.Columns.Add(this.column_id);
            this.column_ResourceGuid = new DataColumn("_ResourceGuid", typeof(System.Guid), null, System.Data.MappingType.Element);
            base.Columns.Add(this.column_ResourceGuid);
            this.columnFileSize = new DataColumn("FileSize", typeof(long), null, System.Data.MappingType.Element);
            base.Columns.Add(this.columnFileSize);
            this.columnFileExtention = new DataColumn("FileExtention", typeof(string), null, System.Data.MappingType.Element);
            base.Columns.Add(this.columnFileExtention);
            this.columnProtected = new DataColumn("Protected", typeof(bool), null, System.Data.MappingType.Element);
            base.Columns.Add(this.columnProtected);
            
            // _id is generated, may not be null and is read-only, and _ResourceGuid may not be
            // null. This is why the row constructor and AddFileDetails put Guid.Empty into
            // _ResourceGuid when none is given.
            this.column_id.AutoIncrement = true;
            this.column_id.AllowDBNull = false;
            this.column_id.ReadOnly = true;
            this.column_ResourceGuid.AllowDBNull = false;
        }

        /// <summary>
        /// Returns a detached typed row whose constructor has already set _ResourceGuid to
        /// Guid.Empty. It joins the table only when passed to AddFileDetails(FileDetailsRow).
        /// </summary>
        public FileDetailsRow NewFileDetails()
        {
            return ((FileDetailsRow)(this.NewRow()));
        }

        /// <summary>
        /// DataTable calls this for every row it creates, so NewRow, loading and cloning all
        /// produce FileDetailsRow instances.
        /// </summary>
        protected override System.Data.DataRow NewRowFromBuilder(System.Data.DataRowBuilder builder)
        {
            return new FileDetailsRow(builder);
        }
        
        /// <summary>
        /// Reports FileDetailsRow as the row type DataTable uses when it creates typed row arrays.
        /// </summary>
        protected override System.Type GetRowType()
        {
            return typeof(FileDetailsRow);
        }

        /// <summary>
        /// The base handler runs first. The typed event then receives the same row cast to
        /// FileDetailsRow, with the same action.
        /// </summary>
        protected override void OnRowChanged(System.Data.DataRowChangeEventArgs e)
        {
            base.OnRowChanged(e);
            if ((this.FileDetailsRowChanged != null))
            {
                this.FileDetailsRowChanged(this, new FileDetailsRowChangeEvent(((FileDetailsRow)(e.Row)), e.Action));
            }
        }
        
        /// <summary>
        /// Fires before the change is committed, after the base handler, with the row and its
        /// pending action.
        /// </summary>
        protected override void OnRowChanging(System.Data.DataRowChangeEventArgs e)
        {
            base.OnRowChanging(e);
            if ((this.FileDetailsRowChanging != null))
            {
                this.FileDetailsRowChanging(this, new FileDetailsRowChangeEvent(((FileDetailsRow)(e.Row)), e.Action));
            }
        }
        
        /// <summary>
        /// Handlers get the removed row. A deleted row has no current version, so reading its
        /// values through the typed properties throws.
        /// </summary>
        protected override void OnRowDeleted(System.Data.DataRowChangeEventArgs e)
        {
            base.OnRowDeleted(e);
            if ((this.FileDetailsRowDeleted != null))
            {
                this.FileDetailsRowDeleted(this, new FileDetailsRowChangeEvent(((FileDetailsRow)(e.Row)), e.Action));
            }
        }
        
        /// <summary>
        /// Fires before the delete takes effect, so handlers can still read the row's values here.
        /// </summary>
        protected override void OnRowDeleting(System.Data.DataRowChangeEventArgs e)
        {
            base.OnRowDeleting(e);
            if ((this.FileDetailsRowDeleting != null))
            {
                this.FileDetailsRowDeleting(this, new FileDetailsRowChangeEvent(((FileDetailsRow)(e.Row)), e.Action));
            }
        }
        
        /// <summary>
        /// Rows.Remove takes the row out of the collection at once instead of marking it Deleted,
        /// so no deleted-state row stays behind in the table.
        /// </summary>
        public void RemoveFileDetailsRow(FileDetailsRow row)
        {
            this.Rows.Remove(row);
        }

    }
}

namespace Brareza.SoftwareManagement.DataClasses
{
    using System;
    using System.Collections;
    using System.ComponentModel;
    using System.Data;
    using System.Runtime.Serialization;
    using System.Xml.Serialization;
    using System.Diagnostics;
    
    
    /// <summary>
    /// Typed view of one FileDetailsDataTable row. Nullable columns read back as defaults (0,
    /// string.Empty, false) rather than DBNull.
    /// </summary>
    [System.Diagnostics.DebuggerStepThroughAttribute()]    
    public class FileDetailsRow : System.Data.DataRow
    {        
        /// <summary>
        /// Owning table, set once in the constructor and used as the source of every column key
        /// below.
        /// </summary>
        private FileDetailsDataTable tableFileDetails;

        internal FileDetailsRow(System.Data.DataRowBuilder rb) : 
                base(rb)
        {
            // The cast requires a FileDetailsDataTable builder; any other table type fails here.
            this.tableFileDetails = ((FileDetailsDataTable)(this.Table));
            // For a new row holding a proposed version, as one from NewFileDetails does, a null
            // _ResourceGuid becomes Guid.Empty. That satisfies the column's non-null rule from
            // InitClass when the row is later added.
            if (this.HasVersion(DataRowVersion.Proposed) && this.IsNull(this.tableFileDetails._ResourceGuidColumn))
                this[this.tableFileDetails._ResourceGuidColumn.ColumnName] = System.Guid.Empty;
        }
        
        [System.CLSCompliant(false)]
        public long _id
        {
            get
            {
                // _id comes from the table's auto-increment column, which InitClass marks
                // read-only and non-null.
                return ((long)(this[this.tableFileDetails._idColumn]));
            }
            set
            {
                this[this.tableFileDetails._idColumn] = value;
            }
        }
        
        [System.CLSCompliant(false)]
        public System.Guid _ResourceGuid
        {
            get
            {
                // Direct cast. The non-null rule and the constructor default keep DBNull out of
                // this column on added rows.
                return ((System.Guid)(this[this.tableFileDetails._ResourceGuidColumn]));
            }
            set
            {
                this[this.tableFileDetails._ResourceGuidColumn] = value;
            }
        }
        
        /// <summary>
        /// A null size reads as 0, so an unset size and a zero-byte file look the same to callers.
        /// </summary>
        public long FileSize
        {
            get
            {
                try
                {
                    if (this.IsNull(this.tableFileDetails.FileSizeColumn))
                    {
                        return ((long)(0));
                    }
                    else
                    {
                        return ((long)(this[this.tableFileDetails.FileSizeColumn]));
                    }
                }
                catch (System.InvalidCastException e)
                {
                    // A failed cast is rethrown as StrongTypingException with the cast error kept
                    // as its inner exception.
                    throw new System.Data.StrongTypingException("Cannot get value because it is DBNull.", e);
                }
            }
            set
            {
                this[this.tableFileDetails.FileSizeColumn] = value;
            }
        }
        
        /// <summary>
        /// A null extension reads back as string.Empty.
        /// </summary>
        public string FileExtention
        {
            get
            {
                try
                {
                    if (this.IsNull(this.tableFileDetails.FileExtentionColumn))
                    {
                        return string.Empty;
                    }
                    else
                    {
                        return ((string)(this[this.tableFileDetails.FileExtentionColumn]));
                    }
                }
                catch (System.InvalidCastException e)
                {
                    throw new System.Data.StrongTypingException("Cannot get value because it is DBNull.", e);
                }
            }
            set
            {
                this[this.tableFileDetails.FileExtentionColumn] = value;
            }
        }
        
        /// <summary>
        /// A null flag reads as false, so an unset value counts as not protected.
        /// </summary>
        public bool Protected
        {
            get
            {
                try
                {
                    if (this.IsNull(this.tableFileDetails.ProtectedColumn))
                    {
                        return false;
                    }
                    else
                    {
                        return ((bool)(this[this.tableFileDetails.ProtectedColumn]));
                    }
                }
                catch (System.InvalidCastException e)
                {
                    throw new System.Data.StrongTypingException("Cannot get value because it is DBNull.", e);
                }
            }
            set
            {
                this[this.tableFileDetails.ProtectedColumn] = value;
            }
        }
    }

    
    /// <summary>
    ///Row event argument class
    ///</summary>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class FileDetailsRowChangeEvent : System.EventArgs
    {
        
        /// <summary>
        /// Row and action are captured when the table raises a typed event and are exposed
        /// read-only.
        /// </summary>
        private FileDetailsRow eventRow;

        private System.Data.DataRowAction eventAction;

        public FileDetailsRowChangeEvent(FileDetailsRow row, System.Data.DataRowAction action)
        {
            this.eventRow = row;
            this.eventAction = action;
        }
        
        public FileDetailsRow Row
        {
            get
            {
                return this.eventRow;
            }
        }
        
        public System.Data.DataRowAction Action
        {
            get
            {
                return this.eventAction;
            }
        }
    }
}

namespace Brareza.SoftwareManagement.DataClasses
{
    using System;
    using System.Runtime.InteropServices;
    using Brareza.Resource;


    /// <summary>
    /// Data class object used to store a list of files installed on a machine
    /// </summary>
    [GuidAttribute("0D966C60-B4A1-47d7-AA89-6763ECF1B06A")]
    public class InstalledFileDetailsDataClass : ResourceDataClass
    {
        /// <summary>
        /// Same steps as FileDetailsDataClass without its OnSave override: builds an
        /// InstalledFileDetailsDataTable for this data class, loads it for resourceGuid and returns
        /// it.
        /// </summary>
        public override IResourceDataTable GetResourceTable(Guid resourceGuid)
        {
            Brareza.SoftwareManagement.DataClasses.InstalledFileDetailsDataTable InstalledFileList = new InstalledFileDetailsDataTable(this);
            InstalledFileList.Load(resourceGuid);
            return InstalledFileList;
        }

    }
}

namespace Brareza.SoftwareManagement.DataClasses
{
    using System;
    using System.Collections;
    using System.ComponentModel;
    using System.Data;
    using System.Runtime.Serialization;
    using System.Xml.Serialization;
    using System.Diagnostics;
    using Brareza.Resource;
    
    
    /// <summary>
    /// Typed table listing files for one resource, with eight columns from _id to
    /// _VirtualFileResourceGuid and InstalledFileDetailsRow rows. Schema setup, cloning, row
    /// creation and event forwarding follow the same steps as FileDetailsDataTable.
    /// </summary>
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class InstalledFileDetailsDataTable : ResourceDataTable, System.Collections.IEnumerable
    {        
        private DataColumn column_id;

        private DataColumn column_ResourceGuid;

        /// <summary>
        /// Column field for FileResourceGuid; the field name carries an underscore that the column
        /// name lacks.
        /// </summary>
        private DataColumn column_FileResourceGuid;

        private DataColumn columnName;

        private DataColumn columnPath;

        private DataColumn columnModifiedTime;

        private DataColumn columnFileAttributes;

        /// <summary>
        /// Field for the column named _VirtualFileResourceGuid. Field and column names differ, so
        /// InitClass and InitVars must keep using the column name string.
        /// </summary>
        private DataColumn column_VirtualSoftwareGuid;
        
        /// <summary>
        /// Each typed event fires after the base handler and only while a handler is attached.
        /// </summary>
        public event InstalledFileDetailsRowChangeEventHandler InstalledFileDetailsRowChanged;

        public event InstalledFileDetailsRowChangeEventHandler InstalledFileDetailsRowChanging;

        public event InstalledFileDetailsRowChangeEventHandler InstalledFileDetailsRowDeleted;

        public event InstalledFileDetailsRowChangeEventHandler InstalledFileDetailsRowDeleting;

        /// <summary>
        /// Public constructor for a table tied to a data class. InitClass builds all eight columns
        /// before the table is returned.
        /// </summary>
        public InstalledFileDetailsDataTable(ResourceDataClass dataClass) : 
                base(dataClass)
        {
            this.InitClass();
        }

        /// <summary>
        /// Used by CreateInstance to carry the data class guid, table name, resource guid and load
        /// flag into an empty copy.
        /// </summary>
        protected InstalledFileDetailsDataTable(System.Guid resourceDataClassGuid, string tableName, System.Guid resourceGuid, bool isLoaded) : 
                base(resourceDataClassGuid, tableName, resourceGuid, isLoaded)
        {
            this.InitClass();
        }

        /// <summary>
        /// The deserialization constructor runs InitVars to bind the column fields to the restored
        /// columns; the other constructors run InitClass.
        /// </summary>
        protected InstalledFileDetailsDataTable(SerializationInfo info, StreamingContext context) : 
                base(info, context)
        {
            this.InitVars();
        }
        
        /// <summary>
        /// Includes rows marked Deleted but not yet accepted; an empty table gives 0.
        /// </summary>
        [Browsable(false)]
        public int Count
        {
            get
            {
                return this.Rows.Count;
            }
        }
        
        internal DataColumn _idColumn
        {
            get
            {
                return this.column_id;
            }
        }
        
        internal DataColumn _ResourceGuidColumn
        {
            get
            {
                return this.column_ResourceGuid;
            }
        }
        
        internal DataColumn _FileResourceGuidColumn
        {
            get
            {
                return this.column_FileResourceGuid;
            }
        }
        
        internal DataColumn NameColumn
        {
            get
            {
                return this.columnName;
            }
        }
        
        internal DataColumn PathColumn
        {
            get
            {
                return this.columnPath;
            }
        }
        
        internal DataColumn ModifiedTimeColumn
        {
            get
            {
                return this.columnModifiedTime;
            }
        }
        
        internal DataColumn FileAttributesColumn
        {
            get
            {
                return this.columnFileAttributes;
            }
        }
        
        internal DataColumn _VirtualSoftwareGuidColumn
        {
            get
            {
                return this.column_VirtualSoftwareGuid;
            }
        }

        /// <summary>
        /// Positional access over Rows; the index must lie in 0..Count-1.
        /// </summary>
        public InstalledFileDetailsRow this[int index]
        {
            get
            {
                return ((InstalledFileDetailsRow)(this.Rows[index]));
            }
        }

        /// <summary>
        /// Attaches a row made by NewInstalledFileDetails. DataRowCollection.Add rejects a row
        /// already owned by this or another table.
        /// </summary>
        public void AddKnownAsEntry(InstalledFileDetailsRow row)
        {
            this.Rows.Add(row);
        }
        
        /// <summary>
        /// Builds, fills and attaches a row in one call and returns it. Name, Path and both guids
        /// are stored as given.
        /// </summary>
        public InstalledFileDetailsRow AddInstalledFileDetailsEntry(System.Guid guidFile, string Name, string Path, System.DateTime ModifiedTime, int FileAttributes, System.Guid VirtualFileResourceGuid)
        {
            InstalledFileDetailsRow rowInstalledFileDetails = ((InstalledFileDetailsRow)(this.NewRow()));
            // Values line up with InitClass's eight columns. The null leaves _id to
            // auto-increment, so the second row added to a fresh table gets _id 1. Guid.Empty
            // fills the non-null _ResourceGuid, guidFile goes to FileResourceGuid, and
            // VirtualFileResourceGuid goes to the column named _VirtualFileResourceGuid.
            rowInstalledFileDetails.ItemArray = new object[] {
                    null,
                    System.Guid.Empty,
                    guidFile,
                    Name,
                    Path,
                    ModifiedTime,
                    FileAttributes,
                    VirtualFileResourceGuid};
            this.Rows.Add(rowInstalledFileDetails);
            return rowInstalledFileDetails;
        }
        
        public System.Collections.IEnumerator GetEnumerator()
        {
            return this.Rows.GetEnumerator();
        }
        
        /// <summary>
        /// After base.Clone, InitVars binds the clone's eight column fields by name to the clone's
        /// own columns.
        /// </summary>
        public override DataTable Clone()
        {
            InstalledFileDetailsDataTable cln = ((InstalledFileDetailsDataTable)(base.Clone()));
            cln.InitVars();
            return cln;
        }
        
        /// <summary>
        /// DataTable calls this for an empty same-type table during Clone. The base fields keep the
        /// copy tied to the same data class and resource.
        /// </summary>
        protected override DataTable CreateInstance()
        {
            return new InstalledFileDetailsDataTable(this.m_resourceDataClassGuid, this.TableName, this.m_resourceGuid, this.m_bIsLoaded);
        }
        
        /// <summary>
        /// Looks columns up by the names InitClass uses. Any name that does not match leaves its
        /// field null, and the row accessor that uses it then fails.
        /// </summary>
        internal void InitVars()
        {
            this.column_id = base.Columns["_id"];
            this.column_ResourceGuid = base.Columns["_ResourceGuid"];
            this.column_FileResourceGuid = base.Columns["FileResourceGuid"];
            this.columnName = base.Columns["Name"];
            this.columnPath = base.Columns["Path"];
            this.columnModifiedTime = base.Columns["ModifiedTime"];
            this.columnFileAttributes = base.Columns["FileAttributes"];
            // This lookup string must match the name InitClass gives the column,
            // _VirtualFileResourceGuid, not the field name.
            this.column_VirtualSoftwareGuid = base.Columns["_VirtualFileResourceGuid"];
        }
        
        /// <summary>
        /// Column order here defines the ItemArray order used by AddInstalledFileDetailsEntry.
        /// </summary>
        private void InitClass()
        {
            this.column_id = new DataColumn("_id", typeof(long), null, System.Data.MappingType.Element);
            base.Columns.Add(this.column_id);
            this.column_ResourceGuid = new DataColumn("_ResourceGuid", typeof(System.Guid), null, System.Data.MappingType.Element);
            base.Columns.Add(this.column_ResourceGuid);
            this.column_FileResourceGuid = new DataColumn("FileResourceGuid", typeof(System.Guid), null, System.Data.MappingType.Element);
            base.Columns.Add(this.column_FileResourceGuid);
            this.columnName = new DataColumn("Name", typeof(string), null, System.Data.MappingType.Element);
            base.Columns.Add(this.columnName);
            this.columnPath = new DataColumn("Path", typeof(string), null, System.Data.MappingType.Element);
            base.Columns.Add(this.columnPath);
            this.columnModifiedTime = new DataColumn("ModifiedTime", typeof(System.DateTime), null, System.Data.MappingType.Element);
            base.Columns.Add(this.columnModifiedTime);
            this.columnFileAttributes = new DataColumn("FileAttributes", typeof(long), null, System.Data.MappingType.Element);
            base.Columns.Add(this.columnFileAttributes);
            this.column_VirtualSoftwareGuid = new DataColumn("_VirtualFileResourceGuid", typeof(System.Guid), null, System.Data.MappingType.Element);
            base.Columns.Add(this.column_VirtualSoftwareGuid);
           
            // Same constraints as the file details table: _id is generated, non-null and
            // read-only, and _ResourceGuid may not be null.
            this.column_id.AutoIncrement = true;
            this.column_id.AllowDBNull = false;
            this.column_id.ReadOnly = true;
            this.column_ResourceGuid.AllowDBNull = false;
           }


        /// <summary>
        /// Returns a detached typed row with _ResourceGuid already set to Guid.Empty by the row
        /// constructor.
        /// </summary>
        public InstalledFileDetailsRow NewInstalledFileDetails()
        {
            return ((InstalledFileDetailsRow)(this.NewRow()));
        }

        /// <summary>
        /// Every row DataTable creates, by NewRow, load or clone, comes through here as an
        /// InstalledFileDetailsRow.
        /// </summary>
        protected override System.Data.DataRow NewRowFromBuilder(System.Data.DataRowBuilder builder)
        {
            return new InstalledFileDetailsRow(builder);
        }
        
        protected override System.Type GetRowType()
        {
            return typeof(InstalledFileDetailsRow);
        }

        /// <summary>
        /// The base handler runs first, then the typed event receives the row cast to
        /// InstalledFileDetailsRow with the same action.
        /// </summary>
        protected override void OnRowChanged(System.Data.DataRowChangeEventArgs e)
        {
            base.OnRowChanged(e);
            if ((this.InstalledFileDetailsRowChanged != null))
            {
                this.InstalledFileDetailsRowChanged(this, new InstalledFileDetailsRowChangeEvent(((InstalledFileDetailsRow)(e.Row)), e.Action));
            }
        }
        
        protected override void OnRowChanging(System.Data.DataRowChangeEventArgs e)
        {
            base.OnRowChanging(e);
            if ((this.InstalledFileDetailsRowChanging != null))
            {
                this.InstalledFileDetailsRowChanging(this, new InstalledFileDetailsRowChangeEvent(((InstalledFileDetailsRow)(e.Row)), e.Action));
            }
        }
        
        /// <summary>
        /// Handlers get the removed row; its values can no longer be read through the typed
        /// properties.
        /// </summary>
        protected override void OnRowDeleted(System.Data.DataRowChangeEventArgs e)
        {
            base.OnRowDeleted(e);
            if ((this.InstalledFileDetailsRowDeleted != null))
            {
                this.InstalledFileDetailsRowDeleted(this, new InstalledFileDetailsRowChangeEvent(((InstalledFileDetailsRow)(e.Row)), e.Action));
            }
        }
        
        /// <summary>
        /// Fires before the delete takes effect, so the row's values can still be read here.
        /// </summary>
        protected override void OnRowDeleting(System.Data.DataRowChangeEventArgs e)
        {
            base.OnRowDeleting(e);
            if ((this.InstalledFileDetailsRowDeleting != null))
            {
                this.InstalledFileDetailsRowDeleting(this, new InstalledFileDetailsRowChangeEvent(((InstalledFileDetailsRow)(e.Row)), e.Action));
            }
        }
        
        /// <summary>
        /// Removes the row from the collection at once instead of marking it Deleted.
        /// </summary>
        public void RemoveInstalledFileDetailsRow(InstalledFileDetailsRow row)
        {
            this.Rows.Remove(row);
        }

    }

}

namespace Brareza.SoftwareManagement.DataClasses
{
    using System;
    using System.Collections;
    using System.ComponentModel;
    using System.Data;
    using System.Runtime.Serialization;
    using System.Xml.Serialization;
    using System.Diagnostics;
    
    
    /// <summary>
    /// Typed view of one InstalledFileDetailsDataTable row. String columns read null as
    /// string.Empty; the guid, time and attribute columns have no null default.
    /// </summary>
    [System.Diagnostics.DebuggerStepThroughAttribute()]    
    public class InstalledFileDetailsRow : System.Data.DataRow
    {        
        private InstalledFileDetailsDataTable tableInstalledFileDetails;

        internal InstalledFileDetailsRow(System.Data.DataRowBuilder rb) : 
                base(rb)
        {
            // The cast requires an InstalledFileDetailsDataTable builder.
            this.tableInstalledFileDetails = ((InstalledFileDetailsDataTable)(this.Table));
            // New rows with a proposed version get Guid.Empty in a null _ResourceGuid, meeting the
            // non-null rule when the row is added.
            if (this.HasVersion(DataRowVersion.Proposed) && this.IsNull(this.tableInstalledFileDetails._ResourceGuidColumn))
                this[this.tableInstalledFileDetails._ResourceGuidColumn.ColumnName] = System.Guid.Empty;
        }
        
        [System.CLSCompliant(false)]
        public long _id
        {
            get
            {
                return ((long)(this[this.tableInstalledFileDetails._idColumn]));
            }
            set
            {
                this[this.tableInstalledFileDetails._idColumn] = value;
            }
        }
        
        [System.CLSCompliant(false)]
        public System.Guid _ResourceGuid
        {
            get
            {
                return ((System.Guid)(this[this.tableInstalledFileDetails._ResourceGuidColumn]));
            }
            set
            {
                this[this.tableInstalledFileDetails._ResourceGuidColumn] = value;
            }
        }
        
        [System.CLSCompliant(false)]
        public System.Guid _FileResourceGuid
        {
            get
            {
                // Cast with no null check: a row whose FileResourceGuid is DBNull throws
                // InvalidCastException here.
                return ((System.Guid)(this[this.tableInstalledFileDetails._FileResourceGuidColumn]));
            }
            set
            {
                this[this.tableInstalledFileDetails._FileResourceGuidColumn] = value;
            }
        }
        
        /// <summary>
        /// A null path reads back as string.Empty.
        /// </summary>
        public string Path
        {
            get
            {
                try
                {
                    if (this.IsNull(this.tableInstalledFileDetails.PathColumn))
                    {
                        return string.Empty;
                    }
                    else
                    {
                        return ((string)(this[this.tableInstalledFileDetails.PathColumn]));
                    }
                }
                catch (System.InvalidCastException e)
                {
                    throw new System.Data.StrongTypingException("Cannot get value because it is DBNull.", e);
                }
            }
            set
            {
                this[this.tableInstalledFileDetails.PathColumn] = value;
            }
        }
        
        /// <summary>
        /// A null name reads back as string.Empty.
        /// </summary>
        public string Name
        {
            get
            {
                try
                {
                    if (this.IsNull(this.tableInstalledFileDetails.NameColumn))
                    {
                        return string.Empty;
                    }
                    else
                    {
                        return ((string)(this[this.tableInstalledFileDetails.NameColumn]));
                    }
                }
                catch (System.InvalidCastException e)
                {
                    throw new System.Data.StrongTypingException("Cannot get value because it is DBNull.", e);
                }
            }
            set
            {
                this[this.tableInstalledFileDetails.NameColumn] = value;
            }
        }
        
        [System.CLSCompliant(false)]
        public System.Guid _VirtualSoftwareGuid
        {
            get
            {
                // Reads the column named _VirtualFileResourceGuid. With no null check, a DBNull
                // value throws InvalidCastException here.
                return ((System.Guid)(this[this.tableInstalledFileDetails._VirtualSoftwareGuidColumn]));
            }
            set
            {
                this[this.tableInstalledFileDetails._VirtualSoftwareGuidColumn] = value;
            }
        }
        
        /// <summary>
        /// No null default here: a DBNull value fails the cast and is rethrown as
        /// StrongTypingException.
        /// </summary>
        public System.DateTime ModifiedTime
        {
            get
            {
                try
                {
                    return ((System.DateTime)(this[this.tableInstalledFileDetails.ModifiedTimeColumn]));
                }
                catch (System.InvalidCastException e)
                {
                    throw new System.Data.StrongTypingException("Cannot get value because it is DBNull.", e);
                }
            }
            set
            {
                this[this.tableInstalledFileDetails.ModifiedTimeColumn] = value;
            }
        }
        
        [System.CLSCompliant(false)]
        public long FileAttributes
        {
            get
            {
                // The column holds long values. With no null check and no catch, a DBNull value
                // reaches the caller as InvalidCastException.
                return ((long)(this[this.tableInstalledFileDetails.FileAttributesColumn]));
            }
            set
            {
                this[this.tableInstalledFileDetails.FileAttributesColumn] = value;
            }
        }
    }
    
    /// <summary>
    ///Row event argument class
    ///</summary>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class InstalledFileDetailsRowChangeEvent : System.EventArgs
    {
        
        /// <summary>
        /// Row and action are captured when the table raises a typed event and are exposed
        /// read-only.
        /// </summary>
        private InstalledFileDetailsRow eventRow;

        private System.Data.DataRowAction eventAction;

        public InstalledFileDetailsRowChangeEvent(InstalledFileDetailsRow row, System.Data.DataRowAction action)
        {
            this.eventRow = row;
            this.eventAction = action;
        }
        
        public InstalledFileDetailsRow Row
        {
            get
            {
                return this.eventRow;
            }
        }
        
        public System.Data.DataRowAction Action
        {
            get
            {
                return this.eventAction;
            }
        }
    }

}

namespace Brareza.SoftwareManagement.DataClasses
{
    using System;
    using System.Runtime.InteropServices;
    using Brareza.Common;
    using Brareza.Resource;

    /// <summary>
    /// Data class object used to store a list of software installed on a machine
    /// </summary>
    [GuidAttribute("6382EE95-70C8-43f9-8614-BC3518869E7E")]
    public class InstalledSoftwareDataClass : ResourceDataClass
    {
        /// <summary>
        /// Creates an InstalledSoftwareDataTable for this data class, loads it for resourceGuid and
        /// returns it through the IResourceDataTable interface.
        /// </summary>
        public override IResourceDataTable GetResourceTable(Guid resourceGuid)
        {
           Brareza.SoftwareManagement.DataClasses.InstalledSoftwareDataTable dt = new InstalledSoftwareDataTable(this);
           dt.Load(resourceGuid);
            return dt;
        }

    }
}
