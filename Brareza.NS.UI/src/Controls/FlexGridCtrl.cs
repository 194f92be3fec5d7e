using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Web.UI;
using System.Web.UI.WebControls;

using Brareza.NS.StandardItems.Query;

namespace Brareza.NS.UI.Controls
{
	/// <summary>
	/// The report grid's rich grid: shows a page of the data source as a table whose rows and column headings
	/// post back selection, double click and column clicks; the selection is kept in hidden fields.
	/// </summary>
	public class FlexGridCtrl : WebControl, IPostBackEventHandler, IPostBackDataHandler
	{
		public delegate void SelectedColumnEventHandler(object sender, ColumnClickEventArgs e);

		public class ColumnClickEventArgs : EventArgs
		{
			public int column;

			public ColumnClickEventArgs(int column)
			{
				this.column = column;
			}
		}

		private readonly Control m_owner;
		private readonly StringCollection m_hiddenColumns = new StringCollection();
		private readonly Dictionary<string, string> m_postFillScripts = new Dictionary<string, string>();
		private int[] m_selectedRows = new int[0];

		public event EventHandler SelectedIndexChanged;
		public event EventHandler DoubleClick;
		public event SelectedColumnEventHandler ColumnClick;

		public FlexGridCtrl(Control owner) : base(HtmlTextWriterTag.Table)
		{
			m_owner = owner;
		}

		public bool AllowSorting { get; set; }
		public bool AllowSelection { get; set; } = true;
		public bool AllowDoubleClickPostBack { get; set; }
		public bool UseWebService { get; set; }
		public bool FitRowData { get; set; }
		public Guid ContextMenuFactoryGuid { get; set; }
		public object DataSource { get; set; }
		public int DataSourceTableIndex { get; set; }
		public ColumnLocalizer ColumnLocalizer { get; set; }
		public QueryBase.DelayedQuery DelayedQueryObject { get; set; }
		public int PageSize { get; set; }
		public int CurrentPage { get; set; }

		public StringCollection HiddenColumns
		{
			get { return m_hiddenColumns; }
		}

		/// <summary>
		/// The name the grid's client functions carry (gridId + "_FlexGridCtrl_...").
		/// </summary>
		public string gridId
		{
			get { return ClientID; }
		}

		public string SelectedIndexClientID
		{
			get { return ClientID + "_SelectedIndex"; }
		}

		public string SelectedDataViewRowsClientID
		{
			get { return ClientID + "_SelectedRows"; }
		}

		public int SelectedIndex
		{
			get { return m_selectedRows.Length == 0 ? -1 : m_selectedRows[0]; }
			set { m_selectedRows = value < 0 ? new int[0] : new int[] { value }; }
		}

		public int[] SelectedRows
		{
			get { return m_selectedRows; }
		}

		public DataRow[] SelectedDataRows
		{
			get
			{
				DataView view = View;
				List<DataRow> rows = new List<DataRow>();
				foreach (int index in m_selectedRows)
					if (view != null && index >= 0 && index < view.Count)
						rows.Add(view[index].Row);
				return rows.ToArray();
			}
		}

		public int PageCount
		{
			get
			{
				DataView view = View;
				if (view == null || view.Count == 0 || PageSize < 1)
					return 1;
				return (view.Count + PageSize - 1) / PageSize;
			}
		}

		private DataView View
		{
			get
			{
				if (DataSource is DataTable)
					return ((DataTable)DataSource).DefaultView;
				if (DataSource is DataSet && DataSourceTableIndex < ((DataSet)DataSource).Tables.Count)
					return ((DataSet)DataSource).Tables[DataSourceTableIndex].DefaultView;
				if (DataSource is DataView)
					return (DataView)DataSource;
				return null;
			}
		}

		public void RegisterPostFillScript(string name, string script)
		{
			m_postFillScripts[name] = script;
		}

		/// <summary>
		/// A delayed query given in place of data is run here, and its result becomes the data source.
		/// </summary>
		public override void DataBind()
		{
			base.DataBind();
			if (DataSource == null && DelayedQueryObject != null)
			{
				if (!DelayedQueryObject.HaveRun)
					DelayedQueryObject.Run();
				DataSource = DelayedQueryObject.Result;
			}
		}

		#region Postback

		protected override void OnInit(EventArgs e)
		{
			base.OnInit(e);
			Page.RegisterRequiresPostBack(this);
		}

