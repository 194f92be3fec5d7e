/*
 * Holds a user control for editing when a task runs: manual or scheduled, run once as soon as
 * possible, a trigger schedule carried as XML in a hidden field, wake-on-LAN, and options that
 * apply once the task is available. On each request Page_Load fills localized texts and reads the
 * schedule XML. On the first request it also ticks the ASAP and Schedule boxes from the triggers,
 * puts up to two trigger descriptions into the schedule link, hides controls according to RunMode
 * and TaskAvailableOption, and attaches client-side handlers. The host must set TaskUIMode,
 * RunMode and ScheduleXml before Load for the first request to reflect them, and the page must
 * supply the JavaScript functions these handlers and startup scripts call. The two Validate
 * overloads apply the same three checks: one collects messages, the other throws on the first
 * failure.
 */
namespace Brareza.SV.Web.Controls {
    using System;
    using System.Data;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using System.Web.UI.HtmlControls;
    using System.Xml;
	using System.Data.SqlClient;
	using Brareza.SV.Resources;
	using Brareza.SV.Constants;
	using Brareza.SV.Tasks;
	using Brareza.SV;
	using Brareza.Common;
	using Brareza.NS;
	using Brareza.NS.Exceptions;
	using Brareza.NS.Utilities;
	using System.Collections.Specialized;


	public class ctrlRunOptions : UserControl
	{
		/// <summary>
		/// Controls declared in the .ascx markup and bound by ASP.NET through matching field names;
		/// most public properties below only pass through their Checked or Text values.
		/// </summary>
		protected RadioButton rdManual;
		protected RadioButton rdScheduled;
		protected Label lblpnlManualSubTitle1;
		protected CheckBox cbNotifyAvailableManual;
		protected CheckBox cbWarnBeforeRunningManual;
		protected Label lblpnlScheduleSubTitle1;
		protected CheckBox cbASAP;
		protected CheckBox cbSchedule;
		protected RadioButton rdSchedASAP;
		protected RadioButton rdSchedOnly;
		protected Label lblpnlSchedulesubTitle2;	
		protected CheckBox cbWakeOnLAN;
		protected CheckBox cbTickle;
		protected Label lblTickleWarning;
		protected Label lblpnlScheduleSubTitle3;
		protected CheckBox cbUserCanRun;
		protected CheckBox cbNotifyAvailableSched;
		protected CheckBox cbUserMustActivate;
		protected CheckBox cbWarnBeforeRunningSched;
		protected Label lblMaximumDeferral;
		protected TextBox tbMaximumDeferral;
		protected Label lblMinutes;
		protected Label lblpnlScheduleSubTitle4;
		protected CheckBox cbSnapshot;
		protected System.Web.UI.WebControls.Panel pnlSnapshot;
		protected System.Web.UI.HtmlControls.HtmlAnchor lnkSchedule;
		/// <summary>
		/// Hidden input that carries the schedule XML between browser and server; Page_Load and
		/// GetScheduleString both parse it and read its Trigger elements.
		/// </summary>
		protected System.Web.UI.HtmlControls.HtmlInputHidden tbScheduleXml;
		protected Label lblSchedule;
		protected Label lblManual;
		protected bool m_bTaskAvailable = true; // Depending on this flag the Available tasks options are hidden.
		protected bool m_bSnapshotOption =  true; // This is the option the software uses to determine if snapshot functionality is shown.
		protected System.Web.UI.HtmlControls.HtmlTableRow hrRule;
		protected System.Web.UI.HtmlControls.HtmlTableRow trTickleWarning;
		/// <summary>
		/// Resource manager keyed to this control's type; every localized text, tooltip and error
		/// message here comes from it.
		/// </summary>
		protected ResourceManagerEx m_resMgr = new ResourceManagerEx(typeof(ctrlRunOptions));
		protected UIMode m_TaskUIMode;
		protected SVTask m_TaskItem;		
		protected RunOption m_RunMode;
		protected string m_strScheduleDescription;
		/// <summary>
		/// Written by Page_Load, where it ends as the number of described non-ASAP triggers (0 to
		/// 2), and by GetScheduleString, where it takes the total Trigger count.
		/// </summary>
		private int m_scheduleCount = 0;
		
		public string ScheduleDescription
		{
			// The getter rebuilds the value from the current hidden XML on every read, so a value
			// assigned through the setter only lasts until the next get. Reading it can also tick
			// the Schedule checkbox as a side effect of GetScheduleString.
			get {
				// Update m_strScheduleDescription if possible
				m_strScheduleDescription = GetScheduleString(); 
				return m_strScheduleDescription; 
			}
			set { m_strScheduleDescription = value; }
		}


