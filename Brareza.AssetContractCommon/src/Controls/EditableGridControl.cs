using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Globalization;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Brareza.AssetContractCommon.Controls
{
	/// <summary>
	/// A grid whose cells the user edits in the page; the posted cell values go back into the bound table.
	/// </summary>
	public class EditableGridControl : WebControl, INamingContainer, IPostBackDataHandler
	{
		private DataTable m_table;
		private readonly List<EditableGridControlColumn> m_columns = new List<EditableGridControlColumn>();
		private int m_gridHeight;
		private int m_maxGridHeight;
		private string m_onCellChange = string.Empty;

		public int GridHeight
		{
			get { return m_gridHeight; }
			set { m_gridHeight = value; }
		}

		public int MaxGridHeight
		{
			get { return m_maxGridHeight; }
			set { m_maxGridHeight = value; }
		}

		/// <summary>
		/// Name of the client function called with (gridClientID, row, column) when a cell changes.
		/// </summary>
		public string OnCellChangeScriptEventHandler
		{
			get { return m_onCellChange; }
			set { m_onCellChange = value; }
		}

		public string GridClientID
		{
			get { return ClientID + "_grid"; }
		}

		public bool ColumnsAvailable
		{
			get { return m_columns.Count > 0; }
		}

		/// <summary>
		/// The bound table; setting it builds one column description per table column.
		/// </summary>
		public DataTable GridDataValues
		{
			get { return m_table; }
			set
			{
				m_table = value;
				m_columns.Clear();
				if (value == null)
					return;
				foreach (DataColumn dc in value.Columns)
				{
					EditableGridControlColumn column = new EditableGridControlColumn();
					column.columnName = dc.ColumnName;
					column.displayName = dc.Caption;
					column.sqlType = GetSqlType(dc.DataType);
					column.Type = dc.DataType.Name;
					column.bIsNullable = dc.AllowDBNull;
					column.displayOrder = dc.Ordinal;
					m_columns.Add(column);
				}
			}
		}

		public EditableGridControlColumn getColumn(string columnName)
		{
			return m_columns.Find(c => string.Equals(c.columnName, columnName, StringComparison.OrdinalIgnoreCase));
		}

		public void SetGridCellValue(int row, string columnName, object value)
		{
			m_table.Rows[row][columnName] = value ?? DBNull.Value;
		}

		/// <summary>
		/// Replaces the rows of the table with the grid's rows, for the columns both hold that are not ignored.
		/// </summary>
		public void saveValuesToExistingDataTable(DataTable dataTable)
		{
			dataTable.Rows.Clear();
			if (m_table == null)
				return;
			foreach (DataRow source in m_table.Rows)
			{
				if (source.RowState == DataRowState.Deleted)
					continue;
				DataRow target = dataTable.NewRow();
				foreach (EditableGridControlColumn column in m_columns)
				{
					if (!column.bIgnoreColumn && dataTable.Columns.Contains(column.columnName))
						target[column.columnName] = source[column.columnName];
				}
				dataTable.Rows.Add(target);
			}
		}

		protected override void OnInit(EventArgs e)
		{
			base.OnInit(e);
			Page.RegisterRequiresPostBack(this);
		}

		protected override object SaveViewState()
		{
			return new object[] { base.SaveViewState(), m_table };
		}

		protected override void LoadViewState(object savedState)
		{
			object[] state = (object[])savedState;
			base.LoadViewState(state[0]);
			if (m_table == null)
				GridDataValues = state[1] as DataTable;
		}

		public bool LoadPostData(string postDataKey, NameValueCollection postCollection)
		{
			if (m_table == null)
				return false;
			bool changed = false;
			for (int row = 0; row < m_table.Rows.Count; row++)
			{
				foreach (EditableGridControlColumn column in m_columns)
				{
					string posted = postCollection[CellName(row, column.columnName)];
					if (posted == null || !column.bIsEditable)
						continue;
					object value = ParseCell(posted, m_table.Columns[column.columnName].DataType);
					if (!Equals(m_table.Rows[row][column.columnName], value))
					{
						m_table.Rows[row][column.columnName] = value;
						changed = true;
					}
				}
			}
			return changed;
		}

		public void RaisePostDataChangedEvent()
		{
		}

		protected override void Render(HtmlTextWriter writer)
		{
			writer.AddAttribute(HtmlTextWriterAttribute.Id, ClientID);
			if (m_maxGridHeight > 0)
				writer.AddStyleAttribute("max-height", m_maxGridHeight + "px");
			if (m_gridHeight > 0)
				writer.AddStyleAttribute(HtmlTextWriterStyle.Height, m_gridHeight + "px");
			writer.AddStyleAttribute(HtmlTextWriterStyle.OverflowY, "auto");
			writer.RenderBeginTag(HtmlTextWriterTag.Div);
			writer.AddAttribute(HtmlTextWriterAttribute.Id, GridClientID);
			writer.RenderBeginTag(HtmlTextWriterTag.Table);
			List<EditableGridControlColumn> shown = m_columns.FindAll(c => c.bIsVisible);
			shown.Sort((a, b) => a.displayOrder.CompareTo(b.displayOrder));
			writer.RenderBeginTag(HtmlTextWriterTag.Tr);
			foreach (EditableGridControlColumn column in shown)
			{
				writer.RenderBeginTag(HtmlTextWriterTag.Th);
				writer.WriteEncodedText(column.displayName ?? column.columnName);
				writer.RenderEndTag();
			}
			writer.RenderEndTag();
			for (int row = 0; m_table != null && row < m_table.Rows.Count; row++)
			{
				writer.RenderBeginTag(HtmlTextWriterTag.Tr);
				foreach (EditableGridControlColumn column in m_columns)
				{
					if (column.bIsVisible)
						writer.RenderBeginTag(HtmlTextWriterTag.Td);
					RenderCell(writer, row, column);
					if (column.bIsVisible)
						writer.RenderEndTag();
				}
				writer.RenderEndTag();
			}
			writer.RenderEndTag();
			writer.RenderEndTag();
		}

		private void RenderCell(HtmlTextWriter writer, int row, EditableGridControlColumn column)
		{
			object value = m_table.Rows[row][column.columnName];
			string text = value == DBNull.Value ? string.Empty : Convert.ToString(value, CultureInfo.CurrentCulture);
			string name = CellName(row, column.columnName);
			if (column.bIsVisible && column.columEditMode == EditableGridControlColumn.EditableColumnEditMode.List && column.ListItems != null)
			{
				writer.AddAttribute(HtmlTextWriterAttribute.Name, name);
				AddChangeHandler(writer, row, column);
				writer.RenderBeginTag(HtmlTextWriterTag.Select);
				foreach (string key in column.ListItems.AllKeys)
				{
					writer.AddAttribute(HtmlTextWriterAttribute.Value, column.ListItems[key]);
					if (column.ListItems[key] == text)
						writer.AddAttribute(HtmlTextWriterAttribute.Selected, "selected");
					writer.RenderBeginTag(HtmlTextWriterTag.Option);
					writer.WriteEncodedText(key);
					writer.RenderEndTag();
				}
				writer.RenderEndTag();
				return;
			}
			writer.AddAttribute(HtmlTextWriterAttribute.Type, column.bIsVisible ? "text" : "hidden");
			writer.AddAttribute(HtmlTextWriterAttribute.Name, name);
			writer.AddAttribute(HtmlTextWriterAttribute.Value, text);
			if (!column.bIsEditable || column.columEditMode == EditableGridControlColumn.EditableColumnEditMode.Button)
				writer.AddAttribute(HtmlTextWriterAttribute.ReadOnly, "readonly");
			if (column.bIsVisible)
				AddChangeHandler(writer, row, column);
			writer.RenderBeginTag(HtmlTextWriterTag.Input);
			writer.RenderEndTag();
			if (column.bIsVisible && column.columEditMode == EditableGridControlColumn.EditableColumnEditMode.Button && !string.IsNullOrEmpty(column.onClickFunction))
			{
				writer.AddAttribute(HtmlTextWriterAttribute.Type, "button");
				writer.AddAttribute(HtmlTextWriterAttribute.Value, "...");
				writer.AddAttribute(HtmlTextWriterAttribute.Onclick, column.onClickFunction);
				writer.RenderBeginTag(HtmlTextWriterTag.Input);
				writer.RenderEndTag();
			}
		}

		private void AddChangeHandler(HtmlTextWriter writer, int row, EditableGridControlColumn column)
		{
			if (!string.IsNullOrEmpty(m_onCellChange))
				writer.AddAttribute(HtmlTextWriterAttribute.Onchange, string.Format("{0}('{1}', {2}, '{3}');", m_onCellChange, GridClientID, row, column.columnName));
		}

		private string CellName(int row, string columnName)
		{
			return UniqueID + "$" + row.ToString(CultureInfo.InvariantCulture) + "$" + columnName;
		}

		private static object ParseCell(string text, Type type)
		{
			if (text.Length == 0)
				return DBNull.Value;
			if (type == typeof(Guid))
				return new Guid(text);
			return Convert.ChangeType(text, type, CultureInfo.CurrentCulture);
		}

		private static string GetSqlType(Type type)
		{
			if (type == typeof(bool))
				return "bit";
			if (type == typeof(int) || type == typeof(long) || type == typeof(short))
				return "int";
			if (type == typeof(double) || type == typeof(float))
				return "float";
			if (type == typeof(decimal))
				return "money";
			if (type == typeof(DateTime))
				return "datetime";
			if (type == typeof(Guid))
				return "uniqueidentifier";
			return "nvarchar(100)";
		}
	}
}
