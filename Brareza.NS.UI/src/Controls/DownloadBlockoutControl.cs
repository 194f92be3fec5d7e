using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.IO;
using System.Resources;
using System.Runtime.InteropServices;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Xml;
using Brareza.Common.Scheduling;
using Brareza.NS.UI.Controls;
using Brareza.NS.Utilities;
using Brareza.Profiling.CodeProfiling;
using Brareza.WebControls;
using Brareza.WebControls.Secure;

namespace Brareza.NS.UI.Controls
{

	/// <summary>
	/// Composite control for daily download blockout windows; each window becomes one schedule with
	/// a single once-trigger, and the whole set round-trips through a hidden form field and
	/// callback XML.
	/// </summary>
	[ControlBuilder(typeof(WebControlsCompositeControlBuilder))]
	[ToolboxData("<{0}:DownloadBlockoutControl runat=\"server\" width=\"100%\"></{0}:DownloadBlockoutControl>")]
	[ToolboxBitmap(typeof(DownloadBlockoutControl), "DownloadBlockoutControl.DownloadBlockoutControl.bmp")]
	[ParseChildren(ChildrenAsProperties = false)]
	[PersistChildren(true)]
	[RenderCssAndJSFiles(false, true)]
	[Designer (typeof(DownloadBlockoutControlDesigner))]
	[Guid("825A9A34-25A4-4af6-ADBE-6CEF0880D597")]
	[Obsolete("This class will be removed or made internal to the platform.")]
	public class DownloadBlockoutControl : WebControlsCompositeControl, IDownloadBlockoutWindowConsumer, IHierarchy
	{

		#region Declarations
		//database field name for table containing XML blocks
		private const string ToXmlFieldName = "ToXml";
		#endregion

		#region ChangesSaved
		public event DownloadBlockoutEventHandler ChangesSaved;
		#endregion

		#region Attributes

		IList<DownloadBlockoutWindow> _DownloadBlockoutWindows = new List<DownloadBlockoutWindow>();

		private bool _ReadOnly = false;
		private BrarezaResourceManager rm = (BrarezaResourceManager) BrarezaResourceManager.GetResourceManager();


		ComponentArt.Web.UI.CallBack Callback = new ComponentArt.Web.UI.CallBack();
		private XmlDocument _InputXml = null;
			
		HtmlTable OuterTable = new HtmlTable();
		ToolbarControl Toolbar;
		HtmlGenericControl msgHolder = new HtmlGenericControl();

		#region Toolbar buttons
		ToolbarButtonControl DelButton = new ToolbarButtonControl();
		ToolbarButtonControl AddButton = new ToolbarButtonControl();
		#endregion

		#region Controls
		HtmlGenericControl WindowTable = new HtmlGenericControl("table");
		HtmlGenericControl ContentDiv = new HtmlGenericControl("div");
		DownloadBlockoutWindow startEndWindow = new DownloadBlockoutWindow();
		DownloadBlockoutWindow AjaxWindow;
		#endregion

		HtmlSelect timeZoneSelect = new HtmlSelect();

		//holds the control id of the scheduleControl that raised the callback event
		string RequestingControlId;

		//defines which operation to carry out after postback if this window was clicked
		string operation;
	
		Unit _ContentHeight;
		#endregion

		#region Public Properties

		/// <summary>
		/// Gets or sets the read-only state of the control.
		/// </summary>
		public bool ReadOnly
		{
			get { return _ReadOnly; }
			set { _ReadOnly = value; }
		}


		/// <summary>
		/// This is an XML document containing the download Blockout schedule.
		/// </summary>
		public XmlDocument InputXml
		{
			get
			{
				if(_InputXml == null)
				{
					_InputXml = new XmlDocument();
				}

				return _InputXml;
			}
			set { _InputXml = value; }
		}

