/*
 * Lets an administrator edit a task service configuration policy as a web form with two groups,
 * server values and network ports, plus an optional advanced section. The page lifecycle builds
 * the child controls, and pre-render sets headings and dirty-tracking script hooks. The policy
 * callbacks carry data both ways: OnLoadPolicy copies config values into the text boxes and check
 * boxes, and OnSavePolicy parses, range-checks and writes them back. Each callback also passes the
 * policy on to the advanced control when it exists. After a save, an enabled policy's values are
 * also written to the local configuration files, and the task management service is asked to
 * reload them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Web.UI;
using System.Web.UI.WebControls;
using Brareza.DotNetLib.UI.Web;
using Brareza.NS;
using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;
using Brareza.NS.StandardItems.Policies;
using Brareza.NS.UI.Constants;
using Brareza.NS.Utilities;
using Brareza.TaskManagement.ClientTask.SiteServer.Policies;
using Brareza.TaskManagement.Common;
using Brareza.TaskManagement.Common.Configuration;
using Brareza.TaskManagement.UI.Controls;
using Brareza.TaskManagement.UI.PolicyControls;
using UI = Brareza.NS.UI;

namespace Brareza.TaskManagement.ClientTask.SiteServer.UI
{
    [Guid("57bb958f-ff53-4f57-bf40-761383d4d7e8")]
    public class TaskServiceSettingsControl : WebControl, INamingContainer, ITaskManagementPolicyEditControlV2, ITaskManagementPolicyEditHierarchyControl
    {
        /// <summary>
        /// The lower and upper bounds, in seconds, that the form accepts for the task update
        /// interval. The upper bound applies only when advanced settings are not allowed.
        /// </summary>
        internal const int DefMinTaskUpdateInterval = 10;
        internal const int DefMaxTaskUpdateInterval = 3600;
        /// <summary>
        /// The bounds, in seconds, for the minimum interval between tickles. The upper bound is
        /// widened in the same way when advanced settings are allowed.
        /// </summary>
        internal const int DefMinIntervalBetweenTickle = 10;
        internal const int DefMaxIntervalBetweenTickle = 300;
        /// <summary>
        /// The accepted range for the maximum computers count. The whole range check is skipped
        /// when advanced settings are allowed.
        /// </summary>
        internal const int DefMinComputersCount = 100;
        internal const int DefMaxComputersCount = 10000;
        private static readonly BrarezaResourceManager _rm = BrarezaResourceManager.GetResourceManager(typeof(TaskServiceSettingsControl));

        /// <summary>
        /// Fixed width given to every numeric text box, so that the value columns line up.
        /// </summary>
        private static readonly Unit ControlDefWidth = Unit.Pixel(50);
        /// <summary>
        /// Width given to the empty spacer cells that sit between a label and its input.
        /// </summary>
        private static readonly Unit OffsetText = new Unit(8);
        private const int TableDefCellPadding = 0;
        private const int TableDefCellSpacing = 0;

        /// <summary>
        /// Set again by every policy callback, so it always refers to the policy from the most
        /// recent call.
        /// </summary>
        private TaskServiceConfigurationPolicy _policy;
        /// <summary>
        /// Stays null unless CreateControls found that advanced settings are allowed. Every use of
        /// it is guarded by a null check.
        /// </summary>
        internal TaskServiceAdvancedSettingsControl m_advancedSettingsControl;

        #region Controls

        private readonly SectionHeadingGroupControl m_groupServer = new SectionHeadingGroupControl { ID = "m_groupServer" };
        private readonly Table m_tableServerValuesLayout = new Table { ID = "m_tableServerValuesLayout", CellPadding = TableDefCellPadding, CellSpacing = TableDefCellSpacing };

        private readonly Label m_labelUpdateInterval = new Label { ID = "m_labelUpdateInterval" };
        private readonly Label m_labelSecondsUpdateInterval = new Label{ ID = "m_labelSecondsUpdateInterval" };
        internal readonly TextBox m_textUpdateInterval = new TextBox { ID = "m_textUpdateInterval", Width = ControlDefWidth };

        private readonly Label m_labelTickleInterval = new Label { ID = "m_labelTickleInterval" };
        private readonly Label m_labelSecondsTickleInterval = new Label { ID = "m_labelSecondsTickleInterval" };
        internal readonly TextBox m_textTickleInterval = new TextBox { ID = "m_textTickleInterval", Width = ControlDefWidth };

        private readonly Label m_labelMaxComputers = new Label { ID = "m_labelMaxComputers" };
        internal readonly TextBox m_textMaxComputers = new TextBox { ID = "m_textMaxComputers", Width = ControlDefWidth };

        private readonly Table m_tableServerChecksLayout = new Table { ID = "m_tableServerChecksLayout", CellPadding = TableDefCellPadding, CellSpacing = TableDefCellSpacing };

        internal readonly CheckBox m_checkAllowExceedMax = new CheckBox { ID = "m_checkAllowExceedMax" };
        internal readonly CheckBox m_checkSendIntermediateData = new CheckBox { ID = "m_checkSendIntermediateData" };
        internal readonly CheckBox m_checkRestartServices = new CheckBox { ID = "m_checkRestartServices" };
        /// <summary>
        /// Inserts a line break after the check boxes, so the server group is visually separated
        /// from the network group below it.
        /// </summary>
        private readonly Literal m_literalSpacingGroupServer = new Literal { ID = "m_literalSpacingGroupServer", Text = "<br>" };

        private readonly SectionHeadingGroupControl m_groupNetwork = new SectionHeadingGroupControl { ID = "m_groupNetwork" };
        private readonly Table m_tableNetworkLayout = new Table { ID = "m_tableServerLayout", CellPadding = TableDefCellPadding, CellSpacing = TableDefCellSpacing };

        private readonly Label m_labelClientPort = new Label { ID = "m_labelClientPort" };
        internal readonly TextBox m_textClientPort = new TextBox { ID = "m_textClientPort", Width = ControlDefWidth };

        private readonly Label m_labelServerPort = new Label { ID = "m_labelServerPort" };
        internal readonly TextBox m_textServerPort = new TextBox { ID = "m_textServerPort", Width = ControlDefWidth };

        #endregion

        #region Initialization

        /// <summary>
        /// Forces CreateChildControls to run now, so the child controls exist before any policy
        /// callback fills them.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            EnsureChildControls();
        }

        /// <summary>
        /// Texts and client attributes are set here, late in the lifecycle, after the controls have
        /// been created.
        /// </summary>
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);

            ConfigureControls();
        }

        private void ConfigureControls()
        {
            ConfigureControlsCommonSettings();
            ConfigureControlsNetworkSettings();
        }

        private void ConfigureControlsCommonSettings()
        {
            m_groupServer.SectionHeading.Text = Resources.GetString("taskServer");

            // Typing in a value box or clicking a check box calls the page's dirty-marking script,
            // so the page knows there are unsaved edits.
            m_textUpdateInterval.Attributes.Add("onkeydown", BasePageDirtyControl.DirtyFunctionName);
            m_textTickleInterval.Attributes.Add("onkeydown", BasePageDirtyControl.DirtyFunctionName);
            m_textMaxComputers.Attributes.Add("onkeydown", BasePageDirtyControl.DirtyFunctionName);

            m_checkAllowExceedMax.Attributes.Add("onclick", BasePageDirtyControl.DirtyFunctionName);
            m_checkSendIntermediateData.Attributes.Add("onclick", BasePageDirtyControl.DirtyFunctionName);
            m_checkRestartServices.Attributes.Add("onclick", BasePageDirtyControl.DirtyFunctionName);
        }

        private void ConfigureControlsNetworkSettings()
        {
            m_groupNetwork.SectionHeading.Text = Resources.GetString("network");

            m_textClientPort.Attributes.Add("onkeydown", BasePageDirtyControl.DirtyFunctionName);
            m_textServerPort.Attributes.Add("onkeydown", BasePageDirtyControl.DirtyFunctionName);
        }

        protected override void CreateChildControls()
        {
            base.CreateChildControls();

            CreateControls();
        }

        /// <summary>
        /// Builds the two fixed groups in order. It then adds the advanced settings control only
        /// when IsAdvancedSettingsAllowed returns true; otherwise m_advancedSettingsControl stays
        /// null.
        /// </summary>
        internal void CreateControls()
        {
            CreateControlsCommonSettings();
            CreateControlsNetworkSettings();

            if (!TaskServiceAdvancedSettingsControl.IsAdvancedSettingsAllowed())
                return;

            m_advancedSettingsControl = new TaskServiceAdvancedSettingsControl { ID = "m_advancedSettingsControl" };
            Controls.Add(m_advancedSettingsControl);
        }

        private void CreateControlsCommonSettings()
        {
            Controls.Add(m_groupServer);
            m_groupServer.Body.Controls.Add(m_tableServerValuesLayout);
            // Cells are addressed by index after this call. Columns 0, 2 and 4 hold the label, the
            // input and the unit label; columns 1 and 3 are spacers.
            TableHelper.SetupTable(m_tableServerValuesLayout, 5, 3);

            // Only the first row's spacer cells are given a width, and the columns line up below
            // them.
            m_tableServerValuesLayout.Rows[0].Cells[1].Width = OffsetText;
            m_tableServerValuesLayout.Rows[0].Cells[3].Width = OffsetText;
            m_tableServerValuesLayout.Rows[0].Cells[0].Controls.Add(m_labelUpdateInterval);
            m_tableServerValuesLayout.Rows[0].Cells[2].Controls.Add(m_textUpdateInterval);
            m_tableServerValuesLayout.Rows[0].Cells[4].Controls.Add(m_labelSecondsUpdateInterval);

            m_tableServerValuesLayout.Rows[1].Cells[0].Controls.Add(m_labelTickleInterval);
            m_tableServerValuesLayout.Rows[1].Cells[2].Controls.Add(m_textTickleInterval);
            m_tableServerValuesLayout.Rows[1].Cells[4].Controls.Add(m_labelSecondsTickleInterval);

            m_tableServerValuesLayout.Rows[2].Cells[0].Controls.Add(m_labelMaxComputers);
            m_tableServerValuesLayout.Rows[2].Cells[1].Width = OffsetText;
            m_tableServerValuesLayout.Rows[2].Cells[2].Controls.Add(m_textMaxComputers);

            m_groupServer.Body.Controls.Add(m_tableServerChecksLayout);
            // Each check box gets its own row, always in column 0.
            TableHelper.SetupTable(m_tableServerChecksLayout, 1, 3);
            m_tableServerChecksLayout.Rows[0].Cells[0].Controls.Add(m_checkAllowExceedMax);
            m_tableServerChecksLayout.Rows[1].Cells[0].Controls.Add(m_checkSendIntermediateData);
            m_tableServerChecksLayout.Rows[2].Cells[0].Controls.Add(m_checkRestartServices);

            m_groupServer.Body.Controls.Add(m_literalSpacingGroupServer);
        }

        private void CreateControlsNetworkSettings()
        {
            Controls.Add(m_groupNetwork);
            m_groupNetwork.Body.Controls.Add(m_tableNetworkLayout);
            // Only rows 0 and 1 and cells 0 to 2 are used: a label, a spacer and a port text box.
            TableHelper.SetupTable(m_tableNetworkLayout, 3, 5);

            m_tableNetworkLayout.Rows[0].Cells[1].Width = OffsetText;
            m_tableNetworkLayout.Rows[0].Cells[0].Controls.Add(m_labelClientPort);
            m_tableNetworkLayout.Rows[0].Cells[2].Controls.Add(m_textClientPort);

            m_tableNetworkLayout.Rows[1].Cells[0].Controls.Add(m_labelServerPort);
            m_tableNetworkLayout.Rows[1].Cells[2].Controls.Add(m_textServerPort);
        }

        #endregion

        #region Implementation of IPolicyEditControl

        public string ControlDescription
        {
            get { return _rm.GetString("description"); }
        }

        /// <summary>
        /// Only stores the policy and forwards it to the advanced control. If Initialize runs
        /// before the child controls exist, nothing is forwarded, because m_advancedSettingsControl
        /// is still null.
        /// </summary>
        public void Initialize(IItem policy)
        {
            _policy = (TaskServiceConfigurationPolicy)policy;

            if (m_advancedSettingsControl != null)
                m_advancedSettingsControl.Initialize(policy);
        }

        public void OnLoadPolicy(IItem policy)
        {
            _policy = (TaskServiceConfigurationPolicy)policy;

            // EnsureChildControls is called so the boxes exist even when this callback comes
            // before OnLoad.
            EnsureChildControls();
            InitializeControlsCommonSettings(_policy);
            InitializeControlsNetworkSettings(_policy);

            if(m_advancedSettingsControl!=null)
                m_advancedSettingsControl.OnLoadPolicy(_policy);
        }

        private void InitializeControlsCommonSettings(TaskServiceConfigurationPolicy policy)
        {
            // The seconds label text is loaded once and shared by both interval rows.
            string strSeconds = Resources.GetString("seconds");

            m_labelUpdateInterval.Text = Resources.GetString("taskUpdateInterval");
            m_labelSecondsUpdateInterval.Text = strSeconds;
            // The config stores milliseconds and the box shows whole seconds. Integer division
            // truncates, so 1500 ms shows as 1.
            m_textUpdateInterval.Text = (policy.Config.TaskUpdateIntervalMSec/1000).ToString(CultureInfo.InvariantCulture);

            m_labelMaxComputers.Text = _rm.GetString("maxComputers");
            m_textMaxComputers.Text = policy.Config.MaxComputers.ToString(CultureInfo.InvariantCulture);

            m_labelTickleInterval.Text = Resources.GetString("interval");
            m_labelSecondsTickleInterval.Text = strSeconds;
            m_textTickleInterval.Text = (policy.Config.MinIntervalBetweenTickleMSec/1000).ToString(CultureInfo.InvariantCulture);

            m_checkAllowExceedMax.Text = _rm.GetString("allowExceedMax");
            m_checkAllowExceedMax.Checked = policy.Config.AllowExceedMaxComputersIfLastResort;
            
            m_checkSendIntermediateData.Text = Resources.GetString("sendIntermediateData");
            m_checkSendIntermediateData.Checked = policy.Config.SendIntermediateStatusEvents;

            m_checkRestartServices.Text = Resources.GetString("restartServicesAuto");
            m_checkRestartServices.Checked = policy.Config.RestartServicesAutomatically;
        }

        private void InitializeControlsNetworkSettings(TaskServiceConfigurationPolicy policy)
        {
            m_labelClientPort.Text = Resources.GetString("clientPort");
            // Ports are written with the invariant culture, so the text has no group separators
            // that ushort.TryParse would later reject on save.
            m_textClientPort.Text = policy.Config.ClientToServerTicklePort.ToString(CultureInfo.InvariantCulture);

            m_labelServerPort.Text = Resources.GetString("serverPort");
            m_textServerPort.Text = policy.Config.ServerToNSTicklePort.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Validation comes first. If any value is out of range, an ArgumentOutOfRangeException
        /// leaves this method before the advanced control sees the save.
        /// </summary>
        public void OnSavePolicy(IItem policy)
        {
            _policy = (TaskServiceConfigurationPolicy)policy;

            ValidateAndApplySettings(_policy);

            if (m_advancedSettingsControl != null)
                m_advancedSettingsControl.OnSavePolicy(_policy);
        }

        /// <summary>
        /// The advanced control handles its part of the save before the local configuration files
        /// are updated.
        /// </summary>
        public void OnPolicySaved(IItem policy)
        {
            _policy = (TaskServiceConfigurationPolicy)policy;

            if (m_advancedSettingsControl != null)
                m_advancedSettingsControl.OnPolicySaved(_policy);

            OnPolicySavedUpdateLocalConfigs(_policy);
        }

        /// <summary>
        /// Copies the saved policy into the configuration files on this machine. A disabled policy
        /// returns at once, so no file is written and no refresh request is sent.
        /// </summary>
        private void OnPolicySavedUpdateLocalConfigs(TaskServiceConfigurationPolicy policy)
        {
            if (!policy.Enabled)
                return;

            // The task management configuration is loaded from the install directory every time.
            // Only its tickle port is changed below, and the other values are kept.
            TaskManagementConfiguration tmConfig = new TaskManagementConfiguration(TaskManagementConfiguration.InstallDirectoryConfigFilePath);
            tmConfig.Load();

            // NOTE: here we decide whether we are on the same machine as the TS, or on a remote NS

            string tsCfgFilePathLocal = null;

            // The policy is treated as local only if it targets the task server on this NS
            // resource and the task server's configuration file path can be found. Both conditions
            // must hold, and the out path is set only when the second check runs.
            bool isTaskServerInstalledLocally = policy.IsPolicyTargetedToTaskServer(Brareza.NS.Configuration.Core.NSResourceGuid) && TaskServerConfiguration.TryGetInstallDirectoryCfgFilePath(out tsCfgFilePathLocal);

            TaskServerConfiguration tsConfig = null;
            if (isTaskServerInstalledLocally)
            {
                // The task server file is loaded before it is changed, so settings that are not
                // assigned below keep their values on disk.
                tsConfig = new TaskServerConfiguration(tsCfgFilePathLocal);
                tsConfig.Load();

                tmConfig.TickleServiceConfiguration.TickleTcpPort = policy.Config.ServerToNSTicklePort;

                tsConfig.ClientTaskServerConfiguration.TickleServerTcpPort = policy.Config.ServerToNSTicklePort;
                // _policy and policy are the same object here, because OnPolicySaved assigns the
                // field just before calling this method.
                tsConfig.ClientTaskServerConfiguration.TsWebSite = _policy.Config.TsWebSite;
                tsConfig.ClientTaskServerConfiguration.TsPreferredHostname = _policy.Config.TsPreferredHostname;
                tsConfig.ClientTaskServerConfiguration.ClientTickleTcpPort = policy.Config.ClientToServerTicklePort;
                tsConfig.ClientTaskServerConfiguration.TickleIntervalMSec = policy.Config.MinIntervalBetweenTickleMSec;
                tsConfig.ClientTaskServerConfiguration.ClientInactivityTimeoutMin = policy.Config.ClientInactivityTimeoutMin;
                tsConfig.ClientTaskServerConfiguration.MaxComputers = policy.Config.MaxComputers;
                tsConfig.ClientTaskServerConfiguration.AllowExceedMaxComputersIfLastResort = policy.Config.AllowExceedMaxComputersIfLastResort;
                tsConfig.ClientTaskServerConfiguration.LimitMaxClientsCountStrictly = policy.Config.LimitMaxClientsCountStrictly;
                tsConfig.ClientTaskServerConfiguration.SendIntermediateEvents = policy.Config.SendIntermediateStatusEvents;

                // The task server expects seconds. For example, a 30000 ms update interval is
                // written as 30.
                tsConfig.TaskExecutionEngineConfiguration.CheckForWorkIntervalSec = policy.Config.TaskUpdateIntervalMSec / 1000;
                tsConfig.TaskExecutionEngineConfiguration.CacheReleaseSec = policy.Config.CacheReleaseSec;
                tsConfig.TaskExecutionEngineConfiguration.CleanupIntervalSec = _policy.Config.CleanupIntervalSec;
                tsConfig.TaskExecutionEngineConfiguration.MaxTaskInstanceRequests = _policy.Config.MaxTaskInstanceRequests;
                tsConfig.TaskExecutionEngineConfiguration.MaxTaskInstanceRequestQuery = _policy.Config.MaxTaskInstanceRequestQuery;
                tsConfig.TaskExecutionEngineConfiguration.MaxThreads = _policy.Config.MaxThreads;
                tsConfig.TaskExecutionEngineConfiguration.MaxTerminatingTaskThreads = _policy.Config.MaxTerminatingTaskThreads;
                tsConfig.TaskExecutionEngineConfiguration.MaxServerTaskThreads = _policy.Config.MaxServerTaskThreads;
                tsConfig.TaskExecutionEngineConfiguration.MaxClientTaskThreads = _policy.Config.MaxClientTaskThreads;

                tsConfig.RemoteClientTaskManagerConfiguration.MaxTaskInstancesPerMachine = _policy.Config.MaxTaskInstancesPerMachine;
                // The task server file is saved before the task management file. A failure in the
                // later save therefore triggers the restore below.
                tsConfig.Save();
            }
            else
            {
                // NOTE: the TS is not installed locally, only the tickle port is stored
                tmConfig.TickleServiceConfiguration.TickleTcpPort = policy.Config.ServerToNSTicklePort;
            }

            // now, save the Task Management configuration
            try
            {
                tmConfig.Save();
            }
            catch (Exception ex)
            {
                // A failed save of the task management file is logged and not rethrown. The
                // restore then tries to keep the two files consistent.
                EventLog.ReportException(
                    EventLog.SEVERITY_ERROR,
                        "Failed to complete saving of the Task Server settings. The Task Server critical settings will be restored.",
                        this.GetType().Name, ex);

                try
                {
                    // A restore is needed only if the task server file was actually rewritten in
                    // this call.
                    if (tsConfig != null)
                    {
                        // The file is reloaded from disk, so the tickle port comes from the last
                        // successful save and not from the new policy. That port is then written
                        // back into the task server file.
                        tmConfig.Load();
                        tsConfig.ClientTaskServerConfiguration.TickleServerTcpPort = tmConfig.TickleServiceConfiguration.TickleTcpPort;
                        tsConfig.Save();

                        EventLog.ReportInfo(
                            "The Task Server critical settings are successfully restored.",
                            this.GetType().Name);
                    }
                }
                catch (Exception ex2)
                {
                    // Only a failed restore reaches the caller, with the restore error as its
                    // inner exception.
                    throw new Exception("Failed to restore Task Server critical settings.", ex2);
                }
            }

            try
            {
                // The reload request is sent even after a failed and restored save. Errors are
                // only logged, so the saved policy stays in place when the service cannot be
                // reached.
                RemotingProxy.GetRemotingRequestService(ServiceName.TaskMgmtService).SendRequest("RefreshTaskServerConfig", new Hashtable());
            }
            catch (Exception ex)
            {
                EventLog.ReportException("Failed to refresh task server config by remoting.", ex);
            }
        }

        /// <summary>
        /// Ports are checked first. The first invalid value throws, and any setting applied before
        /// it stays on the policy object.
        /// </summary>
        private void ValidateAndApplySettings(TaskServiceConfigurationPolicy policy)
        {
            ValidateAndApplyPortNumbers(policy);

            // When advanced settings are allowed, the upper limits widen. For the computers count,
            // the range check is dropped altogether.
            bool exceed = TaskServiceAdvancedSettingsControl.IsAdvancedSettingsAllowed();
            ValidateAndApplyTaskUpdateInterval(policy, exceed);
            ValidateAndApplyMinIntervalBetweenTickle(policy, exceed);
            ValidateAndApplyMaxComputersCount(policy, exceed);

            policy.Config.AllowExceedMaxComputersIfLastResort = m_checkAllowExceedMax.Checked;
            policy.Config.RestartServicesAutomatically = m_checkRestartServices.Checked;
            policy.Config.SendIntermediateStatusEvents = m_checkSendIntermediateData.Checked;
        }

        internal static string MessageInvalidPortNumbers
        {
            get { return Resources.GetString("invalidPortNumberInfo"); }
        }

        /// <summary>
        /// Neither port is written unless both parse. For example, " 8080 " parses after trimming,
        /// while "70000", "-1" or "abc" fail, because ushort accepts only 0 to 65535.
        /// </summary>
        internal void ValidateAndApplyPortNumbers(TaskServiceConfigurationPolicy policy)
        {
            ushort ctPort;
            ushort stPort;

            if (!(ushort.TryParse(m_textClientPort.Text.Trim(), out ctPort) && ushort.TryParse(m_textServerPort.Text.Trim(), out stPort)))
                throw new ArgumentOutOfRangeException(MessageInvalidPortNumbers, new Exception());

            policy.Config.ClientToServerTicklePort = ctPort;
            policy.Config.ServerToNSTicklePort = stPort;
        }

        internal static string MessageInvalidTaskUpdateInterval
        {
            get { return Resources.GetString("invalidTaskUpdateInterval"); }
        }

        internal void ValidateAndApplyTaskUpdateInterval(TaskServiceConfigurationPolicy policy, bool exceed)
        {
            // The widened limit of int.MaxValue/1000, which is 2147483, keeps iVal*1000 from
            // overflowing int. The largest result is 2147483000 ms.
            int max = !exceed ? DefMaxTaskUpdateInterval : int.MaxValue/1000;
            try
            {
                int iVal = int.Parse(m_textUpdateInterval.Text.Trim());
                if (iVal < DefMinTaskUpdateInterval || iVal > max)
                    throw new ArgumentOutOfRangeException(string.Format(MessageInvalidTaskUpdateInterval,DefMinTaskUpdateInterval,max), new Exception());

                // A box value of 60 is stored as 60000 ms.
                policy.Config.TaskUpdateIntervalMSec = iVal*1000;
            }
            catch (ArgumentOutOfRangeException)
            {
                // The range error is rethrown as it is, so the catch below does not wrap it a
                // second time.
                throw;    
            }
            catch (Exception)
            {
                // Parse failures end up here, such as FormatException for "abc" or
                // OverflowException for digits beyond int. They are reported with the same range
                // message as an out-of-range value.
                throw new ArgumentOutOfRangeException(string.Format(MessageInvalidTaskUpdateInterval, DefMinTaskUpdateInterval, max), new Exception());
            }
        }

        internal static string MessageInvalidMinIntervalBetweenTickle
        {
            get { return Resources.GetString("invalidMinIntervalBetweenTickle"); }
        }

        internal void ValidateAndApplyMinIntervalBetweenTickle(TaskServiceConfigurationPolicy policy, bool exceed)
        {
            // The same scheme as the update interval: 10 to 300 seconds normally, and up to
            // 2147483 when advanced settings are allowed.
            int max = !exceed ? DefMaxIntervalBetweenTickle : int.MaxValue/1000;
            try
            {
                int iVal = int.Parse(m_textTickleInterval.Text.Trim());
                if (iVal < DefMinIntervalBetweenTickle || iVal > max)
                    throw new ArgumentOutOfRangeException(string.Format(MessageInvalidMinIntervalBetweenTickle,DefMinIntervalBetweenTickle,max), new Exception());

                // For example, 15 seconds in the box is stored as 15000 ms.
                policy.Config.MinIntervalBetweenTickleMSec = iVal*1000;
            }
            catch (ArgumentOutOfRangeException)
            {
                throw;
            }
            catch (Exception)
            {
                throw new ArgumentOutOfRangeException(string.Format(MessageInvalidMinIntervalBetweenTickle, DefMinIntervalBetweenTickle, max), new Exception());
            }
        }

        internal static string MessageInvalidMaxComputersCount
        {
            get { return Resources.GetString("invalidMaxComputersCount"); }
        }

        /// <summary>
        /// Without advanced settings, only 100 to 10000 is accepted. With them, any value that
        /// parses as int is stored, including zero and negative numbers.
        /// </summary>
        internal void ValidateAndApplyMaxComputersCount(TaskServiceConfigurationPolicy policy, bool exceed)
        {
            try
            {
                int iVal = int.Parse(m_textMaxComputers.Text.Trim());
                if(!exceed)
                {
                    if(iVal < DefMinComputersCount || iVal > DefMaxComputersCount)
                        throw new ArgumentOutOfRangeException(string.Format(MessageInvalidMaxComputersCount,DefMinComputersCount,DefMaxComputersCount), new Exception());
                }

                policy.Config.MaxComputers = iVal;
            }
            catch (ArgumentOutOfRangeException)
            {
                throw;
            }
            catch (Exception)
            {
                // The message bounds depend on the mode. In advanced mode, a parse failure reports
                // the full int range.
                int min = !exceed ? DefMinComputersCount : int.MinValue;
                int max = !exceed ? DefMaxComputersCount : int.MaxValue;
                throw new ArgumentOutOfRangeException(string.Format(MessageInvalidMaxComputersCount, min, max), new Exception());
            }
        }

        #region ITaskManagementPolicyEditHierarchyControl
        /// <summary>
        /// Returns both setting groups only for the service configuration property name. Any other
        /// name yields an empty sequence.
        /// </summary>
        public IEnumerable<Control> HierarchyManagementHandler(string hierarchyEditableProperty)
        {
            if (hierarchyEditableProperty == TaskServiceConfigurationPolicy.NameOfServiceConfigurationHep)
            {
                yield return m_groupServer;
                yield return m_groupNetwork;
            }
        }

        /// <summary>
        /// Yields exactly one element, the advanced control field as it stands. That element is
        /// null when the advanced control was not created.
        /// </summary>
        public IEnumerable<Control> AlwaysHierarchyEditable()
        {
            yield return m_advancedSettingsControl;
        }

        #endregion

        #endregion
    }
}
