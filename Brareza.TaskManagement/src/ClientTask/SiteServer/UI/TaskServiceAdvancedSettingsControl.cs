/*
 * Renders and edits the advanced part of a task-service configuration policy as an ASP.NET web
 * control. The host calls OnLoadPolicy to copy the policy's Config values into text boxes and a
 * checkbox, and OnSavePolicy to parse them back. On save, each field is validated and written into
 * policy.Config in a fixed order, and an ArgumentOutOfRangeException or ArgumentException stops
 * the save. Child controls are built once, through CreateChildControls, into a stack of layout
 * tables. In OnPreRender, localized captions are set and client script is attached: every input
 * triggers a page-level change-confirmation function, and a reset button fills the inputs with
 * default values in the browser without posting back.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Globalization;
using System.Runtime.CompilerServices;
using Brareza.NS.ItemManagement;
using Brareza.TaskManagement.ClientTask.SiteServer.Policies;
using Brareza.TaskManagement.Common.ClientTask.SiteServer;
using Brareza.TaskManagement.UI;
using Brareza.TaskManagement.UI.Controls;
using Brareza.TaskManagement.UI.PolicyControls;

using Brareza.DotNetLib;
using Brareza.DotNetLib.Threading;
using Brareza.DotNetLib.UI.Web;
using Brareza.NS;
using Brareza.WebControls;
using System.Data;
using System.Drawing;


namespace Brareza.TaskManagement.ClientTask.SiteServer.UI
{
	/// <summary>
	/// Implements the policy-edit contract. INamingContainer prefixes every child ClientID with
	/// this control's ID, so the generated script can find each input by a unique element ID.
	/// </summary>
	internal class TaskServiceAdvancedSettingsControl : WebControl, INamingContainer, ITaskManagementPolicyEditControlV2
	{
        #region "Controls"

        /// <summary>
        /// Emits a line break before the section heading. It is added to Controls first, so it
        /// renders above the group.
        /// </summary>
        private readonly Literal m_literalSpacingGroupAdvanced = new Literal() { ID = "m_literalSpacingGroupAdvanced", Text = "<br>" };
        /// <summary>
        /// Section heading whose Body receives every layout table below. Its heading text is set in
        /// ConfigureControls.
        /// </summary>
        private readonly SectionHeadingGroupControl m_groupAdvanced = new SectionHeadingGroupControl { ID = "m_groupAdvanced" };
        /// <summary>
        /// Gray explanatory note shown at the top of the group. Its text is assigned at prerender
        /// from resources.
        /// </summary>
        private readonly Label m_labelNoteAdvanced = new Label {ID = "m_labelNoteAdvanced ", ForeColor = Color.Gray};
        /// <summary>
        /// Wraps the note between two spacer rows.
        /// </summary>
        private readonly Table m_tableNoteAdvancedLayout = new Table { ID = "m_tableNoteAdvancedLayout", CellPadding = TableDefCellPadding, CellSpacing = TableDefCellSpacing };


        private readonly Table m_tableAdvancedLayout = new Table { ID = "m_tableAdvancedLayout", CellPadding = TableDefCellPadding, CellSpacing = TableDefCellSpacing };
        /// <summary>
        /// Holds only the strict-limit checkbox, followed by a spacer row.
        /// </summary>
        private readonly Table m_tableAdvancedChecksLayout = new Table { ID = "m_tableAdvancedChecksLayout", CellPadding = TableDefCellPadding, CellSpacing = TableDefCellSpacing };
        /// <summary>
        /// The input fields are internal rather than private, so other code in the assembly can
        /// read or set them directly. The label fields stay private.
        /// </summary>
        internal readonly CheckBox m_checkLimitMaxClientsCountStrictly = new CheckBox { ID = "m_checkLimitMaxClientsCountStrictly" };
        private readonly Label m_labelClientInactivityTimeoutMin = new Label { ID = "m_labelClientInactivityTimeoutMin" };
        private readonly Label m_labelMinutesClientInactivityTimeoutMin = new Label { ID = "m_labelMinutesClientInactivityTimeoutMin" };
        /// <summary>
        /// All numeric boxes share the 50-pixel ControlDefWidth. When loading, their text is always
        /// written with the invariant culture.
        /// </summary>
        internal readonly TextBox m_textClientInactivityTimeoutMin = new TextBox { ID = "m_textClientInactivityTimeoutMin", Width = ControlDefWidth };
        private readonly Label m_labelTaskInstancesPerMachine = new Label { ID = "m_labelTaskInstancesPerMachine" };
        internal readonly TextBox m_textTaskInstancesPerMachine = new TextBox { ID = "m_textTaskInstancesPerMachine", Width = ControlDefWidth };
        private readonly Label m_labelCacheRelease = new Label { ID = "m_labelCacheRelease" };
        private readonly Label m_labelSecondsCacheRelease = new Label { ID = "m_labelSecondsCacheRelease" };
        internal readonly TextBox m_textCacheRelease = new TextBox { ID = "m_textCacheRelease", Width = ControlDefWidth };
        private readonly Label m_labelCleanupInterval = new Label { ID = "m_labelCleanupInterval" };
        private readonly Label m_labelSecondsCleanupInterval = new Label { ID = "m_labelSecondsCleanupInterval" };
        internal readonly TextBox m_textCleanupInterval = new TextBox { ID = "m_textCleanupInterval", Width = ControlDefWidth };       
        private readonly Label m_labelMaxTaskInstanceRequestQuery = new Label { ID = "m_labelMaxTaskInstanceRequestQuery" };
        internal readonly TextBox m_textMaxTaskInstanceRequestQuery = new TextBox { ID = "m_textMaxTaskInstanceRequestQuery", Width = ControlDefWidth };
        private readonly Label m_labelMaxTaskInstanceRequest = new Label { ID = "m_labelMaxTaskInstanceRequest" };
        internal readonly TextBox m_textMaxTaskInstanceRequests = new TextBox { ID = "m_textMaxTaskInstanceRequests", Width = ControlDefWidth };
        private readonly Label m_labelMaxThreads = new Label { ID = "m_labelMaxThreads" };
        internal readonly TextBox m_textMaxThreads = new TextBox { ID = "m_textMaxThreads", Width = ControlDefWidth };
        private readonly Label m_labelMaxTerminatingTaskThreads = new Label { ID = "m_labelMaxTerminatingTaskThreads" };
        internal readonly TextBox m_textMaxTerminatingTaskThreads = new TextBox { ID = "m_textMaxTerminatingTaskThreads", Width = ControlDefWidth };
        private readonly Label m_labelMaxServerTaskThreads = new Label { ID = "m_labelMaxServerTaskThreads" };
        internal readonly TextBox m_textMaxServerTaskThreads = new TextBox { ID = "m_textMaxServerTaskThreads", Width = ControlDefWidth };
        private readonly Label m_labelMaxClientTaskThreads = new Label { ID = "m_labelMaxClientTaskThreads" };
        internal readonly TextBox m_textMaxClientTaskThreads = new TextBox { ID = "m_textMaxClientTaskThreads", Width = ControlDefWidth };
        /// <summary>
        /// Besides hosting the reset button, this table's ClientID is used to name the generated
        /// reset script function.
        /// </summary>
        private readonly Table m_tableBtnResetAdvancedLayout = new Table { ID = "m_tableBtnResetAdvancedLayout", CellPadding = TableDefCellPadding, CellSpacing = TableDefCellSpacing };


        /// <summary>
        /// Holds the preferred host label and text box in a three-by-three grid, with spacer rows
        /// above and below.
        /// </summary>
        private readonly Table m_tablePreferredTsHost = new Table { ID = "m_tableServerChecksLayout", CellPadding = TableDefCellPadding, CellSpacing = TableDefCellSpacing };
        private readonly Label m_labelPreferredTsHost = new Label { ID = "m_labelPreferredTsHost " };
        /// <summary>
        /// At 400 pixels it is wider than the numeric boxes, because it holds a host string rather
        /// than a number.
        /// </summary>
        internal readonly TextBox m_textPreferredTsHost = new TextBox { ID = "m_textPreferredTsHost ", Width = 400 };


        /// <summary>
        /// ConfigureControls gives it an onclick that runs the reset script and cancels the
        /// postback.
        /// </summary>
        private readonly Button m_btnResetAdvancedToDefault = new Button { ID = "m_btnResetAdvancedToDefault" };
      
        #endregion




        /// <summary>
        /// Unit.Pixel(50) is the width given to each numeric text box.
        /// </summary>
        private static readonly Unit ControlDefWidth = Unit.Pixel(50);

        /// <summary>
        /// Padding and spacing are zero, so the tables stay tight. Explicit spacer cells sized by
        /// OffsetText and OffsetTopBottomControl provide the gaps instead.
        /// </summary>
        private const int TableDefCellPadding = 0;
        private const int TableDefCellSpacing = 0;
   
        /// <summary>
        /// Offset of the left edge of the text box in a Text/TextBox pair
        /// </summary>
        private static readonly Unit OffsetText = new Unit(8);

        /// <summary>
        /// Offset of the bottom edge of a checkbox from its table row
        /// </summary>
        private static readonly Unit OffsetTopBottomControl = new Unit(5);

    
        /// <summary>
        /// Default-constructed configuration whose property values serve as the defaults written by
        /// the client reset script. It is static, shared by all instances, and only read in this
        /// class.
        /// </summary>
        internal static readonly TaskServiceConfiguration DefaultSettings = new TaskServiceConfiguration();

        /// <summary>
        /// Key of the boolean core setting that IsAdvancedSettingsAllowed reads.
        /// </summary>
        internal const string VariableNameAdvancedSettings = "TaskServiceAdvancedSettingsAllowed";

        /// <summary>
        /// The full int range. It is used only as the bounds in error messages for fields that get
        /// no check beyond parsing.
        /// </summary>
        internal const int DefMinAdvancedSettings = int.MinValue;
        internal const int DefMaxAdvancedSettings = int.MaxValue;

        /// <summary>
        /// Minutes, from 1 to 1440 (one minute up to 24 hours), both inclusive.
        /// </summary>
        internal const int DefMinClientInactivityTimeout = 1;
        internal const int DefMaxClientInactivityTimeout = 1440;

        /// <summary>
        /// Seconds. The parsed value is an int, so it can never exceed int.MaxValue; only the
        /// 30-second minimum actually rejects input.
        /// </summary>
        internal const int DefMinCacheReleaseSec = 30;
        internal const int DefMaxCacheReleaseSec = int.MaxValue;

        /// <summary>
        /// Seconds; 300 is five minutes. As with cache release, the upper bound never rejects a
        /// parsed int.
        /// </summary>
        internal const int DefMinCleanupIntervalSec = 300;
        internal const int DefMaxCleanupIntervalSec = int.MaxValue;

        
        /// <summary>
        /// Last policy passed in by the host; every interface method overwrites it. The load and
        /// save paths work on the value just assigned.
        /// </summary>
        private TaskServiceConfigurationPolicy _policy;



        /// <summary>
        /// Reads the boolean core setting named by VariableNameAdvancedSettings.
        /// </summary>
        internal static bool IsAdvancedSettingsAllowed()
        {
            // The false argument is the result returned when the setting is absent.
            return Brareza.NS.Configuration.Core.Settings.GetBool(VariableNameAdvancedSettings, false);
        }


		/// <summary>
		/// Calls EnsureChildControls so the child controls exist during the load phase. ASP.NET's
		/// ChildControlsCreated flag makes CreateChildControls run at most once per request, even
		/// though OnLoadPolicy calls EnsureChildControls too.
		/// </summary>
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			EnsureChildControls();
		}

        /// <summary>
        /// Configuration waits until prerender, when the control tree and its ClientIDs are settled
        /// and any load or save work in the request is done.
        /// </summary>
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            // Runs on every request, so captions and script are present on postbacks as well as
            // the first render.
            ConfigureControls();
        }

        private void ConfigureControls()
        {
            // Captions that do not depend on the policy are set here. The per-field captions are
            // set in InitializeAdvancedSettings instead.
            m_groupAdvanced.SectionHeading.Text = Resources.GetString("advancedSettings");
            m_labelNoteAdvanced.Text = Resources.GetString("noteTaskServiceAdvancedSettings");
            m_btnResetAdvancedToDefault.Text = Resources.GetString("resetAdvancedSettingsToDefault");

            string sQuestion = Resources.GetString("confirmTaskServiceAdvancedSettings");
            // Builds a call of the form <PageClientID>_RequestChangesConfirmation("question"); to
            // a function expected on the page, named after the page's ClientID. The localized
            // question is placed inside the double quotes.
            string jsCall = Page.ClientID + "_RequestChangesConfirmation(\"" + sQuestion + "\");";

            // The checkbox reacts to clicks and the text boxes to key presses, so any user edit
            // invokes the same confirmation call.
            m_checkLimitMaxClientsCountStrictly.Attributes.Add("onclick", jsCall);
            m_textClientInactivityTimeoutMin.Attributes.Add("onkeydown", jsCall);
            m_textTaskInstancesPerMachine.Attributes.Add("onkeydown", jsCall);
            m_textCacheRelease.Attributes.Add("onkeydown", jsCall);
            m_textCleanupInterval.Attributes.Add("onkeydown", jsCall);
            m_textMaxTaskInstanceRequestQuery.Attributes.Add("onkeydown", jsCall);
            m_textMaxTaskInstanceRequests.Attributes.Add("onkeydown", jsCall);
            m_textMaxThreads.Attributes.Add("onkeydown", jsCall);
            m_textMaxTerminatingTaskThreads.Attributes.Add("onkeydown", jsCall);
            m_textMaxServerTaskThreads.Attributes.Add("onkeydown", jsCall);
            m_textMaxClientTaskThreads.Attributes.Add("onkeydown", jsCall);
            m_textPreferredTsHost.Attributes.Add("onkeydown", jsCall);




            // Script buffer taken from a shared cache with 2048 as its size argument, rather than
            // allocated fresh.
            ICachedStringBuilder jsFunction = Brareza.DotNetLib.Threading.StringBuilderCache.Get(2048);

            // The block carries its own script tags, because the three-argument
            // RegisterClientScriptBlock overload used below does not add them.
            jsFunction.AppendLine("<script language='javascript'>");
            // The function name is the reset table's ClientID followed by _ResetToDefault. The
            // button's onclick at the end of this method must use exactly the same name.
            jsFunction.AppendLine("function " + m_tableBtnResetAdvancedLayout.ClientID + "_ResetToDefault()");
            jsFunction.AppendLine("{");

            // Each line writes one default into its text box by element ID. Numbers use the
            // invariant culture, so the browser gets plain digits: a default of 1500 is emitted as
            // value="1500", with no group separator.
            jsFunction.AppendLine(" document.getElementById(\"" + m_textTaskInstancesPerMachine.ClientID + "\").value=\"" + DefaultSettings.MaxTaskInstancesPerMachine.ToString(CultureInfo.InvariantCulture) + "\";");
            jsFunction.AppendLine(" document.getElementById(\"" + m_textCacheRelease.ClientID + "\").value=\"" + DefaultSettings.CacheReleaseSec.ToString(CultureInfo.InvariantCulture) + "\";");
            jsFunction.AppendLine(" document.getElementById(\"" + m_textCleanupInterval.ClientID + "\").value=\"" + DefaultSettings.CleanupIntervalSec.ToString(CultureInfo.InvariantCulture) + "\";");
            jsFunction.AppendLine(" document.getElementById(\"" + m_textMaxTaskInstanceRequests.ClientID + "\").value=\"" + DefaultSettings.MaxTaskInstanceRequests.ToString(CultureInfo.InvariantCulture) + "\";");
            jsFunction.AppendLine(" document.getElementById(\"" + m_textMaxTaskInstanceRequestQuery.ClientID + "\").value=\"" + DefaultSettings.MaxTaskInstanceRequestQuery.ToString(CultureInfo.InvariantCulture) + "\";");
            jsFunction.AppendLine(" document.getElementById(\"" + m_textMaxThreads.ClientID + "\").value=\"" + DefaultSettings.MaxThreads.ToString(CultureInfo.InvariantCulture) + "\";");
            jsFunction.AppendLine(" document.getElementById(\"" + m_textMaxTerminatingTaskThreads.ClientID + "\").value=\"" + DefaultSettings.MaxTerminatingTaskThreads.ToString(CultureInfo.InvariantCulture) + "\";");
            jsFunction.AppendLine(" document.getElementById(\"" + m_textMaxServerTaskThreads.ClientID + "\").value=\"" + DefaultSettings.MaxServerTaskThreads.ToString(CultureInfo.InvariantCulture) + "\";");
            jsFunction.AppendLine(" document.getElementById(\"" + m_textMaxClientTaskThreads.ClientID + "\").value=\"" + DefaultSettings.MaxClientTaskThreads.ToString(CultureInfo.InvariantCulture) + "\";");

            // The host default comes from the policy class rather than from DefaultSettings, and
            // is inserted as a string.
            jsFunction.AppendLine(" document.getElementById(\"" + m_textPreferredTsHost.ClientID + "\").value=\"" + TaskServiceConfigurationPolicy.GetDefaultTsWebSite() + "\";");
            jsFunction.AppendLine(" document.getElementById(\"" + m_textClientInactivityTimeoutMin.ClientID + "\").value=\"" + DefaultSettings.ClientInactivityTimeoutMin.ToString(CultureInfo.InvariantCulture) + "\";");
            // The checkbox default is emitted as a JavaScript boolean literal on the checked
            // property, not as a value string.
            jsFunction.AppendLine(" document.getElementById(\"" + m_checkLimitMaxClientsCountStrictly.ClientID + "\").checked=" + (DefaultSettings.LimitMaxClientsCountStrictly ? "true" : "false") + ";");
            // After filling the defaults, the reset also runs the change-confirmation call, just
            // as a manual edit would.
            jsFunction.AppendLine(jsCall);


            jsFunction.AppendLine("};");

            jsFunction.AppendLine("</script>");

            // Registered under the key (typeof(string), this control's ClientID). ASP.NET emits a
            // block for a given type and key only once per page, so a repeated registration in the
            // same request is ignored.
            Page.ClientScript.RegisterClientScriptBlock(typeof(string), ClientID, jsFunction.ToString());

            // Returning false from onclick stops the button's postback. The reset therefore
            // changes only browser-side values, and nothing reaches the policy until the host
            // saves.
            m_btnResetAdvancedToDefault.Attributes.Add("onclick", m_tableBtnResetAdvancedLayout.ClientID + "_ResetToDefault(); return false;");
        }

        /// <summary>
        /// Builds the control tree; the EnsureChildControls calls in OnLoad and OnLoadPolicy lead
        /// here.
        /// </summary>
        protected override void CreateChildControls()
        {
            base.CreateChildControls();
            CreateControls();
        }

        private void CreateControls()
        {
            // The order of Controls.Add is the render order: spacer, then the group, whose Body
            // stacks the note, checkbox, numeric grid, host row and reset button.
            Controls.Add(m_literalSpacingGroupAdvanced);

            Controls.Add(m_groupAdvanced);
            m_groupAdvanced.Body.Controls.Add(m_tableNoteAdvancedLayout);

            // As the indexing shows, SetupTable takes columns as its second argument and rows as
            // its third. Here that is one column and three rows, with the note in the middle row
            // between two spacer rows.
            TableHelper.SetupTable(m_tableNoteAdvancedLayout, 1, 3);
            m_tableNoteAdvancedLayout.Rows[0].Cells[0].Height = OffsetTopBottomControl;
            m_tableNoteAdvancedLayout.Rows[1].Cells[0].Controls.Add(m_labelNoteAdvanced);
            m_tableNoteAdvancedLayout.Rows[2].Cells[0].Height = OffsetTopBottomControl;



            // MaxClientsCountStrictly
            m_groupAdvanced.Body.Controls.Add(m_tableAdvancedChecksLayout);
            // One column and two rows: the checkbox, then a spacer row.
            TableHelper.SetupTable(m_tableAdvancedChecksLayout, 1, 2);
            m_tableAdvancedChecksLayout.Rows[0].Cells[0].Controls.Add(m_checkLimitMaxClientsCountStrictly);
            m_tableAdvancedChecksLayout.Rows[1].Cells[0].Height = OffsetTopBottomControl;

            // Advanced Section
            m_groupAdvanced.Body.Controls.Add(m_tableAdvancedLayout);

            // Five columns by ten rows. The columns are label, spacer, text box, spacer and unit
            // caption, and rows 0 to 9 each hold one setting. Widths set on row 0's spacer cells
            // size those columns for the whole table.
            TableHelper.SetupTable(m_tableAdvancedLayout, 5, 5 * 2);
            m_tableAdvancedLayout.Rows[0].Cells[1].Width = OffsetText;
            m_tableAdvancedLayout.Rows[0].Cells[3].Width = OffsetText;

            // Only the inactivity, cache release and cleanup rows fill column 4 with a unit
            // caption; the other rows leave it empty.
            m_tableAdvancedLayout.Rows[0].Cells[0].Controls.Add(m_labelClientInactivityTimeoutMin);
            m_tableAdvancedLayout.Rows[0].Cells[2].Controls.Add(m_textClientInactivityTimeoutMin);
            m_tableAdvancedLayout.Rows[0].Cells[4].Controls.Add(m_labelMinutesClientInactivityTimeoutMin);

            m_tableAdvancedLayout.Rows[1].Cells[0].Controls.Add(m_labelTaskInstancesPerMachine);
            m_tableAdvancedLayout.Rows[1].Cells[2].Controls.Add(m_textTaskInstancesPerMachine);

            m_tableAdvancedLayout.Rows[2].Cells[0].Controls.Add(m_labelCacheRelease);
            m_tableAdvancedLayout.Rows[2].Cells[2].Controls.Add(m_textCacheRelease);
            m_tableAdvancedLayout.Rows[2].Cells[4].Controls.Add(m_labelSecondsCacheRelease);

            m_tableAdvancedLayout.Rows[3].Cells[0].Controls.Add(m_labelCleanupInterval);
            m_tableAdvancedLayout.Rows[3].Cells[2].Controls.Add(m_textCleanupInterval);
            m_tableAdvancedLayout.Rows[3].Cells[4].Controls.Add(m_labelSecondsCleanupInterval);

            m_tableAdvancedLayout.Rows[4].Cells[0].Controls.Add(m_labelMaxTaskInstanceRequest);
            m_tableAdvancedLayout.Rows[4].Cells[2].Controls.Add(m_textMaxTaskInstanceRequests);

            m_tableAdvancedLayout.Rows[5].Cells[0].Controls.Add(m_labelMaxTaskInstanceRequestQuery);
            m_tableAdvancedLayout.Rows[5].Cells[2].Controls.Add(m_textMaxTaskInstanceRequestQuery);

            m_tableAdvancedLayout.Rows[6].Cells[0].Controls.Add(m_labelMaxThreads);
            m_tableAdvancedLayout.Rows[6].Cells[2].Controls.Add(m_textMaxThreads);

            m_tableAdvancedLayout.Rows[7].Cells[0].Controls.Add(m_labelMaxTerminatingTaskThreads);
            m_tableAdvancedLayout.Rows[7].Cells[2].Controls.Add(m_textMaxTerminatingTaskThreads);

            m_tableAdvancedLayout.Rows[8].Cells[0].Controls.Add(m_labelMaxServerTaskThreads);
            m_tableAdvancedLayout.Rows[8].Cells[2].Controls.Add(m_textMaxServerTaskThreads);

            m_tableAdvancedLayout.Rows[9].Cells[0].Controls.Add(m_labelMaxClientTaskThreads);
            m_tableAdvancedLayout.Rows[9].Cells[2].Controls.Add(m_textMaxClientTaskThreads);



            // Appended after the numeric grid, so the host row renders below it.
            m_groupAdvanced.Body.Controls.Add(m_tablePreferredTsHost);
            // Three columns by three rows. The label, an 8-pixel spacer and the text box sit in
            // the middle row.
            TableHelper.SetupTable(m_tablePreferredTsHost, 3, 3);
            m_tablePreferredTsHost.Rows[0].Cells[0].Height = OffsetTopBottomControl;
            m_tablePreferredTsHost.Rows[1].Cells[0].Controls.Add(m_labelPreferredTsHost);
            m_tablePreferredTsHost.Rows[1].Cells[1].Width = OffsetText;
            m_tablePreferredTsHost.Rows[1].Cells[2].Controls.Add(m_textPreferredTsHost);
            m_tablePreferredTsHost.Rows[2].Cells[0].Height = OffsetTopBottomControl;



            // Reset Advanced Settings to Default
            m_groupAdvanced.Body.Controls.Add(m_tableBtnResetAdvancedLayout);
            // One column and three rows, with the button in the middle row between spacers.
            TableHelper.SetupTable(m_tableBtnResetAdvancedLayout, 1, 3);
            // The int converts implicitly to a FontUnit of 9 points.
            m_btnResetAdvancedToDefault.Font.Size = 9;
            m_tableBtnResetAdvancedLayout.Rows[0].Cells[0].Height = OffsetTopBottomControl;
            m_tableBtnResetAdvancedLayout.Rows[1].Cells[0].Controls.Add(m_btnResetAdvancedToDefault);
            m_tableBtnResetAdvancedLayout.Rows[2].Cells[0].Height = OffsetTopBottomControl;
        }

        #region ITaskManagementPolicyEditControlV2 Members

        /// <summary>
        /// Returns the runtime type name, so a derived class reports its own name.
        /// </summary>
        public string ControlDescription
        {
            get { return GetType().Name; }
        }

        /// <summary>
        /// Only stores the policy; the inputs are filled later by OnLoadPolicy. The cast throws
        /// InvalidCastException for a non-null item of any other type, and every interface method
        /// here uses the same cast.
        /// </summary>
        public void Initialize(IItem policy)
        {
            _policy = (TaskServiceConfigurationPolicy)policy;
        }

        /// <summary>
        /// Ensures the controls exist before writing into them, then fills every caption and input
        /// from the policy.
        /// </summary>
        public void OnLoadPolicy(IItem policy)
        {
            _policy = (TaskServiceConfigurationPolicy)policy;
            EnsureChildControls();
            InitializeAdvancedSettings(_policy);
        }

        /// <summary>
        /// Captions and values are set together here, so the per-field labels stay empty until a
        /// policy is loaded. Integers are written with the invariant culture, and the host string
        /// is copied as is.
        /// </summary>
        private void InitializeAdvancedSettings(TaskServiceConfigurationPolicy policy)
        {
            m_labelTaskInstancesPerMachine.Text = Resources.GetString("maxTaskInstancesPerMachine");
            m_textTaskInstancesPerMachine.Text = policy.Config.MaxTaskInstancesPerMachine.ToString(CultureInfo.InvariantCulture);

            string sSeconds = Resources.GetString("seconds");
            string sMinutes = Resources.GetString("minutes");


            m_checkLimitMaxClientsCountStrictly.Text = Resources.GetString("limitMaxClientsCountStrictly");
            m_checkLimitMaxClientsCountStrictly.Checked = policy.Config.LimitMaxClientsCountStrictly;

            m_labelClientInactivityTimeoutMin.Text = Resources.GetString("clientInactivityTimeoutMin");
            m_labelMinutesClientInactivityTimeoutMin.Text = sMinutes;
            m_textClientInactivityTimeoutMin.Text = policy.Config.ClientInactivityTimeoutMin.ToString(CultureInfo.InvariantCulture);

            m_labelCacheRelease.Text = Resources.GetString("cacheReleaseSec");
            m_labelSecondsCacheRelease.Text = sSeconds;
            m_textCacheRelease.Text = policy.Config.CacheReleaseSec.ToString(CultureInfo.InvariantCulture);

            m_labelCleanupInterval.Text = Resources.GetString("cleanupIntervalSec");
            m_labelSecondsCleanupInterval.Text = sSeconds;
            m_textCleanupInterval.Text = policy.Config.CleanupIntervalSec.ToString(CultureInfo.InvariantCulture);

            m_labelMaxTaskInstanceRequest.Text = Resources.GetString("maxTaskInstanceRequests");
            m_textMaxTaskInstanceRequests.Text = policy.Config.MaxTaskInstanceRequests.ToString(CultureInfo.InvariantCulture);

            m_labelMaxTaskInstanceRequestQuery.Text = Resources.GetString("maxTaskInstanceRequestQuery");
            m_textMaxTaskInstanceRequestQuery.Text = policy.Config.MaxTaskInstanceRequestQuery.ToString(CultureInfo.InvariantCulture);

            m_labelMaxThreads.Text = Resources.GetString("maxThreads");
            m_textMaxThreads.Text = policy.Config.MaxThreads.ToString(CultureInfo.InvariantCulture);

            m_labelMaxTerminatingTaskThreads.Text = Resources.GetString("maxTerminatingTaskThreads");
            m_textMaxTerminatingTaskThreads.Text = policy.Config.MaxTerminatingTaskThreads.ToString(CultureInfo.InvariantCulture);

            m_labelMaxServerTaskThreads.Text = Resources.GetString("maxServerTaskThreads");
            m_textMaxServerTaskThreads.Text = policy.Config.MaxServerTaskThreads.ToString(CultureInfo.InvariantCulture);

            m_labelMaxClientTaskThreads.Text = Resources.GetString("maxClientTaskThreads");
            m_textMaxClientTaskThreads.Text = policy.Config.MaxClientTaskThreads.ToString(CultureInfo.InvariantCulture);


            m_labelPreferredTsHost.Text = Resources.GetString("preferredHost");
            m_textPreferredTsHost.Text = policy.Config.TsWebSite;
        }

        /// <summary>
        /// Parses and validates the inputs into policy.Config. Any exception thrown by a validator
        /// propagates to the caller.
        /// </summary>
        public void OnSavePolicy(IItem policy)
        {
            _policy = (TaskServiceConfigurationPolicy)policy;
            ValidateAndApplySettings(_policy);
        }

        /// <summary>
        /// Overridable; this base version only stores the policy.
        /// </summary>
        public virtual void OnPolicySaved(IItem policy)
        {
            _policy = (TaskServiceConfigurationPolicy)policy;
        }

 
        /// <summary>
        /// Fields are validated in this order, and each one is written into policy.Config as soon
        /// as it passes. If a later field throws, the earlier fields are already changed while the
        /// rest keep their old values. For example, a valid inactivity timeout with a cache release
        /// of 10 stores the new timeout, then throws for cache release before any later field is
        /// read.
        /// </summary>
        private  void ValidateAndApplySettings(TaskServiceConfigurationPolicy policy)
        {
            ValidateAndApplyClientInactivityTimeoutMin(policy);
            ValidateAndApplyTaskInstancesPerMachine(policy);
            ValidateAndApplyCacheReleaseSec(policy);
            ValidateAndApplyCleanupIntervalSec(policy);
            ValidateAndApplyMaxTaskInstanceRequests(policy);
            ValidateAndApplyMaxTaskInstanceRequestQuery(policy);
            ValidateAndApplyMaxThreads(policy);
            ValidateAndApplyMaxTerminatingTaskThreads(policy);
            ValidateAndApplyMaxServerTaskThreads(policy);
            ValidateAndApplyMaxClientTaskThreads(policy);
            ValidateAndApplyPreferredTsHost(policy);

            // The checkbox needs no validation and is applied only after every text field has
            // passed.
            policy.Config.LimitMaxClientsCountStrictly = m_checkLimitMaxClientsCountStrictly.Checked;
        }


        /// <summary>
        /// Fetches the localized format string on each access. The range validators pass the
        /// minimum and maximum as its two format arguments.
        /// </summary>
        internal static string MessageInvalidClientInactivityTimeoutMin
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining), System.Runtime.TargetedPatchingOptOut("Performance critical")]
            get { return Resources.GetString("invalidClientInactivityTimeoutMin"); }
        }

        /// <summary>
        /// Example: " 45 " trims to 45 and is stored; "0" or "1441" fails the range check; "abc",
        /// an empty box or a number beyond the int range fails int.Parse and is reported with the
        /// same message.
        /// </summary>
        internal void ValidateAndApplyClientInactivityTimeoutMin(TaskServiceConfigurationPolicy policy)
        {
            try
            {
                int val = int.Parse(m_textClientInactivityTimeoutMin.Text.Trim());
                // The ArgumentOutOfRangeException overload taking a string and an Exception treats
                // the string as the message, not the parameter name, and attaches a placeholder
                // inner exception.
                if (val < DefMinClientInactivityTimeout || val > DefMaxClientInactivityTimeout)
                    throw new ArgumentOutOfRangeException(string.Format(MessageInvalidClientInactivityTimeoutMin, DefMinClientInactivityTimeout, DefMaxClientInactivityTimeout), new Exception());
                policy.Config.ClientInactivityTimeoutMin = val;
            }
            catch (ArgumentOutOfRangeException)
            {
                // Rethrows the range error unchanged, so the general handler below does not wrap
                // it again.
                throw;
            }
            catch (Exception)
            {
                // Parse errors (FormatException, OverflowException) and any other failure map to
                // the same message and exception type, so callers see one kind of error per field.
                throw new ArgumentOutOfRangeException(string.Format(MessageInvalidClientInactivityTimeoutMin, DefMinClientInactivityTimeout, DefMaxClientInactivityTimeout), new Exception());
            }
        }



        internal static string MessageInvalidMaxTaskInstancesPerMachine
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining), System.Runtime.TargetedPatchingOptOut("Performance critical")]
            get { return Resources.GetString("invalidMaxTaskInstancesPerMachine"); }
        }

        /// <summary>
        /// No range check: any value int.Parse accepts, including zero or negatives, is stored.
        /// Failures report the full int range as bounds.
        /// </summary>
        internal void ValidateAndApplyTaskInstancesPerMachine(TaskServiceConfigurationPolicy policy)
        {
            try
            {
                policy.Config.MaxTaskInstancesPerMachine = int.Parse(m_textTaskInstancesPerMachine.Text.Trim());
            }
            catch (Exception)
            {
                throw new ArgumentOutOfRangeException(string.Format(MessageInvalidMaxTaskInstancesPerMachine, DefMinAdvancedSettings, DefMaxAdvancedSettings), new Exception());
            }
        }

        internal static string MessageInvalidCacheReleaseSec
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining), System.Runtime.TargetedPatchingOptOut("Performance critical")]
            get { return Resources.GetString("invalidCacheReleaseSec"); }
        }


        /// <summary>
        /// Same pattern as the inactivity timeout, with a 30-second minimum: 29 is rejected and 30
        /// is stored.
        /// </summary>
        internal void ValidateAndApplyCacheReleaseSec(TaskServiceConfigurationPolicy policy)
        {
            try
            {
                int val = int.Parse(m_textCacheRelease.Text.Trim());
                if (val < DefMinCacheReleaseSec || val > DefMaxCacheReleaseSec)
                    throw new ArgumentOutOfRangeException(string.Format(MessageInvalidCacheReleaseSec, DefMinCacheReleaseSec, DefMaxCacheReleaseSec), new Exception());
                policy.Config.CacheReleaseSec = val;
            }
            catch (ArgumentOutOfRangeException)
            {
                throw;
            }
            catch (Exception)
            {
                throw new ArgumentOutOfRangeException(string.Format(MessageInvalidCacheReleaseSec, DefMinCacheReleaseSec, DefMaxCacheReleaseSec), new Exception());
            }
        }

        internal static string MessageInvalidCleanupIntervalSec
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining), System.Runtime.TargetedPatchingOptOut("Performance critical")]
            get { return Resources.GetString("invalidCleanupIntervalSec"); }
        }


        /// <summary>
        /// Same pattern, with a 300-second minimum: 299 is rejected and 300 is stored.
        /// </summary>
        internal void ValidateAndApplyCleanupIntervalSec(TaskServiceConfigurationPolicy policy)
        {
            try
            {
                int val = int.Parse(m_textCleanupInterval.Text.Trim());
                if (val < DefMinCleanupIntervalSec || val > DefMaxCleanupIntervalSec)
                    throw new ArgumentOutOfRangeException(string.Format(MessageInvalidCleanupIntervalSec, DefMinCleanupIntervalSec, DefMaxCleanupIntervalSec), new Exception());
                policy.Config.CleanupIntervalSec = val;
            }
            catch (ArgumentOutOfRangeException)
            {
                throw;
            }
            catch (Exception)
            {
                throw new ArgumentOutOfRangeException(string.Format(MessageInvalidCleanupIntervalSec, DefMinCleanupIntervalSec, DefMaxCleanupIntervalSec), new Exception());
            }
        }


        internal static string MessageInvalidMaxTaskInstanceRequests
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining), System.Runtime.TargetedPatchingOptOut("Performance critical")]
            get { return Resources.GetString("invalidMaxTaskInstanceRequests"); }
        }

        /// <summary>
        /// Parse only, with no range check, like the per-machine instance count.
        /// </summary>
        internal void ValidateAndApplyMaxTaskInstanceRequests(TaskServiceConfigurationPolicy policy)
        {
            try
            {
                policy.Config.MaxTaskInstanceRequests = int.Parse(m_textMaxTaskInstanceRequests.Text.Trim());
            }
            catch (Exception)
            {
                throw new ArgumentOutOfRangeException(string.Format(MessageInvalidMaxTaskInstanceRequests, DefMinAdvancedSettings, DefMaxAdvancedSettings), new Exception());
            }
        }

        internal static string MessageInvalidMaxTaskInstanceRequestQuery
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining), System.Runtime.TargetedPatchingOptOut("Performance critical")]
            get { return Resources.GetString("invalidMaxTaskInstanceRequestQuery"); }
        }

        /// <summary>
        /// Parse only; a failure reports the full int range as bounds.
        /// </summary>
        internal void ValidateAndApplyMaxTaskInstanceRequestQuery(TaskServiceConfigurationPolicy policy)
        {
            try
            {
                policy.Config.MaxTaskInstanceRequestQuery = int.Parse(m_textMaxTaskInstanceRequestQuery.Text.Trim());
            }
            catch (Exception)
            {
                throw new ArgumentOutOfRangeException(string.Format(MessageInvalidMaxTaskInstanceRequestQuery, DefMinAdvancedSettings, DefMaxAdvancedSettings), new Exception());
            }
        }

        internal static string MessageInvalidMaxThreads
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining), System.Runtime.TargetedPatchingOptOut("Performance critical")]
            get { return Resources.GetString("invalidMaxThreads"); }
        }

        /// <summary>
        /// Parse only. This method and the three thread-count methods below all report failures
        /// with the MaxThreads message.
        /// </summary>
        internal void ValidateAndApplyMaxThreads(TaskServiceConfigurationPolicy policy)
        {
            try
            {
                policy.Config.MaxThreads = int.Parse(m_textMaxThreads.Text.Trim());
            }
            catch (Exception)
            {
                throw new ArgumentOutOfRangeException(string.Format(MessageInvalidMaxThreads, DefMinAdvancedSettings, DefMaxAdvancedSettings), new Exception());
            }
        }

        /// <summary>
        /// Stores any parsed int; a failure uses the MaxThreads message.
        /// </summary>
        internal void ValidateAndApplyMaxTerminatingTaskThreads(TaskServiceConfigurationPolicy policy)
        {
            try
            {
                policy.Config.MaxTerminatingTaskThreads = int.Parse(m_textMaxTerminatingTaskThreads.Text.Trim());
            }
            catch (Exception)
            {
                throw new ArgumentOutOfRangeException(string.Format(MessageInvalidMaxThreads, DefMinAdvancedSettings, DefMaxAdvancedSettings), new Exception());
            }
        }

        internal void ValidateAndApplyMaxServerTaskThreads(TaskServiceConfigurationPolicy policy)
        {
            try
            {
                policy.Config.MaxServerTaskThreads = int.Parse(m_textMaxServerTaskThreads.Text.Trim());
            }
            catch (Exception)
            {
                throw new ArgumentOutOfRangeException(string.Format(MessageInvalidMaxThreads, DefMinAdvancedSettings, DefMaxAdvancedSettings), new Exception());
            }
        }


        internal void ValidateAndApplyMaxClientTaskThreads(TaskServiceConfigurationPolicy policy)
        {
            try
            {
                policy.Config.MaxClientTaskThreads = int.Parse(m_textMaxClientTaskThreads.Text.Trim());
            }
            catch (Exception)
            {
                throw new ArgumentOutOfRangeException(string.Format(MessageInvalidMaxThreads, DefMinAdvancedSettings, DefMaxAdvancedSettings), new Exception());
            }
        }

        /// <summary>
        /// Used without formatting, unlike the numeric messages.
        /// </summary>
        internal static string MessageInvalidPreferredTsHost
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining), System.Runtime.TargetedPatchingOptOut("Performance critical")]
            get { return Resources.GetString("invalidPreferredTsHost"); }
        }

        /// <summary>
        /// Trims the input, checks it with the policy's own validator and stores the trimmed
        /// string. A failure throws ArgumentException rather than ArgumentOutOfRangeException.
        /// ArgumentOutOfRangeException derives from ArgumentException, so a handler that catches
        /// ArgumentException sees every validator failure in this class.
        /// </summary>
        internal void ValidateAndApplyPreferredTsHost(TaskServiceConfigurationPolicy policy)
        {
            string tsWebSite = m_textPreferredTsHost.Text.Trim();
            if (!TaskServiceConfigurationPolicy.ValidateTsWebSite(m_textPreferredTsHost.Text.Trim(), false))
                throw new ArgumentException(MessageInvalidPreferredTsHost);

            // Reached only after validation passes; by then every numeric field has already been
            // written.
            policy.Config.TsWebSite = tsWebSite;
        }

        #endregion





	}
}
