/*
 * Keeps name entries for a resource. ProductKnownAsDataClass returns a ProductKnownAsDataTable
 * loaded for a resource guid, whose rows hold an auto-numbered _id, the owning _ResourceGuid and a
 * Name. The table creates its three columns in InitClass and rebinds them with InitVars after
 * Clone or deserialization. ProductKnownAsRow reads Name as string.Empty when it is DBNull. Each
 * base row event is forwarded to a typed event after base handling.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Runtime.Serialization;
using Brareza.Resource;

namespace Brareza.SoftwareManagement.DataClasses
{
	[System.Runtime.InteropServices.GuidAttribute("E60F103B-0123-4c7d-89CC-9EAA2A786E90")]		
	public class ProductKnownAsDataClass : ResourceDataClass
	{
		/// <summary>
		/// Each call creates a new table bound to this data class and loads the given resource's
		/// rows into it.
		/// </summary>
		public override IResourceDataTable GetResourceTable(System.Guid resourceGuid)
		{
			ProductKnownAsDataTable table = new ProductKnownAsDataTable(this);
			table.Load(resourceGuid);
			return table;
		}

	}

	/// <summary>
	///Represents the strongly named DataTable class.
	///</summary>
	[Serializable()]
	[System.Diagnostics.DebuggerStepThrough()]
	public class ProductKnownAsDataTable : ResourceDataTable, IEnumerable
	{

		#region Index and MemberVariables

		/// <summary>
		/// Bound by InitClass or InitVars; the row properties read their columns through these
		/// fields.
		/// </summary>
		private DataColumn column_id;

		private DataColumn column_ResourceGuid;

		private DataColumn columnName;

		#endregion

		#region Constructors

		/// <summary>
		/// The columns exist once this returns, before Load adds rows.
		/// </summary>
		public ProductKnownAsDataTable(ResourceDataClass dataClass) :
			base(dataClass)
		{
			this.InitClass();
		}

		/// <summary>
		/// CreateInstance uses this so a copy keeps this table's resource binding and table name
		/// while getting fresh columns.
		/// </summary>
		protected ProductKnownAsDataTable(System.Guid resourceDataClassGuid, string tableName, System.Guid resourceGuid, bool isLoaded) :
			base(resourceDataClassGuid, tableName, resourceGuid, isLoaded)
		{
			this.InitClass();
		}

		/// <summary>
		/// Deserialization constructor; InitVars binds the column fields after the base has restored
		/// the columns.
		/// </summary>
		protected ProductKnownAsDataTable(SerializationInfo info, StreamingContext context) :
			base(info, context)
		{
			this.InitVars();
		}

		#endregion

		#region Properties

		/// <summary>
		/// Counts rows marked Deleted too, until their changes are accepted.
		/// </summary>
		[Browsable(false)]
		public int Count
		{
			get
			{
				return this.Rows.Count;
			}
		}

		#endregion

		#region Columns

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

		internal DataColumn NameColumn
		{
			get
			{
				return this.columnName;
			}
		}

		#endregion

		/// <summary>
		///Looks up a specific row by index.
		///</summary>
		public ProductKnownAsRow this[int index]
		{
			get
			{
				// An index outside 0 to Count - 1 throws from Rows.
				return ((ProductKnownAsRow)(this.Rows[index]));
			}
		}

		public event ProductKnownAsRowChangeEventHandler ProductKnownAsRowChanged;

		public event ProductKnownAsRowChangeEventHandler ProductKnownAsRowChanging;

		public event ProductKnownAsRowChangeEventHandler ProductKnownAsRowDeleted;

		public event ProductKnownAsRowChangeEventHandler ProductKnownAsRowDeleting;

		/// <summary>
		///Adds a new ProductKnownAsRow to the given table.
		///</summary>
		public void AddKnownAsEntry(ProductKnownAsRow row)
		{
			// Rows.Add rejects a row owned by another table or already added to this one.
			this.Rows.Add(row);
		}

		public ProductKnownAsRow AddKnownAsEntry(string Name)
		{
			ProductKnownAsRow rowKnownAsEntry = ((ProductKnownAsRow)(this.NewRow()));
			// _id keeps the auto-increment value assigned by NewRow.
			// Guid.Empty is a placeholder until the owning resource is set; the column rejects
			// DBNull.
			rowKnownAsEntry["_ResourceGuid"] = System.Guid.Empty;
			rowKnownAsEntry["Name"] = Name;
			// Adding the row raises the changing and changed events with action Add.
			this.Rows.Add(rowKnownAsEntry);
			return rowKnownAsEntry;
		}



		public IEnumerator GetEnumerator()
		{
			return this.Rows.GetEnumerator();
		}

		public override DataTable Clone()
		{
			// base.Clone builds the copy through CreateInstance; InitVars then points the fields
			// at the copy's own columns.
			ProductKnownAsDataTable cln = ((ProductKnownAsDataTable)(base.Clone()));
			cln.InitVars();
			return cln;
		}

		protected override DataTable CreateInstance()
		{
			return new ProductKnownAsDataTable(m_resourceDataClassGuid, this.TableName, m_resourceGuid, m_bIsLoaded);
		}

		internal void InitVars()
		{
			// Looks columns up by name only, so a column missing from the schema leaves its field
			// null.
			this.column_id = base.Columns["_id"];
			this.column_ResourceGuid = base.Columns["_ResourceGuid"];
			this.columnName = base.Columns["Name"];
		}

		private void InitClass()
		{
			// AddKnownAsEntry fills columns by name, so the order here does not affect it.
			this.column_id = new DataColumn("_id", typeof(long), null, MappingType.Element);
			base.Columns.Add(this.column_id);
			this.column_ResourceGuid = new DataColumn("_ResourceGuid", typeof(System.Guid), null, MappingType.Element);
			base.Columns.Add(this.column_ResourceGuid);
			this.columnName = new DataColumn("Name", typeof(string), null, MappingType.Element);
			base.Columns.Add(this.columnName);
			// _id is generated and read-only. _ResourceGuid rejects DBNull, which is why new rows
			// get Guid.Empty.
			this.column_id.AutoIncrement = true;
			this.column_id.AllowDBNull = true;
			this.column_id.ReadOnly = true;
			this.column_ResourceGuid.AllowDBNull = false;
		}

		public ProductKnownAsRow NewProductKnownAs()
		{
			// Returns a detached row that joins the table only through AddKnownAsEntry(row).
			return ((ProductKnownAsRow)(this.NewRow()));
		}


		protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
		{
			return new ProductKnownAsRow(builder);
		}

		protected override System.Type GetRowType()
		{
			return typeof(ProductKnownAsRow);
		}

		protected override void OnRowChanged(DataRowChangeEventArgs e)
		{
			// Base handling runs first, then the typed event fires only when it has subscribers;
			// the other three overrides keep the same order.
			base.OnRowChanged(e);
			if ((this.ProductKnownAsRowChanged != null))
			{
				this.ProductKnownAsRowChanged(this, new ProductKnownAsRowChangeEvent(((ProductKnownAsRow)(e.Row)), e.Action));
			}
		}

		protected override void OnRowChanging(DataRowChangeEventArgs e)
		{
			base.OnRowChanging(e);
			if ((this.ProductKnownAsRowChanging != null))
			{
				this.ProductKnownAsRowChanging(this, new ProductKnownAsRowChangeEvent(((ProductKnownAsRow)(e.Row)), e.Action));
			}
		}

		protected override void OnRowDeleted(DataRowChangeEventArgs e)
		{
			base.OnRowDeleted(e);
			if ((this.ProductKnownAsRowDeleted != null))
			{
				this.ProductKnownAsRowDeleted(this, new ProductKnownAsRowChangeEvent(((ProductKnownAsRow)(e.Row)), e.Action));
			}
		}

		protected override void OnRowDeleting(DataRowChangeEventArgs e)
		{
			base.OnRowDeleting(e);
			if ((this.ProductKnownAsRowDeleting != null))
			{
				this.ProductKnownAsRowDeleting(this, new ProductKnownAsRowChangeEvent(((ProductKnownAsRow)(e.Row)), e.Action));
			}
		}

		public void RemoveProductKnownAsRow(ProductKnownAsRow row)
		{
			// Rows.Remove drops the row outright rather than marking it Deleted.
			this.Rows.Remove(row);
		}
	}

	/// <summary>
	///Represents strongly named DataRow class.
	///</summary>
	[System.Diagnostics.DebuggerStepThrough()]
	public class ProductKnownAsRow : DataRow
	{
		private ProductKnownAsDataTable tableProductKnownAs;

		/// <summary>
		/// Guid.Empty fills the non-null _ResourceGuid of a new row as soon as it is created.
		/// </summary>
		internal ProductKnownAsRow(DataRowBuilder rb) :
			base(rb)
		{
			// Caches the owning table for the column lookups in the properties below.
			this.tableProductKnownAs = ((ProductKnownAsDataTable)(this.Table));
			if (this.HasVersion(DataRowVersion.Proposed) && this.IsNull(this.tableProductKnownAs._ResourceGuidColumn))
				this[this.tableProductKnownAs._ResourceGuidColumn.ColumnName] = Guid.Empty;
		}

		#region Properties

		[CLSCompliant(false)]
		public long _id
		{
			get
			{
				// Cast directly, so a DBNull value throws InvalidCastException.
				return ((long)(this[this.tableProductKnownAs._idColumn]));
			}
			set
			{
				this[this.tableProductKnownAs._idColumn] = value;
			}
		}

		[CLSCompliant(false)]
		public System.Guid _ResourceGuid
		{
			get
			{
				return ((System.Guid)(this[this.tableProductKnownAs._ResourceGuidColumn]));
			}
			set
			{
				this[this.tableProductKnownAs._ResourceGuidColumn] = value;
			}
		}

		public string Name
		{
			// DBNull reads as string.Empty, so callers cannot tell an empty name from a missing
			// one.
			get
			{
				try
				{
					if ((this.IsNull(this.tableProductKnownAs.NameColumn) != true))
					{
						return ((string)(this[this.tableProductKnownAs.NameColumn]));
					}
					else
					{
						return string.Empty;
					}
				}
				catch (System.InvalidCastException e)
				{
					throw new StrongTypingException("Cannot get value because it is DBNull.", e);
				}
			}
			set
			{
				this[this.tableProductKnownAs.NameColumn] = value;
			}
		}
		#endregion
	}

	/// <summary>
	/// Event data created by the table's four On... overrides, holding the row and the action from
	/// the base event.
	/// </summary>
	[System.Diagnostics.DebuggerStepThrough()]
	public class ProductKnownAsRowChangeEvent : EventArgs
	{
		private ProductKnownAsRow eventRow;

		private DataRowAction eventAction;

		public ProductKnownAsRowChangeEvent(ProductKnownAsRow row, DataRowAction action)
		{
			this.eventRow = row;
			this.eventAction = action;
		}

		public ProductKnownAsRow Row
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