		public HtmlAnchor Schedulelink
		{
			// Exposes the schedule anchor so the host page can change it directly.
			get{return lnkSchedule;}
		}

		public SVTask TaskItem
		{
			get{return m_TaskItem;}
			set
			{
				m_TaskItem = value;
			}
		}

		public bool ManualOption
		{
			get
			{
				return rdManual.Checked;
			}
			set
			{ 
				rdManual.Checked = value;
				// RegisterStartupScript ignores a second registration under the same key, so
				// setting this property several times in one request still emits one call.
				Page.RegisterStartupScript("callManOptions", "<script language='javascript'>SchedOptions_onChange();</script>"); 
			}
		}

		public UIMode TaskUIMode
		{
			get{return m_TaskUIMode;}
			set{m_TaskUIMode = value;}
		}


		public RunOption RunMode
		{
			get{return m_RunMode;}
			set{m_RunMode = value;}
		}

		public bool ScheduledOption
		{
			get 
			{
				return rdScheduled.Checked;
			}
			set
			{
				rdScheduled.Checked = value;
				// Uses a different key than ManualOption, so setting both properties in one
				// request emits two calls.
				Page.RegisterStartupScript("callSchedOptions", 
					"<script language='javascript'>SchedOptions_onChange();</script>"); 
			}
		}

		public bool NotifyAvailableManual
		{
			get 
			{
				return cbNotifyAvailableManual.Checked;
			}
			set 
			{
				cbNotifyAvailableManual.Checked = value;
			}
		}

		public bool WarnBeforeRunningManual
		{
			get 
			{
				return cbWarnBeforeRunningManual.Checked;
			}
			set 
			{
				cbWarnBeforeRunningManual.Checked = value;
			}
		}

		public bool ASAP
		{
			get 
			{
				return cbASAP.Checked;
			}
			set 
			{
				cbASAP.Checked = value;
			}
		}

		public bool Schedule
		{
			get 
			{
				return cbSchedule.Checked;
			}
			set 
			{
				cbSchedule.Checked = value;
			}
		}

		public bool ScheduleASAP
		{
			get 
			{
				return rdSchedASAP.Checked;
			}
			set 
			{
				rdSchedASAP.Checked = value;
			}
		}
	
		public bool ScheduleOnly
		{
			get 
			{
				return rdSchedOnly.Checked;
			}
			set 
			{
				rdSchedOnly.Checked = value;
			}
		}
	
		public bool WakeOnLAN
		{
			get 
			{
				return cbWakeOnLAN.Checked;
			}
			set 
			{
				cbWakeOnLAN.Checked = value;
			}
		}

		public bool Tickle
		{
			get 
			{
				return cbTickle.Checked;
			}
			set 
			{
				cbTickle.Checked = value;
				// Runs the checkbox's client click handler once the page loads, so the client-side
				// state matches the value set on the server.
				Page.RegisterStartupScript("TickleWarn", 
					"<script language='javascript'>cbTickle_onclick()</script>"); 
			}
		}

		public bool UserCanRun
		{
			get 
			{
				return cbUserCanRun.Checked;
			}
			set 
			{
				cbUserCanRun.Checked = value;
			}
		}

		public bool NotifyAvailableSched
		{
			get 
			{
				return cbNotifyAvailableSched.Checked;
			}
			set 
			{
				cbNotifyAvailableSched.Checked = value;
			}
		}
	
		public bool UserMustActivate
		{
			get 
			{
				return cbUserMustActivate.Checked;
			}
			set 
			{
				cbUserMustActivate.Checked = value;
			}
		}

		public bool WarnBeforeRunningSched
		{
			get 
			{
				return cbWarnBeforeRunningSched.Checked;
			}
			set 
			{
				cbWarnBeforeRunningSched.Checked = value;
			}
		}

		public string MaximumDeferral
		{
			get 
			{
				// Raw text with no parsing here; Validate checks that it is numeric only when the
				// scheduled warn-before-running box is ticked.
				return tbMaximumDeferral.Text;
			}
			set 
			{
				tbMaximumDeferral.Text = value;
			}
		}

		public bool Snapshot
		{
			get 
			{
				return cbSnapshot.Checked;
			}
			set 
			{
				cbSnapshot.Checked = value;
			}
		}

		public string ScheduleXml
		{
			get 
			{
				// Setting this before Load lets Page_Load pick up the triggers on the first
				// request.
				return tbScheduleXml.Value;
			}
			set 
			{
				tbScheduleXml.Value = value;
			}
		}

