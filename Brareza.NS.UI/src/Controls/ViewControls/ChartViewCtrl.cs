/*
 * Hosts an Infragistics UltraChart as a report view and binds it to a Report data source and a
 * ChartView layout. Child controls are created on demand: the chart, whose data clicks start
 * drilldowns, and a hidden input that carries graph settings to and from a client dialog. The
 * graph toolbar button copies the view's graph XML into the hidden input and registers a script
 * that opens the dialog. A changed value is posted back, merged into the view and rebound. On
 * postbacks with results, binding waits until OnPreRender.
 */
using System;
using System.Data;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Infragistics.WebUI.UltraWebChart;

using Brareza.Common;
using Brareza.NS;
using Brareza.NS.Exceptions;
using Brareza.NS.Presentation;
using Brareza.NS.Logging;
using Brareza.NS.StandardItems.Query;
using Brareza.NS.UI.Controls;
using Brareza.NS.Utilities;

using Infragistics.WebUI.UltraWebNavigator;
using Infragistics.UltraChart.Shared.Events;


namespace Brareza.NS.UI.Controls.ViewControls
{
    /// <summary>
    /// Summary description for ChartViewCtrl.
    /// </summary>
    [Obsolete("6.0 reporting will be removed at some future point.")]
    public class ChartViewCtrl : BaseViewCtrl, IViewControl, INamingContainer
    {
        #region Private Data Members
        /// <summary>
        /// Null until CreateChildControls runs; the Controls getter calls EnsureChildControls, so
        /// reading Controls first guarantees it exists.
        /// </summary>
        protected Infragistics.WebUI.UltraWebChart.UltraChart Chart1;
        ColumnLocalizer m_columnLocalizer = new ColumnLocalizer();
        /// <summary>
        /// Copied onto the chart only in RenderContents, so a value set at any point before
        /// rendering takes effect.
        /// </summary>
        private string m_ImagePipePageName = "/Brareza/NS/Admin/Reports/ImagePipe.aspx";
        /// <summary>
        /// Assigned in OnAddButtonsToToolBar and null before that, which is why OnPreRender checks
        /// it.
        /// </summary>
        protected ToolBarButton graphButton;
        /// <summary>
        /// Holds the outer XML of the view's graph node while the dialog is open; an empty value
        /// means no change is pending.
        /// </summary>
        protected HtmlInputHidden chartConfigureXml;
        
        #endregion

        #region Public Properties
        public override IReport DataSource
        {
            get { return m_DataSource; }
            // The cast means any IReport that is not a Report throws InvalidCastException here.
            set { m_DataSource = (Report)value; }
        }

        public override IView View
        {
            get { return m_View; }
            // Same rule as DataSource: only a ChartView is accepted, and anything else fails the
            // cast.
            set { m_View = (ChartView)value; }
        }

        public string ImagePipePageName
        {
            get { return m_ImagePipePageName; }
            set { m_ImagePipePageName = value; }
        }


        private Report m_DataSource;
        private ChartView m_View;
        private int m_index;
        private bool haveBound;
        private bool m_ModifiedDataSet;
        public override int index
        {
            get { return m_index; }
            set { m_index = value; }
        }
        /// <summary>
        /// Exposes the chart itself rather than this wrapper, so callers can reach the Infragistics
        /// API directly.
        /// </summary>
        public object HostedControl
        {
            get { return Chart1; }
        }
        public string LocalizationPrefix
        {
            // Prepended to every key looked up by GetLocalisedText; for example, the key "title"
            // is resolved under the "graph." prefix.
            get { return "graph."; }
        }

        public bool DataSetModified
        {
            get { return m_ModifiedDataSet; }
        }
        #endregion

        #region Embedded Child Control Management

        // Ensure that all child controls are created before other methods
        // try to access the Controls collection. This includes events, which
        // fire after event binding has occurred, which is after CreateChildControls
        // is called, but while the page is still being constructed.
        public override ControlCollection Controls
        {
            get
            {
                EnsureChildControls();
                return base.Controls;
            }
        }

