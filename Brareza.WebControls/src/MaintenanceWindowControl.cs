/*
 * Renders an ASP.NET composite control for editing a time window: a start, end and duration time
 * row over a 24-hour slider strip, an optional internal repeat interval, a repeat pattern picker
 * with month, week, weekday and date checkboxes, and start and end date pickers. Hour and minute
 * values live in ViewState and are mirrored into hidden inputs that the client sliders post back.
 * OnLoad puts the date pickers in the tree so they receive posted data, and OnPreRender pushes
 * StartDate and EndDate into them. RenderBeginTag then builds the remaining children and passes
 * state and localized strings to the client object through the ScriptManager.
 */
#region Using Statements
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.ComponentModel.Design;
using System.ComponentModel;
using System.Collections;
using System.Collections.Generic;
using System.Drawing.Design;
using System.ComponentModel.Design.Serialization;
using System.Text;
using System.Reflection;
using System.Web.UI.WebControls.WebParts;
using System.Web;
using System.Resources;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Web.UI.HtmlControls;
using Brareza.Common.Scheduling;
using Brareza.Profiling.CodeProfiling;
#endregion

namespace Brareza.WebControls
{
    #region MW Controls
    /// <summary>
    /// Composite control whose outer tag is a table, or a table row when it runs as a sub-control
    /// inside a host; its ReadOnly state can come from an IMaintenanceWindowConsumer parent.
    /// ParseChildren(false) with PersistChildren(true) keeps nested markup as child controls rather
    /// than parsing it into properties.
    /// </summary>
    [Guid("9127A903-A675-4bc8-A4B4-80698799BF4B")]
    [InternalReadOnlyHandling]
    [RenderCssAndJSFiles (true,true)]
    [ToolboxData("<{0}:MaintenanceWindowControl runat=\"server\" width=\"100%\"></{0}:MaintenanceWindowControl>")]
    [ToolboxBitmap(typeof(MaintenanceWindowControl), "MaintenanceWindowControl.MaintenanceWindowControl.bmp")]
    [Designer(typeof(Brareza.WebControls.MaintenanceWindowControlDesigner))]
    [ToolboxItem(true)]
    [ParseChildren(false)]
    [PersistChildren(true)]
    public class MaintenanceWindowControl : BrarezaCompositeControl, IHierarchy
    {
        #region Fields
        /// <summary>
        /// The control's own read-only flag, consulted only while no ParentControl is set.
        /// </summary>
        private bool _ReadOnly = false;
        private PageDirtyControl _PageDirtyControl;
        /// <summary>
        /// Plain field, so the chosen repeat type lasts for one request unless the page sets it
        /// again.
        /// </summary>
        private RepeatType _RepeatType;
        private string _ClientSideOnInlineRepeatTextClick;
        private string _ClientSideOnChange;
        private bool _EnableInternalRepeat;
        /// <summary>
        /// Internal repeat interval in minutes; the render step shows it in hours when it is a
        /// whole multiple of 60.
        /// </summary>
        private int _InternalRepeatMinutes;
        private bool _EnableVerticalCellPositioning;
        /// <summary>
        /// Optional host control; when set, ReadOnly follows it and RenderBeginTag registers this
        /// control with the host's client object.
        /// </summary>
        private IMaintenanceWindowConsumer _ParentControl = null;
        /// <summary>
        /// Internal switches for where the repeat summary label goes: inline beside the internal
        /// repeat box, or on the top line beside the time pickers. Both are plain fields set in
        /// code, not persisted in ViewState.
        /// </summary>
        internal bool EnableInlineRepeatText = true;
        internal bool EnableTopLineRepeatText = false;
        /// <summary>
        /// Cache for the lazily built time pickers. After the first read of StartTimeControl,
        /// EndTimeControl or DurationControl, later changes to WindowType, the hour and minute
        /// values or ReadOnly no longer affect that cached control.
        /// </summary>
        private Control _StartTimeControl = null;
        private Control _EndTimeControl = null;
        private Control _DurationControl = null;
        /// <summary>
        /// Custom caption for the internal repeat row; while it is null or empty the localized
        /// duringText resource is shown instead.
        /// </summary>
        private string _InternalRepeatText = string.Empty;
        #endregion

