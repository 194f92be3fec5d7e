/*
 * Edits a schedule of daily time windows as a server control and converts it to and from schedule
 * XML. Posted or callback XML is loaded into InputXml. BuildMaintenanceWindowTableRows parses that
 * XML's schedule element and its trigger elements into MaintenanceWindowControl rows of the window
 * table, and ToXml turns those rows back into Schedule triggers. The lifecycle order matters:
 * OnInit reads the posted hidden field and wires the CallBack, OnLoad builds the table, toolbar
 * and hidden field, OnPreRender rebuilds the rows from InputXml, and RenderBeginTag pushes client
 * settings and event scripts through ScriptManager. The CallBack handler serves add requests by
 * rendering a new blank window, and save requests by reloading XML and raising ChangesSaved.
 */
using System;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.ComponentModel;
using System.Xml;
using System.Resources;
using System.Reflection;
using System.Runtime.InteropServices;
using Brareza.WebControls.Secure;
using System.Collections;
using System.Web.UI.HtmlControls;
using Brareza.Common.Scheduling;
using System.Drawing;
using ComponentArt.Web.UI;
using Brareza.Profiling.CodeProfiling;
using System.Text.RegularExpressions;
using System.IO;
using System.Text;

namespace Brareza.WebControls
{
    /// <summary>
    /// Sets Triggers on a schedule.
    /// </summary>
    [ParseChildren(false)]
    [RenderCssAndJSFiles(false, true)]
    [PersistChildren(true)]
    [ToolboxBitmap(typeof(DurationSelectorControl), "DurationSelectorControl.DurationSelectorControl.bmp")]
    [Designer(typeof(DurationSelectorControlDesigner))]
    [ToolboxData("<{0}:DurationSelectorControl runat=\"server\" width=\"100%\"></{0}:DurationSelectorControl>")]
    [Guid("825A9A34-25A4-4af6-ADBE-6CEF0880D597")]
    [ControlBuilder(typeof(BrarezaCompositeControlBuilder))]
    public class DurationSelectorControl : BrarezaCompositeControl, IMaintenanceWindowConsumer, IHierarchy
    {
        /// <summary>
        /// Suffix of the hidden field that carries schedule XML. OnLoad gives the hidden input this
        /// ID, and OnInit looks for a posted form key made of UniqueID, one separator character and
        /// this suffix.
        /// </summary>
        private const string ToXmlFieldName = "ToXml";

        private bool _ReadOnly;
        
        private PageDirtyControl _PageDirtyControl;

        /// <summary>
        /// Read only by EnableEndDate, as its fallback when ViewState holds no entry. The setter
        /// keeps it in step with the ViewState value.
        /// </summary>
        private HtmlInputCheckBox EndDisable = new HtmlInputCheckBox();
        private HtmlTable OuterTable = new HtmlTable();
        private HtmlGenericControl msgHolder = new HtmlGenericControl();
        /// <summary>
        /// Rendered as a table element. Its first child is the header row added in OnLoad, and
        /// BuildMaintenanceWindowTableRows keeps that child while removing every window row after
        /// it.
        /// </summary>
        private HtmlGenericControl WindowTable = new HtmlGenericControl("table");
        private HtmlInputButton ApplyButton = new HtmlInputButton();

        // This attribute is properly expressed here for the Designer.
        [Category("Brareza")]
        [Description("The Start date of the duration selector")]
        [DefaultValue("")]
        [Bindable(true)]
        [Localizable(false)]
        public DateTime StartDate
        {
            get { return _StartDate; }
            set { _StartDate = value; }
        }
        DateTime _StartDate = DateTime.Today;

        // This attribute is properly expressed here for the Designer.
        [Category("Brareza")]
        [Description("The End date of the maintenance window.")]
        [DefaultValue("")]
        [Bindable(true)]
        [Localizable(false)]
        public DateTime EndDate
        {
            get { return _EndDate; }
            set { _EndDate = value; }
        }
        DateTime _EndDate = DateTime.Today;



        // This attribute is properly expressed here for the Designer.
        [Category("Brareza")]
        [Description("Gets/Sets whether to enable the end date of the duration selector")]
        [DefaultValue("")]
        [Bindable(true)]
        [Localizable(false)]
        public bool EnableEndDate
        {
            get
            {
                // Until a value is stored in ViewState, the checkbox state is returned, and the
                // checkbox starts unchecked, so the end date is off by default.
                // BuildMaintenanceWindowTableRows sets this from whether the schedule element has
                // an end attribute.
                if (ViewState["EnableEndDate"] == null)
                    return EndDisable.Checked;
                return (bool)ViewState["EnableEndDate"];
            }
            set
            {
                ViewState["EnableEndDate"] = value;
                EndDisable.Checked = value;
            }
        }
        
        
        /// <summary>
        /// Gets/Sets the PageDirtyControl to use with this control
        /// </summary>
        [Category("Brareza")]
        [Description("Gets/Sets the PageDirtyControl to use with this control")]
        [DefaultValue("")]
        [Bindable(true)]
        [Localizable(false)]
        [Obsolete("This property no longer does anything. Use EnableSettingPageDirtyOnChange in conjunction with a PageDirtyControl on the page.")]
        public PageDirtyControl PageDirtyControl
        {
            get { return _PageDirtyControl; }
            set
            {
                // The previous control is removed from Controls before the new one is stored. The
                // new one is not added to Controls here.
                Controls.Remove(_PageDirtyControl);
                _PageDirtyControl = value;
            }
        }

        public bool ReadOnly
        {
            get { return _ReadOnly; }
            set { _ReadOnly = value; }
        }

        /// <summary>
        /// XML Document that stores the mainenance window data.
        /// </summary>
        public System.Xml.XmlDocument InputXml
        {
            get
            {
                // Created lazily as an empty document, so this getter never returns null. An empty
                // document has an empty OuterXml, which BuildMaintenanceWindowTableRows treats as
                // having no schedule.
                if (_InputXml == null)
                {
                    _InputXml = new XmlDocument();
                
                }
                return _InputXml;
            }
            set { _InputXml = value; }
        }
        private XmlDocument _InputXml;

        /// <summary>
        /// This property just wraps InputXml (which used to be a string) for backward-compatibility.
        /// </summary>
        public string InputXmlString
        {
            get 
            {
                // Serialises the result of ToXml, not InputXml itself, so reading this property
                // also rebuilds the window rows from InputXml.
                StringWriter stringWriter = new StringWriter();
                XmlTextWriter writer = new XmlTextWriter(stringWriter);
                ToXml().WriteTo(writer);
                return stringWriter.ToString(); 
            }
            set 
            { InputXml.LoadXml(value); }
        }

        HtmlSelect timeZoneSelect = new HtmlSelect();
        ToolbarButtonControl advancedButton = new ToolbarButtonControl();
        HtmlGenericControl advPageConfDiv = new HtmlGenericControl("div");


