/*
 * Edits a list of download throttle windows, each a daily time range with an amount and a unit,
 * and keeps them in step with a schedule XML document shared with client script. On a postback,
 * OnInit reads this control's hidden "ToXml" form field and parses its schedule into
 * TimeZoneSetting and DownloadThrottleWindows. OnLoad then builds the toolbar, the header row, the
 * scrolling window table and the hidden field. OnPreRender adds the window rows and selects the
 * time zone option, and RenderBeginTag wires up the client object and its events. A hidden
 * callback answers "add" by rendering a blank window row and "save" by loading the client's XML
 * into InputXml and raising ChangesSaved. ToXml returns InputXml once it has a root element and
 * otherwise builds the XML from the windows.
 */
namespace Brareza.NS.UI.Controls {
	using System;
    using System.Collections.Generic;
	using System.ComponentModel;
    using System.Resources;
    using System.Reflection;
	using System.Data;
	using System.Drawing;
	using System.Web;
	using System.Web.UI;
    using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using System.Xml;
	using System.Xml.Schema;
	using System.Runtime.InteropServices;
    using Brareza.NS;
    using Brareza.NS.Utilities;
    using Brareza.WebControls;
    using Brareza.WebControls.Secure;
    using Brareza.Common.Scheduling;
    using ComponentArt.Web.UI;
    using Brareza.Profiling.CodeProfiling;
    using ResourceManager = System.Resources.ResourceManager;

    [Brareza.WebControls.RenderCssAndJSFiles(false, true)]
    [Guid("D883C400-1964-4bbe-A9CA-644FB8300B14")]
    [ToolboxData("<{0}:DownloadThrottleControl runat=\"server\" width=\"100%\"></{0}:DownloadThrottleControl>")]
    [ToolboxBitmap(typeof(DownloadThrottleControl), "DownloadThrottleControl.DownloadThrottleControl.bmp")]
    [ControlBuilder(typeof(WebControlsCompositeControlBuilder))]
    [Designer(typeof(DownloadThrottleControlDesigner))]
    [ParseChildren(false)]
    [PersistChildren(true)]
    [Obsolete("This class will be removed or made internal to the platform.")]
    public class DownloadThrottleControl : WebControlsCompositeControl, IDownloadThrottleWindowConsumer, IHierarchy {

    /// <summary>
    /// Both the hidden field's ID and the suffix OnInit looks for in posted form keys. A key
    /// matches only if it is UniqueID, one separator character and "ToXml"; for UniqueID
    /// "ctl00$Throttle" that is "ctl00$Throttle$ToXml", 14 + 1 + 5 = 20 characters.
    /// </summary>
    private const string ToXmlFieldName = "ToXml";

    /// <summary>
    /// Raised only by the "save" callback, after the client's XML has been loaded into InputXml.
    /// </summary>
    public event DownloadThrottleEventHandler ChangesSaved;

    /// <summary>
    /// Filled from markup through AddParsedSubObject and from posted XML in OnInit, then added as
    /// rows of WindowTable and serialized by ToXml when no InputXml is loaded.
    /// </summary>
    private IList<DownloadThrottleWindow> _DownloadThrottleWindows = new List<DownloadThrottleWindow>();
    private ToolbarButtonControl DelButton = new ToolbarButtonControl();
    private ToolbarButtonControl AddButton = new ToolbarButtonControl();
    private HtmlSelect timeZoneSelect = new HtmlSelect();
    /// <summary>
    /// Localized strings for labels, tooltips and messages are looked up against the type that
    /// declares this field.
    /// </summary>
    private ResourceManager rm = new BrarezaResourceManager(MethodBase.GetCurrentMethod().ReflectedType);

    public DownloadThrottleControl() {
        // The base ScriptManager is used by GenerateToolbar and RenderBeginTag, so script
        // management must be on before those run.
        base.EnableScriptManager = true;
    }

	private bool _ReadOnly;
	public bool ReadOnly {
        get {
			return _ReadOnly;
		}
		set {
			_ReadOnly = value;
		}
	}

    private XmlDocument _InputXml = null;