		// Depending on this flag the Available tasks options are hidden.
		public bool TaskAvailableOption
		{
			get { return m_bTaskAvailable; }
			set { m_bTaskAvailable = value; }
		}

		// This is the option the software uses to determine if snapshot functionality is shown.
		public bool SnapShotOption
		{
			get { return m_bSnapshotOption; }
			set { m_bSnapshotOption = value; }
		}
		//Property to set Task Options subtitle
		public string SetManualOptionText
		{
			// On the first request SetLocalisedStrings fills lblManual only when it is empty, so a
			// value set here before Load is kept.
			set {lblManual.Text = value;}
		}
		//Property to set Schedule Options subtitle
		public string SetScheduleOptionText
		{
			set {lblSchedule.Text = value;}
		}

		/// <summary>
		/// These text setters and the ones below them are overwritten by SetLocalisedStrings on the
		/// first request. To take effect then, they must be set after Load; on postbacks
		/// SetLocalisedStrings leaves them alone.
		/// </summary>
		public string rdManualText
		{
			set{rdManual.Text = value;}
		}

		public string rdScheduledText
		{
			set{rdScheduled.Text = value;}
		}

		public string lblpnlManualSubTitle1Text
		{
			set{lblpnlManualSubTitle1.Text = value;}
		}

		public string cbNotifyAvailableManualText
		{
			set{cbNotifyAvailableManual.Text = value;}
		}

		public string cbWarnBeforeRunningManualText
		{
			set{cbWarnBeforeRunningManual.Text = value;}
		}

		public string lblpnlScheduleSubTitle1Text
		{
			set{lblpnlScheduleSubTitle1.Text = value;}
		}

		public string cbASAPText
		{
			set{cbASAP.Text = value;}
		}

		public string cbScheduleText
		{
			set{cbSchedule.Text = value;}
		}

		public string rdSchedASAPText
		{
			set{rdSchedASAP.Text = value;}
		}

		public string rdSchedOnlyText
		{
			set{rdSchedOnly.Text = value;}
		}

		public string lblpnlSchedulesubTitle2Text
		{
			set{lblpnlSchedulesubTitle2.Text = value;}
		}	

		public string cbWakeOnLANText
		{
			set{cbWakeOnLAN.Text = value;}
		}

		public string cbTickleText
		{
			set{cbTickle.Text = value;}
		}

		public string lblTickleWarningText
		{
			set{lblTickleWarning.Text = value;}
		}

		public string lblpnlScheduleSubTitle3Text
		{
			set{lblpnlScheduleSubTitle3.Text = value;}
		}

		public string cbUserCanRunText
		{
			set{cbUserCanRun.Text = value;}
		}

		public string cbNotifyAvailableSchedText
		{
			set{cbNotifyAvailableSched.Text = value;}
		}

		public string cbUserMustActivateText
		{
			set{cbUserMustActivate.Text = value;}
		}

		public string cbWarnBeforeRunningSchedText
		{
			set{cbWarnBeforeRunningSched.Text = value;}
		}

		public string lblMaximumDeferralText
		{
			set{lblMaximumDeferral.Text = value;}
		}

		public string lblMinutesText
		{
			set{lblMinutes.Text = value;}
		}

		public string lblpnlScheduleSubTitle4Text
		{
			set{lblpnlScheduleSubTitle4.Text = value;}
		}

		public string cbSnapshotText
		{
			set{cbSnapshot.Text = value;}
		}
		#region Web Form Designer generated code
		/// <summary>
		/// InitializeComponent attaches Page_Load and Page_PreRender before base.OnInit runs, so
		/// both handlers are in place for the current request.
		/// </summary>
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.Load += new System.EventHandler(this.Page_Load);
			this.PreRender += new System.EventHandler(this.Page_PreRender);
		}
		#endregion