		/// <summary>
		/// This is an XML string containing the download Blockout schedule.
		/// </summary>
		public string InputXmlString
		{
			get
			{
				System.IO.StringWriter output = new System.IO.StringWriter();
				System.Xml.XmlTextWriter xtw = new System.Xml.XmlTextWriter(output);

				//writes xmldocument to stream
				this.ToXml().WriteTo(xtw);

				return output.ToString();
			}
			set
			{
				LoadInputXml(value);
			}
		}

		/// <summary>
		/// Loads the schedule XML into the input document without resolving external resources.
		/// </summary>
		private void LoadInputXml(string xml)
		{
			InputXml.XmlResolver = null;
			InputXml.LoadXml(xml);
		}

		/// <summary>
		/// This property represents the downloadBlockoutWindow controls on the ScheduleControl.
		/// </summary>
		[Category("Content")]
		[Description("Contains the DownloadBlockoutControl's DownloadBlockoutWindows")]
		public IList<DownloadBlockoutWindow> DownloadBlockoutWindows
		{
			get { return _DownloadBlockoutWindows; }
			set { _DownloadBlockoutWindows = value; }
		}

		/// <summary>
		/// Gets/Sets the height of the scrollable content area.
		/// </summary>
		[Localizable(false)]
		[DefaultValue("")]
		[Description("Gets/Sets the height of the scrollable content area.")]
		[Category("Brareza")]
		[Bindable(true)]
		public Unit ContentHeight
		{
			get
			{
				return _ContentHeight;
			}
			set
			{
				_ContentHeight = value;
			}
		}
		private TimeZoneSetting _TimeZoneSetting;
		/// <summary>
		/// Gets the time zone setting used for this Blockout.
		/// </summary>
		[Category("Brareza")]
		[Description("Gets the time zone setting used for this Blockout.")]
		[Bindable(true)]
		[DefaultValue("")]
		[Localizable(false)]
		public TimeZoneSetting TimeZoneSetting
		{
			get
			{
				return _TimeZoneSetting;
			}
			set
			{
				_TimeZoneSetting = value;
			}
		}
		#endregion

		#region TagKey
		protected override System.Web.UI.HtmlTextWriterTag TagKey
		{
			get
			{
				return HtmlTextWriterTag.Div;
			}
		}
		#endregion

		public DownloadBlockoutControl()
		{
			this.EnableScriptManager = true;
		}

		#region Rendering

		#region GenerateTables
		/// <summary>
		/// Builds the toolbar with the add and delete buttons and the time zone selector.
		/// </summary>
		/// <returns>The toolbar control.</returns>
		protected System.Web.UI.Control GenerateToolbar()
		{
			Toolbar = new ToolbarControl();
			Toolbar.EnableViewState = true;

			AddButton.Text = rm.GetString("AddWindow");
			AddButton.ToolTip = rm.GetString("ClickToAdd");

			AddButton.LeftIconUrl = WebControlsResourceDealer.GetWebControlsResourceLink("AddMaintainenceWindow.gif", "ToolbarControl");
				
			Toolbar.ToolbarButtons.Add(AddButton);

			Toolbar.ToolbarButtons.Add(new ToolbarSeparatorControl());

			DelButton.IconUrl = WebControlsResourceDealer.GetWebControlsResourceLink("icon_delete_disabled.gif", "ToolbarControl");

			Toolbar.ToolbarButtons.Add(DelButton);

			Toolbar.ToolbarButtons.Add(new ToolbarSeparatorControl());

			HtmlImage icon = new HtmlImage();
			icon.Src = WebControlsResourceDealer.GetWebControlsResourceLink("timezone.gif", "DurationSelectorControl");
			icon.Style.Add(HtmlTextWriterStyle.VerticalAlign, "middle");
			icon.Style.Add(HtmlTextWriterStyle.MarginRight, "5px");
			Toolbar.MiddleControls.Add(icon);

			LabelControl lbl = new LabelControl();
			lbl.Style.Add(HtmlTextWriterStyle.FontSize, "11px");
			lbl.Text = rm.GetString("TimeZone") + ":";
			lbl.Style.Add(HtmlTextWriterStyle.PaddingRight, "2px");

			Toolbar.MiddleControls.Add(lbl);

			timeZoneSelect.ID = "timeZoneSelect";
			timeZoneSelect.Style.Add(HtmlTextWriterStyle.Height, "18px");
			timeZoneSelect.Style.Add(HtmlTextWriterStyle.FontSize, ".9em");
			ScriptManager.ClientObjects.AddControl("timeZoneSelect", timeZoneSelect, WebControlsScriptManager.ClientObject.ServerControlType.HtmlElement);

			ListItem TimeLocal = new ListItem();
			TimeLocal.Text = rm.GetString("agentTime");
			TimeLocal.Value = "Local";

			ListItem TimeServer = new ListItem();
			TimeServer.Text = rm.GetString("serverTime");
			TimeServer.Value = "Server";

			timeZoneSelect.Items.Add(TimeLocal);
			timeZoneSelect.Items.Add(TimeServer);

			Toolbar.MiddleControls.Add(timeZoneSelect);			

			return Toolbar;
		}
		#endregion

