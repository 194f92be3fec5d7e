/*
 * A composite web control that pairs a numeric text box with a drop-down of TimeUnit choices. The
 * allowed units live in view state as a flag set and default to every unit from Second to Year,
 * and the drop-down is rebuilt from them, keeping the previous choice when it is still allowed.
 * Duration parses the text box and rewrites it in normalized form, and Unit parses the selected
 * item's value back to a TimeUnit. GetTime subtracts the chosen amount from a timestamp. Child
 * controls are created lazily, and most members call EnsureChildControls first.
 */
using System;
using System.Data;
using System.Text;
using System.ComponentModel;
using System.Reflection;
using System.Resources;
using System.Web.UI;
using System.Web.UI.WebControls;
using Brareza.SV.Resources;

namespace Brareza.Common.UI.Controls {
    [DefaultProperty("Text"),
    ToolboxData("<{0}:DurationPickerCtrl runat=server></{0}:DurationPickerCtrl>")]
    public class DurationPickerCtrl : WebControl {
        /// <summary>
        /// Supplies the drop-down labels, looked up by each unit's enum name.
        /// </summary>
        protected ResourceManager m_rm;
        protected TextBox tbDuration;
        protected DropDownList ddlUnits;

        // Component Setup routine - all child Controls must be created here
        protected override void CreateChildControls() {
            // Clear existing controls
            Controls.Clear();

            // Set up the main component
            base.CreateChildControls();

            // Right-aligned and 50 pixels wide; declared as a TextBox, though the instance is a
            // FilteredTextBox.
            tbDuration = new FilteredTextBox();
            tbDuration.Width = System.Web.UI.WebControls.Unit.Pixel(50);
            tbDuration.Style.Add("text-align", "right");
            Controls.Add(tbDuration);

            ddlUnits = new DropDownList();
            Controls.Add(ddlUnits);
        }

        protected override void OnInit(EventArgs e) {
            base.OnInit(e);

            // Initial values are written only on the first request; postbacks keep what the
            // browser sent back.
            if (!Page.IsPostBack) {
                EnsureChildControls();
                try {
                    tbDuration.Text = Duration.ToString();
                    InitTimeUnitControl();
                } catch (FormatException) {
                    // Ignore
                } catch (ArgumentNullException) {
                    // Ignore
                }
            }
        }

        /// <summary>
        /// Rebuilds the unit list from ValidTimeUnits and then selects, through the Unit getter,
        /// either the previously chosen unit or the item the list reports as selected by default.
        /// </summary>
        protected void InitTimeUnitControl() {
            string previousUnit;
            try {
                previousUnit = ddlUnits.SelectedValue;
            } catch {
                previousUnit = null;
            }
            ddlUnits.Items.Clear();

            // Extract valid item from enumeration
            Type type = typeof(TimeUnit);
            Array values = Enum.GetValues(type);
            int totalValues = values.Length;
            // Tries flag values 1, 2, 4 and so on, one fewer value than the enum has members. With
            // eight members i runs 0 to 6, giving 1 through 64.
            for (int i = 0; i < totalValues - 1; i++) {
                int iTimeUnit = (int)Math.Pow(2, i);
                TimeUnit timeUnit = (TimeUnit)iTimeUnit;

                // The test passes only if this unit's bit is inside the allowed flag set.
                if ((timeUnit & ValidTimeUnits) == timeUnit) {
                    string desc = m_rm.GetString(timeUnit.ToString());
                    ListItem li = new ListItem(desc, timeUnit.ToString("g"));
                    ddlUnits.Items.Add(li);
                    // A unit that was selected before the rebuild stays selected if it is still
                    // offered.
                    if (previousUnit == li.Value) {
                        ddlUnits.SelectedValue = previousUnit;
                    }
                }
            }
            ShowSelectedUnits(Unit);
        }

        // Property definitions

        // Duration
        [
        Bindable(true),
        Category("Appearance"),
        DefaultValue(0)]
        public int Duration {
            // An empty box is read as 0. Example: "007" becomes 7 and the box shows "7". With
            // "abc" the box is reset to "0" and the FormatException is rethrown. Input too large
            // for an int throws OverflowException with the box left unchanged.
            get {
                EnsureChildControls();
                int duration = 0;

                if (tbDuration.Text == string.Empty) {
                    tbDuration.Text = "0";
                }

                Exception exc = null;
                try {
                    duration = int.Parse(tbDuration.Text);
                } catch (FormatException ex) {
                    duration = 0;
                    exc = ex;
                }
                // this will set duration to 0 if they put in something invalid like "abc"
                tbDuration.Text = duration.ToString();

                // The exception is held until after the box is rewritten, so the control shows 0
                // even though the caller sees the error.
                if (exc != null) {
                    throw (exc);
                }
                return duration;
            }
            set {
                EnsureChildControls();

                tbDuration.Text = value.ToString();
            }
        }

        public TextBox DurationTextBox {
            get {
                EnsureChildControls();
                return tbDuration;
            }
        }
        public DropDownList UnitsDropList {
            get {
                EnsureChildControls();
                return ddlUnits;
            }
        }

        public DurationPickerCtrl() {
            InitializeResourceManagers();
        }