        /// <summary>
        /// A collection of MaintenanceWindowControls this control uses.
        /// </summary>
        [Category("Content")]
        [Description("Contains the DurationSelector's MaintenanceWindowControls")]
        public IList<MaintenanceWindowControl> MaintenanceWindows
        {
            get { return _MaintenanceWindows; }
            set { _MaintenanceWindows = value; }
        }
        /// <summary>
        /// Filled from markup through AddParsedSubObject and from InputXml triggers.
        /// BuildMaintenanceWindowTableRows clears and refills it only when InputXml has content.
        /// </summary>
        private IList<MaintenanceWindowControl> _MaintenanceWindows = new List<MaintenanceWindowControl>();

        /// <summary>
        /// Gets/Sets whether to show the save changes button
        /// </summary>
        public bool ShowSaveChangesButton = true;

        /// <summary>
        /// Gets/Sets whether to mark the page dirty on changes
        /// </summary>
        [Category("Behavior")]
        [Description("Gets/Sets whether to mark the page dirty on changes")]
        public bool EnableSettingPageDirtyOnChange
        {
            get { return _EnableSettingPageDirtyOnChange; }
            set { _EnableSettingPageDirtyOnChange = value; }
        }
        /// <summary>
        /// Copied to every window row in BuildMaintenanceWindowTableRows and to startEndWindow in
        /// OnPreRender. In RenderBeginTag it also decides whether the time zone change script sets
        /// the page dirty and whether setPageDirty is sent.
        /// </summary>
        private bool _EnableSettingPageDirtyOnChange = true;

        /// <summary>
        /// Gets/Sets a function to run when changes are made.
        /// </summary>
        [Description("Gets/Sets a function to run when changes are made.")]
        public string ClientSideOnChange
        {
            get { return _ClientSideOnChange; }
            set { _ClientSideOnChange = value; }
        }
        /// <summary>
        /// Passed unchanged to each window row. When it is not empty, RenderBeginTag writes it as
        /// the clientSideOnChange client setting without surrounding quotes, unlike the string
        /// settings there, so it is written as script text.
        /// </summary>
        string _ClientSideOnChange;

        /// <summary>
        /// Gets/Sets the height of the scrollable content area.
        /// </summary>
        [Description("Gets/Sets the height of the scrollable content area.")]
        [Category("Brareza")]
        [Bindable(true)]
        [Localizable(false)]
        [DefaultValue("")]
        public Unit ContentHeight
        {
            get { return _ContentHeight; }
            set { _ContentHeight = value; }
        }
        /// <summary>
        /// Written into the content div's height style in OnLoad through Unit.ToString, which gives
        /// CSS text such as 200px.
        /// </summary>
        Unit _ContentHeight;


        /// <summary>
        /// Gets the time zone setting used for this duration.
        /// </summary>
        [Category("Brareza")]
        [Description("Gets the time zone setting used for this duration.")]
        [DefaultValue("")]
        [Bindable(true)]
        [Localizable(false)]
        public TimeZoneSetting TimeZoneSetting
        {
            get { return _TimeZoneSetting; }
            set { _TimeZoneSetting = value; }
        }
        /// <summary>
        /// Set from the tz attribute of posted or loaded XML, or from the time zone part of a save
        /// callback, and an empty tz means Local. ToXml maps it to Schedule.TimeZoneMode, and
        /// GenerateToolbar preselects the matching option.
        /// </summary>
        TimeZoneSetting _TimeZoneSetting;

        protected override HtmlTextWriterTag TagKey
        {
            get { return HtmlTextWriterTag.Div; }
        }

        
        #region virtual window control edits
        VirtualWindowControl advancedWindow = new VirtualWindowControl();
        HtmlInputButton okButton3 = new HtmlInputButton();
        HtmlInputButton cancelButton3 = new HtmlInputButton();

        /// <summary>
        /// Shown inside the advanced dialog to edit the schedule's start and end dates. OnPreRender
        /// copies StartDate, EndDate and EnableEndDate into it after the rows are rebuilt.
        /// </summary>
        MaintenanceWindowControl startEndWindow = new MaintenanceWindowControl();
        #endregion
        /// <summary>
        /// Field initialisers run inside this class's constructor, so
        /// GetCurrentMethod().ReflectedType is DurationSelectorControl. Localized strings such as
        /// AddWindow therefore come from resources named after this type.
        /// </summary>
        private ResourceManager rm = new ResourceManager(MethodInfo.GetCurrentMethod().ReflectedType);
        private ToolbarButtonControl DelButton = new ToolbarButtonControl();
        private ToolbarButtonControl AddButton = new ToolbarButtonControl();

        private HtmlGenericControl ContentDiv = new HtmlGenericControl("div");
        /// <summary>
        /// Carries client round trips for add and save requests. OnInit gives it the ID cb1, hides
        /// it with display none and hooks Callback_Callback.
        /// </summary>
        private CallBack Callback = new CallBack();

        /// <summary>
        /// Assigned only in GenerateToolbar, which OnLoad calls before RenderBeginTag registers
        /// this as the toolbar client object.
        /// </summary>
        private ToolbarControl Toolbar;