		// Function to check if the Recovery Solution is installed.
		// If it is, then the snapshot options are enabled.
		private void CheckForRecoverySolution()
		{
			SqlConnection	conn = null;
			string	sqlText = string.Empty;
			
			// Looks up the Item row whose Guid equals the recovery product Guid. A matching row
			// shows the snapshot subtitle and checkbox; no row hides both.
			sqlText =  "select * from Item where Guid = @guid";

			// Connect to database
			conn = DbUtils.CreateConnection();
			// Raises a localized error when no connection is returned, before any command is
			// built.
			if (conn == null)
				throw new Exception(m_resMgr.GetString("ErrOpenDBConn"));

			SqlCommand cmd = null;
			SqlDataReader reader = null;
			try
			{
			// Execute query
			cmd = new SqlCommand(sqlText.ToString(), conn);
			cmd.Parameters.Add("@guid", SqlDbType.UniqueIdentifier).Value = Guids.RecoveryProductGuid;

			reader = cmd.ExecuteReader();
			//If record is found in the Item table, 
			//then the Recovery Solution Product is installed.
			//So enable the snapshot options.
			if (reader.Read())
			{
				lblpnlScheduleSubTitle4.Visible = true;
				cbSnapshot.Visible = true;
			}
			else
			{
				lblpnlScheduleSubTitle4.Visible = false;
				cbSnapshot.Visible = false;
			}
			}
			finally
			{
				// Closes the reader, disposes the command and closes the connection whether the
				// query succeeds or throws.
				if (reader != null)
					reader.Close();
				if (cmd != null)
					cmd.Dispose();
				conn.Close();
			}
		}
		private void Page_Load(object sender, System.EventArgs e)
		{
			// Resets the schedule link to the no-schedule message on every request; the trigger
			// loop below replaces it when descriptive triggers exist.
			SetLocalisedStrings();

			//enable checkbox on first load.
			if (!this.Page.IsPostBack)
			{
				// On the first request both boxes start cleared, so only triggers found in the XML
				// tick them.
				Schedule = false;
				ASAP = false;
			}

			XmlDocument xmlSchedule = null;
			XmlNodeList nodeList1 = null;

			try
			{
				xmlSchedule = new XmlDocument();
				// With no resolver, LoadXml does not fetch external references named in the
				// document.
				xmlSchedule.XmlResolver = null;
				// An empty or malformed value makes LoadXml throw; the catch turns that into a
				// null list, which falls back to an empty schedule below.
				xmlSchedule.LoadXml(tbScheduleXml.Value.Trim());
				xmlSchedule.LoadXml(tbScheduleXml.Value.Trim());
				nodeList1 = xmlSchedule.SelectNodes("//Trigger");
				m_scheduleCount = nodeList1.Count;
			}
			catch (Exception)
			{
				nodeList1 = null;
			}

			if (nodeList1 == null)
			{
				// Loading an empty schedule element gives a list with zero Trigger nodes, so the
				// loop below does nothing and the link keeps its default text.
				xmlSchedule.LoadXml("<schedule />");
				nodeList1 = xmlSchedule.SelectNodes("//Trigger");
			}
	
			// Read the schedule data for Personal task.
			int nTriggers = 0;
			foreach (XmlElement triggerElement in nodeList1) 
			{
				// A trigger with Type "-1" marks run-as-soon-as-possible. It ticks ASAP only on
				// the first request and only in Task or Resource mode; other modes leave the box
				// as it is.
				if ( triggerElement.GetAttribute("Type") == "-1" ) 
				{
					// Now if this task is always available then Schedule ASAP checkBox will 
					// be shown and checked as well.

					// No option in install package otherwise is ASAP only	
					if ( this.TaskUIMode == UIMode.Task && !IsPostBack )
					{
						ASAP = true;
					}
					
					// Resource task can have a mix burned already.
					if ( this.TaskUIMode == UIMode.Resource && !IsPostBack )
					{
						ASAP = true;
					}
				}
				else
				{
					// Only the first two non-ASAP triggers are described. The third one breaks out
					// of the loop, so any trigger after it is never read, including a "-1". For
					// example, types [1,2,-1] tick ASAP, but [1,2,3,-1] do not.
					if ( nTriggers >= 2)
						break;
			
					// The first description replaces the default text, and a later one is appended
					// after "; ". For example, descriptions "Daily" and "Weekly" give "Daily;
					// Weekly".
					if ( nTriggers == 0)
						lnkSchedule.InnerText = "";

					if ( nTriggers > 0 )
						lnkSchedule.InnerText += "; ";

					// No option in install package otherwise is ASAP only	
					if ( this.TaskUIMode == UIMode.Task && !IsPostBack )
					{
						Schedule = true;
					}
					
					// Resource task can have a mix burned already.
					if ( this.TaskUIMode == UIMode.Resource && !IsPostBack )
					{
						Schedule = true;
					}
						
					if ( nTriggers < 2 )
						lnkSchedule.InnerText += triggerElement.GetAttribute("Description");
				
					nTriggers++;
				}
			
			}
			// Replaces the total Trigger count stored above with the number of described triggers.
			m_scheduleCount = nTriggers;

			// RunMode sets the radio buttons only on the first request; on postbacks the radios
			// keep the state the browser posted.
			if (!Page.IsPostBack)
			{
				if (this.RunMode == RunOption.Manual )
				{
					rdManual.Checked = true;
					rdScheduled.Checked = false;
				}
				else if (this.RunMode == RunOption.Scheduled )
				{
					rdManual.Checked = false;
					rdScheduled.Checked = true;
				}
				else if ( this.RunMode == RunOption.Available )
				{
					lblSchedule.Style["display"] = "none";
				}
			}

			//Adding javascript function on this page
			RegisterClientScript();

			if(!Page.IsPostBack)
			{
				if (this.RunMode == RunOption.Manual)
				{
					// Hiding through CSS display, rather than Visible, still renders the controls
					// and posts their values, so client script can show them again.
					this.rdManual.Style["display"] = "none";
					this.rdScheduled.Style["display"] = "none";
					this.lblSchedule.Style["display"] = "none";
				}
				else if (this.RunMode == RunOption.Scheduled)
				{
					this.rdManual.Style["display"] = "none";
					this.rdScheduled.Style["display"] = "none";
					this.lblManual.Style["display"] = "none";
				}
				else if (this.RunMode == RunOption.Available)
				{
					// Available mode hides both headings and leaves the radio buttons shown.
					this.lblSchedule.Style["display"] = "none";
					this.lblManual.Style["display"] = "none";
				}

				// If the task is not available
				// remove task options related to when the task is available
				if ( ! m_bTaskAvailable )
				{
					// When the task is not available, every "when the task is available" control
					// is hidden, including the deferral field.
					this.hrRule.Style["display"] = "none";
					this.lblpnlScheduleSubTitle3.Style["display"] = "none";
					this.cbUserCanRun.Style["display"] = "none";
					this.cbNotifyAvailableSched.Style["display"] = "none";
					this.cbUserMustActivate.Style["display"] = "none";
					this.cbWarnBeforeRunningSched.Style["display"] = "none";
					this.lblMaximumDeferral.Style["display"] = "none";
					this.tbMaximumDeferral.Style["display"] = "none";
					this.lblMinutes.Style["display"] = "none";
				}
			}
		}

