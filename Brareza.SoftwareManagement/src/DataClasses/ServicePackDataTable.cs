/*
 * Defines a typed DataTable, built on ResourceDataTable, that holds service pack rows with an
 * auto-increment _id, a non-null _ResourceGuid, an InfoUrl capped at 4000 characters and a
 * ReleaseDate. InitClass builds the columns when a table is constructed normally or through
 * CreateInstance. After deserialization or Clone, InitVars finds the existing columns by name and
 * stores them in the column fields. ServicePackRow reads and writes only through those fields, so
 * they must be set before any row exists. DataTable's row change and delete notifications are
 * raised again as typed events that carry a ServicePackRowChangeEvent.
 */
using System;
using System.Data;
using System.Collections;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using System.ComponentModel;
using Brareza.Resource;

namespace Brareza.SoftwareManagement.DataClasses
{
	/// <summary>
	/// Every constructor path ends by setting the four column fields, because they are the only way
	/// ServicePackRow reaches its columns.
	/// </summary>
	[Serializable]
	[System.Diagnostics.DebuggerStepThrough]
	public class ServicePackDataTable : ResourceDataTable, IEnumerable
	{
		/// <summary>
		/// Key column, set in InitClass to auto-increment, non-null and read-only; with
		/// DataColumn's default seed 0 and step 1, the first row added gets 0 and the next gets 1.
		/// </summary>
		private DataColumn		column_id;
		private DataColumn		column_ResourceGuid;
		private DataColumn		columnInfoUrl;
		private DataColumn		columnReleaseDate;

		/// <summary>
		/// Public path: builds a fresh column schema through InitClass for a table tied to the
		/// given data class.
		/// </summary>
		public ServicePackDataTable(ResourceDataClass dataClass) : base(dataClass)
		{
			InitClass();
		}

		/// <summary>
		/// Used by CreateInstance; it receives the class Guid, table name, resource Guid and loaded
		/// flag directly and also builds a fresh schema.
		/// </summary>
		protected ServicePackDataTable(Guid resourceDataClassGuid, string tableName, Guid resourceGuid, bool isLoaded) : base(	resourceDataClassGuid,
																																							tableName, 
																																							resourceGuid, 
																																							isLoaded)
		{
			InitClass();
		}

		/// <summary>
		/// Deserialization path; the base restores the columns, and the column fields are bound to
		/// them here.
		/// </summary>
		protected ServicePackDataTable(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			InitVars();
		}

		/// <summary>
		/// Typed view of the base singleton row; the as cast yields null when the base returns null
		/// or a row of another type.
		/// </summary>
		public ServicePackRow SingletonRow
		{
			get{
				return base.SingletonRow as ServicePackRow;
			}
		}

		/// <summary>
		/// Hidden from property grids; it equals Rows.Count, which still includes rows marked
		/// Deleted until changes are accepted.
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

		internal DataColumn InfoUrlColumn
		{
			get
			{
				return columnInfoUrl;
			}
		}

		internal DataColumn ReleaseDateColumn
		{
			get
			{
				return columnReleaseDate;
			}
		}

		/// <summary>
		/// Casts without checks; an index outside 0..Count-1 fails in the underlying Rows indexer.
		/// </summary>
		public ServicePackRow this[int index]
		{
			get
			{
				return (ServicePackRow)this.Rows[index];
			}
		}

		/// <summary>
		/// These four events are raised by the OnRow overrides below, after base handling, each
		/// wrapping the same row and action.
		/// </summary>
		public event ServicePackRowChangeEventHandler ServicePackRowChanged;

		public event ServicePackRowChangeEventHandler ServicePackRowChanging;

		public event ServicePackRowChangeEventHandler ServicePackRowDeleted;

		public event ServicePackRowChangeEventHandler ServicePackRowDeleting;

		/// <summary>
		/// Meant for a row from NewServicePackRow; Rows.Add rejects a row that belongs to another
		/// table or is already in this one.
		/// </summary>
		public void AddServicePackRow(ServicePackRow row)
		{
			this.Rows.Add(row);
		}