        /// <summary>
        /// Creates and returns the toolbar.
        /// </summary>
        protected Control GenerateToolbar()
        {

            // Builds the add button, the delete button, the time zone select and the advanced
            // button. The preselected option depends on TimeZoneSetting, so this needs to run
            // after OnInit and the row build have applied any tz attribute.
            Toolbar = new ToolbarControl();
            Toolbar.EnableViewState = true;

            AddButton.Text = rm.GetString("AddWindow");
            AddButton.ToolTip = rm.GetString("ClickToAdd");
            AddButton.LeftIconUrl = ResourceDealer.GetResourceLink("AddMaintainenceWindow.gif", "ToolbarControl");
            Toolbar.ToolbarButtons.Add(AddButton);
            this.Toolbar.ToolbarButtons.Add(new ToolbarSeparatorControl());

            DelButton.IconUrl = ResourceDealer.GetResourceLink("icon_delete.gif", "ToolbarControl");
            DelButton.IconHoverUrl = ResourceDealer.GetResourceLink("icon_delete_hover.gif", "ToolbarControl");
            DelButton.DisabledIconUrl = ResourceDealer.GetResourceLink("icon_delete_disabled.gif", "ToolbarControl");
            // Delete starts disabled here. RenderBeginTag registers it as the delButton client
            // object and, unless ReadOnly, sets its click target to deleteWindow.
            DelButton.Enabled = false;
            Toolbar.ToolbarButtons.Add(DelButton);

            Toolbar.ToolbarButtons.Add(new ToolbarSeparatorControl());


            HtmlImage timeIcon = new HtmlImage();
            timeIcon.Src = ResourceDealer.GetResourceLink("timezone.gif", "DurationSelectorControl");
            timeIcon.Style.Add(HtmlTextWriterStyle.VerticalAlign, "middle");
            timeIcon.Style.Add(HtmlTextWriterStyle.MarginRight, "5px");

            Toolbar.MiddleControls.Add(timeIcon);

            LabelControl timeZoneLabel = new LabelControl();
            timeZoneLabel.Style.Add(HtmlTextWriterStyle.FontSize, "11px");
            timeZoneLabel.Text = rm.GetString("TimeZone") + ":";
            timeZoneLabel.Style.Add(HtmlTextWriterStyle.PaddingRight, "2px");
            Toolbar.MiddleControls.Add(timeZoneLabel);

            timeZoneSelect.ID = "timeZoneSelect";
            
            timeZoneSelect.Style.Add(HtmlTextWriterStyle.Height, "18px");
            timeZoneSelect.Style.Add(HtmlTextWriterStyle.FontSize, "11px");

            ScriptManager.ClientObjects.AddControl("timeZoneSelect", 
                this.timeZoneSelect, 
                ScriptManager.ClientObject.ServerControlType.HtmlElement);


            ListItem timeItem = new ListItem();
            timeItem.Text = rm.GetString("agentTime");
            // Option values match TimeZoneSetting member names, so the value the client sends back
            // in a save callback can be parsed with Enum.Parse. At most one option is preselected,
            // and none is if TimeZoneSetting matches none of the three.
            timeItem.Value = "Local";
            if (this.TimeZoneSetting == TimeZoneSetting.Local)
                timeItem.Selected = true;
            timeZoneSelect.Items.Add(timeItem);

            ListItem serverItem = new ListItem();
            serverItem.Text = rm.GetString("serverTime");
            serverItem.Value = "Server";
            if (this.TimeZoneSetting == TimeZoneSetting.Server)
                serverItem.Selected = true;
            timeZoneSelect.Items.Add(serverItem);

            ListItem utcItem = new ListItem();
            utcItem.Text = rm.GetString("utcTime");
            utcItem.Value = "UTC";
            if (this.TimeZoneSetting == TimeZoneSetting.UTC)
                utcItem.Selected = true;
            timeZoneSelect.Items.Add(utcItem);

            Toolbar.MiddleControls.Add(timeZoneSelect);

            advancedButton.Text = rm.GetString("advanced");
            advancedButton.ToolTip = rm.GetString("advancedclick");
            advancedButton.LeftIconUrl = ResourceDealer.GetResourceLink("AdvancedToolbar.gif", "ToolbarControl");

            ScriptManager.ClientObjects.AddControl("advancedButton",
                this.advancedButton,
                ScriptManager.ClientObject.ServerControlType.ClientObject);

            // A client-side check queued through ScriptManager: when the client's window array is
            // empty, the advanced button starts disabled.
            ScriptManager.ClientObjects.ExecuteScript("if(#thisObj.MaintenanceWindowControlsArray.length == 0)#thisObj.advancedButton.disabled = true;");

            Toolbar.RightControls.Add(advancedButton);


            return Toolbar;
        }
        #region ChangesSaved
        /// <summary>
        /// Raised only from a save callback, after InputXml and the rows have been rebuilt from the
        /// client's XML. The sender is this control and the argument is EventArgs.Empty.
        /// </summary>
        public event DurationSelectorEventHandler ChangesSaved;
        private void Callback_Callback(object sender, CallBackEventArgs e)
        {
            string parameter = e.Parameter;

            // The parameter is split on the #~# token. Part 0 is the operation and part 1 the
            // requesting control ID. For a save, part 2 is a TimeZoneSetting name and part 3 the
            // schedule XML, so save#~#x#~#UTC#~#<schedule .../> sets UTC, loads that XML and
            // rebuilds the rows. Any other operation writes an empty string.
            string[] paramSplit = parameter.Split(new string[] { "#~#" }, StringSplitOptions.None);
            operation = paramSplit[0];
            string requestingControlId = paramSplit[1];
            string output = "";
            if (operation == "add")
            {
                RequestingControlId = requestingControlId;
                AjaxWindow = new MaintenanceWindowControl();
                // The new window's ID is the first five digits of a random number. The window is
                // added to WindowTable so its ClientID is formed inside this control before it
                // renders. It is not added to MaintenanceWindows, so the server keeps it only for
                // this callback.
                AjaxWindow.ID = new Random().Next().ToString().Substring(0,5);
                AjaxWindow.OperatingMode = MaintenanceWindowModes.Nested;
                AjaxWindow.ParentControl = this;
                AjaxWindow.WindowType = MaintenanceWindowType.MaintenanceWindow;
                AjaxWindow.EnableInternalRepeat = false;
                AjaxWindow.EnableInlineRepeatText = false;
                AjaxWindow.EnableRepeatCell = true;
                AjaxWindow.EnableStartEndCell = false;
                WindowTable.Controls.Add(AjaxWindow);
                
                StringBuilder stringBuilder = new StringBuilder();
                StringWriter stringWriter = new StringWriter(stringBuilder);
                HtmlTextWriter textWriter = new HtmlTextWriter(stringWriter);
                 
                AjaxWindow.RenderControl(textWriter);

                // Sets callbackType to add and newWindowId on the client object named by ClientID.
                // These are values that the callbackComplete handler wired in RenderBeginTag can
                // read. The rendered row is wrapped in a table element, matching WindowTable, the
                // table it was rendered under.
                output = "<script type='text/javascript'>window.cart_calendar_kernel_needs_reloading = true; " + this.ClientID + ".callbackType = 'add';" + this.ClientID + ".newWindowId = '" + AjaxWindow.ClientID + "';</script>";
                output += "<table>" + stringBuilder.ToString() + "</table>";
            }
            else if (operation == "save")
            {
                RequestingControlId = requestingControlId;

                this.TimeZoneSetting = (TimeZoneSetting)Enum.Parse(typeof(TimeZoneSetting), paramSplit[2]);
                // With XmlResolver set to null, LoadXml resolves no external resources while it
                // parses the client-sent text.
                InputXml.XmlResolver = null;
                InputXml.LoadXml(paramSplit[3]);
                // Passing true removes the old rows and, because the loaded XML is not empty,
                // clears MaintenanceWindows. It then rebuilds both from the triggers before
                // ChangesSaved handlers run, so handlers see the saved state.
                BuildMaintenanceWindowTableRows(true);

                

                if (ChangesSaved != null)
                    ChangesSaved(this, EventArgs.Empty);

               // On a save, the localized success text is the whole callback output.
               string changesAreSavedText = rm.GetString("SaveSuccess");

               output += changesAreSavedText;
            }

            e.Output.Write(output);
        }
        #endregion ChangesSaved

        private MaintenanceWindowControl AjaxWindow;
        private string RequestingControlId;
        private string operation;

        public DurationSelectorControl()
        {
            EnableScriptManager = true;
        }