		private void Page_PreRender(object sender, EventArgs e)
		{
			// Registered during PreRender so that a RunMode set by the host after Load is still
			// honoured; in Scheduled mode the client function runs after the page loads.
			if (this.RunMode == RunOption.Scheduled)
				Page.RegisterStartupScript("HandleScheduleUI", "<script lanaguage = 'javascript'>ChangeUIForScheduleOption();</script>");
		}

		private void SetLocalisedStrings()
		{
			// The link text is reset on every request because Page_Load rebuilds it from the
			// triggers each time.
			lnkSchedule.InnerText = m_resMgr.GetString("msgNoScheduleDefined");

			// Take native English strings if custom strings not set
			// Only set these the first time round
			if (!Page.IsPostBack)
			{
				// The remaining texts are set only on the first request; control state carries
				// them across postbacks.
				cbASAP.Text = m_resMgr.GetString("cbRunOnceASAP");
				cbNotifyAvailableManual.Text = m_resMgr.GetString("NotifyWhenAvailable");
				cbNotifyAvailableSched.Text = m_resMgr.GetString("NotifyWhenAvailable");
				cbWarnBeforeRunningManual.Text = m_resMgr.GetString("cbWarnBeforeRunning");
				cbSchedule.Text = m_resMgr.GetString("cbSchedule");
				cbUserCanRun.Text = m_resMgr.GetString("cbUserCanRun");
				cbUserMustActivate.Text = m_resMgr.GetString("cbUserMustActivate");
				cbWarnBeforeRunningSched.Text = m_resMgr.GetString("cbWarnBeforeRunning");
				lblMaximumDeferral.Text = m_resMgr.GetString("lblMaximumDeferral");
				lblMinutes.Text = m_resMgr.GetString("lblMinutes");
				rdScheduled.Text = m_resMgr.GetString("rdScheduled");
				rdSchedOnly.Text = m_resMgr.GetString("rdSchedOnly");
				rdSchedASAP.Text = m_resMgr.GetString("rdSchedASAP");
				// The two headings receive defaults only when empty, so texts set earlier through
				// SetScheduleOptionText or SetManualOptionText are kept.
				if ((lblSchedule.Text == null) || (lblSchedule.Text == String.Empty))
					lblSchedule.Text = m_resMgr.GetString("rdScheduled");
				if ((lblManual.Text == null) || (lblManual.Text == String.Empty))
					lblManual.Text = m_resMgr.GetString("rdManual");
				rdManual.Text = m_resMgr.GetString("rdManual");
				rdScheduled.Text = m_resMgr.GetString("rdScheduled1");
				lblpnlManualSubTitle1.Text = m_resMgr.GetString("WhenTaskAvailable");
				lblpnlScheduleSubTitle1.Text = m_resMgr.GetString("lblpnlScheduleSubTitle1");
				lblpnlSchedulesubTitle2.Text= m_resMgr.GetString("lblpnlSchedulesubTitle2");
				lblpnlScheduleSubTitle3.Text = m_resMgr.GetString("WhenTaskAvailable");
				lblpnlScheduleSubTitle4.Text = m_resMgr.GetString("lblSnapshot");
				cbSnapshot.Text = m_resMgr.GetString("cbSnapshot");
				cbWakeOnLAN.Text = m_resMgr.GetString("cbWakeOnLAN");
				cbTickle.Text = m_resMgr.GetString("cbTickle");
				lblTickleWarning.Text = m_resMgr.GetString("lblTickleWarning");
				
				//Set Accesskey for the controls
				cbASAP.AccessKey = UIUtilities.GetAccessKey(cbASAP.Text);
				cbNotifyAvailableManual.AccessKey = UIUtilities.GetAccessKey(cbNotifyAvailableManual.Text);
				cbNotifyAvailableSched.AccessKey = UIUtilities.GetAccessKey(cbNotifyAvailableSched.Text);
				cbWarnBeforeRunningManual.AccessKey = UIUtilities.GetAccessKey(cbWarnBeforeRunningManual.Text);
				cbSchedule.AccessKey = UIUtilities.GetAccessKey(cbSchedule.Text);
				cbUserCanRun.AccessKey = UIUtilities.GetAccessKey(cbUserCanRun.Text);
				cbUserMustActivate.AccessKey = UIUtilities.GetAccessKey(cbUserMustActivate.Text);
				cbWarnBeforeRunningSched.AccessKey = UIUtilities.GetAccessKey(cbWarnBeforeRunningSched.Text);
				rdManual.AccessKey = UIUtilities.GetAccessKey(rdManual.Text);
				rdScheduled.AccessKey = UIUtilities.GetAccessKey(rdScheduled.Text);
				rdSchedASAP.AccessKey = UIUtilities.GetAccessKey(rdSchedASAP.Text);
				rdSchedOnly.AccessKey = UIUtilities.GetAccessKey(rdSchedOnly.Text);
				cbTickle.AccessKey = UIUtilities.GetAccessKey(cbTickle.Text);
				cbWakeOnLAN.AccessKey = UIUtilities.GetAccessKey(cbWakeOnLAN.Text);
				cbSnapshot.AccessKey = UIUtilities.GetAccessKey(cbSnapshot.Text);

				//ToolTip Text
				cbASAP.ToolTip = m_resMgr.GetString("cbASAPTT");
				cbNotifyAvailableManual.ToolTip = m_resMgr.GetString("cbNotifyAvailableTT");
				cbNotifyAvailableSched.ToolTip = m_resMgr.GetString("cbNotifyAvailableTT");
				cbWarnBeforeRunningManual.ToolTip = m_resMgr.GetString("cbNotifyReadyTT");
				cbSchedule.ToolTip = m_resMgr.GetString("cbScheduleTT");
				cbUserCanRun.ToolTip = m_resMgr.GetString("cbUserCanRunTT");
				cbUserMustActivate.ToolTip = m_resMgr.GetString("cbUserMustActivateTT");
				cbWarnBeforeRunningSched.ToolTip = m_resMgr.GetString("cbWarnBeforeRunningTT");
				rdManual.ToolTip = m_resMgr.GetString("rdManualTT1");
				rdScheduled.ToolTip = m_resMgr.GetString("rdScheduledTT1");
				cbSnapshot.ToolTip = m_resMgr.GetString("cbSnapshotTT");
				rdSchedASAP.ToolTip = m_resMgr.GetString("rdSchedASAPTT");
				rdSchedOnly.ToolTip = m_resMgr.GetString("rdSchedOnlyTT");
				cbWakeOnLAN.ToolTip = m_resMgr.GetString("cbWakeOnLANTT");
				cbTickle.ToolTip = m_resMgr.GetString("cbTickleTT");
			}
		}

