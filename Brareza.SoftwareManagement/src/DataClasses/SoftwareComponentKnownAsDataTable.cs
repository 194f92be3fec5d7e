/*
 * Defines a typed DataTable of alternate names for a software component, with three columns: an
 * auto-increment _id, a non-null _ResourceGuid and a Name string. InitClass builds the schema on
 * normal construction and in CreateInstance. InitVars finds the columns again by name after
 * deserialization or Clone, because SoftwareComponentKnownAsRow reads values only through the
 * column fields. AddKnownAsEntry fills columns by name rather than by ItemArray position.
 * DataTable's row notifications are raised again as typed SoftwareComponentKnownAsRowChangeEvent
 * events.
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
	/// All constructor paths end by setting the three column fields that the row class relies on.
	/// </summary>
	[Serializable]
	[System.Diagnostics.DebuggerStepThrough]
	public class SoftwareComponentKnownAsDataTable : ResourceDataTable, IEnumerable
	{
		private DataColumn		column_id;
		private DataColumn		column_ResourceGuid;
		private DataColumn		columnName;

		/// <summary>
		/// Public path: creates the columns from scratch through InitClass for a table owned by the
		/// given data class.
		/// </summary>
		public SoftwareComponentKnownAsDataTable(ResourceDataClass dataClass) : base(dataClass)
		{
			InitClass();
		}

		/// <summary>
		/// Used by CreateInstance with the base state values; it also builds a fresh schema.
		/// </summary>
		protected SoftwareComponentKnownAsDataTable(Guid resourceDataClassGuid, string tableName, Guid resourceGuid, bool isLoaded) : 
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
		protected SoftwareComponentKnownAsDataTable(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			InitVars();
		}

		/// <summary>
		/// Hidden from property grids; it includes rows marked Deleted until changes are accepted.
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

		internal DataColumn NameColumn
		{
			get
			{
				return columnName;
			}
		}

		/// <summary>
		/// Unchecked cast; an index outside 0..Count-1 fails in the Rows indexer.
		/// </summary>
		public SoftwareComponentKnownAsRow this[int index]
		{
			get
			{
				return (SoftwareComponentKnownAsRow)this.Rows[index];
			}
		}
 
		/// <summary>
		/// Raised by the OnRow overrides after the base handlers, each carrying the same row and
		/// action.
		/// </summary>
		public event SoftwareComponentKnownAsRowChangeEventHandler SoftwareComponentKnownAsRowChanged;

		public event SoftwareComponentKnownAsRowChangeEventHandler SoftwareComponentKnownAsRowChanging;

		public event SoftwareComponentKnownAsRowChangeEventHandler SoftwareComponentKnownAsRowDeleted;

		public event SoftwareComponentKnownAsRowChangeEventHandler SoftwareComponentKnownAsRowDeleting;

		/// <summary>
		/// Rows.Add rejects a row that belongs to another table or is already in this one.
		/// </summary>
		public void AddKnownAsEntry(SoftwareComponentKnownAsRow row)
		{
			this.Rows.Add(row);
		}

		public SoftwareComponentKnownAsRow AddKnownAsEntry(string Name)
		{
			SoftwareComponentKnownAsRow rowSoftwareComponentKnownAsRow = (SoftwareComponentKnownAsRow)(this.NewRow());
			// _id keeps the auto-increment value assigned by NewRow.
			rowSoftwareComponentKnownAsRow["_ResourceGuid"] = System.Guid.Empty;
			// Assigning by column name does not depend on column order; Name has no length limit
			// set in InitClass.
			rowSoftwareComponentKnownAsRow["Name"] = Name;
			this.Rows.Add(rowSoftwareComponentKnownAsRow);
			return rowSoftwareComponentKnownAsRow;
		}

		public IEnumerator GetEnumerator()
		{
			return this.Rows.GetEnumerator();
		}

		/// <summary>
		/// base.Clone creates the copy through CreateInstance; InitVars then binds the copy's
		/// fields to its own columns.
		/// </summary>
		public override DataTable Clone()
		{
			SoftwareComponentKnownAsDataTable cln = (SoftwareComponentKnownAsDataTable)(base.Clone());
			cln.InitVars();
			return cln;
		}

		/// <summary>
		/// Passes on the class Guid, table name, resource Guid and loaded flag so the copy stays
		/// tied to the same resource.
		/// </summary>
		protected override DataTable CreateInstance()
		{
			return new SoftwareComponentKnownAsDataTable(m_resourceDataClassGuid, base.TableName, m_resourceGuid, m_bIsLoaded);
		}

		/// <summary>
		/// Name-based lookup; a column absent from Columns leaves its field null.
		/// </summary>
		internal void InitVars()
		{
			column_id = base.Columns["_id"];
			column_ResourceGuid = base.Columns["_ResourceGuid"];
			columnName = base.Columns["Name"];
		}

		private void InitClass()
		{
			column_id = new DataColumn("_id", typeof(System.Int64), null, System.Data.MappingType.Element);
			base.Columns.Add(column_id);
			column_ResourceGuid = new DataColumn("_ResourceGuid", typeof(System.Guid), null, System.Data.MappingType.Element);
			base.Columns.Add(column_ResourceGuid);
			columnName = new DataColumn("Name", typeof(string), null, System.Data.MappingType.Element);
			base.Columns.Add(columnName);
			column_id.AutoIncrement = true;
			// Unlike the other tables, _id may be null here.
			column_id.AllowDBNull = true;
			column_id.ReadOnly = true;
			column_ResourceGuid.AllowDBNull = false;
		}

		public SoftwareComponentKnownAsRow NewSoftwareComponentKnownAs()
		{
			return (SoftwareComponentKnownAsRow)(this.NewRow());
		}

		/// <summary>
		/// Every new row is built here, so the casts to SoftwareComponentKnownAsRow in the event
		/// overrides hold.
		/// </summary>
		protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
		{
			return new SoftwareComponentKnownAsRow(builder);
		}

		protected override Type GetRowType()
		{
			return typeof(SoftwareComponentKnownAsRow);
		}

		/// <summary>
		/// The base handler runs first, so untyped subscribers see the change before the typed
		/// event.
		/// </summary>
		protected override void OnRowChanged(DataRowChangeEventArgs e)
		{
			base.OnRowChanged(e);
			if ((this.SoftwareComponentKnownAsRowChanged != null))
			{
				this.SoftwareComponentKnownAsRowChanged(this, new SoftwareComponentKnownAsRowChangeEvent(((SoftwareComponentKnownAsRow)(e.Row)), e.Action));
			}
		}

		protected override void OnRowChanging(DataRowChangeEventArgs e)
		{
			base.OnRowChanging(e);
			if ((this.SoftwareComponentKnownAsRowChanging != null))
			{
				this.SoftwareComponentKnownAsRowChanging(this, new SoftwareComponentKnownAsRowChangeEvent(((SoftwareComponentKnownAsRow)(e.Row)), e.Action));
			}
		}

		protected override void OnRowDeleted(DataRowChangeEventArgs e)
		{
			base.OnRowDeleted(e);
			if ((this.SoftwareComponentKnownAsRowDeleted != null))
			{
				this.SoftwareComponentKnownAsRowDeleted(this, new SoftwareComponentKnownAsRowChangeEvent(((SoftwareComponentKnownAsRow)(e.Row)), e.Action));
			}
		}

		protected override void OnRowDeleting(DataRowChangeEventArgs e)
		{
			base.OnRowDeleting(e);
			if ((this.SoftwareComponentKnownAsRowDeleting != null))
			{
				this.SoftwareComponentKnownAsRowDeleting(this, new SoftwareComponentKnownAsRowChangeEvent(((SoftwareComponentKnownAsRow)(e.Row)), e.Action));
			}
		}

		/// <summary>
		/// Rows.Remove deletes and accepts in one step, so the row does not remain marked Deleted;
		/// the deleting and deleted events still fire.
		/// </summary>
		public void RemoveSoftwareComponentKnownAsRow(SoftwareComponentKnownAsRow row)
		{
			this.Rows.Remove(row);
		}
	}

	/// <summary>
	///Represents strongly named DataRow class.
	///</summary>
	[System.Diagnostics.DebuggerStepThrough]
	public class SoftwareComponentKnownAsRow : DataRow
	{
		/// <summary>
		/// The owning table, cast once in the constructor; every property reaches its column
		/// through it.
		/// </summary>
		private SoftwareComponentKnownAsDataTable	tableSoftwareComponentKnownAs;

		internal SoftwareComponentKnownAsRow(DataRowBuilder rb) : base(rb)
		{
			tableSoftwareComponentKnownAs = (SoftwareComponentKnownAsDataTable)Table;
			// Seeds an empty resource Guid, when none is set, so the non-null rule on
			// _ResourceGuid holds from creation.
			if (this.HasVersion(DataRowVersion.Proposed) && this.IsNull(tableSoftwareComponentKnownAs._ResourceGuidColumn))
				this[tableSoftwareComponentKnownAs._ResourceGuidColumn.ColumnName] = System.Guid.Empty;
		}

		/// <summary>
		/// długi klucz glowny - _id
		/// </summary>
		[CLSCompliant(false)]
		public long _id 
		{
			get 
			{
				// Because this column allows null, reading _id from a row whose key is DBNull
				// fails the long cast.
				return (long)base[tableSoftwareComponentKnownAs._idColumn];
			}
			set 
			{
                base[tableSoftwareComponentKnownAs._idColumn] = (long)value;
			}
		}

		[CLSCompliant(false)]
		public Guid _ResourceGuid
		{
			get 
			{
				return (Guid)this[tableSoftwareComponentKnownAs._ResourceGuidColumn];
			}
			set 
			{
                this[tableSoftwareComponentKnownAs._ResourceGuidColumn] = (Guid)value;
			}
		}

		public string Name
		{
			get 
			{
				try 
				{
					// A null Name reads as string.Empty instead of throwing, so this getter cannot
					// tell a null Name from an empty one.
					return this.IsNull(this.tableSoftwareComponentKnownAs.NameColumn) ? string.Empty : ((string)(this[this.tableSoftwareComponentKnownAs.NameColumn]));
				} 
				catch (System.InvalidCastException e) 
				{
					throw new System.Data.StrongTypingException("Cannot get value because it is DBNull.", e);
				}
			}
			set 
			{
				this[this.tableSoftwareComponentKnownAs.NameColumn] = value;
			}
		}
	}

	/// <summary>
	///Row event argument class
	///</summary>
	[System.Diagnostics.DebuggerStepThrough]
	public class SoftwareComponentKnownAsRowChangeEvent : EventArgs
	{
		private SoftwareComponentKnownAsRow eventRow;
		private DataRowAction eventAction;

		/// <summary>
		/// Keeps the typed row and the DataRowAction exactly as DataTable reported them.
		/// </summary>
		public SoftwareComponentKnownAsRowChangeEvent(SoftwareComponentKnownAsRow row, DataRowAction action)
		{
			this.eventRow = row;
			this.eventAction = action;
		}

		public SoftwareComponentKnownAsRow Row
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
