/*
 * Provides an ASP.NET composite control for editing one schedule: either a start date/time with an
 * optional repeat interval, or a choice from a list of shared schedules supplied by an
 * IScheduleProvider. The browser script builds the schedule XML and posts it in a hidden field.
 * ToXml parses that field and ToIItemScheduling copies the result onto an item. FromXml and
 * FromIItemScheduling feed XML back into the dropdowns through LoadFromXml. Across a request,
 * OnInit recovers the posted XML early, CreateChildControls builds the markup, OnLoad fills the
 * shared list and applies pending XML, OnPreRender wires client handlers, and RenderEndTag emits
 * the shared schedule XML as a script array. DataProvider must be set before OnLoad, and a FromXml
 * value assigned before OnLoad is held until OnLoad applies it.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Security.Permissions;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.ComponentModel;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.ComponentModel.Design;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;

using Brareza.NS.Utilities;
using Brareza.NS.Logging;
using System.Resources;
using Brareza.NS.StandardItems;
using Brareza.Common.Scheduling;
using Brareza.NS.ItemManagement;
using Brareza.NS;

namespace Brareza.NS.UI.Controls
{
    /// <summary>
    /// Renders as nested panels whose client behaviour is driven through the base class's
    /// ScriptManager. The chosen schedule type is read from the scheduleOptions index, whose
    /// meaning shifts by one when the None option is shown.
    /// </summary>
    [
    AspNetHostingPermission(SecurityAction.Demand, Level = AspNetHostingPermissionLevel.Minimal),
    AspNetHostingPermission(SecurityAction.InheritanceDemand, Level = AspNetHostingPermissionLevel.Minimal),
    ToolboxData("<{0}:ServerScheduleControl runat=\"server\" width=\"100%\"></{0}:ServerScheduleControl>"),
    Guid("FA393245-AA1E-4d36-9B1F-14D5F13FE75C"),
    ParseChildren(false),
    PersistChildren(true),
    ControlBuilderAttribute(typeof(WebControlsCompositeControlBuilder))
    ]
    [Obsolete("Please use the scheduling controls available in Brareza.WebControls instead.")]
    public class ServerScheduleControl : WebControlsCompositeControl
    {
        /// <summary>
        /// Used both as the hidden field's ID and as the suffix OnInit looks for in posted form
        /// keys, so the two stay the same.
        /// </summary>
        private const string ToXmlFieldName = "toXml";
        /// <summary>
        /// Its items are added only on the first request and come back from view state on
        /// postbacks. LoadFromXml selects the entry whose value matches a shared schedule id.
        /// </summary>
        private DropDownList sharedSchedule = new DropDownList();
        /// <summary>
        /// Collects, during OnLoad, a JavaScript array holding each shared schedule's XML.
        /// RenderEndTag writes it out inside a script element.
        /// </summary>
        private StringBuilder sharedScheduleScript = new StringBuilder();
        private Panel mainDiv;
        private Label mainOption1Label = new Label();
        /// <summary>
        /// Holds None (only when ShowNoneScheduleOption is set), then AtDateTime, then
        /// SharedSchedule. Index 0 or 1 therefore means the date/time form, and index 1 or 2 the
        /// shared form, depending on that flag.
        /// </summary>
        private DropDownList scheduleOptions = new DropDownList();
        /// <summary>
        /// Panel for the date/time and repeat inputs, exposed to the client object as optionDiv0.
        /// </summary>
        private Panel div16 = new Panel();
        /// <summary>
        /// Panel for the shared schedule picker and its New/Edit buttons, exposed to the client
        /// object as optionDiv3.
        /// </summary>
        private Panel div59 = new Panel();
        private Brareza.WebControls.DateTimeControl dateTime1 = new Brareza.WebControls.DateTimeControl();
        private CheckBox repeatEveryChkBox = new CheckBox();
        /// <summary>
        /// Lists the numbers 1 to 59, so index n selects the value n + 1.
        /// </summary>
        private DropDownList repeatUnits = new DropDownList();
        /// <summary>
        /// The item order minutes, hours, days, weeks gives the indices 0 to 3 that LoadFromXml
        /// sets.
        /// </summary>
        private DropDownList repeatUnitType = new DropDownList();
        /// <summary>
        /// Carries the schedule XML written by the client script. Its posted value is what ToXml
        /// parses.
        /// </summary>
        private HiddenField scheduleXml = new HiddenField();
        /// <summary>
        /// Becomes true at the end of OnLoad. Until then the FromXml setter only stores the
        /// document, and OnLoad applies it.
        /// </summary>
        private bool OnLoadComplete = false;
        /// <summary>
        /// Looks up the localized labels and option texts, keyed on the type that declares this
        /// field.
        /// </summary>
        private System.Resources.ResourceManager rm = new Brareza.NS.Utilities.BrarezaResourceManager(MethodInfo.GetCurrentMethod().ReflectedType);
        /// <summary>
        /// Starts hidden, and OnLoad shows it when ShowNewSharedScheduleButton is set; editButton
        /// below is handled the same way for ShowEditSharedScheduleButton.
        /// </summary>
        private System.Web.UI.HtmlControls.HtmlGenericControl newButton = new System.Web.UI.HtmlControls.HtmlGenericControl("div");
        private System.Web.UI.HtmlControls.HtmlGenericControl editButton = new System.Web.UI.HtmlControls.HtmlGenericControl("div");

        /// <summary>
        /// Source of the shared schedules. OnLoad throws when it is still null.
        /// </summary>
        private Brareza.WebControls.IScheduleProvider dataProvider = null;
        private bool _EnableSettingPageDirtyOnChange = false;


        private bool _ShowNoneScheduleOption = false;
        
        #region Public Properties

        /// <summary>
        /// Gets or sets a value indicating whether the Web server control is enabled.
        /// </summary>
        [Description("Gets or sets a value indicating whether the Web server control is enabled.")]
        public override bool Enabled
        {
            get
            {
                return base.Enabled;
            }
            set
            {
                // Also applied to the date/time picker so both change together.
                base.Enabled = value;
                dateTime1.Enabled = value;
            }
        }


        public Brareza.WebControls.IScheduleProvider DataProvider
        {
            get { return dataProvider;}
            set { dataProvider = value; }
        }

        /// <summary>
        /// Gets/Sets whether to set the page to dirty on any changes
        /// </summary>
        [Description("Gets/Sets whether to set the page to dirty on any changes")]
        public bool EnableSettingPageDirtyOnChange
        {
            get { return _EnableSettingPageDirtyOnChange; }
            set { _EnableSettingPageDirtyOnChange = value; }
        }

        /// <summary>
        /// Gets/Sets whether to show a 'None' option in the schedule options
        /// </summary>
        [
        Category("Brareza"),
        Bindable(true),
        DefaultValue(""),
        Description("Gets/Sets whether to show a 'None' option in the schedule options"),
        Localizable(false)
        ]
        public bool ShowNoneScheduleOption
        {
            get { return _ShowNoneScheduleOption; }
            set { _ShowNoneScheduleOption = value; }
        }


        private bool _ShowNewSharedScheduleButton = false;
        /// <summary>
        /// Gets/Sets whether to show the new button by the shared schedule dropdown
        /// </summary>
        [
        Category("Brareza"),
        Bindable(true),
        DefaultValue(""),
        Description("Gets/Sets whether to show the new button by the shared schedule dropdown"),
        Localizable(false)
        ]
        public bool ShowNewSharedScheduleButton
        {
            get { return _ShowNewSharedScheduleButton; }
            set { _ShowNewSharedScheduleButton = value; }
        }

        private bool _ShowEditSharedScheduleButton = false;
        /// <summary>
        /// Gets/Sets whether to show the edit button by the shared schedule dropdown
        /// </summary>
        [
        Category("Brareza"),
        Bindable(true),
        DefaultValue(""),
        Description("Gets/Sets whether to show the edit button by the shared schedule dropdown"),
        Localizable(false)
        ]
        public bool ShowEditSharedScheduleButton
        {
            get { return _ShowEditSharedScheduleButton; }
            set { _ShowEditSharedScheduleButton = value; }
        }

        private string _ClientSideOnNewButtonClick = "";
        /// <summary>
        /// Gets/Sets the client side function name that will be called when the new button for shared schedules is clicked
        /// </summary>
        [
        Category("Brareza"),
        Bindable(true),
        DefaultValue(""),
        Description("Gets/Sets the client side function name that will be called when the new button for shared schedules is clicked"),
        Localizable(false)
        ]
        public string ClientSideOnNewSharedScheduleButtonClick
        {
            get { return _ClientSideOnNewButtonClick; }
            set { _ClientSideOnNewButtonClick = value; }
        }

        private string _ClientSideOnEditSharedScheduleButtonClick = "";
        /// <summary>
        /// Gets/Sets the client side function name that will be called when the edit button for shared schedules is clicked
        /// </summary>
        [
        Category("Brareza"),
        Bindable(true),
        DefaultValue(""),
        Description("Gets/Sets the client side function name that will be called when the edit button for shared schedules is clicked"),
        Localizable(false)
        ]
        public string ClientSideOnEditSharedScheduleButtonClick
        {
            get { return _ClientSideOnEditSharedScheduleButtonClick; }
            set { _ClientSideOnEditSharedScheduleButtonClick = value; }
        }

        private string _ClientSideOnScheduleTypeChange = "";
        /// <summary>
        /// Gets/Sets the client side function name that will be called when the schedule type dropdown is changed.
        /// </summary>
        [
        Category("Brareza"),
        Bindable(true),
        DefaultValue(""),
        Description("Gets/Sets the client side function name that will be called when the schedule type dropdown is changed."),
        Localizable(false)
        ]
        public string ClientSideOnScheduleTypeChange
        {
            get { return _ClientSideOnScheduleTypeChange; }
            set { _ClientSideOnScheduleTypeChange = value; }
        }

        private XmlDocument _FromXml = new XmlDocument();
        /// <summary>
        /// Gets/Sets the FromXml (as an XmlDocument).
        /// </summary>
        [
        Category("Brareza"),
        Bindable(true),
        DefaultValue(""),
        Description("Gets/Sets the FromXml (as an XmlDocument)."),
        Localizable(false)
        ]
        public XmlDocument FromXml
        {
            get { return _FromXml; }
            set
            {
                // Child controls are created first so LoadFromXml finds the dropdowns in place.
                EnsureChildControls();
                _FromXml = value;

                // don't load from xml if the controls haven't been initialized to true.
                if (OnLoadComplete)
                {
                    // After OnLoad the new document is applied at once. A null or root-less
                    // document then selects None, or fails, as LoadFromXml describes.
                    LoadFromXml();
                }
            }
        }


        /// <summary>
        /// Gets the ToXml (as an XmlDocument).
        /// </summary>
        [
        Category("Brareza"),
        Bindable(true),
        DefaultValue(""),
        Description("Gets the ToXml (as an XmlDocument)."),
        Localizable(false)
        ]
        public XmlDocument ToXml
        {
            get
            {
                EnsureChildControls();

                // An empty hidden field yields an empty document with no root, which
                // ToIItemScheduling treats as no schedule.
                if (scheduleXml.Value == "")
                {
                    return new XmlDocument();
                }
                else
                {
                    XmlDocument xmlDoc = new XmlDocument();
                    string scheduleXmlText = scheduleXml.Value;

                    // These two cases are the AtDateTime entry, whose index shifts by one when
                    // None is listed first. Shared schedule selections are returned as posted.
                    if ( scheduleOptions.SelectedIndex == 0 && !ShowNoneScheduleOption
                        || scheduleOptions.SelectedIndex == 1 && ShowNoneScheduleOption)
                    {
                        // ScheduleFormat60 lives in view state and is set only when LoadFromXml
                        // saw a schedule root. False means that root carried a tz attribute, and
                        // the posted text is then passed through ConvertScheduleXml with Pre70.
                        // With no stored value the text is parsed unchanged.
                        if (this.ScheduleFormat60.HasValue)
                        {
                            if (!(this.ScheduleFormat60.Value))
                            {
                                scheduleXmlText = Schedule.ConvertScheduleXml(scheduleXmlText, Schedule.XmlFormat.Pre70);
                            }
                        }


                    }
                        
                    // LoadXml throws if the posted text is not well-formed XML.
                    xmlDoc.LoadXml(scheduleXmlText);
                    return xmlDoc;
                }
            }
        }

        #endregion

        #region Public Methods
        public ServerScheduleControl()
            : base()
        {
            // Turns on the base class's script manager, which the client event and client object
            // registrations in this class use.
            EnableScriptManager = true;
        }

        /// <summary>
        /// The control will pull from the IItemScheduling interface to set its data source.
        /// </summary>
        /// <param name="item">IItemScheduling interface</param>
        public void FromIItemScheduling(IItemScheduling item)
        {
            // A null item leaves FromXml unchanged.
            if (item == null)
                return;

            XmlDocument xml = null;

            // Inline schedule XML takes precedence, and a shared schedule id is used only when
            // that XML is empty. With neither, FromXml is set to null.
            if (!string.IsNullOrEmpty(item.ScheduleXml))
            {
                xml = new XmlDocument();
                xml.LoadXml(item.ScheduleXml);
            }
            else if (item.SharedScheduleGuid != Guid.Empty)
            {
                xml = new XmlDocument();
                // Wraps the id in a sharedSchedule element, the root name LoadFromXml accepts for
                // shared schedules.
                xml.LoadXml(string.Format("<sharedSchedule>{0}</sharedSchedule>", item.SharedScheduleGuid.ToString()));             
            }
            FromXml = xml;
        }

        /// <summary>
        /// The control will set the IItemScheduling interface with its data.
        /// </summary>
        /// <param name="item">IItemScheduling interface</param>
        public void ToIItemScheduling(IItemScheduling item)
        {
            // A null item is left alone and nothing is read from the control.
            if (item == null)
                return;

            // Reading ToXml parses the hidden field and may convert it, as described there.
            XmlDocument xmlDoc = ToXml;
            try
            {
                // If schedule is not set / required - clear the IItemScheduling interface.
                if (xmlDoc == null || xmlDoc.DocumentElement == null)
                {
                    // An empty hidden field lands here and clears all three item fields, which
                    // also disables the schedule.
                    item.SharedScheduleGuid = Guid.Empty;
                    item.ScheduleXml = string.Empty;
                    item.ScheduleEnabled = false;
                }
                else if (xmlDoc.DocumentElement.Name.ToLower() == "schedule")
                {
                    // Root names are compared in lower case, so Schedule and schedule both match.
                    // ScheduleEnabled is left as it was, and a root with any other name changes
                    // nothing on the item.
                    item.ScheduleXml = xmlDoc.OuterXml;
                    item.SharedScheduleGuid = Guid.Empty;
                }
                else if (xmlDoc.DocumentElement.Name.ToLower() == "sharedschedule")
                {
                    // The root's text must parse as a Guid. Otherwise the constructor throws, and
                    // the error is logged and rethrown below.
                    item.SharedScheduleGuid = new Guid(xmlDoc.DocumentElement.InnerText);
                    item.ScheduleXml = string.Empty;
                }
            }
            catch (Exception ex)
            {
                Brareza.NS.Logging.EventLog.ReportException("Failed to set the items schedule information", ex);
                // A bare throw rethrows the original exception after logging, keeping its stack
                // trace.
                throw;
            }
        }

        #endregion


        #region composite control overrides

        /// <summary>
        /// Init runs before child controls load post data, so the hidden field's value is read
        /// straight from the request form when it is still empty on a postback.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            if (scheduleXml.Value == "" && Page.IsPostBack)
            {
                string rightValue;
                // need to take care of the druppdown list value
                foreach (string key in Page.Request.Form.Keys)
                {
                    // Matches only the key made of UniqueID, one separator character and toXml.
                    // For UniqueID ctl00$sched that key is ctl00$sched$toXml, of length 11 + 1 + 5
                    // = 17. A toXml field inside a nested control has a longer key and is skipped.
                    if (key.StartsWith(UniqueID) && key.EndsWith(ToXmlFieldName) && key.Length == UniqueID.Length + 1 + ToXmlFieldName.Length)
                    {
                        rightValue = Page.Request.Form[key];
                        // we are intrested only in a nonempty value
                        if (!String.IsNullOrEmpty(rightValue))
                        {
                            // The first non-empty match wins. An empty posted value lets the
                            // search continue.
                            scheduleXml.Value = rightValue;
                            break;
                        }
                    }
                }
            }
            base.OnInit(e);
        }

        /// <summary>
        /// Kept in view state so a postback still knows how the loaded schedule was formatted. It
        /// stays null until LoadFromXml reads a schedule root.
        /// </summary>
        private bool? ScheduleFormat60
        {
            get
            {
                object obj = this.ViewState["ScheduleFormat60"];
                return (obj != null) ? ((bool)obj) : (bool?)null;                
            }
            set
            {
                this.ViewState["ScheduleFormat60"] = value;
            }
        }

        /// <summary>
        /// Works in two stages. The first checks the root and normalises a schedule root, turning
        /// any failure into one generic format error. The second selects the dropdown entries and
        /// repeat values. XPath queries starting with // search the whole document whatever the
        /// context node.
        /// </summary>
        private void LoadFromXml()
        {

            XmlNode schedNode = null;

            // Verify/cleanse the data that we are being asked to load.
            try
            {
                // A null or root-less document selects the first entry, None, when that option is
                // shown. Otherwise the ArgumentException is caught below and reported as the
                // generic format error.
                if (_FromXml == null || _FromXml.DocumentElement == null)
                {
                    if (this.ShowNoneScheduleOption)
                    {
                        scheduleOptions.SelectedIndex = 0;
                        return;
                    }
                    throw new ArgumentException("Invalid xml");
                }
                
                // This name check ignores case, but the later XPath queries for Schedule and
                // sharedSchedule are case-sensitive. A root spelled differently passes here yet
                // may match no node.
                if (_FromXml.DocumentElement.Name.ToLower() != "sharedschedule" && _FromXml.DocumentElement.Name.ToLower() != "schedule")
                {
                    throw new ArgumentException("Error:XML does not contain a 'schedule' or 'sharedschedule' node.");
                }

                // If it is a non-shared schedule, it might need to be converted.
                if (_FromXml.DocumentElement.Name.ToLower() == "schedule")
                {

                    // A missing tz attribute marks the document as format 60 (stored as true).
                    // When tz is present, the XML is converted with Post70 and reloaded into the
                    // same document, replacing its content.
                    XmlAttribute value = _FromXml.DocumentElement.Attributes["tz"];
                    ScheduleFormat60 = (value == null);

                    if (!this.ScheduleFormat60.Value)
                    {
                        _FromXml.LoadXml(Schedule.ConvertScheduleXml(_FromXml.OuterXml, Schedule.XmlFormat.Post70));
                    }
                    // Stays null when no Schedule element exists, in which case the second stage
                    // only looks for sharedSchedule.
                    schedNode = _FromXml.DocumentElement.SelectSingleNode("//Schedule");
                }
            }
            catch (Exception)
            {
                throw new Exception("Failed to load schedule xml.  Please verify that the xml is in the correct format. <schedule>...</schedule> or <sharedSchedule>...<sharedSchedule>");
            }

            // We were sucessful in verifying/cleansing the schedule xml.
            try
            {
                // Evaluate if this is a shared schedule or regular schedule.
                XmlNode schedNode2 = null;
                // Trigger supplies the Interval attribute used for minute and hour repeats.
                XmlNode schedNode3 = null;
                if (schedNode != null)
                {
                    schedNode2 = schedNode.SelectSingleNode("//sharedSchedule");
                    schedNode3 = schedNode.SelectSingleNode("//Trigger");
                }
                else
                {
                    schedNode2 = this._FromXml.DocumentElement.SelectSingleNode("//sharedSchedule");
                }

                // Makes sure only one branch runs: a sharedSchedule element anywhere wins over the
                // date/time fields.
                bool setForm = false;

                // Load the schedule depending on the type.
                if (schedNode2 != null && !setForm)
                {
                    // Picks the SharedSchedule entry (index 2 with None listed, 1 without). It
                    // then selects the list item whose value equals the element text, ignoring
                    // case; with no match the list selection is left as it was.
                    int cnt = 0;
                    if (ShowNoneScheduleOption)
                    {
                        scheduleOptions.SelectedIndex = 2;
                    }
                    else
                    {
                        scheduleOptions.SelectedIndex = 1;
                    }

                    foreach (ListItem liSS in sharedSchedule.Items)
                    {
                        if (liSS.Value.ToLower() == schedNode2.InnerText.ToLower())
                        {
                            sharedSchedule.SelectedIndex = cnt;
                            break;
                        }
                        cnt++;
                    }
                    setForm = true;
                }

                if (schedNode != null && !setForm)
                {
                    // Selects the AtDateTime entry, then fills the picker and repeat controls from
                    // BeginDate, DaysInterval, Trigger and WeeksInterval.
                    if (ShowNoneScheduleOption)
                    {
                        scheduleOptions.SelectedIndex = 1;
                    }
                    else
                    {
                        scheduleOptions.SelectedIndex = 0;
                    }
                    XmlNode schedNodes4 = schedNode.SelectSingleNode("//BeginDate");
                    if (schedNodes4 != null)
                    {
                        // DateTime.Parse uses the current culture and throws on text it cannot
                        // read. The outer catch rethrows that as a plain Exception.
                        dateTime1.SelectedDate = DateTime.Parse(schedNodes4.InnerText);
                    }
                    XmlNode xmlDaysInterval = schedNode.SelectSingleNode("//DaysInterval");
                    if (xmlDaysInterval != null)
                    {
                        // Any DaysInterval element turns repeating on. The Trigger's Interval then
                        // decides between a minute/hour repeat and a day repeat.
                        repeatEveryChkBox.Checked = true;
                        // A daily interval of 1 with a non-zero Interval means a repeat within the
                        // day. Interval 15 gives rec 14, selecting item 15 in minutes. Larger
                        // values use integer division by 60: 120 gives rec 1, item 2 in hours, and
                        // 90 gives item 1 hour.
                        if (xmlDaysInterval.InnerText == "1" && schedNode3.Attributes.GetNamedItem("Interval").Value != "0")
                        {
                            // Load the minutes or Hours interval
                            if (int.Parse(schedNode3.Attributes.GetNamedItem("Interval").Value) < 60)
                            {
                                int rec = int.Parse(schedNode3.Attributes.GetNamedItem("Interval").Value) -1;
                                // An out-of-range rec leaves repeatUnits as it was but still sets
                                // the unit type.
                                if (rec >= 0 && rec < 60)
                                    repeatUnits.SelectedIndex = rec;

                                repeatUnitType.SelectedIndex = 0;
                            }
                            else
                            {
                                int rec = (int.Parse(schedNode3.Attributes.GetNamedItem("Interval").Value) / 60) - 1;
                                if (rec >= 0 && rec < 24)
                                    repeatUnits.SelectedIndex = rec;

                                repeatUnitType.SelectedIndex = 1;
                            }
                        }
                        else
                        {
                            // Load the day interval
                            int rec = int.Parse(xmlDaysInterval.InnerText) - 1;
                            // Day repeats: DaysInterval 3 gives rec 2, selecting item 3 with unit
                            // index 2, days. rec must fall in 0 to 31.
                            if (rec >= 0 && rec < 32)
                                repeatUnits.SelectedIndex = rec;

                            repeatUnitType.SelectedIndex = 2;
                        }
                    }
                    // A WeeksInterval element also turns repeating on. Because it is read after
                    // DaysInterval, its unit wins: 4 gives rec 3, item 4, unit index 3.
                    XmlNode schedNodes8 = schedNode.SelectSingleNode("//WeeksInterval");
                    if (schedNodes8 != null)
                    {
                        repeatEveryChkBox.Checked = true;

                        int rec = int.Parse(schedNodes8.InnerText) - 1;
                        if (rec >= 0 && rec < 53)
                            repeatUnits.SelectedIndex = rec;

                        repeatUnitType.SelectedIndex = 3;
                    }

                }
            }
            catch (Exception xe)
            {
                // Callers receive a plain Exception carrying only the original message, not the
                // original exception type.
                throw new Exception(xe.Message);
            }
        }

        /// <summary>
        /// Builds a fixed tree: the hidden XML field, the schedule type dropdown, a date/time panel
        /// with repeat inputs, and a shared schedule panel with New and Edit buttons. The IDs set
        /// here name the posted fields and the elements the client script addresses, including the
        /// key OnInit matches.
        /// </summary>
        protected override void CreateChildControls()
        {
            mainDiv = new Panel();
            mainDiv.ID = "Div";
            mainDiv.CssClass = "aliScheduleControl";

            scheduleXml.ID = ToXmlFieldName;
            mainDiv.Controls.Add(scheduleXml);

            #region Main options radio
            Panel scheduleOptionDiv = new Panel();
            mainDiv.Controls.Add(scheduleOptionDiv);
            scheduleOptionDiv.ID = "ScheduleOptionDiv";
            scheduleOptionDiv.CssClass = "aliScheduleControlScheduleOption";
            scheduleOptionDiv.Controls.Add(mainOption1Label);
            mainOption1Label.ID = "MainOptions1Label";
            // The label also carries the lower-cased localized word for Schedule as a value
            // attribute.
            mainOption1Label.Attributes.Add("value", rm.GetString("Schedule").ToLower());
            mainOption1Label.Text = " " + rm.GetString("Schedule") + ":&nbsp";

            scheduleOptionDiv.Controls.Add(scheduleOptions);
            scheduleOptions.ID = "ScheduleOptions";
            scheduleOptions.CssClass = "aliScheduleControlDropdownList";
            #endregion

            Panel scheduleOptionInnerDiv = new Panel();
            scheduleOptionDiv.Controls.Add(scheduleOptionInnerDiv);
            scheduleOptionInnerDiv.ID = "ScheduleOptionInnerDiv";
            scheduleOptionInnerDiv.CssClass = "aliScheduleControlScheduleOptionInner";

            #region at date/time
            scheduleOptionInnerDiv.Controls.Add(div16);
            div16.ID = "ScheduleOptionInner0Div";
            div16.CssClass = "aliScheduleControlScheduleOptionInner0";

            Panel div15 = new Panel();
            div15.ID = "AtDateTimeScheduleSelect";
            div15.CssClass = "AtDateTimeScheduleSelect";

            dateTime1.ID = "dateTime1";
            dateTime1.Font.Size = 8;
            dateTime1.Font.Names = new String[] { "verdana" };
            // Defaults to now. LoadFromXml replaces it when the loaded schedule has a BeginDate.
            dateTime1.SelectedDate = System.DateTime.Now;
            // Points the picker's change callback at this control's client toXML function, so time
            // edits rewrite the hidden XML.
            dateTime1.ClientSideOnTimeChange = ClientID + ".toXML";
            
            div15.Controls.Add(dateTime1);
            #endregion
            div16.Controls.Add(div15);

            #region Repeat options
            Panel div17 = new Panel();
            div16.Controls.Add(div17);
            div17.ID = "ScheduleOptionInner1RepeatOptionsDiv";
            div17.CssClass = "aliScheduleControlScheduleOptionInner0RepeatOptions";

            div17.Controls.Add(repeatEveryChkBox);
            repeatEveryChkBox.ID = "repeatEveryChkBox";

            Label rr = new Label();
            div17.Controls.Add(rr);
            rr.ID = "repeatEveryLabel";
            rr.Text = " " + rm.GetString("RepeatEvery") + ": ";

            div17.Controls.Add(repeatUnits);
            repeatUnits.ID = "select80";
            repeatUnits.CssClass = "aliScheduleControlDropdownList";
            // The same values 1 to 59 serve every unit. LoadFromXml selects at most the 24th for
            // hours, the 32nd for days and the 53rd for weeks.
            for (int i = 1; i <= 59; i++)
            {
                repeatUnits.Items.Add(new ListItem(i.ToString(), i.ToString()));
            }

            div17.Controls.Add(new LiteralControl("&nbsp;"));

            div17.Controls.Add(repeatUnitType);
            repeatUnitType.ID = "select81";
            repeatUnitType.CssClass = "aliScheduleControlDropdownList";
            repeatUnitType.Items.Add(new ListItem(rm.GetString("Minutes"), "minutes"));
            repeatUnitType.Items.Add(new ListItem(rm.GetString("Hours"), "hours"));
            repeatUnitType.Items.Add(new ListItem(rm.GetString("Days"), "days"));
            repeatUnitType.Items.Add(new ListItem(rm.GetString("Weeks"), "weeks"));

            #endregion

            #region shared schedule
            scheduleOptionInnerDiv.Controls.Add(div59);
            div59.ID = "ScheduleOptionInner3Div";
            div59.CssClass = "aliScheduleControlScheduleOptionInner3";

            HtmlTable table = new HtmlTable();
            table.Style.Add(HtmlTextWriterStyle.BorderCollapse, "collapse");

            HtmlTableRow tableRow = new HtmlTableRow();
            table.Rows.Add(tableRow);

            HtmlTableCell tableCell = new HtmlTableCell();
            tableCell.Style.Add(HtmlTextWriterStyle.Padding, "0px");
            tableRow.Cells.Add(tableCell);
            tableCell.Controls.Add(new LiteralControl(" " + rm.GetString("SelectSharedSchedule") + ": "));
            tableCell.Controls.Add(sharedSchedule);
            sharedSchedule.CssClass = "aliScheduleControlDropdownList";
            sharedSchedule.ID = "SharedSchedule";

            // create a cell that can be used for displaying a 'New Schedule' option
            HtmlTableCell newButtonCell = new HtmlTableCell();
            newButtonCell.Style.Add(HtmlTextWriterStyle.Padding, "0px");
            tableRow.Cells.Add(newButtonCell);
            newButton.ID = "newButton";
            newButton.Style.Add(HtmlTextWriterStyle.Margin, "0px 0px 0px 10px");
            newButton.Style.Add("border", "1px solid white");
            newButton.Style.Add(HtmlTextWriterStyle.Padding, "0px 2px");
            newButton.Style.Add(HtmlTextWriterStyle.Cursor, "pointer");
            newButton.Attributes.Add("onmouseover", "this.style.border='1px solid gray'; this.style.backgroundColor = '#fff1bf';");
            newButton.Attributes.Add("onmouseout", "this.style.border='1px solid white'; this.style.backgroundColor = '';");
            newButton.Style.Add(HtmlTextWriterStyle.Display, "none");
            // The click is routed through the script manager to the client object's newButtonClick
            // method.
            ScriptManager.ClientEvents.Add(newButton, "click", "#thisObj.newButtonClick()");

            HtmlImage newButtonImage = new HtmlImage();
            newButtonImage.Src = "/Brareza/Images/icn20New.gif";
            newButtonImage.Style.Add(HtmlTextWriterStyle.VerticalAlign, "-2px");
            newButtonImage.Style.Add(HtmlTextWriterStyle.Margin, "0px 3px");
            newButton.Controls.Add(newButtonImage);

            Label newButtonLabel = new Label();
            newButtonLabel.Text = rm.GetString("New") + "&nbsp;";
            newButton.Controls.Add(newButtonLabel);
            newButtonCell.Controls.Add(newButton);



            // create a cell that can be used for displaying an 'Edit Schedule' option
            HtmlTableCell editButtonCell = new HtmlTableCell();
            editButtonCell.Style.Add(HtmlTextWriterStyle.Padding, "0px");
            tableRow.Cells.Add(editButtonCell);
            editButton.ID = "editButton";
            editButton.Style.Add(HtmlTextWriterStyle.Margin, "0px");
            editButton.Style.Add("border", "1px solid white");
            editButton.Style.Add(HtmlTextWriterStyle.Padding, "0px 2px");
            editButton.Style.Add(HtmlTextWriterStyle.Cursor, "pointer");
            editButton.Attributes.Add("onmouseover", "this.style.border='1px solid gray'; this.style.backgroundColor = '#fff1bf';");
            editButton.Attributes.Add("onmouseout", "this.style.border='1px solid white'; this.style.backgroundColor = '';");
            editButton.Style.Add(HtmlTextWriterStyle.Display, "none");
            ScriptManager.ClientEvents.Add(editButton, "click", "#thisObj.editButtonClick()");
            
            HtmlImage editButtonImage = new HtmlImage();
            // Unlike the New button's fixed image path, the Edit image link comes from
            // WebControlsResourceDealer.
            editButtonImage.Src = WebControlsResourceDealer.GetResourceLink("icon_edit.gif", "ScheduleControl");
            editButtonImage.Style.Add(HtmlTextWriterStyle.VerticalAlign, "-4px");
            editButtonImage.Style.Add(HtmlTextWriterStyle.Margin, "0px 3px");
            editButton.Controls.Add(editButtonImage);

            Label editButtonLabel = new Label();
            editButtonLabel.Text = rm.GetString("Edit") + "&nbsp;";
            editButton.Controls.Add(editButtonLabel);

            editButtonCell.Controls.Add(editButton);

            
            div59.Controls.Add(table);
            #endregion

            Controls.Add(mainDiv);
            EnsureChildControls();
        }

        /// <summary>
        /// Fills the shared schedule list and script array, adds the schedule type entries on the
        /// first request, then applies any FromXml set earlier. The whole pass is timed by the code
        /// profiler.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            using (Brareza.Profiling.CodeProfiling.CodeProfiler.StartProfiling(this.GetType().FullName, "OnLoad"))
            {
                EnsureChildControls();

                // set good display modes based on properties.
                if (ShowNewSharedScheduleButton)
                {
                    newButton.Style.Add(HtmlTextWriterStyle.Display, "");
                }
                if (ShowEditSharedScheduleButton)
                {
                    editButton.Style.Add(HtmlTextWriterStyle.Display, "");
                }

                // "Shared" schedule
                if (DataProvider != null)
                {
                    // The provider is required; without it OnLoad throws before any schedule data
                    // is prepared.
                    IList<Brareza.WebControls.ISharedSchedule> schedules = new List<Brareza.WebControls.ISharedSchedule>();
                    using (Brareza.Profiling.CodeProfiling.CodeProfiler.StartProfiling(this.GetType().FullName, "GetSharedSchedules"))
                    {
                        schedules = DataProvider.GetSharedSchedules();
                    }

                    int i = 0;
                    // Declares a page-global array named after ClientID and sized to the
                    // provider's list, whose slot i holds schedule i's XML. A slot lines up with
                    // the dropdown position only while the provider returns the same order as when
                    // the list was filled.
                    sharedScheduleScript.AppendLine("var " + ClientID + "_sharedScheduleXml = new Array(" + schedules.Count + ");");
                    foreach (Brareza.WebControls.ISharedSchedule schedule in schedules)
                    {
                        // List items come from view state after the first request, so they are
                        // added only then. The script array is rebuilt on every request.
                        if (!Page.IsPostBack)
                        {
                            ListItem li = new ListItem();
                            li.Text = schedule.Text;
                            li.Value = schedule.Value;
                            sharedSchedule.Items.Add(li);
                        }

                        string scheduleXml = schedule.ScheduleXml;
                        // Line breaks are removed so the XML fits in a single-line string literal.
                        scheduleXml = scheduleXml.Replace("\r", "").Replace("\n", "");
                        // Backslashes are doubled first so the escapes added next are not doubled
                        // themselves. Single quotes are escaped to stay inside the quoted literal,
                        // and </ becomes <\/ so a closing tag in the XML cannot end the script
                        // element. For example, a'b</x> becomes a\'b<\/x>.
                        scheduleXml = scheduleXml.Replace("\\", "\\\\").Replace("'", "\\'").Replace("</", "<\\/");
                        sharedScheduleScript.AppendLine(ClientID + "_sharedScheduleXml[" + i + "] = '" + scheduleXml + "';");
                        i++;
                    }
                }
                else
                {
                    throw new Exception("ScheduleControl: You must define a data provider.");
                }

                // This entry order fixes the indices the rest of the class relies on: with None
                // shown, None is 0, AtDateTime 1 and SharedSchedule 2. Each value is the same
                // localized text as the label.
                if (!Page.IsPostBack)
                {
                    if (ShowNoneScheduleOption) 
                    {
                        scheduleOptions.Items.Add(new ListItem(rm.GetString("None"), rm.GetString("None")));
                    }
                    scheduleOptions.Items.Add(new ListItem(rm.GetString("AtDateTime"), rm.GetString("AtDateTime")));
                    scheduleOptions.Items.Add(new ListItem(rm.GetString("SharedSchedule"), rm.GetString("SharedSchedule")));
                }

                // A document with no child nodes, such as the default empty one, is not loaded, so
                // the inputs keep their defaults.
                if (_FromXml != null && _FromXml.ChildNodes.Count > 0)
                {
                    LoadFromXml();
                }
                // From here on, the FromXml setter applies new documents immediately.
                OnLoadComplete = true;

                base.OnLoad(e);
            }
        }

        /// <summary>
        /// Attaches client handlers to each input, exposes child elements and settings to the
        /// client object, and queues its init call.
        /// </summary>
        protected override void OnPreRender(EventArgs e)
        {
            dateTime1.EnableSettingPageDirtyOnChange = EnableSettingPageDirtyOnChange;

            scheduleOptions.Attributes.Add("onchange", ClientID + ".mainOptionsChange(1);" + ClientID + ".scheduleTypeChanged(this);");
            repeatEveryChkBox.Attributes.Add("onclick", ClientID + ".scheduleRepeatChkBoxChanged(this);");

            // Repeat count and shared schedule changes call toXML directly, so each edit rewrites
            // the hidden field that ToXml later reads.
            repeatUnits.Attributes.Add("onchange", ClientID + ".toXML()");
            repeatUnitType.Attributes.Add("onchange", ClientID + ".repeatUnitTypeChanged(this);");
            sharedSchedule.Attributes.Add("onchange", ClientID + ".toXML()");

            // Set again so the callback uses the ClientID in effect at pre-render.
            dateTime1.ClientSideOnTimeChange = ClientID + ".toXML";
            if (!string.IsNullOrEmpty(_ClientSideOnScheduleTypeChange))
            {
                ScriptManager.ClientObjects.ModifyClientObject("clientSideOnScheduleTypeChange", _ClientSideOnScheduleTypeChange);
            }

            // Sent as the lower-case text true or false, which matches JavaScript's boolean
            // literals.
            ScriptManager.ClientObjects.ModifyClientObject("showNoneScheduleOption", _ShowNoneScheduleOption.ToString().ToLower());

            ScriptManager.ClientObjects.AddControl("optionDiv0", div16, WebControlsScriptManager.ClientObject.ServerControlType.HtmlElement);
            ScriptManager.ClientObjects.AddControl("optionDiv3", div59, WebControlsScriptManager.ClientObject.ServerControlType.HtmlElement);
            ScriptManager.ClientObjects.AddControl("scheduleOptions", scheduleOptions, WebControlsScriptManager.ClientObject.ServerControlType.HtmlElement);
            ScriptManager.ClientObjects.AddControl("repeatUnits", repeatUnits, WebControlsScriptManager.ClientObject.ServerControlType.HtmlElement);
            ScriptManager.ClientObjects.AddControl("repeatUnitType", repeatUnitType, WebControlsScriptManager.ClientObject.ServerControlType.HtmlElement);
            ScriptManager.ClientObjects.AddControl("dateTime1", dateTime1, WebControlsScriptManager.ClientObject.ServerControlType.ClientObject);
            ScriptManager.ClientObjects.AddControl("repeatEveryChkBox", repeatEveryChkBox, WebControlsScriptManager.ClientObject.ServerControlType.HtmlElement);

            // A click handler name is passed only when the matching button is also shown.
            if (!string.IsNullOrEmpty(ClientSideOnNewSharedScheduleButtonClick) && this.ShowNewSharedScheduleButton)
            {
                ScriptManager.ClientObjects.ModifyClientObject("clientSideOnNewButtonClick", ClientSideOnNewSharedScheduleButtonClick);
            }

            if (!string.IsNullOrEmpty(ClientSideOnEditSharedScheduleButtonClick) && this.ShowEditSharedScheduleButton)
            {
                ScriptManager.ClientObjects.ModifyClientObject("clientSideOnEditButtonClick", ClientSideOnEditSharedScheduleButtonClick);
            }

            // Queued after all the registrations above it.
            ScriptManager.ClientObjects.ExecuteScript("#thisObj.init()");

            // Each input gets its own handler that marks the page dirty through
            // window.awc_pageDirtyControl when that object exists. setPageDirty passes the same
            // setting to the client object.
            if (EnableSettingPageDirtyOnChange)
            {
                ScriptManager.ClientEvents.Add(sharedSchedule, "change", "if(window.awc_pageDirtyControl) window.awc_pageDirtyControl.setDirty()");
            }
            if (EnableSettingPageDirtyOnChange)
            {
                ScriptManager.ClientEvents.Add(scheduleOptions, "change", "if(window.awc_pageDirtyControl) window.awc_pageDirtyControl.setDirty()");
            }
            if (EnableSettingPageDirtyOnChange)
            {
                ScriptManager.ClientEvents.Add(repeatEveryChkBox, "click", "if(window.awc_pageDirtyControl) window.awc_pageDirtyControl.setDirty()");
            }
            if (EnableSettingPageDirtyOnChange)
            {
                ScriptManager.ClientEvents.Add(repeatUnits, "change", "if(window.awc_pageDirtyControl) window.awc_pageDirtyControl.setDirty()");
            }
            if (EnableSettingPageDirtyOnChange)
            {
                ScriptManager.ClientEvents.Add(repeatUnitType, "change", "if(window.awc_pageDirtyControl) window.awc_pageDirtyControl.setDirty()");
            }
            if (EnableSettingPageDirtyOnChange)
            {
                ScriptManager.ClientObjects.ModifyClientObject("setPageDirty", "true");
            }
            
            base.OnPreRender(e);

            
        }

        public override void RenderBeginTag(HtmlTextWriter writer)
        {
            // During render, we can add our controls that we want to have "property access" to.
            ScriptManager.ClientObjects.AddControl("scheduleDateTime", dateTime1, WebControlsScriptManager.ClientObject.ServerControlType.ClientObject);
            base.RenderBeginTag(writer);
        }
        public override void RenderEndTag(HtmlTextWriter writer)
        {
            // Writes the array built in OnLoad just before the closing tag, after the child
            // controls' markup. With no shared schedules it still declares an empty array.
            writer.Write("<script type=\"text/javascript\">" + sharedScheduleScript + "</script>");
            base.RenderEndTag(writer);
        }
        #endregion
    }

}
