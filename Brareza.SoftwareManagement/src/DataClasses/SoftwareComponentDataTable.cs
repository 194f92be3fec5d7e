/*
 * Defines a typed DataTable for software components, with six columns: an auto-increment _id, a
 * non-null _ResourceGuid, a Version string of up to 128 characters, integer MajorVersion and
 * MinorVersion, and a PMImport flag. InitClass builds the schema on normal construction and in
 * CreateInstance. InitVars finds the columns again by name after deserialization or Clone, because
 * SoftwareComponentRow reaches its values only through the table's column fields. The four
 * DataTable row notifications are raised again as typed events carrying
 * SoftwareComponentRowChangeEvent. SingletonRow and DataClassGuid expose base state in typed form.
 */
using System;
using System.Data;
using System.Collections;
using System.Runtime.Serialization;
using System.ComponentModel;
using System.Xml.Serialization;
using Brareza.Resource;

namespace Brareza.SoftwareManagement.DataClasses
{
	/// <summary>
	/// Every constructor path must finish by setting the six column fields before any
	/// SoftwareComponentRow is created.
	/// </summary>
	[Serializable]
	[System.Diagnostics.DebuggerStepThrough]
	public class SoftwareComponentDataTable : ResourceDataTable, IEnumerable
	{
		/// <summary>
		/// Key column: auto-increment, non-null and read-only, so values come from the table,
		/// starting at 0 with the default seed and step.
		/// </summary>
		private DataColumn		column_id;
		private DataColumn		column_ResourceGuid;
		private DataColumn		columnVersion;
		private DataColumn		columnMajorVersion;
		private DataColumn		columnMinorVersion;
		private DataColumn		columnPMImport;

		/// <summary>
		/// Public path; InitClass creates the columns from scratch for a table owned by the given
		/// data class.
		/// </summary>
		public SoftwareComponentDataTable(ResourceDataClass dataClass) : base(dataClass)
		{
			this.InitClass();
		}

		/// <summary>
		/// Reached through CreateInstance; it takes the base state values directly and also builds
		/// a fresh schema.
		/// </summary>
		protected SoftwareComponentDataTable(	Guid resourceDataClassGuid, string tableName, Guid resourceGuid, bool isLoaded) : 
													base(	resourceDataClassGuid, 
															tableName, 
															resourceGuid, 
															isLoaded)
		{
			InitClass();
		}

		/// <summary>
		/// Deserialization path: the base restores the columns, and InitVars binds the fields to
		/// them.
		/// </summary>
		protected SoftwareComponentDataTable(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			InitVars();
		}