        #region Ajax Duration
        /// <summary>
        /// Rebuilds the rows from InputXml first; the InputXml getter never returns null, so this
        /// always happens. It then makes one Schedule trigger per window row, applies the time zone
        /// and dates, and returns the schedule's Extended XML as a new document.
        /// </summary>
        public XmlDocument ToXml()
        {
            if (InputXml != null)
                BuildMaintenanceWindowTableRows(true);
            
            Schedule schedule = new Schedule();

            XmlDocument doc = new XmlDocument();

            
            foreach (MaintenanceWindowControl mwc in MaintenanceWindows)
            {

                // TriggerOnce is the fallback when RepeatType matches no case. Each case copies
                // only the selections its trigger type uses, casting the window's collections to
                // List.
                Brareza.Common.Scheduling.TriggerByTime trigger = new TriggerOnce();
                switch (mwc.RepeatType)
                {
                    case RepeatType.Daily:
                        trigger = new TriggerDaily();
                        break;
                    case RepeatType.Weekly:
                        trigger = new TriggerWeekly();
                        ((TriggerWeekly)trigger).DaysToRun = (List<DayOfWeek>)mwc.SelectedWeekDays;
                        break;
                    case RepeatType.MonthlyByWeek:
                        trigger = new TriggerMonthlyByWeek();
                        ((TriggerMonthlyByWeek)trigger).DaysToRun = (List<DayOfWeek>)mwc.SelectedWeekDays;
                        ((TriggerMonthlyByWeek)trigger).WeeksToRun = (List<Brareza.Common.Scheduling.WeekOfMonth>)mwc.SelectedWeeks;
                        break;
                    case RepeatType.MonthlyByDate:
                        trigger = new TriggerMonthlyByDate();
                        ((TriggerMonthlyByDate)trigger).DatesToRun = (List<int>)mwc.SelectedDates;
                        break;
                    case RepeatType.YearlyByWeek:
                        trigger = new TriggerYearlyByWeek();
                        ((TriggerYearlyByWeek)trigger).DaysToRun = (List<DayOfWeek>)mwc.SelectedWeekDays;
                        ((TriggerYearlyByWeek)trigger).WeeksToRun = (List<Brareza.Common.Scheduling.WeekOfMonth>)mwc.SelectedWeeks;
                        ((TriggerYearlyByWeek)trigger).MonthsToRun = (List<Brareza.Common.Scheduling.Month>)mwc.SelectedMonths;
                        break;
                    case RepeatType.YearlyByDate:
                        trigger = new TriggerYearlyByDate();
                        ((TriggerYearlyByDate)trigger).MonthsToRun = (List<Brareza.Common.Scheduling.Month>)mwc.SelectedMonths;
                        ((TriggerYearlyByDate)trigger).DatesToRun = (List<int>)mwc.SelectedDates;
                        break;
                    case RepeatType.Once:
                        trigger = new TriggerOnce();
                        break;
                }

                // Each trigger fires only at its exact start time, has no repetition within the
                // window, and runs for the computed duration.
                trigger.AtExactEventOnly = true;
                trigger.RunTime = new TimeSpan(mwc.StartHour, mwc.StartMinute, 0);

                // Start and end become minutes since midnight, and an end at or before the start
                // wraps past midnight. For 22:30 to 01:15, start is 1350 and end is 75, so the
                // duration is 1440 - 1275 = 165 minutes, stored as 2 hours 45 minutes. Equal start
                // and end give 1440 minutes, a full 24 hours.
                int endTime = (mwc.EndHour * 60) + mwc.EndMinute;
                int startTime = (mwc.StartHour * 60) + mwc.StartMinute;
                
                int duration = 0;
                
                if (endTime > startTime)
                    duration = endTime - startTime;

                else
                    duration = (1440) - (startTime - endTime);

                trigger.Duration = new TimeSpan(duration / 60,duration % 60, 0);
                trigger.Repetition = new TimeSpan(0, 0, 0);
                schedule.AddTrigger(trigger);
            }

            // A TimeZoneSetting outside these three cases leaves the schedule's TimeZone as
            // Schedule sets it.
            switch (TimeZoneSetting)
            {
                case TimeZoneSetting.Local:
                    schedule.TimeZone = Schedule.TimeZoneMode.Local;
                    break;
                case TimeZoneSetting.Server:
                    schedule.TimeZone = Schedule.TimeZoneMode.Server;
                    break;
                case TimeZoneSetting.UTC:
                    schedule.TimeZone = Schedule.TimeZoneMode.UTC;
                    break;


            }

            schedule.StartDate = this.StartDate;
            // EndDate is passed to the schedule only when EnableEndDate is true; StartDate is
            // always passed.
            if (EnableEndDate)
                schedule.EndDate = this.EndDate;

            // The Extended format string is parsed into a fresh document, so the result is
            // separate from InputXml.
            doc.LoadXml(schedule.ToXml(Schedule.XmlFormat.Extended));
            return doc;
        }
        #endregion Ajax Duration
        #region Add UI Elements
        protected override void OnInit(EventArgs e)
        {
           
            // On postback, the hidden XML field is read before the child controls are built.
            // InputXml and TimeZoneSetting therefore reflect the client's edits by the time OnLoad
            // builds the toolbar and rows.
            if (Page.IsPostBack)
            {
                string key, val, tz;
                foreach (string s in Page.Request.Form.Keys)
                {
                    // Have no idea how many times this shows up.  We just read the last one.
                    if (s.StartsWith(this.UniqueID) && s.EndsWith(DurationSelectorControl.ToXmlFieldName) && s.Length == (this.UniqueID.Length + 1 + DurationSelectorControl.ToXmlFieldName.Length))
                    {
                        // The key check above matches only when the key starts with UniqueID, ends
                        // with ToXml and has exactly one character between them. An 8-character
                        // UniqueID therefore needs a 14-character key, which excludes longer keys
                        // such as those of nested controls.
                        key = s;
                        val = Page.Request.Form[key];
                        if (!string.IsNullOrEmpty(val))
                        {
                            InputXml.XmlResolver = null;
                            InputXml.LoadXml(val);
                            // Requires a schedule element with a tz attribute. An empty tz maps to
                            // Local, and other values are parsed ignoring case, so utc and UTC
                            // both work.
                            tz = InputXml.GetElementsByTagName("schedule")[0].Attributes["tz"].Value;
                            if (tz == string.Empty)
                                this.TimeZoneSetting = TimeZoneSetting.Local;
                            else
                                this.TimeZoneSetting = (TimeZoneSetting)Enum.Parse(typeof(TimeZoneSetting), tz, true);
                        }
                    }
                }
            }
            // Builds the advanced dialog on every request: a title, a status panel, the start/end
            // date editor and an OK/Cancel bar. The dialog and the CallBack are then added to
            // Controls before base.OnInit runs.
            advancedWindow.Width = Unit.Pixel(300);

            advancedWindow.EnableFixedSizingAfterLoad = false;
            advancedWindow.ShowCloseButton = false;
            advancedWindow.ID = "advancedWindow";

            ScriptManager.ClientObjects.AddControl("advancedWindow",
                this.advancedWindow,
                ScriptManager.ClientObject.ServerControlType.ClientObject);



            DialogTitleControl dialogTitleControl = new DialogTitleControl();
            dialogTitleControl.Text = rm.GetString("advancedOptions");

            advancedWindow.Controls.Add(dialogTitleControl);

            HtmlGenericControl buffer3 = new HtmlGenericControl("div");
            buffer3.ID = "buffer3";
            buffer3.Style.Add(HtmlTextWriterStyle.Padding, "10px");
            buffer3.Style.Add(HtmlTextWriterStyle.PaddingBottom, "40px");

            StatusPanelControl statusPanel = new StatusPanelControl();
            statusPanel.ID = "seStatusPanel";
            statusPanel.TopMargin = 0;
            buffer3.Controls.Add(statusPanel);

            ScriptManager.ClientObjects.AddControl("startEndStatusPanel",
                statusPanel,
                ScriptManager.ClientObject.ServerControlType.ClientObject);

            // The message is wrapped in double quotes, as the other string settings in this file
            // are, while flag settings such as setPageDirty are passed as bare true.
            ScriptManager.ClientObjects.ModifyClientObject("dateErrorMsg",
            "\"" + rm.GetString("dateErrorMsg") + "\"");

            SectionHeadingControl sectionHeading = new SectionHeadingControl();
            sectionHeading.Style.Add(HtmlTextWriterStyle.FontFamily, "Verdana, Arial, Sans-serif");
            sectionHeading.Style.Add(HtmlTextWriterStyle.FontSize, "11px");
            sectionHeading.Text = rm.GetString("startEndDates");
            buffer3.Controls.Add(sectionHeading);

            startEndWindow.ID = "startEndWindow";

            // The editor is set to show only the start/end date cell, stacked vertically, with
            // dirty marking off. OnPreRender later overwrites the dirty flag from
            // EnableSettingPageDirtyOnChange.
            startEndWindow.EnableFirstCell = false;
            startEndWindow.AddBorderAroundStartEndDates = false;
            startEndWindow.EnableVerticalCellPositioning = true;
            startEndWindow.EnableSettingPageDirtyOnChange = false;

            startEndWindow.EnableInlineRepeatText = false;
            startEndWindow.EnableStartEndCell = true;
            startEndWindow.EnableRepeatCell = false;
            startEndWindow.EnableFirstCell = false;

            startEndWindow.Width = Unit.Percentage(100);

            ScriptManager.ClientObjects.AddControl("startEndWindow",
                this.startEndWindow,
                ScriptManager.ClientObject.ServerControlType.ClientObject);

            buffer3.Controls.Add(startEndWindow);

            advancedWindow.Controls.Add(buffer3);


            advPageConfDiv.Style.Add(HtmlTextWriterStyle.FontWeight, "bold");
            advPageConfDiv.Style.Add(HtmlTextWriterStyle.BackgroundColor, "whitesmoke");
            advPageConfDiv.Style.Add(HtmlTextWriterStyle.PaddingBottom, "5px");
            advPageConfDiv.Style.Add(HtmlTextWriterStyle.PaddingTop, "5px");
            advPageConfDiv.Style.Add(HtmlTextWriterStyle.TextAlign, "right");
            advPageConfDiv.Style.Add(HtmlTextWriterStyle.WhiteSpace, "nowrap");
            // Absolute positioning with bottom 0px places the OK/Cancel bar at the bottom edge of
            // its nearest positioned ancestor, over the 40px bottom padding given to buffer3.
            advPageConfDiv.Style.Add(HtmlTextWriterStyle.Position, "absolute");
            advPageConfDiv.Style.Add(HtmlTextWriterStyle.FontFamily, "Verdana, Arial, Sans-serif");
            advPageConfDiv.Style.Add(HtmlTextWriterStyle.FontSize, "11px");
            advPageConfDiv.Style.Add("border-top", "1px solid lightgrey");
            advPageConfDiv.Style.Add("bottom", "0px");
            advPageConfDiv.Style.Add(HtmlTextWriterStyle.Width, "100%");


            okButton3.ID = "okButton3";
            okButton3.Value = rm.GetString("ok");
            okButton3.Style.Add(HtmlTextWriterStyle.Width, "75px");
            okButton3.Style.Add(HtmlTextWriterStyle.MarginRight, "5px");
            okButton3.Style.Add(HtmlTextWriterStyle.FontFamily, "Verdana, Arial, Sans-serif");
            okButton3.Style.Add(HtmlTextWriterStyle.FontSize, "11px");

            advPageConfDiv.Controls.Add(okButton3);

            cancelButton3.ID = "cancelButton3";
            cancelButton3.Value = rm.GetString("cancel");
            cancelButton3.Style.Add(HtmlTextWriterStyle.Width, "75px");
            cancelButton3.Style.Add(HtmlTextWriterStyle.MarginRight, "10px");
            cancelButton3.Style.Add(HtmlTextWriterStyle.FontFamily, "Verdana, Arial, Sans-serif");
            cancelButton3.Style.Add(HtmlTextWriterStyle.FontSize, "11px");

            advPageConfDiv.Controls.Add(cancelButton3);

            advancedWindow.Controls.Add(advPageConfDiv);

            Controls.Add(advancedWindow);

            Callback.ID = "cb1";
            Callback.Style.Add(HtmlTextWriterStyle.Display, "none");
            // Callback_Callback handles both the add and the save requests that arrive through
            // this control.
            Callback.Callback += new CallBack.CallbackEventHandler(Callback_Callback);
            Controls.Add(Callback);

            // The initialization needs to happen after the child controls are loaded, or the child controls
            // won't be initialized.
            base.OnInit(e);
        }