		public bool LoadPostData(string postDataKey, NameValueCollection postCollection)
		{
			string posted = postCollection[SelectedDataViewRowsClientID];
			if (posted == null)
				return false;
			List<int> rows = new List<int>();
			foreach (string part in posted.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
				rows.Add(int.Parse(part));
			bool changed = rows.Count != m_selectedRows.Length || (rows.Count > 0 && rows[0] != m_selectedRows[0]);
			m_selectedRows = rows.ToArray();
			return changed;
		}

		public void RaisePostDataChangedEvent()
		{
			if (SelectedIndexChanged != null)
				SelectedIndexChanged(this, EventArgs.Empty);
		}

		/// <summary>
		/// Arguments: "Select:row", "DoubleClick:row" or "Column:column".
		/// </summary>
		public void RaisePostBackEvent(string eventArgument)
		{
			string[] parts = eventArgument.Split(':');
			int value = int.Parse(parts[1]);
			switch (parts[0])
			{
				case "Select":
					SelectedIndex = value;
					RaisePostDataChangedEvent();
					break;
				case "DoubleClick":
					SelectedIndex = value;
					if (DoubleClick != null)
						DoubleClick(this, EventArgs.Empty);
					break;
				case "Column":
					if (ColumnClick != null)
						ColumnClick(this, new ColumnClickEventArgs(value));
					break;
			}
		}

		#endregion

		#region Rendering

		protected override void AddAttributesToRender(HtmlTextWriter writer)
		{
			base.AddAttributesToRender(writer);
			if (ContextMenuFactoryGuid != Guid.Empty)
				writer.AddAttribute("contextMenuFactory", ContextMenuFactoryGuid.ToString());
		}

		protected override void RenderContents(HtmlTextWriter writer)
		{
			DataView view = View;
			if (view == null)
				return;
			List<int> columns = new List<int>();
			writer.RenderBeginTag(HtmlTextWriterTag.Tr);
			for (int i = 0; i < view.Table.Columns.Count; i++)
			{
				string name = view.Table.Columns[i].ColumnName;
				if (m_hiddenColumns.Contains(name))
					continue;
				columns.Add(i);
				if (AllowSorting)
					writer.AddAttribute(HtmlTextWriterAttribute.Onclick, Page.ClientScript.GetPostBackEventReference(this, "Column:" + i));
				writer.RenderBeginTag(HtmlTextWriterTag.Th);
				writer.WriteEncodedText(ColumnLocalizer == null ? name : ColumnLocalizer.LocaliseColumnName(name));
				writer.RenderEndTag();
			}
			writer.RenderEndTag();

			int first = PageSize < 1 ? 0 : Math.Min(CurrentPage, PageCount - 1) * PageSize;
			int last = PageSize < 1 ? view.Count : Math.Min(view.Count, first + PageSize);
			for (int row = first; row < last; row++)
			{
				if (AllowSelection)
					writer.AddAttribute(HtmlTextWriterAttribute.Onclick, Page.ClientScript.GetPostBackEventReference(this, "Select:" + row));
				if (AllowDoubleClickPostBack)
					writer.AddAttribute("ondblclick", Page.ClientScript.GetPostBackEventReference(this, "DoubleClick:" + row));
				if (Array.IndexOf(m_selectedRows, row) >= 0)
					writer.AddAttribute(HtmlTextWriterAttribute.Class, "selected");
				writer.RenderBeginTag(HtmlTextWriterTag.Tr);
				foreach (int column in columns)
				{
					writer.RenderBeginTag(HtmlTextWriterTag.Td);
					writer.WriteEncodedText(Convert.ToString(view[row][column]));
					writer.RenderEndTag();
				}
				writer.RenderEndTag();
			}
		}

		protected override void Render(HtmlTextWriter writer)
		{
			writer.AddAttribute(HtmlTextWriterAttribute.Type, "hidden");
			writer.AddAttribute(HtmlTextWriterAttribute.Id, SelectedIndexClientID);
			writer.AddAttribute(HtmlTextWriterAttribute.Name, SelectedIndexClientID);
			writer.AddAttribute(HtmlTextWriterAttribute.Value, SelectedIndex.ToString());
			writer.RenderBeginTag(HtmlTextWriterTag.Input);
			writer.RenderEndTag();
			writer.AddAttribute(HtmlTextWriterAttribute.Type, "hidden");
			writer.AddAttribute(HtmlTextWriterAttribute.Id, SelectedDataViewRowsClientID);
			writer.AddAttribute(HtmlTextWriterAttribute.Name, SelectedDataViewRowsClientID);
			writer.AddAttribute(HtmlTextWriterAttribute.Value, string.Join(",", Array.ConvertAll(m_selectedRows, r => r.ToString())));
			writer.RenderBeginTag(HtmlTextWriterTag.Input);
			writer.RenderEndTag();
			base.Render(writer);
			foreach (string script in m_postFillScripts.Values)
				writer.Write(script);
		}

		#endregion
	}
}