        #region Control Constructor
        /// <summary>
        /// Sets the defaults: the first cell with its duration picker, slider strip and internal
        /// repeat row is on, the repeat cell and the start/end date cell are off, repeat is Once,
        /// and the span runs from 0:00 to hour 24.
        /// </summary>
        public MaintenanceWindowControl()
        {
            // The ScriptManager is needed because nearly every part of rendering registers client
            // objects, events or scripts.
            this.EnableScriptManager = true;
            EnableRepeatCell = false;
            EnableStartEndCell = false;
            EnableDurationControl = true;
            EnableInnerSelectorRow = true;
            EnableEndTimeControl = true;
            EnableInternalRepeat = true;
            EnableInlineRepeatText = true;
            RepeatType = RepeatType.Once;
            StartHour = 0;
            StartMinute = 0;
            // The EndHour setter stores 24 in ViewState and in the hidden input, but the getter
            // reports a stored 24 as 0, so with these defaults the end picker is built showing
            // 0:00.
            EndHour = 24;
            EndMinute = 0;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Follows the parent's ReadOnly whenever ParentControl is set, so the setter has a visible
        /// effect only on a control without a parent. The value lives in a plain field, not
        /// ViewState.
        /// </summary>
        public bool ReadOnly
        {
            get
            {
                if (this.ParentControl != null)
                {
                    return this.ParentControl.ReadOnly;
                }
                return _ReadOnly;
            }
            set
            {
                _ReadOnly = value;
            }
        }
        /// <summary>
        /// Enabled is defined as the inverse of ReadOnly; setting Enabled to false makes the
        /// control read-only, and with a parent present the getter reflects the parent instead of
        /// the stored value.
        /// </summary>
        public override bool Enabled
        {
            get
            {
                return (!ReadOnly);
            }
            set
            {
                ReadOnly = !value;
            }
        }
        /// <summary>
        /// Caption text for the internal repeat row, replacing the localized default when not
        /// empty.
        /// </summary>
        [Bindable(true)]
        [Category("Brareza")]
        [DefaultValue("")]
        [Description("Gets/Sets the internal repeat text")]
        [Localizable(false)]
        public string InternalRepeatText
        {
            get
            {
                return _InternalRepeatText;
            }
            set
            {
                _InternalRepeatText = value;
            }
        }

        /// <summary>
        /// Resolves the start hour in order: the ViewState value, then the posted text of the first
        /// slider's hidden input, then 0.
        /// </summary>
        [Bindable(true)]
        [Category("Brareza")]
        [DefaultValue("")]
        [Description("The hour the starting-hour slider will start on.")]
        [Localizable(false)]
        public int StartHour
        {
            get
            {
                if (ViewState["StartHour"] != null)
                {
                    // A stored 24 reads back as 0, so storing 24 and storing 0 give the same start
                    // time and the time picker never receives hour 24 from ViewState.
                    if ((int)ViewState["StartHour"] == 24)
                    {
                        return 0;
                    }
                    else
                    {
                        return (int)ViewState["StartHour"];
                    }
                }
                else if (Slider1Hidden.Value != string.Empty)
                {
                    // int.Parse throws FormatException if the posted hidden text is not a whole
                    // number, for example an empty-looking value with spaces.
                    return int.Parse(Slider1Hidden.Value);
                }
                return 0;
            }
            set
            {
                // Writes both stores so the hidden input, which the client slider script updates,
                // renders with the same value that ViewState holds.
                ViewState["StartHour"] = value;
                Slider1Hidden.Value = value.ToString();
            }
        }

        /// <summary>
        /// Same lookup order and the same 24-to-0 mapping as StartHour, but reading the second
        /// slider's hidden input.
        /// </summary>
        [Bindable(true)]
        [Category("Brareza")]
        [DefaultValue("")]
        [Description("The hour the ending-hour slider will start on.")]
        [Localizable(false)]
        public int EndHour
        {
            get
            {
                if (ViewState["EndHour"] != null)
                {
                    if ((int)ViewState["EndHour"] == 24)
                    {
                        return 0;
                    }
                    else
                    {
                        return (int)ViewState["EndHour"];
                    }
                }
                else if (Slider2Hidden.Value != string.Empty)
                {
                    return int.Parse(Slider2Hidden.Value);
                }
                return 0;
            }
            set
            {
                ViewState["EndHour"] = value;
                Slider2Hidden.Value = value.ToString();
            }
        }

        /// <summary>
        /// Start minutes have no special mapping: the ViewState value first, then the posted hidden
        /// input, then 0.
        /// </summary>
        [Bindable(true)]
        [Category("Brareza")]
        [DefaultValue("")]
        [Description("The minutes of the start time.")]
        [Localizable(false)]
        public int StartMinute
        {
            get
            {
                if (ViewState["StartMinute"] != null)
                {
                    return (int)ViewState["StartMinute"];
                }
                else if (Slider1mHidden.Value != string.Empty)
                {
                    return int.Parse(Slider1mHidden.Value);
                }
                return 0;
            }
            set
            {
                ViewState["StartMinute"] = value;
                Slider1mHidden.Value = value.ToString();
            }
        }

        /// <summary>
        /// Same lookup as StartMinute for the end slider's minute input; the value is an integer
        /// count of minutes, not a formatted time string.
        /// </summary>
        [Bindable(true)]
        [Category("Brareza")]
        [DefaultValue("")]
        [Description("The Time the ending slider is set to in 24hr time with HH:MM format.")]
        [Localizable(false)]
        public int EndMinute
        {
            get
            {
                if (ViewState["EndMinute"] != null)
                {
                    return (int)ViewState["EndMinute"];
                }
                else if (Slider2mHidden.Value != string.Empty)
                {
                    return int.Parse(Slider2mHidden.Value);
                }
                return 0;
            }
            set
            {
                ViewState["EndMinute"] = value;
                Slider2mHidden.Value = value.ToString();
            }
        }

        [Bindable(true)]
        [Category("Brareza")]
        [DefaultValue("")]
        [Obsolete("This property no longer does anything. Use EnableSettingPageDirtyOnChange in conjunction with a PageDirtyControl on the page.")]
        [Description("Sets the PageDirtyControl to use")]
        [Localizable(false)]
        public PageDirtyControl PageDirtyControl
        {
            get
            {
                return _PageDirtyControl;
            }
            set
            {
                _PageDirtyControl = value;
            }
        }

        /// <summary>
        /// Decides which option the repeat dropdown preselects and which checkbox tables start
        /// visible in the repeat cell; when the repeat cell is off it is sent to the client as a
        /// quoted enum name instead.
        /// </summary>
        [Bindable(true)]
        [Category("Brareza")]
        [DefaultValue("")]
        [Description("The Type of repeat set for the window.")]
        [Localizable(false)]
        public RepeatType RepeatType
        {
            get
            {
                return _RepeatType;
            }
            set
            {
                _RepeatType = value;
            }
        }

        /// <summary>
        /// Start and end dates default to the day the instance is constructed; they are plain
        /// fields, copied into the date pickers in OnPreRender or sent to the client as text when
        /// the date cell is off.
        /// </summary>
        private DateTime _StartDate = DateTime.Today;
        [Bindable(true)]
        [Category("Brareza")]
        [DefaultValue("")]
        [Description("The Start date of the maintenance window.")]
        [Localizable(false)]
        public DateTime StartDate
        {
            get
            {
                return _StartDate;
            }
            set
            {
                _StartDate = value;
            }
        }

        /// <summary>
        /// Handled like StartDate, except that without the date cell it is sent to the client only
        /// while EnableEndDate is true.
        /// </summary>
        private DateTime _EndDate = DateTime.Today;
        [Bindable(true)]
        [Category("Brareza")]
        [DefaultValue("")]
        [Description("The End date of the maintenance window.")]
        [Localizable(false)]
        public DateTime EndDate
        {
            get
            {
                return _EndDate;
            }
            set
            {
                _EndDate = value;
            }
        }

        /// <summary>
        /// Name of a client function; the repeat summary label calls it with no arguments on click,
        /// or on Enter or Space through its keypress handler.
        /// </summary>
        [Bindable(true)]
        [Category("Brareza")]
        [DefaultValue("")]
        [Description("The function that should run when the inline text gets clicked.")]
        [Localizable(false)]
        public string ClientSideOnInlineRepeatTextClick
        {
            get
            {
                return _ClientSideOnInlineRepeatTextClick;
            }
            set
            {
                _ClientSideOnInlineRepeatTextClick = value;
            }
        }

        /// <summary>
        /// Client script text passed to the client object as clientSideOnChange; nothing is sent
        /// while it is null or empty.
        /// </summary>
        [Bindable(true)]
        [Category("Brareza")]
        [DefaultValue("")]
        [Description("Gets/Sets a function to run when changes are made.")]
        [Localizable(false)]
        public string ClientSideOnChange
        {
            get
            {
                return _ClientSideOnChange;
            }
            set
            {
                _ClientSideOnChange = value;
            }
        }

        /// <summary>
        /// Sets the checked state of the month checkboxes through Contains, so a duplicate entry
        /// checks nothing extra; when the repeat cell is off each entry is sent to the client as
        /// its integer value instead.
        /// </summary>
        private IList<Month> _SelectedMonths = new List<Month>();
        [Bindable(true)]
        [Category("Brareza")]
        [DefaultValue("")]
        [Description("A list of what months are selected.  Each entry in the list should be a number between 1 and 12 representing the months January to December.")]
        [Localizable(false)]
        public IList<Month> SelectedMonths
        {
            get
            {
                return _SelectedMonths;
            }
            set
            {
                _SelectedMonths = value;
            }
        }

        /// <summary>
        /// Membership of First to Fourth and Last decides the week checkboxes; Last is rendered as
        /// the fifth box and sent to the client as "5".
        /// </summary>
        private IList<WeekOfMonth> _SelectedWeeks = new List<WeekOfMonth>();
        [Bindable(true)]
        [Category("Brareza")]
        [DefaultValue("")]
        [Description("A list of what weeks in the month are selected.  Each entry in the list should be a number from 1-5.")]
        [Localizable(false)]
        public IList<WeekOfMonth> SelectedWeeks
        {
            get
            {
                return _SelectedWeeks;
            }
            set
            {
                _SelectedWeeks = value;
            }
        }


        /// <summary>
        /// Uses System.DayOfWeek, where Sunday is 0 and Saturday is 6; those numbers appear as
        /// weekday checkbox id suffixes and as the values sent to the client.
        /// </summary>
        private IList<DayOfWeek> _SelectedWeekDays = new List<DayOfWeek>();
        [Bindable(true)]
        [Category("Brareza")]
        [DefaultValue("")]
        [Description("A list of what weekdays are selected.  Each entry in the list should be a number from 1-7 representing Sunday through Saturday respectively.")]
        [Localizable(false)]
        public IList<DayOfWeek> SelectedWeekDays
        {
            get
            {
                return _SelectedWeekDays;
            }
            set
            {
                _SelectedWeekDays = value;
            }
        }

        /// <summary>
        /// Day numbers matched with IndexOf against 1 to 31; a value outside that range checks no
        /// box but is still copied into the client array when the repeat cell is off.
        /// </summary>
        private IList<int> _SelectedDates = new List<int>();
        [Bindable(true)]
        [Category("Brareza")]
        [DefaultValue("")]
        [Description("A list of what dates are selected.  Each entry in the list should be a number from 1-31.")]
        [Localizable(false)]
        public IList<int> SelectedDates
        {
            get
            {
                return _SelectedDates;
            }
            set
            {
                _SelectedDates = value;
            }
        }

        /// <summary>
        /// Turns on the internal repeat row inside the first cell, with its caption, number box and
        /// hours/minutes selector.
        /// </summary>
        [Bindable(true)]
        [Category("Brareza")]
        [DefaultValue("")]
        [Description("Gets/Sets whether to enable the internal repeat controls")]
        [Localizable(false)]
        public bool EnableInternalRepeat
        {
            get
            {
                return _EnableInternalRepeat;
            }
            set
            {
                _EnableInternalRepeat = value;
            }
        }

        /// <summary>
        /// Rendered into the repeat box through a whole-hour check: 120 becomes "2" with hours
        /// selected, 90 stays "90" with minutes selected, and 0 becomes "0" hours.
        /// </summary>
        [Bindable(true)]
        [Category("Brareza")]
        [DefaultValue("")]
        [Description("Gets/Sets whether to enable the internal repeat controls")]
        [Localizable(false)]
        public int InternalRepeatMinutes
        {
            get
            {
                return _InternalRepeatMinutes;
            }
            set
            {
                _InternalRepeatMinutes = value;
            }
        }

        /// <summary>
        /// Uses the ViewState value once one has been set; otherwise it reads the end-date
        /// checkbox's Checked state, which carries the posted value. The setter writes both so they
        /// agree.
        /// </summary>
        [Bindable(true)]
        [Category("Brareza")]
        [DefaultValue("")]
        [Description("Gets/Sets whether to enable the end date of the maintenance window")]
        [Localizable(false)]
        public bool EnableEndDate
        {
            get
            {
                if (ViewState["EnableEndDate"] == null)
                {
                    return EndDisable.Checked;
                }
                else
                {
                    return (bool)ViewState["EnableEndDate"];
                }
            }
            set
            {
                ViewState["EnableEndDate"] = value;
                EndDisable.Checked = value;
            }
        }

        /// <summary>
        /// Border switch for the start/end date cell, read only while that cell is built.
        /// </summary>
        private bool _AddBorderAroundStartEndDates = true;
        public bool AddBorderAroundStartEndDates
        {
            get
            {
                return _AddBorderAroundStartEndDates;
            }
            set
            {
                _AddBorderAroundStartEndDates = value;
            }
        }

        /// <summary>
        /// Border switch for the repeat cell, read only while that cell is built.
        /// </summary>
        private bool _AddBorderAroundRepeatCell = true;
        public bool AddBorderAroundRepeatCell
        {
            get
            {
                return _AddBorderAroundRepeatCell;
            }
            set
            {
                _AddBorderAroundRepeatCell = value;
            }
        }

        /// <summary>
        /// When false, RenderBeginTag skips the time row, slider strip, hidden inputs, internal
        /// repeat row and the slider client registration.
        /// </summary>
        private bool _EnableFirstCell = true;
        public bool EnableFirstCell
        {
            get
            {
                return _EnableFirstCell;
            }
            set
            {
                _EnableFirstCell = value;
            }
        }

        /// <summary>
        /// Repeat pattern cell switch; when off, the current selections are sent to the client as
        /// arrays instead of rendered checkboxes.
        /// </summary>
        private bool _EnableRepeatCell = true;
        public bool EnableRepeatCell
        {
            get
            {
                return _EnableRepeatCell;
            }
            set
            {
                _EnableRepeatCell = value;
            }
        }
        /// <summary>
        /// Start and end date cell switch; when on, OnLoad adds the date pickers to Controls and
        /// RenderBeginTag lays them out.
        /// </summary>
        private bool _EnableStartEndCell = true;
        public bool EnableStartEndCell
        {
            get
            {
                return _EnableStartEndCell;
            }
            set
            {
                _EnableStartEndCell = value;
            }
        }

        /// <summary>
        /// Stacks the cells vertically: each enabled cell goes into its own row of one inner table
        /// wrapped in a single cell, and in the date cell each label shares a row with its picker.
        /// </summary>
        public bool EnableVerticalCellPositioning
        {
            get
            {
                return _EnableVerticalCellPositioning;
            }
            set
            {
                _EnableVerticalCellPositioning = value;
            }
        }

        /// <summary>
        /// Selects which pickers are built: UserLogon and ComputerStartup show a label with no end
        /// or duration, ScheduledTime a start picker only, and MaintenanceWindow start, end and
        /// duration pickers plus the slider strip.
        /// </summary>
        private MaintenanceWindowType _WindowType = MaintenanceWindowType.MaintenanceWindow;
        public MaintenanceWindowType WindowType
        {
            get
            {
                return _WindowType;
            }
            set
            {
                _WindowType = value;
            }
        }

        /// <summary>
        /// Hidden from designers and IntelliSense; a consuming control sets it so this control
        /// follows its ReadOnly state and joins its client-side array.
        /// </summary>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public IMaintenanceWindowConsumer ParentControl
        {
            get
            {
                return _ParentControl;
            }
            set
            {
                _ParentControl = value;
            }
        }

        /// <summary>
        /// When true, OnLoad sets the client's setPageDirty flag, which every checkbox onclick
        /// handler tests before calling the page dirty control's setDirty.
        /// </summary>
        private bool _EnableSettingPageDirtyOnChange = true;
        [Bindable(true)]
        [Category("Brareza")]
        [DefaultValue("")]
        [Localizable(false)]
        [Description("Gets/Sets whether to mark the page dirty on change")]
        public bool EnableSettingPageDirtyOnChange
        {
            get { return _EnableSettingPageDirtyOnChange; }
            set { _EnableSettingPageDirtyOnChange = value; }
        }

        /// <summary>
        /// StandAlone renders a table whose single OuterRow holds the cells; SubControl renders a
        /// table row and adds each cell directly to Controls so it fits into a host's table.
        /// </summary>
        private MaintenanceWindowModes _OperatingMode = MaintenanceWindowModes.StandAlone;
        [Category("Brareza")]
        [Description("The operating mode of the control")]
        public MaintenanceWindowModes OperatingMode
        {
            get
            {
                return _OperatingMode;
            }
            set
            {
                _OperatingMode = value;
            }
        }
        #endregion

        #region Internal Objects
        /// <summary>
        /// Build-time switches and the child controls RenderBeginTag assembles; these tables, rows,
        /// inputs and pickers are created once per control instance.
        /// </summary>
        internal bool EnableDurationControl = true;
        internal bool EnableInnerSelectorRow = true;
        internal bool EnableEndTimeControl = true;
        /// <summary>
        /// Outer table and its single row used in StandAlone mode; the row is added to Controls at
        /// the end of RenderBeginTag.
        /// </summary>
        internal HtmlTable OuterTable = new HtmlTable();
        internal HtmlTableRow OuterRow = new HtmlTableRow();
        private HtmlTableCell MainFirstCell = new HtmlTableCell();
        private HtmlTableCell MainRepeatCell = new HtmlTableCell();
        private HtmlTableCell MainStartEndCell = new HtmlTableCell();
        /// <summary>
        /// Repeat type dropdown, kept as a field so it can be registered with the client after the
        /// repeat cell is built.
        /// </summary>
        private HtmlSelect RepeatSelect = new HtmlSelect();
        /// <summary>
        /// Checkbox tables for months, weeks, weekdays and dates; each is shown or hidden by the
        /// client when the repeat type changes.
        /// </summary>
        private HtmlTable MonthsTable = new HtmlTable();
        private HtmlTableRow MonthsRow1 = new HtmlTableRow();
        private HtmlTableRow MonthsRow2 = new HtmlTableRow();
        private HtmlTable WeeksTable = new HtmlTable();
        private HtmlTableRow WeeksRow = new HtmlTableRow();
        private HtmlTable DaysTable = new HtmlTable();
        private HtmlTableRow DaysRow = new HtmlTableRow();
        private HtmlTable DaysNumericTable = new HtmlTable();
        /// <summary>
        /// Hidden inputs holding start hour, end hour, start minute and end minute; the hour and
        /// minute getters fall back to their posted text, and the client slider script writes them.
        /// </summary>
        private HtmlInputHidden Slider1Hidden = new HtmlInputHidden();
        private HtmlInputHidden Slider2Hidden = new HtmlInputHidden();
        private HtmlInputHidden Slider1mHidden = new HtmlInputHidden();
        private HtmlInputHidden Slider2mHidden = new HtmlInputHidden();
        /// <summary>
        /// Date pickers for the start and end dates, added to the tree in OnLoad and placed in the
        /// start/end cell during rendering.
        /// </summary>
        private DateTimeControl StartDateControl = new DateTimeControl();
        private DateTimeControl EndDateControl = new DateTimeControl();
        /// <summary>
        /// Hour box strip built by InnerSelectorRow; its id lets client script find the 24 hour
        /// cells.
        /// </summary>
        private HtmlTable BoxTable = new HtmlTable();
        private HtmlTableRow BoxRow = new HtmlTableRow();
        /// <summary>
        /// Slider handle images placed over the hour strip and registered as slider1 and slider2
        /// for MaintenanceWindow.
        /// </summary>
        private System.Web.UI.WebControls.Image Slider = new System.Web.UI.WebControls.Image();
        private System.Web.UI.WebControls.Image Slider2 = new System.Web.UI.WebControls.Image();
        /// <summary>
        /// Checkbox that turns the end date on or off; its checked state is the fallback value of
        /// EnableEndDate.
        /// </summary>
        private HtmlInputCheckBox EndDisable = new HtmlInputCheckBox();
        /// <summary>
        /// Resource lookups use this class's type, so every localized caption and client string
        /// comes from the resources tied to MaintenanceWindowControl.
        /// </summary>
        private ResourceManager rm = new ResourceManager(MethodBase.GetCurrentMethod().ReflectedType);
        #endregion

        #region Rendering

        /// <summary>
        /// Load event handling.  Adds controls that need posted back data.
        /// </summary>
        /// <param name="e">Event args</param>
        protected override void OnLoad(EventArgs e)
        {
            // Runs inside a profiling scope named after the runtime type and OnLoad, disposed when
            // the block ends.
            using (CodeProfiler.StartProfiling(this.GetType().FullName, "OnLoad"))
            {
                //Add controls that need posted data
                if (EnableStartEndCell)
                {
                    Controls.Add(StartDateControl);
                    Controls.Add(EndDateControl);
                }
                // Ids are set whether or not the pickers were added, so their client names and
                // posted field names stay fixed from one request to the next.
                EndDateControl.ID = "DateTime2";
                StartDateControl.ID = "DateTime1";
                if (EnableSettingPageDirtyOnChange)
                {
                    // Tells the client object to mark the page dirty on changes; every
                    // dirty-marking handler written later checks this flag.
                    ScriptManager.ClientObjects.ModifyClientObject("setPageDirty", "true");
                }
                base.OnLoad(e);
            }
        }


        /// <summary>
        /// PreRender event handling.  Sets the selected dates and the outer table style.
        /// </summary>
        /// <param name="e">Event args</param>
        protected override void OnPreRender(EventArgs e)
        {
            // Copies the date properties into the pickers just before rendering, after postback
            // data and events have been handled.
            StartDateControl.SelectedDate = StartDate;
            EndDateControl.SelectedDate = EndDate;
            // Outer table styling; the width string is taken from the control's Width unit.
            OuterTable.Style.Add(HtmlTextWriterStyle.BorderCollapse, "collapse");
            OuterTable.Style.Add(HtmlTextWriterStyle.Margin, "0px");
            OuterTable.Style.Add(HtmlTextWriterStyle.Width, Width.ToString());

            base.OnPreRender(e);
        }
        /// <summary>
        /// SubControl renders a tr so the cells added directly to Controls sit inside a host's
        /// table; StandAlone renders a table around OuterRow.
        /// </summary>
        protected override HtmlTextWriterTag TagKey
        {
            get
            {
                if (OperatingMode == MaintenanceWindowModes.SubControl)
                {
                    return HtmlTextWriterTag.Tr;
                }
                else
                {
                    return HtmlTextWriterTag.Table;
                }
            }
        }

        /// <summary>
        /// Built on first read and cached. The initial time is parsed from
        /// StartHour:StartMinute:00, so 9 and 5 give "9:5:00", which DateTime.Parse reads as 09:05
        /// today.
        /// </summary>
        protected Control StartTimeControl
        {
            get
            {
                if (_StartTimeControl == null)
                {
                    Control c;
                    switch (WindowType)
                    {
                        // Label-only start captions from resources; EndTimeControl and
                        // DurationControl return empty literals for these two types.
                        case Brareza.WebControls.MaintenanceWindowType.UserLogon:
                            {
                                c = new Brareza.WebControls.Secure.LabelControl();
                                ((Brareza.WebControls.Secure.LabelControl)c).Text = rm.GetString("userLogon");
                                break;
                            }
                        case Brareza.WebControls.MaintenanceWindowType.ComputerStartup:
                            {
                                c = new Brareza.WebControls.Secure.LabelControl();
                                ((Brareza.WebControls.Secure.LabelControl)c).Text = rm.GetString("computerStartup");
                                break;
                            }
                        // ScheduledTime and MaintenanceWindow build the same picker with id
                        // StartTimeControl, showing time only with hour 24 allowed; it is disabled
                        // when ReadOnly is true at the moment of creation.
                        case Brareza.WebControls.MaintenanceWindowType.ScheduledTime:
                            {
                                c = new DateTimeControl();
                                ((DateTimeControl)c).CssClassTimeSelector = "TimeSelector";
                                ((DateTimeControl)c).ShowDateSelector = false;
                                ((DateTimeControl)c).ShowTimeSelectorLabel = false;
                                ((DateTimeControl)c).Enable24thHour = true;
                                ((DateTimeControl)c).ID = "StartTimeControl";
                                ((DateTimeControl)c).SelectedDate = System.DateTime.Parse(StartHour.ToString() + ":" + StartMinute.ToString() + ":00");
                                if (ReadOnly)
                                {
                                    ((DateTimeControl)c).Enabled = false;
                                }
                                break;
                            }
                        case Brareza.WebControls.MaintenanceWindowType.MaintenanceWindow:
                            {
                                c = new DateTimeControl();
                                ((DateTimeControl)c).CssClassTimeSelector = "TimeSelector";
                                ((DateTimeControl)c).ShowDateSelector = false;
                                ((DateTimeControl)c).ShowTimeSelectorLabel = false;
                                ((DateTimeControl)c).Enable24thHour = true;
                                ((DateTimeControl)c).ID = "StartTimeControl";
                                ((DateTimeControl)c).SelectedDate = System.DateTime.Parse(StartHour.ToString() + ":" + StartMinute.ToString() + ":00");
                                if (ReadOnly)
                                {
                                    ((DateTimeControl)c).Enabled = false;
                                }
                                break;
                            }
                        // Any other window type puts an empty literal in the start slot.
                        default:
                            {
                                c = new LiteralControl(string.Empty);
                                break;
                            }
                    }
                    _StartTimeControl = c;
                }
                return _StartTimeControl;
            }
        }

        /// <summary>
        /// Cached like StartTimeControl; only MaintenanceWindow gets a time picker, while
        /// ScheduledTime falls into the empty default.
        /// </summary>
        protected Control EndTimeControl
        {
            get
            {
                if (_EndTimeControl == null)
                {
                    Control c;
                    switch (WindowType)
                    {
                        case Brareza.WebControls.MaintenanceWindowType.UserLogon:
                            {
                                c = new LiteralControl(string.Empty);
                                break;
                            }
                        case Brareza.WebControls.MaintenanceWindowType.ComputerStartup:
                            {
                                c = new LiteralControl(string.Empty);
                                break;
                            }
                        // The end time is parsed from EndHour:EndMinute:00; with the constructor
                        // defaults EndHour reads 0, so the picker starts at 0:00.
                        case Brareza.WebControls.MaintenanceWindowType.MaintenanceWindow:
                            {
                                c = new DateTimeControl();
                                ((DateTimeControl)c).CssClassTimeSelector = "TimeSelector";
                                ((DateTimeControl)c).ShowDateSelector = false;
                                ((DateTimeControl)c).ShowTimeSelectorLabel = false;
                                ((DateTimeControl)c).Enable24thHour = true;
                                ((DateTimeControl)c).ID = "EndTimeControl";
                                ((DateTimeControl)c).SelectedDate = System.DateTime.Parse(EndHour.ToString() + ":" + EndMinute.ToString() + ":00");
                                if (ReadOnly)
                                {
                                    ((DateTimeControl)c).Enabled = false;
                                }
                                break;
                            }
                        default:
                            {
                                c = new LiteralControl(string.Empty);
                                break;
                            }
                    }
                    _EndTimeControl = c;
                }
                return _EndTimeControl;
            }
        }

        /// <summary>
        /// Cached like the other pickers but switching on the backing field; only MaintenanceWindow
        /// gets a picker, and it starts at today's midnight, showing a zero length.
        /// </summary>
        protected Control DurationControl
        {
            get
            {
                if (_DurationControl == null)
                {
                    Control c;
                    switch (_WindowType)
                    {
                        case Brareza.WebControls.MaintenanceWindowType.UserLogon:
                            {
                                c = new LiteralControl(string.Empty);
                                break;
                            }
                        case Brareza.WebControls.MaintenanceWindowType.ComputerStartup:
                            {
                                c = new LiteralControl(string.Empty);
                                break;
                            }
                        case Brareza.WebControls.MaintenanceWindowType.MaintenanceWindow:
                            {
                                c = new DateTimeControl();
                                ((DateTimeControl)c).CssClassTimeSelector = "TimeSelector";
                                ((DateTimeControl)c).ShowDateSelector = false;
                                ((DateTimeControl)c).ShowTimeSelectorLabel = false;
                                ((DateTimeControl)c).Enable24thHour = true;
                                ((DateTimeControl)c).ID = "DurationControl";
                                ((DateTimeControl)c).SelectedDate = System.DateTime.Today;
                                if (ReadOnly)
                                {
                                    ((DateTimeControl)c).Enabled = false;
                                }
                                break;
                            }
                        default:
                            {
                                c = new LiteralControl(string.Empty);
                                break;
                            }
                    }
                    _DurationControl = c;
                }
                return _DurationControl;
            }
        }

        /// <summary>
        /// Builds the hour scale for MaintenanceWindow: a 25-cell number row, a 26-cell box row and
        /// a slider row holding both handle images; other types get an empty row. BoxTable and
        /// BoxRow are instance fields, and RenderBeginTag reads this property once per render.
        /// </summary>
        protected virtual HtmlTableRow InnerSelectorRow
        {
            get
            {
                if (WindowType == MaintenanceWindowType.MaintenanceWindow)
                {
                    HtmlTableRow row = new HtmlTableRow();
                    row.Style.Add(HtmlTextWriterStyle.Position, "relative");
                    HtmlTableCell cell = new HtmlTableCell();
                    cell.Style.Add(HtmlTextWriterStyle.Position, "relative");
                    HtmlTable NumberTable = new HtmlTable();
                    NumberTable.Style.Add(HtmlTextWriterStyle.Width, "100%");
                    NumberTable.Style.Add(HtmlTextWriterStyle.BorderCollapse, "collapse");
                    HtmlTableRow NumberRow = new HtmlTableRow();
                    NumberRow.Attributes.Add("class", "NumberRow");
                    int i;
                    // Labels 0 through 24, each 4% wide, with hours 8 to 17 in bold.
                    for (i = 0; i < 25; i++)
                    {
                        NumberRow.Cells.Add(new HtmlTableCell());
                        NumberRow.Cells[i].Style.Add(HtmlTextWriterStyle.TextAlign, "center");
                        NumberRow.Cells[i].Style.Add(HtmlTextWriterStyle.BorderWidth, "0px");
                        NumberRow.Cells[i].Style.Add(HtmlTextWriterStyle.BorderStyle, "solid");
                        NumberRow.Cells[i].Style.Add(HtmlTextWriterStyle.BorderColor, "white");
                        NumberRow.Cells[i].Style.Add(HtmlTextWriterStyle.Padding, "0px 1px");
                        NumberRow.Cells[i].Style.Add(HtmlTextWriterStyle.FontSize, "11px");
                        if (i >= 8 && i <= 17)
                        {
                            NumberRow.Cells[i].Style.Add(HtmlTextWriterStyle.FontWeight, "bold");
                        }
                        if (i == 0)
                        {
                            NumberRow.Cells[i].InnerText = "0";
                        }
                        else
                        {
                            NumberRow.Cells[i].InnerText = i.ToString();
                        }
                        NumberRow.Cells[i].Style.Add(HtmlTextWriterStyle.Width, "4%");
                    }
                    NumberTable.Rows.Add(NumberRow);

                    BoxTable.Style.Add(HtmlTextWriterStyle.BorderCollapse, "collapse");
                    BoxTable.Style.Add(HtmlTextWriterStyle.Width, "100%");
                    BoxTable.Style.Add(HtmlTextWriterStyle.MarginTop, "2px");
                    // Client script locates the box strip by this id, which the ClientID suffix
                    // keeps unique per control on the page.
                    BoxTable.Attributes.Add("id", "BoxTable~" + this.ClientID);
                    int counter;
                    // 24 hour boxes plus a 2% borderless spacer at each end, so 24 × 4% + 2 × 2% =
                    // 100%. Cell 0 gets id offsetCell0~ClientID and each later cell HourN~ClientID
                    // with N = counter − 1, so the boxes are Hour0 to Hour23 and the trailing
                    // spacer is Hour24.
                    for (counter = 0; counter < (24 + 2); counter++)
                    {
                        BoxRow.Cells.Add(new HtmlTableCell());
                        BoxRow.Cells[counter].Style.Add(HtmlTextWriterStyle.BorderColor, "darkgray");
                        BoxRow.Cells[counter].Style.Add(HtmlTextWriterStyle.BorderStyle, "solid");
                        BoxRow.Cells[counter].Style.Add(HtmlTextWriterStyle.BorderWidth, "1px");
                        BoxRow.Cells[counter].Style.Add(HtmlTextWriterStyle.Height, "15px");
                        BoxRow.Cells[counter].Style.Add(HtmlTextWriterStyle.Padding, "0px");
                        BoxRow.Cells[counter].Style.Add(HtmlTextWriterStyle.WhiteSpace, "nowrap");
                        if (counter != 0)
                        {
                            BoxRow.Cells[counter].Attributes.Add("id", "Hour" + (counter - 1) + "~" + this.ClientID);
                        }
                        if (counter == 0)
                        {
                            BoxRow.Cells[counter].Attributes.Add("id", "offsetCell0~" + this.ClientID);
                        }
                        if (counter == 0 || counter == (24 + 1))
                        {
                            BoxRow.Cells[counter].Style.Add(HtmlTextWriterStyle.Width, "2%");
                            BoxRow.Cells[counter].Style.Add(HtmlTextWriterStyle.BorderWidth, "0px");
                            BoxRow.Cells[counter].Style.Add(HtmlTextWriterStyle.BackgroundColor, "transparent");
                        }
                        else
                        {
                            BoxRow.Cells[counter].Style.Add(HtmlTextWriterStyle.Width, "4%");
                        }
                    }
                    BoxRow.Attributes.Add("class", "BoxRow");

                    BoxTable.Rows.Add(BoxRow);
                    HtmlTable SliderTable = new HtmlTable();
                    SliderTable.Style.Add(HtmlTextWriterStyle.Width, "100%");
                    SliderTable.Style.Add(HtmlTextWriterStyle.BorderCollapse, "collapse");
                    SliderTable.Style.Add(HtmlTextWriterStyle.Position, "relative");
                    HtmlTableRow SliderRow = new HtmlTableRow();
                    SliderRow.Attributes.Add("class", "SliderRow");
                    SliderRow.Style.Add(HtmlTextWriterStyle.Position, "relative");
                    HtmlTableCell SliderCell = new HtmlTableCell();
                    SliderCell.Style.Add(HtmlTextWriterStyle.Position, "relative");
                    SliderCell.Style.Add(HtmlTextWriterStyle.BorderWidth, "0px");
                    SliderCell.Style.Add(HtmlTextWriterStyle.Padding, "0px 1px");
                    SliderCell.Style.Add(HtmlTextWriterStyle.FontSize, "11px");
                    SliderCell.Style.Add(HtmlTextWriterStyle.TextAlign, "left");
                    HtmlTableCell referTargetCell = new HtmlTableCell();
                    referTargetCell.Style.Add(HtmlTextWriterStyle.Width, "2%");
                    Slider.ID = "slider1";
                    // Handle images come from embedded resources looked up under the
                    // DurationSelectorControl name.
                    Slider.ImageUrl = ResourceDealer.GetResourceLink("SliderStart.gif", "DurationSelectorControl");
                    Slider.Style.Add(HtmlTextWriterStyle.Position, "relative");
                    Slider.Style.Add(HtmlTextWriterStyle.Display, "inline");
                    // Cancels the browser's native image drag when the handle is pressed.
                    Slider.Attributes.Add("ondragstart", "window.event.returnValue = false");
                    Slider2.ID = "slider2";
                    Slider2.ImageUrl = ResourceDealer.GetResourceLink("SliderEnd.gif", "DurationSelectorControl");
                    Slider2.Style.Add(HtmlTextWriterStyle.Position, "relative");
                    Slider2.Style.Add(HtmlTextWriterStyle.Display, "inline");
                    Slider2.Attributes.Add("ondragstart", "window.event.returnValue = false");
                    // Fixed ids keep the posted names of the hidden inputs stable across requests;
                    // the inputs themselves are placed in MainFirstCell by RenderBeginTag, not
                    // here.
                    Slider1Hidden.ID = "Slider1Hidden";
                    Slider1mHidden.ID = "Slider1mHidden";
                    Slider2Hidden.ID = "Slider2Hidden";
                    Slider2mHidden.ID = "Slider2mHidden";
                    SliderCell.Controls.Add(Slider);
                    SliderCell.Controls.Add(Slider2);
                    SliderRow.Cells.Add(SliderCell);
                    SliderTable.Rows.Add(SliderRow);
                    cell.Controls.Add(NumberTable);
                    cell.Controls.Add(BoxTable);
                    cell.Controls.Add(SliderTable);
                    row.Cells.Add(cell);
                    return row;
                }
                return new HtmlTableRow();
            }
        }

        /// <summary>
        /// Builds the whole child tree and the client registration just before the begin tag is
        /// written, so everything reflects the property values at render time. Cells go into
        /// OuterRow or Controls as they are built, OuterRow is added last in StandAlone mode, and
        /// the id carries a _dom suffix only around the base call.
        /// </summary>
        public override void RenderBeginTag(HtmlTextWriter writer)
        {
            Style.Add(HtmlTextWriterStyle.FontSize, "11px");
            Style.Add(HtmlTextWriterStyle.FontFamily, "Verdana, arial, Sans-serif");


            // Makes the outer element focusable; Enter (13) or Space (32) on the element with id
            // ClientID_dom calls selectRow, which matches the suffixed id given to the tag at the
            // end of this method.
            Attributes.Add("tabindex", "0");
            ScriptManager.ClientEvents.Add("document.getElementById('" + this.ClientID + "_dom')", "keypress", "if(getKeyCode(e) == 13 || getKeyCode(e) == 32) #thisObj.selectRow()");
            if (!string.IsNullOrEmpty(ClientSideOnChange))
            {
                ScriptManager.ClientObjects.ModifyClientObject("clientSideOnChange", ClientSideOnChange);
            }

            HtmlTable MWTable = new HtmlTable();

            //Odd positioning to allow for vertical cell placement but vertical cell needs to be wrapped by <table></table>
            HtmlTableCell verticalCell;
            // In vertical mode a single cell holding MWTable is placed first, and each enabled
            // section later becomes its own row of MWTable; otherwise the sections sit side by
            // side.
            if (EnableVerticalCellPositioning)
            {
                verticalCell = new HtmlTableCell();
                verticalCell.Controls.Add(MWTable);
                if (OperatingMode == MaintenanceWindowModes.SubControl)
                {
                    Controls.Add(verticalCell);
                }
                else
                {
                    OuterRow.Cells.Add(verticalCell);
                }
            }

            if (EnableFirstCell)
            {
                // Hidden inputs are added only for types that use them: start hour and minute for
                // MaintenanceWindow and ScheduledTime, end hour and minute for MaintenanceWindow
                // alone.
                if (WindowType == MaintenanceWindowType.MaintenanceWindow || WindowType == MaintenanceWindowType.ScheduledTime)
                {
                    MainFirstCell.Controls.Add(Slider1Hidden);
                    MainFirstCell.Controls.Add(Slider1mHidden);
                }
                if (WindowType == MaintenanceWindowType.MaintenanceWindow)
                {
                    MainFirstCell.Controls.Add(Slider2Hidden);
                    MainFirstCell.Controls.Add(Slider2mHidden);
                }

                HtmlTable FirstCellTable = new HtmlTable();
                FirstCellTable.Style.Add(HtmlTextWriterStyle.Position, "relative");
                FirstCellTable.Style.Add(HtmlTextWriterStyle.Width, "100%");
                HtmlTableRow row = new HtmlTableRow();
                HtmlTableCell cell = new HtmlTableCell();
                cell.Style.Add(HtmlTextWriterStyle.PaddingTop,"5px");
                HtmlTable innerTable = new HtmlTable();
                innerTable.Style.Add(HtmlTextWriterStyle.Width, "100%");
                HtmlTableRow innerRow = new HtmlTableRow();
                HtmlTableCell innerCell = new HtmlTableCell();
                // ScheduledTime has no end or duration cells, so its start cell gets a fixed 40%
                // width.
                if (WindowType == MaintenanceWindowType.ScheduledTime)
                {
                    innerCell.Style.Add(HtmlTextWriterStyle.Width, "40%");
                }

                HtmlTable StartEndTable = new HtmlTable();
                HtmlTableRow StartEndRow = new HtmlTableRow();
                HtmlTableCell StartCell = new HtmlTableCell();
                Secure.LabelControl StartLabel = new Secure.LabelControl();
                StartLabel.Text = rm.GetString("Start") + ": ";
                StartLabel.Style.Add(HtmlTextWriterStyle.WhiteSpace, "nowrap");
                StartLabel.Style.Add(HtmlTextWriterStyle.Color, "green");
                StartLabel.Style.Add(HtmlTextWriterStyle.FontWeight, "bold");
                StartCell.Controls.Add(StartLabel);
                HtmlTableCell WidthCell = new HtmlTableCell();
                WidthCell.Style.Add(HtmlTextWriterStyle.WhiteSpace, "nowrap");
                // Reading StartTimeControl here creates and caches it from WindowType, StartHour,
                // StartMinute and ReadOnly as they stand now.
                WidthCell.Controls.Add(StartTimeControl);
                StartEndRow.Cells.Add(StartCell);
                StartEndRow.Cells.Add(WidthCell);
                StartEndTable.Rows.Add(StartEndRow);
                innerCell.Controls.Add(StartEndTable);
                innerRow.Cells.Add(innerCell);
                // The end and duration cells follow internal flags set in the constructor; for
                // window types without those pickers they hold the label and an empty literal.
                if (EnableEndTimeControl)
                {
                    HtmlTableCell innerMiddleCell = new HtmlTableCell();
                    innerMiddleCell.Style.Add(HtmlTextWriterStyle.PaddingRight, "4px");
                    innerMiddleCell.Style.Add(HtmlTextWriterStyle.PaddingLeft, "5px");
                    Secure.LabelControl EndLabel = new Secure.LabelControl();
                    EndLabel.Text = rm.GetString("End") + ": ";
                    EndLabel.Style.Add(HtmlTextWriterStyle.WhiteSpace, "nowrap");
                    EndLabel.Style.Add(HtmlTextWriterStyle.Color, "#660000");
                    EndLabel.Style.Add(HtmlTextWriterStyle.FontWeight, "bold");
                    innerMiddleCell.Controls.Add(EndLabel);
                    HtmlTableCell innerMiddleCell2 = new HtmlTableCell();
                    innerMiddleCell2.Style.Add(HtmlTextWriterStyle.WhiteSpace, "nowrap");
                    innerMiddleCell2.Controls.Add(EndTimeControl);
                    innerRow.Cells.Add(innerMiddleCell);
                    innerRow.Cells.Add(innerMiddleCell2);
                }
                if (EnableDurationControl)
                {
                    HtmlTableCell innerMiddleCell3 = new HtmlTableCell();
                    innerMiddleCell3.Style.Add(HtmlTextWriterStyle.PaddingRight, "4px");
                    innerMiddleCell3.Style.Add(HtmlTextWriterStyle.PaddingLeft, "5px");
                    Secure.LabelControl DurationLabel = new Secure.LabelControl();
                    DurationLabel.Style.Add(HtmlTextWriterStyle.WhiteSpace, "nowrap");
                    DurationLabel.Text = rm.GetString("Duration") + ": ";
                    DurationLabel.Style.Add(HtmlTextWriterStyle.Color, "steelblue");
                    DurationLabel.Style.Add(HtmlTextWriterStyle.FontWeight, "bold");
                    innerMiddleCell3.Controls.Add(DurationLabel);
                    HtmlTableCell innerMiddleCell4 = new HtmlTableCell();
                    innerMiddleCell4.Style.Add(HtmlTextWriterStyle.WhiteSpace, "nowrap");
                    innerMiddleCell4.Controls.Add(DurationControl);
                    innerRow.Cells.Add(innerMiddleCell3);
                    innerRow.Cells.Add(innerMiddleCell4);
                }
                // Spacer taking the remaining width; with EnableTopLineRepeatText it also holds
                // the clickable repeat summary label.
                HtmlTableCell innerSpace = new HtmlTableCell();
                innerSpace.Style.Add(HtmlTextWriterStyle.Width, "100%");
                if (EnableTopLineRepeatText)
                {
                    innerSpace.Style.Add(HtmlTextWriterStyle.VerticalAlign, "top");
                    innerSpace.Style.Add(HtmlTextWriterStyle.TextAlign, "center");
                    Secure.LabelControl RepeatLabel = new Secure.LabelControl();
                    RepeatLabel.ID = "repeatOptionsLinkLabel";
                    RepeatLabel.Attributes.Add("tabindex", "0");
                    // Registered under the client name repeatSpan; a script queued near the end of
                    // this method fills its innerHTML with the generated repeat text.
                    this.ScriptManager.ClientObjects.AddControl("repeatSpan", RepeatLabel, ScriptManager.ClientObject.ServerControlType.HtmlElement);
                    RepeatLabel.Style.Add(HtmlTextWriterStyle.Color, "blue");
                    RepeatLabel.Attributes.Add("onmouseover", "this.style.textDecoration = 'underline';");
                    RepeatLabel.Attributes.Add("onmouseout", "this.style.textDecoration = 'none';");
                    RepeatLabel.Style.Add(HtmlTextWriterStyle.Cursor, "pointer");
                    if (!string.IsNullOrEmpty(ClientSideOnInlineRepeatTextClick))
                    {
                        this.ScriptManager.ClientEvents.Add(RepeatLabel, "click", ClientSideOnInlineRepeatTextClick + "()");
                        // Inline keypress handler calls the configured function on Space or Enter
                        // and catches any script error it raises.
                        RepeatLabel.Attributes.Add("onkeypress", "try { if ((getKeyCode(event) == 32) || (getKeyCode(event) == 13))" + ClientSideOnInlineRepeatTextClick + "(); } catch(e){}");
                    }
                    innerSpace.Controls.Add(RepeatLabel);
                }
                innerRow.Cells.Add(innerSpace);
                innerTable.Rows.Add(innerRow);
                cell.Controls.Add(innerTable);
                row.Cells.Add(cell);
                FirstCellTable.Rows.Add(row);
                // The slider strip is only added when the internal flag allows it;
                // InnerSelectorRow itself returns an empty row for non-MaintenanceWindow types.
                if (EnableInnerSelectorRow)
                {
                    FirstCellTable.Rows.Add(InnerSelectorRow);
                }

                // Internal repeat row: a caption, a number box limited to two characters, an
                // hours/minutes selector, and the inline repeat label when EnableInlineRepeatText
                // is on.
                if (EnableInternalRepeat)
                {
                    HtmlTableRow FirstCellInnerRow = new HtmlTableRow();
                    HtmlTableCell FirstCellInnerCell = new HtmlTableCell();
                    HtmlTable FirstCellInnerTable = new HtmlTable();
                    FirstCellInnerTable.Style.Add(HtmlTextWriterStyle.Width, "100%");
                    FirstCellInnerTable.Style.Add(HtmlTextWriterStyle.Margin, "0px 5px");
                    HtmlTableRow FirstCellInternalRepeatRow = new HtmlTableRow();
                    HtmlTableCell FirstCellSelectorCell = new HtmlTableCell();
                    FirstCellSelectorCell.Style.Add(HtmlTextWriterStyle.Width, "40%");
                    HtmlGenericControl FirstCellRunningDuringText = new HtmlGenericControl("div");
                    if (string.IsNullOrEmpty(InternalRepeatText))
                    {
                        FirstCellRunningDuringText.InnerText = rm.GetString("duringText");
                    }
                    else
                    {
                        FirstCellRunningDuringText.InnerText = InternalRepeatText;
                    }
                    FirstCellRunningDuringText.Style.Add(HtmlTextWriterStyle.MarginBottom, "3px");

                    FirstCellSelectorCell.Controls.Add(FirstCellRunningDuringText);

                    HtmlInputText RepeatBox = new HtmlInputText();
                    RepeatBox.ID = "repeatBox";
                    // The box is exposed to the client as repeatBox; change marks the page dirty,
                    // blur runs checkNumberBox('box'), and keypresses go to keyPress on the client
                    // object named by ClientID, whose return value decides whether the key is
                    // kept.
                    this.ScriptManager.ClientObjects.AddControl("repeatBox", RepeatBox, ScriptManager.ClientObject.ServerControlType.HtmlElement);
                    this.ScriptManager.ClientEvents.Add(RepeatBox, "change", "#thisObj.markThePageDirty()");
                    this.ScriptManager.ClientEvents.Add(RepeatBox, "blur", "#thisObj.checkNumberBox('box')");
                    RepeatBox.Attributes.Add("onkeypress", "return " + this.ClientID + ".keyPress(event);");
                    if (ReadOnly)
                    {
                        RepeatBox.Disabled = true;
                    }
                    RepeatBox.Style.Add(HtmlTextWriterStyle.FontSize, "11px");
                    RepeatBox.Style.Add(HtmlTextWriterStyle.Width, "30px");
                    RepeatBox.Style.Add(HtmlTextWriterStyle.MarginRight, "5px");
                    RepeatBox.Style.Add(HtmlTextWriterStyle.Padding, "2px");
                    RepeatBox.Style.Add(HtmlTextWriterStyle.TextAlign, "right");
                    RepeatBox.Style.Add(HtmlTextWriterStyle.BorderWidth, "1px");
                    RepeatBox.Style.Add(HtmlTextWriterStyle.BorderStyle, "solid");
                    RepeatBox.Style.Add(HtmlTextWriterStyle.BorderColor, "#808080");

                    // Two characters cap the typed interval at 99 units of the selected word.
                    RepeatBox.Attributes.Add("maxLength", "2");
                    FirstCellSelectorCell.Controls.Add(RepeatBox);

                    HtmlSelect WordSelect = new HtmlSelect();
                    WordSelect.ID = "wordSelect";
                    // Changing the word runs checkNumberBox('select') before marking the page
                    // dirty, so the number is checked against the new unit.
                    this.ScriptManager.ClientEvents.Add(WordSelect, "change", "#thisObj.checkNumberBox('select'); #thisObj.markThePageDirty()");
                    this.ScriptManager.ClientObjects.AddControl("internalRepeatSelect", WordSelect, ScriptManager.ClientObject.ServerControlType.HtmlElement);

                    if (ReadOnly)
                    {
                        WordSelect.Disabled = true;
                    }
                    WordSelect.Style.Add(HtmlTextWriterStyle.FontSize, "11px");
                    WordSelect.Style.Add("border", "1px solid #808080");
                    ListItem li1 = new ListItem();
                    li1.Text = rm.GetString("hours");
                    li1.Value = "hours";
                    WordSelect.Items.Add(li1);
                    ListItem li2 = new ListItem();
                    li2.Text = rm.GetString("minutes");
                    li2.Value = "minutes";
                    WordSelect.Items.Add(li2);
                    // Whole hours are shown in hours: 180 minutes gives "3" with hours selected,
                    // while 45 gives "45" with minutes selected; only one item is marked selected.
                    if (InternalRepeatMinutes % 60 == 0)
                    {
                        li1.Selected = true;
                        RepeatBox.Value = (InternalRepeatMinutes / 60).ToString();
                    }
                    else
                    {
                        li2.Selected = true;
                        RepeatBox.Value = InternalRepeatMinutes.ToString();
                    }
                    FirstCellSelectorCell.Controls.Add(WordSelect);
                    FirstCellInternalRepeatRow.Cells.Add(FirstCellSelectorCell);
                    if (EnableInlineRepeatText)
                    {
                        HtmlTableCell InternalRepeatLabelCell = new HtmlTableCell();
                        InternalRepeatLabelCell.Style.Add(HtmlTextWriterStyle.VerticalAlign, "top");
                        InternalRepeatLabelCell.Style.Add(HtmlTextWriterStyle.TextAlign, "center");
                        Secure.LabelControl RepeatLabel = new Secure.LabelControl();
                        // Uses id linkLabel but registers under the same client name, repeatSpan,
                        // as the top-line label.
                        RepeatLabel.ID = "linkLabel";
                        RepeatLabel.Attributes.Add("tabindex", "0");
                        this.ScriptManager.ClientObjects.AddControl("repeatSpan", RepeatLabel, ScriptManager.ClientObject.ServerControlType.HtmlElement);
                        RepeatLabel.Style.Add(HtmlTextWriterStyle.Color, "blue");
                        RepeatLabel.Attributes.Add("onmouseover", "this.style.textDecoration = 'underline';");
                        RepeatLabel.Attributes.Add("onmouseout", "this.style.textDecoration = 'none';");
                        RepeatLabel.Style.Add(HtmlTextWriterStyle.Cursor, "pointer");
                        if (!string.IsNullOrEmpty(ClientSideOnInlineRepeatTextClick))
                        {
                            this.ScriptManager.ClientEvents.Add(RepeatLabel, "click", ClientSideOnInlineRepeatTextClick + "()");
                            RepeatLabel.Attributes.Add("onkeypress", "try { if ((getKeyCode(event) == 32) || (getKeyCode(event) == 13))" + ClientSideOnInlineRepeatTextClick + "(); } catch(e){}");
                        }
                        InternalRepeatLabelCell.Controls.Add(RepeatLabel);
                        FirstCellInternalRepeatRow.Cells.Add(InternalRepeatLabelCell);
                    }
                    FirstCellInnerTable.Rows.Add(FirstCellInternalRepeatRow);
                    FirstCellInnerCell.Controls.Add(FirstCellInnerTable);
                    FirstCellInnerRow.Cells.Add(FirstCellInnerCell);
                    FirstCellTable.Rows.Add(FirstCellInnerRow);
                }

                MainFirstCell.Controls.Add(FirstCellTable);
                // The splitcell attribute is set on each main cell; the first cell takes 60% of
                // the width with a light border.
                MainFirstCell.Attributes.Add("splitcell", "true");
                MainFirstCell.Style.Add(HtmlTextWriterStyle.VerticalAlign, "top");
                MainFirstCell.Style.Add("border", "1px solid #dedede");
                MainFirstCell.Style.Add(HtmlTextWriterStyle.Width, "60%");
                // Adds 10px right padding when the user agent contains msie after its first
                // character; a null user agent is treated as empty.
                if ((Page.Request.UserAgent ?? string.Empty).IndexOf("msie", StringComparison.CurrentCultureIgnoreCase) > 0)
                {
                    MainFirstCell.Style.Add(HtmlTextWriterStyle.PaddingRight, "10px");
                }
                MainFirstCell.ID = "MainFirstCell";

                // Vertical mode adds the cell as its own MWTable row; otherwise it goes straight
                // into Controls for SubControl or into OuterRow for StandAlone.
                if (EnableVerticalCellPositioning)
                {
                    HtmlTableRow MWRow = new HtmlTableRow();
                    MWRow.Cells.Add(MainFirstCell);
                    MWTable.Rows.Add(MWRow);
                }
                else
                {
                    if (OperatingMode == MaintenanceWindowModes.SubControl)
                    {
                        Controls.Add(MainFirstCell);
                    }
                    else
                    {
                        OuterRow.Cells.Add(MainFirstCell);
                    }
                }

            }
            // Repeat cell: a dropdown preselected from RepeatType and four checkbox tables, each
            // hidden unless the current type uses it; the client's changeRepeatBoxes runs when the
            // dropdown changes.
            if (EnableRepeatCell)
            {
                HtmlTable MainRepeatCellTable = new HtmlTable();
                MainRepeatCellTable.Style.Add(HtmlTextWriterStyle.Width, "100%");
                HtmlTableRow MainRepeatCellRow = new HtmlTableRow();
                HtmlTableCell MainRepeatCellCell = new HtmlTableCell();
                MainRepeatCellCell.Style.Add(HtmlTextWriterStyle.TextAlign, "center");
                MainRepeatCellCell.Style.Add(HtmlTextWriterStyle.Margin, "10px");
                // Literal attribute text placed inside every raw checkbox tag, so each box renders
                // disabled while read-only and plain otherwise.
                string RepeatCellTableDisabled;
                if (ReadOnly)
                {
                    RepeatCellTableDisabled = "disabled";
                }
                else
                {
                    RepeatCellTableDisabled = string.Empty;
                }
                HtmlTable RepeatTable = new HtmlTable();
                RepeatTable.Style.Add(HtmlTextWriterStyle.Margin, "auto");
                HtmlTableRow RepeatTableRow = new HtmlTableRow();
                HtmlTableCell RepeatTableCell = new HtmlTableCell();
                RepeatTableCell.Style.Add(HtmlTextWriterStyle.WhiteSpace, "nowrap");
                LiteralControl RepeatEveryLabel = new LiteralControl();
                RepeatEveryLabel.Text = rm.GetString("RepeatEvery") + ": ";
                RepeatTableCell.Controls.Add(RepeatEveryLabel);
                RepeatSelect.ID = "repeatSelect";
                RepeatSelect.Disabled = ReadOnly;
                RepeatSelect.Attributes.Add("SelectClass", "DurationSelectorRepeatSelect");
                RepeatSelect.Style.Add(HtmlTextWriterStyle.FontSize, "11px");
                this.ScriptManager.ClientEvents.Add(RepeatSelect, "change", "#thisObj.changeRepeatBoxes();");

                // Option values are the RepeatType member names and the texts come from resources;
                // an item is marked selected only when it matches RepeatType.
                ListItem li = new ListItem();
                li.Value = RepeatType.Once.ToString();
                li.Text = rm.GetString("NoRepeat");
                if (RepeatType == RepeatType.Once)
                {
                    li.Selected = true;
                }
                RepeatSelect.Items.Add(li);
                ListItem li1 = new ListItem();
                li1.Value = RepeatType.Daily.ToString();
                li1.Text = rm.GetString("Day");
                if (RepeatType == RepeatType.Daily)
                {
                    li1.Selected = true;
                }
                RepeatSelect.Items.Add(li1);
                ListItem li2 = new ListItem();
                li2.Value = RepeatType.Weekly.ToString();
                li2.Text = rm.GetString("Week");
                if (RepeatType == RepeatType.Weekly)
                {
                    li2.Selected = true;
                }
                RepeatSelect.Items.Add(li2);
                ListItem li3 = new ListItem();
                li3.Value = RepeatType.MonthlyByWeek.ToString();
                li3.Text = rm.GetString("Month");
                if (RepeatType == RepeatType.MonthlyByWeek)
                {
                    li3.Selected = true;
                }
                RepeatSelect.Items.Add(li3);
                ListItem li4 = new ListItem();
                li4.Value = RepeatType.MonthlyByDate.ToString();
                li4.Text = rm.GetString("monthByDate");
                if (RepeatType == RepeatType.MonthlyByDate)
                {
                    li4.Selected = true;
                }
                RepeatSelect.Items.Add(li4);
                ListItem li5 = new ListItem();
                li5.Value = RepeatType.YearlyByWeek.ToString();
                li5.Text = rm.GetString("Year");
                if (RepeatType == RepeatType.YearlyByWeek)
                {
                    li5.Selected = true;
                }
                RepeatSelect.Items.Add(li5);
                ListItem li6 = new ListItem();
                li6.Value = RepeatType.YearlyByDate.ToString();
                li6.Text = rm.GetString("yearByDate");
                if (RepeatType == RepeatType.YearlyByDate)
                {
                    li6.Selected = true;
                }
                RepeatSelect.Items.Add(li6);
                RepeatTableCell.Controls.Add(RepeatSelect);
                RepeatTableRow.Cells.Add(RepeatTableCell);
                RepeatTable.Rows.Add(RepeatTableRow);
                MainRepeatCellCell.Controls.Add(RepeatTable);

                MonthsTable.Style.Add(HtmlTextWriterStyle.Width, "100%");
                MonthsTable.Style.Add("border-top", "1px solid #dedede");
                // Months show only for the two yearly types.
                if (RepeatType != RepeatType.YearlyByWeek && RepeatType != RepeatType.YearlyByDate)
                {
                    MonthsTable.Style.Add(HtmlTextWriterStyle.Display, "none");
                }
                MonthsTable.Attributes.Add("id", "MonthsTable~" + this.ClientID);
                // The first row covers months 1 to 6 and the second 7 to 12, each cell 16.66%
                // wide; the switch maps the loop number to the Month member, and the box id is
                // ClientID_monthN with the same number.
                for (int i = 1; i < 7; i++)
                {
                    Month month = Month.January;
                    switch (i)
                    {
                        case 1: month = Month.January; break;
                        case 2: month = Month.February; break;
                        case 3: month = Month.March; break;
                        case 4: month = Month.April; break;
                        case 5: month = Month.May; break;
                        case 6: month = Month.June; break;
                    }
                    HtmlTableCell cell = new HtmlTableCell();
                    cell.Style.Add(HtmlTextWriterStyle.TextAlign, "center");
                    cell.Style.Add(HtmlTextWriterStyle.Width, "16.66%");
                    // Each checkbox is raw HTML whose onclick marks the page dirty only when the
                    // client object's setPageDirty flag is set and a page dirty control exists on
                    // the window.
                    LiteralControl l = new LiteralControl(
                            rm.GetString("Month" + i.ToString())
                            + "<br />"
                            + "<input onclick=\"if(" + this.ClientID + ".setPageDirty && window.awc_pageDirtyControl) window.awc_pageDirtyControl.setDirty();\" type='checkbox' "
                            + RepeatCellTableDisabled + " id=\"" + this.ClientID + "_month"
                            + i + "\" "
                            + (SelectedMonths.Contains(month) ? "checked" : "")
                            + " />");
                    cell.Controls.Add(l);
                    MonthsRow1.Cells.Add(cell);
                }
                MonthsTable.Rows.Add(MonthsRow1);
                for (int i = 7; i < 13; i++)
                {
                    Month month = Month.July;
                    switch (i)
                    {
                        case 7: month = Month.July; break;
                        case 8: month = Month.August; break;
                        case 9: month = Month.September; break;
                        case 10: month = Month.October; break;
                        case 11: month = Month.November; break;
                        case 12: month = Month.December; break;
                    }
                    HtmlTableCell cell = new HtmlTableCell();
                    cell.Style.Add(HtmlTextWriterStyle.TextAlign, "center");
                    cell.Style.Add(HtmlTextWriterStyle.Width, "16.66%");
                    LiteralControl l = new LiteralControl(
                          rm.GetString("Month" + i.ToString())
                          + "<br />"
                          + "<input onclick=\"if(" + this.ClientID + ".setPageDirty && window.awc_pageDirtyControl) window.awc_pageDirtyControl.setDirty();\" type='checkbox' "
                          + RepeatCellTableDisabled + " id=\"" + this.ClientID + "_month"
                          + i + "\" "
                          + (SelectedMonths.Contains(month) ? "checked" : "")
                          + " />");
                    cell.Controls.Add(l);
                    MonthsRow2.Cells.Add(cell);
                }
                MonthsTable.Rows.Add(MonthsRow2);

                WeeksTable.Style.Add(HtmlTextWriterStyle.Width, "100%");
                WeeksTable.Style.Add("border-top", "1px solid #dedede");
                // Weeks show for MonthlyByWeek and YearlyByWeek.
                if (RepeatType != RepeatType.MonthlyByWeek && RepeatType != RepeatType.YearlyByWeek)
                {
                    WeeksTable.Style.Add(HtmlTextWriterStyle.Display, "none");
                }
                WeeksTable.Attributes.Add("id", "WeeksTable~" + this.ClientID);
                // Four numbered week boxes with ids _week1 to _week4, then a separate Last box
                // with id _week5; five cells at 20% fill the row.
                for (int i = 1; i < 5; i++)
                {
                    WeekOfMonth week = WeekOfMonth.First;
                    switch (i)
                    {
                        case 1: week = WeekOfMonth.First; break;
                        case 2: week = WeekOfMonth.Second; break;
                        case 3: week = WeekOfMonth.Third; break;
                        case 4: week = WeekOfMonth.Fourth; break;
                    }
                    HtmlTableCell cell = new HtmlTableCell();
                    cell.Style.Add(HtmlTextWriterStyle.TextAlign, "center");
                    cell.Style.Add(HtmlTextWriterStyle.Width, "20%");
                    cell.Style.Add(HtmlTextWriterStyle.WhiteSpace, "nowrap");
                    LiteralControl l = new LiteralControl(
                            rm.GetString("Week") +
                            " " + i.ToString() +
                            " <br />" +
                            "<input onclick=\"if(" + this.ClientID + ".setPageDirty && window.awc_pageDirtyControl) window.awc_pageDirtyControl.setDirty();\" type='checkbox' "
                            + RepeatCellTableDisabled + " id=\"" + this.ClientID + "_week"
                            + i + "\" "
                            + (SelectedWeeks.Contains(week) ? "checked" : "")
                            + " />");
                    cell.Controls.Add(l);
                    WeeksRow.Cells.Add(cell);
                }
                HtmlTableCell cell2 = new HtmlTableCell();
                cell2.Style.Add(HtmlTextWriterStyle.TextAlign, "center");
                cell2.Style.Add(HtmlTextWriterStyle.Width, "20%");
                cell2.Style.Add(HtmlTextWriterStyle.WhiteSpace, "nowrap");
                LiteralControl l2 = new LiteralControl(
                        rm.GetString("Last") +
                        " <br />" +
                        "<input onclick=\"if(" + this.ClientID + ".setPageDirty && window.awc_pageDirtyControl) window.awc_pageDirtyControl.setDirty();\" type='checkbox' "
                        + RepeatCellTableDisabled + " id=\"" + this.ClientID + "_week"
                        + "5\" "
                        + (SelectedWeeks.Contains(WeekOfMonth.Last) ? "checked" : "")
                        + " />");
                cell2.Controls.Add(l2);
                WeeksRow.Cells.Add(cell2);
                WeeksTable.Rows.Add(WeeksRow);

                DaysTable.Style.Add(HtmlTextWriterStyle.Width, "100%");
                DaysTable.Style.Add("border-top", "1px solid #dedede");
                DaysTable.Attributes.Add("id", "DaysTable~" + this.ClientID);
                // Weekday boxes show for every by-week type, including Weekly.
                if (RepeatType != RepeatType.Weekly && RepeatType != RepeatType.MonthlyByWeek && RepeatType != RepeatType.YearlyByWeek)
                {
                    DaysTable.Style.Add(HtmlTextWriterStyle.Display, "none");
                }
                // Seven cells of 14.28% with ids _weekday0 (Sunday) to _weekday6 (Saturday),
                // matching DayOfWeek values; the Monday to Friday captions are wrapped in bold
                // spans.
                HtmlTableCell DaysCell1 = new HtmlTableCell();
                DaysCell1.Style.Add(HtmlTextWriterStyle.TextAlign, "center");
                DaysCell1.Style.Add(HtmlTextWriterStyle.Width, "14.28%");
                LiteralControl DaysLabel1 = new LiteralControl(
                        rm.GetString("Sun") +
                        "<br />" +
                        "<input onclick=\"if(" + this.ClientID + ".setPageDirty && window.awc_pageDirtyControl) window.awc_pageDirtyControl.setDirty();\" type='checkbox' "
                        + RepeatCellTableDisabled + " id=\"" + this.ClientID + "_weekday"
                        + "0\" "
                        + (SelectedWeekDays.Contains(DayOfWeek.Sunday) ? "checked" : "")
                        + " />");
                DaysCell1.Controls.Add(DaysLabel1);
                DaysRow.Cells.Add(DaysCell1);
                HtmlTableCell DaysCell1a = new HtmlTableCell();
                DaysCell1a.Style.Add(HtmlTextWriterStyle.TextAlign, "center");
                DaysCell1a.Style.Add(HtmlTextWriterStyle.Width, "14.28%");
                LiteralControl DaysLabel1a = new LiteralControl(
                        "<span style='font-weight: bold;'>" +
                        rm.GetString("Mon") +
                        "</span>" +
                        "<br />" +
                        "<input onclick=\"if(" + this.ClientID + ".setPageDirty && window.awc_pageDirtyControl) window.awc_pageDirtyControl.setDirty();\" type='checkbox' "
                        + RepeatCellTableDisabled + " id=\"" + this.ClientID + "_weekday"
                        + "1\" "
                        + (SelectedWeekDays.Contains(DayOfWeek.Monday) ? "checked" : "")
                        + " />");
                DaysCell1a.Controls.Add(DaysLabel1a);
                DaysRow.Cells.Add(DaysCell1a);
                HtmlTableCell DaysCell1b = new HtmlTableCell();
                DaysCell1b.Style.Add(HtmlTextWriterStyle.TextAlign, "center");
                DaysCell1b.Style.Add(HtmlTextWriterStyle.Width, "14.28%");
                LiteralControl DaysLabel1b = new LiteralControl(
                        "<span style='font-weight: bold;'>" +
                        rm.GetString("Tue") +
                        "</span>" +
                        "<br />" +
                        "<input onclick=\"if(" + this.ClientID + ".setPageDirty && window.awc_pageDirtyControl) window.awc_pageDirtyControl.setDirty();\" type='checkbox' "
                        + RepeatCellTableDisabled + " id=\"" + this.ClientID + "_weekday"
                        + "2\" "
                        + (SelectedWeekDays.Contains(DayOfWeek.Tuesday) ? "checked" : "")
                        + " />");
                DaysCell1b.Controls.Add(DaysLabel1b);
                DaysRow.Cells.Add(DaysCell1b);
                HtmlTableCell DaysCell1c = new HtmlTableCell();
                DaysCell1c.Style.Add(HtmlTextWriterStyle.TextAlign, "center");
                DaysCell1c.Style.Add(HtmlTextWriterStyle.Width, "14.28%");
                LiteralControl DaysLabel1c = new LiteralControl(
                        "<span style='font-weight: bold;'>" +
                        rm.GetString("Wed") +
                        "</span>" +
                        "<br />" +
                        "<input onclick=\"if(" + this.ClientID + ".setPageDirty && window.awc_pageDirtyControl) window.awc_pageDirtyControl.setDirty();\" type='checkbox' "
                        + RepeatCellTableDisabled + " id=\"" + this.ClientID + "_weekday"
                        + "3\" "
                        + (SelectedWeekDays.Contains(DayOfWeek.Wednesday) ? "checked" : "")
                        + " />");
                DaysCell1c.Controls.Add(DaysLabel1c);
                DaysRow.Cells.Add(DaysCell1c);
                HtmlTableCell DaysCell1d = new HtmlTableCell();
                DaysCell1d.Style.Add(HtmlTextWriterStyle.TextAlign, "center");
                DaysCell1d.Style.Add(HtmlTextWriterStyle.Width, "14.28%");
                LiteralControl DaysLabel1d = new LiteralControl(
                        "<span style='font-weight: bold;'>" +
                        rm.GetString("Thu") +
                        "</span>" +
                        "<br />" +
                        "<input onclick=\"if(" + this.ClientID + ".setPageDirty && window.awc_pageDirtyControl) window.awc_pageDirtyControl.setDirty();\" type='checkbox' "
                        + RepeatCellTableDisabled + " id=\"" + this.ClientID + "_weekday"
                        + "4\" "
                        + (SelectedWeekDays.Contains(DayOfWeek.Thursday) ? "checked" : "")
                        + " />");
                DaysCell1d.Controls.Add(DaysLabel1d);
                DaysRow.Cells.Add(DaysCell1d);
                HtmlTableCell DaysCell1e = new HtmlTableCell();
                DaysCell1e.Style.Add(HtmlTextWriterStyle.TextAlign, "center");
                DaysCell1e.Style.Add(HtmlTextWriterStyle.Width, "14.28%");
                LiteralControl DaysLabel1e = new LiteralControl(
                        "<span style='font-weight: bold;'>" +
                        rm.GetString("Fri") +
                        "</span>" +
                        "<br />" +
                        "<input onclick=\"if(" + this.ClientID + ".setPageDirty && window.awc_pageDirtyControl) window.awc_pageDirtyControl.setDirty();\" type='checkbox' "
                        + RepeatCellTableDisabled + " id=\"" + this.ClientID + "_weekday"
                        + "5\" "
                        + (SelectedWeekDays.Contains(DayOfWeek.Friday) ? "checked" : "")
                        + " />");
                DaysCell1e.Controls.Add(DaysLabel1e);
                DaysRow.Cells.Add(DaysCell1e);
                HtmlTableCell DaysCell1f = new HtmlTableCell();
                DaysCell1f.Style.Add(HtmlTextWriterStyle.TextAlign, "center");
                DaysCell1f.Style.Add(HtmlTextWriterStyle.Width, "14.28%");
                LiteralControl DaysLabel1f = new LiteralControl(
                        rm.GetString("Sat") +
                        "<br />" +
                        "<input onclick=\"if(" + this.ClientID + ".setPageDirty && window.awc_pageDirtyControl) window.awc_pageDirtyControl.setDirty();\" type='checkbox' "
                        + RepeatCellTableDisabled + " id=\"" + this.ClientID + "_weekday"
                        + "6\" "
                        + (SelectedWeekDays.Contains(DayOfWeek.Saturday) ? "checked" : "")
                        + " />");
                DaysCell1f.Controls.Add(DaysLabel1f);
                DaysRow.Cells.Add(DaysCell1f);
                DaysTable.Rows.Add(DaysRow);

                DaysNumericTable.Style.Add(HtmlTextWriterStyle.Width, "100%");
                DaysNumericTable.Style.Add("border-top", "1px solid #dedede");
                DaysNumericTable.Attributes.Add("id", "DaysNumericTable~" + this.ClientID);
                // The date grid shows only for MonthlyByDate and YearlyByDate.
                if (RepeatType != RepeatType.MonthlyByDate && RepeatType != RepeatType.YearlyByDate)
                {
                    DaysNumericTable.Style.Add(HtmlTextWriterStyle.Display, "none");
                }
                HtmlTableRow DaysNumericFirstRow = new HtmlTableRow();
                // Three rows of ten days at 9% each (1–10, 11–20, 21–30) and a fourth row holding
                // only 31; box ids are ClientID_dateN.
                for (int i = 1; i < 11; i++)
                {
                    HtmlTableCell cell = new HtmlTableCell();
                    cell.Style.Add(HtmlTextWriterStyle.TextAlign, "center");
                    cell.Style.Add(HtmlTextWriterStyle.Width, "9%");
                    LiteralControl l = new LiteralControl(
                            i.ToString() +
                            "<br />" +
                            "<input onclick=\"if(" + this.ClientID + ".setPageDirty && window.awc_pageDirtyControl) window.awc_pageDirtyControl.setDirty();\" type='checkbox' "
                            + RepeatCellTableDisabled + " id=\"" + this.ClientID + "_date"
                            + i + "\" "
                            + (SelectedDates.IndexOf(i) != -1 ? "checked" : "")
                            + " />");
                    cell.Controls.Add(l);
                    DaysNumericFirstRow.Cells.Add(cell);
                }
                DaysNumericTable.Rows.Add(DaysNumericFirstRow);
                HtmlTableRow DaysNumericSecondRow = new HtmlTableRow();
                for (int i = 11; i < 21; i++)
                {
                    HtmlTableCell cell = new HtmlTableCell();
                    cell.Style.Add(HtmlTextWriterStyle.TextAlign, "center");
                    cell.Style.Add(HtmlTextWriterStyle.Width, "9%");
                    LiteralControl l = new LiteralControl(
                            i.ToString() +
                            "<br />" +
                            "<input onclick=\"if(" + this.ClientID + ".setPageDirty && window.awc_pageDirtyControl) window.awc_pageDirtyControl.setDirty();\" type='checkbox' "
                            + RepeatCellTableDisabled + " id=\"" + this.ClientID + "_date"
                            + i + "\" "
                            + (SelectedDates.IndexOf(i) != -1 ? "checked" : "")
                            + " />");
                    cell.Controls.Add(l);
                    DaysNumericSecondRow.Cells.Add(cell);
                }
                DaysNumericTable.Rows.Add(DaysNumericSecondRow);
                HtmlTableRow DaysNumericThirdRow = new HtmlTableRow();
                for (int i = 21; i < 31; i++)
                {
                    HtmlTableCell cell = new HtmlTableCell();
                    cell.Style.Add(HtmlTextWriterStyle.TextAlign, "center");
                    cell.Style.Add(HtmlTextWriterStyle.Width, "9%");
                    LiteralControl l = new LiteralControl(
                            i.ToString() +
                            "<br />" +
                            "<input onclick=\"if(" + this.ClientID + ".setPageDirty && window.awc_pageDirtyControl) window.awc_pageDirtyControl.setDirty();\" type='checkbox' "
                            + RepeatCellTableDisabled + " id=\"" + this.ClientID + "_date"
                            + i + "\" "
                            + (SelectedDates.IndexOf(i) != -1 ? "checked" : "")
                            + " />");
                    cell.Controls.Add(l);
                    DaysNumericThirdRow.Cells.Add(cell);
                }
                DaysNumericTable.Rows.Add(DaysNumericThirdRow);
                HtmlTableRow DaysNumericFourthRow = new HtmlTableRow();
                HtmlTableCell cell1 = new HtmlTableCell();
                cell1.Style.Add(HtmlTextWriterStyle.TextAlign, "center");
                cell1.Style.Add(HtmlTextWriterStyle.Width, "9%");
                LiteralControl l1 = new LiteralControl(
                        "31" +
                        "<br />" +
                        "<input onclick=\"if(" + this.ClientID + ".setPageDirty && window.awc_pageDirtyControl) window.awc_pageDirtyControl.setDirty();\" type='checkbox' "
                        + RepeatCellTableDisabled + " id=\"" + this.ClientID + "_date"
                        + "31\" "
                        + (SelectedDates.IndexOf(31) != -1 ? "checked" : "")
                        + " />");
                cell1.Controls.Add(l1);
                DaysNumericFourthRow.Cells.Add(cell1);
                DaysNumericTable.Rows.Add(DaysNumericFourthRow);

                MainRepeatCellCell.Controls.Add(MonthsTable);
                MainRepeatCellCell.Controls.Add(WeeksTable);
                MainRepeatCellCell.Controls.Add(DaysTable);
                MainRepeatCellCell.Controls.Add(DaysNumericTable);
                MainRepeatCellRow.Cells.Add(MainRepeatCellCell);
                MainRepeatCellTable.Rows.Add(MainRepeatCellRow);
                // The repeat cell takes 25% of the width, with its border depending on
                // AddBorderAroundRepeatCell.
                MainRepeatCell.Controls.Add(MainRepeatCellTable);
                MainRepeatCell.Attributes.Add("splitcell", "true");
                MainRepeatCell.Style.Add(HtmlTextWriterStyle.VerticalAlign, "top");
                if (AddBorderAroundRepeatCell)
                {
                    MainRepeatCell.Style.Add("border", "1px solid #dedede");
                }
                MainRepeatCell.Style.Add(HtmlTextWriterStyle.Width, "25%");
                MainRepeatCell.ID = "MainRepeatCell";

                if (EnableVerticalCellPositioning)
                {
                    HtmlTableRow MWRow = new HtmlTableRow();
                    MWRow.Cells.Add(MainRepeatCell);
                    MWTable.Rows.Add(MWRow);
                }
                else
                {
                    if (OperatingMode == MaintenanceWindowModes.SubControl)
                    {
                        Controls.Add(MainRepeatCell);
                    }
                    else
                    {
                        OuterRow.Cells.Add(MainRepeatCell);
                    }
                }
            }
            else
            {
                // repeatType is sent as the quoted enum name, for example "Weekly".
                ScriptManager.ClientObjects.ModifyClientObject("repeatType", "\"" + RepeatType.ToString() + "\"");
                string weekdayString = "new Array(";
                // The first flag puts a comma before every element after the first: Monday and
                // Friday give new Array("1", "5"), and an empty list gives new Array().
                bool first = false;
                for (int counter = 0; counter < SelectedWeekDays.Count; counter++)
                {
                    if (first == true)
                    {
                        weekdayString += ", ";
                    }
                    weekdayString += "\"" + (int)SelectedWeekDays[counter] + "\"";
                    first = true;
                }
                weekdayString += ")";
                ScriptManager.ClientObjects.ModifyClientObject("weekdays", weekdayString);
                first = false;
                string weekString = "new Array(";
                first = false;
                for (int counter = 0; counter < SelectedWeeks.Count; counter++)
                {
                    if (first)
                    {
                        weekString += ", ";
                    }
                    // Last is written explicitly as "5", matching the _week5 checkbox; the other
                    // weeks use their integer value.
                    if (SelectedWeeks[counter] == WeekOfMonth.Last)
                    {
                        weekString += "\"5\"";
                    }
                    else
                    {
                        weekString += "\"" + (int)(SelectedWeeks[counter]) + "\"";
                    }
                    first = true;
                }
                weekString += ")";
                ScriptManager.ClientObjects.ModifyClientObject("weeks", weekString);
                first = false;
                string monthString = "new Array(";
                first = false;
                for (int counter = 0; counter < SelectedMonths.Count; counter++)
                {
                    if (first == true)
                    {
                        monthString += ", ";
                    }
                    // Months are written as their Month integer values, and dates below as the
                    // stored numbers.
                    monthString += "\"" + (int)SelectedMonths[counter] + "\"";
                    first = true;
                }
                monthString += ")";
                ScriptManager.ClientObjects.ModifyClientObject("months", monthString);
                first = false;
                string dateString = "new Array(";
                first = false;
                for (int counter = 0; counter < SelectedDates.Count; counter++)
                {
                    if (first == true)
                    {
                        dateString += ", ";
                    }
                    dateString += "\"" + SelectedDates[counter] + "\"";
                    first = true;
                }
                dateString += ")";
                ScriptManager.ClientObjects.ModifyClientObject("dates", dateString);
            }
            // Start/end date cell: both pickers and the end checkbox follow ReadOnly, and when
            // editable the end picker is enabled only while EnableEndDate is true.
            if (EnableStartEndCell)
            {
                StartDateControl.Enabled = !ReadOnly;
                EndDateControl.Enabled = !ReadOnly;
                EndDisable.Disabled = ReadOnly;


                HtmlTable startEndTable = new HtmlTable();
                startEndTable.CellSpacing = 0;
                startEndTable.Style.Add("float", "left");
                if (EnableVerticalCellPositioning)
                {
                    startEndTable.Style.Add(HtmlTextWriterStyle.Margin, "auto");
                }
                HtmlTableRow startEndRow = new HtmlTableRow();
                HtmlTableCell startEndCell1 = new HtmlTableCell();
                LiteralControl l2 = new LiteralControl();
                HtmlTableRow startEndRow2 = new HtmlTableRow();
                HtmlTableCell startEndCell2 = new HtmlTableCell();
                HtmlTableRow startEndRow3 = new HtmlTableRow();
                HtmlTableCell startEndCell3 = new HtmlTableCell();
                LiteralControl l3 = new LiteralControl();
                HtmlTableRow startEndRow4 = new HtmlTableRow();
                HtmlTableCell startEndCell4 = new HtmlTableCell();
                l2.Text = rm.GetString("Start") + ":<br />";
                if (!ReadOnly)
                {
                    EndDateControl.Enabled = EnableEndDate;
                }
                EndDisable.ID = "endDisable";
                EndDisable.Attributes.Add("class", "EndDisableCheckBoxPosition");
                // The end checkbox click marks the page dirty under the same conditions as the
                // other boxes, then sets the client end picker active when checked and inactive
                // otherwise.
                this.ScriptManager.ClientEvents.Add(EndDisable, "click", "if(#thisObj.setPageDirty && window.awc_pageDirtyControl) window.awc_pageDirtyControl.setDirty(); if(this.checked){#thisObj.endDateTime.setActive();}else{#thisObj.endDateTime.setInactive();}");
                l3.Text = "&nbsp;" + rm.GetString("End") + ":<br />";
                // Don't want to save ViewState of the date controls because they are added to the control
                // tree as a way to get post back data.
                ClearChildViewState();
                if (EnableVerticalCellPositioning)
                {
                    startEndCell1.Style.Add(HtmlTextWriterStyle.TextAlign, "right");
                }
                startEndCell1.Controls.Add(l2);
                startEndCell2.Controls.Add(StartDateControl);
                // Pickers in this cell show only the date part, without their own labels, at the
                // control's 11px font size.
                StartDateControl.ShowTimeSelector = false;
                StartDateControl.ShowDateSelectorLabel = false;
                StartDateControl.Style.Add(HtmlTextWriterStyle.FontSize, "11px");
                startEndTable.Rows.Add(startEndRow);
                startEndRow.Cells.Add(startEndCell1);
                // Vertical mode puts each label and its picker on one row; otherwise the picker
                // sits on its own row below the label.
                if (EnableVerticalCellPositioning)
                {
                    startEndRow.Cells.Add(startEndCell2);
                }
                else
                {
                    startEndRow2.Cells.Add(startEndCell2);
                    startEndTable.Rows.Add(startEndRow2);
                }
                startEndTable.Rows.Add(startEndRow3);
                startEndCell3.Controls.Add(EndDisable);
                startEndCell3.Controls.Add(l3);
                startEndCell4.Controls.Add(EndDateControl);
                EndDateControl.ShowTimeSelector = false;
                EndDateControl.ShowDateSelectorLabel = false;
                EndDateControl.Style.Add(HtmlTextWriterStyle.FontSize, "11px");
                startEndRow3.Cells.Add(startEndCell3);
                if (EnableVerticalCellPositioning)
                {
                    startEndRow3.Cells.Add(startEndCell4);
                }
                else
                {
                    startEndRow4.Cells.Add(startEndCell4);
                    startEndTable.Rows.Add(startEndRow4);
                }
                MainStartEndCell.Controls.Add(startEndTable);
                MainStartEndCell.Attributes.Add("splitcell", "true");
                MainStartEndCell.Style.Add(HtmlTextWriterStyle.VerticalAlign, "top");
                if (AddBorderAroundStartEndDates)
                {
                    MainStartEndCell.Style.Add("border", "1px solid #dedede");
                }
                MainStartEndCell.Style.Add("padding-right", "15px");
                // The date cell takes 15% of the width, so with all three cells side by side the
                // widths add to 100%.
                MainStartEndCell.Style.Add(HtmlTextWriterStyle.Width, "15%");
                MainStartEndCell.ID = "MainStartEndCell";

                if (EnableVerticalCellPositioning)
                {
                    HtmlTableRow MWRow = new HtmlTableRow();
                    MWRow.Cells.Add(MainStartEndCell);
                    MWTable.Rows.Add(MWRow);
                }
                else
                {
                    if (OperatingMode == MaintenanceWindowModes.SubControl)
                    {
                        Controls.Add(MainStartEndCell);
                    }
                    else
                    {
                        OuterRow.Cells.Add(MainStartEndCell);
                    }
                }
            }
            else
            {
                // Without the date cell the dates go to the client as quoted yyyy-MM-dd strings;
                // endDate is omitted while EnableEndDate is false, and endDisabled receives
                // EnableEndDate as lowercase true or false.
                ScriptManager.ClientObjects.ModifyClientObject("startDate", "\"" + StartDate.ToString("yyyy-MM-dd") + "\"");
                if (EnableEndDate)
                {
                    ScriptManager.ClientObjects.ModifyClientObject("endDate", "\"" + EndDate.ToString("yyyy-MM-dd") + "\"");
                }
                ScriptManager.ClientObjects.ModifyClientObject("endDisabled", EnableEndDate.ToString().ToLower());
            }
            // Localized month names in order and weekday names from Sunday are sent as JavaScript
            // string arrays, matching the numbering of the month and weekday values above.
            ScriptManager.ClientObjects.ModifyClientObject("monthStrings",
                    "new Array(\"" + rm.GetString("Month1") + "\", "
                    + "\"" + rm.GetString("Month2") + "\", "
                    + "\"" + rm.GetString("Month3") + "\", "
                    + "\"" + rm.GetString("Month4") + "\", "
                    + "\"" + rm.GetString("Month5") + "\", "
                    + "\"" + rm.GetString("Month6") + "\", "
                    + "\"" + rm.GetString("Month7") + "\", "
                    + "\"" + rm.GetString("Month8") + "\", "
                    + "\"" + rm.GetString("Month9") + "\", "
                    + "\"" + rm.GetString("Month10") + "\", "
                    + "\"" + rm.GetString("Month11") + "\", "
                    + "\"" + rm.GetString("Month12") + "\")"
                    );
            ScriptManager.ClientObjects.ModifyClientObject("weekDayStrings",
                    "new Array(\"" + rm.GetString("Sun") + "\", "
                    + "\"" + rm.GetString("Mon") + "\", "
                    + "\"" + rm.GetString("Tue") + "\", "
                    + "\"" + rm.GetString("Wed") + "\", "
                    + "\"" + rm.GetString("Thu") + "\", "
                    + "\"" + rm.GetString("Fri") + "\", "
                    + "\"" + rm.GetString("Sat") + "\")"
                    );
            // The String_ entries pass each localized text fragment to the client, each wrapped in
            // double quotes so it arrives as a string literal.
            ScriptManager.ClientObjects.ModifyClientObject("String_Last", "\"" + rm.GetString("Last") + "\"");
            ScriptManager.ClientObjects.ModifyClientObject("String_NoRepeat", "\"" + rm.GetString("NoRepeat") + "\"");
            ScriptManager.ClientObjects.ModifyClientObject("String_RepeatDaily", "\"" + rm.GetString("RepeatDaily") + "\"");


            ScriptManager.ClientObjects.ModifyClientObject("String_Weekly1", "\"" + rm.GetString("Weekly1") + "\"");
            ScriptManager.ClientObjects.ModifyClientObject("String_Weekly2", "\"" + rm.GetString("Weekly2") + "\"");
            ScriptManager.ClientObjects.ModifyClientObject("String_Weekly3", "\"" + rm.GetString("Weekly3") + "\"");

            ScriptManager.ClientObjects.ModifyClientObject("String_MonthlyByWeek1", "\"" + rm.GetString("MonthlyByWeek1") + "\"");
            ScriptManager.ClientObjects.ModifyClientObject("String_MonthlyByWeek2", "\"" + rm.GetString("MonthlyByWeek2") + "\"");
            ScriptManager.ClientObjects.ModifyClientObject("String_MonthlyByWeek3", "\"" + rm.GetString("MonthlyByWeek3") + "\"");
            ScriptManager.ClientObjects.ModifyClientObject("String_MonthlyByWeek4", "\"" + rm.GetString("MonthlyByWeek4") + "\"");
            ScriptManager.ClientObjects.ModifyClientObject("String_MonthlyByWeek5", "\"" + rm.GetString("MonthlyByWeek5") + "\"");
            ScriptManager.ClientObjects.ModifyClientObject("String_MonthlyByWeek6", "\"" + rm.GetString("MonthlyByWeek6") + "\"");
            ScriptManager.ClientObjects.ModifyClientObject("String_MonthlyByWeek7", "\"" + rm.GetString("MonthlyByWeek7") + "\"");
            ScriptManager.ClientObjects.ModifyClientObject("String_MonthlyByWeek8", "\"" + rm.GetString("MonthlyByWeek8") + "\"");
            ScriptManager.ClientObjects.ModifyClientObject("String_MonthlyByWeek9", "\"" + rm.GetString("MonthlyByWeek9") + "\"");

            ScriptManager.ClientObjects.ModifyClientObject("String_MonthlyByDate1", "\"" + rm.GetString("MonthlyByDate1") + "\"");
            ScriptManager.ClientObjects.ModifyClientObject("String_MonthlyByDate2", "\"" + rm.GetString("MonthlyByDate2") + "\"");
            ScriptManager.ClientObjects.ModifyClientObject("String_MonthlyByDate3", "\"" + rm.GetString("MonthlyByDate3") + "\"");

            ScriptManager.ClientObjects.ModifyClientObject("String_YearlyByWeek1", "\"" + rm.GetString("YearlyByWeek1") + "\"");
            ScriptManager.ClientObjects.ModifyClientObject("String_YearlyByWeek2", "\"" + rm.GetString("YearlyByWeek2") + "\"");
            ScriptManager.ClientObjects.ModifyClientObject("String_YearlyByWeek3", "\"" + rm.GetString("YearlyByWeek3") + "\"");
            ScriptManager.ClientObjects.ModifyClientObject("String_YearlyByWeek4", "\"" + rm.GetString("YearlyByWeek4") + "\"");
            ScriptManager.ClientObjects.ModifyClientObject("String_YearlyByWeek5", "\"" + rm.GetString("YearlyByWeek5") + "\"");
            ScriptManager.ClientObjects.ModifyClientObject("String_YearlyByWeek6", "\"" + rm.GetString("YearlyByWeek6") + "\"");
            ScriptManager.ClientObjects.ModifyClientObject("String_YearlyByWeek7", "\"" + rm.GetString("YearlyByWeek7") + "\"");
            ScriptManager.ClientObjects.ModifyClientObject("String_YearlyByWeek8", "\"" + rm.GetString("YearlyByWeek8") + "\"");
            ScriptManager.ClientObjects.ModifyClientObject("String_YearlyByWeek9", "\"" + rm.GetString("YearlyByWeek9") + "\"");
            ScriptManager.ClientObjects.ModifyClientObject("String_YearlyByWeek10", "\"" + rm.GetString("YearlyByWeek10") + "\"");
            ScriptManager.ClientObjects.ModifyClientObject("String_YearlyByWeek11", "\"" + rm.GetString("YearlyByWeek11") + "\"");
            ScriptManager.ClientObjects.ModifyClientObject("String_YearlyByWeek12", "\"" + rm.GetString("YearlyByWeek12") + "\"");
            ScriptManager.ClientObjects.ModifyClientObject("String_YearlyByWeek13", "\"" + rm.GetString("YearlyByWeek13") + "\"");
            ScriptManager.ClientObjects.ModifyClientObject("String_YearlyByWeek14", "\"" + rm.GetString("YearlyByWeek14") + "\"");
            ScriptManager.ClientObjects.ModifyClientObject("String_YearlyByWeek15", "\"" + rm.GetString("YearlyByWeek15") + "\"");
            ScriptManager.ClientObjects.ModifyClientObject("String_YearlyByWeek16", "\"" + rm.GetString("YearlyByWeek16") + "\"");
            ScriptManager.ClientObjects.ModifyClientObject("String_YearlyByWeek17", "\"" + rm.GetString("YearlyByWeek17") + "\"");
            ScriptManager.ClientObjects.ModifyClientObject("String_YearlyByWeek18", "\"" + rm.GetString("YearlyByWeek18") + "\"");
            ScriptManager.ClientObjects.ModifyClientObject("String_YearlyByWeek19", "\"" + rm.GetString("YearlyByWeek19") + "\"");
            ScriptManager.ClientObjects.ModifyClientObject("String_YearlyByWeek20", "\"" + rm.GetString("YearlyByWeek20") + "\"");
            ScriptManager.ClientObjects.ModifyClientObject("String_YearlyByWeek21", "\"" + rm.GetString("YearlyByWeek21") + "\"");
            ScriptManager.ClientObjects.ModifyClientObject("String_YearlyByWeek22", "\"" + rm.GetString("YearlyByWeek22") + "\"");
            ScriptManager.ClientObjects.ModifyClientObject("String_YearlyByWeek23", "\"" + rm.GetString("YearlyByWeek23") + "\"");
            ScriptManager.ClientObjects.ModifyClientObject("String_YearlyByWeek24", "\"" + rm.GetString("YearlyByWeek24") + "\"");
            ScriptManager.ClientObjects.ModifyClientObject("String_YearlyByWeek25", "\"" + rm.GetString("YearlyByWeek25") + "\"");
            ScriptManager.ClientObjects.ModifyClientObject("String_YearlyByWeek26", "\"" + rm.GetString("YearlyByWeek26") + "\"");
            ScriptManager.ClientObjects.ModifyClientObject("String_YearlyByWeek27", "\"" + rm.GetString("YearlyByWeek27") + "\"");

            ScriptManager.ClientObjects.ModifyClientObject("String_YearlyByDate1", "\"" + rm.GetString("YearlyByDate1") + "\"");
            ScriptManager.ClientObjects.ModifyClientObject("String_YearlyByDate2", "\"" + rm.GetString("YearlyByDate2") + "\"");
            ScriptManager.ClientObjects.ModifyClientObject("String_YearlyByDate3", "\"" + rm.GetString("YearlyByDate3") + "\"");
            ScriptManager.ClientObjects.ModifyClientObject("String_YearlyByDate4", "\"" + rm.GetString("YearlyByDate4") + "\"");
            ScriptManager.ClientObjects.ModifyClientObject("String_YearlyByDate5", "\"" + rm.GetString("YearlyByDate5") + "\"");
            ScriptManager.ClientObjects.ModifyClientObject("String_YearlyByDate6", "\"" + rm.GetString("YearlyByDate6") + "\"");
            ScriptManager.ClientObjects.ModifyClientObject("String_YearlyByDate7", "\"" + rm.GetString("YearlyByDate7") + "\"");
            ScriptManager.ClientObjects.ModifyClientObject("String_YearlyByDate8", "\"" + rm.GetString("YearlyByDate8") + "\"");
            ScriptManager.ClientObjects.ModifyClientObject("String_YearlyByDate9", "\"" + rm.GetString("YearlyByDate9") + "\"");


            // A mousedown on the outer element, found by its _dom id, calls selectRow.
            ScriptManager.ClientEvents.Add("$awc_get('" + this.ClientID + "_dom')", "mousedown", "#thisObj.selectRow()");
            // When hosted, the parent's client object is attached as parentControl, this control
            // is pushed into its MaintenanceWindowControlsArray, and its advancedButton is
            // enabled.
            if (ParentControl != null)
            {
                ScriptManager.ClientObjects.AddControl("parentControl", (Control)ParentControl, ScriptManager.ClientObject.ServerControlType.ClientObject);
                ScriptManager.ClientObjects.ExecuteScript("#thisObj.parentControl.MaintenanceWindowControlsArray.push(#thisObj); #thisObj.parentControl.advancedButton.disabled = false");
            }
            // OuterRow joins Controls only in StandAlone mode and only after every cell was put
            // into it; in SubControl mode the cells were added to Controls directly.
            if (OperatingMode == MaintenanceWindowModes.StandAlone)
            {
                OuterRow.Style.Add("border-bottom", "1px solid #dedede");
                OuterRow.Style.Add(HtmlTextWriterStyle.BackgroundColor, "white");
                Controls.Add(OuterRow);
            }
            // Ensure that the UI is correct by physically setting the state and then telling the client
            if (EnableRepeatCell)
            {
                // The repeat dropdown is exposed to the client only when it was rendered.
                this.ScriptManager.ClientObjects.AddControl("repeatSelect", RepeatSelect, ScriptManager.ClientObject.ServerControlType.HtmlElement);
            }
            if (EnableStartEndCell)
            {
                // The date pickers and end checkbox are exposed to the client only when the date
                // cell was rendered, matching the endDateTime references in the checkbox handler.
                this.ScriptManager.ClientObjects.AddControl("startDateTime", StartDateControl, ScriptManager.ClientObject.ServerControlType.ClientObject);
                this.ScriptManager.ClientObjects.AddControl("endDateTime", EndDateControl, ScriptManager.ClientObject.ServerControlType.ClientObject);
                this.ScriptManager.ClientObjects.AddControl("endDisable", EndDisable, ScriptManager.ClientObject.ServerControlType.HtmlElement);
            }
            // The repeat summary is generated client-side whenever a repeatSpan label was
            // rendered, either inline or on the top line.
            if ((EnableInternalRepeat && EnableInlineRepeatText) || EnableTopLineRepeatText)
            {
                ScriptManager.ClientObjects.ExecuteScript("#thisObj.repeatSpan.innerHTML = #thisObj.generateRepeatString()");
            }
            ScriptManager.ClientObjects.ModifyClientObject("repeatError", "\"" + rm.GetString("repeatError") + "\"");
            // The readOnly client flag is sent only when ReadOnly is true.
            if (ReadOnly == true)
            {
                ScriptManager.ClientObjects.ModifyClientObject("readOnly", "true");
            }
            ///////MW SLIDER STUFF

            if (WindowType == MaintenanceWindowType.MaintenanceWindow || WindowType == MaintenanceWindowType.ScheduledTime)
            {
                // For these two window types StartTimeControl is a DateTimeControl, so the cast
                // holds; a time change calls moveStartSliderListener on the client object named by
                // ClientID.
                if (EnableFirstCell)
                {
                    ScriptManager.ClientObjects.AddControl("startHourHidden", Slider1Hidden, ScriptManager.ClientObject.ServerControlType.HtmlElement);
                    ScriptManager.ClientObjects.AddControl("startMinuteHidden", Slider1mHidden, ScriptManager.ClientObject.ServerControlType.HtmlElement);
                    ScriptManager.ClientObjects.AddControl("startTimeControl", StartTimeControl, ScriptManager.ClientObject.ServerControlType.ClientObject);
                    ((DateTimeControl)StartTimeControl).ClientSideOnTimeChange = this.ClientID + ".moveStartSliderListener";
                }
            }
            // Only MaintenanceWindow has end and duration pickers and both sliders; each picker's
            // time change calls its listener, document mouseup calls mouseupHandler, and
            // initSliders runs now and on every window resize.
            if (WindowType == MaintenanceWindowType.MaintenanceWindow && EnableFirstCell)
            {
                ((DateTimeControl)EndTimeControl).ClientSideOnTimeChange = this.ClientID + ".moveEndSliderListener";
                ((DateTimeControl)DurationControl).ClientSideOnTimeChange = this.ClientID + ".moveDurationListener";
                ScriptManager.ClientObjects.AddControl("endHourHidden", Slider2Hidden, ScriptManager.ClientObject.ServerControlType.HtmlElement);
                ScriptManager.ClientObjects.AddControl("endMinuteHidden", Slider2mHidden, ScriptManager.ClientObject.ServerControlType.HtmlElement);
                ScriptManager.ClientObjects.AddControl("slider1", Slider, ScriptManager.ClientObject.ServerControlType.HtmlElement);
                ScriptManager.ClientObjects.AddControl("slider2", Slider2, ScriptManager.ClientObject.ServerControlType.HtmlElement);
                ScriptManager.ClientObjects.AddControl("endTimeControl", EndTimeControl, ScriptManager.ClientObject.ServerControlType.ClientObject);
                ScriptManager.ClientObjects.AddControl("durationControl", DurationControl, ScriptManager.ClientObject.ServerControlType.ClientObject);
                ScriptManager.ClientEvents.Add("document", "mouseup", "#thisObj.mouseupHandler();");
                ScriptManager.ClientObjects.ExecuteScript("#thisObj.initSliders()");
                ScriptManager.ClientEvents.Add("window", "resize", "#thisObj.initSliders();", "#thisObj.resizeWindowHandler", true);
            }
            // These registrations run for every window type: document mouseover also calls
            // mouseupHandler, and initSliders is queued again now and on window load.
            ScriptManager.ClientEvents.Add("document", "mouseover", "#thisObj.mouseupHandler();");
            ScriptManager.ClientObjects.ExecuteScript("#thisObj.initSliders()");
            ScriptManager.ClientEvents.Add("window", "load", "#thisObj.initSliders();", "#thisObj.loadWindowHandler", true);
            ///////END MW SLIDER STUFF
            ID = this.ID + "_dom";
            // The base class writes the begin tag while ID carries the _dom suffix, so the
            // rendered id is the one the client events above look up; the suffix is removed right
            // after so later code sees the plain ID again.
            base.RenderBeginTag(writer);
            ID = ID.Replace("_dom", "");
        }
        #endregion
    }
    #endregion

}