        protected override void OnLoad(EventArgs e)
        {
            using (CodeProfiler.StartProfiling(this.GetType().FullName, "OnLoad"))
            {
                // Builds the visible layout. An outer table's first row holds the toolbar and its
                // second row a scrolling div around WindowTable. Then come the hidden XML field,
                // the window rows and, when enabled, the save button and message span.
                Style.Add(HtmlTextWriterStyle.Position, "relative");

                OuterTable.Style.Add(HtmlTextWriterStyle.Width, "100%");
                OuterTable.Style.Add(HtmlTextWriterStyle.Position, "relative");
                OuterTable.Style.Add(HtmlTextWriterStyle.BorderCollapse, "collapse");
                OuterTable.Style.Add(HtmlTextWriterStyle.Margin, "0px");

                HtmlTableRow textTableRowForOuterTable = new HtmlTableRow();

                HtmlTableCell tableCellPaddingForOuterTable = new HtmlTableCell();
                tableCellPaddingForOuterTable.Attributes.Add("colspan", "3");
                tableCellPaddingForOuterTable.Style.Add(HtmlTextWriterStyle.Padding, "0px");
                textTableRowForOuterTable.Cells.Add(tableCellPaddingForOuterTable);
                // Inserted at index 0 so the toolbar row stays above the content row added later.
                OuterTable.Rows.Insert(0, textTableRowForOuterTable);



                // Header row with the DailyTimes and RepeatSchedule resource texts. It becomes
                // WindowTable's first child, which the row rebuild never removes.
                HtmlTableRow windowCellsHeaderRow = new HtmlTableRow();


                HtmlTableCell dailyTimesCell = new HtmlTableCell();
                dailyTimesCell.InnerText = this.rm.GetString("DailyTimes");
                dailyTimesCell.Style.Add(HtmlTextWriterStyle.BackgroundColor, "#e0dfe4");
                dailyTimesCell.Style.Add(HtmlTextWriterStyle.Color, "#6a6a68");
                dailyTimesCell.Style.Add("border", "1px solid darkgray");
                dailyTimesCell.Style.Add(HtmlTextWriterStyle.FontWeight, "bold");
                dailyTimesCell.Style.Add(HtmlTextWriterStyle.Padding, "5px");
                dailyTimesCell.Style.Add(HtmlTextWriterStyle.WhiteSpace, "nowrap");
                dailyTimesCell.Style.Add(HtmlTextWriterStyle.FontSize, "10px");
                dailyTimesCell.Style.Add(HtmlTextWriterStyle.FontFamily, "Verdana, Arial, sans-serif");
                windowCellsHeaderRow.Cells.Add(dailyTimesCell);


                HtmlTableCell repeatScheduleCell = new HtmlTableCell();
                repeatScheduleCell.InnerHtml = "&nbsp;" + rm.GetString("RepeatSchedule");
                repeatScheduleCell.Style.Add(HtmlTextWriterStyle.BackgroundColor, "#e0dfe4");
                repeatScheduleCell.Style.Add(HtmlTextWriterStyle.Color, "#6a6a68");
                repeatScheduleCell.Style.Add("border", "1px solid darkgray");
                repeatScheduleCell.Style.Add(HtmlTextWriterStyle.FontWeight, "bold");
                repeatScheduleCell.Style.Add(HtmlTextWriterStyle.Padding, "5px");
                repeatScheduleCell.Style.Add(HtmlTextWriterStyle.WhiteSpace, "nowrap");
                repeatScheduleCell.Style.Add(HtmlTextWriterStyle.FontSize, "10px");
                repeatScheduleCell.Style.Add(HtmlTextWriterStyle.FontFamily, "Verdana, Arial, sans-serif");
                windowCellsHeaderRow.Cells.Add(repeatScheduleCell);


                HtmlTableRow newTableRow2 = new HtmlTableRow();
                newTableRow2.Style.Add(HtmlTextWriterStyle.Position, "relative");

                HtmlTableCell cellWithContentDiv = new HtmlTableCell();
                cellWithContentDiv.Attributes.Add("colspan", "3");
                cellWithContentDiv.Style.Add("padding", "0px");
                cellWithContentDiv.Style.Add(HtmlTextWriterStyle.Position, "relative");


                ContentDiv.ID = "contentDiv";
                ContentDiv.Style.Add("margin", "0px");
                ContentDiv.Style.Add("padding", "0px");
                ContentDiv.Style.Add("border-bottom", "1px solid #dedede");
                ContentDiv.Style.Add("border-left", "1px solid #dedede");


                ContentDiv.Style.Add("height", this.ContentHeight.ToString());
                ContentDiv.Style.Add("position", "relative");
                // Overflow auto with OverflowX hidden gives only a vertical scrollbar, once the
                // rows exceed ContentHeight.
                ContentDiv.Style.Add(HtmlTextWriterStyle.Overflow, "auto");
                ContentDiv.Style.Add(HtmlTextWriterStyle.OverflowX, "hidden");
                ContentDiv.Style.Add(HtmlTextWriterStyle.PaddingBottom, "1px");
                ContentDiv.Style.Add("border-right", "1px solid lightgrey");


                WindowTable.ID = "windowTable";
                WindowTable.Style.Add(HtmlTextWriterStyle.Width, "100%");
                WindowTable.Style.Add(HtmlTextWriterStyle.BorderCollapse, "collapse");
                WindowTable.Style.Add(HtmlTextWriterStyle.Margin, "0px");
                WindowTable.Style.Add(HtmlTextWriterStyle.Position, "relative");

                WindowTable.Controls.Add(windowCellsHeaderRow);
                ContentDiv.Controls.Add(WindowTable);

                cellWithContentDiv.Controls.Add(ContentDiv);

                newTableRow2.Cells.Add(cellWithContentDiv);
                OuterTable.Rows.Add(newTableRow2);

                Controls.Add(OuterTable);

                // Sends InputXml's text as it stands at load time to the client. The posted value
                // of this field is what OnInit reads on the next postback.
                HtmlInputHidden inputXml = new HtmlInputHidden();
                inputXml.ID = ToXmlFieldName;
                inputXml.Name = inputXml.ID;
                inputXml.Value = InputXml.OuterXml;
                Controls.Add(inputXml);

                // Passing false removes nothing: windows parsed from InputXml are appended to
                // whatever MaintenanceWindows already holds, such as windows from markup.
                // OnPreRender repeats the build with clearing.
                BuildMaintenanceWindowTableRows(false);

                // The toolbar is generated only after the rows are built, because GenerateToolbar
                // reads TimeZoneSetting, which the build may have just set from the tz attribute.
                tableCellPaddingForOuterTable.Controls.Add(GenerateToolbar());
                if (this.ShowSaveChangesButton)
                {
                    ApplyButton.Style.Add(HtmlTextWriterStyle.MarginTop, "4px");
                    ApplyButton.Style.Add(HtmlTextWriterStyle.PaddingLeft, "5px");
                    ApplyButton.Style.Add(HtmlTextWriterStyle.PaddingRight, "5px");

                    ApplyButton.Value = rm.GetString("SaveChanges");
                    Controls.Add(ApplyButton);

                    msgHolder.ID = "messageHolder";
                    msgHolder.TagName = "span";
                    msgHolder.Style.Add(HtmlTextWriterStyle.MarginLeft, "10px");
                    msgHolder.Style.Add(HtmlTextWriterStyle.Color, "darkgreen");
                    msgHolder.Style.Add(HtmlTextWriterStyle.FontWeight, "bold");
                    Controls.Add(msgHolder);
                }

                base.OnLoad(e);

                

            }
        }
        #endregion Add UI Elements
        