		public ServicePackRow AddServicePackRow(string InfoUrl, System.DateTime ReleaseDate)
		{
			ServicePackRow rowServicePackRow = (ServicePackRow)(this.NewRow());
			// Values follow the column order from InitClass: 0 _id, 1 _ResourceGuid, 2 InfoUrl, 3
			// ReleaseDate; the null at 0 keeps the auto-increment value NewRow assigned, and
			// Guid.Empty satisfies the non-null rule on _ResourceGuid.
			rowServicePackRow.ItemArray = new object[]{
                                                      null,
                                                      System.Guid.Empty,
                                                      InfoUrl,
                                                      ReleaseDate};
			this.Rows.Add(rowServicePackRow);
			return rowServicePackRow;
		}

		/// <summary>
		/// Yields the rows as plain objects in collection order; callers cast each one to
		/// ServicePackRow.
		/// </summary>
		public IEnumerator GetEnumerator()
		{
			return this.Rows.GetEnumerator();
		}

		/// <summary>
		/// base.Clone copies the structure into the instance from CreateInstance; InitVars then
		/// sets the fields by name so the clone's typed accessors use the clone's columns, not this
		/// table's.
		/// </summary>
		public override DataTable Clone()
		{
			ServicePackDataTable cln = (ServicePackDataTable)(base.Clone());
			cln.InitVars();
			return cln;
		}

		/// <summary>
		/// Passes on the class Guid, table name, resource Guid and loaded flag so the clone is tied
		/// to the same resource.
		/// </summary>
		protected override DataTable CreateInstance()
		{
			return new ServicePackDataTable(m_resourceDataClassGuid, base.TableName, m_resourceGuid, m_bIsLoaded);
		}

		/// <summary>
		/// Looks columns up by name; a name missing from Columns leaves its field null.
		/// </summary>
		internal void InitVars()
		{
			column_id = base.Columns["_id"];
			column_ResourceGuid = base.Columns["_ResourceGuid"];
			columnInfoUrl = base.Columns["InfoUrl"];
			columnReleaseDate = base.Columns["ReleaseDate"];
		}

		/// <summary>
		/// The order of these Add calls fixes the ItemArray positions used by AddServicePackRow, so
		/// changing it breaks that array.
		/// </summary>
		private void InitClass()
		{
			column_id = new DataColumn("_id", typeof(System.Int64), null, System.Data.MappingType.Element);
			base.Columns.Add(column_id);
			column_ResourceGuid = new DataColumn("_ResourceGuid", typeof(System.Guid), null, System.Data.MappingType.Element);
			base.Columns.Add(column_ResourceGuid);
			columnInfoUrl = new DataColumn("InfoUrl", typeof(string), null, System.Data.MappingType.Element);
			base.Columns.Add(columnInfoUrl);
			columnReleaseDate = new DataColumn("ReleaseDate", typeof(System.DateTime), null, System.Data.MappingType.Element);
			base.Columns.Add(columnReleaseDate);
			column_id.AutoIncrement = true;
			column_id.AllowDBNull = false;
			column_id.ReadOnly = true;
			column_ResourceGuid.AllowDBNull = false;
			// An InfoUrl longer than 4000 characters is rejected with an exception when it is
			// assigned.
			columnInfoUrl.MaxLength = 4000;
		}

		public ServicePackRow NewServicePackRow()
		{
			return (ServicePackRow)(this.NewRow());
		}

		/// <summary>
		/// DataTable calls this for every new row, so each row in this table is a ServicePackRow
		/// and the casts in the event overrides hold.
		/// </summary>
		protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
		{
			return new ServicePackRow(builder);
		}

		protected override Type GetRowType()
		{
			return typeof(ServicePackRow);
		}

		/// <summary>
		/// Each override runs the base handler first, so untyped RowChanged subscribers are told
		/// before the typed event fires.
		/// </summary>
		protected override void OnRowChanged(DataRowChangeEventArgs e)
		{
			base.OnRowChanged(e);
			if ((this.ServicePackRowChanged != null))
			{
				this.ServicePackRowChanged(this, new ServicePackRowChangeEvent(((ServicePackRow)(e.Row)), e.Action));
			}
		}

		protected override void OnRowChanging(DataRowChangeEventArgs e)
		{
			base.OnRowChanging(e);
			if ((this.ServicePackRowChanging != null))
			{
				this.ServicePackRowChanging(this, new ServicePackRowChangeEvent(((ServicePackRow)(e.Row)), e.Action));
			}
		}

		protected override void OnRowDeleted(DataRowChangeEventArgs e)
		{
			base.OnRowDeleted(e);
			if ((this.ServicePackRowDeleted != null))
			{
				this.ServicePackRowDeleted(this, new ServicePackRowChangeEvent(((ServicePackRow)(e.Row)), e.Action));
			}
		}