		/// <summary>
		/// This method returns an XmlDocument containing the ItemBlockout data.
		/// </summary>
		/// <returns>XmlDocument containing the blockout XML.</returns>		
		public XmlDocument ToXml()
		{
			if(InputXml.DocumentElement != null)
			{
				return InputXml;
			}

			XmlDocument outXml = new XmlDocument();
			XmlDocument doc = new XmlDocument();

			//creates root element, appends it to output xmldocument
			XmlElement root = outXml.CreateElement("Blockout");
			outXml.AppendChild(root);

			foreach(DownloadBlockoutWindow DownloadBlockoutWindow in this.DownloadBlockoutWindows)
			{
				//Creates One trigger , converts it to a string
				Schedule schedule = new Schedule();
				TriggerByTime trigger = new TriggerOnce();

				trigger.AtExactEventOnly = false;

				//Set the time
				trigger.RunTime = TimeSpan.Parse(DownloadBlockoutWindow.StartHour.ToString() + ":" + DownloadBlockoutWindow.StartMinute.ToString() + ":00");
				
				//CALCULATION FOR DURATION BEGINS - - - - - - - -
				int EndTotalMinutes   = DownloadBlockoutWindow.EndHour   * 60 + DownloadBlockoutWindow.EndMinute;
				int StartTotalMinutes = DownloadBlockoutWindow.StartHour * 60 + DownloadBlockoutWindow.StartMinute;
				int DurationMinutes   = 0;

				//Both times of same day, we can simply subtract
				if(EndTotalMinutes > StartTotalMinutes)
				{
					DurationMinutes = EndTotalMinutes - StartTotalMinutes;
				}
				//Start time was on one day and goes into next, we need to calculate
				else
				{
					// Window crosses midnight, so duration wraps around a 1440-minute day: start
					// 22:00 (1320) to end 02:00 (120) gives 1440 - 1200 = 240 minutes. Equal start
					// and end also lands here and yields a full 1440-minute day.
					DurationMinutes = (1440 - (StartTotalMinutes - EndTotalMinutes));
				}
				//CALCULATION FOR DURATION ENDS - - - - - - - -

				trigger.Duration = TimeSpan.FromMinutes(DurationMinutes);

				schedule.AddTrigger(trigger);

				switch (TimeZoneSetting)
				{
					case Brareza.NS.UI.Controls.TimeZoneSetting.Local:
						schedule.TimeZone = Schedule.TimeZoneMode.Local;
						break;
					case Brareza.NS.UI.Controls.TimeZoneSetting.Server:
						schedule.TimeZone = Schedule.TimeZoneMode.Server;
						break;
					case Brareza.NS.UI.Controls.TimeZoneSetting.UTC:
                        schedule.TimeZone = Schedule.TimeZoneMode.UTC;
						break;
				}

				//Appends the schedule to the out-bound XmlDocument
				doc.LoadXml(schedule.ToXml(Schedule.XmlFormat.New));

				XmlNode n = outXml.ImportNode(doc.FirstChild, true);
				root.AppendChild(n);
			}
		
			return outXml;
		}
		#endregion