        /// <summary>
        /// Turns InputXml into window rows. With ClearExistingRows, every WindowTable child after
        /// the header row is removed, and MaintenanceWindows is cleared only if InputXml has
        /// content, so windows from markup survive when there is no XML. If no window results, one
        /// default window is added.
        /// </summary>
        private void BuildMaintenanceWindowTableRows(bool ClearExistingRows)
        {
            if (ClearExistingRows)
            {
                while (WindowTable.Controls.Count > 1)
                {
                    WindowTable.Controls.RemoveAt(1);
                }

                if (InputXml.OuterXml != string.Empty)
                    MaintenanceWindows.Clear();
            }


            // GetElementsByTagName returns an XmlNodeList whose indexer gives null past its end,
            // so this check skips documents without a schedule element. Only the first schedule
            // element is used.
            if (InputXml != null && InputXml.OuterXml.Length > 0 && InputXml.GetElementsByTagName("schedule")[0] != null)
            {
                string timeZone = InputXml.GetElementsByTagName("schedule")[0].Attributes["tz"].Value;
                if (timeZone == string.Empty)
                    this.TimeZoneSetting = TimeZoneSetting.Local;

                else
                    this.TimeZoneSetting = (TimeZoneSetting)Enum.Parse(typeof(TimeZoneSetting), timeZone, true);

                string scheduleStartString = InputXml.GetElementsByTagName("schedule")[0].Attributes["start"].Value;
                
                
                //Make sure it starts with a valid date:
                //remove surrounding spaces
                //Remove a trailing time zone offset such as +05:00.
                scheduleStartString = scheduleStartString.Trim();
                // Every Z is removed. The regex then removes a trailing offset that follows a
                // space, so a value ending in 10:00 +05:00 ends in 10:00 before parsing.
                scheduleStartString = scheduleStartString.Replace("Z", "");

                Regex TimeZoneRemoval = new Regex(@"\s[-+]?[0-9]+:[0-9]+$");
                scheduleStartString = TimeZoneRemoval.Replace( scheduleStartString, "");
                
                
                // DateTime.Parse uses the server's current culture, so the stored date text has to
                // be in a form that culture accepts.
                StartDate = DateTime.Parse(scheduleStartString);

                // The presence of an end attribute, not its value, decides EnableEndDate. When the
                // attribute is missing, EndDate keeps its previous value.
                if (((XmlElement)InputXml.GetElementsByTagName("schedule")[0]).HasAttribute("end"))
                {
                    // The end value is cleaned the same way as the start date before parsing.
                    string scheduleEndString = InputXml.GetElementsByTagName("schedule")[0].Attributes["end"].Value.Trim().Replace("Z", "");
                    EndDate = DateTime.Parse(TimeZoneRemoval.Replace(scheduleEndString, ""));
                    EnableEndDate = true;
                }
                else
                    EnableEndDate = false;

                XmlNodeList triggers = InputXml.GetElementsByTagName("trigger");

                foreach (XmlElement trigger in triggers)
                {
                    MaintenanceWindowControl mwc = new MaintenanceWindowControl();

                    // Trailing spaces are trimmed, then the value is cut at its first space, so
                    // 14:30 +05:00 becomes 14:30. A space at position 0 does not trigger the cut.
                    // Only the hour and minute are kept.
                    string triggeratstring = trigger.Attributes["at"].Value;
                    triggeratstring = triggeratstring.TrimEnd(' ');

                    if(triggeratstring.IndexOf(" ") > 0)
                    {
                        triggeratstring=trigger.Attributes["at"].Value.Substring(0, triggeratstring.IndexOf(" "));
                    }

                    mwc.StartHour = DateTime.Parse(triggeratstring).Hour;

                    mwc.StartMinute = DateTime.Parse(triggeratstring).Minute;
                    
                    int duration1 = 0;

                    int duration2 = 0;
                    // A full-day duration appears as 1.00:00:00, whose hour part before the first
                    // colon is 1.00 and cannot be parsed as an int, so it is taken as 24 hours;
                    // its minute part 00 still parses. For 02:45:00, the parts give 2 hours and 45
                    // minutes, 165 minutes in all.
                    if (trigger.Attributes["duration"].Value == "1.00:00:00")
                    {
                    	duration1 = 24;
                    }
                    else
                    {
                        duration1 = int.Parse(trigger.Attributes["duration"].Value.Split(':')[0]);
                    }
                    duration2 = int.Parse(trigger.Attributes["duration"].Value.Split(':')[1]);

                    int totalMinutes = (duration1 * 60) + duration2;


                    // The end time is start plus duration, folded into one day. Starting at 22:30
                    // with 165 minutes, the hour is 22+2 = 24 and the minute 30+45 = 75, which
                    // carries to hour 25 minute 15; subtracting 24 gives 01:15, the inverse of
                    // ToXml. A 24-hour duration lands back on the start time.
                    mwc.EndHour = mwc.StartHour + (totalMinutes / 60);
                    mwc.EndMinute = mwc.StartMinute + (totalMinutes % 60);

                    if (mwc.EndMinute >= 60)
                    { 
                        mwc.EndHour += 1;
                        mwc.EndMinute = mwc.EndMinute % 60;
                    }

                    if (mwc.EndHour >= 24)
                    {
                        mwc.EndHour = mwc.EndHour-24;
                    }
                    // The type attribute is matched to RepeatType names ignoring case. The list
                    // attributes below are comma separated and skip empty entries, such as one
                    // after a trailing comma; their names are parsed case-sensitively.
                    mwc.RepeatType = (RepeatType)Enum.Parse(typeof(RepeatType), trigger.Attributes["type"].Value, true);


                    string[] strings;

                    if (trigger.Attributes["months"] != null)
                    {
                        strings = trigger.Attributes["months"].Value.Split(',');
                        foreach (string s in strings)
                        {
                            if (s != string.Empty)
                                mwc.SelectedMonths.Add((Brareza.Common.Scheduling.Month)Enum.Parse(typeof(Brareza.Common.Scheduling.Month), s));
                        }
                    }

                    if (trigger.Attributes["weeks"] != null)
                    {
                        strings = trigger.Attributes["weeks"].Value.Split(',');
                        foreach (string s in strings)
                        {
                            if (s != string.Empty)
                                mwc.SelectedWeeks.Add((Brareza.Common.Scheduling.WeekOfMonth)Enum.Parse(typeof(Brareza.Common.Scheduling.WeekOfMonth), s));
                        }
                    }

                    if (trigger.Attributes["weekdays"] != null)
                    {
                        strings = trigger.Attributes["weekdays"].Value.Split(',');
                        foreach (string s in strings)
                        {
                            if (s != string.Empty)
                                mwc.SelectedWeekDays.Add((System.DayOfWeek)Enum.Parse(typeof(System.DayOfWeek), s));
                        }
                    }

                    if (trigger.Attributes["dates"] != null)
                    {
                        strings = trigger.Attributes["dates"].Value.Split(',');
                        foreach (string s in strings)
                        {
                            if (s != string.Empty)
                                mwc.SelectedDates.Add(int.Parse(s));
                        }
                    }
                    
                    MaintenanceWindows.Add(mwc);
                }
            }

            // Guarantees at least one window row, so the table is never left with only its header.
            if (MaintenanceWindows.Count == 0)
                MaintenanceWindows.Add(new MaintenanceWindowControl());


            // Every window, whether from markup, from XML or the default, gets the same nested
            // layout and this control's change settings, and is then appended after the header
            // row.
            foreach (MaintenanceWindowControl mwc in MaintenanceWindows)
            {
                mwc.ParentControl = this;
                mwc.EnableSettingPageDirtyOnChange = EnableSettingPageDirtyOnChange;

                mwc.EnableInlineRepeatText = false;
                mwc.EnableInternalRepeat = false;
                mwc.EnableDurationControl = true;
                mwc.EnableFirstCell = true;
                mwc.EnableRepeatCell = true;
                mwc.EnableStartEndCell = false;
                mwc.EnableVerticalCellPositioning = false;

                mwc.WindowType = MaintenanceWindowType.MaintenanceWindow;
                mwc.OperatingMode = MaintenanceWindowModes.Nested;
                
                mwc.ClientSideOnChange = ClientSideOnChange;

                WindowTable.Controls.Add(mwc);
            }
        }