        // This is not typical. We clean out any controls, create all of the 
        // child controls, and then perform an additional childcontrols 
        // create if we have another layer.
        protected override void CreateChildControls()
        {
            // Clearing first means a repeated creation pass does not leave a second chart or
            // hidden input in the collection.
            Controls.Clear();

            // Create the child control and set up the event handler.
            base.CreateChildControls();
            Chart1 = new Infragistics.WebUI.UltraWebChart.UltraChart();
            Chart1.Width = Unit.Pixel(700);
            Chart1.Height = Unit.Percentage(600);
            Chart1.JavaScriptFileName = "/Brareza/NS/includes/ig_webchart.js";
            Chart1.ID = "some_id_1";
            Controls.Add(Chart1);
            // Routes clicks on a chart data point to ChartClicked, which either runs a drilldown
            // or rebinds.
            Chart1.ChartDataClicked += new ChartDataClickedEventHandler(ChartClicked);
            // Create the child controls for the compound control.

            chartConfigureXml = new HtmlInputHidden();
            chartConfigureXml.ID = "chartConfigureXml";
            // ServerChange fires on postback only when the posted value differs from the one
            // rendered. The client script blanks an unchanged value and submits only when the
            // dialog returned something new.
            chartConfigureXml.ServerChange += new EventHandler(OnChartConfigureResponse);
            Controls.Add(chartConfigureXml);
            // Marks creation as done, so later EnsureChildControls calls do not rebuild the
            // controls and drop their state.
            ChildControlsCreated = true;
        }
        #endregion

        /// <summary>
        /// Builds an ordered lookup list for StringManager. The control's BaseGuid comes first when
        /// it is set and differs from the fallback, and the fallback GUID always comes last without
        /// being duplicated. A null key returns an empty string before any lookup.
        /// </summary>
        private string GetLocalisedText(string stringRef)
        {
            string localString;
            GuidCollection guidCollection = new GuidCollection();

            if (stringRef == null)
            {
                return String.Empty;
            }

            if (base.BaseGuid != System.Guid.Empty && base.BaseGuid != Configuration.Core.NSLocalizationFallbackGuid)
            {
                guidCollection.Add(base.BaseGuid);
            }

            guidCollection.Add(Configuration.Core.NSLocalizationFallbackGuid);

            localString = StringManager.GetString(guidCollection, LocalizationPrefix, stringRef);
            return localString;
        }


        /// <summary>
        /// Counts columns of the same six numeric types that IsNumericType accepts; for example,
        /// columns of type int, string and decimal give 2. Any exception, such as a null table,
        /// returns -1, so a failure can be told apart from a count of zero.
        /// </summary>
        private int NumericColumnCount(DataTable table)
        {
            int count = 0;
            try
            {
                foreach (DataColumn dc in table.Columns)
                {
                    if (dc.DataType == typeof(int) ||
                        dc.DataType == typeof(Int16) ||
                        dc.DataType == typeof(Int64) ||
                        dc.DataType == typeof(double) ||
                        dc.DataType == typeof(float) ||
                        dc.DataType == typeof(decimal))
                    {
                        count++;
                    }
                }
                return count;
            }
            catch
            {
                return -1;
            }
        }

        /// <summary>
        /// Only these six CLR types count as numeric; byte, unsigned types and others return false.
        /// </summary>
        private static bool IsNumericType(System.Type type)
        {
            if (type == typeof(int) ||
                type == typeof(Int16) ||
                type == typeof(Int64) ||
                type == typeof(double) ||
                type == typeof(float) ||
                type == typeof(decimal))
            {
                return true;
            }

            return false;
        }

        protected override ToolBarButton CreateToolBarButton()
        {
            // The fixed ID "Chart" gives the button the same ID on every request.
            ToolBarButton btn = ToolBarButton.NewChartButton(Page);
            btn.ID = "Chart";
            return btn;
        }
        /// <summary>
        /// Adds buttons to the toolbar
        /// </summary>
        /// <param name="toolBar"></param>
        public override void OnAddButtonsToToolBar(IToolBar toolBar)
        {
            // The base adds its buttons first, so the graph button appears after them on the
            // toolbar.
            base.OnAddButtonsToToolBar(toolBar);

            graphButton = ToolBarButton.NewGraphButton(Page);
            graphButton.ID = "Graph_Config";
            toolBar.Add(graphButton);

            // The copy button is redirected to the client-side ChartCopy function instead of any
            // base behaviour.
            CopyButton.Enabled = true;
            CopyButton.ClientScript = "javascript: ChartCopy(); return false;";
            CopyButton.ID = "tbCopy";
            
            // The handler is attached on every call, so each request that builds the toolbar can
            // receive the click.
            graphButton.Click += new System.Web.UI.ImageClickEventHandler(OnGraphButtonClick);
        }