		#region Event Handlers
		protected override void OnInit(EventArgs e)
		{
			//parses input-xml into member downloadBlockout-window objects
			if(this.Page.IsPostBack)
			{
				foreach(string fieldName in this.Page.Request.Form.Keys)
				{
					// Only the hidden field named UniqueID plus one separator character plus
					// "ToXml" matches; the exact length check keeps a child field whose name
					// merely ends in "ToXml" from being read.
					if(fieldName.StartsWith(this.UniqueID) && fieldName.EndsWith(ToXmlFieldName) && fieldName.Length == this.UniqueID.Length + 1 + ToXmlFieldName.Length)
					{
						string xmlString = this.Page.Request.Form[fieldName];

						if(!string.IsNullOrEmpty(xmlString))
						{
							LoadInputXml(xmlString);
							if (InputXml != null && InputXml.OuterXml.Length > 0 && InputXml.GetElementsByTagName("schedule")[0] != null)
							{
								// Time Zone
								//
								string tz = InputXml.GetElementsByTagName("schedule")[0].Attributes["tz"].Value;
								if (tz == string.Empty)
								{
									TimeZoneSetting = TimeZoneSetting.Local;
								}
								else
								{
									// Case-insensitive parse, so "local", "Server" or "UTC" all
									// map; a value outside the enum throws and aborts init.
									TimeZoneSetting = (TimeZoneSetting) Enum.Parse(typeof(TimeZoneSetting), tz, true);
								}

								System.Xml.XmlNodeList triggers = InputXml.GetElementsByTagName("trigger");

								foreach(System.Xml.XmlElement eTrigger in triggers)
								{
									DownloadBlockoutWindow newDownloadBlockout = new DownloadBlockoutWindow();

									newDownloadBlockout.StartHour = DateTime.Parse(eTrigger.Attributes["at"].Value).Hour;
									newDownloadBlockout.StartMinute = DateTime.Parse(eTrigger.Attributes["at"].Value).Minute;

									string duration = eTrigger.Attributes["until"].Value;
									// Fixing data created by the agent < 6.9.344
									string [] tokens = duration.Split(new char[] { ':' });
									// Only a plain "h:m:s" duration is rewritten; one whose hours
									// reach 24 or more is turned into day form, e.g. "26:30:00"
									// becomes "1.2:30:00", which TimeSpan.Parse accepts.
									if (tokens.Length == 3)
									{
										int hours = int.Parse(tokens[0]);
										if (hours >= 24)
											duration = string.Format("{0}.{1}:{2}:00", (int) Math.Floor((decimal) hours / 24), hours % 24, tokens[1]);
									}
									// TotalHours is truncated to whole hours, so a duration of
									// 1.2:30 gives EndHour 26 and EndMinute 30; the stored "end"
									// is a duration length rather than a clock time here.
									newDownloadBlockout.EndHour = (Int32)TimeSpan.Parse(duration).TotalHours;
									newDownloadBlockout.EndMinute = (Int32)TimeSpan.Parse(duration).Minutes;
									// TimeSpan.Minutes is always below 60, so this adjustment
									// never runs for parsed durations.
									if (newDownloadBlockout.EndMinute >= 60)
									{
										newDownloadBlockout.EndHour += 1;
										newDownloadBlockout.EndMinute = newDownloadBlockout.EndMinute % 60;
									}
																
									newDownloadBlockout.Unit = (BlockoutUnits) Enum.Parse(typeof(BlockoutUnits), eTrigger.Attributes["unit"].Value, true);
									DownloadBlockoutWindows.Add(newDownloadBlockout);
								}
							}
						}
					}
				}
			}

			//create callback and wire-up the event handler
			Callback.ID = "callback" + this.ClientID;
			Callback.Style.Add("display", "none");
			Callback.Callback += new ComponentArt.Web.UI.CallBack.CallbackEventHandler(Callback_Callback);
			this.Controls.Add(Callback);
			
			base.OnInit(e);
		}