	/// <summary>
	/// Lazily creates an empty document, so callers never get null. XmlResolver is null, so loading
	/// posted XML does not fetch external DTDs or entities. An empty document has no
	/// DocumentElement, which makes ToXml fall back to building XML from the windows.
	/// </summary>
	public XmlDocument InputXml {
        get {
            if(_InputXml == null) {
                _InputXml = new XmlDocument();
                _InputXml.XmlResolver = null;
            }
            return _InputXml;
        }
        set {
            _InputXml = value;
        }
    }

    /// <summary>
    /// The getter serializes whatever ToXml returns: the loaded InputXml if it has a root element,
    /// or else XML generated from the windows. The setter loads into InputXml, which then takes
    /// precedence in ToXml.
    /// </summary>
    public string InputXmlString {
        get {
            System.IO.StringWriter stringWriter = new System.IO.StringWriter();
            XmlTextWriter xtw = new XmlTextWriter(stringWriter);
            this.ToXml().WriteTo(xtw);
            return stringWriter.ToString();
        }

        set {
            InputXml.LoadXml(value);
        }
    }

    [
    Category("Content"),
    Description("Contains the DownloadThrottleControl's DownloadThrottleWindows")
	]
	public IList<DownloadThrottleWindow> DownloadThrottleWindows {
        get {
            return _DownloadThrottleWindows;
        }
        set {
            _DownloadThrottleWindows = value;
        }
    }

	private Unit _ContentHeight;
	[
	Category("Brareza"),
	Localizable(false),
	Bindable(true),
	DefaultValue(""),
	Description("Gets/Sets the height of the scrollable content area.")
		
	]
	public Unit ContentHeight {
        get {
			return _ContentHeight;		
		}
		set {
			_ContentHeight = value;
		}
	}

	private TimeZoneSetting _TimeZoneSetting;
	[
	Category("Brareza"),
	Localizable(false),
	Bindable(true),
	DefaultValue(""),
	Description("Gets the time zone setting used for this throttle.")	
	]
	public TimeZoneSetting TimeZoneSetting {
        get {
			return _TimeZoneSetting;		
		}
		set {
			_TimeZoneSetting = value;	
        }
	}

    protected override HtmlTextWriterTag TagKey {
        get {
            return HtmlTextWriterTag.Div;
        }
    }

	/// <summary>
	/// Created in GenerateToolbar during OnLoad and registered as a client object in
	/// RenderBeginTag, so OnLoad must run before rendering.
	/// </summary>
	ToolbarControl Toolbar;

    /// <summary>
    /// Builds the Add button, the Delete button (starting with its disabled icon), separators, and
    /// a time zone icon, label and dropdown. Click handlers are attached later in RenderBeginTag,
    /// and only when the control is not read-only. The dropdown is registered with the script
    /// manager so client script can reach it as timeZoneSelect.
    /// </summary>
    protected Control GenerateToolbar() {

        Toolbar = new ToolbarControl();
        Toolbar.EnableViewState = true;
        

        this.AddButton.Text = rm.GetString("AddWindow");
        this.AddButton.ToolTip = rm.GetString("ClickToAdd");
        this.AddButton.LeftIconUrl = WebControlsResourceDealer.GetWebControlsResourceLink("AddMaintainenceWindow.gif", "ToolbarControl");
        Toolbar.ToolbarButtons.Add(this.AddButton);
        Toolbar.ToolbarButtons.Add(new ToolbarSeparatorControl());

        this.DelButton.IconUrl = WebControlsResourceDealer.GetWebControlsResourceLink("icon_delete_disabled.gif", "ToolbarControl");
        Toolbar.ToolbarButtons.Add(this.DelButton);
        Toolbar.ToolbarButtons.Add(new ToolbarSeparatorControl());
    
        HtmlImage timeZoneImage = new HtmlImage();
        timeZoneImage.Src = WebControlsResourceDealer.GetWebControlsResourceLink("timezone.gif", "DurationSelectorControl");
        timeZoneImage.Style.Add(HtmlTextWriterStyle.VerticalAlign, "middle");
        timeZoneImage.Style.Add(HtmlTextWriterStyle.MarginRight, "5px");
        Toolbar.MiddleControls.Add(timeZoneImage);
    
        LabelControl timeZoneSelectLabel = new LabelControl();
        timeZoneSelectLabel.Style.Add(HtmlTextWriterStyle.FontSize, "11px");
        timeZoneSelectLabel.Text = rm.GetString("TimeZone") + ":";
        timeZoneSelectLabel.Style.Add(HtmlTextWriterStyle.PaddingRight, "2px");
        Toolbar.MiddleControls.Add(timeZoneSelectLabel);
    
        this.timeZoneSelect.ID = "timeZoneSelect";
        timeZoneSelect.Style.Add(HtmlTextWriterStyle.Height, "18px");    
        timeZoneSelect.Style.Add(HtmlTextWriterStyle.FontSize, ".9em");
        base.ScriptManager.ClientObjects.AddControl(this.timeZoneSelect.ID, this.timeZoneSelect, WebControlsScriptManager.ClientObject.ServerControlType.HtmlElement);
        
        // Add items to dropdown
        ListItem li = new ListItem();
        li.Text = rm.GetString("agentTime");
        // The option values match the TimeZoneSetting member names. OnPreRender relies on this
        // order, mapping Local to index 0 and Server to index 1.
        li.Value = "Local";
        ListItem li2 = new ListItem();
        li2.Text = rm.GetString("serverTime");
        li2.Value = "Server";

        this.timeZoneSelect.Items.Add( li );
        this.timeZoneSelect.Items.Add( li2 );
        
        Toolbar.MiddleControls.Add(this.timeZoneSelect);

        
        return Toolbar;
    }

