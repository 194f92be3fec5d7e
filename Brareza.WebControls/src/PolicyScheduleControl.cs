/*
 * Lets a user edit a schedule in an ASP.NET composite control: timed and windowed triggers, logon
 * and startup triggers, start and end dates, a time zone and run conditions. The control renders
 * as a virtual window, a page dialog or a nested block. On postback, OnInit loads the posted
 * schedule XML into InputXml. BuildScheduleTableRows turns that XML into MaintenanceWindowControl
 * rows held in Windows and ScheduleTable, and ToXml turns the rows back into XML, which OnLoad
 * stores in a hidden field. After OnLoad builds the layout, OnPreRender rebuilds the rows,
 * RenderBeginTag hands property values to the client-side object through ScriptManager, and a
 * callback adds rows without a full postback.
 */
namespace Brareza.WebControls
{
    using System;
    using System.IO;
    using System.Text;
    using System.ComponentModel;
    using System.Xml;
    using System.Reflection;
    using System.Resources;
    using System.Data;
    using System.Runtime.InteropServices;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using System.Web.UI.HtmlControls;
    using System.Drawing;
    using ComponentArt.Web.UI;
    using System.Collections.Generic;
    using Brareza.WebControls;
    using Brareza.WebControls.Secure;
    using Brareza.Profiling.CodeProfiling;
    using Brareza.Common.Scheduling;

    /// <summary>
    /// PolicyScheduleControl is a control that allows the user to interact with an Brareza Schedule and/or ComplianceChecks
    /// </summary>
    [Guid("70821d4f-dc3d-4896-adba-bb0dde47233e")]
    [ToolboxData("<{0}:PolicyScheduleControl runat=\"server\"></{0}:PolicyScheduleControl>")]
    [ToolboxBitmap(typeof(PolicyScheduleControl), "PolicyScheduleControl.PolicyScheduleControl.bmp")]
    [InternalReadOnlyHandling()]
    [RenderCssAndJSFiles( false, true )]
    public class PolicyScheduleControl : BrarezaCompositeControl, IMaintenanceWindowConsumer, IHierarchy
    {
        /// <summary>
        /// Constructor for the PolicyScheduleControl class. Sets the EnableScriptManager property to true to enable the Scriptmanager.
        /// </summary>
        public PolicyScheduleControl()
        {
            // Later stages register child controls, client events and property values through
            // ScriptManager.ClientObjects and ClientEvents, so script manager support is switched
            // on as soon as the control exists.
            EnableScriptManager = true;
        }

        /// <availability>7.1</availability>
        [Bindable(true),
        Description("The Start date of the duration selector"),
        Category("Brareza"),
        Localizable(false),
        DefaultValue("")]
        public DateTime StartDate
        {
            // Defaults to today. When BuildScheduleTableRows finds a parseable "start" attribute
            // in the schedule XML, it overwrites this value. BuildAdvanceWindow copies the value
            // into both start/end date editors, and ToXml always writes it as the schedule start.
            get { return _StartDate; }
            set { _StartDate = value; }
        }

        private DateTime _StartDate = DateTime.Today;

        /// <availability>7.1</availability>
        [Localizable(false),
        Description("The End date of the maintenance window."),
        DefaultValue(""),
        Category("Brareza"),
        Bindable(true)]
        public DateTime EndDate
        {
            // Defaults to today. ToXml writes this value into the schedule only while
            // EnableEndDate is true, so a stored date with the end switched off is not sent out.
            get { return _EndDate; }
            set { _EndDate = value; }
        }

        private DateTime _EndDate = DateTime.Today;

        /// <availability>7.1</availability>
        [Category("Brareza"),
        Localizable(false),
        Description("Gets/Sets whether to enable the end date of the duration selector"),
        Bindable(true),
        DefaultValue("")]
        public bool EnableEndDate
        {
            get 
            {
                // ViewState wins once the setter has run. Until then, the value comes from the
                // EndDisable checkbox's Checked state, so a value set in code or read from XML
                // outlives later changes to that checkbox.
                if (this.ViewState["EnableEndDate"] == null)
                {
                    return EndDisable.Checked;
                }
                else
                {
                    return (bool)this.ViewState["EnableEndDate"];
                }
            }
            set 
            {
                // Writes both ViewState and the checkbox, so either branch of the getter returns
                // the same value afterwards. BuildScheduleTableRows calls this setter whenever an
                // "end" attribute is present: true if the attribute parses, false if it does not.
                this.ViewState["EnableEndDate"] = value;
                EndDisable.Checked = value;
            }
        }

        /// <summary>
        /// Gets/Sets whether the user is blocked from changing the control's values
        /// </summary>
        public bool ReadOnly
        {
            // Besides disabling UI parts in RenderBeginTag, this flag disables the advanced
            // window's OK button when BuildAdvanceWindow runs. Callback_Callback sets it back to
            // false for every "add" callback.
            set { _ReadOnly = value; }
            get { return _ReadOnly; }
        }

        /// <availability>7.1</availability>
        public override bool Enabled
        {
            get
            {
                // Enabled and ReadOnly are two views of one field. GenerateToolbar uses Enabled
                // for the Add button, and RenderBeginTag sends it to the client as "enabled".
                return !ReadOnly;
            }
            set
            {
                ReadOnly = !value;
            }
        }
        private bool _ReadOnly = false;

        /// <summary>
        /// Gets/Sets whether the maintenance window needs to be at an exact time to start.
        /// </summary>
        public bool ExactTimeRequired
        {
            // One control-wide flag. ToXml copies it onto every trigger it creates. The parser
            // only ever sets it to true, when any trigger carries exact="True" or "true", so one
            // such trigger marks the whole schedule.
            set { _ExactTimeRequired = value; }
            get { return _ExactTimeRequired; }
        }
        private bool _ExactTimeRequired = false;

        /// <summary>
        /// Gets/Sets whether the user must be logged on to start the maintenance window.
        /// </summary>
        public bool UserMustBeLoggedOn
        {
            set
            {
                // Setting this to true first clears UserMustNotBeLoggedOn through its setter. That
                // setter only recurses back here when its value is true, so the chain stops after
                // one step. Because both fields change only through these setters, at most one of
                // them is true at a time, and ToXml emits at most one logon modifier.
                if (value == true)
                {
                    UserMustNotBeLoggedOn = false;
                }
                _UserMustBeLoggedOn = value;
            }
            get { return _UserMustBeLoggedOn; }
        }
        private bool _UserMustBeLoggedOn = false;

        /// <summary>
        /// Gets/Sets whether the user must NOT be logged on to start the maintenance window.
        /// </summary>
        public bool UserMustNotBeLoggedOn
        {
            set
            {
                // Mirror of UserMustBeLoggedOn: true clears the other flag, and false leaves it
                // alone. Example: parsing a "Logon" modifier with requireUser="false" sets this to
                // true and forces UserMustBeLoggedOn to false.
                if (value == true)
                {
                    UserMustBeLoggedOn = false;
                }
                _UserMustNotBeLoggedOn = value;
            }
            get { return _UserMustNotBeLoggedOn; }
        }
        private bool _UserMustNotBeLoggedOn = false;

        /// <summary>
        /// Gets/Sets whether the computer must be connected to the network to start the maintenance window.
        /// </summary>
        public bool ComputerMustBeOnNetwork
        {
            // When true, ToXml adds a network modifier to the schedule. The parser sets it from
            // any modifier of type "Network", and the advanced window's checkbox starts checked to
            // match.
            set { _ComputerMustBeOnNetwork = value; }
            get { return _ComputerMustBeOnNetwork; }
        }
        private bool _ComputerMustBeOnNetwork = false;

        /// <summary>
        /// Gets/Sets whether we are using a page dialog or the iFrame window manager.
        /// </summary>
        public PolicyScheduleModes OperatingMode
        {
            // The code handles three modes. StandAlone wraps everything in the controlWindow
            // virtual window. Dialog adds a title bar and page-level CSS. Any other value, such as
            // Nested, adds the outer table and the advanced button straight to the control with no
            // footer buttons.
            set { _OperatingMode = value; }
            get { return _OperatingMode; }
        }
        private PolicyScheduleModes _OperatingMode = PolicyScheduleModes.StandAlone;

        [DefaultValue(""),
        Localizable(false),
        Description("Sets the PageDirtyControl to use"),
        Bindable(true),
        Category("Brareza"),
        Obsolete("This property no longer does anything. Use EnableSettingPageDirtyOnChange in conjunction with a PageDirtyControl on the page.")]
        public PageDirtyControl PageDirtyControl
        {
            get { return _PageDirtyControl; }
            set { _PageDirtyControl = value; }
        }
        private PageDirtyControl _PageDirtyControl = null;

        /// <availability>7.1</availability>
        public XmlDocument InputXml
        {
            get
            {
                // Created on first read, so callers always get a document. A new, empty document
                // has an empty OuterXml, and BuildScheduleTableRows uses that to tell a first
                // request, with nothing loaded, from one carrying a schedule.
                if (_InputXml == null)
                {
                    _InputXml = new XmlDocument();
                }
                return _InputXml;
            }
            set
            {
                // OnLoad replaces the document with the result of ToXml, so from then on InputXml
                // holds the serialized form of the current rows rather than the posted text.
                _InputXml = value;
            }
        }
        private XmlDocument _InputXml = null;

        /// <availability>7.1</availability>
        [Description("Contains the DurationSelector's MaintenanceWindowControls"),
        Category("Content")]
        public IList<MaintenanceWindowControl> Windows
        {
            // Rows can come from markup or from parsed XML. Every row in this list is passed
            // through CustomizeWindow and added to ScheduleTable by BuildScheduleTableRows, and
            // ToXml makes one trigger per entry. Replacing the list drops any rows not yet
            // serialized.
            get { return _Windows; }
            set { _Windows = value; }
        }
        private IList<MaintenanceWindowControl> _Windows = new List<MaintenanceWindowControl>();

        /// <availability>7.1</availability>
        [Description("Gets/Sets whether to mark the page dirty on changes"),
        Category("Behavior")]
        public bool EnableSettingPageDirtyOnChange
        {
            // Defaults to true. The flag is pushed into every row by CustomizeWindow and adds a
            // page-dirty handler to the time zone select. In RenderBeginTag it sets either
            // setPageDirty (Nested or Dialog) or setWindowDirty (StandAlone) on the client object.
            set { _EnableSettingPageDirtyOnChange = value; }
            get { return _EnableSettingPageDirtyOnChange; }
        }
        private bool _EnableSettingPageDirtyOnChange = true;

        /// <availability>7.1</availability>
        [Bindable(true),
        Localizable(false),
        Description("Gets/Sets the height of the scrollable content area."),
        DefaultValue(""),
        Category("Brareza")]
        public Unit ContentHeight
        {
            // Written through Unit.ToString as the CSS height of contentDiv, the scrolling area
            // that holds the schedule rows.
            get { return _ContentHeight; }
            set { _ContentHeight = value; }
        }
        private Unit _ContentHeight;

        /// <availability>7.1</availability>
        [Description("Gets/Sets the height of the scrollable content area."),
        Bindable(true),
        Category("Brareza"),
        DefaultValue(""),
        Localizable(false)]
        public Unit ContentMaxHeight
        {
            // Written through Unit.ToString as the CSS max-height of contentDiv, so the row list
            // scrolls once it grows past this size.
            get { return _ContentMaxHeight;}
            set { _ContentMaxHeight = value; }
        }
        private Unit _ContentMaxHeight;

        /// <availability>7.1</availability>
        [DefaultValue(""),
        Localizable(false),
        Description("Gets the time zone setting used for this duration."),
        Bindable(true),
        Category("Brareza")]
        public TimeZoneSetting TimeZoneSetting
        {
            // Defaults to Server. The parser replaces it from the "tz" attribute, GenerateToolbar
            // preselects the matching option, ToXml maps it to the schedule's time zone mode, and
            // RenderBeginTag sends its enum name to the client.
            get { return _TimeZoneSetting; }
            set { _TimeZoneSetting = value; }
        }
        private TimeZoneSetting _TimeZoneSetting = TimeZoneSetting.Server;

        /// <availability>7.1</availability>
        [DefaultValue(""),
        Category("Brareza"),
        Description("Gets/Sets the title for the control's dialog"),
        Localizable(false),
        Bindable(true)]
        public string DialogTitle
        {
            // OnInit replaces this with the "editPolicySchedule" resource string. The title shown
            // in OnLoad is therefore that string unless code sets the property after init.
            get { return _DialogTitle; }
            set { _DialogTitle = value; }
        }
        private string _DialogTitle = String.Empty;

        /// <availability>7.1</availability>
        [DefaultValue(""),
        Localizable(false),
        Description("Gets/Sets the instruction text"),
        Bindable(true),
        Category("Brareza")]
        public string InstructionText
        {
            // The default is an empty string, not null. An empty instruction line is therefore
            // rendered unless the property is set to null, which is the only case where OnLoad
            // falls back to the "chooseLabel" resource.
            get { return _InstructionText; }
            set { _InstructionText = value; }
        }
        private string _InstructionText = String.Empty;

        /// <availability>7.1</availability>
        [Description("Gets/Sets the check now button's text"),
        Category("Brareza"),
        Bindable(true),
        DefaultValue(""),
        Localizable(false)]
        public string CheckNowButtonText
        {
            // Null or empty means the check button shows the "checkNow" resource text instead.
            get { return _CheckNowButtonText; }
            set { _CheckNowButtonText = value; }
        }
        private string _CheckNowButtonText = String.Empty;

        /// <availability>7.1</availability>
        [Description("Gets/Sets the internal repeat text"),
        Category("Brareza"),
        Bindable(true),
        DefaultValue(""),
        Localizable(false)]
        public string InternalRepeatText
        {
            // Copied into every row by CustomizeWindow, including rows added through the callback.
            get { return _InternalRepeatText; }
            set { _InternalRepeatText = value; }
        }
        private string _InternalRepeatText = String.Empty;