        protected override void OnPreRender(EventArgs e)
        {
            // if there's no data, hide the chart
            Chart1.Visible = m_DataSource != null && m_DataSource.HaveResults;

            // We seem to have a catch-22 with the ordering of the events here. The Database Source Control looks for
            // postbacks in a page preload. The problem is that the View only loads in a page prerender. So our
            // the DataSource view gets bound twice, the first time in a blank state. This is undesireable because
            // after that first bind, the event validation is dead, so it incorrectly thinks that postbacks are no
            // longer valid.
            if (Page.IsPostBack && m_DataSource != null && m_DataSource.HaveResults && !haveBound)
                this.DataBind();

            // Re-enabled on every request before the base pre-render runs.
            if (graphButton != null)
                graphButton.Enabled = true;
            base.OnPreRender(e);

            // Set after base.OnPreRender, so these buttons end up disabled whatever the base set.
            if (FindButton != null)
                FindButton.Enabled = false;

            if (FindAgainButton != null)
                FindAgainButton.Enabled = false;
        }

        protected override void OnChangeVisibility()
        {
            base.OnChangeVisibility();
            // Keeps the graph button's visibility in step with the control. graphButton must
            // already have been created by OnAddButtonsToToolBar.
            graphButton.Visible = this.Visible;
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            // Applied at render time so the latest ImagePipePageName value is the one the chart
            // uses.
            Chart1.ImagePipePageName = ImagePipePageName;
            base.RenderContents(writer);
        }

        /// <summary>
        /// Replaces the whole view layout from XML and rebinds immediately. It throws when no view
        /// has been assigned.
        /// </summary>
        public void UpdateChartProperties(string XmlLayout)
        {
            if (View == null)
            {
                throw new BrireRenException("Tried to update the properties of an empty view.");
            }
            ChartView view = this.m_View;
            view.FromXml(XmlLayout);
            this.DataBind();
        }

        /// <summary>
        /// Serializes the current view layout, the counterpart of UpdateChartProperties; it throws
        /// when no view has been assigned.
        /// </summary>
        public string RetrieveChartProperties()
        {
            if (View == null)
            {
                throw new BrireRenException("Tried to retrieve the properties of an empty view.");
            }
            ChartView view = this.m_View;
            return view.ToXml();
        }