	/// <summary>
	/// A loaded InputXml wins over the window list. Otherwise each window becomes one schedule
	/// element under a &lt;throttle&gt; root; with no windows the result is an empty
	/// &lt;throttle/&gt;.
	/// </summary>
	public XmlDocument ToXml() {
        if (_InputXml != null && _InputXml.DocumentElement != null) {
            return this.InputXml;
        }
        
        XmlDocument xd = new XmlDocument();
        XmlDocument triggerXd = new XmlDocument();
        XmlElement xeThrottle = xd.CreateElement("throttle");
        xd.AppendChild(xeThrottle);
        
        foreach( DownloadThrottleWindow throttlewindow in DownloadThrottleWindows ) {
            // Each window found, will have a schedule and trigger. it will be 
            // added to the end of the task xml
            	
            Schedule schedule = new Schedule();
            TriggerOnce triggerOnce = new TriggerOnce();
            triggerOnce.AtExactEventOnly = false;
        	
            // The start time is built as text, so StartHour 9 and StartMinute 5 give "9:5:00",
            // which parses as 09:05:00.
            triggerOnce.RunTime = TimeSpan.Parse( throttlewindow.StartHour + ":"  + throttlewindow.StartMinute + ":00" ) ;
        	
            // The duration is in minutes and wraps past midnight. For start 22:00 (1320) and end
            // 02:00 (120), 1440 - (1320 - 120) = 240 minutes. Equal start and end give a full
            // 1440-minute day.
            int endTotalMinutes = throttlewindow.EndHour * 60 + throttlewindow.EndMinute;
			int startTotalMinutes = throttlewindow.StartHour * 60 + throttlewindow.StartMinute;
			int durationTotal = 0;
			
			if( endTotalMinutes > startTotalMinutes ) {
				durationTotal = endTotalMinutes - startTotalMinutes;
			} else {
				durationTotal = 1440 /*24hrs*/ - ( startTotalMinutes - endTotalMinutes );
			} 

			triggerOnce.Duration = TimeSpan.FromMinutes( durationTotal );
						
            schedule.AddTrigger( triggerOnce );
        	
            // Add time zone mode
            switch (this.TimeZoneSetting) {
                case TimeZoneSetting.Local:
                    schedule.TimeZone = Schedule.TimeZoneMode.Local;
                    break;
                case TimeZoneSetting.Server:
                    schedule.TimeZone = Schedule.TimeZoneMode.Server;
                    break;
                case TimeZoneSetting.UTC:
                    schedule.TimeZone = Schedule.TimeZoneMode.GMT;
                    break;
            }

            // import the trigger from the window to the task xml
            triggerXd.LoadXml( schedule.ToXml() );
            XmlNode xn = xd.ImportNode( triggerXd.FirstChild, true );
            xeThrottle.AppendChild( xn );
        }
        
        return xd;
    }

