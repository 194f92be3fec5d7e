/*
 * Builds a panel where a user picks a task, fills in its input parameters and sets schedule
 * options, then Apply either runs the task at once or creates or updates a schedule. The chosen
 * task, input values, schedule being edited and pre-assigned resources are kept in a
 * PageInstanceCache child under fixed string keys, and every cached accessor first calls
 * EnsureChildControls so that cache exists. Setting Task, setting TaskSchedule and changing the
 * picker all end in InternalSetTask, which refreshes the name label, picker, input control,
 * schedule options and icon together. To edit an existing schedule, OperatingMode must be
 * ModifyExisting before TaskSchedule is set, and Task and TaskInputParameters must not be set; the
 * mode itself survives postbacks through view state.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Collections.Generic;
using System.Text;

using Brareza.WebControls;
using Brareza.NS.ItemManagement;
using Brareza.TaskManagement.ClientTask;
using Brareza.TaskManagement.Common;
using Brareza.TaskManagement.Jobs;
using Brareza.TaskManagement.UI.ParamControls;
using Brareza.Common;
using Brareza.Common.Collections;
using Brareza.DotNetLib;
using Brareza.DotNetLib.Collections;
using Brareza.DotNetLib.UI.Web;
using Brareza.DotNetLib.Text;
using Brareza.TaskManagement.Data;
using Brareza.TaskManagement.UI.Exceptions;
using Brareza.Profiling.CodeProfiling;
using TextParsing = Brareza.Diagnostics.Utility.TextParsing;

namespace Brareza.TaskManagement.UI.Controls
{
    public class TaskSchedulingControl : Panel
    {
        /// <summary>
        /// Fills the available area and scrolls vertically only, so a long input form stays inside
        /// the panel.
        /// </summary>
        public TaskSchedulingControl()
        {
            CssClass = "BrarezaFullSizeRelativeDiv";
            Style["overflow-y"] = "auto";
            Style["overflow-x"] = "hidden";
        }

        protected override void CreateChildControls()
        {
            // The cache control is added first because every cached property reads and writes
            // through it.
            m_cache.ID = "m_c";
            Controls.Add(m_cache);

            m_panelStatusSpacing.ID = "m_sps";
            Controls.Add(m_panelStatusSpacing);

            m_statusPanel.ID = "m_sp";
            m_panelStatusSpacing.Controls.Add(m_statusPanel);

            m_panelTaskPickerSpacing.ID = "m_tps";
            Controls.Add(m_panelTaskPickerSpacing);

            m_tablePickerLayout.ID = "m_tpl";
            Controls.Add(m_tablePickerLayout);

            // Only cells 0 and 1 of row 0 are used below: the icon goes on the left, and the name
            // label and picker share the right cell, with TaskSelectionMode keeping just one of
            // them visible.
            TableHelper.SetupTable(m_tablePickerLayout, 2, 1);

            m_imageTask.ID = "m_tpi";
            m_tablePickerLayout.Rows[0].Cells[0].Controls.Add(m_imageTask);

            m_labelTaskName.ID = "m_ltn";
            m_tablePickerLayout.Rows[0].Cells[1].Controls.Add(m_labelTaskName);
            m_tablePickerLayout.Rows[0].Cells[1].Style["padding"] = "2px";

            m_taskPicker.ID = "m_tp";
            m_tablePickerLayout.Rows[0].Cells[1].Controls.Add(m_taskPicker);
            m_taskPicker.Changed += new EventHandler(m_taskPicker_Changed);

            m_sectionSchedule.ID = "m_ss";
            Controls.Add(m_sectionSchedule);

            m_sectionSchedule.ForeColor = System.Drawing.Color.Black;
            m_sectionSchedule.LineColor = System.Drawing.Color.Black.ToString();
            m_sectionSchedule.LineThickness = Unit.Pixel(1);

            // The options control is added directly to this panel after the schedule heading, not
            // inside it, while the input control goes into the body of the input section.
            m_scheduleOptions.ID = "m_so";
            m_scheduleOptions.ShowTimeZoneOption = true;
            Controls.Add(m_scheduleOptions);

            m_sectionInput.ID = "m_si";
            Controls.Add(m_sectionInput);

            m_taskInputControl.ID = "m_tic";
            m_sectionInput.Body.Controls.Add(m_taskInputControl);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            EnsureChildControls();

            m_sectionInput.Text = Resources.GetString("input");
            m_sectionSchedule.Text = Resources.GetString("schedule");

            // Runs only on the first request, and only if something filled the cache before load,
            // for example the TaskSchedule setter copying a schedule's input values; the
            // '@'-prefixed entries restore the alert and maintenance-window options shown in the
            // options control.
            if(!Page.IsPostBack && CachedTaskInputParameters != null)
            {
                if(CachedTaskInputParameters.ContainsKey("@AlertUser"))
                {
                    ScheduleOptions.AlertUser = bool.Parse(CachedTaskInputParameters["@AlertUser"].ToString());
                    if(ScheduleOptions.AlertUser)
                    {
                        // When @AlertUser is true, @MaxDeferTime and @PromptText are expected to
                        // exist as well; a missing key or a non-integer defer time makes this
                        // throw.
                        ScheduleOptions.AlertUserDeferMaxMinutes = int.Parse(CachedTaskInputParameters["@MaxDeferTime"].ToString());
                        ScheduleOptions.AlertUserPromptText = CachedTaskInputParameters["@PromptText"].ToString();
                    }
                }
                if(CachedTaskInputParameters.ContainsKey("@OverrideMaintenanceWindows"))
                {
                    ScheduleOptions.OverrideMaintenanceWindows = bool.Parse(CachedTaskInputParameters["@OverrideMaintenanceWindows"].ToString());
                }
            }
        }

        #region properties

        public StatusPanelControl StatusPanel
        {
            get
            {
                EnsureChildControls();
                return m_statusPanel;
            }
        }

        public TaskPickerCtrl TaskPicker
        {
            get
            {
                EnsureChildControls();
                return m_taskPicker;
            }
        }

        public TaskScheduleOptionsControl ScheduleOptions
        {
            get
            {
                EnsureChildControls();
                return m_scheduleOptions;
            }
        }

        public TaskInputParameterCtrl TaskInputControl
        {
            get
            {
                EnsureChildControls();
                return m_taskInputControl;
            }
        }    

        /// <summary>
        /// The getter returns the stored value without touching the children; the setter switches
        /// which of the picker and the static name label is visible.
        /// </summary>
        public TaskScheduleControlSelectionMode TaskSelectionMode
        {
            get
            {
                return m_taskSelectionMode;
            }
            set
            {
                EnsureChildControls();
                m_taskSelectionMode = value;

                // StaticTask shows only the task name; any other value shows only the picker.
                if(TaskScheduleControlSelectionMode.StaticTask == m_taskSelectionMode)
                {
                    m_taskPicker.Visible = false;
                    m_labelTaskName.Visible = true;
                }
                else
                {
                    m_taskPicker.Visible = true;
                    m_labelTaskName.Visible = false;
                }
            }
        }

        /// <summary>
        /// Persisted across postbacks by SaveViewState and LoadViewState, and read by Apply and the
        /// TaskSchedule setter.
        /// </summary>
        public TaskScheduleControlMode OperatingMode
        {
            get 
            {
                return m_mode; 
            }
            set 
            {
                m_mode = value; 
            }
        }

        /// <summary>
        /// Returns null when nothing has been stored under the key; the other three cached
        /// properties follow the same pattern.
        /// </summary>
        protected virtual ParameterValueCollection CachedTaskInputParameters
        {
            get
            {
                EnsureChildControls();

                ParameterValueCollection ret = null;

                if(m_cache.Cache.ContainsKey(_CachedTaskInputParametersKey))
                {
                    ret = (ParameterValueCollection)m_cache.Cache[_CachedTaskInputParametersKey];
                }

                return ret;
            }
            set
            {
                EnsureChildControls();
                m_cache.Cache[_CachedTaskInputParametersKey] = value;
            }
        }

        protected virtual IBaseTask CachedTask
        {
            get
            {
                EnsureChildControls();

                IBaseTask ret = null;

                if(m_cache.Cache.ContainsKey(_CachedTaskKey))
                {
                    ret = (IBaseTask)m_cache.Cache[_CachedTaskKey];
                }

                return ret;
            }
            set
            {
                EnsureChildControls();
                m_cache.Cache[_CachedTaskKey] = value;
            }
        }     

        protected virtual TaskSchedule CachedTaskSchedule
        {
            get
            {
                EnsureChildControls();

                TaskSchedule ret = null;

                if(m_cache.Cache.ContainsKey(_CachedTaskScheduleKey))
                {
                    ret = (TaskSchedule)m_cache.Cache[_CachedTaskScheduleKey];
                }

                return ret;
            }
            set
            {
                EnsureChildControls();
                m_cache.Cache[_CachedTaskScheduleKey] = value;
            }
        }

        protected virtual GuidCollection CachedPreAssignedResources
        {
            get
            {
                EnsureChildControls();

                GuidCollection ret = null;

                if(m_cache.Cache.ContainsKey(_CachedPreAssignedResourcesKey))
                {
                    ret = (GuidCollection)m_cache.Cache[_CachedPreAssignedResourcesKey];
                }

                return ret;
            }
            set
            {
                EnsureChildControls();
                m_cache.Cache[_CachedPreAssignedResourcesKey] = value;
            }
        }

        /// <summary>
        /// Values currently in the input control win over the cached collection, which serves only
        /// when the control has none, such as before it has been initialized.
        /// </summary>
        public virtual ParameterValueCollection TaskInputParameters
        {
            get
            {
                ParameterValueCollection ret = null;
                if(null != m_taskInputControl.ParameterValues)
                {
                    ret = m_taskInputControl.ParameterValues;
                }
                else if(null != CachedTaskInputParameters)
                {
                    ret = CachedTaskInputParameters;
                }
                return ret;
            }
            set
            {
                // Input values come from the schedule when one is being edited, so setting them
                // directly is refused.
                if(null != CachedTaskSchedule)
                {
                    throw(new Exception("If modifying an existing schedule, you must not set Task or TaskInputParameters directly"));
                }

                CachedTaskInputParameters = value;
                // With no task yet, the values wait in the cache until InternalSetTask initializes
                // the control; with a task, the control is rebuilt at once, and the flag makes
                // that rebuild take these new values rather than the ones already in the control.
                if(null != CachedTask)
                {
                    m_preferCachedInput = true;
                    InitializeTaskInputParameterControl();
                    m_preferCachedInput = false;
                }
            }
        }

        /// <summary>
        /// Null until a task has been set through Task, TaskSchedule or the picker.
        /// </summary>
        public virtual IBaseTask Task
        {
            get
            {
                IBaseTask ret = null;
                if(null != CachedTask)
                {
                    ret = CachedTask;
                }
                return ret;
            }
            set
            {
                ExternalSetTask(value);
            }
        }

        public virtual TaskSchedule TaskSchedule
        {
            get
            {
                TaskSchedule ret = null;
                if(null != CachedTaskSchedule)
                {
                    ret = CachedTaskSchedule;
                }
                return ret;
            }
            // Order matters: OperatingMode must already be ModifyExisting, and neither Task nor
            // TaskInputParameters may hold anything, else this throws.
            set
            {
                if(TaskScheduleControlMode.ModifyExisting != OperatingMode)
                {
                    throw(new Exception("Cannot set the TaskSchedule property unless OperatingMode is TaskScheduleControlMode.ModifyExisting"));
                }

                if(null != Task || null != TaskInputParameters)
                {
                    throw(new Exception("If modifying an existing schedule, you must not set Task or TaskInputParameters directly"));
                };

                CachedTaskSchedule = value;
                // The schedule's stored input values are cached before the task is set, so
                // InitializeTaskInputParameterControl can fall back to them when the control has
                // no values yet.
                CachedTaskInputParameters = CachedTaskSchedule.TaskInputParameterValues;

                // The first argument false loads the schedule as scheduled rather than run now,
                // together with its XML and shared schedule.
                ScheduleOptions.SetScheduleInformation(false, CachedTaskSchedule.ScheduleXml, CachedTaskSchedule.SharedScheduleGuid);
                // InternalSetTask is called directly because ExternalSetTask would throw now that
                // a schedule is cached; the task is loaded by the schedule's TaskToRunGuid.
                InternalSetTask((IBaseTask)VersionItem.GetVersion(CachedTaskSchedule.TaskToRunGuid));
            }
        }

        public virtual bool IsClientTask
        {
            get
            {
                bool ret = false;
                if(null != Task)
                {
                    ret = Task is IClientTask;
                }
                return ret;
            }
        }

        /// <summary>
        /// True only when the task implements both IClientTask and IBaseJob; false when there is no
        /// task.
        /// </summary>
        public virtual bool IsClientJob
        {
            get
            {
                bool ret = false;
                if(null != Task)
                {
                    ret = (Task is IClientTask && Task is IBaseJob);
                }
                return ret;
            }
        }

        public virtual GuidCollection PreAssignedResources
        {
            get { return CachedPreAssignedResources; }
            // When a task is already set, the input control is rebuilt so the resources land under
            // the resources parameter at once; otherwise they are applied when a task arrives.
            set 
            { 
                CachedPreAssignedResources = value; 
                if(null != Task)
                {
                    InitializeTaskInputParameterControl();
                }
            }
        }        
        #endregion

        #region implementation
        protected Panel m_panelStatusSpacing = new Panel();

        protected Panel m_panelTaskPickerSpacing = new Panel();
        
        protected Label m_labelTaskName = new Label();

        protected Table m_tablePickerLayout = new Table();

        protected Image m_imageTask = new Image();

        protected SectionHeadingControl m_sectionSchedule = new SectionHeadingControl();

        protected SectionHeadingGroupControl m_sectionInput = new SectionHeadingGroupControl();

        protected StatusPanelControl m_statusPanel = new StatusPanelControl();
       
        protected TaskPickerCtrl m_taskPicker = new TaskPickerCtrl();

        protected TaskScheduleOptionsControl m_scheduleOptions = new TaskScheduleOptionsControl();

        protected TaskInputParameterCtrl m_taskInputControl = new TaskInputParameterCtrl();

        protected TaskScheduleControlSelectionMode m_taskSelectionMode = TaskScheduleControlSelectionMode.StaticTask;

        protected TaskScheduleControlMode m_mode = TaskScheduleControlMode.CreateNew;

        protected PageInstanceCache m_cache = new PageInstanceCache();
        /// <summary>
        /// True only for the duration of the TaskInputParameters setter's rebuild of the input
        /// control.
        /// </summary>
        private bool m_preferCachedInput = false;
        private const string LogCategory = "TaskSchedulingControl";
        /// <summary>
        /// Keys into m_cache, one per cached property.
        /// </summary>
        private const string _CachedTaskInputParametersKey = "m_input";
        private const string _CachedTaskKey = "m_task";
        private const string _CachedTaskScheduleKey = "m_taskSchedule";
        private const string _CachedPreAssignedResourcesKey = "m_cachedPreAssignedResources";

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender (e);

            // An empty image URL means no task icon has been set, so the image is hidden rather
            // than rendered empty.
            if (string.Empty == m_imageTask.ImageUrl)
            {
                m_imageTask.Visible = false;
            }

            // The filter warning is added only for a client task with filter collections, and only
            // while the status panel holds no warning at all, so an earlier warning of any kind
            // suppresses it.
            if(null != Task &&
                Task is IClientTask &&
                m_statusPanel.Count(StatusType.Warning) == 0 &&
                null != ((IClientTask)Task).FilterCollectionGuids &&
                0 != ((IClientTask)Task).FilterCollectionGuids.Count)
            {
                List<string> filterNames = new List<string>();
                foreach(Guid filterCollectionGuid in ((IClientTask)Task).FilterCollectionGuids)
                {
                    filterNames.Add(Brareza.NS.ItemManagement.Item.GetName(filterCollectionGuid));
                }

                // Each filter collection GUID is turned into its item name, and the names are
                // joined with ", " into the localized taskIsFiltered message.
                m_statusPanel.AddMessage(string.Format(Resources.GetString("taskIsFiltered"),TextParsing.Combine(filterNames,", ")),StatusType.Warning);
            }
        }

        /// <summary>
        /// Expects CachedTask to be set; both the label and the picker receive the task so either
        /// display mode shows the same task.
        /// </summary>
        protected virtual void InitializeTaskPicker()
        {
            EnsureChildControls();

            // The name is HTML-escaped because the label writes its text as markup.
            m_labelTaskName.Text = Escaping.Escape(CachedTask.Name, EscapeFor.Html);
            m_taskPicker.SelectedTaskGuid = new NSItemGuid(CachedTask.Guid);
        }

        protected virtual void InitializeTaskInputParameterControl()
        {
            EnsureChildControls();

            // Values already in the control are preferred over the cached ones, unless new input
            // values were just set, so a task change keeps what the user typed. An empty collection
            // is used when neither exists.
            ParameterValueCollection input = (m_preferCachedInput ? null : m_taskInputControl.GetParameterValues(false)) ?? CachedTaskInputParameters ?? new ParameterValueCollection();
            // Pre-assigned resources overwrite any value already held under the resources
            // parameter name.
            if(null != CachedPreAssignedResources)
            {
                input[InputParamConstants.ResourcesParameterName] = CachedPreAssignedResources;
            }

            // The control is built for the cached task's version GUID with the merged values.
            m_taskInputControl.Initialize(new TaskVersionGuid(CachedTask.Guid), input);            
        }

        protected override object SaveViewState()
        {
            // Saved as a two-element array, mode first and base state second; LoadViewState must
            // read them in that order.
            return new object[]{m_mode, base.SaveViewState()};
        }

        protected override void LoadViewState(object savedState)
        {
            object[] state = (object[])savedState;
            m_mode = (TaskScheduleControlMode) state[0];
            base.LoadViewState(state[1]);
        }

        /// <summary>
        /// Both out values start as null; after a run-now only instance is set, and after
        /// scheduling only schedule is set.
        /// </summary>
        public virtual void Apply(out TaskSchedule schedule, out ITaskExecutionInstance instance)
        {
            using(CodeProfiler profiler = CodeProfiler.StartProfiling(LogCategory,"Apply"))
            {
                // The profiler may be null, so attachments are guarded.
                if(null != profiler)
                {
                    CodeProfiler.Attach(profiler, "mode", OperatingMode);
                }

                schedule = null;
                instance = null;

                // With no task chosen, a UI validation error carrying the localized selectATask
                // text is thrown before any work is done.
                if(null == Task)
                {
                    throw(new UIValidationException(Resources.GetString("selectATask")));
                }

                TaskExecutionHelper executionHelper = new TaskExecutionHelper();
                executionHelper.Task = this.Task;
                executionHelper.InputParameters = this.TaskInputParameters;
                executionHelper.AlertUser = ScheduleOptions.AlertUser;
                executionHelper.AlertUserPromptText = ScheduleOptions.AlertUserPromptText;
                executionHelper.AlertUserDeferMaxMinutes = ScheduleOptions.AlertUserDeferMaxMinutes;
                executionHelper.OverrideMaintenanceWindows = ScheduleOptions.OverrideMaintenanceWindows;

                string scheduleXml;
                Guid sharedScheduleGuid;
                bool isRunNow;
                // The options control reports whether run now is chosen, plus the schedule XML and
                // any shared schedule GUID used when scheduling.
                ScheduleOptions.GetScheduleInformation(out isRunNow, out scheduleXml, out sharedScheduleGuid);

                if(null != profiler)
                {
                    CodeProfiler.Attach(profiler, "isRunNow", isRunNow);
                    CodeProfiler.AttachNotEmpty(profiler, "sharedSchedule",sharedScheduleGuid);
                }

                if(isRunNow)
                {
                    // The execution context marks this run as started from the UI for the duration
                    // of the using block.
                    using(TaskExecutionContext.SetContext(TaskExecuteContextCaller.RunNowFromUI))
                    {
                        // When editing, the existing schedule is deleted and the task runs once.
                        // For example, ModifyExisting with run now chosen deletes the cached
                        // schedule, returns the new instance and leaves schedule null.
                        if(TaskScheduleControlMode.ModifyExisting == OperatingMode)
                        {
                            CachedTaskSchedule.Delete();
                        }
                        instance = executionHelper.RunTaskNow();
                    }
                }
                else
                {
                    // User permissions are checked only when the task has at least one input
                    // parameter, and only on the scheduling path.
                    if(0 < executionHelper.InputParameters.Count)
                    {
                        executionHelper.CheckUserPermissions();
                    }
                    
                    if(TaskScheduleControlMode.ModifyExisting == OperatingMode)
                    {
                        // Editing updates the cached schedule object in place and returns that
                        // same object; otherwise a new schedule is created.
                        schedule = CachedTaskSchedule;
                        executionHelper.ModifySchedule(schedule, scheduleXml, sharedScheduleGuid);
                    }
                    else
                    {
                        schedule = executionHelper.ScheduleTask(scheduleXml, sharedScheduleGuid);
                    }
                }
            }
        }

        protected virtual void ExternalSetTask(IBaseTask value)
        {
            // They aren't allowed to do this.
            if(null != CachedTaskSchedule)
            {
                throw(new Exception("If modifying an existing schedule, you must not set Task or TaskInputParameters directly"));
            }

            // Choosing a task from outside resets the options to run now with no schedule XML and
            // no shared schedule.
            ScheduleOptions.SetScheduleInformation(true, string.Empty, Guid.Empty);
            InternalSetTask(value);
        }

        protected virtual void InternalSetTask(IBaseTask value)
        {
            // The task is cached first because InitializeTaskPicker and
            // InitializeTaskInputParameterControl both read CachedTask.
            CachedTask = value;

            InitializeTaskPicker();

            InitializeTaskInputParameterControl();

            // Alert-user options appear only for client jobs, and the maintenance-window override
            // only for client tasks.
            ScheduleOptions.ShowAlertUserRunOptions = IsClientJob;
            ScheduleOptions.ShowOverrideMaintenanceWindow = IsClientTask;

            if (IsClientJob)
            {
                ScheduleOptions.SetJobName(CachedTask.Name);
            }
            // The task must implement IItemPresentation for this cast; the expanded tree-node
            // image becomes the icon and is shown again.
            m_imageTask.ImageUrl = ((IItemPresentation)CachedTask).GetTreeNodeImage(TreeNodeImage.Expanded);
            m_imageTask.Visible = true;
        }

        protected virtual void m_taskPicker_Changed(object sender, EventArgs e)
        {
            // An empty selection is ignored, leaving the current task in place; unlike
            // ExternalSetTask, this path does not reset the schedule options.
            if(m_taskPicker.SelectedTaskGuid.IsNotEmpty())
            {                
                InternalSetTask((IBaseTask)VersionItem.GetVersion(m_taskPicker.SelectedTaskGuid));
                m_scheduleOptions.SelectedTask = m_taskPicker.SelectedTaskGuid.Guid; 
            }
        }
        #endregion
    }
}