        /// <summary>
        /// Runs on the server when the graph button is clicked. The view's XML must contain a
        /// view/graph node, because that node's OuterXml seeds the hidden input. It then registers
        /// a startup script that opens the configuration dialog on the next page load and rebinds.
        /// </summary>
        private void OnGraphButtonClick(object o, System.Web.UI.ImageClickEventArgs e)
        {
            if (m_View != null)
            {
                System.Xml.XmlDocument vdom = new System.Xml.XmlDocument();

                System.Xml.XmlNode node = null;

                vdom.LoadXml(m_View.ToXml());
                node = vdom.SelectSingleNode("view/graph");

                // The client script saves the starting value and passes it to the modal dialog. If
                // the returned value is unchanged, it clears the field and does nothing more.
                // Otherwise it submits the form, which raises ServerChange and runs
                // OnChartConfigureResponse.
                string jScript = @"
					<script language=""javascript"">
					<!--
						var result = document.forms[0]." + chartConfigureXml.ClientID + @";
						var sInitial;
						sInitial = result.value;
						result.value = showModalDialog(""dlgChartingConfig.aspx"", result.value);

						if (sInitial == result.value)
						{
							result.value = """";
						}
						else
						{
							document.forms[0].submit();
						}
					-->
					</script>";

                chartConfigureXml.Value = node.OuterXml;
                // Startup scripts are keyed by type and name, so registering again with "Configure
                // Chart" in the same request has no further effect.
                this.Page.ClientScript.RegisterStartupScript(typeof(ChartViewCtrl), "Configure Chart", jScript);
                DataBind();
            }
        }

        /// <summary>
        /// Merges posted graph settings into the view. The view's XML is loaded, its graph node is
        /// removed, and the dialog's root element is imported in its place. If the view has no
        /// graph node, nothing is added and the view is reloaded unchanged. An empty value skips
        /// the merge and only rebinds.
        /// </summary>
        private void OnChartConfigureResponse(object o, System.EventArgs e)
        {
            // Add the ccConfig to the BaseQeryNode 
            if (chartConfigureXml.Value != "")
            {
                System.Xml.XmlDocument baseDom = new System.Xml.XmlDocument();
                System.Xml.XmlDocument overLayDom = new System.Xml.XmlDocument();
                // With no resolver, the posted XML cannot pull in external DTDs or entities while
                // it is parsed.
                overLayDom.XmlResolver = null;

                System.Xml.XmlNode ccConfig;

                baseDom.LoadXml(m_View.ToXml());
                ccConfig = baseDom.SelectSingleNode("view/graph");

                // remove it if it already exists
                if (ccConfig != null)
                {
                    baseDom.DocumentElement.RemoveChild(ccConfig);

                    // replace it with the new ccConfig that the user specifies
                    overLayDom.LoadXml(chartConfigureXml.Value);
                    // A node from another XmlDocument must be imported before it can be appended;
                    // the deep import copies the whole subtree, and the new graph node becomes the
                    // last child.
                    baseDom.DocumentElement.AppendChild(baseDom.ImportNode(overLayDom.DocumentElement, true));
                }

                // The view is rebuilt from the merged document, so all of its other settings are
                // kept.
                m_View.FromXml(baseDom.OuterXml);

                // clear state of config button
                chartConfigureXml.Value = "";
            }

            // Rebinding happens whether or not any settings changed.
            DataBind();
        }

        /// <summary>
        /// Only the first active drilldown is used, with the clicked row index; a report with no
        /// active drilldowns just rebinds.
        /// </summary>
        private void ChartClicked(object sender, ChartDataEventArgs e)
        {
            if (((Report)DataSource).Queries.ActiveDrilldowns.Count > 0)
            {
                int selectedRowIndex = e.DataRow;
                Drilldown dd = ((Report)DataSource).Queries.ActiveDrilldowns[0];
                RunDrilldown(selectedRowIndex, dd);
            }
            else
            {
                this.DataBind();
            }
        }

        /// <summary>
        /// Builds the drilldown URL from the clicked result row, the active parameters and the site
        /// base path taken from the request URL. A malformed URL is logged and stops the drilldown.
        /// A null URL is logged as a missing target. Otherwise the drilldown either navigates to
        /// the resource manager or opens the URL in a modal window, a new window or the same page.
        /// </summary>
        private void RunDrilldown(int selectedRowIndex, Drilldown dd)
        {
            DataRow row = DataSource.LastResults.Rows[selectedRowIndex];
            Report report = (Report)DataSource;
            Uri addressUri = null;
            Uri baseUri = new Uri ( Brareza.Common.UIUtilities.BasePath(this.Page.Request.Url.ToString()));

            dd.FillSpecialParameter(report.Guid);

            try
            {
                addressUri = dd.GetUrl(baseUri, row, report.Queries.ActiveParameters);
            }
            catch (UriFormatException ex)
            {
                EventLog.ReportError(
                    string.Format("Invalid URL for drilldown. Drill down Name: '{0}'  Target: '{1}' Exception Message: '{2}'  ReportGuid: '{3}'  ",
                                            dd.Name,
                                            dd.Target,
                                            ex.Message,
                                            report.Guid),
                    "ReportCtrl/RunDrilldown");
                // The drilldown ends here, and no navigation or script is produced.
                addressUri = null;
                return;
            }

            if (addressUri != null)
            {
                if (dd is KnownDrilldown && ((KnownDrilldown)dd).IsResourceDrilldown)
                {
                    NavigationCtrl oNav = new NavigationCtrl();
                    this.Page.Controls.Add(oNav);
                    // A new-window drilldown targets the window named "resourceManager"; otherwise
                    // it opens in the current frame.
                    string target = dd.IsNewWindow ? "resourceManager" : "_self";
                    Guid page = new Guid("{FC32A7AD-EB80-409c-81C6-587BA3EC8012}");
                    Guid resourceManager = new Guid("{56795BDC-3498-439f-AC01-C8F1C24B6284}");
                    DataColumnCollection columns = row.Table.Columns;

                    // Key columns are checked in order: Guid, then WrkstaId, then Name with
                    // Domain, then Name alone. A row that has both Guid and Name navigates with
                    // ResourceGuid only.
                    if (columns.Contains("Guid"))
                    {
                        string resGuid = row["Guid"].ToString();
                        oNav.Navigate(target, page, Guid.Empty, Guid.Empty, resourceManager, string.Format("ResourceGuid={0}", resGuid));
                    }
                    else if (columns.Contains("WrkstaId"))
                    {
                        string wrkStaString = row["WrkstaId"].ToString();
                        oNav.Navigate(target, page, Guid.Empty, Guid.Empty, resourceManager, string.Format("Wrksta={0}", wrkStaString));
                    }
                    else if (columns.Contains("Name") && columns.Contains("Domain"))
                    {
                        string resName = row["Name"].ToString();
                        string resDomain = row["Domain"].ToString();
                        // For example, Name "PC1" and Domain "LAB" give the query string
                        // "Name=PC1&Domain=LAB".
                        oNav.Navigate(target, page, Guid.Empty, Guid.Empty, resourceManager, string.Format("Name={0}&Domain={1}", resName, resDomain));
                    }
                    else if(columns.Contains("Name"))
                    {
                        string resName = row["Name"].ToString();
                        oNav.Navigate(target, page, Guid.Empty, Guid.Empty, resourceManager, string.Format("Name={0}", resName));
                    }
                    else
                    {
                        // A resource drilldown whose row has none of the key columns only logs a
                        // warning and does not navigate.
                        EventLog.ReportWarning("Only resource manager drilldowns based upon GUID, Domain and Name or Wrksta are supported.");
                    }
                }
                else
                {
                    string destUrl = addressUri.AbsoluteUri;
                    if (this.Page is INavigationPage)
                    {
                        // Adds the hosting page's navigation query string after an ampersand.
                        destUrl += "&" + ((INavigationPage)this.Page).GetNavigationControl().CreateNavigationQueryString();
                    }

                    if (dd.IsModalWindow)
                    {
                        string sStartup = string.Empty;
                        string sKey = "OpenModalWindow";

                        StringBuilder buf = new StringBuilder();
                        buf.Append("<script language=\"javascript\" src=\"/Brareza/NS/includes/aexsg.js\" type=\"text/javascript\"></script>");
                        buf.Append("<script language='javascript'>");
                        buf.Append("var szFeatures='large'; var szArguments = '';");
                        buf.Append("var szUrl='");
                        // JavaScriptStringEncode escapes quotes and backslashes, so the URL stays
                        // inside the single-quoted JavaScript literal.
                        buf.Append(HttpUtility.JavaScriptStringEncode(destUrl));
                        buf.Append("';");
                        buf.Append("openMDB(szUrl, szArguments, szFeatures);");
                        buf.Append("</script>");
                        sStartup = buf.ToString();

                        // Only the first modal drilldown registered in a request is emitted; later
                        // ones with the same key are skipped.
                        if (!Page.ClientScript.IsStartupScriptRegistered(typeof(ChartViewCtrl), sKey))
                        {
                            Page.ClientScript.RegisterStartupScript(typeof(ChartViewCtrl), sKey, sStartup);
                        }
                    }

                    else if (dd.IsNewWindow)
                    {
                        string sScript = string.Empty;
                        string sKey = "OpenNewWindow";
                        StringBuilder buf = new StringBuilder();
                        buf.Append("<script language='javascript'>window.open('");
                        buf.Append(HttpUtility.JavaScriptStringEncode(destUrl));
                        buf.Append("', '_blank');</script>");
                        sScript = buf.ToString();
                        if (!Page.ClientScript.IsStartupScriptRegistered(typeof(ChartViewCtrl), sKey))
                        {
                            Page.ClientScript.RegisterStartupScript(typeof(ChartViewCtrl), sKey, sScript);
                        }
                    }
                    else
                    {
                        // Response.Redirect ends the current response, so nothing after this runs
                        // for the request.
                        Page.Response.Redirect(destUrl);
                    }
                }
            }
            else
            {
                // Reached when the drilldown produced no URL without throwing.
                EventLog.ReportError(
                            string.Format("Failed to find drilldown target. Name: {0}  Target: {1} ReportGuid: {2}  ",
                                    dd.Name,
                                    dd.Target,
                                    report.Guid),
                    "ReportCtrl/RunDrilldown");
            }
        }
    }
}