        /// <availability>7.1</availability>
        [Description("Gets/Sets whether to show the check now button."),
        Category("Brareza"),
        Bindable(true),
        DefaultValue(""),
        Localizable(false)]
        public bool ShowTimeZoneSelector
        {
            // When false, GenerateToolbar adds no image, label or select. The timeZoneSelect field
            // then stays outside the page, though RenderBeginTag still sets its Disabled flag in
            // read-only mode.
            set { _ShowTimeZoneSelector = value; }
            get { return _ShowTimeZoneSelector; }
        }
        private bool _ShowTimeZoneSelector = true;

        /// <availability>7.1</availability>
        [Bindable(true),
        Description("Gets/Sets whether to show the schedule modifier checkboxes"),
        Category("Brareza"),
        DefaultValue(""),
        Localizable(false)]
        public bool ShowModifierCheckboxes
        {
            // Gates the whole "before check" section of the advanced window. Each checkbox inside
            // it is further gated by its own Show…Checkbox flag.
            get { return _ShowModifierCheckboxes; }
            set { _ShowModifierCheckboxes = value; }
        }
        private bool _ShowModifierCheckboxes = true;

        /// <availability>7.1</availability>
        [Category("Brareza"),
        Description("Gets/Sets whether to show the exact time modifier checkbox")]
        public bool ShowExactTimeCheckbox
        {
            get { return _ShowExactTimeCheckbox; }
            set { _ShowExactTimeCheckbox = value; }
        }
        private bool _ShowExactTimeCheckbox = true;

        /// <availability>7.1</availability>
        [Description("Gets/Sets whether to show the computer connected modifier checkbox"),
        Category("Brareza")]
        public bool ShowComputerConnectedCheckbox
        {
            get { return _ShowComputerConnectedCheckbox; }
            set { _ShowComputerConnectedCheckbox = value; }
        }
        private bool _ShowComputerConnectedCheckbox = true;

        /// <availability>7.1</availability>
        [Category("Brareza"),
        Description("Gets/Sets whether to show the user logged on modifier checkbox")]
        public bool ShowUserLoggedOnCheckbox
        {
            get { return _ShowUserLoggedOnCheckbox; }
            set { _ShowUserLoggedOnCheckbox = value; }
        }
        private bool _ShowUserLoggedOnCheckbox = true;

        /// <availability>7.1</availability>
        [Description("Gets/Sets whether to show the no user logged on modifier checkbox"),
        Category("Brareza")]
        public bool ShowNoUserLoggedOnCheckbox
        {
            get { return _ShowNoUserLoggedOnCheckbox; }
            set { _ShowNoUserLoggedOnCheckbox = value; }
        }
        private bool _ShowNoUserLoggedOnCheckbox = true;

        /// <availability>7.1</availability>
        [Localizable(false),
        Description("Gets/Sets whether to show the schedule modifier checkboxes"),
        Bindable(true),
        DefaultValue(""),
        Category("Brareza")]
        public bool ShowScheduledTimeMenuOption
        {
            // Each of the four Show…MenuOption flags decides whether one sub-item is added under
            // the toolbar's Add button. With all four false, the Add button has no sub-items.
            get { return _ShowScheduledTimeMenuOption; }
            set { _ShowScheduledTimeMenuOption = value; }
        }
        private bool _ShowScheduledTimeMenuOption = true;

        /// <availability>7.1</availability>
        [Description("Gets/Sets whether to show the schedule modifier checkboxes"),
        Category("Brareza"),
        Bindable(true),
        DefaultValue(""),
        Localizable(false)]
        public bool ShowScheduleWindowMenuOption
        {
            get { return _ShowScheduleWindowMenuOption; }
            set { _ShowScheduleWindowMenuOption = value; }
        }
        private bool _ShowScheduleWindowMenuOption = true;

        /// <availability>7.1</availability>
        [Localizable(false),
        DefaultValue(""),
        Description("Gets/Sets whether to show the schedule modifier checkboxes"),
        Category("Brareza"),
        Bindable(true)]
        public bool ShowUserLoginMenuOption
        {
            get { return _ShowUserLoginMenuOption; }
            set { _ShowUserLoginMenuOption = value; }
        }
        private bool _ShowUserLoginMenuOption = true;

        /// <availability>7.1</availability>
        [Description("Gets/Sets whether to show the schedule modifier checkboxes"),
        DefaultValue(""),
        Localizable(false),
        Category("Brareza"),
        Bindable(true)]
        public bool ShowComputerStartupMenuOption
        {
            get { return _ShowComputerStartupMenuOption; }
            set { _ShowComputerStartupMenuOption = value; }
        }
        private bool _ShowComputerStartupMenuOption = true;

        /// <availability>7.1</availability>
        [DefaultValue(""),
        Localizable(false),
        Category("Brareza"),
        Bindable(true),
        Description("Gets/Sets whether to show the check now button.")]
        public bool ShowCheckNowButton
        {
            // Controls whether the footer gets the check button. It also gates the
            // ClientSideOnComplianceCheckClick wiring in RenderBeginTag, and the footer exists
            // only in StandAlone and Dialog modes.
            get { return _ShowCheckNowButton; }
            set { _ShowCheckNowButton = value; }
        }
        private bool _ShowCheckNowButton = true;

        /// <availability>7.1</availability>
        [Localizable(false),
        DefaultValue(""),
        Category("Brareza"),
        Description("Gets/Sets whether to show the advanced button."),
        Bindable(true)]
        public bool ShowAdvancedButton
        {
            // When false, the advanced button is still created and registered but styled
            // display:none. The client script can still reach its object, for example to disable
            // it when there are no rows.
            get { return _ShowAdvancedButton; }
            set { _ShowAdvancedButton = value; }
        }
        private bool _ShowAdvancedButton = true;

        /// <availability>7.1</availability>
        [DefaultValue(""),
        Description("Gets/Sets the name of the client-side function to run when the ok button is clicked."),
        Localizable(false),
        Bindable(true),
        Category("Brareza")]
        public string ClientSideOnOkClick
        {
            // Names a client function, not a script body. RenderBeginTag appends "()" and then
            // closes the dialog when a window manager is present. The call is only wired in
            // StandAlone and Dialog modes, and only when the string is non-empty.
            set { _ClientSideOnOkClick = value; }
            get { return _ClientSideOnOkClick; }
        }
        private string _ClientSideOnOkClick;

        /// <availability>7.1</availability>
        [Category("Brareza"),
        DefaultValue(""),
        Localizable(false),
        Description("Gets/Sets a function to run when changes are made."),
        Bindable(true)]
        public string ClientSideOnChange
        {
            // Passed to each row by CustomizeWindow. RenderBeginTag also writes it unquoted as the
            // client object's clientSideOnChange value, so it must be a valid script expression,
            // such as a function name.
            get { return _ClientSideOnChange; }
            set { _ClientSideOnChange = value; }
        }
        private string _ClientSideOnChange;

        /// <availability>7.1</availability>
        [Description("Gets/Sets the name of the client-side function to run when the compliance check button is clicked."),
        Category("Brareza"),
        Bindable(true),
        DefaultValue(""),
        Localizable(false)]
        public string ClientSideOnComplianceCheckClick
        {
            // Wired to the check button as "name(); close dialog if a window manager exists", but
            // only when ShowCheckNowButton is true, the mode is StandAlone or Dialog, and the name
            // is non-empty.
            set { _ClientSideOnComplianceCheckClick = value; }
            get { return _ClientSideOnComplianceCheckClick; }
        }
        private string _ClientSideOnComplianceCheckClick;
        
        /// <availability>7.1</availability>
        [Localizable(false),
        DefaultValue(false),
        Description("Gets/Sets whether the control in standalone mode should start visible"),
        Category("Brareza")]
        public bool Visible
        {
            // This declaration hides the base Control.Visible without overriding it, so the
            // control itself still renders. The value is read only in OnLoad, where it sets
            // whether the StandAlone virtual window starts shown.
            get { return _Visible; }
            set { _Visible = value; }
        }
        private bool _Visible = false;

        /// <availability>7.1</availability>
        [DefaultValue(false),
        Category("Brareza"),
        Localizable(false),
        Description("Gets/Sets whether the user is allowed to create only one schedule.")]
        public bool AllowOnlyOneSchedule
        {
            // RenderBeginTag sends this value to the client as boolAllowOneSchedule, once the
            // outer begin tag has been written.
            get { return _AllowOnlyOneSchedule; }
            set { _AllowOnlyOneSchedule = value; }
        }
        private bool _AllowOnlyOneSchedule = false;
        

        /// <availability>7.1</availability>
        [DefaultValue(false),
        Localizable(false),
        Description("Gets/Sets whether Date Componetl On Same Screen."),
        Category("Brareza")]
        public bool ShowDateComponentOnSameScreen
        {
            get 
            {
                // Stored in ViewState; when nothing has been stored it reads as false. True moves
                // the start/end date editor from the advanced window to the front content area.
                // OnPreRender shows the front copy only when at least one row exists.
                object result = this.ViewState["ShowDateComponentOnSameScreen"];
                return (result != null) && (bool)result;
            }

            set { this.ViewState["ShowDateComponentOnSameScreen"] = value; }
            
        }
        /// <availability>8.0</availability>
        [Description("Gets/Sets whether to show the repeat schedule text."),
        Category("Behavior")]
        public bool ShowRepeatScheduleText
        {
            // CustomizeWindow uses this flag to turn on the top-line repeat text for
            // scheduled-time rows and the inline repeat text for maintenance-window rows.
            get { return _ShowRepeatScheduleText; }
            set { _ShowRepeatScheduleText = value; }
        }
        private bool _ShowRepeatScheduleText = true;

        /// <summary>
        /// Renders the control as a div.
        /// </summary>
        protected override HtmlTextWriterTag TagKey
        {
            // The outer element is a div. RenderBeginTag renders it with "_dom" appended to its
            // ID.
            get { return HtmlTextWriterTag.Div; }
        }

        #region Private Members

        /// <summary>
        /// The start/end date editor inside the advanced window (ID "sem"). BuildAdvanceWindow
        /// copies the dates into it, and its start/end cell is hidden when the dates are shown on
        /// the front screen.
        /// </summary>
        private MaintenanceWindowControl startEndWindow = new MaintenanceWindowControl();

        /// <summary>
        /// The start/end date editor shown in the main content area (ID "front"). BuildOuterTable
        /// adds it to the tree and BuildAdvanceWindow configures it. OnPreRender hides its wrapper
        /// div unless ShowDateComponentOnSameScreen is true and rows exist.
        /// </summary>
        private MaintenanceWindowControl startEndWindowFront = new MaintenanceWindowControl();

        /// <summary>
        /// Null until GenerateToolbar runs inside BuildOuterTable during OnLoad. RenderBeginTag
        /// registers it with the client, so it needs OnLoad to have run first.
        /// </summary>
        private ToolbarControl Toolbar;

        /// <summary>
        /// These four checkboxes are created with the control, placed in the advanced window only
        /// when their Show flags allow it, and disabled in RenderBeginTag when ReadOnly is true.
        /// </summary>
        private HtmlInputCheckBox computerConnectCheckbox = new HtmlInputCheckBox();
        private HtmlInputCheckBox exactTimeCheckbox = new HtmlInputCheckBox();
        private HtmlInputCheckBox userLoggedOnCheckbox = new HtmlInputCheckBox();
        private HtmlInputCheckBox noUserLoggedOnCheckbox = new HtmlInputCheckBox();

        private HtmlGenericControl startEndWindowFrontDiv = new HtmlGenericControl("div");

        /// <summary>
        /// The editor in the repeat dialog, configured by BuildRepeatWindow to show only its repeat
        /// cell.
        /// </summary>
        private MaintenanceWindowControl repeatDuration = new MaintenanceWindowControl();

        /// <summary>
        /// DelButton starts disabled in GenerateToolbar. Its click handler is set in
        /// RenderBeginTag, and ReadOnly forces it disabled again there.
        /// </summary>
        private ToolbarButtonControl DelButton = new ToolbarButtonControl();
        private ToolbarButtonControl AddButton = new ToolbarButtonControl();

        /// <summary>
        /// Holds the row built by the most recent "add" callback; any earlier one is discarded.
        /// </summary>
        private MaintenanceWindowControl AjaxSchedule;

        private HtmlSelect timeZoneSelect = new HtmlSelect();

        /// <summary>
        /// The first "#~#"-separated part of the latest callback parameter.
        /// </summary>
        private string operation;

        /// <summary>
        /// The ComponentArt callback that lets the client request a new rendered row. It is set up
        /// and added to Controls in OnInit, before base.OnInit runs.
        /// </summary>
        private CallBack Callback = new CallBack();

        private HtmlTable OuterTable = new HtmlTable();
        /// <summary>
        /// A generic "table" element rather than HtmlTable, because HtmlTable's control collection
        /// accepts only HtmlTableRow children. This one holds MaintenanceWindowControl instances
        /// directly.
        /// </summary>
        private HtmlGenericControl ScheduleTable = new HtmlGenericControl("table");

        private HtmlGenericControl ContentDiv = new HtmlGenericControl("div");

        private HtmlInputButton okButton = new HtmlInputButton();
        private HtmlInputButton cancelButton = new HtmlInputButton();
        private HtmlInputButton checkButton = new HtmlInputButton();

        private HtmlGenericControl advPageConfDiv = new HtmlGenericControl("div");

        private HtmlInputCheckBox EndDisable = new HtmlInputCheckBox();

        /// <summary>
        /// GetCurrentMethod inside a field initializer runs as part of the constructor, so
        /// ReflectedType is this class. Every rm.GetString call therefore reads resources named
        /// after PolicyScheduleControl.
        /// </summary>
        private ResourceManager rm =
            new ResourceManager(MethodInfo.GetCurrentMethod().ReflectedType);