		//Adding javascript function on this page
		private void RegisterClientScript()
		{
			//This condition for Install Option
			if(this.TaskUIMode == UIMode.Resource)
			{
				// In Resource mode every handler also calls PageDirtyCtrl_SetDirty(true), so the
				// page records unsaved changes. The radios return the result of
				// SchedOptions_onChange, so a false return cancels the click.
				rdManual.Attributes.Add("onclick", "PageDirtyCtrl_SetDirty(true);return SchedOptions_onChange()");
				rdScheduled.Attributes.Add("onclick", "PageDirtyCtrl_SetDirty(true);return SchedOptions_onChange()");

				cbSchedule.Attributes.Add("onclick", "UpdateUI();PageDirtyCtrl_SetDirty(true);");
				// Returning false stops the anchor from navigating after the dialog opens.
				lnkSchedule.Attributes.Add("onclick", "ShowScheduleDialog();PageDirtyCtrl_SetDirty(true); return false;");
				cbWarnBeforeRunningSched.Attributes.Add("onclick", "UpdateUI();PageDirtyCtrl_SetDirty(true);");
				cbASAP.Attributes.Add("onclick", "PageDirtyCtrl_SetDirty(true)");
				tbMaximumDeferral.Attributes.Add("onchange", "PageDirtyCtrl_SetDirty(true)");
				cbSnapshot.Attributes.Add("onclick", "PageDirtyCtrl_SetDirty(true)");
				cbNotifyAvailableSched.Attributes.Add("onclick", "PageDirtyCtrl_SetDirty(true)");
				cbUserMustActivate.Attributes.Add("onclick", "PageDirtyCtrl_SetDirty(true)");
				rdSchedASAP.Attributes.Add("onclick", "PageDirtyCtrl_SetDirty(true)");
				rdSchedOnly.Attributes.Add("onclick", "PageDirtyCtrl_SetDirty(true)");
				cbWakeOnLAN.Attributes.Add("onclick", "PageDirtyCtrl_SetDirty(true)");
				cbUserCanRun.Attributes.Add("onclick", "PageDirtyCtrl_SetDirty(true)");
				cbNotifyAvailableManual.Attributes.Add("onclick", "PageDirtyCtrl_SetDirty(true)");
				cbWarnBeforeRunningManual.Attributes.Add("onclick", "PageDirtyCtrl_SetDirty(true)");
				cbTickle.Attributes.Add("onclick", "PageDirtyCtrl_SetDirty(true);return cbTickle_onclick();");
			}
			else// For Personal and Policies
			{
				// Other modes attach the same layout handlers without dirty tracking, and wire the
				// radios on both change and click.
				rdManual.Attributes.Add("onchange", "return SchedOptions_onChange()");
				rdScheduled.Attributes.Add("onchange", "return SchedOptions_onChange()");
				rdManual.Attributes.Add("onclick", "return SchedOptions_onChange()");
				rdScheduled.Attributes.Add("onclick", "return SchedOptions_onChange()");
				cbSchedule.Attributes.Add("onclick", "UpdateUI();");
				lnkSchedule.Attributes.Add("onclick", "ShowScheduleDialog();return false;");
				cbWarnBeforeRunningSched.Attributes.Add("onclick", "UpdateUI();");
				cbTickle.Attributes.Add("onclick", "return cbTickle_onclick()");
			}
		}