        /// <summary>
        /// The setter drives both children, but the getter reports only the text box.
        /// </summary>
        public override bool Enabled {
            get {
                EnsureChildControls();
                return tbDuration.Enabled;
            }
            set {
                EnsureChildControls();
                ddlUnits.Enabled = value;
                tbDuration.Enabled = value;
            }
        }

        //---------------------------------------------------------------------------
        // Get Time
        //---------------------------------------------------------------------------
        //
        // DESCRIPTION: subtracts the duration from the given time
        // INPUT:       DateTime
        // OUTPUT:      DateTime

        public DateTime GetTime(DateTime time) {
            // Moves the given time back by Duration in the selected unit. A unit outside these
            // cases returns the time unchanged. Calendar-aware units such as Month and Year use
            // DateTime's own month and year arithmetic.
            switch (Unit) {
                case TimeUnit.Second:
                    time = time.AddSeconds(-Duration);
                    break;
                case TimeUnit.Minute:
                    time = time.AddMinutes(-Duration);
                    break;
                case TimeUnit.Hour:
                    time = time.AddHours(-Duration);
                    break;
                case TimeUnit.Day:
                    time = time.AddDays(-Duration);
                    break;
                case TimeUnit.Week:
                    // Weeks are counted as whole days, so a Duration of 2 moves back 14 days.
                    int weeksToDays = 7 * Duration;
                    time = time.AddDays(-weeksToDays);
                    break;
                case TimeUnit.Month:
                    time = time.AddMonths(-Duration);
                    break;
                case TimeUnit.Year:
                    time = time.AddYears(-Duration);
                    break;
            }
            return time;
        }

        //---------------------------------------------------------------------------
        // Initialize Resource Managers
        //---------------------------------------------------------------------------
        //
        // DESCRIPTION: Instantiates all the ResourceManager members of the class
        // INPUT:       none
        // OUTPUT:      none

        private void InitializeResourceManagers() {
            // ReflectedType here is DurationPickerCtrl even in a subclass, so resources are always
            // keyed to this class.
            Type t = MethodBase.GetCurrentMethod().ReflectedType;

            if (m_rm == null) {
                m_rm = new ResourceManagerEx(t);
            }
        }

        //---------------------------------------------------------------------------
        // Show Selected Units
        //---------------------------------------------------------------------------
        //
        private void ShowSelectedUnits(TimeUnit timeUnit) {
            // Workaround: The ListControl does not have a method to locate an item by its
            // value attribute.
            bool bFound = false;

            // Make sure the TimeUnit is a valid option
            if ((timeUnit & ValidTimeUnits) == timeUnit) {
                // The enum name is matched case-insensitively against item values; the match is
                // selected and every other item is deselected.
                string sTimeUnit = timeUnit.ToString("g");
                foreach (ListItem li in ddlUnits.Items) {
                    if (String.Compare(li.Value, sTimeUnit, true) == 0) {
                        li.Selected = true;
                        bFound = true;
                    } else {
                        li.Selected = false;
                    }
                }
            }

            // Value was not found raise the exception
            if (!bFound) {
                // Thrown when the unit is outside the allowed set or absent from the list. A
                // combined flag value such as Second|Minute passes the set test but matches no
                // single item, so it also ends here.
                string strMsg = string.Format("Invalid unit ('{0}') passed to DurationPicker control. The specified unit isn't a member of the set of valid units specified.", timeUnit.ToString("g"));
                throw new FormatException(strMsg);
            }
        }

        [
        Bindable(true),
        Category("Appearance"),
        DefaultValue(TimeUnit.Second)
        ]
        public TimeUnit ValidTimeUnits {
            get {
                EnsureChildControls();
                // The key includes the runtime type name, so a subclass stores under a different
                // entry than this class.
                object obj = ViewState[this.GetType().FullName + "m_validTimeUnits"];
                if (null == obj) {
                    obj = TimeUnit.Second | TimeUnit.Minute | TimeUnit.Hour | TimeUnit.Day |
                        TimeUnit.Week | TimeUnit.Month | TimeUnit.Year;
                }
                return (TimeUnit)obj;
            }
            set {
                EnsureChildControls();
                ViewState[this.GetType().FullName + "m_validTimeUnits"] = value;
                // Repopulates the list at once, so the drop-down always reflects the current
                // allowed set.
                InitTimeUnitControl();
            }
        }

        //---------------------------------------------------------------------------
        // Time Measurement Unit Setting
        //---------------------------------------------------------------------------
        //
        // DESCRIPTION: TimeUnit Time Unit
        // INPUT:       none
        // OUTPUT:      none

        [
        Category("Appearance"),
        Bindable(true),
        DefaultValue(TimeUnit.Second),
        ]
        public TimeUnit Unit {
            get {
                EnsureChildControls();
                ListItem li = ddlUnits.SelectedItem;
                // Parses the item value case-insensitively, matching how ShowSelectedUnits
                // compares.
                TimeUnit value = (TimeUnit)
                    (Enum.Parse(typeof(TimeUnit), li.Value, true));
                return value;
            }
            set {
                EnsureChildControls();
                ShowSelectedUnits(value);
            }
        }
    }
}