        private ToolbarButtonControl scheduledTime = new ToolbarButtonControl();
        private ToolbarButtonControl scheduleWindow = new ToolbarButtonControl();
        private ToolbarButtonControl userLogin = new ToolbarButtonControl();
        private ToolbarButtonControl computerStartup = new ToolbarButtonControl();

        /// <summary>
        /// The virtual window that frames the whole control in StandAlone mode. BuildOuterTable
        /// puts the content in it, and BuildPageConfigDiv puts the footer buttons in it.
        /// </summary>
        private VirtualWindowControl controlWindow = new VirtualWindowControl();

        #region OnInit Methods
        protected Control GenerateToolbar()
        {
            //setup the toolbar
            this.Toolbar = new ToolbarControl();
            // A new toolbar is created on every call. GenerateToolbar is reached once per request
            // through BuildOuterTable, so the toolbar is rebuilt rather than restored from a
            // previous request's instance.
            Toolbar.EnableViewState = true;

            //Setup the add button
            this.AddButton.Text = rm.GetString("addSchedule");
            this.AddButton.ToolTip = rm.GetString("clickToAdd");
            // The Add button carries a left icon and a drop-down arrow. Its sub-items, added
            // below, are what start adding a row.
            this.AddButton.LeftIconUrl = ResourceDealer.GetResourceLink("addTime.gif", "PolicyScheduleControl");
            this.AddButton.RightIconUrl = ResourceDealer.GetResourceLink("downArrow.gif", "PolicyScheduleControl");

            //register the add button with the scriptmanager's clientobjects
            ScriptManager.ClientObjects.AddControl("addButton", AddButton, ScriptManager.ClientObject.ServerControlType.ClientObject);

            //setup the sub menu items
            if (ShowScheduledTimeMenuOption)
            {
                scheduledTime.Text = rm.GetString("scheduledTime");
                scheduledTime.LeftIconUrl = ResourceDealer.GetResourceLink("scheduledTime.gif", "PolicyScheduleControl");
                // Each sub-item's Value is spelled like a MaintenanceWindowType member
                // (ScheduledTime, MaintenanceWindow, UserLogon, ComputerStartup).
                // Callback_Callback parses such a name, case-insensitively, from its second
                // argument to choose the new row's type.
                scheduledTime.Value = "ScheduledTime";
                AddButton.ToolbarButtons.Add(scheduledTime);
            }
            if (ShowScheduleWindowMenuOption)
            {
                scheduleWindow.Text = rm.GetString("scheduleWindow");
                scheduleWindow.LeftIconUrl = ResourceDealer.GetResourceLink("addWindow.gif", "PolicyScheduleControl");
                scheduleWindow.Value = "MaintenanceWindow";
                AddButton.ToolbarButtons.Add(scheduleWindow);
            }
            if (ShowUserLoginMenuOption)
            {
                userLogin.Text = rm.GetString("userLogin");
                userLogin.LeftIconUrl = ResourceDealer.GetResourceLink("userLogin.gif", "PolicyScheduleControl");
                userLogin.Value = "UserLogon";
                AddButton.ToolbarButtons.Add(userLogin);
            }
            if (ShowComputerStartupMenuOption)
            {
                computerStartup.Text = rm.GetString("computerStartup");
                computerStartup.LeftIconUrl = ResourceDealer.GetResourceLink("computerStartup.gif", "PolicyScheduleControl");
                computerStartup.Value = "ComputerStartup";
                AddButton.ToolbarButtons.Add(computerStartup);
            }

            //add the add button to the toolbar
            Toolbar.ToolbarButtons.Add(AddButton);
            // Read-only mode disables adding rows because Enabled is the inverse of ReadOnly. The
            // flag is read when the toolbar is built, so changing ReadOnly after OnLoad does not
            // reach this button.
            AddButton.Enabled = this.Enabled;

            //add the separator to the toolbar
            this.Toolbar.ToolbarButtons.Add(new ToolbarSeparatorControl());

            //setup the delete button
            this.DelButton.IconUrl = ResourceDealer.GetResourceLink("icon_delete.gif", "ToolbarControl");
            this.DelButton.IconHoverUrl = ResourceDealer.GetResourceLink("icon_delete_hover.gif", "ToolbarControl");
            this.DelButton.DisabledIconUrl = ResourceDealer.GetResourceLink("icon_delete_disabled.gif", "ToolbarControl");
            // Starts disabled; RenderBeginTag sets its ID and its client handler later.
            this.DelButton.Enabled = false;

            //register the delete button witht the scriptmanager's clientobjects
            ScriptManager.ClientObjects.AddControl("delButton", DelButton, ScriptManager.ClientObject.ServerControlType.ClientObject);

            //add the delete button to the right side of the toolbar
            Toolbar.ToolbarButtons.Add(DelButton);

            //add the timezone select if desired
            if (ShowTimeZoneSelector)
            {
                //image
                HtmlImage timeZoneImage = new HtmlImage();
                // The time zone image, label and select sit in the toolbar's middle area and are
                // all skipped when ShowTimeZoneSelector is false.
                timeZoneImage.Src = ResourceDealer.GetResourceLink("timezone.gif", "PolicyScheduleControl");
                timeZoneImage.Style.Add(HtmlTextWriterStyle.VerticalAlign, "middle");
                timeZoneImage.Style.Add(HtmlTextWriterStyle.MarginRight, "5px");
                Toolbar.MiddleControls.Add(timeZoneImage);

                //label
				Brareza.WebControls.Secure.LabelControl timeZoneLabel = new Brareza.WebControls.Secure.LabelControl();
                timeZoneLabel.Style.Add(HtmlTextWriterStyle.FontSize, "11px");
                timeZoneLabel.Text = rm.GetString("TimeZone") + ":";
                timeZoneLabel.Style.Add(HtmlTextWriterStyle.PaddingRight, "5px");
                Toolbar.MiddleControls.Add(timeZoneLabel);

                //select
                this.timeZoneSelect.ID = "timeZoneSelect";
                this.timeZoneSelect.Style.Add(HtmlTextWriterStyle.Height, "18px");
                this.timeZoneSelect.Style.Add(HtmlTextWriterStyle.FontSize, "11px");

                //register with scriptmanager
                ScriptManager.ClientObjects.AddControl("timeZoneSelect", timeZoneSelect, ScriptManager.ClientObject.ServerControlType.HtmlElement);
                // On change, the client copies the selected option's value into timeZoneSetting
                // and regenerates its XML. The option values "Local", "Server" and "UTC" match
                // TimeZoneSetting names, which the parser reads back case-insensitively.
                ScriptManager.ClientEvents.Add(timeZoneSelect, "change", "#thisObj.timeZoneSetting = #thisObj.timeZoneSelect.options[#thisObj.timeZoneSelect.selectedIndex].value; #thisObj.toXml();");
                if (EnableSettingPageDirtyOnChange)
                {
                    // A second change handler, added only when page-dirty tracking is on. It marks
                    // the page dirty only if the client object's setPageDirty is set and a page
                    // dirty control exists on the window.
                    ScriptManager.ClientEvents.Add(timeZoneSelect, "change", "if(#thisObj.setPageDirty && window.awc_pageDirtyControl) window.awc_pageDirtyControl.setDirty()");
                }

                //items in the select                
                ListItem agentListItem = new ListItem();
                // One option per TimeZoneSetting value; the option equal to the current setting is
                // preselected. Example: with the default Server setting, the second option is
                // selected.
                agentListItem.Text = rm.GetString("agentTime");
                agentListItem.Value = "Local";
                if (this.TimeZoneSetting == TimeZoneSetting.Local)
                {
                    agentListItem.Selected = true;
                }
                timeZoneSelect.Items.Add(agentListItem);

                ListItem serverListItem = new ListItem();
                serverListItem.Text = rm.GetString("serverTime");
                serverListItem.Value = "Server";
                if (this.TimeZoneSetting == TimeZoneSetting.Server)
                {
                    serverListItem.Selected = true;
                }
                timeZoneSelect.Items.Add(serverListItem);

                ListItem utcListItem = new ListItem();
                utcListItem.Text = rm.GetString("utcTime");
                utcListItem.Value = "UTC";
                if (this.TimeZoneSetting == TimeZoneSetting.UTC)
                {
                    utcListItem.Selected = true;
                }
                timeZoneSelect.Items.Add(utcListItem);

                //add the select to the toolbar
                Toolbar.MiddleControls.Add(timeZoneSelect);
            }

            //return the toolbar to be added to the outertable
            return Toolbar;
        }
        #endregion

        /// <summary>
        /// Generates the Xml of a schedule on the screen. The xml will be placed into your javascript variable.
        /// </summary>
        public XmlDocument ToXml()
        {
            // Rebuilds Windows and ScheduleTable from InputXml before serializing. InputXml's
            // getter never returns null, so this always runs. On a first request the document is
            // empty, rows declared in markup are kept, and the method serializes them.
            if (InputXml != null)
            {
                BuildScheduleTableRows(true);
            }

            // A new Schedule is built for each call, with one trigger per row in Windows in list
            // order.
            Brareza.Common.Scheduling.Schedule NewSchedule = new Brareza.Common.Scheduling.Schedule();
            XmlDocument ScheduleDoc = new XmlDocument();

            Trigger newTrigger;
            foreach (MaintenanceWindowControl window in Windows)
            {
                // TriggerOnce is the default for every row. A timed row whose RepeatType matches
                // no case below, and a row of no known type, keep it.
                newTrigger = new TriggerOnce();

                // Only timed rows (scheduled time or maintenance window) get a repeat-based
                // trigger and a run time. Logon and startup rows get event triggers further down.
                if (window.WindowType == MaintenanceWindowType.MaintenanceWindow || window.WindowType == MaintenanceWindowType.ScheduledTime)
                {
                    switch (window.RepeatType)
                    {
                        // Each case copies the row's selected weekdays, weeks, months or dates
                        // into the matching trigger list. Daily and Once need no extra data.
                        case RepeatType.Daily:
                            newTrigger = new TriggerDaily();
                            break;
                        case RepeatType.Weekly:
                            newTrigger = new TriggerWeekly();
                            ((TriggerWeekly)newTrigger).DaysToRun = ((List<System.DayOfWeek>)window.SelectedWeekDays);
                            break;
                        case RepeatType.MonthlyByWeek:
                            newTrigger = new TriggerMonthlyByWeek();
                            ((TriggerMonthlyByWeek)newTrigger).DaysToRun = ((List<System.DayOfWeek>)window.SelectedWeekDays);
                            ((TriggerMonthlyByWeek)newTrigger).WeeksToRun = ((List<WeekOfMonth>)window.SelectedWeeks);
                            break;
                        case RepeatType.MonthlyByDate:
                            newTrigger = new TriggerMonthlyByDate();
                            ((TriggerMonthlyByDate)newTrigger).DatesToRun = ((List<int>)window.SelectedDates);
                            break;
                        case RepeatType.YearlyByWeek:
                            newTrigger = new TriggerYearlyByWeek();
                            ((TriggerYearlyByWeek)newTrigger).DaysToRun = ((List<System.DayOfWeek>)window.SelectedWeekDays);
                            ((TriggerYearlyByWeek)newTrigger).WeeksToRun = ((List<WeekOfMonth>)window.SelectedWeeks);
                            ((TriggerYearlyByWeek)newTrigger).MonthsToRun = ((List<Month>)window.SelectedMonths);
                            break;
                        case RepeatType.YearlyByDate:
                            newTrigger = new TriggerYearlyByDate();
                            ((TriggerYearlyByDate)newTrigger).MonthsToRun = ((List<Month>)window.SelectedMonths);
                            ((TriggerYearlyByDate)newTrigger).DatesToRun = ((List<int>)window.SelectedDates);
                            break;
                        case RepeatType.Once:
                            newTrigger = new TriggerOnce();
                            break;
                    }

                    ((TriggerByTime)newTrigger).RunTime = new TimeSpan(window.StartHour, window.StartMinute, 0);

                    // Only maintenance-window rows carry an end time, so only they get a duration
                    // and an internal repetition. Scheduled-time rows keep just the run time.
                    if (window.WindowType == MaintenanceWindowType.MaintenanceWindow)
                    {
                        // Both times are converted to minutes since midnight. An end later than
                        // the start gives the plain difference. Otherwise the window crosses
                        // midnight. Example: start 22:30 (1350) and end 01:15 (75) give 1440 −
                        // 1275 = 165 minutes, stored as 2 h 45 min. Equal start and end give 1440,
                        // a full 24 h.
                        int endTime1 = (window.EndHour*60 + window.EndMinute);
                        int startTime1 = (window.StartHour*60 + window.StartMinute);
                        int duration = 0;
                        if (endTime1 > startTime1)
                        {
                            duration = endTime1 - startTime1;
                        }
                        else
                        {
                            // A window whose end is at or before its start is treated as ending on
                            // the next day, so the duration is never zero or negative.
                            duration = 1440 - (startTime1 - endTime1);
                        }
                        ((TriggerByTime)newTrigger).Duration = new System.TimeSpan(duration / 60, duration % 60, 0);

                        ((TriggerByTime) newTrigger).Repetition = new TimeSpan(0, window.InternalRepeatMinutes, 0);
                    }
                }
                else if (window.WindowType == MaintenanceWindowType.UserLogon)
                {
                    // Logon and startup rows ignore start time, duration and repeat data entirely.
                    newTrigger = new TriggerLogon();
                }
                else if (window.WindowType == MaintenanceWindowType.ComputerStartup)
                {
                    newTrigger = new TriggerStartup();
                }
                // The control-wide exact-time flag is applied to every trigger, whatever its type.
                newTrigger.AtExactEventOnly = ExactTimeRequired;
                NewSchedule.AddTrigger(newTrigger);
            }
            // The start date is always written; the time zone switch maps each setting to the
            // schedule's mode of the same name.
            NewSchedule.StartDate = this.StartDate;
            switch (this.TimeZoneSetting)
            {
                case TimeZoneSetting.Local:
                    NewSchedule.TimeZone = Brareza.Common.Scheduling.Schedule.TimeZoneMode.Local;
                    break;
                case TimeZoneSetting.Server:
                    NewSchedule.TimeZone = Brareza.Common.Scheduling.Schedule.TimeZoneMode.Server;
                    break;
                case TimeZoneSetting.UTC:
                    NewSchedule.TimeZone = Brareza.Common.Scheduling.Schedule.TimeZoneMode.UTC;
                    break;
            }
            // The end date is included only when enabled, so a stored EndDate alone has no effect
            // on the output.
            if (EnableEndDate)
            {
                NewSchedule.EndDate = EndDate;
            }
            // Modifiers are added at schedule level, not per trigger. The two logon flags cannot
            // both be true, so at most one logon modifier is added: requireUser true for "must be
            // logged on", false for "must not be".
            if (ComputerMustBeOnNetwork)
            {
                NewSchedule.AddModifier(new Brareza.Common.Scheduling.ModifierNetwork());
            }
            if (UserMustBeLoggedOn)
            {
                Brareza.Common.Scheduling.ModifierLogon newModifier = new Brareza.Common.Scheduling.ModifierLogon();
                newModifier.RequireUser = UserMustBeLoggedOn;
                NewSchedule.AddModifier(newModifier);
            }
            if (UserMustNotBeLoggedOn)
            {
                Brareza.Common.Scheduling.ModifierLogon newModifier = new Brareza.Common.Scheduling.ModifierLogon();
                newModifier.RequireUser = !UserMustNotBeLoggedOn;
                NewSchedule.AddModifier(newModifier);
            }
            // The schedule is serialized in its flat XML format and reparsed into a new document.
            // OnLoad stores that document as InputXml and posts it back, and
            // BuildScheduleTableRows parses it on the next pass.
            ScheduleDoc.LoadXml(NewSchedule.ToXml(Brareza.Common.Scheduling.Schedule.XmlFormat.Flat));

            return ScheduleDoc;
        }