		protected override void OnLoad(EventArgs e)
		{
			using (CodeProfiler.StartProfiling(this.GetType().FullName, "OnLoad"))
			{
				//the control itself contains the entire schedule control
				//and everything that lives on it
				this.Style.Add(HtmlTextWriterStyle.Position, "relative");

				//the outer table holds the toolbar and the content area
				OuterTable.Style.Add(HtmlTextWriterStyle.Width, "100%");
				OuterTable.Style.Add(HtmlTextWriterStyle.Position, "relative");
				OuterTable.Style.Add(HtmlTextWriterStyle.BorderCollapse, "collapse");
				OuterTable.Style.Add(HtmlTextWriterStyle.Margin, "0px");

				//this row will hold the toolbar on top
				HtmlTableRow tb = new HtmlTableRow();
				HtmlTableCell c = new HtmlTableCell();
				c.Attributes.Add("colspan", "3");
				c.Style.Add(HtmlTextWriterStyle.Padding, "0px");
				c.Controls.Add(GenerateToolbar());
				tb.Cells.Add(c);
				// Insert at index 0 keeps the toolbar row above the content row added later in
				// this method.
				OuterTable.Rows.Insert(0, tb);

				//the header row will store the start, duration, and unit
				//columns.

				HtmlTableRow headerRow = new HtmlTableRow();

				HtmlTableCell startHeaderCell = new HtmlTableCell();
				startHeaderCell.InnerText = rm.GetString("start");
				startHeaderCell.Style.Add(HtmlTextWriterStyle.BackgroundColor, "#e0dfe4");
				startHeaderCell.Style.Add(HtmlTextWriterStyle.Color, "#6a6a68");
				startHeaderCell.Style.Add("border", "1px solid darkgray");
				startHeaderCell.Style.Add(HtmlTextWriterStyle.FontWeight, "bold");
				startHeaderCell.Style.Add(HtmlTextWriterStyle.Padding, "5px");
				startHeaderCell.Style.Add(HtmlTextWriterStyle.WhiteSpace, "nowrap");
				startHeaderCell.Style.Add(HtmlTextWriterStyle.Width, "1%");
				headerRow.Cells.Add(startHeaderCell);

				HtmlTableCell durationHeaderCell = new HtmlTableCell();
				durationHeaderCell.InnerText = rm.GetString("duration");
				durationHeaderCell.Style.Add(HtmlTextWriterStyle.BackgroundColor, "#e0dfe4");
				durationHeaderCell.Style.Add(HtmlTextWriterStyle.Color, "#6a6a68");
				durationHeaderCell.Style.Add("border", "1px solid darkgray");
				durationHeaderCell.Style.Add(HtmlTextWriterStyle.FontWeight, "bold");
				durationHeaderCell.Style.Add(HtmlTextWriterStyle.Padding, "5px");
				durationHeaderCell.Style.Add(HtmlTextWriterStyle.WhiteSpace, "nowrap");
				durationHeaderCell.Style.Add(HtmlTextWriterStyle.Width, "1%");
				headerRow.Cells.Add(durationHeaderCell);

				HtmlTableCell unitColumnHeaderCell = new HtmlTableCell();
				unitColumnHeaderCell.InnerText = rm.GetString("unit");
				unitColumnHeaderCell.Style.Add(HtmlTextWriterStyle.BackgroundColor, "#e0dfe4");
				unitColumnHeaderCell.Style.Add(HtmlTextWriterStyle.Color, "#6a6a68");
				unitColumnHeaderCell.Style.Add("border", "1px solid darkgray");
				unitColumnHeaderCell.Style.Add(HtmlTextWriterStyle.FontWeight, "bold");
				unitColumnHeaderCell.Style.Add(HtmlTextWriterStyle.Padding, "5px");
				unitColumnHeaderCell.Style.Add(HtmlTextWriterStyle.WhiteSpace, "nowrap");
				unitColumnHeaderCell.Style.Add(HtmlTextWriterStyle.Width, "97%");
				headerRow.Cells.Add(unitColumnHeaderCell);

				//START OF MAIN PART OF SCHEDULE CONTROL (all rows are added down here)

				HtmlTableRow ContentRow = new HtmlTableRow();
				ContentRow.Style.Add(HtmlTextWriterStyle.Position, "relative");
			
				//this cell will hold the scrollable content window
				HtmlTableCell ContentCell = new HtmlTableCell();
				ContentCell.Attributes.Add("colspan", "3");
				ContentCell.Style.Add("padding", "0px");
				ContentCell.Style.Add(HtmlTextWriterStyle.Position, "relative");


				//contains the scheduling controls
				ContentDiv.ID = "contentDiv";
				ContentDiv.Style.Add("margin", "0px");
				ContentDiv.Style.Add("padding", "0px");
				ContentDiv.Style.Add("border-bottom", "1px solid #dedede");
				ContentDiv.Style.Add("border-left", "1px solid #dedede");

				// An unset ContentHeight renders as an empty height value, leaving the content
				// area to size to its rows.
				ContentDiv.Style.Add("height", this.ContentHeight.ToString());
				ContentDiv.Style.Add("position", "relative");
				ContentDiv.Style.Add(HtmlTextWriterStyle.Overflow, "auto");
				ContentDiv.Style.Add(HtmlTextWriterStyle.OverflowX, "hidden");

				//contains the rows of the downloadBlockoutWindow controls
				WindowTable.ID = "windowTable";
				WindowTable.Style.Add(HtmlTextWriterStyle.Width, "100%");
				WindowTable.Style.Add(HtmlTextWriterStyle.BorderCollapse, "collapse");
				WindowTable.Style.Add(HtmlTextWriterStyle.Margin, "0px");
				WindowTable.Style.Add(HtmlTextWriterStyle.Position, "relative");
			
				//nested components  | or - of parent
				WindowTable.Controls.Add(headerRow);
				ContentDiv.Controls.Add(WindowTable);
				ContentCell.Controls.Add(ContentDiv);
				ContentRow.Cells.Add(ContentCell);
				OuterTable.Rows.Add(ContentRow);

				this.Controls.Add(OuterTable);


				HtmlInputHidden XmlField = new HtmlInputHidden();
				XmlField.ID = ToXmlFieldName;
				XmlField.Name = XmlField.ID;
				// The current schedule XML is echoed into the hidden field so the next postback
				// can rebuild the windows in OnInit.
				XmlField.Value = InputXml.OuterXml;
				this.Controls.Add(XmlField);

				this.BuildDownloadBlockoutWindowTableRows(false);

				base.OnLoad(e);
			}
		}

