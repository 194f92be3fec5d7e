/*
 * Renders a pie chart, with an optional heading, that splits servers by the installation state of
 * a site service. The page must set AllServers and ServersWithService, and may set
 * SiteServiceController, before the first load. OnLoad builds the chart only on a first request,
 * from three counts: servers whose site service the controller reports active, the other servers
 * in ServersWithService, and servers in AllServers beyond that list. CountInstalledServices
 * supplies the first count. The title literal and the chart exist only after EnsureChildControls,
 * which both ShowTitle and OnLoad call before touching them.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Web.UI;
using System.Web.UI.WebControls;
using Brareza.Common.Collections.Generic;
using Brareza.NS.StandardItems.SiteServer;
using Brareza.NS.Utilities;
using Brareza.WebControls;
using Dundas.Charting.WebControl;
using Unit=System.Web.UI.WebControls.Unit;
using Color=System.Drawing.Color;

namespace Brareza.NS.UI.SiteServer
{
    [ToolboxData( "<{0}:DefaultAggregateStatisticsControl runat=server></{0}:DefaultAggregateStatisticsControl>" )]
    public sealed class DefaultAggregateStatisticsControl : WebControl
    {
        /// <summary>
        /// OnLoad subtracts this list's Count from AllServers.Count, so these servers are counted
        /// as part of AllServers.
        /// </summary>
        private IList<Guid> _serversWithService;
        private IList<Guid> _allServers;
        private LiteralControl _titleControl;
        /// <summary>
        /// This is optional. When it is null, CountInstalledServices returns 0 and every server
        /// with the service falls in the pending slice.
        /// </summary>
        private SiteServiceController _siteServiceController;
        private Chart _chart;

        public DefaultAggregateStatisticsControl() : base( HtmlTextWriterTag.Div )
        {
        }

        /// <summary>
        /// EnsureChildControls runs first, so this property can be read or set before
        /// CreateChildControls has made _titleControl. The title stays hidden unless this is set to
        /// true.
        /// </summary>
        internal bool ShowTitle
        {
            get
            {
                EnsureChildControls();
                return _titleControl.Visible;
            }
            set
            {
                EnsureChildControls();
                _titleControl.Visible = value;
            }
        }

        public IList<Guid> ServersWithService
        {
            get
            {
                return _serversWithService;
            }
            set
            {
                _serversWithService = value;
            }
        }

        public IList<Guid> AllServers
        {
            get
            {
                return _allServers;
            }
            set
            {
                _allServers = value;
            }
        }

        public SiteServiceController SiteServiceController
        {
            get
            {
                return _siteServiceController;
            }
            set
            {
                _siteServiceController = value;
            }
        }

        /// <summary>
        /// The title literal is added before the chart, so it renders above it. It starts hidden.
        /// </summary>
        protected override void CreateChildControls()
        {
            _titleControl = new LiteralControl();
            _titleControl.Visible = false;
            Controls.Add( _titleControl );
            _chart = new Chart();
            Controls.Add( _chart );
        }

        protected override void OnLoad( EventArgs e )
        {
			base.OnLoad( e );
            // On postbacks this whole block is skipped, including the null checks on the server
            // lists.
            if (!Page.IsPostBack)
            {
                if (AllServers == null) throw new InvalidOperationException("AllServers is null.");
                if (ServersWithService == null) throw new InvalidOperationException("ServersWithService is null.");

                BrarezaResourceManager localStrings = UIProvider.GetResourceManager();

                // OnLoad can run before the child controls exist, and _titleControl and _chart
                // would be null without this call.
                EnsureChildControls();
                string chartTitle = localStrings.GetString( "AggregateChartTitle" );
                _titleControl.Text = "<h4>" + chartTitle + "</h4>";

                string installed = localStrings.GetString( "Installed" );
                string pendingInstall = localStrings.GetString( "PendingInstall" );
                string notInstalled = localStrings.GetString( "NotInstalled" );
                int installedCount = CountInstalledServices();

                string[] labels = new[] { installed, pendingInstall, notInstalled };
                // Slices are installed, then pending (ServersWithService minus installed), then
                // not installed (AllServers minus ServersWithService). With 10 servers, 6 with the
                // service and 4 active, the points are {4, 2, 4}.
                double[] points = new double[] { installedCount, ServersWithService.Count - installedCount, AllServers.Count - ServersWithService.Count };

                _chart.Width = new Unit( 300, UnitType.Pixel );
                _chart.Height = new Unit( 180, UnitType.Pixel );

                _chart.Series.Add( "Default" );
                Series s = _chart.Series[ "Default" ];
                // The series refers to the chart area by the name Area1, which is added further
                // down. Both names must match.
                s.ChartArea = "Area1";
                s.XValueType = ChartValueTypes.String;
                s.YValueType = ChartValueTypes.Double;
                // DataBindXY creates one point per label. The y values go in as an array holding
                // the single points array, one Y value for each point.
                s.Points.DataBindXY( labels, new[] { points } );
                // Colors are set by point index, so they must stay in the same order as the labels
                // array.
                s.Points[0].Color = Color.FromArgb(54, 123, 225);
                s.Points[1].Color = Color.FromArgb(202, 61, 70);
                s.Points[2].Color = Color.FromArgb(180, 180, 180);
                s.Type = SeriesChartType.Pie;
                // Slice labels are turned off, so the numbers appear only in the legend's value
                // column.
                s[ "PieLabelStyle" ] = "Disabled";
                s[ "PieStartAngle" ] = "0";

                _chart.ChartAreas.Add( "Area1" );
                ChartArea ca = _chart.ChartAreas[ "Area1" ];
                ca.Area3DStyle.PointGapDepth = 900;
                ca.Area3DStyle.YAngle = 162;
                ca.Area3DStyle.WallWidth = 25;
                ca.Area3DStyle.Enable3D = true;
                ca.Position = new ElementPosition( 3, 3, 60, 95 );

                Legend l = _chart.Legend;
                l.Enabled = true;
                l.BorderStyle = ChartDashStyle.Solid;
                l.BorderColor = Color.FromArgb( 105, 105, 105 );
                l.BorderWidth = 1;
                l.BackColor = Color.FromArgb(243, 243, 243);
                l.ShadowColor = Color.FromArgb( 105, 105, 105 );
                l.MaxAutoSize = 100;
                // The legend gets three columns in order: the series symbol, the point's legend
                // text, and the point's value formatted with N0, which shows a whole number.
                LegendCellColumn cc = new LegendCellColumn();
                cc.ColumnType = LegendCellColumnType.SeriesSymbol;
                l.CellColumns.Add( cc );
                LegendCellColumn cc2 = new LegendCellColumn();
                cc2.ColumnType = LegendCellColumnType.Text;
                cc2.Text = "#LEGENDTEXT";
                cc2.Alignment = ContentAlignment.MiddleLeft;
                l.CellColumns.Add( cc2 );
                LegendCellColumn cc3 = new LegendCellColumn();
                cc3.Text = "#VAL{N0}";
                cc3.Alignment = ContentAlignment.MiddleRight;
                l.CellColumns.Add( cc3 );
            }
        }

        /// <summary>
        /// Maps each server in ServersWithService to its site service GUID and asks the controller
        /// which of those are active. The result is how many come back.
        /// </summary>
        private int CountInstalledServices()
        {
            if (SiteServiceController == null)
            {
                return 0;
            }
            IList<Guid> siteServiceGuids = new List<Guid>();
            foreach (Guid computer in ServersWithService)
            {
                // Servers with no matching site service return Guid.Empty and are left out, so
                // they count as pending rather than installed.
                Guid siteServiceGuid = SiteServiceRelationCache.GetSiteServiceByComputerByType(computer, SiteServiceController);
                if (siteServiceGuid != Guid.Empty)
                {
                    siteServiceGuids.Add(siteServiceGuid);
                }
            }
            // The count is the size of the returned set. For example, 3 servers where one maps to
            // Guid.Empty send 2 GUIDs, and if 1 is active the result is 1.
            Brareza.Common.Collections.Generic.ISet<Guid> activeSiteServices = SiteServiceController.CheckSiteServicesActive(siteServiceGuids);
            return activeSiteServices.Count;
        }
    }
}