	/// <summary>
	/// Runs before OnLoad, so windows restored from the posted XML exist when the rows are built.
	/// </summary>
	protected override void OnInit(EventArgs e) {
        // Generate downloadthrottlewindows from inputXML
        if (this.Page.IsPostBack) {
            foreach (string key in this.Page.Request.Form.Keys) {
                // The exact length test keeps out longer keys that share this prefix and suffix,
                // such as the field of a nested control.
                if (key.StartsWith(this.UniqueID) && key.EndsWith(ToXmlFieldName) && (key.Length == (this.UniqueID.Length + 1 + ToXmlFieldName.Length))) {
                    string inputXmlString = this.Page.Request.Form[key];
                    
                    if (!string.IsNullOrEmpty(inputXmlString)) {
                        InputXml.LoadXml(inputXmlString);
                        // Only the first schedule element supplies the time zone. An empty "tz"
                        // means Local; any other value is parsed case-insensitively into
                        // TimeZoneSetting.
                        if (InputXml != null && InputXml.OuterXml.Length > 0 && InputXml.GetElementsByTagName("schedule")[0] != null) {
                            string timeZone = InputXml.GetElementsByTagName("schedule")[0].Attributes["tz"].Value;
                            if (timeZone == string.Empty) {
                                this.TimeZoneSetting = TimeZoneSetting.Local;
                            }
                            else {
                                this.TimeZoneSetting = (TimeZoneSetting) Enum.Parse(typeof(TimeZoneSetting), timeZone, true);
                            }
       
                            // Every trigger element in the document becomes one window, whichever
                            // schedule it sits under. Only the hour and minute of the "at" value
                            // are kept.
                            XmlNodeList triggerXmlNodes = InputXml.GetElementsByTagName("trigger");
                            foreach (XmlElement xe in triggerXmlNodes) {
                                DownloadThrottleWindow dtw = new DownloadThrottleWindow();
                                dtw.StartHour = DateTime.Parse(xe.Attributes["at"].Value).Hour;
                                dtw.StartMinute = DateTime.Parse(xe.Attributes["at"].Value).Minute;
                                // TimeSpan.Parse rejects an hours part of 24 or more, so an
                                // "until" of "26:30:00" is rewritten as "1.2:30:00": Floor(26 /
                                // 24) = 1 day and 26 % 24 = 2 hours. The seconds become 00.
                                string dur = xe.Attributes["until"].Value;
                                string[] durRemovedDays = dur.Split(new char[] { ':' });
                                if (durRemovedDays.Length == 3) {
                                    int durHour = int.Parse(durRemovedDays[0]);
                                    if (durHour >= 24) {
                                        dur = string.Format("{0}.{1}:{2}:00", (int)System.Math.Floor((decimal)durHour / new decimal(24)), durHour % 24, durRemovedDays[1]);
                                    }
                                }
                                // TotalHours is truncated, so "1.2:30:00" gives 26.5, which
                                // becomes EndHour 26, with EndMinute 30.
                                dtw.EndHour = (int)TimeSpan.Parse(dur).TotalHours;
                                dtw.EndMinute = TimeSpan.Parse(dur).Minutes;
                                if (dtw.EndMinute >= 60) {
                                    dtw.EndHour += 1;
                                    dtw.EndMinute = dtw.EndMinute % 60;
                                }
                                // The amount must be an integer. The unit name is matched
                                // case-insensitively against ThrottlingUnits.
                                dtw.Amount = int.Parse(xe.Attributes["amount"].Value);
                                dtw.Unit = (ThrottlingUnits)Enum.Parse(typeof(ThrottlingUnits), xe.Attributes["unit"].Value, true);
                                DownloadThrottleWindows.Add(dtw);
                            }
                        }
                    }
                }
            }
        }

        // The callback control gets an ID unique to this instance and is never displayed. It is
        // added during init so it is part of the control tree when a callback request is
        // processed.
        Callback.ID = "callback" + this.ClientID;
        Callback.Style.Add(HtmlTextWriterStyle.Display, "none");
        Callback.Callback += new CallBack.CallbackEventHandler(this.Callback_Callback);
        this.Controls.Add(this.Callback);
        base.OnInit(e);
	}

    ComponentArt.Web.UI.CallBack Callback = new ComponentArt.Web.UI.CallBack();