		private void BuildDownloadBlockoutWindowTableRows(bool ClearExistingRows)
		{
			if(ClearExistingRows)
			{
				// Index 0 is the header row, so everything after it is removed and the column
				// headers stay.
				while(WindowTable.Controls.Count >1)
				{
					WindowTable.Controls.RemoveAt(1);
				}
				// Windows are dropped only when input XML exists to rebuild them from; with empty
				// XML the in-memory list is kept.
				if(InputXml.OuterXml != "")
				{
					//erases all currently existing downloadBlockoutWindow objects so that these controls
					//are not duplicated after callback occurs
					this.DownloadBlockoutWindows.Clear();
				}
				
			}
			// Called from both OnLoad and OnPreRender with no clearing, so the same window
			// instances are added to the table again; ASP.NET moves a control already in a
			// collection rather than duplicating it.
			foreach(DownloadBlockoutWindow Window in this.DownloadBlockoutWindows)
			{
				Window.ParentControl = this;

				//table was built from input xml, so we add its existing rows back in
				WindowTable.Controls.Add(Window);
			}
		}



		protected override void OnPreRender(EventArgs e)
		{
			//rebuild the table rows without clearing existing rows
			this.BuildDownloadBlockoutWindowTableRows(false);


			// UTC has no entry in the select, so for UTC the select keeps its default selection.
			switch (this.TimeZoneSetting)
			{
				case Brareza.NS.UI.Controls.TimeZoneSetting.Local:
					this.timeZoneSelect.SelectedIndex=0;
					break;
				case Brareza.NS.UI.Controls.TimeZoneSetting.Server:
					this.timeZoneSelect.SelectedIndex=1;
					break;
			}
			
			base.OnPreRender(e);
		}


