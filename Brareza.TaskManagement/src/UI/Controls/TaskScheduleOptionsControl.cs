/*
 * A WebForms control that wraps a ScheduleControl and adds two tables: one lets the user defer a
 * run, and one overrides maintenance windows. Schedule state is not kept in fields. The run-now
 * flag, schedule XML and shared-schedule Guid are read by parsing the ScheduleControl's XML and
 * written by rebuilding that XML, so each of those setters reads all three values and writes all
 * three back. Child controls are created lazily through EnsureChildControls, which the accessors
 * call first. On postback, OnLoad treats the event argument as a shared-schedule Guid and adds or
 * renames that schedule in the nested drop-down; OnPreRender then selects it and emits the client
 * script.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Xml;
using System.IO;

using Brareza.Common;
using Brareza.Common.Scheduling;
using Brareza.WebControls;
using Brareza.DotNetLib.UI.Web;
using Brareza.DotNetLib.Xml;
using Brareza.TaskManagement.UI.DataProviders;

namespace Brareza.TaskManagement.UI.Controls
{
	/// <summary>
	/// Summary description for TaskScheduleOptionsControl.
	/// </summary>
	public class TaskScheduleOptionsControl : WebControl
	{
		#region members
		/// <summary>
		/// Nested schedule editor whose XML document is the only store for the run-now flag,
		/// schedule XML and shared-schedule Guid exposed below.
		/// </summary>
		protected ScheduleControl m_scheduleControl = new ScheduleControl();
		protected Table m_tableAlertUserOptions = new Table();
		protected Table m_tableOverrideMaint = new Table();
		protected SectionHeadingControl m_sectionRunOptions = new SectionHeadingControl();
		protected CheckBox m_checkPromptUser = new CheckBox();
		protected Label m_labelUserMessage = new Label();
		protected TextBox m_textUserMessage = new TextBox();		
		protected Label m_labelDefer = new Label();
		protected DropDownList m_dropDefer = new DropDownList();
		protected CheckBox m_checkOverrideMaint = new CheckBox();
		//shared schedules
		protected Button m_sharedSchedule = new Button();
		/// <summary>
		/// Its value is copied into ScheduleXml when the hidden button posts back.
		/// </summary>
		protected HiddenField m_sharedScheduleValue = new HiddenField();
		#endregion
		
		/// <summary>
		/// When not Guid.Empty, OnPreRender appends this value as ItemGuid to the page path it
		/// builds for the client script.
		/// </summary>
		internal Guid SelectedTask
		{
			get {return m_taskPickerSelectedTask;}
			set {m_taskPickerSelectedTask = value;}
		}

		private Guid m_taskPickerSelectedTask = Guid.Empty;
		/// <summary>
		/// Value of a shared-schedule item added during OnLoad that still has to be selected in
		/// OnPreRender; empty means nothing is pending.
		/// </summary>
		private string _strSelect = "";

		// shared schedules
		private DropDownList _ddlSharedSchedule;

		#region public properties
		public ScheduleControl ScheduleControl
		{
			get
			{
				EnsureChildControls();
				return m_scheduleControl;
			}
		}

		/// <summary>
		/// Replaces whatever prompt text was there with the formatted resource string containing
		/// the job name.
		/// </summary>
		public virtual void SetJobName(string jobName)
		{
			EnsureChildControls();
			m_textUserMessage.Text = string.Format(Resources.GetString("jobWillBeRun"), jobName);
		}

		public bool ShowAlertUserRunOptions
		{
			get
			{
				EnsureChildControls();
				return m_tableAlertUserOptions.Visible;
			}
			set
			{
				EnsureChildControls();
				m_tableAlertUserOptions.Visible = value;
			}
		}

		public bool ShowOverrideMaintenanceWindow
		{
			get
			{
				EnsureChildControls();
				return m_tableOverrideMaint.Visible;
			}
			set
			{
				EnsureChildControls();
				m_tableOverrideMaint.Visible = value;
			}
		}

		public bool ShowTimeZoneOption
		{
			get
			{
				EnsureChildControls();
				return m_scheduleControl.ShowTimeZoneOption;
			}
			set
			{
				EnsureChildControls();
				m_scheduleControl.ShowTimeZoneOption = value;
			}
		}

		/// <summary>
		/// The setter rereads the current schedule XML and Guid and writes them back with only the
		/// flag changed. If the control currently reports run-now, both come back empty, so setting
		/// false then writes an empty schedule element.
		/// </summary>
		public bool IsScheduleRunNow
		{
			get
			{
				bool runNow;
				string scheduleXml;
				Guid taskGuid;
				GetScheduleInformation( out runNow, out scheduleXml, out taskGuid );
				return runNow;
			}
			set
			{
				bool runNow;
				string scheduleXml;
				Guid taskGuid;
				GetScheduleInformation( out runNow, out scheduleXml, out taskGuid );
				SetScheduleInformation( value, scheduleXml, taskGuid );
			}
		}

		/// <summary>
		/// The getter returns the schedule normalised by GetScheduleInformation, or an empty string
		/// when the control is set to run now.
		/// </summary>
		public string ScheduleXml
		{
			get
			{
				bool runNow;
				string scheduleXml;
				Guid taskGuid;
				GetScheduleInformation( out runNow, out scheduleXml, out taskGuid );
				return scheduleXml;
			}
			set
			{
				bool runNow;
				string scheduleXml;
				Guid taskGuid;
				GetScheduleInformation( out runNow, out scheduleXml, out taskGuid );
				SetScheduleInformation( runNow, value, taskGuid );
			}
		}

		/// <summary>
		/// Guid.Empty means either run-now or a custom, unshared schedule.
		/// </summary>
		public Guid SharedScheduleGuid
		{
			get
			{
				bool runNow;
				string scheduleXml;
				Guid taskGuid;
				GetScheduleInformation( out runNow, out scheduleXml, out taskGuid );
				return taskGuid;
			}
			set
			{
				bool runNow;
				string scheduleXml;
				Guid taskGuid;
				GetScheduleInformation( out runNow, out scheduleXml, out taskGuid );
				SetScheduleInformation( runNow, scheduleXml, value);
			}
		}

		public virtual bool AlertUser
		{
			get
			{
				EnsureChildControls();
				return m_checkPromptUser.Checked;
			}
			set
			{
				EnsureChildControls();
				m_checkPromptUser.Checked = value;
			}
		}
		
		public virtual string AlertUserPromptText
		{
			get
			{
				EnsureChildControls();
				return m_textUserMessage.Text;
			}
			set
			{
				EnsureChildControls();
				m_textUserMessage.Text = value;
			}
		}

		public virtual bool OverrideMaintenanceWindows
		{
			get
			{
				EnsureChildControls();
				return m_checkOverrideMaint.Checked;
			}
			set
			{
				EnsureChildControls();
				m_checkOverrideMaint.Checked = value;
			}
		}

		/// <summary>
		/// The getter parses the selected item's value as minutes. The setter selects the first
		/// item whose value is at least the request, so with the ascending list from
		/// AddDeferDropDownItems the request rounds up: 45 selects 60, 5 selects 5, and anything
		/// above 1440 falls through to the last item.
		/// </summary>
		public virtual int AlertUserDeferMaxMinutes
		{
			get
			{
				EnsureChildControls();
				return int.Parse(m_dropDefer.SelectedValue);
			}
			set
			{
				EnsureChildControls();
				bool foundIt = false;
				for (int x = 0; x < m_dropDefer.Items.Count; x++)
				{
					int val = int.Parse(m_dropDefer.Items[x].Value);
					if (value <= val)
					{
						m_dropDefer.SelectedIndex = x;
						foundIt = true;
						break;
					}
				}

				if (!foundIt)
				{
					m_dropDefer.SelectedIndex = m_dropDefer.Items.Count - 1;
				}
			}
		}
		#endregion

		/// <summary>
		/// The short fixed IDs give stable ClientIDs, which OnPreRender passes into its script. The
		/// alert-user table starts hidden until ShowAlertUserRunOptions turns it on.
		/// </summary>
		protected override void CreateChildControls()
		{
			m_scheduleControl.ID = "m_scheduleControl";
			m_scheduleControl.AllowAgentTimeZoneOption = false;
			// OnLoad queries this provider for the list of shared schedules when a schedule Guid
			// is posted back.
			m_scheduleControl.DataProvider = new TaskServerScheduleDataProvider();
			Controls.Add( m_scheduleControl );
			m_scheduleControl.ShowPowerOnOption = false;
			m_scheduleControl.ShowScheduleInBatches = false;
			m_scheduleControl.ShowWhenUserChoosesOption = false;
			m_scheduleControl.ShowRunOptions = false;

			// Set up shared calendars
			m_scheduleControl.ClientSideOnNewSharedScheduleButtonClick = @"showNewSchedule";
			// These buttons call showNewSchedule and showEditSchedule, which are defined in the
			// script block registered by OnPreRender.
			m_scheduleControl.ShowNewSharedScheduleButton = true;
			m_scheduleControl.ShowAtNextMaintenanceWindowOption = false;
			m_scheduleControl.ShowEditSharedScheduleButton = true;
			m_scheduleControl.ClientSideOnEditSharedScheduleButtonClick = @"showEditSchedule";
			
			// Set up the alert user options table
			m_tableAlertUserOptions.Visible = false;
			m_tableAlertUserOptions.ID = "m_tro";
			Controls.Add( m_tableAlertUserOptions );
			// Rows 0 to 3 of this table are indexed directly below, so the setup must create at
			// least four rows.
			TableHelper.SetupTable( m_tableAlertUserOptions, 1, 5 );
			m_tableAlertUserOptions.Width = Unit.Percentage( 100 );
			
			m_sectionRunOptions.ID = "m_sro";
			m_tableAlertUserOptions.Rows[0].Cells[0].Controls.Add( m_sectionRunOptions );
			m_sectionRunOptions.ForeColor = System.Drawing.Color.Black;
			m_sectionRunOptions.LineColor = System.Drawing.Color.Black.ToString();
			m_sectionRunOptions.LineThickness = Unit.Pixel( 1 );
			
			m_checkPromptUser.ID = "m_cpu";
			m_tableAlertUserOptions.Rows[1].Cells[0].Controls.Add( m_checkPromptUser );

			m_labelUserMessage.ID = "m_lum";
			m_tableAlertUserOptions.Rows[2].Cells[0].Controls.Add( m_labelUserMessage );

			m_textUserMessage.ID = "m_tum";
			m_tableAlertUserOptions.Rows[2].Cells[0].Controls.Add( m_textUserMessage );
			m_textUserMessage.Width = Unit.Percentage( 70 );

			m_labelDefer.ID = "m_ld";
			m_tableAlertUserOptions.Rows[3].Cells[0].Controls.Add(m_labelDefer);

			m_dropDefer.ID = "m_td";
			m_tableAlertUserOptions.Rows[3].Cells[0].Controls.Add(m_dropDefer);
			// The items are added only when the list is empty, so rebuilding children does not
			// duplicate them.
			AddDeferDropDownItems();

			// Set up the override maintenance window table
			m_tableOverrideMaint.ID = "m_tom";
			Controls.Add( m_tableOverrideMaint );
			TableHelper.SetupTable( m_tableOverrideMaint, 1, 1 );
			m_checkOverrideMaint.ID = "m_com";
			m_tableOverrideMaint.Rows[0].Cells[0].Controls.Add( m_checkOverrideMaint );

			m_sharedScheduleValue.ID = "sharedScheduleValue";
			Controls.Add(m_sharedScheduleValue);

			// Hidden with display:none, so the user never clicks it directly; a postback that
			// names it raises m_sharedSchedule_Click.
			m_sharedSchedule.Style.Add("display", "none");
			m_sharedSchedule.ID = "sharedScheduleButton";
			m_sharedSchedule.Click += m_sharedSchedule_Click;
			Controls.Add(m_sharedSchedule);

		}

		/// <summary>
		/// Server-side counterpart of the client PromptClicked function. It runs at the end of
		/// OnLoad so the enabled state matches the checkbox after each postback.
		/// </summary>
		protected void SetDeferControls()
		{
			bool enable = AlertUser;

			m_labelUserMessage.Enabled = enable;
			m_textUserMessage.Enabled = enable;
			m_labelDefer.Enabled = enable;
			m_dropDefer.Enabled = enable;
		}

		/// <summary>
		/// Values must be ascending integer strings, because AlertUserDeferMaxMinutes parses them
		/// and stops at the first value at least as large as the request.
		/// </summary>
		protected virtual void AddDeferDropDownItems()
		{
			if (m_dropDefer.Items.Count == 0)
			{
				m_dropDefer.Items.Add(new ListItem(Resources.GetString("fiveMinutes"), "5"));
				m_dropDefer.Items.Add(new ListItem(Resources.GetString("fifteenMinutes"), "15"));
				m_dropDefer.Items.Add(new ListItem(Resources.GetString("thirtyMinutes"), "30"));
				m_dropDefer.Items.Add(new ListItem(Resources.GetString("oneHour"), "60"));
				m_dropDefer.Items.Add(new ListItem(Resources.GetString("twoHours"), "120"));
				m_dropDefer.Items.Add(new ListItem(Resources.GetString("fiveHours"), "300"));
				m_dropDefer.Items.Add(new ListItem(Resources.GetString("twelveHours"), "720"));
				m_dropDefer.Items.Add(new ListItem(Resources.GetString("eighteenHours"), "1080"));
				m_dropDefer.Items.Add(new ListItem(Resources.GetString("twentyFourHours"), "1440"));
			}
		}

		/// <summary>
		/// Going through the ScheduleXml setter keeps the current run-now flag and shared Guid
		/// while the schedule text is replaced.
		/// </summary>
		private void m_sharedSchedule_Click(object sender, EventArgs e)
		{
			ScheduleXml = m_sharedScheduleValue.Value;
		}

		//GetScheduleInformation
		//gets the schedule xml, determines if it's the shared or custom schedule
		//and determines if it is to be run now
		public virtual void GetScheduleInformation(
			out bool runNow,
			out string scheduleXml,
			out Guid sharedScheduleGuid )
		{
			// These defaults, run now with no schedule and no Guid, are returned when there is no
			// trigger node or its type is 8 or 10.
			runNow = true;
			scheduleXml = string.Empty;
			sharedScheduleGuid = Guid.Empty;
			EnsureChildControls();
			
			XmlDocument xmlDoc = ScheduleControl.ToXml;
			// Both capitalised and lowercase element names are accepted, and the attribute on the
			// next lines is read the same way.
			XmlNode trigNode = xmlDoc.SelectSingleNode("scheduleControl/schedule/Trigger");
			if(trigNode == null)
			{
				trigNode = xmlDoc.SelectSingleNode("scheduleControl/schedule/trigger");
			}
			if( trigNode != null )
			{
				string schTypeVal = (trigNode.Attributes["Type"] == null) ? trigNode.Attributes["type"].Value : trigNode.Attributes["Type"].Value;
				// Any other type value is treated as a real schedule.
				if( "8" != schTypeVal &&
					"10" != schTypeVal )
				{
					runNow = false;
					XmlNode schedNode = xmlDoc.SelectSingleNode("scheduleControl/schedule");
					scheduleXml = schedNode.OuterXml;
					// The schedule is round-tripped through Schedule so one-time triggers can have
					// AtExactEventOnly cleared, and the XML is re-emitted in Schedule format.
					Schedule sched = new Schedule();
					sched.FromXml(scheduleXml);
					
					// all our options are using Align To Next Occurrence, so one triggers don't need to also Match The Event Exactly.
					foreach (Trigger trigger in sched.Triggers)
					{
						if ( trigger is TriggerOnce )
						{
							trigger.AtExactEventOnly = false;
						}
					}

					scheduleXml = sched.ToXml(Schedule.XmlFormat.Schedule);

					// The Guid is read only for non-run-now schedules; malformed text makes the
					// Guid constructor throw FormatException.
					XmlNode sharedScheduleGuidNode = xmlDoc.SelectSingleNode( "scheduleControl/sharedScheduleGuid" );
					if( null != sharedScheduleGuidNode )
					{
						sharedScheduleGuid = new Guid( sharedScheduleGuidNode.InnerText );
					}
				}
			}
		}

		/// <summary>
		/// Builds the scheduleControl document that GetScheduleInformation parses: mainOptions with
		/// the runNow and runSchedule options, then the schedule element, then an optional
		/// sharedScheduleGuid. The result is loaded into ScheduleControl.FromXml.
		/// </summary>
		public virtual void SetScheduleInformation( 
			bool runNow,
			string scheduleXml,
			Guid sharedScheduleGuid )
		{
			StringWriter writer = new StringWriter();
			XmlTextWriter xmlWriter = new XmlTextWriter( writer );

			if( null == scheduleXml )
			{
				scheduleXml = string.Empty;
			}
			
			// Non-empty XML is converted to Flat format, and the capitalised element name is
			// lowercased so the text matches the scheduleControl/schedule path read back.
			if( 0 < scheduleXml.Length )
			{
				// convert from Schedule to schedule
				string onceFormat = Schedule.ConvertScheduleXml( scheduleXml, Schedule.XmlFormat.Flat );
				scheduleXml = onceFormat.Replace( @"Schedule", @"schedule" );
			}

			using( new ElementWriter( xmlWriter, "scheduleControl" ) )
			{
				using( new ElementWriter( xmlWriter, "mainOptions" ) )
				{
					using( new ElementWriter( xmlWriter, "option" ) )
					{
						xmlWriter.WriteAttributeString( "id", "runNow" );
						// bool.ToString yields "True" or "False", which are lowercased to "true"
						// or "false".
						xmlWriter.WriteAttributeString( "selected", runNow.ToString().ToLower() );
					}
					using( new ElementWriter( xmlWriter, "option" ) )
					{
						bool runSchedule = ! runNow;
						xmlWriter.WriteAttributeString( "id", "runSchedule" );
						xmlWriter.WriteAttributeString( "selected", runSchedule.ToString().ToLower() );
					}
				}
				
				if( 0 == scheduleXml.Length )
				{
					// Empty input still writes an empty schedule element, so the document keeps
					// its shape.
					xmlWriter.WriteRaw( @"<schedule />" );
				}
				else
					// HACK: boo. need to convert the capital "Schedule" to a lower-case "schedule"
					// when schedule control sends this thing around it is using a lower-case schedule,
					// but if we get a schedule from the delegate system, it comes back as a capital Schedule.
				{
					xmlWriter.WriteRaw(scheduleXml);
				}

				// Guid.Empty omits the element, so a later GetScheduleInformation leaves the Guid
				// empty.
				if( Guid.Empty != sharedScheduleGuid )
				{
					xmlWriter.WriteElementString( @"sharedScheduleGuid", sharedScheduleGuid.ToString() );
				}
			}

			// LoadXml throws XmlException if the raw schedule text written above was not
			// well-formed.
			XmlDocument doc = new XmlDocument();
			doc.LoadXml( writer.ToString() );
			EnsureChildControls();
			m_scheduleControl.FromXml = doc;
		}

		/// <summary>
		/// Looks up a child with ID "SharedSchedule" through the naming container of the given
		/// control; returns null when it is absent or is not a DropDownList.
		/// </summary>
		protected DropDownList FindSharedSchedule( Control curcontrol )
		{
			// Can't do a FindControl because it recurses the Children property
			// and InstanceTypeManager_BaseInstance(which represents 
			// the instance of control) is spawned and thrown away for 
			// each iteration of Children, resulting in lose of important state information
			Control ctrl = curcontrol.FindControl( "SharedSchedule" );
			return ctrl as DropDownList;

		}

		protected override void OnLoad(EventArgs e)
		{   	
			base.OnLoad(e);
			EnsureChildControls();

			// __EVENTARGUMENT carries the Guid that showNewScheduleClose posts through
			// __doPostBack after the schedule dialog closes.
			if (Page.IsPostBack && Page.Request["__EVENTARGUMENT"] != null)
			{
				// Any exception here, such as a non-Guid argument or a failed provider or load
				// call, is swallowed, and the page continues with the schedule unchanged.
				try{
					Guid newSharedGuid = new Guid(Page.Request["__EVENTARGUMENT"] );

					IList<ISharedSchedule> sharedScheds = m_scheduleControl.DataProvider.GetSharedSchedules();
					foreach (ISharedSchedule ss in sharedScheds)
					{
						// The comparison uses Guid.ToString, which gives lowercase hyphenated
						// text, so provider values must use that form to match.
						if (ss.Value == newSharedGuid.ToString())
						{
							_ddlSharedSchedule = FindSharedSchedule( m_scheduleControl );
							if( null == _ddlSharedSchedule )
								break;

							ListItem li = _ddlSharedSchedule.Items.FindByValue( ss.Value );
							// A new item is added and remembered in _strSelect so OnPreRender can
							// select it; an existing item is only renamed, so no selection is left
							// pending.
							if (li == null)
							{
								_ddlSharedSchedule.Items.Add( new ListItem( ss.Text, ss.Value ) );
								_strSelect = ss.Value;
							}
							else
							{
								li.Text = ss.Text;
								_ddlSharedSchedule = null;
							}
							
							// The shared schedule is loaded by Guid and written into the control
							// as not run-now, tagged with that Guid.
							Brareza.NS.Scheduling.Schedule sched = new Brareza.NS.Scheduling.Schedule();
							sched.Load(newSharedGuid);
							SetScheduleInformation(false, sched.ScheduleXml, newSharedGuid);
							break;
						}
					}
				} 
				catch
				{
				}
			}

			// Texts are set on every load, after postback handling, because the localised strings
			// are not assigned anywhere else.
			m_sectionRunOptions.Text = Resources.GetString("runOptions");
			m_checkOverrideMaint.Text = Resources.GetString("overrideMaintenanceWindows");
			m_checkPromptUser.Text = Resources.GetString("allowDefer");
			m_labelUserMessage.Text = @"&nbsp;&nbsp;&nbsp;&nbsp;" + Resources.GetString("deferPrompt") + @":&nbsp;";
			m_labelDefer.Text = "&nbsp;&nbsp;&nbsp;&nbsp;" + Resources.GetString("deferUpTo") + @":&nbsp;";			
			SetDeferControls();
		}

		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);
			// Copies the query string without SharedScheduleGuid and PageInstance, then writes
			// every pair prefixed by "&". For example, /x.aspx with a=1 becomes "/x.aspx?&a=1".
			NameValueCollection queryStr = new NameValueCollection( Page.Request.QueryString );
			if(queryStr["SharedScheduleGuid"] != null)
			{
				queryStr.Remove("SharedScheduleGuid");
			}
			if(queryStr["PageInstance"] != null)
			{
				queryStr.Remove("PageInstance");
			}
			StringWriter path = new StringWriter();
			path.Write( Page.Request.FilePath );
			path.Write( "?" );
			foreach (string queryKey in queryStr)
			{
				path.Write("&{0}={1}", queryKey, queryStr[queryKey]);	
			}

			if( SelectedTask != Guid.Empty )
			{
				path.Write( @"&ItemGuid={0}", m_taskPickerSelectedTask );
			}

			StringWriter scriptWriter = new StringWriter();
			scriptWriter.WriteLine(@"<script type=""text/javascript"">");
			// {0} prefixes PromptClicked with this control's ClientID so several instances on a
			// page do not collide; {1} to {5} are the element IDs it toggles; {8} locates the
			// nested "<id>_SharedSchedule" select. Doubled braces emit literal braces through
			// string.Format.
			scriptWriter.WriteLine(@"
				function {0}PromptClicked()
				{{
					// enable/disable the prompt user controls depending on whether the checkbox is checked or not
					var disable = document.getElementById('{1}').checked == false;
					document.getElementById('{2}').disabled = disable;
					document.getElementById('{3}').disabled = disable;
					document.getElementById('{4}').disabled = disable;
					document.getElementById('{5}').disabled = disable;
				}}

				function showNewScheduleClose(returnValue)
				{{
					top.windowManager.destroyWindow(createNewScheduleWin);
					if(returnValue != null) //null if x is clicked
					{{
						if(returnValue.indexOf('canceled') == -1)
						{{
							// changed from a redirect to postback
							// post back to our control with guid of new or edited shared schedule
							__doPostBack('{0}',returnValue);
							//document.location.href = '{7}&SharedScheduleGuid=' + returnValue + '&NewShared=true';
						}}
					}}
				}}

				var createNewScheduleWin;

				function showEditSchedule()
				{{
					var guid = document.getElementById('{8}_SharedSchedule').options[document.getElementById('{8}_SharedSchedule').selectedIndex].value
					createNewScheduleWin = top.windowManager.openDialog( '/Brareza/Taskmanagement/CreateNewSchedule.aspx?SharedScheduleGuid=' + guid, '','610x560', showNewScheduleClose )
				}}
				
				function showNewSchedule()
				{{
					createNewScheduleWin = top.windowManager.openDialog( '/Brareza/Taskmanagement/CreateNewSchedule.aspx', '','610x560', showNewScheduleClose )
				}}

				", ClientID, m_checkPromptUser.ClientID, m_labelUserMessage.ClientID, 
				m_textUserMessage.ClientID, m_labelDefer.ClientID, m_dropDefer.ClientID,
				m_sharedScheduleValue.ClientID, Escaping.Escape(path.ToString(),EscapeFor.JavascriptStringLiteral),
				m_scheduleControl.ClientID );
			scriptWriter.WriteLine(@"</script>");
			// Keyed by ClientID, so each instance registers its block once per page.
			Page.ClientScript.RegisterClientScriptBlock( GetType(), ClientID, scriptWriter.ToString() );

			m_checkPromptUser.Attributes["onclick"] = String.Format("{0}PromptClicked()", ClientID);
			// Applies the selection left pending by OnLoad. ClearSelection runs first because a
			// single-select DropDownList throws when more than one item is selected. The pending
			// state is then reset.
			if( null != _ddlSharedSchedule && 0 < _strSelect.Length )
			{
				ListItem item = _ddlSharedSchedule.Items.FindByValue( _strSelect );
				if( null != item )
				{
					_ddlSharedSchedule.ClearSelection();
					item.Selected = true;
				}

				_strSelect = "";
				_ddlSharedSchedule = null;
			}

		}

		/// <summary>
		/// Renders only the children, so no wrapper tag or attributes from WebControl appear in the
		/// output.
		/// </summary>
		protected override void Render( HtmlTextWriter writer )
		{
			RenderChildren( writer );
		}
	}
}
