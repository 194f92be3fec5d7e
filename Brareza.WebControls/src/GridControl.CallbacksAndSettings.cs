using System;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Xml;
using ComponentArt.Web.UI;
using Brareza.Profiling.CodeProfiling;

namespace Brareza.WebControls
{
	public partial class GridControl : BrarezaCompositeControl, IPersonalization
	{
		/// <summary>
		/// Session key prefix for the sort (and refresh) settings: the page path and KeyModifier,
		/// so grids on the same page share it unless KeyModifier tells them apart.
		/// </summary>
		private string getSortSessionKeyName()
		{
			HttpContext context = HttpContext.Current;
			string path = (context != null) ? context.Request.Path : string.Empty;
			return path + "_" + KeyModifier + "_GridSortSessionKey";
		}

		/// <summary>
		/// Reads the refresh settings kept in session as "autoRefresh|interval".
		/// </summary>
		private void LoadRefreshSettings()
		{
			string[] parts = HttpContext.Current.Session[_RefData].ToString().Split('|');
			bool autoRefresh;
			int interval;
			if (parts.Length == 2 && bool.TryParse(parts[0], out autoRefresh) && int.TryParse(parts[1], out interval) && interval >= 0)
			{
				AutoRefresh = autoRefresh;
				RefreshInterval = interval;
			}
		}

		/// <summary>
		/// Column callback: the parameter names a column (by heading or data field) whose visibility
		/// is toggled; the grid is bound again and its callback wrapper rendered back.
		/// </summary>
		private void ColumnCallback_Callback(object sender, CallBackEventArgs e)
		{
			using (CodeProfiler.StartProfiling(GetType().FullName, "ColumnCallback"))
			{
				foreach (GridColumn column in Grid.Levels[0].Columns)
				{
					if (column.DataField != "awc_dkf" && (column.HeadingText == e.Parameter || column.DataField == e.Parameter))
					{
						column.Visible = !column.Visible;
					}
				}
				foreach (GridAddRemoveColumnItem item in GridAddRemoveColumnItems)
				{
					if (item.HeaderText == e.Parameter || item.DataField == e.Parameter)
					{
						item.Checked = !item.Checked;
					}
				}
				if (!EnableManualPagingMode)
				{
					Grid.DataSource = GetDataSource();
				}
				DoGridDataBind();
				caCallback.RenderControl(e.Output);
			}
		}

		/// <summary>
		/// Grid callback: the pre events run first, then the data is bound with the callback
		/// parameter and the grid alone is rendered back, then the post events run.
		/// </summary>
		private void GridControl_GridCallback(object sender, CallBackEventArgs e)
		{
			using (CodeProfiler.StartProfiling(GetType().FullName, "GridCallback"))
			{
				if (EnableDataSourceResetOnCallback)
				{
					ClearGridDataCache();
				}
				if (OnPreGridCallback != null)
				{
					OnPreGridCallback(this, e);
				}
				if (OnPreGridControlCallback != null)
				{
					OnPreGridControlCallback(this, new CallbackStartEventArgs(e));
				}
				Grid.CallbackParameter = e.Parameter;
				Grid_BeforeCallback(this, EventArgs.Empty);
				Grid_AfterCallback(this, EventArgs.Empty);
				Grid.RenderControl(e.Output);
				if (OnPostGridCallback != null)
				{
					OnPostGridCallback(this, e);
				}
				if (OnPostGridControlCallback != null)
				{
					OnPostGridControlCallback(this, new CallbackStartEventArgs(e));
				}
			}
		}

		/// <summary>
		/// Looks up the row whose keyColumn value is keyValue in the cached grid data and returns
		/// the value of its column at columnIndex, or null when there is no such row.
		/// </summary>
		public string GetValueFromCachedData(string keyColumn, string keyValue, int columnIndex)
		{
			DataSet data = (DataSet)GetDataSource();
			if (data == null || data.Tables.Count == 0)
			{
				return null;
			}
			foreach (DataRow row in data.Tables[0].Rows)
			{
				if (Convert.ToString(row[keyColumn]) == keyValue)
				{
					return Convert.ToString(row[columnIndex]);
				}
			}
			return null;
		}

		/// <summary>
		/// Applies saved settings: the widths and visibility of the columns, by position, and the
		/// page size. Nothing is applied on a postback or for an empty value.
		/// </summary>
		public void LoadUserSettings(string properties)
		{
			if (string.IsNullOrEmpty(properties) || (Page != null && Page.IsPostBack))
			{
				return;
			}
			XmlDocument xmlDoc = new XmlDocument();
			xmlDoc.XmlResolver = null;
			xmlDoc.LoadXml(properties);
			XmlNode columns = xmlDoc.DocumentElement.SelectSingleNode("Columns");
			if (columns != null)
			{
				int index = 0;
				foreach (XmlElement column in columns.SelectNodes("Column"))
				{
					if (index >= Grid.Levels[0].Columns.Count)
					{
						break;
					}
					int width;
					if (int.TryParse(column.GetAttribute("width"), out width))
					{
						Grid.Levels[0].Columns[index].Width = width;
					}
					if (column.HasAttribute("visible"))
					{
						Grid.Levels[0].Columns[index].Visible = column.GetAttribute("visible") == "true";
					}
					index++;
				}
			}
			XmlElement pageSize = xmlDoc.DocumentElement.SelectSingleNode("PageSize") as XmlElement;
			int size;
			if (pageSize != null && int.TryParse(pageSize.GetAttribute("size"), out size))
			{
				PageSize = size;
			}
		}
	}
}