		/// <summary>
		/// Markup children may only be blockout windows; anything else in the control's body fails
		/// page parsing with the offending type named.
		/// </summary>
		protected override void AddParsedSubObject(object obj)
		{
			if(obj is DownloadBlockoutWindow)
			{
				DownloadBlockoutWindows.Add((DownloadBlockoutWindow)obj);
			}
			else
			{
				throw new ArgumentException("Only download Blockout window controls may be added to the download Blockout control.  Error caused by " + obj.GetType().ToString());
			}
		}
		#endregion
		#region Render
		public override void RenderBeginTag(System.Web.UI.HtmlTextWriter writer)
		{
			// The client-side callbackComplete handler is looked up by ClientID, so the client
			// object must exist under that name.
			Callback.ClientEvents.CallbackComplete = new ComponentArt.Web.UI.ClientEvent("function(){" + this.ClientID + ".callbackComplete();}");

			if(ReadOnly)
			{
				this.AddButton.Enabled = false;
				this.DelButton.Enabled = false;
				this.timeZoneSelect.Disabled = true;

				startEndWindow.ReadOnly = ReadOnly;
			}
			else
			{

				// Picking a time zone copies it to the client object and regenerates the XML so
				// the next save carries it.
				ScriptManager.ClientEvents.Add(timeZoneSelect,"change",
					"#thisObj.timeZoneSetting = #thisObj.timeZoneSelect.options[#thisObj.timeZoneSelect.selectedIndex].value; #thisObj.toXml();");

				// this is run after the default script for fixing the page dirty issue
				ScriptManager.ClientEvents.Add(timeZoneSelect, "change", "if ( window.pageDirtyCtrl ) { window.pageDirtyCtrl.setDirty( true ); }");

				this.AddButton.ClientSideOnClick = ClientID + ".startAdd";
				//checks to see if we can delete, updates Callback.Parameter accordingly
				this.DelButton.ClientSideOnClick = ClientID + ".deleteWindow";

			}

			DelButton.ID = "DelButton" + this.ClientID;
	
			ScriptManager.ClientObjects.AddControl("contentDiv", ContentDiv, WebControlsScriptManager.ClientObject.ServerControlType.HtmlElement);
			ScriptManager.ClientObjects.AddControl("windowTable", WindowTable, WebControlsScriptManager.ClientObject.ServerControlType.HtmlElement);
			ScriptManager.ClientObjects.AddControl("toolbar", Toolbar, WebControlsScriptManager.ClientObject.ServerControlType.ClientObject);
			ScriptManager.ClientObjects.AddControl("callback", Callback, WebControlsScriptManager.ClientObject.ServerControlType.ClientObject);

			ScriptManager.ClientObjects.ExecuteScript("DownloadBlockoutControlsArray.push(#thisObj);");
			
			ScriptManager.ClientObjects.ModifyClientObject("timeZoneSetting", "'" + this.TimeZoneSetting.ToString() + "'");
			ScriptManager.ClientObjects.ModifyClientObject("loadingTemplate", "\"<div style='white-space: nowrap; text-align: center; padding: 10px; background-color: lightgrey;'><span style='padding: 5px; border: 1px solid gray; background-color: white;'><img src='" + WebControlsResourceDealer.GetWebControlsResourceLink("spinner.gif", "TabHostControl") + "' style='display: inline; vertical-align: middle; border-width: 0px;' /> " + rm.GetString("loading") + "...</span></div>\"");

			// The outer tag is rendered with a "_dom" suffix so its element id differs from the
			// client object registered under ClientID.
			ID = ID + "_dom";
			base.RenderBeginTag(writer);

			//Needs to be set back to the original, because if this
			//value changes, anyone trying to reference "DownloadBlockoutControl" will fail
			this.ID = this.ID.Replace("_dom", "");
		}
		#endregion