		// Call this method when you want to enable/disable the user interface based on user permission.
		// The bHaveWritePermission flag is set by the caller to TRUE if the user has write permission, 
		// FALSE otherwise.
		public void updateUI(bool bHaveWritePermission)
		{
			// Enables or disables each input according to the caller's permission flag.
			cbASAP.Enabled = bHaveWritePermission;
			cbNotifyAvailableManual.Enabled = bHaveWritePermission;
			cbNotifyAvailableSched.Enabled = bHaveWritePermission;
			cbWarnBeforeRunningManual.Enabled = bHaveWritePermission;
			cbSchedule.Enabled = bHaveWritePermission;
			cbUserCanRun.Enabled = bHaveWritePermission;
			cbUserMustActivate.Enabled = bHaveWritePermission;
			cbWarnBeforeRunningSched.Enabled = bHaveWritePermission;
			// The schedule link stays disabled without write permission or while Schedule is
			// unticked. For example, with permission but Schedule unticked it is still disabled.
			lnkSchedule.Disabled = (!bHaveWritePermission) || (!cbSchedule.Checked);
			rdScheduled.Enabled = bHaveWritePermission;
			rdManual.Enabled = bHaveWritePermission;
			tbMaximumDeferral.Enabled = bHaveWritePermission;

			cbSnapshot.Enabled = bHaveWritePermission;
			cbWakeOnLAN.Enabled = bHaveWritePermission;
			cbTickle.Enabled = bHaveWritePermission;

			// Shows the deferral label, box and unit only while the scheduled warn-before-running
			// box is ticked. This overrides the display Page_Load set for those three controls,
			// even when TaskAvailableOption is false.
			string displayBit = (cbWarnBeforeRunningSched.Checked) ? "inline" : "none";
			lblMaximumDeferral.Style["display"] = displayBit;
			lblMinutes.Style["display"] = displayBit;
			tbMaximumDeferral.Style["display"] = displayBit;
	
			// Refreshes the client layout once the page loads, after the enabled states above
			// change.
			Page.RegisterStartupScript("SetOptions", 
				"<script language='javascript'>SchedOptions_onChange();</script>"); 

		}
		
