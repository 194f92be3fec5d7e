/*
 * Shows a data source as a two-column Name/Value table inside a child DataGrid. OnInit forces
 * CreateChildControls, which builds and styles the grid. DataBind then turns the source into a new
 * two-column DataTable and binds the grid to it. A DataTable source gives one row per cell, a
 * NameValueCollection gives one row per key, and any other source type throws. A null source, or a
 * DataTable with no rows or no columns, adds a Label after the grid and leaves the grid unbound.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data;
using System.Collections.Specialized;

using Brareza.NS.Utilities;

namespace Brareza.NS.UI.Controls
{
	[DefaultProperty("Text"), ToolboxData("<{0}:KeyValueGrid runat=server></{0}:KeyValueGrid>"), Obsolete("This class will be removed or made internal to the platform.")]
	[Guid("008b9695-c30a-4a82-855b-55c5a1efe237")]
	public class KeyValueGrid : WebControl
	{
		private DataGrid reportGrid;
		private System.Object dataSource;

		[NonSerialized()]
		private BrarezaResourceManager m_resMgr; //per-instance resource manager

		/// <summary>
		/// Setting ChildControlsCreated at the end stops EnsureChildControls from building a second
		/// grid. ItemStyle width is 50%.
		/// </summary>
		protected override void CreateChildControls()
		{
			reportGrid = new DataGrid();
			reportGrid.ID = "keyValueGrid";
			this.Controls.Add(reportGrid);

			reportGrid.HeaderStyle.CssClass = "Header";
			reportGrid.AlternatingItemStyle.CssClass = "RowAltLight";
			reportGrid.ItemStyle.CssClass = "RowAltDark";
			reportGrid.GridLines = System.Web.UI.WebControls.GridLines.None;
			reportGrid.ItemStyle.Width = System.Web.UI.WebControls.Unit.Percentage(50);

            this.ChildControlsCreated = true;
		}

        public object DataSource
        {
            get
            {
                return dataSource;
            }
            set
            {
                dataSource = value;
            }
        }

        protected override void OnInit(System.EventArgs e)
        {
            base.OnInit(e);
            // The grid is built at Init, so it already exists when DataBind runs later.
            this.EnsureChildControls();
        }


		public override void DataBind()
		{
			// EnsureChildControls runs first so the grid exists before any early return adds a
			// label next to it.
			EnsureChildControls();

			if (this.DataSource == null)
			{
				Label lab = new Label();
				lab.Text = "Unbound";
				this.Controls.Add(lab);
				return;
			}
				
			DataTable gridSource = new DataTable();
			
			gridSource.Columns.Add(new DataColumn("Name"));
			gridSource.Columns.Add(new DataColumn("Value"));

			if (this.DataSource is DataTable)
			{
				DataTable dt = (DataTable) this.DataSource;

				// An empty table, with either no rows or no columns, shows a message instead of an
				// empty grid.
				if (dt.Rows.Count == 0 || dt.Columns.Count == 0)
				{
					Label lab = new Label();
					lab.Text = "No data in datasource";
					this.Controls.Add(lab);
					return;
				}
				DataRow tmr;
				// A blank separator row goes before every source row except the first. For
				// example, 2 rows by 3 columns give 3 + 1 + 3 = 7 grid rows.
				bool firstrow = true;
				foreach (DataRow row in dt.Rows)
				{
					if (firstrow) 
					{
						firstrow = false;
					} 
					else
					{
						tmr = gridSource.NewRow();
						gridSource.Rows.Add(tmr);
					}

					foreach (DataColumn col in dt.Columns)
					{
						DataRow nr = gridSource.NewRow();
						nr["Name"] = col.ColumnName;
						// Each column becomes its own row: the column name goes under Name and
						// this row's cell goes under Value.
						nr["Value"] = row[col];
						gridSource.Rows.Add(nr); 
					}
				}
			}
			else if (this.DataSource is NameValueCollection)
			{
				NameValueCollection nvc = (NameValueCollection) this.DataSource;

				// A key with several values yields one row, because the NameValueCollection
				// indexer returns those values joined with commas.
				foreach( string key in nvc.AllKeys)
				{
					DataRow r = gridSource.NewRow();
					r["Name"] = key;
					r["Value"] = nvc[key];	
					gridSource.Rows.Add(r);
				}

			} 
			else
			{
				throw new Brareza.NS.Exceptions.BrireRenException("DataSource must be a DataTable or NameValueCollection for binding to a KeyValueGrid.");
			}

			reportGrid.DataSource = gridSource;
			reportGrid.DataBind();
		}

		/// <summary>
		/// The resource manager is created lazily, once per instance, inside a lock on this
		/// control.
		/// </summary>
		private BrarezaResourceManager ResMgr
		{
			get
			{
				lock (this)
				{
					if (m_resMgr == null)
						m_resMgr = (BrarezaResourceManager) BrarezaResourceManager.GetResourceManager();
				}
				return m_resMgr;
			}
		}
	}
}
