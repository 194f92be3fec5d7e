/*
 * Holds a schedule item that runs one task version when its schedule fires and records which task
 * and resources it uses. The task is cached in m_assignedTask and loaded lazily from
 * m_guidTaskToRun. The resources entry of m_TaskInputParameterValues is written to database rows
 * on save and read back on load, unless the XML that loaded the item already carried it. OnFromXml
 * reads the task guid, the executing user and the roles before the parameters, and the flag set by
 * ReadInputParameterValues decides whether OnLoad reloads resources. OnSchedule runs the task with
 * the schedule's guid stamped into its parameters, but skips hierarchy-managed schedules; NextFire
 * follows any shared schedule chain.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml;

using Brareza.Common;
using Brareza.Common.Collections.Generic;
using Brareza.Database;
using Brareza.DotNetLib;
using Brareza.DotNetLib.Collections;
using Brareza.DotNetLib.UI.WebControls;
using Brareza.DotNetLib.Xml;
using Brareza.Diagnostics.Utility;
using Brareza.NS;
using Brareza.NS.ContextManagement;
using Brareza.NS.DataAccessLayer;
using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;
using Brareza.NS.Scheduling;
using Brareza.NS.Scoping;
using Brareza.NS.Serialization;
using Brareza.NS.Security;
using Brareza.NS.StandardItems;
using Brareza.NS.StandardItems.Targeting;
using Brareza.NS.Targeting;
using Brareza.NS.UI.DataProviders;
using Brareza.NS.Utilities;
using Brareza.Profiling.CodeProfiling;
using Brareza.TaskManagement.ClientTask;
using Brareza.TaskManagement.ClientTask.Exceptions;
using Brareza.TaskManagement.Common;
using Brareza.TaskManagement.Data;
using Brareza.TaskManagement.DAL;
using Brareza.TaskManagement.ServerTasks;
using Brareza.WebControls;

namespace Brareza.TaskManagement.UI
{
    [Guid("2c8d08c3-a9ba-4e39-a6ea-08701fba4a6e")]
    public class TaskSchedule : ManagementItem, IItemPresentation,
        IItemScheduling, IResourceConsumerSecurity
    {
	    /// <summary>
	    /// Default constructor
	    /// </summary>
	    public TaskSchedule()
	    {}
	    #region Protected Members
        /// <summary>
		/// The task guid
		/// </summary>
        protected TaskVersionGuid m_guidTaskToRun = TaskVersionGuid.EmptyTask;

        /// <summary>
        /// Set by ReadInputParameterValues. While true, UpdateAssignedResources leaves the
        /// resources parameter as read from XML instead of replacing it with database rows.
        /// </summary>
        protected bool m_bAssignedResourcesIncludedInXml = false;

        /// <summary>
        /// Passed unchanged to BaseTask.ExecuteTask; the entry under
        /// InputParamConstants.ResourcesParameterName holds the assigned resource guids read by
        /// ResourceTargets and SaveAssignedResources.
        /// </summary>
        protected ParameterValueCollection m_TaskInputParameterValues = new ParameterValueCollection();
		/// <summary>
		/// Cache filled on first read of AssignedTask; the TaskToRunGuid setter clears it.
		/// </summary>
		protected IBaseTask m_assignedTask = null;
		/// <summary>
		/// Filled from the current user's memberships on save when empty, and round-tripped through
		/// the comma-joined userRoles element.
		/// </summary>
		protected IList<string> m_userRoles = new List<string>();
		/// <summary>
		/// Empty means unset: OnSave replaces it with the authentication name from the current
		/// security context.
		/// </summary>
		protected string m_executedBy = string.Empty;
        private const string LogCategory = "TaskSchedule";
	    #endregion
		/// <summary>
		/// Clearing m_assignedTask here makes the next AssignedTask read load the version for the
		/// new guid rather than return the old task.
		/// </summary>
		public TaskVersionGuid TaskToRunGuid
		{ 
			get { return m_guidTaskToRun; }
			set 
			{
				m_guidTaskToRun = value;
				m_assignedTask = null;
			}
		}

        public ParameterValueCollection TaskInputParameterValues
        {
            get { return m_TaskInputParameterValues; }
            set { m_TaskInputParameterValues = value; }
        }

        public bool IsHierarchyManaged
        {
            get { return ItemHelper.IsHierarchyManaged(this); }
        }

        private bool ContainsInputParameterValue(string name)
        {
            return m_TaskInputParameterValues != null && m_TaskInputParameterValues.ContainsKey(name);
        }

        /// <summary>
        /// The input parameter of that name when it holds a T, otherwise defaultValue.
        /// </summary>
        private T GetInputParameterValue<T>(string name, T defaultValue)
        {
            object value;
            // A stored null fails the "is T" test, so it also yields defaultValue; a List<Guid>
            // value satisfies T = ICollection<Guid> or IEnumerable<Guid>.
            return m_TaskInputParameterValues != null && m_TaskInputParameterValues.TryGetValue(name, out value) && value is T ? (T)value : defaultValue;
        }

		public IBaseTask AssignedTask
		{
			get
			{
				// Loads only when nothing is cached and the guid is set; with an empty guid this
				// returns null.
				if (((m_assignedTask == null)) && (m_guidTaskToRun != System.Guid.Empty))
				{
					m_assignedTask = (IBaseTask)VersionItem.GetVersion(m_guidTaskToRun);
				}
				return m_assignedTask;
			}
			set
			{
				m_assignedTask = value;
				// Derives the guid from the task's version guid so both fields name the same task;
				// value must implement IItemVersion.
				m_guidTaskToRun = new TaskVersionGuid(((BrarezaGuid)((IItemVersion)this.m_assignedTask).VersionGuid).Guid);
			}
		}
		/// <summary>
		/// the calculated required permissions
		/// </summary>
		public Brareza.Common.Collections.Generic.ISet<Guid> RequiredPermissions
		{
			get
			{
				// With no task guid an empty set is returned without loading the task.
				if (TaskToRunGuid == Guid.Empty)
				{
					return new Set<Guid>();
				}
				return AssignedTask.RequiredPermissions;
			}
		}
        /// <summary>
        /// we compute the next fire time
        /// </summary>
        public DateTime NextFire
        {
            get
            {
                DateTime nextFireTime = DateTime.MinValue;

                // first resolve the shared schedule (if there is one)
                IItemScheduling scheduleItem = this;
                // Each pass replaces scheduleItem with the shared schedule it points to, stopping
                // at the first item whose SharedScheduleGuid is empty; that item's XML is used.
                while (System.Guid.Empty != scheduleItem.SharedScheduleGuid)
                {
                    // the IItemScheduling that we are are currently examining specifies a shared schedule
                    // so load it from the server and then see if we need to follow the trail again
                    scheduleItem = ManagementItem.GetItem<IItemScheduling>(scheduleItem.SharedScheduleGuid);
                }

                // at this point scheduleItem is pointing to the effective IItemScheduling
                // with the correct schedule xml

                if (string.Empty != scheduleItem.ScheduleXml)
                {
                    nextFireTime = GetNextOccurrence(scheduleItem.ScheduleXml);
                }

                // Stays DateTime.MinValue when the effective schedule has empty ScheduleXml.
                return nextFireTime;
            }
        }

        public IList<string> UserRoles
        {
            get { return m_userRoles; }
            set { m_userRoles = value; }
        }

        public string ExecutedBy
        {
            get { return m_executedBy; }
            set { m_executedBy = value; }
        }

        /// <summary>
        /// Hint that marks the schedule-to-task reference; UpdateScheduleReferences writes it and
        /// GetDependentItems filters on it.
        /// </summary>
        public static string TaskScheduleReferenceHint
        {
            get { return "taskschedulehint"; }
        }

	    protected override string OnGetBaseUrl(Hashtable args)
        {
            return @"/Brareza/TaskManagement/TaskScheduleMaintenance.aspx";
        }

	    public override bool IsReplicable
	    {
	        get
	        {
		        if(!base.IsReplicable)
		        {
		            return false;
                }
                
		        // Replicable only if the base allows it and the task to run is an instance of the
		        // BaseClientTask class.
		        return ItemHelper.IsItemInstanceOfClass(TaskToRunGuid.Guid, typeof(BaseClientTask).GUID);
		    }
	    }
        #region overrides from IItem
        protected override string OnGetTreeNodeImage(TreeNodeImage treeNodeImage)
        {
            return "/Brareza/TaskManagement/images/16x16/schedule-caltime.gif";
        }

	    /// <summary>
	    /// References and resource rows are written first, then resource targets from
	    /// ResourceTargets; executedBy and roles are defaulted before base.OnSave so the defaults
	    /// are saved too.
	    /// </summary>
	    protected override void OnSave(bool bExistingItem)
		{
            UpdateScheduleReferences();
            SaveAssignedResources();

			ScopeConsumerHelper.UpdateAppliedResourceTargets(this.Guid, ResourceTargets.Keys);

			if (string.Empty == m_executedBy)
			{
				m_executedBy = SecurityContextManager.GetAuthenticationNameFromContext();
			}
			// Roles are captured only when the list is empty, so roles read from XML are kept.
			if (m_userRoles.Count <= 0)
			{
				m_userRoles = SecurityTrusteeManager.GetCurrentUserMemberships().ToList();
			}
			base.OnSave (bExistingItem);

			
		}

		protected override void OnSaveCommit()
		{
			base.OnSaveCommit();
			// Reading AssignedTask may load the task version if it is not cached yet.
			if (AssignedTask != null)
			{
				ItemHelper.InvalidateReplicationCache(AssignedTask.Guid);
			}
		}

        protected override void OnLoad()
        {
            base.OnLoad();

            UpdateAssignedResources();
        }
        protected override bool DefaultRestrictsItemReferenceDeletion
		{
			get { return false; }
		}
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        protected override void OnDelete()
		{
			// Cleanup failures are logged and do not stop base.OnDelete from removing the item.
			try
			{
                DeleteAssignedResources();
				ScopeConsumerHelper.RemoveAllAppliedResourceTargets(this.Guid);
			}
			catch (Exception e)
			{
				EventLog.ReportException("Error updating references for schedule: " + this, e);
			}
			base.OnDelete ();
		}

		public override GuidCollection GetDependentItems()
		{
			// Dependents are the base items, every child referenced with TaskScheduleReferenceHint
			// (the task), and the shared schedule when one is set.
			GuidCollection result = new GuidCollection(base.GetDependentItems());

			foreach (ItemReference reference in References)
			{
				// Ordinal comparison, so the hint must match exactly, including case.
				if (string.CompareOrdinal(reference.Hint, TaskScheduleReferenceHint) == 0)
				{
					result.Add(reference.ChildItemGuid);
				}
			}


			if (this.SharedScheduleGuid != Guid.Empty)
			{
				result.Add(this.SharedScheduleGuid);
			}

			return result;
		}

		/// <summary>
		/// This method is called on to delete the schedule references for this item
		/// </summary>
		protected virtual void DeleteScheduleReferences()
		{
			DataAccessLayer<TaskManagementDal>.Instance.DeleteTaskScheduleReference(this.Guid);
		}

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        protected virtual void UpdateScheduleReferences()
		{
			try
			{
				// Existing hint references are cleared first, so after a task change only the
				// current task is referenced; any failure is logged and the save continues.
				this.References.ClearReferences(TaskScheduleReferenceHint);

				if (AssignedTask != null)
				{
					this.References.Add(this.AssignedTask.Guid, TaskScheduleReferenceHint);
				}
			}
			catch(Exception e)
			{
				EventLog.ReportException("Error updating references for schedule: " + 
					this,
					e);
			}
		}

		public static void MergeResourcesInScheduleDataTable(Guid fromResource, Guid toResource)
		{
		    // Rewrites schedule resource rows from fromResource to toResource inside a transaction
		    // that AdminDatabaseContext retries on deadlock.
		    AdminDatabaseContext.PerformTransactedDeadlockRetry(
		        ctx => DataAccessLayer<TaskManagementDal>.Instance.UpdateMergedTaskScheduleResources(fromResource, toResource), 
                "Merging resources in schedule table", LogCategory);
		}

        #endregion
		private static bool ShouldSaveAssignedResourcesToXml()
		{
			// True only for a non-importing serialization in the ExportClient, ExportClientCreate
			// or ExportComplete scope.
			return !SerializationContext.IsImporting() &&
				SerializationContext.IsScope(
					SerializationScope.ExportClient, SerializationScope.ExportClientCreate, SerializationScope.ExportComplete);
		}

	    protected virtual void SaveAssignedResources()
	    {
            // Rows are rewritten only outside those export scopes and only when the resources
            // parameter exists; delete then insert replaces the whole stored set.
            if(!ShouldSaveAssignedResourcesToXml()
                && this.ContainsInputParameterValue(InputParamConstants.ResourcesParameterName))
            {
                GuidCollection assignedResources = m_TaskInputParameterValues.ResolveResourcesParameter(true);

				// clean up the task resources referenced by the task schedule
                DeleteAssignedResources();

                // then insert again all task resources referenced by the task schedule in the scheduletaskdata table
                this.InsertAssignedResources(assignedResources);
            }
	    }

        protected virtual void InsertAssignedResources(GuidCollection assignedResources)
        {
            // Zero resources writes nothing; one uses the single-row insert, two or more the batch
            // insert.
            if(assignedResources.Count <= 0)
            {
                return;//no resources, nothing to do.
            }
            else if(assignedResources.Count > 1)
            {
                DataAccessLayer<TaskManagementDal>.Instance.InsertTaskScheduleAssignedResources(Guid, assignedResources);
            }
            else
            {
                DataAccessLayer<TaskManagementDal>.Instance.InsertTaskScheduleAssignedResource(Guid, assignedResources[0]);
            }
        }

        protected virtual GuidCollection LoadAssignedResources()
        {
            return DataAccessLayer<TaskManagementDal>.Instance.SelectTaskScheduleAssignedResources(this.Guid);
        }

        /// <summary>
        /// This is to update the reference to the assigned resources from the task schedule. 
        /// We keep a separate audit with the IDs of those resources.
        /// </summary>
        protected virtual void UpdateAssignedResources()
        {
            // Skips the database reload when resources came in the XML, so imported values are not
            // overwritten.
            if(m_bAssignedResourcesIncludedInXml)
            {
                return;
            }

			try
			{
				if (this.ContainsInputParameterValue(InputParamConstants.ResourcesParameterName))
				{
                    // Only when the parameter key already exists is its value replaced with the
                    // stored rows passed through ResolveMerged; errors are logged, leaving the
                    // prior value.
                    GuidCollection assignedResources = LoadAssignedResources().ResolveMerged();
				    m_TaskInputParameterValues[InputParamConstants.ResourcesParameterName] = assignedResources;
				}
			}
			catch (Exception e)
			{
                EventLog.ReportException("Failed to update task schedule assignments for: " + this, e);
			}
		}

	    protected virtual void DeleteAssignedResources()
        {
            DataAccessLayer<TaskManagementDal>.Instance.DeleteTaskScheduleAssignedResources(this.Guid);
        }

	    protected void WriteInputParameterValues(XmlTextWriter wr)
        {
            bool shouldSaveAssignedResourcesToXml = ShouldSaveAssignedResourcesToXml();

            // Writes the flag that ReadInputParameterValues reads back into
            // m_bAssignedResourcesIncludedInXml.
            wr.WriteElementString("assignedResourcesIncludedInXml", shouldSaveAssignedResourcesToXml.ToString());

            // Blanking happens on the clone, so the live parameter collection keeps its resources.
            var exportedValues = m_TaskInputParameterValues.Clone();

            //the assigned resources are only exported when the target is an export complete,
            //we should not save them when exporting for client content, since they may be on a different
            //package. It is safe to save an empty collection, since they will be updated with server side
            //ids when inserted/updated.
            if (!shouldSaveAssignedResourcesToXml 
                && exportedValues.ContainsKey(InputParamConstants.ResourcesParameterName))
            {
                exportedValues[InputParamConstants.ResourcesParameterName] = new GuidCollection();
            }
                
            exportedValues.ToXml(wr, "params");
        }

        protected void ReadInputParameterValues(XmlNode itemNode)
        {
            // The path is relative to the item node and matches the ScheduleTask element written
            // by OnToXml.
            XmlNode paramValuesNode = itemNode.SelectSingleNode("ScheduleTask/params");
            if(paramValuesNode != null)
            {
                XmlTextReader xmltr = new XmlTextReader(new StringReader(paramValuesNode.OuterXml));

                m_TaskInputParameterValues = ParameterValueCollection.FromXml(xmltr, "params");
            }
            else
            {
                // A missing params node leaves an empty collection and a warning instead of
                // failing the load.
                m_TaskInputParameterValues = new ParameterValueCollection();
                EventLog.ReportWarning("Unable to find ScheduleTask/params node to read input parameters");
            }
            
            // Defaults to true when the flag element is absent; bool.Parse throws on text other
            // than True or False.
            m_bAssignedResourcesIncludedInXml = true;
            XmlNode assignedResourcesIncludedInXmlNode = itemNode.SelectSingleNode("ScheduleTask/assignedResourcesIncludedInXml");
            if(assignedResourcesIncludedInXmlNode != null)
            {
                m_bAssignedResourcesIncludedInXml = bool.Parse(assignedResourcesIncludedInXmlNode.InnerText);
            }
        }

		protected override void OnToXml(XmlTextWriter xmlBuilder)
		{
			base.OnToXml(xmlBuilder);
			// Layout: TaskToRunGuid attribute, then executedBy, userRoles, the resources flag and
			// params elements.
			using (new ElementWriter(xmlBuilder, "ScheduleTask"))
			{
				xmlBuilder.WriteAttributeString("TaskToRunGuid", m_guidTaskToRun.ToString());

                // if we are in a hashing scope we will not include the ExecutedBy
                // attribute because package replication can end up beating the update version for
                // a task on to the next node in the replication chain before the first node in that
                // chain has had time to propagate the task itself. If that happens the next node may
                // falsely consider the schedule to be propagated before the task is complete.
                // The exclusion is conditional on nodes being a specific package replication group to
                // that all other existing replication behaviour is unchanged.
                if (  ! ( SerializationContext.IsScope(SerializationScope.ExportClientCreate,
                                                       SerializationScope.ExportClient) &&
                          SerializationContext.IsHashing() ) )
                {
                    xmlBuilder.WriteElementString("executedBy", m_executedBy);
                }

				// Joined with ',' so OnFromXml can split the text back on the same character.
				xmlBuilder.WriteElementString("userRoles", StringOps.Glue(m_userRoles, ','));

                WriteInputParameterValues(xmlBuilder);
			}
		}

        protected override void OnFromXml(XmlNode itemNode)
		{
			base.OnFromXml(itemNode);

            // Cleared first; if ScheduleTask is absent the roles stay empty and OnSave later fills
            // them from the current user.
            m_userRoles.Clear();

            //Get the insert-time user information (user info doesn't
            //get updated by the replication import).
			XmlNode scheduleNode = itemNode.SelectSingleNode("ScheduleTask");
			if (scheduleNode != null)
			{
                //Get the task the schedule belongs to. This must be
                //before the schedule so that we have the right
                //parameters to possibly apply the schedule.
                try
                {
                    XmlNode taskGuidAttribute = scheduleNode.Attributes["TaskToRunGuid"];
                    if (taskGuidAttribute != null)
                    {
                        // Assigns the field directly rather than through TaskToRunGuid, so
                        // m_assignedTask is not cleared here.
                        m_guidTaskToRun = new TaskVersionGuid(taskGuidAttribute.Value);
                    }
                    else
                    {
                        // Thrown only to reach the catch below, which logs it; the previous task
                        // guid is kept.
                        throw new NullReferenceException("TaskToRunGuid is required on the ScheduleTask node");
                    }
                }
                catch (Exception e)
                {
                    EventLog.ReportException("Failed to parse task guid from XML for: " + this, e);
                }
				
                // Falls back to the current authentication name when executedBy is absent, as in
                // hashed client exports.
                m_executedBy = scheduleNode.GetXmlNodeText("executedBy", SecurityContextManager.GetAuthenticationNameFromContext());

                string roles = XmlHelper.GetChild(scheduleNode, "userRoles", null);
                // Null or empty role text falls back to the current user's memberships.
                if (!string.IsNullOrEmpty(roles))
                {
                    m_userRoles = roles.Split(',').ToList();
                }
                else
                {
                    m_userRoles = SecurityTrusteeManager.GetCurrentUserMemberships().ToList();
                }
			}

            // Runs even without a ScheduleTask node; it then logs a warning and sets the resources
            // flag to true.
            ReadInputParameterValues(itemNode);
		}
	    #region Helper methods
        protected TaskInstanceGuid ExecuteTaskInstance()
        {
            using (CodeProfiler cp = CodeProfiler.StartProfiling(LogCategory, "ExecuteTaskInstance"))
            using (TaskExecutionContext.SetContext(TaskExecuteContextCaller.TaskSchedule))
            {
                // TaskInputParameterValues wraps m_TaskInputParameterValues, so the collection
                // created here is the one passed to ExecuteTask below.
                if (TaskInputParameterValues == null)
                {
                    TaskInputParameterValues = new ParameterValueCollection();
                }
                // Stamps this schedule's guid into the parameters before each run, overwriting any
                // previous value.
                TaskInputParameterValues[InputParamConstants.TaskSchedulerParameterName] = this.Guid;
                // Runs as the item's last modifier, with an empty guid and JobNodeGuid.EmptyNode.
                ITaskExecutionInstance instance = BaseTask.ExecuteTask(
                    TaskToRunGuid,
                    this.Name,
                    this.ModifiedBy,
                    System.Guid.Empty,
                    JobNodeGuid.EmptyNode,
                    m_TaskInputParameterValues);
                return instance.TaskInstanceGuid;
            }
        }
		#endregion
		#region IItemScheduling implementation
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public override void OnSchedule(string identifier)
		{
            using (CodeProfiler cp = CodeProfiler.StartProfiling(LogCategory, "OnSchedule"))
            {
                // Hierarchy-managed schedules never start the task here; they only log when
                // verbose logging is on.
                var isHierarchyManaged = ItemHelper.IsHierarchyManaged(this);

                if (!isHierarchyManaged)
                {
                    try
                    {
                        TaskInstanceGuid instance = ExecuteTaskInstance();
                        if (EventLog.IsVerbose)
                            EventLog.ReportVerbose(
                                "Task instance " + instance +
                                " started from task " +
                                ManagementItem.ToString(TaskToRunGuid.Guid, false) +
                                " by schedule " + this);
                    }
                    catch (NoComputersAssignedToTaskException emptyException)
                    {
                        // Having no computers is not reported as an error; a message naming the
                        // filtering, the task's hierarchy state and the resource targets is logged
                        // only when verbose.
                        if (EventLog.IsVerbose) EventLog.ReportVerbose(CreateNoComputersAssignedWarningMessage(emptyException.FilteredComputers, ItemHelper.IsHierarchyManaged(TaskToRunGuid.Guid)));
                    }
                    catch (Exception e)
                    {
                        EventLog.ReportException(
                            "Unable to begin running an instance of the task: " +
                            ManagementItem.ToString(TaskToRunGuid.Guid, false), e);
                    }
                }
                else if (EventLog.IsVerbose)
                {
                    EventLog.ReportVerbose("Triggered replicated schedule event " + this + " for replicated task " +
                                           ManagementItem.ToString(TaskToRunGuid.Guid, false) +
                                           ". The task execution is skipped", LogCategory);
                }
            }
		}

        private string CreateNoComputersAssignedWarningMessage(bool isFiltered, bool isHierarchy)
        {
            var warningMsg = new System.Text.StringBuilder(512);

            warningMsg.Append("Unable to run the task " + ManagementItem.ToString(TaskToRunGuid.Guid, false) + " as no targeted computers can run it.");
            if(isFiltered) warningMsg.Append(" Computers were filtered out.");
            if (isHierarchy) warningMsg.Append(" Task is hierarchy managed.");

            // Resource guids are listed only when the parameter holds a non-empty
            // ICollection<Guid>.
            var assignedResources = this.GetInputParameterValue<ICollection<Guid>>(InputParamConstants.ResourcesParameterName, null);
            if (assignedResources != null && assignedResources.Count > 0)
            {
                warningMsg.Append(" Please check following resource target(s): ");
                warningMsg.Append(GuidOps.Glue(assignedResources, ',', 32, true));
            }

            return warningMsg.ToString();
        }

        #region Schedule Helper methods

        public static DateTimeCollection GetSchedules(string scheduleXml)
        {
            // Uses local DateTime.Now as the starting point.
            return GetSchedules(scheduleXml, DateTime.Now);
        }

        internal static DateTimeCollection GetSchedules(string scheduleXml,
            DateTime startTime)
        {
            DateTimeCollection results = new DateTimeCollection();
            CalendarSchedule cs = CalendarSchedule.FromScheduleXml(scheduleXml);
            // Adds one start time per trigger that has a next occurrence after startTime, so the
            // result may hold fewer entries than there are triggers.
            foreach (Trigger t in cs.Triggers)
            {
                ScheduledItemOccurrence occurrence = t.GetNextOccurrence(startTime);
                if (occurrence != null)
                {
                    results.Add(occurrence.StartTime);
                }
            }
            return results;
        }
        public static DateTime GetNextOccurrence(string scheduleXml)
        {
            return GetNextOccurrence(scheduleXml, DateTime.Now);
        }
        internal static DateTime GetNextOccurrence(string scheduleXml, DateTime startTime)
        {
            CalendarSchedule cs = CalendarSchedule.FromScheduleXml(scheduleXml);
            return GetNextOccurrence(cs, startTime);
        }
        public static DateTime GetNextOccurrence(XmlElement scheduleXml)
        {
            return GetNextOccurrence(scheduleXml, DateTime.Now);
        }
        internal static DateTime GetNextOccurrence(XmlElement scheduleXml, DateTime startTime)
        {
            CalendarSchedule cs = CalendarSchedule.FromScheduleXml(scheduleXml);
            return GetNextOccurrence(cs, startTime);
        }
        
        /// <summary>
        /// Falls back to the first trigger's InEffectFrom, converted to local time when that
        /// trigger uses UTC; with no triggers the result is DateTime.MinValue.
        /// </summary>
        private static DateTime GetNextOccurrence(CalendarSchedule cs, DateTime startTime)
        {
            ScheduledItemOccurrence occurrence = 
                cs.GetNextOccurrenceForSchedule(startTime);

            if (occurrence != null)
            {
                return occurrence.StartTime;
            }
            DateTime nextRunTime = DateTime.MinValue;
            if (cs.Triggers.Length > 0)
            {
                nextRunTime = cs.Triggers[0].InEffectFrom;
                if (cs.Triggers[0].TimeZoneSetting == TriggerTimeZoneSetting.UTC)
                {
                    nextRunTime = nextRunTime.ToLocalTime();
                }
            }
            return nextRunTime;
        }
        #endregion
        #endregion
        #region Filter properties

        /// <summary>
        /// Gets or sets the collection of filter guids that should be applied
        /// before running this task.
        /// </summary>
        public GuidCollection FilterCollectionGuids
        {
            get
            {
                // With no task guid an empty collection is returned without loading the task.
                if (TaskToRunGuid == Guid.Empty)
                {
                    return new GuidCollection();
                }
                return new GuidCollection(AssignedTask.FilterCollectionGuids);
            }
            set
            {
                // The value is ignored; only an error is logged.
                EventLog.ReportError("TaskSchedule.set_FilterCollectionGuids(): You cannot set this property - it's value is determined by the selected TaskToRunGuid");
            }
        }

		#endregion
		#region Scoping support

        /// <summary>
        /// we don't want to force the client
        /// to deal with the resolver.
        /// </summary>
        public Brareza.NS.Scoping.IResourceList ResolveResources()
        {
            // Delegates the evaluation of this scope consumer to TargetHelper.
            return TargetHelper.EvaluateScopeConsumer(this);
        }

		public IResourceTargetList ResourceTargets
		{
			get
			{
				// With no loadable task there are no targets.
				if (AssignedTask == null || !AssignedTask.ContainsInputParameterKey(InputParamConstants.ResourcesParameterName))
				{
					return new ResourceTargetList();
				}
				// A value that is null or not an IEnumerable<Guid> gives an empty list, with its
				// type name logged when profiling.
				IEnumerable<Guid> assignedResources = 
					GetInputParameterValue<IEnumerable<Guid>>(InputParamConstants.ResourcesParameterName, null);
				if(assignedResources == null)
				{
					if (EventLog.IsProfile)
					{
						object resourcesParameter = 
							TaskInputParameterValues[InputParamConstants.ResourcesParameterName];
						EventLog.ReportProfile(
							"Invalid assigned resource parameter type for " + this + ", value type is [" + ((resourcesParameter != null) ? resourcesParameter.GetType().Name : "<null>") + "], while it should be castable to IEnumerable<Guid>",
							LogCategory);
					}
					return new ResourceTargetList();
				}
				// The data layer maps the assigned resource guids to resource target guids.
				return new ResourceTargetList(
					DataAccessLayer<TaskManagementDal>.Instance.GetResourceTargetsGuids(assignedResources));
			}
			set 
			{
				// Stores the target keys only when value is non-empty and the task declares the
				// resources parameter; null or empty input leaves the current value unchanged.
				if(value != null 
					&& value.Count > 0 
                    && AssignedTask != null 
					&& AssignedTask.InputParameters.ContainsKey(InputParamConstants.ResourcesParameterName) )
				{
					if (TaskInputParameterValues == null)
					{
						TaskInputParameterValues = new ParameterValueCollection();
					}
					TaskInputParameterValues[InputParamConstants.ResourcesParameterName] = new List<Guid>(value.Keys);
				}
			}
		}
		#endregion
	}
}