		#region Callback.Callback event handler
		private void Callback_Callback(object sender, ComponentArt.Web.UI.CallBackEventArgs e)
		{
			//operations delimited by "#~#".  This is easy to parse with split.
			//For example, "save#~#controlId#~#Local#~#xml" would result in the
			//operation, the requesting control id, the new time zone setting and the xml.
			string[] callbackParameters = e.Parameter.Split(new string[] {"#~#"}, StringSplitOptions.None);
			operation = callbackParameters[0];
			string requestingControlId = callbackParameters[1];

			//Append the call-back contents to this string which the callback handler will put
			//on the page as an innerHTML replacement for the child window area
			string innerHTML = "";

			//the operation is to add a new window.  We create a new downloadBlockoutWindow object,
			//render it, and return html that can be put directly underneath the column headers.

			if(operation == "add")
			{
				RequestingControlId = requestingControlId;

				AjaxWindow = new DownloadBlockoutWindow();
				// Five leading digits of a random non-negative int; a random value with fewer than
				// five digits makes Substring throw, and two adds may collide.
				AjaxWindow.ID = new Random().Next().ToString().Substring(0, 5);

				AjaxWindow.ParentControl = this;
				WindowTable.Controls.Add(AjaxWindow);


				//Renders the new window individually; the client side picks it up on
				//successful callback and inserts it into the downloadBlockout control
				StringBuilder builder = new StringBuilder();
				StringWriter stringWriter = new StringWriter(builder);
				HtmlTextWriter writer = new HtmlTextWriter(stringWriter);
				AjaxWindow.RenderControl(writer);
				// The script block tells the client that this response is an add and which element
				// id the new row carries.
				innerHTML = "<script type='text/javascript'>" + 
					"window.cart_calendar_kernel_needs_reloading = true; " +
					ClientID + ".callbackType = 'add';" +
					ClientID + ".newWindowId = '" + AjaxWindow.ClientID + "';"
					+ "</script>";

				// The row is wrapped in a table so the browser parses the tr markup before the
				// client moves it under the headers.
				innerHTML += "<table>" + builder.ToString() + "</table>";

			}

			//operation is to save the time zone setting and the blockout xml.
			//Returns a success message
			if(operation == "save")
			{
				RequestingControlId = requestingControlId;
				// Unlike the postback path, this parse is case-sensitive and has no empty-string
				// fallback.
				this.TimeZoneSetting = (TimeZoneSetting) Enum.Parse(typeof(TimeZoneSetting), callbackParameters[2]);
				LoadInputXml(callbackParameters[3]);

				// Reloading the XML here does not rebuild the window list from it; only the
				// existing list is re-added.
				BuildDownloadBlockoutWindowTableRows(false);

				// Invoking the ChangesSaved event
				if (ChangesSaved != null)
					ChangesSaved(this, EventArgs.Empty);

				string successMessage = rm.GetString("SaveSuccess");

				innerHTML = "<script type='text/javascript'>" + 
					ClientID + ".callbackType = 'save';" +
					"</script>";
				innerHTML += successMessage;
			}

			e.Output.Write(innerHTML);
		}
		#endregion
	}

}