		/// <summary>
		/// Checks apply only when the scheduled radio is selected; each failure appends a localized
		/// message to the caller's collection.
		/// </summary>
		public bool Validate(System.Collections.Specialized.StringCollection CollError)
		{
			string error = string.Empty;
			
			if ( ScheduledOption )
			{
				if ( ! cbASAP.Checked && ! cbSchedule.Checked )
				{
					error = m_resMgr.GetString("errScheduleNotDefined");
					CollError.Add(error);
				}

				// The deferral value must be numeric only when the scheduled warn-before-running
				// box is ticked; otherwise its text is ignored.
				if (cbWarnBeforeRunningSched.Checked && !StringUtils.IsNumeric(tbMaximumDeferral.Text))
				{
					error = string.Format(m_resMgr.GetString("errNonNumeric"), m_resMgr.GetString("lblMaximumDeferral"));
					CollError.Add(error);
				}

				// Reading ScheduleDescription re-parses the hidden XML, and it can tick cbSchedule
				// as a side effect. It is empty when no non-ASAP trigger carries a description.
				if ( cbSchedule.Checked && ScheduleDescription == string.Empty )
				{
					error = m_resMgr.GetString("errNoSchedule");
					CollError.Add(error);
				}
				
			}
			
			// The result reflects every message in the collection, including any the caller added
			// beforehand. For example, a collection passed in with one entry returns false even
			// when all checks pass.
			if ( CollError.Count != 0 )
				return false;
			
			return true;
		}

		public void Validate()
		{     
			// Same three checks in the same order as the overload above, but the first failure
			// throws instead of collecting messages.
			if ( ScheduledOption )
			{
				if ( ! cbASAP.Checked && ! cbSchedule.Checked )
				{
					throw new BrireRenException(m_resMgr.GetString("errScheduleNotDefined"));
				}

				if (cbWarnBeforeRunningSched.Checked && !StringUtils.IsNumeric(tbMaximumDeferral.Text))
				{
					string error = string.Format(m_resMgr.GetString("errNonNumeric"), m_resMgr.GetString("lblMaximumDeferral"));
					throw new BrireRenException(error);
				}

				if (cbSchedule.Checked && ScheduleDescription == string.Empty)
				{
					throw new BrireRenException(m_resMgr.GetString("errNoSchedule"));
				}
			}						
		}

		private string GetScheduleString()
		{
			// Builds the same "; "-joined list of up to two non-ASAP trigger descriptions as the
			// link text in Page_Load. For example, types -1, 1 "Daily", 2 "Weekly" and 3 give
			// "Daily; Weekly".
			string retVal = string.Empty;
			XmlDocument xmlSchedule = null;
			XmlNodeList nodeList1 = null;

			try
			{
				xmlSchedule = new XmlDocument();
				xmlSchedule.XmlResolver = null;
				xmlSchedule.LoadXml( tbScheduleXml.Value.Trim() );
				xmlSchedule.LoadXml( tbScheduleXml.Value.Trim() );
				nodeList1 = xmlSchedule.SelectNodes("//Trigger");
				m_scheduleCount = nodeList1.Count;
			}
			catch ( Exception )
			{
				nodeList1 = null;
			}
			
			// An empty or unreadable hidden value ends up parsed as an empty schedule, so the
			// result is an empty string.
			if ( nodeList1 == null )
			{
				xmlSchedule.LoadXml("<schedule />");
				nodeList1 = xmlSchedule.SelectNodes("//Trigger");
			}

			// Read the schedule data for Personal task.
			int nTriggers = 0;
			foreach ( XmlElement triggerElement in nodeList1 ) 
			{
				if ( ! ( triggerElement.GetAttribute("Type") == "-1" ) )
				{
					if ( nTriggers >= 2)
						break;
			
					if ( nTriggers == 0)
						retVal = "";

					if ( nTriggers > 0 )
						retVal += "; ";

					// Unlike Page_Load, this ticks Schedule for any non-ASAP trigger, whatever the
					// UI mode and on postbacks too.
					Schedule = true;
					retVal += triggerElement.GetAttribute("Description");
				
					nTriggers++;
				}
			}
			return retVal;
		}
	}
}
