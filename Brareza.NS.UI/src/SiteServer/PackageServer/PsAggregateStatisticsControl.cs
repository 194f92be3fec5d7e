/*
 * Builds a div holding a two-column table: the left cell holds a DefaultAggregateStatisticsControl
 * and the right a 3D pie chart of package totals. Three literal controls supply the table markup
 * around those two controls, so the order of the children fixes the layout. The server-list and
 * controller properties pass straight through to the inner control, creating the children first.
 * On the first, non-postback load, the headings are filled from resources and the chart is bound
 * to counts summed from the package summary for ServersWithService.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Drawing;
using System.Resources;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Brareza.NS;
using Brareza.NS.ContextManagement;
using Brareza.NS.DataAccessLayer;
using Brareza.NS.UI;
using Brareza.NS.Utilities;
using Brareza.NS.StandardItems.SiteServer;
using Brareza.NS.StandardItems.SiteServer.PackageServer;
using Brareza.NS.StandardItems.SiteServer.PackageServer.DataAccessLayer;
using Brareza.Resource;
using Dundas.Charting.WebControl;
using PackageServerStrings = Brareza.NS.UI.SiteServer.PackageServer.PsStrings;

namespace Brareza.NS.UI.SiteServer.PackageServer
{
	[ToolboxData("<{0}:PsAggregateStatisticsControl runat=server></{0}:PsAggregateStatisticsControl>")]
	internal sealed class PsAggregateStatisticsControl: WebControl 
	{
		/// <summary>
		/// ServersWithService, AllServers and SiteServiceController keep their values on this inner
		/// control, not on this class.
		/// </summary>
		private DefaultAggregateStatisticsControl _defaultChart;
		private Dundas.Charting.WebControl.Chart _chart;
		private Literal _tablePart1;
		private Literal _tablePart2;
		private Literal _tablePart3;

		public PsAggregateStatisticsControl(): base(HtmlTextWriterTag.Div) {}

		/// <summary>
		/// EnsureChildControls runs first because _defaultChart stays null until
		/// CreateChildControls; reading or setting this before the tree is built would otherwise
		/// throw.
		/// </summary>
		public IList<Guid> ServersWithService 
		{ 
			get 
			{
				EnsureChildControls();
				return _defaultChart.ServersWithService;
			}
			set
			{
				EnsureChildControls();
				_defaultChart.ServersWithService = value;
			}
		}

		public IList<Guid> AllServers 
		{ 
			get 
			{
				EnsureChildControls();
				return _defaultChart.AllServers;
			}
			set
			{
				EnsureChildControls();
				_defaultChart.AllServers = value;
			}
		}

		/// <summary>
		/// Kept in ViewState so it survives postbacks; returns 5 when never set.
		/// </summary>
		public int MaxServers
		{
			get
			{
				object value = this.ViewState["MaxServers"];
				if (value == null)
				{
					return 5;
				}
				return (int)value;
			}
			set
			{
				this.ViewState["MaxServers"] = value;
			}
		}

		public SiteServiceController SiteServiceController
		{
			get 
			{
				EnsureChildControls();
				return _defaultChart.SiteServiceController;
			}
			set 
			{
				EnsureChildControls();
				_defaultChart.SiteServiceController = value;
			}
		}

		
		/// <summary>
		/// Render order follows the Controls collection. Part 1 opens the table, the header row and
		/// the first cell; part 2 closes that cell and opens the second; part 3 closes the table.
		/// This places the inner control in the left cell and the chart in the right.
		/// </summary>
		protected override void CreateChildControls()
		{
			_tablePart1 = new Literal();
			_tablePart2 = new Literal();
			_tablePart3 = new Literal();
			_defaultChart = new DefaultAggregateStatisticsControl();
			_chart = new Chart();
		 
			Controls.Add(_tablePart1);
			Controls.Add(_defaultChart);
			Controls.Add(_tablePart2);
			Controls.Add(_chart);
			Controls.Add(_tablePart3);
		}

		protected override void OnLoad(System.EventArgs e)
		{
			base.OnLoad(e);

			// Everything below runs only on the initial request, not on postbacks.
			if(!Page.IsPostBack)
			{
				BrarezaResourceManager resourceManager = PsUI.GetResourceManager();
				EnsureChildControls();

				string packageDistributionString = resourceManager.GetString("DefaultAggregateStatsTitle", Brareza.Common.EscapeFor.None);
				string packagesOnServers = resourceManager.GetString("PackagesOnServers", Brareza.Common.EscapeFor.None);
				// Both resource strings are fetched with EscapeFor.None and inserted as-is as the
				// headings of the left and right columns.
				_tablePart1.Text = @"<table><tr><td style=""padding-right:2em""><h4>"+ packageDistributionString + @"</h4></td><td style=""padding-left:4em""><h4>" + packagesOnServers + @"</h4></td></tr><tr><td>";
				_tablePart2.Text = @"</td><td>";
				_tablePart3.Text = @"</td></tr></table>";

				int available, pending, invalid;
				GetAggregatePackageStats(out available, out pending, out invalid);

				string nameAvailable = ((ResourceManager)resourceManager).GetString("colAvailable");
				string namePending = ((ResourceManager)resourceManager).GetString("colPending");
				string nameInvalid = ((ResourceManager)resourceManager).GetString("colInvalid");
				// Labels, values and the colours set below are matched by index: 0 available, 1
				// pending, 2 invalid. For example, totals 8, 2 and 1 give three slices of those
				// sizes.
				string[] statuses = { nameAvailable, namePending, nameInvalid };
				double[] statusValues = { (double)available, (double)pending, (double)invalid };

				_chart.Width = Unit.Pixel(300);
				_chart.Height = Unit.Pixel(180);

				_chart.Series.Add("Default");
				Series defaultSeries = _chart.Series["Default"];
				// The series refers to chart area Area1 by name, and that area is only added
				// further down.
				defaultSeries.ChartArea = "Area1";
				defaultSeries.XValueType = ChartValueTypes.String;
				defaultSeries.YValueType = ChartValueTypes.Double;
				defaultSeries.Points.DataBindXY(statuses, statusValues);
				defaultSeries.Points[0].Color = Color.FromArgb(54, 123, 225);
				defaultSeries.Points[1].Color = Color.FromArgb(249, 175, 68);
				defaultSeries.Points[2].Color = Color.FromArgb(202, 61, 70);
				defaultSeries.Type = SeriesChartType.Pie;
				// Slice labels are turned off; the legend built below shows each status name and
				// its count instead.
				defaultSeries["PieLabelStyle"] = "Disabled";
				defaultSeries["PieStartAngle"] = "0";

				_chart.ChartAreas.Add("Area1");
				ChartArea area = _chart.ChartAreas["Area1"];
				area.Area3DStyle.PointGapDepth = 900;
				area.Area3DStyle.YAngle = 162;
				area.Area3DStyle.WallWidth = 25;
				area.Area3DStyle.Enable3D = true;
				area.Position = new ElementPosition(3, 3, 60, 95);

				Legend legend = _chart.Legend;
				legend.Enabled = true;
				legend.BorderStyle = ChartDashStyle.Solid;
				legend.BorderColor = Color.FromArgb(105, 105, 105);
				legend.BorderWidth = 1;
				legend.BackColor = Color.FromArgb(243, 243, 243);
				legend.ShadowColor = Color.FromArgb(105, 105, 105);
				legend.MaxAutoSize = 100;

				LegendCellColumn cellColumn1 = new LegendCellColumn();
				cellColumn1.ColumnType = LegendCellColumnType.SeriesSymbol;
				legend.CellColumns.Add(cellColumn1);
				LegendCellColumn cellColumn2 = new LegendCellColumn();
				cellColumn2.ColumnType = LegendCellColumnType.Text;
				// #LEGENDTEXT shows each point's label. The third column's #VAL{N0} shows its
				// value with format N0, so 1234 reads as 1,234 with no decimals in an English
				// culture.
				cellColumn2.Text = "#LEGENDTEXT";
				cellColumn2.Alignment = ContentAlignment.MiddleLeft;
				legend.CellColumns.Add(cellColumn2);
				LegendCellColumn cellColumn3 = new LegendCellColumn();
				cellColumn3.Text = "#VAL{N0}";
				cellColumn3.Alignment = ContentAlignment.MiddleRight;
				legend.CellColumns.Add(cellColumn3);
			}
		}


		/// <summary>
		/// Totals the Ready, NotReady and Invalid columns over every summary row for
		/// ServersWithService. Two rows with Ready 3 and 5 give available = 8, and no rows leave
		/// all three at zero.
		/// </summary>
		private void GetAggregatePackageStats(out int available, out int pending, out int invalid)
		{
			available = 0;
			pending = 0;
			invalid = 0;
			List<PackageStatisticsRow> rows = DataAccessLayer.DataAccessLayer<PackageCodebaseDAL>.Instance.spGetPackageSummary(ServersWithService);
			foreach(PackageStatisticsRow row in rows)
			{
				available += row.Ready;
				pending += row.NotReady;
				invalid += row.Invalid;
			}
		}

		private void GetBusiestServers(out string[] serverNames, out int[] packagesDownloaded)
		{
			StringBuilder sidsAsChars = null;
			foreach (Guid sid in ServersWithService)
			{
				if (sidsAsChars == null)
				{
					sidsAsChars = new StringBuilder();
				}
				else
				{
					sidsAsChars.Append("', '");
				}
				sidsAsChars.Append(sid);
			}


			string soby = @"select top " + MaxServers.ToString() +"\r\n" +
				@"                                vc.[Name], count(*) as [Downloads]
                                from vComputer as vc
                                    left join Evt_BrireRen_Package_Server_Package_Event as e
                                on e._ResourceGuid = vc.Guid and e.EventType = 'End'
                                    and e._eventTime >= @minDate
                                where vc.Guid in ('" + sidsAsChars.ToString() + @"')
                                group by vc.[Name]
                                order by count(*) desc";

			using (DatabaseContext dc = DatabaseContext.GetContext())
			using (SqlCommand sp = (SqlCommand) dc.CreateCommand(soby))
			{
				DateTime from = DateTime.Today.AddDays(-7);
				sp.Parameters.AddWithValue("@minDate", from);
				using (SqlDataReader dr = sp.ExecuteReader())
				{
					List<string> names = new List<string>();
					List<int> counts = new List<int>();
					while (dr.Read())
					{
						names.Add(dr.GetString(0));
						counts.Add(dr.GetInt32(1));
					}
					serverNames = names.ToArray();
					packagesDownloaded = counts.ToArray();
				}
			}
		}
	}
}
