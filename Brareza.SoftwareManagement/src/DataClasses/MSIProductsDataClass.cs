/*
 * Defines product records for a resource, keyed by product, package and upgrade codes.
 * MSIProductsDataClass hands out a table loaded for a given resource guid, MSIProductsDataTable
 * holds the eight typed columns, and MSIProductsRow reads and writes them, with null checks for
 * the optional fields. The table builds its columns in InitClass when it is constructed, and only
 * rebinds the column fields with InitVars after Clone or deserialization. Rows the table creates
 * come from NewRowFromBuilder, so the indexer's cast to MSIProductsRow holds. Each base row event
 * is forwarded, after base handling, to the matching typed event with an
 * MSIProductsRowChangeEvent.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Runtime.Serialization;
using Brareza.Resource;

namespace Brareza.SoftwareManagement.DataClasses
{
	[System.Runtime.InteropServices.GuidAttribute("fdf0dbba-c19d-49e4-b310-beb411eb7f10")]		
	public class MSIProductsDataClass : ResourceDataClass
	{
		/// <summary>
		/// Each call builds a new table bound to this data class and loads the given resource's
		/// rows into it; no table is kept between calls.
		/// </summary>
		public override IResourceDataTable GetResourceTable(System.Guid resourceGuid)
		{
			MSIProductsDataTable table = new MSIProductsDataTable(this);
			table.Load(resourceGuid);
			return table;
		}
	}

	/// <summary>
	///Represents the strongly named DataTable class.
	///</summary>
	[Serializable()]
	[System.Diagnostics.DebuggerStepThrough()]
	public class MSIProductsDataTable : ResourceDataTable, IEnumerable
	{

		#region Index and MemberVariables

		/// <summary>
		/// The column fields are bound by InitClass or InitVars; every row accessor and null check
		/// goes through them.
		/// </summary>
		private DataColumn column_id;

		private DataColumn column_ResourceGuid;

		private DataColumn columnMsiProductCode;

		private DataColumn columnMsiPackageCode;

		private DataColumn columnMsiUpgradeCode;

		private DataColumn columnLanguage;

		private DataColumn columnInstallDate;

		private DataColumn columnUserGuid;

		#endregion

		#region Constructors

		/// <summary>
		/// The columns exist as soon as this returns, before Load adds rows.
		/// </summary>
		public MSIProductsDataTable(ResourceDataClass dataClass) :
			base(dataClass)
		{
			this.InitClass();
		}

		/// <summary>
		/// CreateInstance uses this so the copy keeps the data class guid, table name, resource
		/// guid and loaded flag, and gets its own columns from InitClass.
		/// </summary>
		protected MSIProductsDataTable(System.Guid resourceDataClassGuid, string tableName, System.Guid resourceGuid, bool isLoaded) :
			base(resourceDataClassGuid, tableName, resourceGuid, isLoaded)
		{
			this.InitClass();
		}

		/// <summary>
		/// Deserialization constructor; the column fields are rebound after the base has restored the
		/// columns.
		/// </summary>
		protected MSIProductsDataTable(SerializationInfo info, StreamingContext context) :
			base(info, context)
		{
			this.InitVars();
		}

		#endregion

		/// <summary>
		/// Includes rows marked Deleted until their changes are accepted.
		/// </summary>
		[Browsable(false)]
		public int Count
		{
			get
			{
				return this.Rows.Count;
			}
		}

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

		internal DataColumn MsiProductCodeColumn
		{
			get
			{
				return this.columnMsiProductCode;
			}
		}

		internal DataColumn MsiPackageCodeColumn
		{
			get
			{
				return this.columnMsiPackageCode;
			}
		}

		internal DataColumn MsiUpgradeCodeColumn
		{
			get
			{
				return this.columnMsiUpgradeCode;
			}
		}

		internal DataColumn LanguageColumn
		{
			get
			{
				return this.columnLanguage;
			}
		}

		internal DataColumn InstallDateColumn
		{
			get
			{
				return this.columnInstallDate;
			}
		}

		internal DataColumn UserGuidColumn
		{
			get
			{
				return this.columnUserGuid;
			}
		}

		#endregion

		/// <summary>
		///Looks up a specific row by index.
		///</summary>
		public MSIProductsRow this[int index]
		{
			get
			{
				// An index outside 0 to Count - 1 throws from Rows.
				return ((MSIProductsRow)(this.Rows[index]));
			}
		}

		public event MSIProductsRowChangeEventHandler MSIProductsRowChanged;

		public event MSIProductsRowChangeEventHandler MSIProductsRowChanging;

		public event MSIProductsRowChangeEventHandler MSIProductsRowDeleted;

		public event MSIProductsRowChangeEventHandler MSIProductsRowDeleting;

		/// <summary>
		///Adds a new MSIProductsRow to the given table.
		///</summary>
		public void AddMSIProductsRow(MSIProductsRow row)
		{
			// Rows.Add rejects a row that belongs to another table or is already in this one.
			this.Rows.Add(row);
		}

		public MSIProductsRow AddMSIProductsRow(System.Guid MsiProductCode, System.Guid MsiPackageCode, System.Guid MsiUpgradeCode, string Language, System.DateTime InstallDate, System.Guid UserGuid)
		{
			MSIProductsRow rowMSIProductsRow = ((MSIProductsRow)(this.NewRow()));
			// Array positions follow the column order from InitClass, not the parameter order.
			// MsiUpgradeCode is the third parameter but sits last at index 7 because its column is
			// added last, and Language sits at index 4, ahead of InstallDate. The null at index 0
			// keeps the auto-increment _id from NewRow, Guid.Empty fills the non-null
			// _ResourceGuid, and a Language longer than four characters throws during this
			// assignment.
			rowMSIProductsRow.ItemArray = new object[] {
				null,
				System.Guid.Empty,
				MsiProductCode,
				MsiPackageCode,
                Language,
				InstallDate,
				UserGuid,
				MsiUpgradeCode};
			// Adding the row raises the changing and changed events with action Add.
			this.Rows.Add(rowMSIProductsRow);
			return rowMSIProductsRow;
		}



		/// <summary>
		/// Yields rows typed as object, so callers must cast each item to MSIProductsRow.
		/// </summary>
		public IEnumerator GetEnumerator()
		{
			return this.Rows.GetEnumerator();
		}

		/// <summary>
		/// base.Clone creates the copy through CreateInstance; InitVars then repoints the column
		/// fields at the copy's own columns.
		/// </summary>
		public override DataTable Clone()
		{
			MSIProductsDataTable cln = ((MSIProductsDataTable)(base.Clone()));
			cln.InitVars();
			return cln;
		}

		protected override DataTable CreateInstance()
		{
			return new MSIProductsDataTable(m_resourceDataClassGuid, this.TableName, m_resourceGuid, m_bIsLoaded);
		}

		/// <summary>
		/// Looks columns up by name only, so a column missing from the restored or cloned schema
		/// leaves its field null.
		/// </summary>
		internal void InitVars()
		{
			this.column_id = base.Columns["_id"];
			this.column_ResourceGuid = base.Columns["_ResourceGuid"];
			this.columnMsiProductCode = base.Columns["MsiProductCode"];
			this.columnMsiPackageCode = base.Columns["MsiPackageCode"];
			this.columnMsiUpgradeCode = base.Columns["MsiUpgradeCode"];
			this.columnLanguage = base.Columns["Language"];
			this.columnInstallDate = base.Columns["InstallDate"];
			this.columnUserGuid = base.Columns["UserGuid"];
		}

		private void InitClass()
		{
			// The add order here fixes the ItemArray layout used by AddMSIProductsRow, with
			// MsiUpgradeCode added last.
			this.column_id = new DataColumn("_id", typeof(long), null, MappingType.Element);
			base.Columns.Add(this.column_id);
			this.column_ResourceGuid = new DataColumn("_ResourceGuid", typeof(System.Guid), null, MappingType.Element);
			base.Columns.Add(this.column_ResourceGuid);
			this.columnMsiProductCode = new DataColumn("MsiProductCode", typeof(System.Guid), null, MappingType.Element);
			base.Columns.Add(this.columnMsiProductCode);
			this.columnMsiPackageCode = new DataColumn("MsiPackageCode", typeof(System.Guid), null, MappingType.Element);
			base.Columns.Add(this.columnMsiPackageCode);
			this.columnLanguage = new DataColumn("Language", typeof(string), null, MappingType.Element);
			base.Columns.Add(this.columnLanguage);
			this.columnInstallDate = new DataColumn("InstallDate", typeof(System.DateTime), null, MappingType.Element);
			base.Columns.Add(this.columnInstallDate);
			this.columnUserGuid = new DataColumn("UserGuid", typeof(System.Guid), null, MappingType.Element);
			base.Columns.Add(this.columnUserGuid);
			this.columnMsiUpgradeCode = new DataColumn("MsiUpgradeCode", typeof(System.Guid), null, MappingType.Element);
			base.Columns.Add(this.columnMsiUpgradeCode);
			// _id is generated, required and read-only. _ResourceGuid rejects DBNull, which is why
			// new rows get Guid.Empty.
			this.column_id.AutoIncrement = true;
			this.column_id.AllowDBNull = false;
			this.column_id.ReadOnly = true;
			this.column_ResourceGuid.AllowDBNull = false;
			this.columnMsiUpgradeCode.AllowDBNull = true;
			// Assigning a Language string longer than four characters, such as "abcde", throws
			// instead of being truncated.
			this.columnLanguage.MaxLength = 4;
		}

		/// <summary>
		/// Returns a detached row that joins the table only through AddMSIProductsRow(row).
		/// </summary>
		public MSIProductsRow NewMSIProductsRow()
		{
			return ((MSIProductsRow)(this.NewRow()));
		}

		protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
		{
			return new MSIProductsRow(builder);
		}

		protected override System.Type GetRowType()
		{
			return typeof(MSIProductsRow);
		}

		/// <summary>
		/// Base handling runs first, then the typed event fires only if it has subscribers; the
		/// other three overrides follow the same pattern.
		/// </summary>
		protected override void OnRowChanged(DataRowChangeEventArgs e)
		{
			base.OnRowChanged(e);
			if ((this.MSIProductsRowChanged != null))
			{
				this.MSIProductsRowChanged(this, new MSIProductsRowChangeEvent(((MSIProductsRow)(e.Row)), e.Action));
			}
		}

		protected override void OnRowChanging(DataRowChangeEventArgs e)
		{
			base.OnRowChanging(e);
			if ((this.MSIProductsRowChanging != null))
			{
				this.MSIProductsRowChanging(this, new MSIProductsRowChangeEvent(((MSIProductsRow)(e.Row)), e.Action));
			}
		}

		protected override void OnRowDeleted(DataRowChangeEventArgs e)
		{
			base.OnRowDeleted(e);
			if ((this.MSIProductsRowDeleted != null))
			{
				this.MSIProductsRowDeleted(this, new MSIProductsRowChangeEvent(((MSIProductsRow)(e.Row)), e.Action));
			}
		}

		protected override void OnRowDeleting(DataRowChangeEventArgs e)
		{
			base.OnRowDeleting(e);
			if ((this.MSIProductsRowDeleting != null))
			{
				this.MSIProductsRowDeleting(this, new MSIProductsRowChangeEvent(((MSIProductsRow)(e.Row)), e.Action));
			}
		}

		/// <summary>
		/// Rows.Remove discards the row outright instead of marking it Deleted.
		/// </summary>
		public void RemoveMSIProductsRow(MSIProductsRow row)
		{
			this.Rows.Remove(row);
		}
	}

	/// <summary>
	///Represents strongly named DataRow class.
	///</summary>
	[System.Diagnostics.DebuggerStepThrough()]
	public class MSIProductsRow : DataRow
	{
		private MSIProductsDataTable tableMSIProducts;
		
		/// <summary>
		/// Keeps the owning table for the column lookups. When a proposed version exists with
		/// _ResourceGuid still null, it fills that column with Guid.Empty to meet the column's
		/// non-null rule.
		/// </summary>
		internal MSIProductsRow(DataRowBuilder rb) :
			base(rb)
		{
			this.tableMSIProducts = ((MSIProductsDataTable)(this.Table));
            if (this.HasVersion(DataRowVersion.Proposed) && this.IsNull(this.tableMSIProducts._ResourceGuidColumn))
                this[this.tableMSIProducts._ResourceGuidColumn.ColumnName] = Guid.Empty;
		}

		#region Properties

		[CLSCompliant(false)]
		public long _id
		{
			get
			{
				return ((long)(this[this.tableMSIProducts._idColumn]));
			}
			set
			{
				this[this.tableMSIProducts._idColumn] = value;
			}
		}

		[CLSCompliant(false)]
		public System.Guid _ResourceGuid
		{
			get
			{
				return ((System.Guid)(this[this.tableMSIProducts._ResourceGuidColumn]));
			}
			set
			{
				this[this.tableMSIProducts._ResourceGuidColumn] = value;
			}
		}

		/// <summary>
		/// MsiProductCode, MsiPackageCode and UserGuid are cast directly, so reading DBNull throws
		/// a plain InvalidCastException, and the row offers no null check for them.
		/// </summary>
		public System.Guid MsiProductCode
		{
			get
			{
				return ((System.Guid)(this[this.tableMSIProducts.MsiProductCodeColumn]));
			}
			set
			{
				this[this.tableMSIProducts.MsiProductCodeColumn] = value;
			}
		}
		
		public System.Guid MsiPackageCode 
		{
			get
			{
				return ((System.Guid)(this[this.tableMSIProducts.MsiPackageCodeColumn]));
			}
			set
			{
				this[this.tableMSIProducts.MsiPackageCodeColumn] = value;
			}
		}

		/// <summary>
		/// Throws StrongTypingException on DBNull; check IsMsiUpgradeCodeNull first.
		/// </summary>
		public System.Guid MsiUpgradeCode
		{
			get
			{
				try
				{
					return ((System.Guid)(this[this.tableMSIProducts.MsiUpgradeCodeColumn]));
				}
				catch (System.InvalidCastException e)
				{
					throw new StrongTypingException("Cannot get value because it is DBNull.", e);
				}
			}
			set
			{
				this[this.tableMSIProducts.MsiUpgradeCodeColumn] = value;
			}
		}

		/// <summary>
		/// A DBNull language is rethrown as StrongTypingException, so test IsLanguageNull before
		/// reading.
		/// </summary>
		public string Language
		{
			get
			{
				try
				{
					return ((string)(this[this.tableMSIProducts.LanguageColumn]));
				}
				catch (System.InvalidCastException e)
				{
					throw new StrongTypingException("Cannot get value because it is DBNull.", e);
				}
			}
			set
			{
				this[this.tableMSIProducts.LanguageColumn] = value;
			}
		}

		/// <summary>
		/// Follows the same pattern as Language: test IsInstallDateNull before reading.
		/// </summary>
		public System.DateTime InstallDate
		{
			get
			{
				try
				{
					return ((System.DateTime)(this[this.tableMSIProducts.InstallDateColumn]));
				}
				catch (System.InvalidCastException e)
				{
					throw new StrongTypingException("Cannot get value because it is DBNull.", e);
				}
			}
			set
			{
				this[this.tableMSIProducts.InstallDateColumn] = value;
			}
		}

		public System.Guid UserGuid
		{
			get
			{
				return ((System.Guid)(this[this.tableMSIProducts.UserGuidColumn]));
			}
			set
			{
				this[this.tableMSIProducts.UserGuidColumn] = value;
			}
		}
		#endregion

		# region isNull and SetNull

		public bool IsLanguageNull()
		{
			return this.IsNull(this.tableMSIProducts.LanguageColumn);
		}

		/// <summary>
		/// Stores DBNull, so IsLanguageNull returns true and the Language getter throws until a new
		/// value is set.
		/// </summary>
		public void SetLanguageNull()
		{
			this[this.tableMSIProducts.LanguageColumn] = System.Convert.DBNull;
		}

		public bool IsInstallDateNull()
		{
			return this.IsNull(this.tableMSIProducts.InstallDateColumn);
		}

		/// <summary>
		/// Stores DBNull; the InstallDate getter then throws until a date is set again.
		/// </summary>
		public void SetInstallDateNull()
		{
			this[this.tableMSIProducts.InstallDateColumn] = System.Convert.DBNull;
		}

		/// <summary>
		/// Check this before reading MsiUpgradeCode, which throws on a null value.
		/// </summary>
		public bool IsMsiUpgradeCodeNull()
		{
			return this.IsNull(this.tableMSIProducts.MsiUpgradeCodeColumn);
		}

		#endregion
	}

	[System.Diagnostics.DebuggerStepThrough()]
	public class MSIProductsRowChangeEvent : EventArgs
	{
		private MSIProductsRow eventRow;
		private DataRowAction eventAction;

		public MSIProductsRowChangeEvent(MSIProductsRow row, DataRowAction action)
		{
			this.eventRow = row;
			this.eventAction = action;
		}

		public MSIProductsRow Row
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
