/*
 * Typed DataTable for a resource's company known-as names, with the columns _id, _ResourceGuid and
 * Name, a matching typed row class and a typed event-args class. The table binds its three column
 * fields in one of two ways. InitClass creates the columns and is used by the public and
 * CreateInstance constructors. InitVars looks the columns up by name and is used after
 * deserialization and cloning. The typed row reads and writes only through those fields. Row
 * change and delete notifications from DataTable are raised again as typed events that carry a
 * CompanyKnownAsRow.
 */
namespace Brareza.SoftwareManagement.DataClasses
{
	using System;
	using System.Data;
	using System.Runtime.Serialization;
	using Brareza.Resource;

	/// <summary>
	///		Represents the strongly named DataTable class.
	///		Added third party mapping table for company known as entries
	/// </summary>
	[Serializable()]
    [System.Diagnostics.DebuggerStepThrough()]
	public class CompanyKnownAsDataTable : ResourceDataTable, System.Collections.IEnumerable
	{
		/// <summary>
		/// Cached column handles used by the typed row accessors. They must point at this table's
		/// own columns, so every construction and clone path binds them again.
		/// </summary>
		private System.Data.DataColumn column_id;
		private System.Data.DataColumn column_ResourceGuid;
		private System.Data.DataColumn columnName;
		
		public event CompanyKnownAsRowChangeEventHandler CompanyKnownAsRowChanged;
		public event CompanyKnownAsRowChangeEventHandler CompanyKnownAsRowChanging;
		public event CompanyKnownAsRowChangeEventHandler CompanyKnownAsRowDeleted;
		public event CompanyKnownAsRowChangeEventHandler CompanyKnownAsRowDeleting;

		public CompanyKnownAsDataTable(ResourceDataClass dataClass) : base(dataClass)
		{
			this.InitClass();
		}

		/// <summary>
		/// Used by CreateInstance so that copies keep the same data class, table name, resource and
		/// loaded flag as the source table.
		/// </summary>
		protected CompanyKnownAsDataTable(Guid resourceDataClassGuid, string tableName, Guid resourceGuid, bool isLoaded) : base(resourceDataClassGuid, tableName, resourceGuid, isLoaded)
		{
			this.InitClass();
		}

		/// <summary>
		/// A deserialized table already carries its columns, so this only looks them up by name
		/// instead of creating them again.
		/// </summary>
		protected CompanyKnownAsDataTable(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			this.InitVars();
		}
		
		/// <summary>
		/// Counts every entry in Rows, which for a DataTable includes rows that are marked deleted
		/// but not yet accepted.
		/// </summary>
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
		
		internal System.Data.DataColumn NameColumn
		{
			get
			{
				return this.columnName;
			}
		}
		
		public CompanyKnownAsRow this[int index]
		{
			get
			{
				return ((CompanyKnownAsRow)(this.Rows[index]));
			}
		}
		
		public void AddKnownAsEntry(CompanyKnownAsRow row)
		{
			this.Rows.Add(row);
		}

		/// <summary>
		/// Adds a row for the given name with an empty resource Guid. For example, in a new table
		/// with the default seed and step, the first call yields _id 0 and the second yields _id 1.
		/// </summary>
		public CompanyKnownAsRow AddKnownAsEntry(string Name)
		{
			CompanyKnownAsRow rowCompanyKnownAsRow = ((CompanyKnownAsRow)(this.NewRow()));
            // _id keeps the auto-increment value assigned by NewRow.
			rowCompanyKnownAsRow["_ResourceGuid"] = System.Guid.Empty;
			rowCompanyKnownAsRow["Name"] = Name;
			this.Rows.Add(rowCompanyKnownAsRow);
			return rowCompanyKnownAsRow;
		}

		public System.Collections.IEnumerator GetEnumerator()
		{
			return this.Rows.GetEnumerator();
		}
		
		/// <summary>
		/// base.Clone builds the copy through CreateInstance, so the column fields are bound again
		/// here to point at the clone's columns rather than this table's.
		/// </summary>
		public override System.Data.DataTable Clone()
		{
			CompanyKnownAsDataTable cln = ((CompanyKnownAsDataTable)(base.Clone()));
			cln.InitVars();
			return cln;
		}
		
		protected override System.Data.DataTable CreateInstance()
		{
            return new CompanyKnownAsDataTable(this.m_resourceDataClassGuid, this.TableName, this.m_resourceGuid, this.m_bIsLoaded);
		}
		
		/// <summary>
		/// Looks the columns up by their fixed names. If a column is missing, the matching field
		/// becomes null and any row accessor that uses it fails.
		/// </summary>
		internal void InitVars()
		{
			this.column_id = base.Columns["_id"];
			this.column_ResourceGuid = base.Columns["_ResourceGuid"];
			this.columnName = base.Columns["Name"];
		}
		
		/// <summary>
		/// Creates the three columns in the order _id, _ResourceGuid, Name and then sets their
		/// constraints.
		/// </summary>
		private void InitClass()
		{
			this.column_id = new System.Data.DataColumn("_id", typeof(long), null, System.Data.MappingType.Element);
			base.Columns.Add(this.column_id);
			this.column_ResourceGuid = new System.Data.DataColumn("_ResourceGuid", typeof(System.Guid), null, System.Data.MappingType.Element);
			base.Columns.Add(this.column_ResourceGuid);
			this.columnName = new System.Data.DataColumn("Name", typeof(string), null, System.Data.MappingType.Element);
			base.Columns.Add(this.columnName);

            // The table generates _id on NewRow and ReadOnly blocks later edits, so callers never
            // set it.
            column_id.AutoIncrement = true;
			this.column_id.AllowDBNull = true;
			this.column_id.ReadOnly = true;
			// A row with no resource Guid is rejected when it is added. The typed row constructor
			// and AddKnownAsEntry both default it to Guid.Empty to meet this rule.
			this.column_ResourceGuid.AllowDBNull = false;
		}
		
