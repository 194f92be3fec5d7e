/*
 * A composite web control for a date that may be left empty: a borderless one-row table holds a
 * link shown for the empty state, a DateTimeControl inside a div, and a clear image button, while
 * a hidden field holds "1" for empty and "0" for a set date. Value reads and writes that flag
 * together with the picker's date, mapping empty to DateTime.MinValue and throwing for dates
 * outside the allowed range. OnPreRender wires both buttons to client script that switches the
 * views and the hidden flag in the browser, so the server learns the user's choice only through
 * the posted hidden value.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using Brareza.NS.Exceptions;
using Brareza.NS.Utilities;
using Brareza.NS;
using Brareza.WebControls;
using Brareza.Common;

namespace Brareza.AssetContractCommon.Controls
{
    /// <summary>
    /// Date Time Ctrl shared control to be used in tabs
    /// </summary>
    public class DateTimeNullableCtrl : Control, INamingContainer
    {
        /// <summary>
        /// Bounds used by IsValidDateTime; the lower one is inclusive and the upper one exclusive,
        /// so 2029-12-31 00:00 itself fails the check.
        /// </summary>
        private static readonly DateTime MIN_VALID_DATE = new DateTime(1909, 1, 1);
        private static readonly DateTime MAX_VALID_DATE = new DateTime(2029, 12, 31);

        protected DateTimeControl m_dateTimeCtrl;

        protected HtmlDiv m_dateTimeWrapper;
        //delete button
        protected ImageButton m_btnClear;
        //emtpy indicator
        protected HtmlInputHidden m_hiddenIsNull;
        // is empty if this button is shown
        protected LinkButton m_isNullButton;

        //invisible table 
        protected Table m_wrappingTable;

        /// <summary>
        /// Created lazily by ResMgr; the constructor reads through that property, so this field is
        /// already set when Value uses it directly for error messages.
        /// </summary>
        BrarezaResourceManager m_resMgr;
        BrarezaResourceManager ResMgr
        {
            get
            {
                if (m_resMgr == null)
                {
                    m_resMgr = new BrarezaResourceManager(typeof(DateTimeNullableCtrl));
                }
                return m_resMgr;
            }
        }


        private string m_emptyLinkMesssage;

        /// <summary>
        /// sets the message shown if last date found no date = null
        /// </summary>
        public string EmptyLinkMessage
        {
            get
            {
                return m_emptyLinkMesssage;
            }
            set
            {
                m_emptyLinkMesssage = value;
            }
        }

        public DateTimeNullableCtrl():base()
        {            
            // Default text for the empty-state link; a caller may replace it through
            // EmptyLinkMessage any time before prerender, where it is HTML-escaped.
            m_emptyLinkMesssage = ResMgr.GetString("null_link");
        }

        /// <summary>
        /// creates the child controls that consitUte this composit
        /// </summary>
        protected override void CreateChildControls()
        {
            // Clearing first lets a repeated call rebuild the tree without duplicating children.
            this.Controls.Clear();
            base.CreateChildControls();
            m_wrappingTable = new Table();
            TableRow tr = new TableRow();
            TableCell td1 = new TableCell();
            TableCell td2 = new TableCell();
            TableCell td3 = new TableCell();
            tr.Cells.Add(td1);
            tr.Cells.Add(td2);
            tr.Cells.Add(td3);
            m_wrappingTable.Rows.Add(tr);
            this.Controls.Add(m_wrappingTable);
            m_wrappingTable.BorderWidth = Unit.Pixel(0);

            m_wrappingTable.CellPadding = 0;
            m_wrappingTable.CellSpacing = 0;


            m_isNullButton = new LinkButton();
            td1.Controls.Add(m_isNullButton);

            m_dateTimeWrapper = new HtmlDiv();
            td2.Controls.Add(m_dateTimeWrapper);
            m_dateTimeCtrl = new DateTimeControl();
            // With the hidden flag at "1" the control starts empty; this date only matters as what
            // the picker shows once the user switches to a set date.
            m_dateTimeCtrl.SelectedDate = DateTime.Now;
            m_dateTimeCtrl.Enabled = true;
            m_dateTimeWrapper.Controls.Add(m_dateTimeCtrl);


            m_btnClear = new ImageButton();
            // Fixed IDs keep posted values bound to the same children across postbacks, and
            // INamingContainer prefixes them with this control's ID so several instances on one
            // page do not clash.
            m_btnClear.ID = "DTAC_ToggelButton";
            m_btnClear.ToolTip = ResMgr.GetString("txtstr_tooltip");
            m_btnClear.ImageUrl = "/Brareza/Images/icn20Delete.gif";
            td3.Controls.Add(m_btnClear);

            m_hiddenIsNull = new HtmlInputHidden();
            m_hiddenIsNull.ID = "DTAC_HiddenCtrl";
            // "1" marks the empty state; Value treats any value other than "0" as empty.
            m_hiddenIsNull.Value = "1";
            this.Controls.Add(m_hiddenIsNull);

            // Marking children as created stops EnsureChildControls from calling this method
            // again.
            ChildControlsCreated = true;
        }

        /// <summary>
        /// holds the date time. if it is null date time.min value is returned
        /// </summary>
        public DateTime Value
        {
            get
            {
                EnsureChildControls();
                // Example: flag "0" with picker date 2030-01-05 throws
                // InvalidDateTimeRangeException; flag "1" returns DateTime.MinValue whatever the
                // picker holds.
                return m_hiddenIsNull.Value == "0" ?
                    (IsValidDateTime(m_dateTimeCtrl.SelectedDate) ? m_dateTimeCtrl.SelectedDate :
                        throw new InvalidDateTimeRangeException(
                        string.Format(m_resMgr.GetString("err_DateRange"), m_dateTimeCtrl.SelectedDate)))
                    : DateTime.MinValue;
            }
            set
            {
                EnsureChildControls();
                // DateTime.MinValue is the empty sentinel, so assigning it clears the control
                // instead of being range-checked.
                if (value != DateTime.MinValue)
                {
                    if (IsValidDateTime(value))
                    {
                        m_dateTimeCtrl.SelectedDate = value;
                        m_hiddenIsNull.Value = "0";
                    }
                    else
                    {
                        throw new InvalidDateTimeRangeException(
                            string.Format(m_resMgr.GetString("err_DateRange"), value));
                    }
                }
                else
                {
                    // The picker is reset to now so a later switch to a set date starts from the
                    // current time rather than a stale value.
                    m_dateTimeCtrl.SelectedDate = DateTime.Now;
                    m_hiddenIsNull.Value = "1";
                }
            }
        }

        protected override void OnPreRender(EventArgs e)
        {
            m_isNullButton.Text = Escaping.Escape(m_emptyLinkMesssage, EscapeFor.HTML);
            string contactBaseUrl = "/Brareza/AssetContractCommon";
            // The script file is registered once per page, however many instances render.
            if (!Page.ClientScript.IsClientScriptIncludeRegistered("toggelDTPicker"))
            {
                Page.ClientScript.RegisterClientScriptInclude(
                    "toggelDTPicker", string.Format("{0}/Include/DateTimeAttributeControl.js", contactBaseUrl));
            }
            // The clear button passes '1' to mark empty and the empty link passes "0" to mark set;
            // both return false so the click stays in the browser and causes no postback.
            m_btnClear.OnClientClick =
                string.Format(
                    "enableDTPickerById('{0}', '{1}', '{2}', '{3}', '1'); return false;",
                    m_dateTimeWrapper.ClientID, m_isNullButton.ClientID, m_btnClear.ClientID, m_hiddenIsNull.ClientID);
            m_isNullButton.Attributes["onclick"] =
                string.Format("enableDTPickerById(\"{0}\", \"{1}\", \"{2}\", \"{3}\", \"0\"); return false;",
                    m_dateTimeWrapper.ClientID, m_isNullButton.ClientID, m_btnClear.ClientID, m_hiddenIsNull.ClientID);

            // Keyed by this control's ClientID, so each instance registers its own initialisation
            // call once, letting the script show the view that matches the hidden flag on load.
            Page.ClientScript.RegisterStartupScript(
                GetType(),
                this.ClientID,
                string.Format("<script type='text/javascript'>initDTPicker('{0}', '{1}', '{2}', '{3}'); </script>",
                    m_dateTimeWrapper.ClientID, m_isNullButton.ClientID, m_hiddenIsNull.ClientID,
                    m_btnClear.ClientID));
            base.OnPreRender(e);
        }

        /// <summary>
        /// checks if supplied date is in db ranbge
        /// </summary>
        /// <param name="dateTime"></param>
        /// <returns></returns>
        public static bool IsValidDateTime(DateTime dateTime)
        {
            // Range check shared by both sides of Value; 1909-01-01 passes, 1908-12-31 fails.
            return dateTime >= MIN_VALID_DATE && dateTime < MAX_VALID_DATE;
        }

        /// <summary>
        /// InvalidDateTimeRangeException
        /// </summary>
        public class InvalidDateTimeRangeException : BrireRenException
        {
            /// <summary>
            /// InvalidDateTimeRangeException
            /// </summary>
            /// <param name="message"></param>
            public InvalidDateTimeRangeException(string message) : base(message)
            {
            }
            /// <summary>
            /// InvalidDateTimeRangeException
            /// </summary>
            /// <param name="message"></param>
            /// <param name="inner"></param>
            public InvalidDateTimeRangeException(string message, Exception inner) : base(message, inner)
            {
            }
        }
    }
}
