/*
 * Holds error code entries in a strongly typed ADO.NET table whose six columns are an
 * auto-incremented id, a resource GUID, the code, its description, a type GUID and a locale. The
 * public and identity constructors build the columns through InitClass, while the serialization
 * constructor and Clone only re-bind the cached column fields through InitVars. Generic row events
 * from the base table are passed on as typed events after the base handling has run.
 */
namespace Brareza.SoftwareManagement.DataClasses
{
	using System;
	using System.Data;
	using System.Runtime.Serialization;
	using Brareza.Resource;

	/// <summary>
	///		Represents the strongly named DataTable class.
	///		Added third party mapping table for error code entries
	/// </summary>
	[Serializable()]
    [System.Diagnostics.DebuggerStepThrough()]
	public class ErrorCodeDetailsDataTable : ResourceDataTable, System.Collections.IEnumerable
	{
		/// <summary>
		/// These cached columns serve the typed accessors, so they must be re-bound by InitVars
		/// whenever the table's Columns collection is rebuilt rather than created here.
		/// </summary>
		private System.Data.DataColumn column_id;
		private System.Data.DataColumn column_ResourceGuid;
		private System.Data.DataColumn columnErrorCode;
		private System.Data.DataColumn columnErrorDescription;
		private System.Data.DataColumn columnSIFTypeGuid;
		private System.Data.DataColumn columnLocale;
		
		/// <summary>
		/// Each event is raised from the matching OnRow override, after the base handlers, with the
		/// row cast to ErrorCodeRow.
		/// </summary>
		public event ErrorCodeRowChangeEventHandler ErrorCodeRowChanged;
		public event ErrorCodeRowChangeEventHandler ErrorCodeRowChanging;
		public event ErrorCodeRowChangeEventHandler ErrorCodeRowDeleted;
		public event ErrorCodeRowChangeEventHandler ErrorCodeRowDeleting;

		public ErrorCodeDetailsDataTable(ResourceDataClass dataClass) : base(dataClass)
		{
			this.InitClass();
		}

		/// <summary>
		/// CreateInstance uses this constructor, so a copy gets fresh columns along with the source
		/// table's class GUID, name, resource GUID and loaded flag.
		/// </summary>
		protected ErrorCodeDetailsDataTable(Guid resourceDataClassGuid, string tableName, Guid resourceGuid, bool isLoaded) : base(resourceDataClassGuid, tableName, resourceGuid, isLoaded)
		{
			this.InitClass();
		}

		/// <summary>
		/// Columns already come back with the serialized data, so the fields are only looked up by
		/// name; calling InitClass here would add the columns a second time.
		/// </summary>
		protected ErrorCodeDetailsDataTable(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			this.InitVars();
		}
		
		[System.ComponentModel.Browsable(false)]
		public int Count
		{
			get
			{
				return this.Rows.Count;
			}
		}
		
		internal System.Data.DataColumn _idColumn
		{
			get
			{
				return this.column_id;
			}
		}
		
		internal System.Data.DataColumn _ResourceGuidColumn
		{
			get
			{
				return this.column_ResourceGuid;
			}
		}
		
		internal System.Data.DataColumn ErrorCodeColumn
		{
			get
			{
				return this.columnErrorCode;
			}
		}
		
		internal System.Data.DataColumn ErrorDescriptionColumn
		{
			get
			{
				return this.columnErrorDescription;
			}
		}

		internal System.Data.DataColumn LocaleColumn
		{
			get
			{
				return this.columnLocale;
			}
		}
		
		internal System.Data.DataColumn SIFTypeGuidColumn
		{
			get
			{
				return this.columnSIFTypeGuid;
			}
		}
		
		/// <summary>
		/// Out-of-range indexes fail inside Rows, and the cast holds because NewRowFromBuilder
		/// makes every row an ErrorCodeRow.
		/// </summary>
		public ErrorCodeRow this[int index]
		{
			get
			{
				return ((ErrorCodeRow)(this.Rows[index]));
			}
		}
		
		public void AddErrorCode(ErrorCodeRow row)
		{
			this.Rows.Add(row);
		}

		/// <summary>
		/// The row is in Rows as soon as this returns, so change events fire during the call, and a
		/// SIFTypeGuid of Guid.Empty is stored as it is given.
		/// </summary>
		public ErrorCodeRow AddErrorCode(string ErrorCode, string ErrorDescription, Guid SIFTypeGuid, string Locale)
		{
			ErrorCodeRow rowErrorCodeDetailsRow = ((ErrorCodeRow)(this.NewRow()));
			// The array order must match the column order set up in InitClass. The null id lets
			// auto-increment assign a value, and the null resource GUID makes the default value
			// apply.
			rowErrorCodeDetailsRow.ItemArray = new object[] {
										null,
										null,
										ErrorCode,
										ErrorDescription,
										SIFTypeGuid,
										Locale};
			this.Rows.Add(rowErrorCodeDetailsRow);
			return rowErrorCodeDetailsRow;
		}

		public System.Collections.IEnumerator GetEnumerator()
		{
			return this.Rows.GetEnumerator();
		}
		
		public override System.Data.DataTable Clone()
		{
			// After cloning, the column fields have to be re-bound from the clone's own Columns,
			// or they would still point at the source table.
			ErrorCodeDetailsDataTable cln = ((ErrorCodeDetailsDataTable)(base.Clone()));
			cln.InitVars();
			return cln;
		}
		