		public CompanyKnownAsRow NewFileDetails()
		{
			return ((CompanyKnownAsRow)(this.NewRow()));
		}
		
		protected override System.Data.DataRow NewRowFromBuilder(System.Data.DataRowBuilder builder)
		{
			return new CompanyKnownAsRow(builder);
		}
		
		protected override System.Type GetRowType()
		{
			return typeof(CompanyKnownAsRow);
		}
		
		/// <summary>
		/// Each of the four overrides lets DataTable do its own handling first, then raises the
		/// change as a typed event only when a handler is attached.
		/// </summary>
		protected override void OnRowChanged(System.Data.DataRowChangeEventArgs e)
		{
			base.OnRowChanged(e);
			if ((this.CompanyKnownAsRowChanged != null))
			{
				this.CompanyKnownAsRowChanged(this, new CompanyKnownAsRowChangeEvent(((CompanyKnownAsRow)(e.Row)), e.Action));
			}
		}
		
		protected override void OnRowChanging(System.Data.DataRowChangeEventArgs e)
		{
			base.OnRowChanging(e);
			if ((this.CompanyKnownAsRowChanging != null))
			{
				this.CompanyKnownAsRowChanging(this, new CompanyKnownAsRowChangeEvent(((CompanyKnownAsRow)(e.Row)), e.Action));
			}
		}
		
		protected override void OnRowDeleted(System.Data.DataRowChangeEventArgs e)
		{
			base.OnRowDeleted(e);
			if ((this.CompanyKnownAsRowDeleted != null))
			{
				this.CompanyKnownAsRowDeleted(this, new CompanyKnownAsRowChangeEvent(((CompanyKnownAsRow)(e.Row)), e.Action));
			}
		}
		
		protected override void OnRowDeleting(System.Data.DataRowChangeEventArgs e)
		{
			base.OnRowDeleting(e);
			if ((this.CompanyKnownAsRowDeleting != null))
			{
				this.CompanyKnownAsRowDeleting(this, new CompanyKnownAsRowChangeEvent(((CompanyKnownAsRow)(e.Row)), e.Action));
			}
		}
		
		/// <summary>
		/// Rows.Remove takes the row out of the table outright instead of marking it deleted, so
		/// the removal is not kept as a pending change.
		/// </summary>
		public void RemoveCompanyKnownAsRow(CompanyKnownAsRow row)
		{
			this.Rows.Remove(row);
		}
	}

	/// <summary>
	///		Represents strongly named DataRow class.
	/// </summary>
    [System.Diagnostics.DebuggerStepThrough()]
	public class CompanyKnownAsRow : System.Data.DataRow
	{
		/// <summary>
		/// The owning table, cached at construction so the property accessors can reach its column
		/// fields.
		/// </summary>
		private CompanyKnownAsDataTable tableCompanyKnownAs;

		internal CompanyKnownAsRow(System.Data.DataRowBuilder rb) : base(rb)
		{
			this.tableCompanyKnownAs = ((CompanyKnownAsDataTable)(this.Table));
            // A newly built row that has no resource Guid gets Guid.Empty, so it can be added
            // without breaking the table's non-null rule on that column.
            if (this.HasVersion(DataRowVersion.Proposed) && this.IsNull(tableCompanyKnownAs._ResourceGuidColumn))
                this[tableCompanyKnownAs._ResourceGuidColumn.ColumnName] = System.Guid.Empty;
		}

		[System.CLSCompliant(false)]
		public long _id
		{
			get
			{
				return ((long)(this[this.tableCompanyKnownAs._idColumn]));
			}
			set
			{
				this[this.tableCompanyKnownAs._idColumn] = value;
			}
		}

		[System.CLSCompliant(false)]
		public System.Guid _ResourceGuid
		{
			get
			{
				return ((System.Guid)(this[this.tableCompanyKnownAs._ResourceGuidColumn]));
			}
			set
			{
				this[this.tableCompanyKnownAs._ResourceGuidColumn] = value;
			}
		}
		
		public string Name
		{
			get
			{
				try
				{
					// A null Name reads back as an empty string instead of throwing. The catch
					// turns a failed cast into a StrongTypingException.
					if ((this.IsNull(this.tableCompanyKnownAs.NameColumn) != true))	
						return ((string)(this[this.tableCompanyKnownAs.NameColumn]));
					else
						return string.Empty;
				}
				catch (System.InvalidCastException e)
				{
					throw new System.Data.StrongTypingException("Cannot get value because it is DBNull.", e);
				}
			}
			set
			{
				this[this.tableCompanyKnownAs.NameColumn] = value;
			}
		}
	}

	/// <summary>
	///		Represents strongly named DataRow of identification records
	/// </summary>
    [System.Diagnostics.DebuggerStepThrough()]
	public class CompanyKnownAsRowChangeEvent : System.EventArgs
	{	
		/// <summary>
		/// Holds the typed row and the DataRowAction reported by the DataTable event that triggered
		/// it.
		/// </summary>
		private CompanyKnownAsRow eventRow;
		private System.Data.DataRowAction eventAction;
		
		public CompanyKnownAsRowChangeEvent(CompanyKnownAsRow row, System.Data.DataRowAction action)
		{
			this.eventRow = row;
			this.eventAction = action;
		}
		
		public CompanyKnownAsRow Row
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