		/// <summary>
		/// Hidden from property grids; it equals Rows.Count, which also counts rows marked Deleted
		/// until changes are accepted.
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
				return column_id;
			}
		}

		internal DataColumn _ResourceGuidColumn
		{
			get
			{
				return column_ResourceGuid;
			}
		}

		internal DataColumn VersionColumn
		{
			get
			{
				return columnVersion;
			}
		}

		internal DataColumn MajorVersionColumn
		{
			get
			{
				return columnMajorVersion;
			}
		}

		internal DataColumn MinorVersionColumn
		{
			get
			{
				return columnMinorVersion;
			}
		}

		internal DataColumn PMImportColumn
		{
			get
			{
				return columnPMImport;
			}
		}

		/// <summary>
		/// Unchecked cast over Rows; an index outside 0..Count-1 fails in the Rows indexer.
		/// </summary>
		public SoftwareComponentRow this[int index]
		{
			get
			{
				return (SoftwareComponentRow)this.Rows[index];
			}
		}

		/// <summary>
		/// Raised by the OnRow overrides after the base handlers run, each with the same row and
		/// action.
		/// </summary>
		public event SoftwareComponentRowChangeEventHandler SoftwareComponentRowChanged;

		public event SoftwareComponentRowChangeEventHandler SoftwareComponentRowChanging;

		public event SoftwareComponentRowChangeEventHandler SoftwareComponentRowDeleted;

		public event SoftwareComponentRowChangeEventHandler SoftwareComponentRowDeleting;

		/// <summary>
		/// Expects a row made by NewSoftwareComponentRow; Rows.Add rejects a row from another table
		/// or one already present.
		/// </summary>
		public void AddSoftwareComponentRow(SoftwareComponentRow row)
		{
			this.Rows.Add(row);
		}

		public SoftwareComponentRow AddSoftwareComponentRow(string Version, int MajorVersion, int MinorVersion, bool PMImport)
		{
			SoftwareComponentRow rowSoftwareComponentRow = (SoftwareComponentRow)(this.NewRow());
			// Positions match InitClass order: 0 _id, 1 _ResourceGuid, 2 Version, 3 MajorVersion,
			// 4 MinorVersion, 5 PMImport. For example, ("1.2", 1, 2, true) gives {null,
			// Guid.Empty, "1.2", 1, 2, true}; the null keeps the auto-increment _id from NewRow.
			rowSoftwareComponentRow.ItemArray = new object[]{
                                                       null,
                                                       System.Guid.Empty,
                                                            Version,
                                                            MajorVersion,
                                                            MinorVersion,
                                                            PMImport};
			this.Rows.Add(rowSoftwareComponentRow);
			return rowSoftwareComponentRow;
		}

		/// <summary>
		/// Yields rows as objects in collection order; each one is a SoftwareComponentRow.
		/// </summary>
		public IEnumerator GetEnumerator()
		{
			return this.Rows.GetEnumerator();
		}

		/// <summary>
		/// base.Clone builds the copy through CreateInstance; InitVars then points the copy's
		/// fields at its own columns, so its rows do not use this table's columns.
		/// </summary>
		public override DataTable Clone()
		{
			SoftwareComponentDataTable cln = (SoftwareComponentDataTable)(base.Clone());
			cln.InitVars();
			return cln;
		}

		/// <summary>
		/// Passes on the class Guid, table name, resource Guid and loaded flag so the copy stays
		/// tied to the same resource.
		/// </summary>
		protected override DataTable CreateInstance()
		{
			return new SoftwareComponentDataTable(m_resourceDataClassGuid, base.TableName, m_resourceGuid, m_bIsLoaded);
		}

		/// <summary>
		/// Name-based lookup; a column missing from Columns leaves its field null.
		/// </summary>
		internal void InitVars()
		{
			column_id = base.Columns["_id"];
			column_ResourceGuid = base.Columns["_ResourceGuid"];
			columnVersion = base.Columns["Version"];
			columnMajorVersion = base.Columns["MajorVersion"];
			columnMinorVersion = base.Columns["MinorVersion"];
			columnPMImport = base.Columns["PMImport"];
		}

		/// <summary>
		/// The Add order here sets the ItemArray layout used by AddSoftwareComponentRow; inserting
		/// or reordering columns shifts those positions.
		/// </summary>
		private void InitClass()
		{
			column_id = new DataColumn("_id", typeof(System.Int64), null, System.Data.MappingType.Element);
			base.Columns.Add(column_id);
			column_ResourceGuid = new DataColumn("_ResourceGuid", typeof(System.Guid), null, System.Data.MappingType.Element);
			base.Columns.Add(column_ResourceGuid);
			columnVersion = new DataColumn("Version", typeof(string), null, System.Data.MappingType.Element);
			base.Columns.Add(columnVersion);
			columnMajorVersion = new DataColumn("MajorVersion", typeof(int), null, System.Data.MappingType.Element);
			base.Columns.Add(columnMajorVersion);
			columnMinorVersion = new DataColumn("MinorVersion", typeof(int), null, System.Data.MappingType.Element);
			base.Columns.Add(columnMinorVersion);
			columnPMImport = new DataColumn("PMImport", typeof(bool), null, System.Data.MappingType.Element);
			base.Columns.Add(columnPMImport);
			column_id.AutoIncrement = true;
			column_id.AllowDBNull = false;
			column_id.ReadOnly = true;
			column_ResourceGuid.AllowDBNull = false;
			// A Version longer than 128 characters is rejected with an exception on assignment.
			columnVersion.MaxLength = 128;
		}

		public SoftwareComponentRow NewSoftwareComponentRow()
		{
			return (SoftwareComponentRow)(this.NewRow());
		}

		/// <summary>
		/// Called by DataTable for every new row, which makes the casts to SoftwareComponentRow in
		/// the event overrides hold.
		/// </summary>
		protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
		{
			return new SoftwareComponentRow(builder);
		}

		protected override Type GetRowType()
		{
			return typeof(SoftwareComponentRow);
		}

		/// <summary>
		/// The base handler runs first, so untyped subscribers hear of the change before the typed
		/// event fires.
		/// </summary>
		protected override void OnRowChanged(DataRowChangeEventArgs e)
		{
			base.OnRowChanged(e);
			if ((this.SoftwareComponentRowChanged != null))
			{
				this.SoftwareComponentRowChanged(this, new SoftwareComponentRowChangeEvent(((SoftwareComponentRow)(e.Row)), e.Action));
			}
		}

		protected override void OnRowChanging(DataRowChangeEventArgs e)
		{
			base.OnRowChanging(e);
			if ((this.SoftwareComponentRowChanging != null))
			{
				this.SoftwareComponentRowChanging(this, new SoftwareComponentRowChangeEvent(((SoftwareComponentRow)(e.Row)), e.Action));
			}
		}

		protected override void OnRowDeleted(DataRowChangeEventArgs e)
		{
			base.OnRowDeleted(e);
			if ((this.SoftwareComponentRowDeleted != null))
			{
				this.SoftwareComponentRowDeleted(this, new SoftwareComponentRowChangeEvent(((SoftwareComponentRow)(e.Row)), e.Action));
			}
		}

		protected override void OnRowDeleting(DataRowChangeEventArgs e)
		{
			base.OnRowDeleting(e);
			if ((this.SoftwareComponentRowDeleting != null))
			{
				this.SoftwareComponentRowDeleting(this, new SoftwareComponentRowChangeEvent(((SoftwareComponentRow)(e.Row)), e.Action));
			}
		}

		/// <summary>
		/// Rows.Remove deletes and accepts at once, so the row is gone rather than left marked
		/// Deleted; the deleting and deleted events still fire.
		/// </summary>
		public void RemoveSoftwareComponentRow(SoftwareComponentRow row)
		{
			this.Rows.Remove(row);
		}
		/// <summary>
		/// The as cast returns null when the base singleton row is null or is not a
		/// SoftwareComponentRow.
		/// </summary>
		public SoftwareComponentRow SingletonRow
		{
			get
			{
				return base.SingletonRow as SoftwareComponentRow;
			}
		}

		/// <summary>
		/// Exposes the data class Guid held by the base, the same value CreateInstance passes on to
		/// copies.
		/// </summary>
		public Guid DataClassGuid
		{
			get
			{
				return m_resourceDataClassGuid;
			}
		}
	}

	/// <summary>
	///Represents strongly named DataRow class.
	///</summary>
	[System.Diagnostics.DebuggerStepThrough]
	public class SoftwareComponentRow : DataRow
	{
		/// <summary>
		/// The owning table, cast once in the constructor; all typed properties reach their columns
		/// through it.
		/// </summary>
		private SoftwareComponentDataTable	tableSoftwareComponent;

		internal SoftwareComponentRow(DataRowBuilder rb) : base(rb)
		{
			tableSoftwareComponent = (SoftwareComponentDataTable)Table;
			// Fills a null proposed _ResourceGuid with Guid.Empty so a new row meets the column's
			// non-null rule without the caller setting it.
			if (this.HasVersion(DataRowVersion.Proposed) && this.IsNull(tableSoftwareComponent._ResourceGuidColumn))
				this[tableSoftwareComponent._ResourceGuidColumn.ColumnName] = System.Guid.Empty;
		}

		/// <summary>
		/// długi klucz glowny - _id
		/// </summary>
		[CLSCompliant(false)]
		public long _id 
		{
			get 
			{
				// The key column is read-only, so writes through the setter meet that flag.
				return (long)base[tableSoftwareComponent._idColumn];
			}
			set 
			{
                base[tableSoftwareComponent._idColumn] = (long)value;
			}
		}

		[CLSCompliant(false)]
		public Guid _ResourceGuid
		{
			get 
			{
				return (Guid)this[tableSoftwareComponent._ResourceGuidColumn];
			}
			set 
			{
                this[tableSoftwareComponent._ResourceGuidColumn] = (Guid)value;
			}
		}

		public string Version
		{
			get 
			{
				try 
				{
					// A DBNull Version fails the string cast and surfaces as
					// StrongTypingException; check IsVersionNull first.
					return ((string)(this[this.tableSoftwareComponent.VersionColumn]));
				} 
				catch (System.InvalidCastException e) 
				{
					throw new System.Data.StrongTypingException("Cannot get value because it is DBNull.", e);
				}
			}
			set 
			{
				this[this.tableSoftwareComponent.VersionColumn] = value;
			}
		}

		public int MajorVersion
		{
			get 
			{
				try 
				{
					// Unboxing DBNull to int throws, so a null MajorVersion surfaces as
					// StrongTypingException; IsMajorVersionNull tests for that case.
					return ((int)(this[this.tableSoftwareComponent.MajorVersionColumn]));
				} 
				catch (System.InvalidCastException e) 
				{
					throw new System.Data.StrongTypingException("Cannot get value because it is DBNull.", e);
				}
			}
			set 
			{
				this[this.tableSoftwareComponent.MajorVersionColumn] = value;
			}
		}

		public int MinorVersion
		{
			get 
			{
				try 
				{
					return ((int)(this[this.tableSoftwareComponent.MinorVersionColumn]));
				} 
				catch (System.InvalidCastException e) 
				{
					throw new System.Data.StrongTypingException("Cannot get value because it is DBNull.", e);
				}
			}
			set 
			{
				this[this.tableSoftwareComponent.MinorVersionColumn] = value;
			}
		}

		public bool PMImport
		{
			get 
			{
				try 
				{
					// A null PMImport fails the bool unboxing and surfaces as
					// StrongTypingException; use IsPMImportNull first.
					return ((bool)(this[this.tableSoftwareComponent.PMImportColumn]));
				} 
				catch (System.InvalidCastException e) 
				{
					throw new System.Data.StrongTypingException("Cannot get value because it is DBNull.", e);
				}
			}
			set 
			{
				this[this.tableSoftwareComponent.PMImportColumn] = value;
			}
		}

		public bool IsVersionNull()
		{
			return this.IsNull(this.tableSoftwareComponent.VersionColumn);
		}

		public bool IsPMImportNull()
		{
			return this.IsNull(this.tableSoftwareComponent.PMImportColumn);
		}

		/// <summary>
		/// After this, the Version getter throws until a value is assigned again.
		/// </summary>
		public void SetVersionNull()
		{
			this[this.tableSoftwareComponent.VersionColumn] = System.Convert.DBNull;
		}

		public bool IsMajorVersionNull()
		{
			return this.IsNull(this.tableSoftwareComponent.MajorVersionColumn);
		}

		public void SetMajorVersionNull()
		{
			this[this.tableSoftwareComponent.MajorVersionColumn] = System.Convert.DBNull;
		}

		public bool IsMinorVersionNull()
		{
			return this.IsNull(this.tableSoftwareComponent.MinorVersionColumn);
		}

		public void SetMinorVersionNull()
		{
			this[this.tableSoftwareComponent.MinorVersionColumn] = System.Convert.DBNull;
		}
	}

	/// <summary>
	///Row event argument class
	///</summary>
	[System.Diagnostics.DebuggerStepThrough]
	public class SoftwareComponentRowChangeEvent : EventArgs
	{
		private SoftwareComponentRow eventRow;

		private DataRowAction eventAction;

		/// <summary>
		/// Stores the typed row and the DataRowAction exactly as DataTable reported them.
		/// </summary>
		public SoftwareComponentRowChangeEvent(SoftwareComponentRow row, DataRowAction action)
		{
			this.eventRow = row;
			this.eventAction = action;
		}

		public SoftwareComponentRow Row
		{
			get
			{
				return this.eventRow;
			}
		}

		public DataRowAction Action
		{
			get
			{
				return this.eventAction;
			}
		}
	}
}