		/// <summary>
		/// The base Clone and Copy call this, which is why a clone comes back as this typed class
		/// and can be cast in Clone.
		/// </summary>
		protected override System.Data.DataTable CreateInstance()
		{
            return new ErrorCodeDetailsDataTable(this.m_resourceDataClassGuid, this.TableName, this.m_resourceGuid, this.m_bIsLoaded);
		}
		
		/// <summary>
		/// The lookup goes by column name, so a renamed column leaves its field null, and typed
		/// access through that field then fails.
		/// </summary>
		internal void InitVars()
		{
			this.column_id = base.Columns["_id"];
			this.column_ResourceGuid = base.Columns["_ResourceGuid"];
			this.columnErrorCode = base.Columns["ErrorCode"];
			this.columnErrorDescription = base.Columns["ErrorDescription"];
			this.columnSIFTypeGuid = base.Columns["SIFTypeGuid"];
			this.columnLocale = base.Columns["Locale"];

		}
		
		/// <summary>
		/// The columns are added in the same order as the positional array in AddErrorCode, so any
		/// reordering here has to be made there as well.
		/// </summary>
		private void InitClass()
		{
			this.column_id = new System.Data.DataColumn("_id", typeof(long), null, System.Data.MappingType.Element);
			base.Columns.Add(this.column_id);
			this.column_ResourceGuid = new System.Data.DataColumn("_ResourceGuid", typeof(System.Guid), null, System.Data.MappingType.Element);
			base.Columns.Add(this.column_ResourceGuid);
			this.columnErrorCode = new System.Data.DataColumn("ErrorCode", typeof(string), null, System.Data.MappingType.Element);
			base.Columns.Add(this.columnErrorCode);
			this.columnErrorDescription = new System.Data.DataColumn("ErrorDescription", typeof(string), null, System.Data.MappingType.Element);
			base.Columns.Add(this.columnErrorDescription);
			this.columnSIFTypeGuid = new System.Data.DataColumn("SIFTypeGuid", typeof(System.Guid), null, System.Data.MappingType.Element);
			base.Columns.Add(this.columnSIFTypeGuid);
			this.columnLocale = new System.Data.DataColumn("Locale", typeof(string), null, System.Data.MappingType.Element);
			base.Columns.Add(this.columnLocale);
			this.column_id.AutoIncrement = true;
			// Unlike the company alias table, the id here may never be null, so it relies only on
			// auto-increment.
			this.column_id.AllowDBNull = false;
			this.column_id.ReadOnly = true;
			this.column_ResourceGuid.AllowDBNull = false;
		}
		
		/// <summary>
		/// The row returned is detached; it only joins the table once it is passed to
		/// AddErrorCode(ErrorCodeRow).
		/// </summary>
		public ErrorCodeRow NewErrorCode()
		{
			return ((ErrorCodeRow)(this.NewRow()));
		}
		
		/// <summary>
		/// Overriding this is what makes NewRow produce ErrorCodeRow instances, which the casts in
		/// the indexer and the event overrides depend on.
		/// </summary>
		protected override System.Data.DataRow NewRowFromBuilder(System.Data.DataRowBuilder builder)
		{
			return new ErrorCodeRow(builder);
		}
		
		protected override System.Type GetRowType()
		{
			return typeof(ErrorCodeRow);
		}
		
		/// <summary>
		/// Base handling comes first, so untyped RowChanged handlers run before the typed
		/// ErrorCodeRowChanged handlers.
		/// </summary>
		protected override void OnRowChanged(System.Data.DataRowChangeEventArgs e)
		{
			base.OnRowChanged(e);
			if ((this.ErrorCodeRowChanged != null))
			{
				this.ErrorCodeRowChanged(this, new ErrorCodeRowChangeEvent(((ErrorCodeRow)(e.Row)), e.Action));
			}
		}
		
		protected override void OnRowChanging(System.Data.DataRowChangeEventArgs e)
		{
			base.OnRowChanging(e);
			if ((this.ErrorCodeRowChanging != null))
			{
				this.ErrorCodeRowChanging(this, new ErrorCodeRowChangeEvent(((ErrorCodeRow)(e.Row)), e.Action));
			}
		}
		
		protected override void OnRowDeleted(System.Data.DataRowChangeEventArgs e)
		{
			base.OnRowDeleted(e);
			if ((this.ErrorCodeRowDeleted != null))
			{
				this.ErrorCodeRowDeleted(this, new ErrorCodeRowChangeEvent(((ErrorCodeRow)(e.Row)), e.Action));
			}
		}
		
		protected override void OnRowDeleting(System.Data.DataRowChangeEventArgs e)
		{
			base.OnRowDeleting(e);
			if ((this.ErrorCodeRowDeleting != null))
			{
				this.ErrorCodeRowDeleting(this, new ErrorCodeRowChangeEvent(((ErrorCodeRow)(e.Row)), e.Action));
			}
		}
		
		/// <summary>
		/// Rows.Remove acts like Delete followed by AcceptChanges, so the row leaves no
		/// deleted-state record behind for a later save to act on.
		/// </summary>
		public void RemoveErrorCodeRow(ErrorCodeRow row)
		{
			this.Rows.Remove(row);
		}
	}
}