		protected override void OnRowDeleting(DataRowChangeEventArgs e)
		{
			base.OnRowDeleting(e);
			if ((this.ServicePackRowDeleting != null))
			{
				this.ServicePackRowDeleting(this, new ServicePackRowChangeEvent(((ServicePackRow)(e.Row)), e.Action));
			}
		}

		/// <summary>
		/// Rows.Remove deletes and accepts in one step, so the row leaves the table instead of
		/// staying marked Deleted; the deleting and deleted events still fire.
		/// </summary>
		public void RemoveServicePackRow(ServicePackRow row)
		{
			this.Rows.Remove(row);
		}
	}

	/// <summary>
	///Represents strongly named DataRow class.
	///</summary>
	[System.Diagnostics.DebuggerStepThrough]
	public class ServicePackRow : DataRow
	{
		/// <summary>
		/// The owning table, cast once at construction; every property reaches its column through
		/// this field.
		/// </summary>
		private ServicePackDataTable	tableServicePack;

		internal ServicePackRow(DataRowBuilder rb) : base(rb)
		{
			// Sets Guid.Empty when a new row's proposed values hold null for _ResourceGuid, so the
			// row can be added even if the caller never sets it.
			tableServicePack = (ServicePackDataTable)Table;
			if (this.HasVersion(DataRowVersion.Proposed) && this.IsNull(tableServicePack._ResourceGuidColumn))
				this[tableServicePack._ResourceGuidColumn.ColumnName] = System.Guid.Empty;
		}

		/// <summary>
		/// długi klucz glowny - _id
		/// </summary>
		[CLSCompliant(false)]
		public long _id 
		{
			get 
			{
				// The setter writes to a column marked read-only in InitClass.
				return (long)base[tableServicePack._idColumn];
			}
			set 
			{
                base[tableServicePack._idColumn] = (long)value;
			}
		}

		[CLSCompliant(false)]
		public Guid _ResourceGuid
		{
			get 
			{
				return (Guid)this[tableServicePack._ResourceGuidColumn];
			}
			set 
			{
                this[tableServicePack._ResourceGuidColumn] = (Guid)value;
			}
		}

		public string InfoUrl
		{
			get 
			{
				// Casting DBNull to string throws InvalidCastException, which is reported as
				// StrongTypingException; call IsInfoUrlNull first when the value may be absent.
				try 
				{
					return ((string)(this[this.tableServicePack.InfoUrlColumn]));
				} 
				catch (System.InvalidCastException e) 
				{
					throw new System.Data.StrongTypingException("Cannot get value because it is DBNull.", e);
				}
			}
			set 
			{
				this[this.tableServicePack.InfoUrlColumn] = value;
			}
		}

		public System.DateTime ReleaseDate
		{
			get 
			{
				try 
				{
					return ((System.DateTime)(this[this.tableServicePack.ReleaseDateColumn]));
				} 
				catch (System.InvalidCastException e) 
				{
					throw new System.Data.StrongTypingException("Cannot get value because it is DBNull.", e);
				}
			}
			set 
			{
				this[this.tableServicePack.ReleaseDateColumn] = value;
			}
		}

		public bool IsInfoUrlNull()
		{
			return this.IsNull(this.tableServicePack.InfoUrlColumn);
		}

		/// <summary>
		/// Stores DBNull, after which the InfoUrl getter throws until a value is assigned again.
		/// </summary>
		public void SetInfoUrlNull()
		{
			this[this.tableServicePack.InfoUrlColumn] = System.Convert.DBNull;
		}

		public bool IsReleaseDateNull()
		{
			return this.IsNull(this.tableServicePack.ReleaseDateColumn);
		}

		public void SetReleaseDateNull()
		{
			this[this.tableServicePack.ReleaseDateColumn] = System.Convert.DBNull;
		}
	}

	/// <summary>
	///Row event argument class
	///</summary>
	[System.Diagnostics.DebuggerStepThrough]
	public class ServicePackRowChangeEvent : EventArgs
	{
		private ServicePackRow eventRow;

		private DataRowAction eventAction;

		/// <summary>
		/// Holds the typed row and the DataRowAction that DataTable reported, unchanged.
		/// </summary>
		public ServicePackRowChangeEvent(ServicePackRow row, DataRowAction action)
		{
			this.eventRow = row;
			this.eventAction = action;
		}

		public ServicePackRow Row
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