        protected override void OnPreRender(EventArgs e)
        {
            // Rebuilds the rows with clearing, so they reflect InputXml as changed by postback
            // reading or a save. Only after that build has set the dates from the schedule element
            // are they copied into the advanced dialog's editor.
            startEndWindow.EnableSettingPageDirtyOnChange = EnableSettingPageDirtyOnChange;
            BuildMaintenanceWindowTableRows(true);
            startEndWindow.StartDate = this.StartDate;
            startEndWindow.EndDate = this.EndDate;
            startEndWindow.EnableEndDate = EnableEndDate;
            base.OnPreRender(e);
        }

        /// <summary>
        /// Adds a MaintenanceWindowControl to the collection of MaintenanceWindows
        /// </summary>
        /// <param name="obj">A MaintenanceWindowControl</param>
        protected override void AddParsedSubObject(object obj)
        {
            // Called for each child parsed from markup. Any child other than a
            // MaintenanceWindowControl throws ArgumentException naming its type. Accepted windows
            // are only listed here; they join the control tree in BuildMaintenanceWindowTableRows.
            if (obj is MaintenanceWindowControl)
                MaintenanceWindows.Add((MaintenanceWindowControl)obj);
            else
                throw (new ArgumentException("Only maintenance window controls may be added to the duration selector control.  Error caused by " + obj.GetType().ToString()));
        }