    /// <summary>
    /// OuterTable holds the toolbar row and a bottom row. WindowTable sits inside the scrolling
    /// ContentDiv, with the header at index 0 and then one control per window.
    /// </summary>
    private HtmlTable OuterTable = new HtmlTable();
    private HtmlGenericControl msgHolder = new HtmlGenericControl();
    private HtmlGenericControl WindowTable = new HtmlGenericControl("table");
    private HtmlGenericControl ContentDiv = new HtmlGenericControl("div");

    /// <summary>
    /// The whole layout is rebuilt on every request. Windows are then added as rows after the
    /// header, and are added again in OnPreRender.
    /// </summary>
    protected override void OnLoad(EventArgs e) {
        using (CodeProfiler.StartProfiling(this.GetType().FullName, "OnLoad")) {
    
            this.Style.Add(HtmlTextWriterStyle.Position, "relative");
    
            OuterTable.Style.Add(HtmlTextWriterStyle.Width, "100%");
            OuterTable.Style.Add(HtmlTextWriterStyle.Position, "relative");
            OuterTable.Style.Add(HtmlTextWriterStyle.BorderCollapse, "collapse");
            OuterTable.Style.Add(HtmlTextWriterStyle.Margin, "0px");
    
            // Begin toolbar html and code
    
            HtmlTableRow toolbarRow = new HtmlTableRow();
            HtmlTableCell toolbarCell = new HtmlTableCell();
            toolbarCell.Attributes.Add("colspan", "3");
            toolbarCell.Style.Add(HtmlTextWriterStyle.Padding, "0px");
            toolbarCell.Controls.Add(this.GenerateToolbar());
            toolbarRow.Cells.Add(toolbarCell);
            // The toolbar row is inserted at index 0 so it stays above the bottom row added later.
            OuterTable.Rows.Insert(0, toolbarRow);
            
            // end toolbars html and code
    
            // begin script for columms header
            HtmlTableRow headerRow = new HtmlTableRow();
            HtmlTableCell timeCell = new HtmlTableCell();
            timeCell.InnerText = rm.GetString("start");
            timeCell.Style.Add(HtmlTextWriterStyle.BackgroundColor, "#e0dfe4");
            timeCell.Style.Add(HtmlTextWriterStyle.Color, "#6a6a68");
            timeCell.Style.Add("border", "1px solid darkgray");
            timeCell.Style.Add(HtmlTextWriterStyle.FontWeight, "bold");
            timeCell.Style.Add(HtmlTextWriterStyle.Padding, "5px");
            timeCell.Style.Add(HtmlTextWriterStyle.WhiteSpace, "nowrap");
            timeCell.Style.Add(HtmlTextWriterStyle.Width, "1%");
            headerRow.Cells.Add(timeCell);
            
            HtmlTableCell durationCell = new HtmlTableCell();
            durationCell.InnerText = rm.GetString("duration");
            durationCell.Style.Add(HtmlTextWriterStyle.BackgroundColor, "#e0dfe4");
            durationCell.Style.Add(HtmlTextWriterStyle.Color, "#6a6a68");
            durationCell.Style.Add("border", "1px solid darkgray");
            durationCell.Style.Add(HtmlTextWriterStyle.FontWeight, "bold");
            durationCell.Style.Add(HtmlTextWriterStyle.Padding, "5px");
            durationCell.Style.Add(HtmlTextWriterStyle.WhiteSpace, "nowrap");
            durationCell.Style.Add(HtmlTextWriterStyle.Width, "1%");
            headerRow.Cells.Add(durationCell);
            
            HtmlTableCell valueCell = new HtmlTableCell();
            valueCell.InnerText = rm.GetString("value");
            valueCell.Style.Add(HtmlTextWriterStyle.BackgroundColor, "#e0dfe4");
            valueCell.Style.Add(HtmlTextWriterStyle.Color, "#6a6a68");
            valueCell.Style.Add("border", "1px solid darkgray");
            valueCell.Style.Add(HtmlTextWriterStyle.FontWeight, "bold");
            valueCell.Style.Add(HtmlTextWriterStyle.Padding, "5px");
            valueCell.Style.Add(HtmlTextWriterStyle.WhiteSpace, "nowrap");
            valueCell.Style.Add(HtmlTextWriterStyle.Width, "1%");
            headerRow.Cells.Add( valueCell );
            
            HtmlTableCell unitCell = new HtmlTableCell();
            unitCell.InnerText = rm.GetString("unit");
            unitCell.Style.Add(HtmlTextWriterStyle.BackgroundColor, "#e0dfe4");
            unitCell.Style.Add(HtmlTextWriterStyle.Color, "#6a6a68");
            unitCell.Style.Add("border", "1px solid darkgray");
            unitCell.Style.Add(HtmlTextWriterStyle.FontWeight, "bold");
            unitCell.Style.Add(HtmlTextWriterStyle.Padding, "5px");
            unitCell.Style.Add(HtmlTextWriterStyle.WhiteSpace, "nowrap");
            // The other three columns are 1% wide and do not wrap, so they shrink to fit their
            // content and this column takes the remaining width.
            unitCell.Style.Add(HtmlTextWriterStyle.Width, "97%");
            headerRow.Cells.Add( unitCell );
    
            // end script for columns header
    
            HtmlTableRow bottomRow = new HtmlTableRow();
            bottomRow.Style.Add(HtmlTextWriterStyle.Position, "relative");
            HtmlTableCell bottomCell = new HtmlTableCell();
            bottomCell.Attributes.Add("colspan", "3");
            bottomCell.Style.Add("padding", "0px");
            bottomCell.Style.Add(HtmlTextWriterStyle.Position, "relative");
    
            ContentDiv.ID = "contentDiv";
            ContentDiv.Style.Add("margin", "0px");
            ContentDiv.Style.Add("padding", "0px");
            ContentDiv.Style.Add("border-bottom", "1px solid #dedede");
            ContentDiv.Style.Add("border-left", "1px solid #dedede");
            ContentDiv.Style.Add("height", ContentHeight.ToString());
            ContentDiv.Style.Add("position", "relative");
            ContentDiv.Style.Add(HtmlTextWriterStyle.Overflow, "auto");
            ContentDiv.Style.Add(HtmlTextWriterStyle.OverflowX, "hidden");
    
            WindowTable.ID = "windowTable";
            WindowTable.Style.Add(HtmlTextWriterStyle.Width, "100%");
            WindowTable.Style.Add(HtmlTextWriterStyle.BorderCollapse, "collapse");
            WindowTable.Style.Add(HtmlTextWriterStyle.Margin, "0px");
            WindowTable.Style.Add(HtmlTextWriterStyle.Position, "relative");
            
            // The header must be the first child of WindowTable, because
            // BuildDownloadThrottleWindowTableRows keeps index 0 when it clears rows.
            WindowTable.Controls.Add( headerRow );
            ContentDiv.Controls.Add( WindowTable );
    
            bottomCell.Controls.Add(ContentDiv);
            bottomRow.Cells.Add(bottomCell);
            OuterTable.Rows.Add(bottomRow);
            this.Controls.Add( OuterTable );
    
            // add outputted xml to inline input form field
            HtmlInputHidden inputXml = new HtmlInputHidden();
            // ASP.NET renders the field's name as UniqueID plus a separator plus "ToXml", which is
            // the key OnInit looks for on the next postback.
            inputXml.ID = ToXmlFieldName;
            inputXml.Name = inputXml.ID;
            
            // This is InputXml's text, not ToXml's output, so the field stays empty until XML has
            // been loaded from a postback or a save.
            inputXml.Value = this.InputXml.OuterXml;
    
            this.Controls.Add(inputXml);
    
            this.BuildDownloadThrottleWindowTableRows(false);
    
            base.OnLoad(e);
        }
    }