        #region Build Window Methods

        /// <summary>
        /// Build the on-page schedule window by adding all the containers to a virtual window.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            // Overwrites any title set earlier, such as from markup, with the "editPolicySchedule"
            // resource string.
            DialogTitle = rm.GetString("editPolicySchedule");

            //set width if not already set
            if (Width == Unit.Empty)
            {
                // Without an explicit Width the control is 600 px wide. OnLoad passes this width
                // on to the StandAlone virtual window.
                Width = Unit.Pixel(600);
            }

            //setup the callback
            Callback.ID = "pscb";
            // The callback control is hidden and wired to Callback_Callback. It is added to
            // Controls before base.OnInit runs, so it is part of the tree from the start of the
            // control's init.
            Callback.Style.Add(HtmlTextWriterStyle.Display, "none");
            Callback.Callback += new ComponentArt.Web.UI.CallBack.CallbackEventHandler(Callback_Callback);
            Controls.Add(Callback);
            
            base.OnInit(e);

            // Restores the schedule from the previous response's hidden field, as the existing
            // comment explains. Nothing is read on a first request, which leaves InputXml empty.
            if (Page.IsPostBack)
            {
                // Get the XML that the PolicyScheduleControl runat="server" is storing in its hidden
                //  form field so it can maintain state even in multiple requests.
                string fieldName;
                foreach (string formKey in this.Page.Request.Form.Keys)
                {
                    // Accepts only a key that is this control's UniqueID, one separator character
                    // and "ToXml". Example: UniqueID "ctl00$ps" matches "ctl00$ps$ToXml", but not
                    // a key from a nested control such as "ctl00$ps$x$ToXml", whose length
                    // differs.
                    if (formKey.StartsWith(this.UniqueID) && formKey.EndsWith(ToXmlFieldName) && formKey.Length == (this.UniqueID.Length + 1 + ToXmlFieldName.Length))
                    {
                        fieldName = formKey;
                        string xml = this.Page.Request.Form[fieldName];
                        if (!String.IsNullOrEmpty(xml))
                        {
                            // With no resolver, LoadXml fetches no external resources such as
                            // DTDs. An empty posted value leaves InputXml unchanged, and malformed
                            // XML makes LoadXml throw.
                            this.InputXml.XmlResolver = null;
                            this.InputXml.LoadXml(xml);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The ID of the hidden field written in OnLoad and matched by key in OnInit; both places
        /// must use the same text.
        /// </summary>
        private const string ToXmlFieldName = "ToXml";

        /// <summary>
        /// Builds the rest of the page layout and calls all the other methods to build the page.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            // The whole load phase runs inside a profiling scope that is disposed when the using
            // block ends.
            using (CodeProfiler.StartProfiling(this.GetType().FullName, "OnLoad"))
            {
                //don't want to use the inputxml's when the user has not yet added anything, so we can't do this in oninit
                BuildScheduleTableRows(false);

                //set position of control to relative to contain 
                Style.Add(HtmlTextWriterStyle.Position, "relative");

                //some select divs to aid in positioning large sets of windows
                HtmlGenericControl bufferDiv = new HtmlGenericControl("div");

                //set up virtual window
                if (OperatingMode == PolicyScheduleModes.StandAlone)
                {
                    // StandAlone mode registers the outer virtual window under the fixed ID "cwv".
                    // Its initial visibility comes from this class's own Visible property.
                    controlWindow.ID = "cwv";
                    controlWindow.Width = Width;
                    controlWindow.Visible = Visible;

                    // Client resource to enforce a hard window height so IE 6 parameter bug does not exist.
                    // Fix Bug #2963, confusion with the window height calculation.
                    if ((Page.Request.UserAgent ?? String.Empty).ToLower().IndexOf("msie 6.0") == -1) 
                    {
                        // For user agents without the "msie 6.0" token, the window sizes softly
                        // after load. For that one token, it keeps a fixed size with a 210 px
                        // minimum height.
                        controlWindow.EnableFixedSizingAfterLoad = false;     
                    } 
                    else 
                    {
                        controlWindow.EnableFixedSizingAfterLoad = true;
                        controlWindow.MinHeight = 210;                    
                    }
                    controlWindow.EnableVerticalScrolling = false;
                    controlWindow.EnableHorizontalScrolling = false;
                    controlWindow.EnableSoftHeightAfterLoad = true;
                    ScriptManager.ClientObjects.AddControl("controlWindow", controlWindow, ScriptManager.ClientObject.ServerControlType.ClientObject);

                }

                //dialogtitle
                DialogTitleControl dtc = new DialogTitleControl();
                // The title control is always created, but only Dialog mode adds it to the page
                // (in BuildOuterTable). StandAlone and Dialog both fill in its text.
                dtc.ID = "dtc";

                // The padded buffer div and instruction line exist only in StandAlone and Dialog
                // modes. In other modes the buffer stays empty and is never added to the page.
                if (OperatingMode == PolicyScheduleModes.StandAlone || OperatingMode == PolicyScheduleModes.Dialog)
                {
                    dtc.Text = DialogTitle;

                    bufferDiv.ID = "buffer";
                    bufferDiv.Style.Add(HtmlTextWriterStyle.Padding, "10px");
                    bufferDiv.Style.Add(HtmlTextWriterStyle.PaddingBottom, "40px");

                    //instructions
                    HtmlGenericControl instructionsDiv = new HtmlGenericControl("div");
                    // Only null falls back to the resource text; the default empty string renders
                    // an empty line.
                    if (InstructionText != null)
                    {
                        instructionsDiv.InnerText = InstructionText;
                    }
                    else
                    {
                        instructionsDiv.InnerText = rm.GetString("chooseLabel");
                    }
                    instructionsDiv.Style.Add(HtmlTextWriterStyle.MarginBottom, "5px");
                    bufferDiv.Controls.Add(instructionsDiv);
                }

                // Build order matters. BuildOuterTable creates the toolbar and adds
                // startEndWindowFront to the tree, BuildPageConfigDiv adds footer buttons that
                // RenderBeginTag wires, and BuildAdvanceWindow then configures startEndWindowFront
                // and sets the ShowDateComponentOnSameScreen client flag.
                BuildOuterTable(ref bufferDiv, ref dtc);
                BuildPageConfigDiv();
                BuildRepeatWindow();
                BuildAdvanceWindow();

                // Serializes the current rows, after ToXml has rebuilt them once more from
                // InputXml. The result replaces InputXml, and OnPreRender parses it again.
                InputXml = ToXml();

                // Fix Bug #14427, to maintain state, save the XML into a hidden form field.
                HtmlInputHidden xmlHidden = new HtmlInputHidden();
                // The hidden field lives in this control's naming container, so its posted key is
                // the control's UniqueID plus a separator and "ToXml". That is the shape OnInit
                // looks for.
                xmlHidden.ID = ToXmlFieldName;
                xmlHidden.Name = xmlHidden.ID;
                xmlHidden.Value = this.InputXml.OuterXml;
                Controls.Add(xmlHidden);

                // base.OnLoad runs last, after the whole layout and the hidden field are in place.
                base.OnLoad(e);
            }
        }

        /// <summary>
        /// Layout the main outer table visible on the start window of the control
        /// </summary>
        private void BuildOuterTable(ref HtmlGenericControl buffer, ref DialogTitleControl dtc)
        {
            //set think table of this control and give it a class
            OuterTable.Style.Add(HtmlTextWriterStyle.Width, "100%");
            // The outer table spans the full width with collapsed borders and no margin. It gets
            // two rows: the toolbar, then the scrolling content.
            OuterTable.Style.Add(HtmlTextWriterStyle.Position, "relative");
            OuterTable.Style.Add(HtmlTextWriterStyle.BorderCollapse, "collapse");
            OuterTable.Style.Add(HtmlTextWriterStyle.Margin, "0px");

            //add row for toolbar
            HtmlTableRow toolbarRow = new HtmlTableRow();
            // The toolbar cell spans three columns with no padding, and GenerateToolbar is called
            // here, so the toolbar exists only once this method has run.
            HtmlTableCell toolbarCell = new HtmlTableCell();
            toolbarCell.Attributes.Add("colspan", "3");
            toolbarCell.Style.Add(HtmlTextWriterStyle.Padding, "0px");
            toolbarCell.Controls.Add(GenerateToolbar());
            toolbarRow.Cells.Add(toolbarCell);
            // Inserted at index 0, so the toolbar is always the first row, ahead of the content
            // row appended below.
            OuterTable.Rows.Insert(0, toolbarRow);
            //add the row to the table

            HtmlTableRow newRow = new HtmlTableRow();
            newRow.Style.Add(HtmlTextWriterStyle.Position, "relative");
            HtmlTableCell newCell = new HtmlTableCell();
            newCell.Attributes.Add("colspan", "3");
            newCell.Style.Add("padding", "0px");
            newCell.Style.Add(HtmlTextWriterStyle.Position, "relative");

            //contentdiv
            ContentDiv.ID = "contentDiv";
            ContentDiv.Style.Add("margin", "0px");
            ContentDiv.Style.Add("padding", "0px");
            ContentDiv.Style.Add("border-left", "1px solid #dedede");
            // contentDiv is the scroll area for rows. Height and max-height come from
            // ContentHeight and ContentMaxHeight, vertical overflow scrolls and horizontal
            // overflow is hidden.
            ContentDiv.Style.Add("height", ContentHeight.ToString());
            ContentDiv.Style.Add("max-height", ContentMaxHeight.ToString());
            ContentDiv.Style.Add("position", "relative");
            ContentDiv.Style.Add(HtmlTextWriterStyle.Overflow, "auto");
            ContentDiv.Style.Add(HtmlTextWriterStyle.OverflowX, "hidden");
            ContentDiv.Style.Add(HtmlTextWriterStyle.PaddingBottom, "1px");
            ContentDiv.Style.Add("border-right", "1px solid lightgrey");

            //daily window
            ScheduleTable.ID = "scheduleTable";
            // ScheduleTable is the container that BuildScheduleTableRows and the callback fill
            // with row controls.
            ScheduleTable.Style.Add(HtmlTextWriterStyle.Width, "100%");
            ScheduleTable.Style.Add(HtmlTextWriterStyle.BorderCollapse, "collapse");
            ScheduleTable.Style.Add(HtmlTextWriterStyle.Margin, "0px");
            ScheduleTable.Style.Add(HtmlTextWriterStyle.Position, "relative");

            //set the div around the start end stuff
            startEndWindowFrontDiv.ID = "startEndWindowFrontDiv";
            // The wrapper for the front start/end editor comes before the rows inside contentDiv.
            // OnPreRender decides whether it is displayed.
            startEndWindowFrontDiv.Style.Add("margin", "0px");
            startEndWindowFrontDiv.Style.Add("margin-top", "10px");
            startEndWindowFrontDiv.Style.Add("padding", "0px");

            SectionHeadingControl startEndHeader = new SectionHeadingControl();
            startEndHeader.Style.Add("margin-top", "5px");
            startEndHeader.Text = rm.GetString("startEndDates");

            startEndWindowFrontDiv.Controls.Add(startEndHeader);
            startEndWindowFrontDiv.Controls.Add(startEndWindowFront);
            ContentDiv.Controls.Add(startEndWindowFrontDiv);

            ContentDiv.Controls.Add(ScheduleTable);


            //add content holder to the table
            newCell.Controls.Add(ContentDiv);
            newRow.Cells.Add(newCell);
            
            OuterTable.Rows.Add(newRow);

            // In StandAlone mode the table sits in the buffer inside the virtual window. In Dialog
            // mode the title goes first, then the buffer. In other modes the table is added
            // directly, since the buffer was never filled.
            if (OperatingMode == PolicyScheduleModes.StandAlone)
            {                
                buffer.Controls.Add(OuterTable);
                controlWindow.Controls.Add(buffer);
                Controls.Add(controlWindow);
            }
            else if (OperatingMode == PolicyScheduleModes.Dialog)
            {
                Controls.Add(dtc);
                buffer.Controls.Add(OuterTable);
                Controls.Add(buffer);
            }
            else
            {
                Controls.Add(OuterTable);
            }

            //advanced button
            HtmlGenericControl advButtonDiv = new HtmlGenericControl("div");
            advButtonDiv.Style.Add(HtmlTextWriterStyle.TextAlign, "right");

            // The advanced button opens the advanced window on the client. It is registered even
            // when hidden, so the client can still reach it.
            HtmlInputButton advancedButton = new HtmlInputButton();
            advancedButton.ID = "advancedButton";
            advancedButton.Value = rm.GetString("advanced");
            advancedButton.Style.Add(HtmlTextWriterStyle.MarginTop, "5px");
            advancedButton.Style.Add(HtmlTextWriterStyle.FontSize, "11px");
            advancedButton.Style.Add(HtmlTextWriterStyle.FontFamily, "Verdana, Sans-Serif, MS Sans Serif");
            if(!ShowAdvancedButton)
            {
                advancedButton.Style.Add(HtmlTextWriterStyle.Display, "none");
            }
            ScriptManager.ClientObjects.AddControl("advancedButton", advancedButton, ScriptManager.ClientObject.ServerControlType.HtmlElement);
            ScriptManager.ClientObjects.AddControl("startEndWindowFrontDiv", startEndWindowFrontDiv, ScriptManager.ClientObject.ServerControlType.HtmlElement);
            // The client disables the advanced button while its MaintenanceWindowControlsArray is
            // empty, so there are no advanced options to edit before a row exists.
            ScriptManager.ClientObjects.ExecuteScript("if(#thisObj.MaintenanceWindowControlsArray.length == 0)#thisObj.advancedButton.disabled = true;");
            ScriptManager.ClientEvents.Add(advancedButton, "click", "#thisObj.openAdvancedWindow()");
            advButtonDiv.Controls.Add(advancedButton);
            // The button follows the table into the buffer in StandAlone and Dialog modes, or goes
            // straight into the control otherwise.
            if (OperatingMode == PolicyScheduleModes.StandAlone || OperatingMode == PolicyScheduleModes.Dialog)
            {
                buffer.Controls.Add(advButtonDiv);
            }
            else
            {
                Controls.Add(advButtonDiv);
            }
        }

        /// <summary>
        /// tempSchedule window builder
        /// </summary>
        private void BuildAdvanceWindow()
        {
            //setup a new virtual window
            VirtualWindowControl innerWindow = new VirtualWindowControl();

            // The advanced window is a 450 px virtual window with no scrolling and no close
            // button. It is closed through its OK and Cancel buttons.
            innerWindow.Width = Unit.Pixel(450);
            innerWindow.EnableFixedSizingAfterLoad = false;
            innerWindow.EnableVerticalScrolling = false;
            innerWindow.EnableHorizontalScrolling = false;
            innerWindow.ShowCloseButton = false;
            innerWindow.ID = "advancedWindow";
            ScriptManager.ClientObjects.AddControl("advancedWindow", innerWindow, ScriptManager.ClientObject.ServerControlType.ClientObject);

            //dialogtitle
            DialogTitleControl dtc = new DialogTitleControl();
            dtc.Text = rm.GetString("advancedOptions");
            innerWindow.Controls.Add(dtc);

            HtmlGenericControl bufferDiv = new HtmlGenericControl("div");            
            bufferDiv.ID = "buffer3";
            bufferDiv.Style.Add(HtmlTextWriterStyle.Padding, "10px");
            bufferDiv.Style.Add(HtmlTextWriterStyle.PaddingBottom, "40px");
            bufferDiv.Style.Add(HtmlTextWriterStyle.FontSize, "11px");
            bufferDiv.Style.Add(HtmlTextWriterStyle.FontFamily, "Verdana, Arial, sans-serif");

            //statuspanel
            StatusPanelControl statusPanel = new StatusPanelControl();
            // The status panel sits at the top of the advanced window. The client object receives
            // the "dateErrorMsg" resource text wrapped in double quotes as a string literal.
            statusPanel.ID = "seStatusPanel";
            statusPanel.TopMargin = 0;
            bufferDiv.Controls.Add(statusPanel);
            ScriptManager.ClientObjects.AddControl("startEndStatusPanel", statusPanel, ScriptManager.ClientObject.ServerControlType.ClientObject);
            ScriptManager.ClientObjects.ModifyClientObject("dateErrorMsg", "\"" + rm.GetString("dateErrorMsg") + "\"");

            // The four checkbox blocks follow one pattern: a div, a checkbox whose initial Checked
            // state mirrors a server flag, a registration with the client, and a label.
            if (ShowModifierCheckboxes)
            {
                //options before backup
                SectionHeadingControl shc = new SectionHeadingControl();
                shc.Text = rm.GetString("beforeCheck");
                bufferDiv.Controls.Add(shc);

                //Computer Connect
                if (ShowComputerConnectedCheckbox)
                {
                    HtmlDiv computerConnectDiv = new HtmlDiv();
                    computerConnectDiv.Style.Add(HtmlTextWriterStyle.Margin, "2px 5px 2px 5px");
                    computerConnectCheckbox.ID = "computerConnectBox";
                    computerConnectCheckbox.Style.Add(HtmlTextWriterStyle.MarginRight, "5px");
                    computerConnectCheckbox.Style.Add(HtmlTextWriterStyle.VerticalAlign, "-30%");
                    // Checked only when the flag is true; the checkbox is never explicitly
                    // unchecked here.
                    if (ComputerMustBeOnNetwork)
                    {
                        computerConnectCheckbox.Checked = true;
                    }
                    ScriptManager.ClientObjects.AddControl("computerConnectBox", computerConnectCheckbox, ScriptManager.ClientObject.ServerControlType.HtmlElement);
                    computerConnectDiv.Controls.Add(computerConnectCheckbox);
                    Brareza.WebControls.Secure.LabelControl computerConnectLabel = new Brareza.WebControls.Secure.LabelControl();
                    computerConnectLabel.Text = rm.GetString("computerConnect");
                    computerConnectDiv.Controls.Add(computerConnectLabel);
                    bufferDiv.Controls.Add(computerConnectDiv);
                }

                //Exact Time
                if (ShowExactTimeCheckbox)
                {
                    HtmlDiv exactTimeDiv = new HtmlDiv();
                    exactTimeDiv.Style.Add(HtmlTextWriterStyle.Margin, "2px 5px 2px 5px");
                    exactTimeCheckbox.ID = "exactTimeBox";
                    exactTimeCheckbox.Style.Add(HtmlTextWriterStyle.MarginRight, "5px");
                    exactTimeCheckbox.Style.Add(HtmlTextWriterStyle.VerticalAlign, "-30%");
                    if (ExactTimeRequired)
                    {
                        exactTimeCheckbox.Checked = true;
                    }
                    ScriptManager.ClientObjects.AddControl("exactTimeBox", exactTimeCheckbox, ScriptManager.ClientObject.ServerControlType.HtmlElement);
                    exactTimeDiv.Controls.Add(exactTimeCheckbox);
                    Brareza.WebControls.Secure.LabelControl exactTimeLabel = new Brareza.WebControls.Secure.LabelControl();                    
                    exactTimeLabel.Text = rm.GetString("exactTime");
                    exactTimeDiv.Controls.Add(exactTimeLabel);
                    bufferDiv.Controls.Add(exactTimeDiv);
                }

                //User logged on
                if (ShowUserLoggedOnCheckbox)
                {
                    HtmlDiv userLoggedOnDiv = new HtmlDiv();
                    userLoggedOnDiv.Style.Add(HtmlTextWriterStyle.Margin, "2px 5px 2px 5px");
                    userLoggedOnCheckbox.ID = "userLoggedOnBox";
                    userLoggedOnCheckbox.Style.Add(HtmlTextWriterStyle.MarginRight, "5px");
                    userLoggedOnCheckbox.Style.Add(HtmlTextWriterStyle.VerticalAlign, "-30%");
                    if (UserMustBeLoggedOn)
                    {
                        userLoggedOnCheckbox.Checked = true;
                    }
                    ScriptManager.ClientObjects.AddControl("userLoggedOnBox", userLoggedOnCheckbox, ScriptManager.ClientObject.ServerControlType.HtmlElement);
                    // Both logon checkboxes call the same client function, passing the clicked
                    // box. This mirrors the server-side rule that only one of the two logon flags
                    // can be true.
                    ScriptManager.ClientEvents.Add(userLoggedOnCheckbox, "click", "#thisObj.checkLoggedOnBoxes(#thisObj.userLoggedOnBox)");
                    userLoggedOnDiv.Controls.Add(userLoggedOnCheckbox);
                    Brareza.WebControls.Secure.LabelControl userLoggedOnLabel = new Brareza.WebControls.Secure.LabelControl();
                    userLoggedOnLabel.Text = rm.GetString("userLoggedOn");
                    userLoggedOnDiv.Controls.Add(userLoggedOnLabel);
                    bufferDiv.Controls.Add(userLoggedOnDiv);
                }

                //No user Logged On
                if (ShowNoUserLoggedOnCheckbox)
                {
                    HtmlDiv noUserLoggedOn = new HtmlDiv();
                    noUserLoggedOn.Style.Add(HtmlTextWriterStyle.Margin, "2px 5px 10px 5px");
                    noUserLoggedOnCheckbox.ID = "noUserLoggedOnBox";
                    noUserLoggedOnCheckbox.Style.Add(HtmlTextWriterStyle.MarginRight, "5px");
                    noUserLoggedOnCheckbox.Style.Add(HtmlTextWriterStyle.VerticalAlign, "-30%");
                    if (UserMustNotBeLoggedOn)
                    {
                        noUserLoggedOnCheckbox.Checked = true;
                    }
                    ScriptManager.ClientObjects.AddControl("noUserLoggedOnBox", noUserLoggedOnCheckbox, ScriptManager.ClientObject.ServerControlType.HtmlElement);
                    ScriptManager.ClientEvents.Add(noUserLoggedOnCheckbox, "click", "#thisObj.checkLoggedOnBoxes(#thisObj.noUserLoggedOnBox)");
                    noUserLoggedOn.Controls.Add(noUserLoggedOnCheckbox);
                    Brareza.WebControls.Secure.LabelControl noUserLoggedOnLabel = new Brareza.WebControls.Secure.LabelControl();
                    noUserLoggedOnLabel.Text = rm.GetString("noUserLoggedOn");
                    noUserLoggedOn.Controls.Add(noUserLoggedOnLabel);
                    bufferDiv.Controls.Add(noUserLoggedOn);
                }
            }

            //options after
            startEndWindow.ID = "sem";
            // The advanced window's date editor shows only dates. Its first and repeat cells are
            // off, page-dirty marking is off, and its dates come from this control's values at
            // load time.
            startEndWindow.AddBorderAroundStartEndDates = false;
            startEndWindow.EnableFirstCell = false;
            startEndWindow.EnableVerticalCellPositioning = true;
            startEndWindow.EnableInlineRepeatText = false;
            startEndWindow.EnableRepeatCell = false;
            startEndWindow.EnableFirstCell = false;
            startEndWindow.EnableSettingPageDirtyOnChange = false;
            startEndWindow.Width = Unit.Percentage(100);
            startEndWindow.StartDate = StartDate;
            startEndWindow.EnableEndDate = EnableEndDate;
            startEndWindow.EndDate = EndDate;
            startEndWindow.Style.Add(HtmlTextWriterStyle.Position, "left");
            ScriptManager.ClientObjects.AddControl("startEndWindow", startEndWindow, ScriptManager.ClientObject.ServerControlType.ClientObject);

            // The front date editor gets the same date settings as the advanced one, and its
            // start/end cell is always enabled.
            startEndWindowFront.ID = "front";
            startEndWindowFront.AddBorderAroundStartEndDates = false;
            startEndWindowFront.EnableFirstCell = false;
            startEndWindowFront.EnableVerticalCellPositioning = true;
            startEndWindowFront.EnableInlineRepeatText = false;

            // Bug#4559
            startEndWindowFront.EnableStartEndCell = true;

            startEndWindowFront.EnableRepeatCell = false;
            startEndWindowFront.EnableFirstCell = false;
            startEndWindowFront.EnableSettingPageDirtyOnChange = false;
            startEndWindowFront.Width = Unit.Percentage(100);
            startEndWindowFront.StartDate = StartDate;
            startEndWindowFront.EnableEndDate = EnableEndDate;            
            startEndWindowFront.EndDate = EndDate;
            // True: the client flag is set and the advanced window hides its date cell, because
            // the dates are edited on the front screen. False: the advanced window gets a
            // "startEndDates" heading and shows its date cell.
            if (this.ShowDateComponentOnSameScreen)
            {
                this.ScriptManager.ClientObjects.ModifyClientObject("showDateComponentOnSameScreen", "true");
                startEndWindow.EnableStartEndCell = false;              
            }
            else
            {
                this.ScriptManager.ClientObjects.ModifyClientObject("showDateComponentOnSameScreen", "false");
                SectionHeadingControl shc2 = new SectionHeadingControl();
                shc2.Text = rm.GetString("startEndDates");
                bufferDiv.Controls.Add(shc2);
                startEndWindow.EnableStartEndCell = true;
            }

            bufferDiv.Controls.Add(startEndWindow);

            innerWindow.Controls.Add(bufferDiv);
            Controls.Add(innerWindow);
            // The front editor is registered with the client after the advanced window is added,
            // but it lives in contentDiv, where BuildOuterTable placed it.
            ScriptManager.ClientObjects.AddControl("startEndWindowFront", startEndWindowFront, ScriptManager.ClientObject.ServerControlType.ClientObject);

            //buttons at the botton
            advPageConfDiv.Style.Add(HtmlTextWriterStyle.FontWeight, "bold");
            advPageConfDiv.Style.Add(HtmlTextWriterStyle.FontSize, "11px");
            advPageConfDiv.Style.Add(HtmlTextWriterStyle.FontFamily, "Verdana, Arial, sans-serif");
            advPageConfDiv.Style.Add(HtmlTextWriterStyle.BackgroundColor, "whitesmoke");
            advPageConfDiv.Style.Add(HtmlTextWriterStyle.PaddingBottom, "5px");
            advPageConfDiv.Style.Add(HtmlTextWriterStyle.PaddingTop, "5px");
            advPageConfDiv.Style.Add(HtmlTextWriterStyle.TextAlign, "right");
            advPageConfDiv.Style.Add(HtmlTextWriterStyle.WhiteSpace, "nowrap");
            // The footer is absolutely placed at the bottom of the advanced window. The buffer's
            // 40 px bottom padding keeps content clear of it.
            advPageConfDiv.Style.Add(HtmlTextWriterStyle.Position, "absolute");
            advPageConfDiv.Style.Add("border-top", "1px solid lightgrey");
            advPageConfDiv.Style.Add("bottom", "0px");
            advPageConfDiv.Style.Add(HtmlTextWriterStyle.Width, "100%");

            HtmlInputButton aokButton = new HtmlInputButton();
            aokButton.ID = "okButton3";
            aokButton.Style.Add(HtmlTextWriterStyle.FontSize, "11px");
            aokButton.Style.Add(HtmlTextWriterStyle.FontFamily, "Verdana, Arial, sans-serif");
            aokButton.Value = rm.GetString("ok");
            aokButton.Style.Add(HtmlTextWriterStyle.Width, "75px");
            aokButton.Style.Add(HtmlTextWriterStyle.MarginRight, "5px");
            // In read-only mode, OK is disabled so advanced changes cannot be applied, while
            // Cancel stays usable.
            aokButton.Disabled = this.ReadOnly;
            ScriptManager.ClientEvents.Add(aokButton, "click", "#thisObj.applyAdvancedWindow()");
            ScriptManager.ClientObjects.AddControl("advancedOkButton", aokButton, ScriptManager.ClientObject.ServerControlType.HtmlElement);
            advPageConfDiv.Controls.Add(aokButton);

            HtmlInputButton acancelButton = new HtmlInputButton();
            acancelButton.ID = "cancelButton3";
            acancelButton.Style.Add(HtmlTextWriterStyle.FontSize, "11px");
            acancelButton.Style.Add(HtmlTextWriterStyle.FontFamily, "Verdana, Arial, sans-serif");
            acancelButton.Value = rm.GetString("cancel");
            acancelButton.Style.Add(HtmlTextWriterStyle.Width, "75px");
            acancelButton.Style.Add(HtmlTextWriterStyle.MarginRight, "10px");
            // Cancel calls cancelAdvancedWindow on the client, while OK calls applyAdvancedWindow.
            ScriptManager.ClientEvents.Add(acancelButton, "click", "#thisObj.cancelAdvancedWindow()");
            advPageConfDiv.Controls.Add(acancelButton);

            innerWindow.Controls.Add(advPageConfDiv);
        }

        /// <summary>
        /// The Window that pops up if the user chooses to set a custom repeat
        /// </summary>
        private void BuildRepeatWindow()
        {
            //setup a new virtual window
            VirtualWindowControl innerWindow = new VirtualWindowControl();

            // The repeat dialog is a 400 px virtual window, registered as "repeatWindow".
            // CustomizeWindow-configured rows open it through the openRepeatWindow handler set in
            // RenderBeginTag.
            innerWindow.Width = Unit.Pixel(400);

            // Client resource to enforce a hard window height so IE 6 parameter bug does not exist.
            // Fix Bug #2963, confusion with the window height calculation.
            if ((Page.Request.UserAgent ?? String.Empty).ToLower().IndexOf("msie 6.0") == -1) 
            {
                innerWindow.EnableFixedSizingAfterLoad = false;     
            } 
            else 
            {
                // For a user agent with the "msie 6.0" token the repeat window keeps a fixed size
                // with a 340 px minimum height; other agents size it after load.
                innerWindow.EnableFixedSizingAfterLoad = true;
                innerWindow.MinHeight = 340;                    
            }
            innerWindow.EnableHorizontalScrolling = false;
            innerWindow.EnableVerticalScrolling = false;
            innerWindow.ID = "repeatWindow";
            ScriptManager.ClientObjects.AddControl("repeatWindow", innerWindow, ScriptManager.ClientObject.ServerControlType.ClientObject);

            //dialogtitle
            DialogTitleControl dtc = new DialogTitleControl();
            dtc.Text = rm.GetString("repeatSchedule");
            innerWindow.Controls.Add(dtc);

            //custom daily options
            repeatDuration.ID = "rmw";
            // The repeat editor shows only its repeat cell, without a border. It never marks the
            // page dirty and is registered as "repeatMaintenanceWindow".
            repeatDuration.EnableFirstCell = false;
            repeatDuration.EnableVerticalCellPositioning = true;
            repeatDuration.EnableInlineRepeatText = false;
            repeatDuration.EnableStartEndCell = false;
            repeatDuration.EnableRepeatCell = true;
            repeatDuration.EnableFirstCell = false;
            repeatDuration.EnableSettingPageDirtyOnChange = false;
            repeatDuration.AddBorderAroundRepeatCell = false;
            repeatDuration.Width = Unit.Percentage(100);
            ScriptManager.ClientObjects.AddControl("repeatMaintenanceWindow", repeatDuration, ScriptManager.ClientObject.ServerControlType.ClientObject);
            innerWindow.Controls.Add(repeatDuration);

            //bufferdiv
            HtmlGenericControl bufferDiv = new HtmlGenericControl("div");
            bufferDiv.ID = "buffer2";
            bufferDiv.Style.Add(HtmlTextWriterStyle.Padding, "10px");
            // The padded empty div reserves room above the absolutely placed footer, which is 23
            // px at the bottom.
            bufferDiv.Style.Add(HtmlTextWriterStyle.PaddingBottom, "23px");
            innerWindow.Controls.Add(bufferDiv);

            Controls.Add(innerWindow);

            //buttons at the botton
            HtmlGenericControl pageConfigDiv = new HtmlGenericControl("div");
            pageConfigDiv.Style.Add(HtmlTextWriterStyle.FontWeight, "bold");
            pageConfigDiv.Style.Add(HtmlTextWriterStyle.FontSize, "11px");
            pageConfigDiv.Style.Add(HtmlTextWriterStyle.FontFamily, "Verdana, Arial, sans-serif");
            pageConfigDiv.Style.Add(HtmlTextWriterStyle.BackgroundColor, "whitesmoke");
            pageConfigDiv.Style.Add(HtmlTextWriterStyle.PaddingBottom, "5px");
            pageConfigDiv.Style.Add(HtmlTextWriterStyle.PaddingTop, "5px");
            pageConfigDiv.Style.Add(HtmlTextWriterStyle.TextAlign, "right");
            pageConfigDiv.Style.Add(HtmlTextWriterStyle.WhiteSpace, "nowrap");
            pageConfigDiv.Style.Add(HtmlTextWriterStyle.Position, "absolute");
            pageConfigDiv.Style.Add("border-top", "1px solid lightgrey");
            pageConfigDiv.Style.Add("bottom", "0px");
            pageConfigDiv.Style.Add(HtmlTextWriterStyle.Width, "100%");

            HtmlInputButton okButton2 = new HtmlInputButton();
            okButton2.ID = "okButton2";
            okButton2.Style.Add(HtmlTextWriterStyle.FontSize, "11px");
            okButton2.Style.Add(HtmlTextWriterStyle.FontFamily, "Verdana, Arial, sans-serif");
            okButton2.Value = rm.GetString("ok");
            okButton2.Style.Add(HtmlTextWriterStyle.Width, "75px");
            okButton2.Style.Add(HtmlTextWriterStyle.MarginRight, "5px");
            // OK applies the repeat settings on the client; Cancel only hides the window.
            ScriptManager.ClientEvents.Add(okButton2, "click", "#thisObj.applyRepeatWindow()");
            pageConfigDiv.Controls.Add(okButton2);

            HtmlInputButton cancelButton2 = new HtmlInputButton();
            cancelButton2.ID = "cancelButton2";
            cancelButton2.Style.Add(HtmlTextWriterStyle.FontSize, "11px");
            cancelButton2.Style.Add(HtmlTextWriterStyle.FontFamily, "Verdana, Arial, sans-serif");
            cancelButton2.Value = rm.GetString("cancel");
            cancelButton2.Style.Add(HtmlTextWriterStyle.Width, "75px");
            cancelButton2.Style.Add(HtmlTextWriterStyle.MarginRight, "10px");
            ScriptManager.ClientEvents.Add(cancelButton2, "click", "#thisObj.repeatWindow.hideWindow()");
            pageConfigDiv.Controls.Add(cancelButton2);

            innerWindow.Controls.Add(pageConfigDiv);
        }

        /// <summary>
        /// The footer with the OK/Cancel and the Checknow Button 
        /// </summary>
        private void BuildPageConfigDiv()
        {
            // The footer with check, OK and Cancel buttons exists only in StandAlone and Dialog
            // modes; nested mode has none.
            if (OperatingMode == PolicyScheduleModes.StandAlone || OperatingMode == PolicyScheduleModes.Dialog)
            {
                //buttons at the botton
                HtmlGenericControl pageConfigDiv = new HtmlGenericControl("div");
                pageConfigDiv.Style.Add(HtmlTextWriterStyle.FontWeight, "bold");
                pageConfigDiv.Style.Add(HtmlTextWriterStyle.FontSize, "11px");
                pageConfigDiv.Style.Add(HtmlTextWriterStyle.FontFamily, "Verdana, Arial, sans-serif");
                pageConfigDiv.Style.Add(HtmlTextWriterStyle.BackgroundColor, "whitesmoke");
                pageConfigDiv.Style.Add(HtmlTextWriterStyle.PaddingBottom, "5px");
                pageConfigDiv.Style.Add(HtmlTextWriterStyle.PaddingTop, "5px");
                pageConfigDiv.Style.Add(HtmlTextWriterStyle.TextAlign, "right");
                pageConfigDiv.Style.Add(HtmlTextWriterStyle.WhiteSpace, "nowrap");
                pageConfigDiv.Style.Add(HtmlTextWriterStyle.Position, "absolute");
                pageConfigDiv.Style.Add("border-top", "1px solid lightgrey");
                pageConfigDiv.Style.Add("bottom", "0px");
                pageConfigDiv.Style.Add(HtmlTextWriterStyle.Width, "100%");

                if (ShowCheckNowButton)
                {
                    checkButton.ID = "checkButton";
                    // A null or empty custom text falls back to the "checkNow" resource string.
                    if (String.IsNullOrEmpty(this.CheckNowButtonText))
                    {
                        checkButton.Value = rm.GetString("checkNow");
                    }
                    else
                    {
                        checkButton.Value = this.CheckNowButtonText;
                    }
                    checkButton.Style.Add(HtmlTextWriterStyle.MarginRight, "10px");
                    checkButton.Style.Add(HtmlTextWriterStyle.FontSize, "11px");
                    pageConfigDiv.Controls.Add(checkButton);
                }

                okButton.ID = "okButton";
                okButton.Value = rm.GetString("ok");
                okButton.Style.Add(HtmlTextWriterStyle.Width, "75px");
                okButton.Style.Add(HtmlTextWriterStyle.MarginRight, "5px");
                okButton.Style.Add(HtmlTextWriterStyle.FontSize, "11px");
                okButton.Style.Add(HtmlTextWriterStyle.FontFamily, "Verdana, Sans-Serif, MS Sans Serif");
                pageConfigDiv.Controls.Add(okButton);

                cancelButton.ID = "cancelButton";
                cancelButton.Value = rm.GetString("cancel");
                cancelButton.Style.Add(HtmlTextWriterStyle.Width, "75px");
                cancelButton.Style.Add(HtmlTextWriterStyle.MarginRight, "10px");
                cancelButton.Style.Add(HtmlTextWriterStyle.FontSize, "11px");
                cancelButton.Style.Add(HtmlTextWriterStyle.FontFamily, "Verdana, Sans-Serif, MS Sans Serif");

                // In StandAlone mode all three buttons hide the virtual window. In Dialog mode,
                // Cancel closes the dialog when a window manager is present. RenderBeginTag adds
                // the OK and check-button handlers later, if client function names are set.
                if (OperatingMode == PolicyScheduleModes.StandAlone)
                {
                    ScriptManager.ClientEvents.Add(cancelButton, "click", "#thisObj.controlWindow.hideWindow()");
                    ScriptManager.ClientEvents.Add(okButton, "click", "#thisObj.controlWindow.hideWindow()");
                    ScriptManager.ClientEvents.Add(checkButton, "click", "#thisObj.controlWindow.hideWindow()");
                }
                else if (OperatingMode == PolicyScheduleModes.Dialog)
                {
                    ScriptManager.ClientEvents.Add(cancelButton, "click", "if(checkForWindowManager()) closeDialogWindow()");
                }
                pageConfigDiv.Controls.Add(cancelButton);

                // In StandAlone mode the footer goes inside the virtual window so it docks to that
                // window's bottom; otherwise it goes into the control itself.
                if (OperatingMode == PolicyScheduleModes.StandAlone)
                {
                    controlWindow.Controls.Add(pageConfigDiv);
                }
                else
                {
                    Controls.Add(pageConfigDiv);
                }
            }
        }
        #endregion				

        /// <summary>
        /// Build rows from the InputXml (loaded in from the SWF with an InputXmlVariable)
        /// </summary>
        private void BuildScheduleTableRows(bool ClearExistingRows)
        {
            //do we want to add schedules back in? if so, have to remove
            if (ClearExistingRows)
            {
                // With ClearExistingRows true, every row is removed from ScheduleTable before the
                // rows are added again at the end of this method. This stops rows from doubling
                // across repeated calls.
                while (ScheduleTable.Controls.Count > 0)
                {
                    ScheduleTable.Controls.RemoveAt(0);                        
                }

                // Windows is emptied only when there is XML to rebuild from. On a first request
                // with an empty document, rows declared in markup survive and are added again
                // below.
                if (this.InputXml.OuterXml != String.Empty)
                {
                    Windows.Clear();
                }
            }
            //get xml
            if (InputXml != null)
                if (InputXml.OuterXml.Length > 0)
                    if (InputXml.GetElementsByTagName("schedule")[0] != null)
                    {
                        // Only the first "schedule" element is read. Its "tz" value selects the
                        // time zone: empty means Server, otherwise the value is parsed
                        // case-insensitively as a TimeZoneSetting name.
                        XmlElement scheduleElement = (XmlElement)InputXml.GetElementsByTagName("schedule")[0];
                        string t = scheduleElement.Attributes["tz"].Value;
                        if (t == String.Empty)
                        {
                            this.TimeZoneSetting = TimeZoneSetting.Server;
                        }
                        else
                        {
                            this.TimeZoneSetting = (TimeZoneSetting)Enum.Parse(typeof(TimeZoneSetting), t, true);
                        }

                        try
                        {
                            // The start value is trimmed, every "Z" is removed, and a trailing
                            // space plus signed offset such as " -05:00" is cut off before
                            // parsing. Any exception is swallowed and leaves StartDate unchanged.
                            string start = scheduleElement.Attributes["start"].Value;
                            start = start.Trim();
                            start = start.Replace("Z", "");
                            System.Text.RegularExpressions.Regex re = new System.Text.RegularExpressions.Regex(@"\s[-+]?[0-9]+:[0-9]+$");
                            start = re.Replace(start, "");
                            StartDate = DateTime.Parse(start);
                        }
                        catch (Exception)
                        {

                        }

                        // Only a present "end" attribute changes EndDate or EnableEndDate: a
                        // parseable date enables the end, an unparseable one disables it. With no
                        // attribute, both keep their current values.
                        if (scheduleElement.Attributes["end"] != null)
                        {
                            try
                            {
                                EndDate = DateTime.Parse(scheduleElement.Attributes["end"].Value);
                                EnableEndDate = true;
                            }
                            catch (Exception)
                            {
                                //unparseable end date. ignore it.
                                EnableEndDate = false;
                            }
                        }

                        //get the triggers
                        XmlNodeList triggerlist = InputXml.GetElementsByTagName("trigger");
                        // Each "trigger" element anywhere in the document becomes one new row,
                        // added to Windows in document order.
                        foreach (XmlElement triggerElement in triggerlist)
                        {
                            // Only the exact strings "True" or "true" turn the flag on; other
                            // values leave it as it was.
                            if (triggerElement.Attributes["exact"] != null)
                            {
                                if (triggerElement.Attributes["exact"].Value == "True" || triggerElement.Attributes["exact"].Value == "true")
                                {
                                    ExactTimeRequired = true;
                                }
                            }

                            //new main object
                            MaintenanceWindowControl MyMaintenanceWindow = new MaintenanceWindowControl();

                            //if the atrribute is not there, don't even try. if it is there, make sure it's not empty
                            if (triggerElement.Attributes["type"].Value != String.Empty)
                            {
                                // A non-empty type is parsed case-insensitively as a RepeatType.
                                // Logon and Startup map to event rows. Any other type is a
                                // scheduled-time row when "duration" is missing or empty, and a
                                // maintenance-window row otherwise.
                                RepeatType RepeatValue = (RepeatType)Enum.Parse(typeof(RepeatType), triggerElement.Attributes["type"].Value, true);
                                if (RepeatValue == Brareza.Common.Scheduling.RepeatType.Logon)
                                {
                                    MyMaintenanceWindow.WindowType = MaintenanceWindowType.UserLogon;
                                }
                                else if (RepeatValue == Brareza.Common.Scheduling.RepeatType.Startup)
                                {
                                    MyMaintenanceWindow.WindowType = MaintenanceWindowType.ComputerStartup;
                                }
                                else if (triggerElement.Attributes["duration"] == null || triggerElement.Attributes["duration"].Value == String.Empty)
                                {
                                    MyMaintenanceWindow.WindowType = MaintenanceWindowType.ScheduledTime;
                                }
                                else
                                {
                                    MyMaintenanceWindow.WindowType = MaintenanceWindowType.MaintenanceWindow;
                                }
                                MyMaintenanceWindow.RepeatType = RepeatValue;
                            }

                            //if the atrribute is not there, don't even try. if it is there, make sure it's not empty
                            if (triggerElement.HasAttribute("at") && !String.IsNullOrEmpty(triggerElement.Attributes["at"].Value))
                            {
                                // The hour comes from the text before the first inner space.
                                // Example: "10:30:00 -05:00" is cut to "10:30:00", giving hour 10.
                                // The minute is parsed from the full attribute value.
                                string startTime = triggerElement.Attributes["at"].Value;
                                startTime = startTime.TrimEnd(' ');
                                if (startTime.IndexOf(" ") > 0)
                                {
                                    startTime = triggerElement.Attributes["at"].Value.Substring(0, startTime.IndexOf(" "));
                                }
                                MyMaintenanceWindow.StartHour = DateTime.Parse(startTime).Hour;
                                MyMaintenanceWindow.StartMinute = DateTime.Parse(triggerElement.Attributes["at"].Value).Minute;
                            }

                            //we have to calculate the end on based on the start and duration.  Get the parts of start time first
                            int hours = 0;
                            int minutes = 0;
                            // Rows without a duration keep 0 h 0 min, so their end time equals
                            // their start time.
                            if (triggerElement.Attributes["duration"] != null && triggerElement.Attributes["duration"].Value != String.Empty)
                            {
                                //will throw an exception if they are blank.  We'll assume 24 hours or 00:00 if that happens
                                if (triggerElement.Attributes["duration"].Value == "1.00:00:00")
                                {
                                    // "1.00:00:00" (one day) is special-cased to 24 hours.
                                    // Splitting it on ':' would otherwise read "1.00" as the hour;
                                    // its minute part "00" still gives 0.
                                    hours = 24;
                                }
                                else
                                {
                                    // For other durations the first ':' part is the hours and the
                                    // second is the minutes. Example: "02:45:00" gives 2 h 45 min.
                                    // Seconds are ignored.
                                    hours = Int32.Parse(triggerElement.Attributes["duration"].Value.Split(':')[0]);
                                }
                                minutes = Int32.Parse(triggerElement.Attributes["duration"].Value.Split(':')[1]);
                            }

                            int totalMinutes = hours * 60 + minutes;

                            // The end time is the start time plus the duration, with carries.
                            // Example: start 22:30 and 165 minutes give 24:75, then 25:15 after
                            // the minute carry, then 01:15 after the day wrap. ToXml turns
                            // 22:30–01:15 back into 165 minutes.
                            MyMaintenanceWindow.EndHour = MyMaintenanceWindow.StartHour + (int)(totalMinutes / 60);
                            MyMaintenanceWindow.EndMinute = MyMaintenanceWindow.StartMinute + (int)(totalMinutes % 60);
                            if (MyMaintenanceWindow.EndMinute >= 60)
                            {
                                MyMaintenanceWindow.EndHour = MyMaintenanceWindow.EndHour + 1;
                                MyMaintenanceWindow.EndMinute = MyMaintenanceWindow.EndMinute % 60;
                            }
                            // Only one day is subtracted, which is enough for any duration up to
                            // 24 h. Example: a 24 h window from 22:30 reaches 46:30 and wraps to
                            // 22:30.
                            if (MyMaintenanceWindow.EndHour >= 24)
                            {
                                MyMaintenanceWindow.EndHour = MyMaintenanceWindow.EndHour - 24;
                            }

                            // The repetition is parsed as a TimeSpan and kept as whole minutes
                            // from its hour and minute parts. Example: "01:30:00" gives 90, which
                            // ToXml writes back as a 90-minute repetition.
                            if (triggerElement.Attributes["repetition"] != null && triggerElement.Attributes["repetition"].Value != "")
                            {
                                TimeSpan tempTime = TimeSpan.Parse(triggerElement.Attributes["repetition"].Value);
                                MyMaintenanceWindow.InternalRepeatMinutes = (tempTime.Hours * 60 + tempTime.Minutes);
                            }

                            //months to run collection
                            if (triggerElement.Attributes["months"] != null)
                            {
                                // The comma-separated lists (months, weeks, weekdays, dates) skip
                                // empty entries such as one left by a trailing comma. Months,
                                // weeks and weekdays parse case-sensitively as enum names; dates
                                // parse as integers.
                                string[] tempList = triggerElement.Attributes["months"].Value.Split(',');
                                foreach (string monthString in tempList)
                                {
                                    if (monthString != string.Empty)
                                    {
                                        MyMaintenanceWindow.SelectedMonths.Add((Brareza.Common.Scheduling.Month)Enum.Parse(typeof(Brareza.Common.Scheduling.Month), monthString));
                                    }
                                }
                            }

                            //weeks to run collection
                            if (triggerElement.Attributes["weeks"] != null)
                            {
                                string[] tempList = triggerElement.Attributes["weeks"].Value.Split(',');
                                foreach (string weekString in tempList)
                                {
                                    if (weekString != string.Empty)
                                    {
                                        MyMaintenanceWindow.SelectedWeeks.Add((Brareza.Common.Scheduling.WeekOfMonth)Enum.Parse(typeof(Brareza.Common.Scheduling.WeekOfMonth), weekString));
                                    }
                                }
                            }

                            //days to run collection
                            if (triggerElement.Attributes["weekdays"] != null)
                            {
                                string[] tempList = triggerElement.Attributes["weekdays"].Value.Split(',');
                                foreach (string dayString in tempList)
                                {
                                    if (dayString != string.Empty)
                                    {
                                        MyMaintenanceWindow.SelectedWeekDays.Add((System.DayOfWeek)Enum.Parse(typeof(System.DayOfWeek), dayString));
                                    }
                                }
                            }

                            //dates to run collection
                            if (triggerElement.Attributes["dates"] != null)
                            {
                                string[] tempList = triggerElement.Attributes["dates"].Value.Split(',');
                                foreach (string dateString in tempList)
                                {
                                    if (dateString != string.Empty)
                                    {
                                        MyMaintenanceWindow.SelectedDates.Add(Int32.Parse(dateString));
                                    }
                                }
                            }

                            // All "modifier" elements in the document are scanned again for every
                            // trigger. Each case only ever sets a flag to true, so later passes
                            // change nothing.
                            XmlNodeList modifierlist = InputXml.GetElementsByTagName("modifier");
                            foreach (XmlElement modifierElement in modifierlist)
                            {
                                switch (modifierElement.Attributes["type"].Value)
                                {
                                    case "Logon":
                                        // requireUser "True"/"true" sets must-be-logged-on and
                                        // "False"/"false" sets must-not-be-logged-on. Each setter
                                        // clears the other flag, so the last logon modifier read
                                        // wins.
                                        if (modifierElement.Attributes["requireUser"].Value == "True" || modifierElement.Attributes["requireUser"].Value == "true")
                                        {
                                            UserMustBeLoggedOn = true;
                                        }
                                        else if (modifierElement.Attributes["requireUser"].Value == "False" || modifierElement.Attributes["requireUser"].Value == "false")
                                        {
                                            UserMustNotBeLoggedOn = true;
                                        }
                                        break;
                                    case "Network":
                                        ComputerMustBeOnNetwork = true;
                                        break;
                                }
                            }

                            //add the window to the windows collection
                            Windows.Add(MyMaintenanceWindow);
                        }
                    }

            //customize the windows.  Handles windows instantiated both in the PolicyScheduleControl markup and in the OnLoad
            foreach (MaintenanceWindowControl window in Windows)
            {
                // Every row, whether parsed or declared in markup, is configured the same way and
                // appended to ScheduleTable in Windows order.
                CustomizeWindow(window);
                ScheduleTable.Controls.Add(window);
            }
        }

        /// <summary>
        /// Sets the properties of the maintenancewindow control based on the data from the input xml.
        /// </summary>
        private void CustomizeWindow(MaintenanceWindowControl window)
        {
            // Every row is linked to this control, runs in nested mode, shows only its first cell,
            // and takes the page-dirty flag, internal repeat text and client change handler from
            // this control.
            window.ParentControl = this;
            window.EnableSettingPageDirtyOnChange = EnableSettingPageDirtyOnChange;
            window.OperatingMode = MaintenanceWindowModes.Nested;
            window.EnableFirstCell = true;
            window.EnableRepeatCell = false;
            window.EnableStartEndCell = false;

            window.InternalRepeatText = InternalRepeatText;

            window.ClientSideOnChange = ClientSideOnChange;

            // Startup, scheduled-time and logon rows hide the duration, inner selector row, end
            // time and internal repeat. Startup and logon rows also have their RepeatType forced
            // to Startup or Logon.
            switch (window.WindowType)
            {
                case MaintenanceWindowType.ComputerStartup:
                    window.EnableDurationControl = false;
                    window.EnableInnerSelectorRow = false;
                    window.EnableEndTimeControl = false;
                    window.EnableInternalRepeat = false;
                    window.EnableInlineRepeatText = false;
                    window.RepeatType = RepeatType.Startup;
                    break;
                case MaintenanceWindowType.ScheduledTime:
                    window.EnableDurationControl = false;
                    window.EnableInnerSelectorRow = false;
                    window.EnableEndTimeControl = false;
                    window.EnableInternalRepeat = false;
                    window.EnableInlineRepeatText = false;
                    // Scheduled-time rows show their repeat text on the top line, when
                    // ShowRepeatScheduleText allows it.
                    window.EnableTopLineRepeatText = _ShowRepeatScheduleText;
                    break;
                case MaintenanceWindowType.UserLogon:
                    window.EnableDurationControl = false;
                    window.EnableInnerSelectorRow = false;
                    window.EnableEndTimeControl = false;
                    window.EnableInternalRepeat = false;
                    window.EnableInlineRepeatText = false;
                    window.RepeatType = RepeatType.Logon;
                    break;
                // Only maintenance-window rows enable duration, inner selector, end time and
                // internal repeat, and show inline repeat text depending on
                // ShowRepeatScheduleText.
                case MaintenanceWindowType.MaintenanceWindow:
                    window.EnableDurationControl = true;
                    window.EnableInnerSelectorRow = true;
                    window.EnableEndTimeControl = true;
                    window.EnableInternalRepeat = true;
                    window.EnableInlineRepeatText = _ShowRepeatScheduleText;
                    break;
            }
        }

        /// <summary>
        /// Build the on-page schedule window by adding all the containers to a virtual window.
        /// </summary>
        protected override void OnPreRender(EventArgs e)
        {
            // Rebuilds the rows from InputXml, which OnLoad set to the output of ToXml. Rows
            // changed or added after OnLoad are therefore dropped unless they reached that XML.
            BuildScheduleTableRows(true);
            // The front date area is shown only when dates belong on the front screen and at least
            // one row exists; otherwise it is hidden with display:none.
            if ((this.ShowDateComponentOnSameScreen) && (ScheduleTable.Controls.Count > 0))
            {
                startEndWindowFrontDiv.Style.Add(HtmlTextWriterStyle.Display, "block");
            }
            else
            {
                startEndWindowFrontDiv.Style.Add(HtmlTextWriterStyle.Display, "none");
            }
            base.OnPreRender(e);
        }

        /// <summary>
        /// Render out the schedule and get assign all the js properties.  This method is called after OnLoad because certain properties are set in OnLoad that need to be assigned to the JS
        /// </summary>
        public override void RenderBeginTag(HtmlTextWriter writer)
        {
            // Bug 9816 - adding server timezone offset to filter out the time.
            String offSet;
            // The server's UTC offset right now, as a TimeSpan string, is cut at its last ':' and
            // given a sign. Example: "-05:00:00" becomes "-05:00", and "05:30:00" becomes
            // "+05:30". A zero offset gives "+00:00".
            System.TimeSpan tSpan = System.TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now);
            offSet = tSpan.ToString();
            offSet = offSet.Substring(0, offSet.LastIndexOf(":"));
            
            if (!offSet.StartsWith("-") && !offSet.StartsWith("+"))
            {
                offSet = "+" + offSet;
            }
            
            ScriptManager.ClientObjects.ModifyClientObject("serverTimezoneOffset", "\"" + offSet + "\"");

            this.Style.Add(HtmlTextWriterStyle.FontSize, "11px");
            this.Style.Add(HtmlTextWriterStyle.FontFamily, "Verdana, arial, Sans-serif");

            // wire up Onchange()
            if (!string.IsNullOrEmpty(ClientSideOnChange))
            {
               // Written unquoted, so the client object holds the named function rather than a
               // string.
               ScriptManager.ClientObjects.ModifyClientObject("clientSideOnChange", ClientSideOnChange);
            }

            // In Dialog mode the control fills the page, and a style block removes margins,
            // padding and scrolling from html, body and form.
            if (OperatingMode == PolicyScheduleModes.Dialog)
            {
                this.Style.Add(HtmlTextWriterStyle.Width, "100%");
                this.Style.Add(HtmlTextWriterStyle.Height, "100%");
                writer.WriteLine("<style type=\"text/css\">");
                writer.WriteLine("HTML{margin: 0px;padding: 0px;height: 100%;overflow: hidden;}");
                writer.WriteLine("body{margin: 0px;padding: 0px;height: 100%;overflow: hidden;}");
                writer.WriteLine("form{margin: 0px;padding: 0px;height: 100%;overflow: hidden;}");                
                writer.WriteLine("</style>");
            }
            
            //setup virtual window
            if (OperatingMode == PolicyScheduleModes.StandAlone)
            {
                // The client method names are built from ClientID, which RenderBeginTag uses as
                // the name of the client-side object.
                controlWindow.ClientSideOnResize = this.ClientID + ".virtualWindowResizeListener";
            }

            //setup widow options
            foreach (MaintenanceWindowControl window in Windows)
            {
                // Every row's inline repeat text opens the shared repeat dialog.
                window.ClientSideOnInlineRepeatTextClick = this.ClientID + ".openRepeatWindow";
            }

            //popuplate tool buttons
            scheduledTime.ClientSideOnClick = this.ClientID + ".startAdd";
            // All four Add sub-items call the same client startAdd. The item's Value tells which
            // row type to add.
            scheduleWindow.ClientSideOnClick = this.ClientID + ".startAdd";
            userLogin.ClientSideOnClick = this.ClientID + ".startAdd";
            computerStartup.ClientSideOnClick = this.ClientID + ".startAdd";

            if (OperatingMode == PolicyScheduleModes.StandAlone || OperatingMode == PolicyScheduleModes.Dialog)
            {
                // The OK and check handlers call the configured function and then close the dialog
                // when a window manager exists. They are added alongside any handlers
                // BuildPageConfigDiv already attached.
                if (ShowCheckNowButton && ClientSideOnComplianceCheckClick != null && ClientSideOnComplianceCheckClick != String.Empty)
                {
                    ScriptManager.ClientEvents.Add(checkButton, "click", ClientSideOnComplianceCheckClick + "(); if(checkForWindowManager()) closeDialogWindow();");
                }
                if (ClientSideOnOkClick != null && ClientSideOnOkClick != String.Empty)
                {
                    ScriptManager.ClientEvents.Add(okButton, "click", ClientSideOnOkClick + "(); if(checkForWindowManager()) closeDialogWindow();");
                }
            }

            // DelButton's ID and delete handler are set only at render time. In StandAlone mode
            // every footer button hides the window, and when the callback completes the client's
            // callbackComplete runs.
            DelButton.ID = "DelButton";
            DelButton.ClientSideOnClick = this.ClientID + ".deleteWindow";

            //if read only, some stuff is disabled
            if (ReadOnly)
            {
                // Read-only mode disables the delete button, time zone select, modifier checkboxes
                // and all three date/repeat editors. The Add button was already disabled through
                // Enabled in GenerateToolbar.
                DelButton.Enabled = false;
                timeZoneSelect.Disabled = true;
                computerConnectCheckbox.Disabled = true;
                exactTimeCheckbox.Disabled = true;
                userLoggedOnCheckbox.Disabled = true;
                noUserLoggedOnCheckbox.Disabled = true;
                repeatDuration.ReadOnly = true;
                startEndWindow.ReadOnly = true;
                startEndWindowFront.ReadOnly = true;
            }

            //set the clientside on completion function for the  callback
            Callback.ClientEvents.CallbackComplete = new ComponentArt.Web.UI.ClientEvent("function(){" + this.ClientID + ".callbackComplete();}");

            //make sure the scriptmanager has these objects to get and set values
            ScriptManager.ClientObjects.AddControl("contentDiv", ContentDiv, ScriptManager.ClientObject.ServerControlType.HtmlElement);
            // contentDiv and scheduleTable are registered at render time, so the client can reach
            // both the scroll area and the row container.
            ScriptManager.ClientObjects.AddControl("scheduleTable", ScheduleTable, ScriptManager.ClientObject.ServerControlType.HtmlElement);
            if (EnableSettingPageDirtyOnChange)
            {
                // Nested and Dialog modes mark the page dirty, while StandAlone marks its window
                // dirty, and only when EnableSettingPageDirtyOnChange is true.
                if (OperatingMode == PolicyScheduleModes.Nested || OperatingMode == PolicyScheduleModes.Dialog)
                {
                    ScriptManager.ClientObjects.ModifyClientObject("setPageDirty", "true");
                }
                else
                {
                    ScriptManager.ClientObjects.ModifyClientObject("setWindowDirty", "true");
                }
            }
            // The toolbar and callback are registered for client use; the toolbar exists only
            // because OnLoad ran BuildOuterTable.
            ScriptManager.ClientObjects.AddControl("toolbar", Toolbar, ScriptManager.ClientObject.ServerControlType.ClientObject);
            ScriptManager.ClientObjects.AddControl("callback", Callback, ScriptManager.ClientObject.ServerControlType.ClientObject);

            // The enum name is sent in single quotes, so the client receives one of "Local",
            // "Server" or "UTC" as a string.
            ScriptManager.ClientObjects.ModifyClientObject("timeZoneSetting", "'" + this.TimeZoneSetting + "'");

            // A loading template with a spinner image and the "loading" resource text is passed to
            // the client as a double-quoted HTML string.
            ScriptManager.ClientObjects.ModifyClientObject("loadingTemplate", "\"<div style='white-space: nowrap; text-align: center; padding: 20px; background-color: white;'><span style='padding: 5px; border: 0px solid gray; background-color: white; font-size: 10px; font-family: verdana, arial, sans-serif;'><img src='" + ResourceDealer.GetResourceLink("spinner.gif", "TabHostControl") + "' style='display: inline; vertical-align: middle; border-width: 0px;' /> " + rm.GetString("loading") + "...</span></div>\"");

            // Booleans are lower-cased so they read as script literals true or false.
            ScriptManager.ClientObjects.ModifyClientObject("exact", ExactTimeRequired.ToString().ToLower());
            ScriptManager.ClientObjects.ModifyClientObject("userLoggedOn", UserMustBeLoggedOn.ToString().ToLower());
            ScriptManager.ClientObjects.ModifyClientObject("noUserLoggedOn", UserMustNotBeLoggedOn.ToString().ToLower());
            ScriptManager.ClientObjects.ModifyClientObject("computerConnected", ComputerMustBeOnNetwork.ToString().ToLower());
            // The client's starting row count is the number of rows OnPreRender put in
            // ScheduleTable.
            ScriptManager.ClientObjects.ModifyClientObject("runningScheduleCount", ScheduleTable.Controls.Count.ToString());
            ScriptManager.ClientObjects.ModifyClientObject("enabled", Enabled.ToString().ToLower());
          
            // The outer div is rendered with "_dom" appended to its ID, so the element id differs
            // from the name of the client object built from ClientID.
            this.ID = this.ID + "_dom";
            base.RenderBeginTag(writer);
            
            // The plain ID is restored right after the begin tag, so code running later sees the
            // original ID.
            this.ID = this.ID.Replace("_dom", "");
            // This flag is sent after the begin tag has been written.
            if (_AllowOnlyOneSchedule)
            {
                ScriptManager.ClientObjects.ModifyClientObject("boolAllowOneSchedule", "true");
            }
            else
            {
                ScriptManager.ClientObjects.ModifyClientObject("boolAllowOneSchedule", "false");
            }            
        }

        /// <summary>
        /// gets called when we do a callback for the add
        /// </summary>
        private void Callback_Callback(object sender, CallBackEventArgs e)
        {
            // The parameter is split on "#~#": the first part is the operation and the second is a
            // MaintenanceWindowType name.
            string parameters = e.Parameter;
            string[] args = parameters.Split(new String[]{"#~#"}, StringSplitOptions.None);
            operation = args[0];
            string repeatType = args[1];

            string returnValue = "";

            // Only "add" is handled. Any other operation writes an empty response.
            if (operation == "add")
            {
                // An add callback clears ReadOnly, so the new row is rendered as editable.
                ReadOnly = false;

                //new main object
                AjaxSchedule = new MaintenanceWindowControl();
                // The new row's ID is the first five characters of a random non-negative number,
                // giving it a short ID inside ScheduleTable.
                AjaxSchedule.ID = new Random().Next().ToString().Substring(0, 5);                
                // The type name is parsed case-insensitively, so the toolbar Values
                // "ScheduledTime", "MaintenanceWindow", "UserLogon" and "ComputerStartup" map
                // straight to row types.
                AjaxSchedule.WindowType = (MaintenanceWindowType)Enum.Parse(typeof(MaintenanceWindowType), repeatType, true);

                CustomizeWindow(AjaxSchedule);

                //add it to the controls 
                ScheduleTable.Controls.Add(AjaxSchedule);

                //add listeners
                AjaxSchedule.ClientSideOnInlineRepeatTextClick = this.ClientID + ".openRepeatWindow";

                //manually render so we can give it back to the client
                StringBuilder renderBuilder = new StringBuilder();
                // The row is rendered to a string rather than the page, so its HTML can go back as
                // the callback output.
                StringWriter stringWriter = new StringWriter(renderBuilder);
                HtmlTextWriter renderedWindow = new HtmlTextWriter(stringWriter);

                AjaxSchedule.RenderControl(renderedWindow);

                // The reply is a script block that sets the client's callbackType to "add" and
                // newWindowId to the row's ClientID. The rendered row follows, wrapped in a table.
                returnValue = "<script type='text/javascript'>window.cart_calendar_kernel_needs_reloading = true; " + this.ClientID + ".callbackType = 'add';" + this.ClientID + ".newWindowId = '" + AjaxSchedule.ClientID + "';</script>";
                returnValue += "<table>" + renderBuilder.ToString() + "</table>";
            }

            //return
            e.Output.Write(returnValue);
        }
        #endregion

    }
}
