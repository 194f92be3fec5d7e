/*
 * A web control that shows a report chosen from a drop-down list inside a report frame. DataBind
 * fills the list from ReportList, picks the current report and passes the stored parameters to the
 * frame. Changing the list posts back, sets the frame's report and marks a refresh. OnPreRender
 * then sends no-cache headers and redirects to the same URL. The parameters and report list live
 * in view state; SelectedGuids reads the frame's current selection.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Web.UI;

using Brareza.Common;
using Brareza.Resource;
using Brareza.NS;
using Brareza.NS.Security;
using Brareza.NS.StandardItems;

using Brareza.Reporting;
using Brareza.Reporting.UI;
using Brareza.Reporting.UI.URLs;
using Brareza.Reporting.Common;
using Brareza.Reporting.UI.Controls;
using Brareza.Reporting.ItemManagement;
using Brareza.Reporting.ReportObjects;

using Brareza.TaskManagement;
using Brareza.TaskManagement.Common;
using Brareza.NS.Exceptions;
using Brareza.NS.Utilities;

using System.Web.UI.WebControls;
//---------------------------
namespace Brareza.AssetContractCommon.Controls
{
	/// <summary>
	///		Shows a table of computers and their related information.
	/// </summary>
	[ToolboxData("<{0}:ResourceListControl runat=server></{0}:ResourceListControl>")]
	[DefaultProperty("Text"), Guid("f9449cf0-1ac6-4de5-86aa-ffcb784398f0")]
	public class ResourceListControl : WebControl, INamingContainer
	{
		private Panel m_panelReportList = null;
		
		private Panel m_NoResultsPanel;

		private Panel m_panelParams = null;
		private Panel m_panelReport = null;

		private System.Guid m_DefaultReport = System.Guid.Empty;
		private ReportFrameControl m_reportCtrl = null;

		//helper
		private Label m_lblDummyReportTitle = null; 
	
		private Label m_lblShow = null;		
		private Button m_btnUpdate = null;
		private DropDownList m_dropReportList = null;

		private GuidCollection m_reportList = null;
		private GuidCollection m_selectedGuids = null;
		/// <summary>
		/// Report parameters keyed by name. They are kept in view state and copied into the report
		/// frame on each DataBind.
		/// </summary>
		private NameValueCollection m_colParam = new NameValueCollection();        //parameters for report; e.g. resource type

		
		protected Guid	m_selectedReportGuid = Guid.Empty;

		protected bool reportControlInitialised = false;
		/// <summary>
		/// Set by the drop-down handler; it makes OnPreRender redirect instead of rendering the
		/// current response.
		/// </summary>
		private bool m_refreshNow = false;
		
		[NonSerialized]
		private BrarezaResourceManager m_resMgr = null;
		//--------------
		//properties
		public GuidCollection ReportList
		{
			// list of saved reports which appear in the drop down list
			get { return m_reportList; }
			set { m_reportList = value; }
		}

		//for PickerState
		public System.Guid UserReportGuid
		{
			// Reads through ReportControl, which stays null until CreateChildControls has run.
			get { return ReportControl.ReportGuid; }
		}

		protected Brareza.Reporting.LiteReport Report
		{
			get { return (ReportControl == null) ? null : (LiteReport)ReportControl.Report; }

		}

		public Guid DefaultReport
		{	// which report should we use
			set { m_DefaultReport = value; } 
		}

		public ReportFrameControl ReportControl
		{	//Property to get access to the report control.
			get	{ return m_reportCtrl; }
		}
		
		//--------------------
		//methods
		protected void SetUserReport()
		{
			// The default report wins only if it is in ReportList; otherwise the first entry is
			// used. For example, default G with list [A, B] picks A. An empty list throws
			// NoReportsException whether or not a default is set.
			if(m_DefaultReport != Guid.Empty)
			{
				//do we have a list ?
				if(ReportList.Contains(m_DefaultReport))
				{	// yep
					SetCurrentReport(m_DefaultReport);
					return;
				}
				else if(ReportList.Count > 0) 	
				{//nop. Use the first report in the list
					SetCurrentReport(ReportList[0]);
					return;
				}
				else									
				{//nop. And no report to use
					throw (new NoReportsException("no reports"));
				}
				
			}
			else if(ReportList.Count > 0)				
			{ // we have a list but no default report
				SetCurrentReport(ReportList[0]);
			}
			else 
			{ // we have neither a list nor a default repo 
				throw (new NoReportsException("no reports"));			
			}
	
		}

		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender (e);

			// These headers and SetNoStore stop the browser from showing a cached copy after the
			// redirect below.
			Context.Response.AddHeader("Cache-Control", "no-cache");
			Context.Response.Expires = 0;
			Context.Response.Cache.SetNoStore();
			Context.Response.AddHeader("Pragma", "no-cache");

			if(m_refreshNow)
			{
				// Sends the browser back to the same URL and ends this response, so the newly
				// chosen report loads on a fresh request.
				Context.Response.Redirect(Context.Request.RawUrl);
			}
			
		}

		protected void SetCurrentReport(Guid reportGuid)
		{
			// Selects the drop-down item whose value matches. If none matches, the list is left as
			// it was, but the frame still gets the GUID below.
			foreach (ListItem li in m_dropReportList.Items)
			{
				if (reportGuid == new Guid(li.Value))
				{
					// Clears the current selection first, since a DropDownList cannot have two
					// selected items.
					m_dropReportList.SelectedIndex = -1;
					li.Selected = true;
				}
			}			
			m_reportCtrl.ReportGuid = reportGuid;
		}

		public GuidCollection SelectedGuids
		{ 
			get
			{
				string arg = "_ResourceGuid";

				if (null == m_selectedGuids) 
				{
					// Built once from the frame's selection using the "_ResourceGuid" argument,
					// then cached for the lifetime of this instance.
					m_selectedGuids = new GuidCollection(ReportControl.Selection.GetCurrentSelectionAsList(arg));
				}
				return m_selectedGuids;
			}
		}
		
		protected override void CreateChildControls()
		{
			Unit fullWidth = new Unit(100, UnitType.Percentage);
			Unit midWidth = new Unit(90, UnitType.Percentage);
			BrarezaResourceManager resMgr = ResourceMgr;

			Controls.Clear();
			base.CreateChildControls();
	
			//create a table region for the report drop down
			Controls.Add(new LiteralControl("<div class='frameControl' style='height:100%'>"));
			//big panel at the top
			m_panelReportList =  new Panel();
			Controls.Add(m_panelReportList);
		
			Table table = new Table();
			m_panelReportList.Controls.Add(table);
			table.Width = fullWidth;

			//row for the drop down
			TableRow tableRow1 = new TableRow();
			table.Controls.Add( tableRow1 );
			
			TableCell tableCell1 = new TableCell(); 
            tableCell1.Wrap = false;			
			tableRow1.Controls.Add( tableCell1 );
			m_lblShow = new Label();
			m_lblShow.Text = resMgr.GetString("Show");
			m_lblShow.CssClass = "txtFldLabel";
			tableCell1.Controls.Add(m_lblShow);
		
			tableCell1 = new TableCell(); 
			tableRow1.Controls.Add( tableCell1 );
			m_dropReportList = new DropDownList();
			// The access key is taken from the "Show" label text.
			m_dropReportList.AccessKey = Brareza.Common.UIUtilities.GetAccessKey(((this.m_lblShow) == null) ? "" : this.m_lblShow.Text);
			tableCell1.Controls.Add(m_dropReportList);
            tableCell1.Width = midWidth;
			m_dropReportList.Width = fullWidth;
			m_dropReportList.SelectedIndexChanged += new EventHandler(this.dropReportList_SelectedIndexChanged);
            // AutoPostBack makes each change post back at once, which triggers the handler and
            // then the redirect.
            m_dropReportList.AutoPostBack = true;
			
			//divide the big panel in 2
			m_panelReportList.Controls.Add(new LiteralControl("<hr>"));
			
			m_panelParams =  new Panel();
			this.Controls.Add(m_panelParams);
			

			table = new Table();
			m_panelParams.Controls.Add(table);

			table.Width = fullWidth;
			//row
			tableRow1 = new TableRow();
			table.Controls.Add( tableRow1 );
			
			//cell
			tableCell1 = new TableCell(); 
			tableRow1.Controls.Add( tableCell1 );

			m_lblDummyReportTitle = new Label();
			this.Controls.Add(m_lblDummyReportTitle);

			//Create the report panel
			m_panelReport = new Panel();
			this.Controls.Add(m_panelReport);

			//Create the report user control.
			m_reportCtrl = new ReportFrameControl();
			// The breadcrumb and title are turned off; the drop-down serves as the report heading.
			m_reportCtrl.Width = Unit.Percentage(100);
			m_reportCtrl.Height = Unit.Pixel(600);
			m_reportCtrl.ShowReportBreadcrumb = false;
			m_reportCtrl.ShowReportTitle = false;

			m_panelReport.Controls.Add(m_reportCtrl);

			m_NoResultsPanel = new Panel();
			Label lblNoResults = new Label();
			lblNoResults.Text = resMgr.GetString("No Results");
			m_NoResultsPanel.Controls.Add(lblNoResults);
			
			Controls.Add(new LiteralControl("</div>"));
		
		}

	
		/// <summary>
		/// Child controls are built first. Slots are read by the indexes SaveViewState writes, and
		/// a null slot leaves the current field value in place.
		/// </summary>
		protected override void LoadViewState(object savedState)
		{
			EnsureChildControls();
			if (null != savedState) 
			{
				object[] states = (object[])savedState;

				if (null != states[0])
				{
					base.LoadViewState(states[0]);
				}
				if (null != states[1]) 
				{
					m_colParam = (NameValueCollection)states[1];
				}		
				if (null != states[2]) 
				{	
					m_reportList = (GuidCollection)states[2];
				}	
			}
		}

		protected override object SaveViewState()
		{
			// Slot 0 holds base state, slot 1 the parameters and slot 2 the report list;
			// LoadViewState depends on this order.
			object[] states = new object[4+1]; 

			states[0] = base.SaveViewState();
			states[1] = m_colParam;
			states[2] = m_reportList;

			return states;
		}
		
		// for use by others who want to set parameters.
		public void SetReportParameter(string key, string val)
		{	//check whether key is already there and update it if so.
			// NameValueCollection.Add on an existing key would add a second value under it; the
			// indexer replaces the value instead.
			if (new System.Collections.ArrayList(m_colParam.Keys).Contains(key)) 				
			{
				m_colParam[key] = val;
			}
			else
			{
				m_colParam.Add(key, val);
			}
		}

		private void SetOrAddReportParameter()
		{
			foreach(string key in m_colParam.Keys)
			{
				// Every stored parameter is added to the frame as a key and its value.
				m_reportCtrl.ParameterValues.Add(key, m_colParam[key]);
			}
		}

		public override void DataBind()
		{
			EnsureChildControls();
			
			// The list must be filled before SetUserReport, because SetCurrentReport selects among
			// these items. ReportList must be set beforehand, or the loop in CreateReportsList
			// fails on null.
			CreateReportsList();

			SetUserReport();			// set up the report that we need to use			
			SetOrAddReportParameter();
			
			base.DataBind();
		}
		
		protected virtual void CreateReportsList()
		{	
			//populate the dropdown control with the relevant
			//reports from the ReportList
			m_dropReportList.Items.Clear();
			ListItem currentListItem;
			
			foreach(Guid report in ReportList) 
			{
				// The item text is the report's "item.name" string. The value is the GUID text
				// that SetCurrentReport and the change handler parse back.
				currentListItem = new ListItem(Brareza.NS.Utilities.StringManager.GetString(report, "item.name"),  report.ToString());
				m_dropReportList.Items.Add(currentListItem);
			}

			// With exactly one report there is nothing to choose, so the selector panel is hidden.
			// With zero or several it is shown.
			if (m_dropReportList.Items.Count == 1)
			{
				m_panelReportList.Visible = false;
			}
			else
			{
				m_panelReportList.Visible = true;
			}
		}

		private void dropReportList_SelectedIndexChanged(object sender, System.EventArgs e)
		{				
			// The selected value is GUID text written by CreateReportsList.
			m_reportCtrl.ReportGuid = new Guid(m_dropReportList.SelectedValue);
			m_refreshNow = true;
		}
		/// <summary>
		/// Gets the resource manager used to lookup globalized text.
		/// </summary>
		private BrarezaResourceManager ResourceMgr
		{
			get
			{
				if( m_resMgr == null )
				{
					// Created on first use for this control's type, then reused.
					m_resMgr = new BrarezaResourceManager( typeof(ResourceListControl) );
				}
				return m_resMgr;
			}
		}
		//----------------------
		#region CustomExceptions
		public class NoReportsException: Brareza.NS.Exceptions.BrireRenException
		{
			/// <summary>
			/// Thrown by SetUserReport when ReportList is empty.
			/// </summary>
			public NoReportsException(string message) : base(message)  
			{
			}
		}
		#endregion
		
	
		
	}//class
}//end of namespace