    /// <summary>
    /// With clearing on, every child after the header is removed, and the window list is emptied
    /// only if InputXml has content. Each window then gets this control as ParentControl and is
    /// appended to WindowTable. ASP.NET detaches a control from its current parent when it is
    /// added, so repeated calls move rows instead of duplicating them.
    /// </summary>
    private void BuildDownloadThrottleWindowTableRows( bool ClearExistingRows ) {
        if ( ClearExistingRows ) {
            // Clear the current rows out
            while( this.WindowTable.Controls.Count > 1 ) {
                // the first control is the header.
                this.WindowTable.Controls.RemoveAt(1); // 1 because this only finds real rows
            }

            if( this.InputXml.OuterXml != string.Empty ) {
                this.DownloadThrottleWindows.Clear();
            }
        }

        // build the new rows
        foreach( DownloadThrottleWindow dtw in DownloadThrottleWindows ) {
            dtw.ParentControl = this;
            this.WindowTable.Controls.Add(dtw);
        }
    }
    
    /// <summary>
    /// Runs after any postback events and callbacks, so windows added by then appear. Settings
    /// other than Local and Server leave the dropdown selection as it is.
    /// </summary>
    protected override void OnPreRender(EventArgs e) {
        // Build and render the DownloadThrottleWindows
        this.BuildDownloadThrottleWindowTableRows( false );

        // Set the time zone
        switch( this.TimeZoneSetting ) {
            case TimeZoneSetting.Local:
                this.timeZoneSelect.SelectedIndex = 0;
                break;
            case TimeZoneSetting.Server:
                this.timeZoneSelect.SelectedIndex = 1;
                break;
        }

        base.OnPreRender (e);
    }

