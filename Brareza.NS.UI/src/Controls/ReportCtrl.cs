/*
 * Hosts a report's result views in a web page. DataBind takes the bound Report and builds one
 * rendering control per enabled view of the active query inside viewPanel, with one toolbar button
 * per view. It then runs the query, either immediately or as a delayed query when the active view
 * can handle one, and binds the visible view. Across postbacks the Report is kept in
 * ReportPageCache under "reportCtrl" plus a generated reportID: SaveViewState writes it there, and
 * LoadViewState reads it back before rebuilding the same view controls so their events and state
 * can be restored. Messages go to the page's error control when the page is an IErrorPage, and
 * otherwise into a Label added to this control.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Brareza.Common;
using Brareza.NS.Presentation;
using Brareza.NS.StandardItems.Query;
using Brareza.NS.UI.Controls.ViewControls;
using Brareza.NS.Utilities;

namespace Brareza.NS.UI.Controls
{
	[
	Guid( "775743ea-560c-4575-94ff-21b5bd66a42b" )
	,ToolboxData("<{0}:ReportCtrl runat=server></{0}:ReportCtrl>")
	,Obsolete("6.0 reporting will be removed at some future point.")
	,DefaultProperty("Text")
	]
	public class ReportCtrl : PageCacheControl, INamingContainer
	{
		/// <summary>
		/// Format template for client script run after a delayed fill. When the client variable
		/// totalRows is 0, it runs {0} (a status call or nothing) and hides the elements whose ids
		/// fill {1} to {3}. Doubled braces are literal braces for string.Format.
		/// </summary>
		private const string NoResultsScript = "\r\n\t\t\t\t\t\r\n\t\t\t\t\t\t// Pop up an error message and hide the report control if there are no results\r\n\t\t\t\t\t\tif ( totalRows == 0 )\r\n\t\t\t\t\t\t{{\r\n\t\t\t\t\t\t\t{0};\r\n\t\t\t\t  \t\t\tif (document.getElementById('{1}') != null) {1}.style.display = 'none';\r\n\t\t\t\t  \t\t\tif (document.getElementById('{2}') != null) {2}.style.display = 'none';\r\n\t\t\t\t  \t\t\tif (document.getElementById('{3}') != null) {3}.style.display = 'none';\r\n\t\t\t\t  \t\t\t// if (document.getElementById('{4}') != null) {4}.style.display = 'none';\r\n\t\t\t\t\t\t}} \r\n\r\n\t\t\t\t\t\t";

		/// <summary>
		/// One-row table of five cells built in CreateChildControls: view buttons, separator, extra
		/// buttons from the views, separator, report toolbar.
		/// </summary>
		protected Table m_toolTable;
		protected ToolBar myViewToolBar;
		protected ToolBar myViewAddToolBar;
		protected ReportToolBar myAddToolBar;
		protected Panel viewPanel;
		protected Panel drilldownPanel;
		protected Button UpdateButton;
		/// <summary>
		/// When false, a delayed view gets NoResultsScript registered, so the whole control hides
		/// itself on the client if the query returns no rows.
		/// </summary>
		protected bool m_showDelayQueryViewIfNoResults = true;

		/// <summary>
		/// Set by CreateDynamicChildControls to the view whose index matches ActiveViewIndex, and
		/// refreshed in DisplayResults from ActiveViewControl. RunQuery casts it to
		/// IHandleDelayedQuery.
		/// </summary>
		private IViewControl activeViewControl;
		/// <summary>
		/// Not kept in view state; LoadViewState restores it from ReportPageCache using reportID.
		/// </summary>
		private Report sessionReport;
		/// <summary>
		/// Key suffix into ReportPageCache and the ReportID given to each BaseViewCtrl. It is
		/// created on first need and round-tripped through view state, so the next request finds
		/// the same cache entry.
		/// </summary>
		private string reportID;
		/// <summary>
		/// View controls in creation order. This stays null until views are built, which is why the
		/// ViewToolBar setter checks it.
		/// </summary>
		private ArrayList viewControls;
		/// <summary>
		/// Saved in view state so LoadViewState can rebuild the same view controls on postback.
		/// </summary>
		private ViewArray views;
		private bool bShowToolbar = true;
		[NonSerialized]
		private BrarezaResourceManager m_resMgr;

		public ReportCtrl()
		{
		}

		private Report report
		{
			get
			{
				return sessionReport;
			}
			set
			{
				sessionReport = value;
			}
		}

		public string BasePath
		{
			get
			{
				return UIUtilities.BasePath(this.Page.Request.Url.GetLeftPart(UriPartial.Path));
			}
		}

		public bool RunDelayed
		{
			get
			{
				// debug=1 in the query string forces inline queries. Otherwise the stored flag is
				// used, and it defaults to false when unset.
				if (this.Page != null && this.Page.Request != null && this.Page.Request.QueryString["debug"] == "1")
				{
					return false;
				}
				object runDelayed = null;
				if (this.ViewState != null)
				{
					runDelayed = this.ViewState["RunDelayed"];
				}
				if (runDelayed == null)
				{
					return false;
				}
				return (bool)runDelayed;
			}
			set
			{
				this.ViewState["RunDelayed"] = value;
			}
		}

		public ParameterArray Parameters
		{
			get
			{
				// Returns null rather than throwing when there is no report or no active
				// parameters.
				if (report != null && report.Queries != null && report.Queries.ActiveParameters != null)
				{
					return report.Queries.ActiveParameters;
				}
				return null;
			}
		}

		public Table TopTable
		{
			get
			{
				return m_toolTable;
			}
		}

		public ToolBar ViewToolBar
		{
			get
			{
				return myViewToolBar;
			}
			set
			{
				// The old toolbar is detached only when it sits under this control. The new one
				// gets the view buttons again only once the dynamic view controls exist.
				RemoveToolBarIfContained(myViewToolBar);
				myViewToolBar = value;
				if (this.ChildControlsCreated && viewControls != null)
				{
					AddViewButtons();
				}
			}
		}

		public ToolBar ViewAddToolBar
		{
			get
			{
				return myViewAddToolBar;
			}
			set
			{
				RemoveToolBarIfContained(myViewAddToolBar);
				myViewAddToolBar = value;
				// Only ChildControlsCreated is checked, because AddAdditionalViewButtons walks
				// viewPanel, which exists as soon as the child controls do.
				if (this.ChildControlsCreated)
				{
					AddAdditionalViewButtons();
				}
			}
		}

		public ReportToolBar AdditionalToolBar
		{
			get
			{
				return myAddToolBar;
			}
			set
			{
				RemoveToolBarIfContained(myAddToolBar);
				myAddToolBar = value;
			}
		}

		/// <summary>
		/// Walks up the parent chain. The toolbar is removed from its direct parent only when this
		/// control is an ancestor, so a toolbar the caller placed elsewhere stays where it is.
		/// </summary>
		private void RemoveToolBarIfContained(ToolBar toolBar)
		{
			if (toolBar == null)
			{
				return;
			}
			Control parent = toolBar.Parent;
			while (parent != null && parent != this)
			{
				parent = parent.Parent;
			}
			if (parent == this)
			{
				toolBar.Parent.Controls.Remove(toolBar);
			}
		}

		public bool SingleSelect
		{
			set
			{
				// Every grid view present is set to the value passed.
				if (viewPanel != null)
				{
					foreach (Control control in viewPanel.Controls)
					{
						GridViewCtrl gridView = control as GridViewCtrl;
						if (gridView != null)
						{
							gridView.SingleSelect = value;
						}
					}
				}
			}
		}

		protected override void OnInit(EventArgs e)
		{
			this.EnsureChildControls();
			// The cache monitor gets ReportPageCache and throws here if it timed out, before
			// LoadViewState tries to read the cached report from it.
			CacheMonitorCtrl cacheMonitor = new CacheMonitorCtrl(new ICacheImp[] { ReportPageCache });
			this.Controls.Add(cacheMonitor);
			cacheMonitor.ThrowExceptionIfTimedOut();
			base.OnInit(e);
		}

		protected override void CreateChildControls()
		{
			// Builds the fixed layout in order: literal table start, tool table, literal table
			// end, drilldownPanel, then viewPanel last.
			base.CreateChildControls();
			UIUtilities.BasePath(this.Page.Request.Url.ToString());

			Literal tableStart = new Literal();
			tableStart.Text = "\r\n\r\n<table width='100%' border='0'> \r\n\t<tr> \r\n\t\t<td align='left' width='99%'> \r\n\t\t</td> <td align='right' width='1%' class='frameToolbar'> \r\n";
			this.Controls.Add(tableStart);

			m_toolTable = new Table();
			this.Controls.Add(m_toolTable);

			Literal tableEnd = new Literal();
			tableEnd.Text = "\r\n\t\t\t\r\n\t\t</td> \r\n\t</tr> \r\n</table>\r\n";
			this.Controls.Add(tableEnd);

			drilldownPanel = new Panel();
			this.Controls.Add(drilldownPanel);

			m_toolTable.Width = Unit.Percentage(100);
			m_toolTable.CellPadding = 0;
			m_toolTable.CellSpacing = 0;
			m_toolTable.HorizontalAlign = HorizontalAlign.Right;

			// Cells 0, 2 and 4 hold the view, extra-view and report toolbars. Cells 1 and 3 hold
			// separator images.
			TableRow row = new TableRow();
			row.HorizontalAlign = HorizontalAlign.Right;
			m_toolTable.Controls.Add(row);
			row.Cells.Add(new TableCell());
			row.Cells.Add(new TableCell());
			row.Cells.Add(new TableCell());
			row.Cells.Add(new TableCell());
			row.Cells.Add(new TableCell());
			row.Cells[0].Wrap = false;
			row.Cells[1].Wrap = false;
			row.Cells[2].Wrap = false;
			row.Cells[3].Wrap = false;
			row.Cells[4].Wrap = false;
			row.Cells[0].HorizontalAlign = HorizontalAlign.Right;
			row.Cells[1].HorizontalAlign = HorizontalAlign.Center;
			row.Cells[2].HorizontalAlign = HorizontalAlign.Right;
			row.Cells[3].HorizontalAlign = HorizontalAlign.Center;
			row.Cells[4].HorizontalAlign = HorizontalAlign.Right;
			row.Cells[1].Controls.Add(ToolBarButton.NewSeparatorImage(this.Page));
			row.Cells[3].Controls.Add(ToolBarButton.NewSeparatorImage(this.Page));

			myViewToolBar = new ToolBar();
			row.Cells[0].Controls.Add(myViewToolBar);
			myViewToolBar.AddBackground = false;

			myViewAddToolBar = new ToolBar();
			row.Cells[2].Controls.Add(myViewAddToolBar);
			myViewAddToolBar.AddBackground = false;

			myAddToolBar = new ReportToolBar();
			row.Cells[4].Controls.Add(myAddToolBar);
			myAddToolBar.AddBackground = false;

			viewPanel = new Panel();
			viewPanel.ID = "viewPanel";
			this.Controls.Add(viewPanel);
		}

		public bool ShowDelayQueryViewIfNoResults
		{
			get
			{
				return m_showDelayQueryViewIfNoResults;
			}
			set
			{
				m_showDelayQueryViewIfNoResults = value;
			}
		}

		public bool ToolbarsVisible
		{
			get
			{
				return bShowToolbar;
			}
			set
			{
				// Also hides the tool table at once and collapses its height. The stored flag is
				// applied to myViewToolBar each time the views are rebuilt.
				bShowToolbar = value;
				TopTable.Visible = value;
				if (!TopTable.Visible)
				{
					TopTable.Height = 0;
				}
			}
		}

		private void CreateDynamicChildControls(ViewArray views, IView activeView)
		{
			// Both view toolbars and the panel are cleared first, so repeated calls from DataBind
			// or LoadViewState do not duplicate views or buttons.
			viewPanel.Controls.Clear();
			myViewToolBar.Clear();
			myViewAddToolBar.Clear();
			if (report == null)
			{
				return;
			}
			CreateViewControls(views);
			AddViewButtons();
			myViewToolBar.Visible = bShowToolbar;
			AddAdditionalViewButtons();
			foreach (IViewControl viewControl in viewControls)
			{
				// When ActiveViewIndex is -1 (no report or no active views), the view with index 0
				// is shown. If no control matches, for example because the current view is
				// disabled, activeViewControl keeps its earlier value.
				bool isActive = viewControl.index == ActiveViewIndex || (ActiveViewIndex == -1 && viewControl.index == 0);
				viewControl.Visible = isActive;
				if (!isActive)
				{
					((WebControl)viewControl).Attributes.Add("VISIBILITY", "hidden");
				}
				else
				{
					activeViewControl = viewControl;
				}
			}
		}

		private void CreateViewControls(ViewArray views)
		{
			// index counts every view, enabled or not, so a control's index is its position in
			// views. For [A disabled, B, C], controls get indexes 1 and 2 and IDs view1 and view2.
			// With no enabled views, the default grid view is added at index 0.
			if (reportID == null)
			{
				reportID = Guid.NewGuid().ToString();
			}
			viewControls = new ArrayList();
			int index = 0;
			if (views != null)
			{
				foreach (IView view in views)
				{
					if (view.Enabled)
					{
						AddViewCtrl(view, index);
					}
					index++;
				}
			}
			if (viewControls.Count == 0)
			{
				AddViewCtrl(GridViewCtrl.DefaultView, 0);
			}
		}

		private void AddViewCtrl(IView view, int index)
		{
			// The ID comes from the view's position, so the same view gets the same ID on postback
			// and its button's CommandName still matches. This method requires a bound report,
			// because BaseName comes from report.Guid.
			IViewControl viewControl = view.NewRenderingControl();
			viewControl.index = index;
			((Control)viewControl).ID = "view" + index;
			BaseViewCtrl baseViewCtrl = viewControl as BaseViewCtrl;
			if (baseViewCtrl != null)
			{
				baseViewCtrl.ReportID = reportID;
			}
			viewControls.Add(viewControl);
			viewPanel.Controls.Add((Control)viewControl);
			viewControl.DataSource = report;
			viewControl.View = view;
			viewControl.BaseName = report.Guid.ToString();
		}

		private void AddViewButtons()
		{
			myViewToolBar.Clear();
			foreach (IViewControl viewControl in viewControls)
			{
				// The button's CommandName is the view control's UniqueID, which
				// OnViewButtonCommand compares to find the view to show.
				ToolBarButton button = (ToolBarButton)viewControl.ViewButton;
				myViewToolBar.Add(button);
				button.CommandName = ((Control)viewControl).UniqueID;
				button.ID = "vButton" + viewControl.index;
				button.Command += new CommandEventHandler(OnViewButtonCommand);
			}
		}

		private void AddAdditionalViewButtons()
		{
			// Every view control in the panel, not only the visible one, may add buttons to the
			// extra-view toolbar.
			foreach (Control control in viewPanel.Controls)
			{
				IViewControl viewControl = control as IViewControl;
				if (viewControl != null)
				{
					viewControl.OnAddButtonsToToolBar(myViewAddToolBar);
				}
			}
		}

		/// <summary>
		/// Shows the clicked view and hides the others. It stores the view's index as the query's
		/// CurrentViewIndex so ActiveView and ActiveViewIndex follow it, then redisplays. A delayed
		/// run happens only if the view handles delayed queries and RunDelayed is set.
		/// </summary>
		private void OnViewButtonCommand(object sender, CommandEventArgs e)
		{
			string uniqueID = e.CommandName;
			foreach (Control control in viewPanel.Controls)
			{
				if (!(control is IViewControl))
				{
					continue;
				}
				if (control.UniqueID == uniqueID)
				{
					control.Visible = true;
					report.Queries.ActiveQuery.Views.CurrentViewIndex = ((IViewControl)control).index;
					bool runThisDelayed = ActiveViewControl is IHandleDelayedQuery && RunDelayed;
					DisplayResults(runThisDelayed);
				}
				else
				{
					control.Visible = false;
				}
			}
		}

		public bool PagingVisible
		{
			// The getter reads the first visible grid view and returns false if there is none. The
			// setter changes every visible grid view, setting height 0 when hiding and 100 when
			// showing.
			get
			{
				foreach (Control control in viewPanel.Controls)
				{
					if (control is IViewControl && control.Visible && control is GridViewCtrl)
					{
						return ((GridViewCtrl)control).PagingControl.Visible;
					}
				}
				return false;
			}
			set
			{
				foreach (Control control in viewPanel.Controls)
				{
					if (control is IViewControl && control.Visible && control is GridViewCtrl)
					{
						GridViewCtrl gridView = (GridViewCtrl)control;
						if (gridView.PagingControl != null)
						{
							gridView.PagingControl.Visible = value;
							if (!value)
							{
								gridView.PagingControl.Height = 0;
							}
							else
							{
								gridView.PagingControl.Height = 100;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// On an IErrorPage, {0} becomes a call that shows the encoded, localized no-results text
		/// unless the error control already holds an error or status. Otherwise {0} stays empty.
		/// </summary>
		private string BuildNoResultsScript()
		{
			string noResults = ResMgr.GetString("Noresults");
			string statusCall = string.Empty;
			if (this.Page is IErrorPage)
			{
				statusCall = string.Format("if (!(HaveErrorControlError() || HaveErrorControlStatus())) DisplayErrorControlStatus('{0}');", HttpUtility.JavaScriptStringEncode(noResults));
			}
			return string.Format(NoResultsScript, new object[] { statusCall, this.ClientID, AdditionalToolBar.ClientID, ViewAddToolBar.ClientID, ViewToolBar.ClientID });
		}

		/// <summary>
		/// Nothing is bound when results exist but LastErrors is set. With no results and no
		/// delayed run, it reports no results and hides the views. A chart view with empty results
		/// is handled the same way.
		/// </summary>
		private void DisplayResults(bool runThisDelayed)
		{
			bool haveResults = report != null && report.HaveResults;
			if (haveResults && report.LastErrors != null)
			{
				return;
			}
			if (!haveResults && !runThisDelayed)
			{
				DisplayErrorMessage(ResMgr.GetString("Noresults"), false);
				viewPanel.Visible = false;
				return;
			}
			try
			{
				viewPanel.Visible = true;
				if (ActiveViewControl != null)
				{
					activeViewControl = ActiveViewControl;
				}
				if (activeViewControl is ChartViewCtrl && report.HaveEmptyResults)
				{
					DisplayErrorMessage(ResMgr.GetString("Noresults"), false);
					viewPanel.Visible = false;
					return;
				}
				activeViewControl.DataSource = report;
				activeViewControl.DataBind();
				if (!ShowDelayQueryViewIfNoResults && activeViewControl is IHandleDelayedQuery)
				{
					IHandleDelayedQuery delayedQueryHandler = (IHandleDelayedQuery)activeViewControl;
					string script = BuildNoResultsScript();
					// A fresh Guid makes the key unique per call, unlike RunQuery's registration
					// under ClientID alone.
					delayedQueryHandler.RegisterPostFillScript(this.ClientID + "_" + Guid.NewGuid().ToString("B"), script);
				}
			}
			catch (GridViewCtrl.NoVisibleColumns)
			{
				viewPanel.Visible = false;
				IErrorPage errorPage = this.Page as IErrorPage;
				if (errorPage == null)
				{
					throw;
				}
				errorPage.GetErrorControl().StatusMessages.Add(ResMgr.GetString("noColumnsMessage"));
			}
		}

		/// <summary>
		/// Needs a bound report. In the delayed case, activeViewControl must implement
		/// IHandleDelayedQuery and receives the DelayedQuery from report.RunDelayed. Any failure
		/// goes through QueryBase.HandleQueryException, which supplies the text and the
		/// error/status choice, with the report name and braced guid as context.
		/// </summary>
		private void RunQuery(bool runThisDelayed)
		{
			if (!report.HaveActiveQuery)
			{
				DisplayErrorMessage("No Active Queries", false);
				return;
			}
			try
			{
				if (runThisDelayed)
				{
					IHandleDelayedQuery delayedQueryHandler = (IHandleDelayedQuery)activeViewControl;
					QueryBase.DelayedQuery delayedQuery = report.RunDelayed();
					delayedQueryHandler.DelayedQueryObject = delayedQuery;
					if (!ShowDelayQueryViewIfNoResults)
					{
						string script = BuildNoResultsScript();
						delayedQueryHandler.RegisterPostFillScript(this.ClientID, script);
					}
				}
				else
				{
					report.Run();
				}
			}
			catch (Exception ex)
			{
				string context = report != null ? string.Format("Report \"{0}\" {1}.", report.Name, report.Guid.ToString("B")) : string.Empty;
				string message;
				bool isError;
				QueryBase.HandleQueryException(ex, context, out message, out isError);
				DisplayErrorMessage(message, isError);
			}
		}

		private void DisplayErrorMessage(string message, bool isError)
		{
			IErrorPage errorPage = this.Page as IErrorPage;
			if (errorPage != null)
			{
				if (isError)
				{
					errorPage.GetErrorControl().ErrorsMessages.Add(message);
				}
				else
				{
					errorPage.GetErrorControl().StatusMessages.Add(message);
				}
				return;
			}
			// Without an IErrorPage, the message is appended as a Label at the end of this
			// control's children.
			Label label = new Label();
			label.Text = message;
			this.Controls.Add(label);
		}

		/// <summary>
		/// Same outcome as DisplayErrorMessage with isError false.
		/// </summary>
		private void DisplayStatusMessage(string message)
		{
			IErrorPage errorPage = this.Page as IErrorPage;
			if (errorPage != null)
			{
				errorPage.GetErrorControl().StatusMessages.Add(message);
				return;
			}
			Label label = new Label();
			label.Text = message;
			this.Controls.Add(label);
		}

		/// <summary>
		/// Expects SaveViewState's four-element array: reportID, views, active view, base state.
		/// The cached report and the child controls must exist before the view controls are
		/// rebuilt. Base state loads last so it applies to the recreated controls.
		/// </summary>
		protected override void LoadViewState(object savedState)
		{
			this.EnsureChildControls();
			object[] state = (object[])savedState;
			reportID = (string)state[0];
			views = (ViewArray)state[1];
			IView activeView = (IView)state[2];
			if (reportID != null)
			{
				// Assumes the cache still holds the entry written by the previous SaveViewState.
				sessionReport = ((ServiceData)ReportPageCache["reportCtrl" + reportID]).Report;
			}
			CreateDynamicChildControls(views, activeView);
			base.LoadViewState(state[3]);
		}

		protected override object SaveViewState()
		{
			if (reportID == null)
			{
				reportID = Guid.NewGuid().ToString();
			}
			// Rewrites the cache entry on every save under the same key. It is wrapped in
			// ServiceData so the cache can size it.
			ReportPageCache["reportCtrl" + reportID] = new ServiceData(report);
			return new object[] { reportID, views, ActiveView, base.SaveViewState() };
		}

		[Browsable(false)]
		public Report DataSource
		{
			get
			{
				return report;
			}
			set
			{
				report = value;
			}
		}

		/// <summary>
		/// With no report, shows "Unbound ReportCtrl". It runs the query only when there are
		/// neither results nor recorded errors. Afterwards, results or a started delayed run are
		/// displayed. Otherwise a no-results status is added only on an IErrorPage without status
		/// messages.
		/// </summary>
		public override void DataBind()
		{
			bool runThisDelayed = false;
			this.EnsureChildControls();
			if (report == null)
			{
				Label label = new Label();
				label.Text = "Unbound ReportCtrl";
				this.Controls.Add(label);
				return;
			}
			views = report.Queries.ActiveQuery.Views;
			// An active query without views still gets one view: ActiveView, which is then the
			// default grid view.
			if (views.Count == 0)
			{
				views = new ViewArray();
				views.Add(ActiveView);
			}
			CreateDynamicChildControls(views, ActiveView);
			if (!report.HaveResults && report.LastErrors == null)
			{
				runThisDelayed = activeViewControl is IHandleDelayedQuery && RunDelayed;
				RunQuery(runThisDelayed);
			}
			if (report.HaveResults || runThisDelayed)
			{
				DisplayResults(runThisDelayed);
				return;
			}
			IErrorPage errorPage = this.Page as IErrorPage;
			if (errorPage != null && errorPage.GetErrorControl().StatusMessages.Count <= 0)
			{
				DisplayStatusMessage(ResMgr.GetString("Noresults"));
			}
		}

		public ViewBase ActiveView
		{
			get
			{
				// Falls back to the default grid view when there is no report or no active views.
				if (report == null || !report.Queries.HaveActiveViews)
				{
					return GridViewCtrl.DefaultView;
				}
				return report.Queries.ActiveQuery.Views.CurrentView;
			}
		}

		public int ActiveViewIndex
		{
			get
			{
				if (report == null || !report.Queries.HaveActiveViews)
				{
					// -1 means no report or no active views; CreateDynamicChildControls then shows
					// index 0.
					return -1;
				}
				return report.Queries.ActiveQuery.Views.CurrentViewIndex;
			}
		}

		public IViewControl ActiveViewControl
		{
			get
			{
				// Returns the first visible view control in the panel, or null. It depends on the
				// Visible flags set by CreateDynamicChildControls and OnViewButtonCommand.
				foreach (Control control in viewPanel.Controls)
				{
					if (control is IViewControl && control.Visible)
					{
						return (IViewControl)control;
					}
				}
				return null;
			}
		}

		protected override void OnPreRender(EventArgs e)
		{
			m_toolTable.Visible = m_toolTable.Visible && report != null;
			viewPanel.Visible = viewPanel.Visible && report != null;
			if (report != null)
			{
				ViewBase currentView = report.Queries.ActiveQuery.Views.CurrentView;
				// Print is disabled for pivot and chart views. For a grid view, a PrintReport
				// script is registered once per control client id, and the button's onclick is
				// hooked unless one is already set.
				myAddToolBar.Print.Enabled = !(currentView is PivotView) && !(currentView is ChartView);
				if (myAddToolBar.Print.Enabled)
				{
					GridViewCtrl gridView = ActiveViewControl as GridViewCtrl;
					if (gridView != null)
					{
						string script = "<script language=\"javascript\">\n";
						script += "\tfunction PrintReport()\n";
						script += "\t{\n";
						script += "\t\tPrintReport(null);\n";
						script += "\t}\n";
						script += "\tfunction PrintReport(additionalInfo)\n";
						script += "\t{\n";
						script += "\t\tdocument.all." + gridView.Grid.flexGrid.ClientID + "_grid.PrintGrid(\"" + HttpUtility.JavaScriptStringEncode(report.Name) + "\" + ((additionalInfo == null) ? '' : ' - ' + additionalInfo), true);\n";
						script += "\t}\n";
						script += "</script>\n";
						string scriptKey = "PrintReport_" + this.ClientID;
						if (!this.Page.ClientScript.IsClientScriptBlockRegistered(typeof(ReportCtrl), scriptKey))
						{
							this.Page.ClientScript.RegisterClientScriptBlock(typeof(ReportCtrl), scriptKey, script);
						}
						if (myAddToolBar.Print.Attributes["onclick"] == null)
						{
							myAddToolBar.Print.Attributes.Add("onclick", "javascript:PrintReport(); return false;");
						}
					}
				}
				if (myAddToolBar.Save.Enabled)
				{
					// Save is only ever turned off here, for pivot and HTML views, never turned
					// back on.
					myAddToolBar.Save.Enabled = !(currentView is PivotView) && !(currentView is HtmlView);
				}
			}
			base.OnPreRender(e);
		}

		private BrarezaResourceManager ResMgr
		{
			get
			{
				// Created lazily under a lock. Resources are looked up by the type that declares
				// this getter.
				lock (this)
				{
					if (m_resMgr == null)
					{
						m_resMgr = new BrarezaResourceManager(MethodBase.GetCurrentMethod().ReflectedType);
					}
				}
				return m_resMgr;
			}
		}

		/// <summary>
		/// Cache entry wrapping a report. Size estimates columns × rows × 20 bytes, so 10 columns
		/// by 500 rows gives 100,000. s_instanceCount rises on construction and falls in the
		/// finalizer, and each change is logged.
		/// </summary>
		[Serializable]
		public class ServiceData : MarshalByRefObject, Brareza.NS.Utilities.ReportCache.IReportObject
		{
			private const int ApproxBytesPerCell = 20;
			private static int s_instanceCount;
			private Report m_report;
			private Brareza.NS.Utilities.ReportCache.ReportObjectData m_reportObjectData = new Brareza.NS.Utilities.ReportCache.ReportObjectData();

			public ServiceData(Report report)
			{
				m_report = report;
				s_instanceCount++;
				Brareza.NS.Logging.EventLog.ReportProfile(string.Format("ReportCtrl.ServiceData increasing reference count {0}.", s_instanceCount));
			}

			~ServiceData()
			{
				s_instanceCount--;
				Brareza.NS.Logging.EventLog.ReportProfile(string.Format("Report.ServiceData decreasing reference count {0}.", s_instanceCount));
			}

			public Report Report
			{
				get
				{
					return m_report;
				}
			}

			public Brareza.NS.Utilities.ReportCache.ReportObjectData ReportObjectData
			{
				get
				{
					return m_reportObjectData;
				}
			}

			public long Size
			{
				get
				{
					long size = 0L;
					if (m_report != null && m_report.LastResults != null)
					{
						size = m_report.LastResults.Columns.Count * m_report.LastResults.Rows.Count * ApproxBytesPerCell;
					}
					return size;
				}
			}
		}
	}
}