        public override void RenderBeginTag(HtmlTextWriter writer)
        {
            String ServerTimemoffset;
            // The UTC offset for the current server time is formatted from TimeSpan text. Text
            // such as 05:30:00 or -05:00:00 is cut before its last colon and given a plus sign
            // when unsigned, giving +05:30 or -05:00; a zero offset gives +00:00.
            TimeSpan ServerTimemoffset1 = System.TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now);
            ServerTimemoffset=ServerTimemoffset1.ToString();
            ServerTimemoffset = ServerTimemoffset.Substring(0, ServerTimemoffset.LastIndexOf(":"));

            if (!(ServerTimemoffset.StartsWith("-") || ServerTimemoffset.StartsWith("+")))
                ServerTimemoffset = "+" + ServerTimemoffset;
            
            ScriptManager.ClientObjects.ModifyClientObject("serverTimezoneOffset",
                    "\"" + ServerTimemoffset + "\"");

            ScriptManager.ClientObjects.AddControl("delButton",
                 this.DelButton,
                 ScriptManager.ClientObject.ServerControlType.ClientObject);

            // On completion, the callback calls callbackComplete on the client object named by
            // ClientID, the same object on which the add response sets callbackType and
            // newWindowId.
            Callback.ClientEvents.CallbackComplete = new ClientEvent("function(){" + this.ClientID + ".callbackComplete();}");

            if (!string.IsNullOrEmpty(ClientSideOnChange))
                ScriptManager.ClientObjects.ModifyClientObject("clientSideOnChange", ClientSideOnChange);

            // In ReadOnly mode the add and delete buttons, the select and the OK/Cancel buttons
            // are disabled and none of the edit handlers in the else branch are attached. The
            // dialog shows its close button, and the bar is given a height of 20px.
            if (ReadOnly)
            {
                AddButton.Enabled = false;
                DelButton.Enabled = false;
                timeZoneSelect.Disabled = true;
                advPageConfDiv.Style.Add(HtmlTextWriterStyle.Height, "20px");
                okButton3.Disabled = true;
                cancelButton3.Disabled = true;
                startEndWindow.ReadOnly = ReadOnly;
                advancedWindow.ShowCloseButton = true;
            }
            else
            {

                ScriptManager.ClientEvents.Add(okButton3, "click",
               "#thisObj.applyAdvancedWindow()");

                ScriptManager.ClientEvents.Add(cancelButton3, "click",
                "#thisObj.cancelAdvancedWindow()");


                // A change copies the selected option value into the client object's
                // timeZoneSetting and then calls its toXml.
                ScriptManager.ClientEvents.Add(timeZoneSelect, "change",
                "#thisObj.timeZoneSetting = #thisObj.timeZoneSelect.options[#thisObj.timeZoneSelect.selectedIndex].value; #thisObj.toXml();");

                if (EnableSettingPageDirtyOnChange)
                    this.ScriptManager.ClientEvents.Add(timeZoneSelect, "change", "if(window.awc_pageDirtyControl) window.awc_pageDirtyControl.setDirty()");

                


                AddButton.ClientSideOnClick = this.ClientID + ".startAdd";
                DelButton.ClientSideOnClick = this.ClientID + ".deleteWindow";


            }
            // The advanced button is wired in both modes, so the dialog can still be opened when
            // ReadOnly is set.
            advancedButton.ClientSideOnClick = this.ClientID + ".openAdvancedWindow()";
            // Appending ClientID gives the delete button a different ID for each instance of this
            // control on the page.
            DelButton.ID = "DelButton" + this.ClientID;
             
            ScriptManager.ClientObjects.AddControl("contentDiv",
            this.ContentDiv,
            ScriptManager.ClientObject.ServerControlType.HtmlElement);

            ScriptManager.ClientObjects.AddControl("windowTable",
                this.WindowTable,
                ScriptManager.ClientObject.ServerControlType.HtmlElement);

            if (EnableSettingPageDirtyOnChange)
                ScriptManager.ClientObjects.ModifyClientObject("setPageDirty",
                "true");

            // The save button is wired only when it is shown and editable. OnLoad adds it whenever
            // ShowSaveChangesButton is true, so in ReadOnly mode it renders without a click
            // handler.
            if (ShowSaveChangesButton && !ReadOnly)
            {
                ApplyButton.ID = "applyButton";

                ScriptManager.ClientObjects.AddControl("messageHolder",
                    this.msgHolder,
                    ScriptManager.ClientObject.ServerControlType.HtmlElement);

                ScriptManager.ClientEvents.Add(ApplyButton, "click",
                "#thisObj.saveChanges();");

                ScriptManager.ClientObjects.ModifyClientObject("showButton",
                    "true");
            }
            ScriptManager.ClientObjects.AddControl("toolbar",
                this.Toolbar,
                ScriptManager.ClientObject.ServerControlType.ClientObject);

            ScriptManager.ClientObjects.AddControl("callback",
                this.Callback,
                ScriptManager.ClientObject.ServerControlType.ClientObject);

            // Pushes this control's client object onto the page-level
            // DurationSelectorControlsArray script array.
            ScriptManager.ClientObjects.ExecuteScript("DurationSelectorControlsArray.push(#thisObj);");

            ScriptManager.ClientObjects.ModifyClientObject("timeZoneSetting",
                "'" + this.TimeZoneSetting.ToString() + "'");


            ScriptManager.ClientObjects.ModifyClientObject("loadingTemplate",
                "\"<div style='white-space: nowrap; text-align: center; padding: 20px; background-color: white;'><span style='padding: 5px; border: 0px solid gray; background-color: white; font-family: verdana, arial, sans-serif; font-size: 10px;'><img src='" + ResourceDealer.GetResourceLink("spinner.gif", "TabHostControl") +
                        "' style='display: inline; vertical-align: middle; border-width: 0px; font-size: 11px; font-family: Verdana, Arial, sans-serif;' /> "+  rm.GetString("loading")+ "...</span></div>\"");
            
            // Dates go to the client as quoted yyyy-MM-dd strings. endDate is always sent, and
            // endDisabled receives EnableEndDate as lowercase true or false.
            ScriptManager.ClientObjects.ModifyClientObject("startDate",
                "\"" + String.Format("{0:yyyy-MM-dd}", this.StartDate) + "\"");

            ScriptManager.ClientObjects.ModifyClientObject("endDate",
                "\"" + String.Format("{0:yyyy-MM-dd}", this.EndDate) + "\"");

            ScriptManager.ClientObjects.ModifyClientObject("endDisabled",
                EnableEndDate.ToString().ToLower());



            // The outer div is rendered while the ID carries a _dom suffix, so its element id
            // differs from the ClientID that the scripts above use as the client object's name.
            // Replace then removes the suffix from the ID.
            this.ID = this.ID + "_dom"; base.RenderBeginTag(writer); this.ID = this.ID.Replace("_dom", "");
            
        }

    }
}