	/// <summary>
	/// With ParseChildren(false), each nested markup element reaches this method. Only throttle
	/// windows are kept; anything else throws, naming its type.
	/// </summary>
	protected override void AddParsedSubObject(object obj) {
		if (obj is DownloadThrottleWindow ) {
            this.DownloadThrottleWindows.Add((DownloadThrottleWindow) obj);
        }
        else {
            throw new ArgumentException("Only download throttle window controls may be added to the download throttle control.  Error caused by " + obj.GetType().ToString());
		}
	}

	private DownloadThrottleWindow startEndWindow = new DownloadThrottleWindow();

    /// <summary>
    /// Runs at render time, after OnLoad has created the toolbar, buttons and dropdown. It either
    /// disables the controls or attaches their client handlers, then registers the client object's
    /// members and initial values.
    /// </summary>
    public override void RenderBeginTag(HtmlTextWriter writer) {
        // After every callback returns, the client object's callbackComplete runs.
        Callback.ClientEvents.CallbackComplete = new ClientEvent("function(){" + ClientID + ".callbackComplete();}");

        if ( this.ReadOnly ) {
            this.AddButton.Enabled = false;
            this.DelButton.Enabled = false;
            this.timeZoneSelect.Disabled = true;
            this.startEndWindow.ReadOnly = this.ReadOnly;
        }
        else {
            // add event to reload privzone/maint window(s) when selecting server/local timezone dropdown from throttle window
            ScriptManager.ClientEvents.Add(this.timeZoneSelect, "change", "#thisObj.timeZoneSetting = "
                        + "#thisObj.timeZoneSelect.options[#thisObj.timeZoneSelect.selectedIndex].value; "
                        + "#thisObj.toXml();");
    
            // Changing the time zone on the form is a dirty operation
            ScriptManager.ClientEvents.Add(this.timeZoneSelect, "change", "if ( window.pageDirtyCtrl ) { window.pageDirtyCtrl.setDirty( true ); }");
            // Add a script event for the add button
            this.AddButton.ClientSideOnClick = ClientID + ".startAdd";
    
            // Add a script event for the delete button
            this.DelButton.ClientSideOnClick = ClientID + ".deleteWindow";
	    }

        this.DelButton.ID = "DelButton" + this.ClientID;
        
        ScriptManager.ClientObjects.AddControl("contentDiv", ContentDiv, WebControlsScriptManager.ClientObject.ServerControlType.HtmlElement);
        ScriptManager.ClientObjects.AddControl("windowTable", WindowTable, WebControlsScriptManager.ClientObject.ServerControlType.HtmlElement);
        ScriptManager.ClientObjects.AddControl("toolbar", Toolbar, WebControlsScriptManager.ClientObject.ServerControlType.ClientObject);
        ScriptManager.ClientObjects.AddControl("callback", Callback, WebControlsScriptManager.ClientObject.ServerControlType.ClientObject);

        ScriptManager.ClientObjects.ExecuteScript("DownloadThrottleControlsArray.push(#thisObj);");
        // The name is wrapped in single quotes so the client receives a string literal such as
        // 'Server'.
        ScriptManager.ClientObjects.ModifyClientObject("timeZoneSetting", "'" + this.TimeZoneSetting.ToString() + "'");
        ScriptManager.ClientObjects.ModifyClientObject("loadingTemplate", "\"<div style='white-space: nowrap; text-align: center; padding: 10px; background-color: lightgrey;'>" +
                                                       "<span style='padding: 5px; border: 1px solid gray; background-color: white;'>" +
                                                       "<img src='" + WebControlsResourceDealer.GetWebControlsResourceLink("spinner.gif", "TabHostControl") + "' style='display: inline; vertical-align: middle; border-width: 0px;' /> " +
                                                       rm.GetString("loading") + "...</span></div>\"");

        // Client script refers to this control's object by ClientID, as in ClientID + ".startAdd",
        // so the outer div is rendered with a "_dom" suffix to keep its element id distinct. The
        // suffix is stripped again straight after rendering.
        ID = ID + "_dom";
        base.RenderBeginTag (writer);
        ID = ID.Replace("_dom", "");
    }

///////////////////////////////////////////////////////////////////////////////////////////////////////
//////////////////////////////
/////////////////////////////                CALLBACKS
////////////////////////////
///////////////////////////////////////////////////////////////////////////////////////////

