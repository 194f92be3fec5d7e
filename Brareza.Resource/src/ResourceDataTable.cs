using System;
using System.Data;
using System.Data.SqlClient;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;

using Brareza.NS.ContextManagement;
using Brareza.NS.Exceptions;

namespace Brareza.Resource
{
	/// <summary>
	/// The rows one resource holds in one data class table ([_id], [_ResourceGuid] and the data
	/// class columns).
	/// </summary>
	[Serializable]
	public class ResourceDataTable : DataTable, IResourceDataTable
	{
		private const string IdColumn = "_id";
		private const string ResourceGuidColumn = "_ResourceGuid";

		protected Guid m_resourceDataClassGuid;
		protected Guid m_resourceGuid;
		protected bool m_bIsLoaded;

		public ResourceDataTable(ResourceDataClass dataClass)
			: base(dataClass.DataTableName)
		{
			m_resourceDataClassGuid = dataClass.Guid;
		}

		protected ResourceDataTable(Guid resourceDataClassGuid, string tableName, Guid resourceGuid, bool isLoaded)
			: base(tableName)
		{
			m_resourceDataClassGuid = resourceDataClassGuid;
			m_resourceGuid = resourceGuid;
			m_bIsLoaded = isLoaded;
		}

		protected ResourceDataTable(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		/// <summary>
		/// The row of a single-row data class: the first row, added first when there is none.
		/// </summary>
		public DataRow SingletonRow
		{
			get
			{
				foreach (DataRow row in Rows)
				{
					if (row.RowState != DataRowState.Deleted)
						return row;
				}
				DataRow newRow = NewRow();
				if (Columns.Contains(ResourceGuidColumn))
					newRow[ResourceGuidColumn] = m_resourceGuid;
				Rows.Add(newRow);
				return newRow;
			}
		}

		/// <summary>
		/// Replaces the rows with those the resource holds in the data class table.
		/// </summary>
		public virtual void Load(Guid resourceGuid)
		{
			Clear();
			m_resourceGuid = resourceGuid;
			using (DatabaseContext dbContext = DatabaseContext.GetContext())
			{
				SqlCommand cmd = (SqlCommand)dbContext.CreateCommand("select * from [" + TableName + "] where [" + ResourceGuidColumn + "] = @resourceGuid");
				cmd.Parameters.AddWithValue("@resourceGuid", resourceGuid);
				using (SqlDataAdapter adapter = new SqlDataAdapter(cmd))
				{
					adapter.Fill(this);
				}
			}
			AcceptChanges();
			m_bIsLoaded = true;
		}

		/// <summary>
		/// Writes the added, changed and deleted rows to the data class table.
		/// </summary>
		public virtual void Save()
		{
			if (m_resourceGuid == Guid.Empty)
				throw new BrireRenResourceNotFoundException();

			DataTable changes = GetChanges();
			if (changes == null)
				return;

			using (DatabaseContext dbContext = DatabaseContext.GetContext(true))
			{
				foreach (DataRow row in changes.Rows)
				{
					SqlCommand cmd = (SqlCommand)dbContext.CreateCommand();
					cmd.Parameters.AddWithValue("@resourceGuid", m_resourceGuid);
					switch (row.RowState)
					{
						case DataRowState.Added:
						{
							StringBuilder names = new StringBuilder("[" + ResourceGuidColumn + "]");
							StringBuilder values = new StringBuilder("@resourceGuid");
							int index = 0;
							foreach (DataColumn column in Columns)
							{
								if (column.ColumnName == IdColumn || column.ColumnName == ResourceGuidColumn)
									continue;
								names.Append(", [" + column.ColumnName + "]");
								values.Append(", @p" + index);
								cmd.Parameters.AddWithValue("@p" + index++, row[column.ColumnName]);
							}
							cmd.CommandText = "insert into [" + TableName + "] (" + names + ") values (" + values + ")";
							break;
						}
						case DataRowState.Modified:
						{
							StringBuilder sets = new StringBuilder();
							int index = 0;
							foreach (DataColumn column in Columns)
							{
								if (column.ColumnName == IdColumn || column.ColumnName == ResourceGuidColumn)
									continue;
								sets.Append((index == 0 ? "" : ", ") + "[" + column.ColumnName + "] = @p" + index);
								cmd.Parameters.AddWithValue("@p" + index++, row[column.ColumnName]);
							}
							if (index == 0)
								continue;
							cmd.CommandText = "update [" + TableName + "] set " + sets + " where [" + ResourceGuidColumn + "] = @resourceGuid";
							if (Columns.Contains(IdColumn))
							{
								cmd.CommandText += " and [" + IdColumn + "] = @id";
								cmd.Parameters.AddWithValue("@id", row[IdColumn, DataRowVersion.Original]);
							}
							break;
						}
						case DataRowState.Deleted:
							cmd.CommandText = "delete [" + TableName + "] where [" + ResourceGuidColumn + "] = @resourceGuid";
							if (Columns.Contains(IdColumn) && row[IdColumn, DataRowVersion.Original] != DBNull.Value)
							{
								cmd.CommandText += " and [" + IdColumn + "] = @id";
								cmd.Parameters.AddWithValue("@id", row[IdColumn, DataRowVersion.Original]);
							}
							break;
						default:
							continue;
					}
					cmd.ExecuteNonQuery();
				}
				dbContext.Commit();
			}
			AcceptChanges();
		}

		/// <summary>
		/// Marks every row deleted; the rows go from the database when Save runs.
		/// </summary>
		public virtual void Delete()
		{
			foreach (DataRow row in Select())
				row.Delete();
		}

		/// <summary>
		/// Replaces the rows with the row elements of a dataclass node, one attribute a column.
		/// </summary>
		public virtual void Import(XmlNode dataTableNode)
		{
			foreach (DataRow row in Select())
				row.Delete();

			foreach (XmlNode rowNode in dataTableNode.SelectNodes("row"))
			{
				DataRow row = NewRow();
				foreach (XmlAttribute attribute in rowNode.Attributes)
				{
					string columnName = XmlConvert.DecodeName(attribute.Name);
					if (Columns.Contains(columnName) && columnName != IdColumn)
						row[columnName] = attribute.Value;
				}
				if (Columns.Contains(ResourceGuidColumn))
					row[ResourceGuidColumn] = m_resourceGuid;
				Rows.Add(row);
			}
		}

		/// <summary>
		/// Writes the rows as a dataclass element that Import reads back.
		/// </summary>
		public virtual void Export(XmlTextWriter xmlBuilder)
		{
			xmlBuilder.WriteStartElement("dataclass");
			xmlBuilder.WriteAttributeString("guid", m_resourceDataClassGuid.ToString("B"));
			foreach (DataRow row in Rows)
			{
				if (row.RowState == DataRowState.Deleted)
					continue;
				xmlBuilder.WriteStartElement("row");
				foreach (DataColumn column in Columns)
				{
					if (column.ColumnName == IdColumn || column.ColumnName == ResourceGuidColumn || row.IsNull(column))
						continue;
					xmlBuilder.WriteAttributeString(XmlConvert.EncodeName(column.ColumnName), Convert.ToString(row[column], System.Globalization.CultureInfo.InvariantCulture));
				}
				xmlBuilder.WriteEndElement();
			}
			xmlBuilder.WriteEndElement();
		}

		protected override DataTable CreateInstance()
		{
			return new ResourceDataTable(m_resourceDataClassGuid, TableName, m_resourceGuid, m_bIsLoaded);
		}
	}
}