    string operation;
    string RequestingControlId = null;
    DownloadThrottleWindow AjaxWindow = null;

    /// <summary>
    /// The client sends one string whose fields are separated by "#~#": the operation, then the
    /// initiating control's ID, and for "save" the time zone name and the XML, as in
    /// "save#~#ctl1#~#Server#~#&lt;throttle/&gt;". Any other operation writes empty output.
    /// </summary>
    private void Callback_Callback(object sender, CallBackEventArgs e) {
        // The parameter is the extra argument we sent from the client when initiating 
        // this callback
        string[] args = (e.Parameter.Split( new string[] { "#~#" }, StringSplitOptions.None));
        operation = (string) args[0];
        string InitiatingControlID = (string)args[1];

        string OutputString = "";

        // operation is being made while adding a window
        if( this.operation == "add" ) {

            this.RequestingControlId = InitiatingControlID;
            // The new window takes the first five digits of a random non-negative integer as its
            // ID. It is added to WindowTable before rendering so its ClientID is resolved under
            // this control.
            this.AjaxWindow = new DownloadThrottleWindow();
            AjaxWindow.ID = new Random().Next().ToString().Substring(0,5);
            AjaxWindow.ParentControl = this;
            this.WindowTable.Controls.Add( AjaxWindow );

            // Render exactly like paint
            System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
            System.IO.StringWriter stringWriter = new System.IO.StringWriter( stringBuilder );

            HtmlTextWriter htmlWriter = new HtmlTextWriter( stringWriter );
            AjaxWindow.RenderControl( htmlWriter );

			// The script marks the response as an "add" and passes the new window's client ID, so
			// the client can find the row it inserts.
			OutputString = "<script type='text/javascript'>window.cart_calendar_kernel_needs_reloading = true; " + this.ClientID + ".callbackType = 'add';" + this.ClientID + ".newWindowId = '" + this.AjaxWindow.ClientID + "';</script>";
		    // The window renders as a row of WindowTable, so its markup is wrapped in a table for
		    // the response.
		    OutputString = OutputString + "<table>" + stringBuilder.ToString() + "</table>";
        }

        // operation is being made while saving the throttle
        if( this.operation == "save" ) {
            this.RequestingControlId = InitiatingControlID;
            // Unlike OnInit, this parse is case-sensitive, so the name must match a
            // TimeZoneSetting member exactly, such as "Server".
            this.TimeZoneSetting = (TimeZoneSetting)Enum.Parse(typeof(TimeZoneSetting), args[2]);
			// Loading the client's XML gives InputXml a root element, so later ToXml and
			// InputXmlString calls return this XML rather than building it from the windows.
			InputXml.LoadXml(args[3]);
			BuildDownloadThrottleWindowTableRows(false);
			if (ChangesSaved != null) {
				ChangesSaved(this, EventArgs.Empty);
			}

			string SaveSuccessString = rm.GetString("SaveSuccess");
            // The response is the script that marks it as a "save", followed by the localized
            // success text.
            OutputString = "<script type='text/javascript'>" + this.ClientID + ".callbackType = 'save';</script>";
			OutputString += SaveSuccessString;
        }

        e.Output.Write( OutputString );
    }
}
}
