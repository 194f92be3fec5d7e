using System;
using System.Xml;
using System.Data;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Runtime.InteropServices;

using Brareza.Common;
using Brareza.DotNetLib;
using Brareza.DotNetLib.Collections;
using Brareza.DotNetLib.Text;
using Brareza.DotNetLib.Threading;
using Brareza.DotNetLib.Xml;
using Brareza.TaskManagement.UI;
using Brareza.TaskManagement.UI.XmlCallback;
using Brareza.NS.ItemManagement;
using Brareza.NS.ItemManagement.DataAccessLayer;
using Brareza.Database;
using Brareza.Diagnostics.Utility;
using Brareza.NS.ContextManagement;
using Brareza.NS.Security;
using Brareza.NS.DataAccessLayer;
using Brareza.NS.Logging;
using Brareza.TaskManagement.Data;
using Brareza.TaskManagement.Common.Tokens;
using Brareza.TaskManagement.TaskTypes;
using Brareza.TaskManagement.Tokens;
using Brareza.TaskManagement.DAL;
using Brareza.NS.Configuration;
using Brareza.NS.Configuration.Constructs;
using Brareza.TaskManagement.Common.Security;
using Brareza.TaskManagement.UI.Attributes;
using Brareza.TaskManagement.DisplayTypes;
using Brareza.TaskManagement.UI.ParamControls;
using Brareza.TaskManagement.Common;
using Brareza.NS.Exceptions;
using Brareza.TaskManagement.Common.Data;
using Brareza.Profiling.CodeProfiling;
using Brareza.TaskManagement.ClientTask;

namespace Brareza.TaskManagement
{
	using Brareza.Common.Collections.Generic;

	#region BaseTask
	/// <summary>
	/// The original design for tasks has morphed to make the task infrastructure more
	/// versatile and complex. This class is a base task for all tasks that represent
	/// the basic structure of a task. There are pieces of the infrastructure that assume
	/// token definitions and new properties have been set.
	/// </summary>
	[GuidAttribute("23502311-8884-4c4f-b768-f2112d0c0748")]
	public class BaseTask : VersionItem, IBaseTask
	{
		private const string LogCategory = "BaseTask";
		#region Property Controlling how the agent handles item delete
		/// <summary>
		/// Read on each delete; Legacy uses the per-instance DAL delete, any other value deletes
		/// instances along with their schedules.
		/// </summary>
		internal static readonly IntConfigurationSetting TaskItemDeleteMode = new IntConfigurationSetting("TaskItemDeleteMode", (int)ETaskItemDeleteMode.Legacy);
		#endregion
		/// <summary>
		/// This Guid is used to relate a task to a specific task type in the task factory.
		/// A new Guid needs to be created for every new task type. Essentially this is used
		/// as a reference, however, it is more stable than a reference because you cannot
		/// erase a task type that has tasks tied to it.
		/// </summary>
		#region Property TaskTypeItemReferenceHint
		public static string TaskTypeItemReferenceHint
		{
			get
			{
				return "TaskToType"; // The reference hint is not meant to be translated
			}
		}
		#endregion
		/// <summary>
		/// This reference hint is used when a task is removed and the child task (token) is forged.
		/// By checking for this hint we can clean up and ensure that the references between token
		/// and tasks are enforced. In the case of tokens, a task does not want to be the owner of 
		/// token items and tokens items do not want to maintain a relationship to the task.
		/// </summary>
		public static string TaskTokenReferenceHint
		{
			get
			{
				return "tasktokenhint"; // The reference hint is not meant to be translated
			}
		}
      
	   
		#region Class properties
		protected int DeleteTaskInstances(DatabaseContext ctx)
		{
			// The config value is cast without a range check; any value other than Legacy takes
			// the default branch.
			var mode = (ETaskItemDeleteMode)TaskItemDeleteMode.Value;
			switch (mode)
			{
					case ETaskItemDeleteMode.Legacy:
					{
						return DataAccessLayer<TaskInstance>.Instance.DeleteTaskInstances(Guid);
					}
					default:
					{
						// Passes false so failures are logged, not thrown.
						return DeleteInstances(Guid, false);
					}
			}
		}
		// calling this function changes the audits.
		internal static int DeleteInstances(Guid guidTask, bool throwOnFailure)
		{
			int result = 0;
			// The admin context is opened for the duration of the delete; the ctx variable itself
			// is not otherwise used.
			using (AdminDatabaseContext ctx = DatabaseContext<AdminDatabaseContext>.GetContext())
			{
				try
				{
					//
					// Delete instances, along with their schedules.
					var guids = DataAccessLayer<TaskManagementDal>.Instance.SelectTaskInstanceBaseByParentForTask(guidTask, Guid.Empty);
					DeleteServerTaskInstances.DeleteInstances(guids, throwOnFailure);
					result = guids != null ? guids.Count : 0;
				}
				catch (Exception e)
				{
					if (throwOnFailure)
						throw;
					Brareza.Diagnostics.Logging.EventLog.ReportException("Failed to delete related schedules for task: " + guidTask, e);
				}
			}
			return result;
		}
		/// <summary>
		/// Deletes only schedules; task instances are left in place.
		/// </summary>
		internal static void DeleteSchedules(Guid guidTask, bool throwOnFailure)
		{
			using (AdminDatabaseContext ctx = DatabaseContext<AdminDatabaseContext>.GetContext())
			{
				try
				{
					//
					// Delete schedules
					var schedGuids = DataAccessLayer<TaskManagementDal>.Instance.LoadSchedulesForTask(guidTask);
					DeleteServerTaskInstances.DeleteSchedules(schedGuids,  throwOnFailure);
				}
				catch (Exception e)
				{
					if (throwOnFailure)
						throw;
					Brareza.Diagnostics.Logging.EventLog.ReportException("Failed to delete related schedules for task: " + guidTask, e);
				}
			}
		}
		/// <summary>
		/// Loads both guid sets before deleting anything, then hands them to one Delete call.
		/// </summary>
		internal static void DeleteSchedulesAndInstances(Guid guidTask, bool throwOnFailure)
		{
			using (AdminDatabaseContext ctx = DatabaseContext<AdminDatabaseContext>.GetContext())
			{
				try
				{
					//
					// Delete schedules and instances
					Set<Guid> schedGuids = DataAccessLayer<TaskManagementDal>.Instance.LoadSchedulesForTask(guidTask);
					Set<Guid> instanceGuids = DataAccessLayer<TaskManagementDal>.Instance.SelectTaskInstanceBaseByParentForTask(guidTask, Guid.Empty);
					DeleteServerTaskInstances.Delete(null, schedGuids, instanceGuids, throwOnFailure);
				}
				catch (Exception e)
				{
					if (throwOnFailure)
						throw;
					Brareza.Diagnostics.Logging.EventLog.ReportException("Failed to delete related schedules and instances for task: " + guidTask, e);
				}
			}
		}
		/// <summary>
		/// At this time this function can only check that you have
		/// at least permissions to run the task - this is for security
		/// on only running tasks and not the view instance pages, for example.
		/// </summary>
		public virtual bool DoesUserHavePermission(Guid permissionGuid, string permissionText)
		{
			return SecurityCache.Demand(Guid, permissionGuid);
		}
		/// <summary>
		/// Returns whether or not the given user has the run permission for this item.
		/// This property is probably only useful in a dynamics list (which this kind
		/// of property supports and I thought I would add some functionality).
		/// </summary>
		public virtual bool UserCanRun
		{
			get
			{
				return DoesUserHavePermission(TaskPermission.Run, "Run");
			}
		}
		/// <summary>
		/// Returns whether or not the given user has the write/edit permission for this item.
		/// This property is probably only useful in a dynamics list (which this kind
		/// of property supports and I thought I would add some functionality).
		/// </summary>
		public virtual bool UserCanEdit
		{
			get
			{
				return DoesUserHavePermission(SecurityPermissionConstant.Write, "Write");
			}
		}
		/// <summary>
		/// Returns whether or not the given user has the read/view permission for this item.
		/// This property is probably only useful in a dynamics list (which this kind
		/// of property supports and I thought I would add some functionality).
		/// </summary>
		public virtual bool UserCanView
		{
			get
			{
				return DoesUserHavePermission(SecurityPermissionConstant.Read, "Read");
			}
		}
		/// <summary>
		/// Returns whether or not the given user has the delete permission for this item.
		/// This property is probably only useful in a dynamics list (which this kind
		/// of property supports and I thought I would add some functionality).
		/// </summary>
		public virtual bool UserCanDelete
		{
			get
			{
				return DoesUserHavePermission(SecurityPermissionConstant.Delete, "Delete");
			}
		}
		#endregion
		#region Constructor
		public BaseTask()
			: base()
		{
		}
		#endregion
		#region Event handlers
		
		#endregion // Event handlers
		#region Functions
		protected virtual ITaskExecutionInstance CreateNewExecutionInstanceObject()
		{
			throw new Exception("Must override this and provide an ITaskExecutionInstance object");
		}
		/// <summary>
		/// Override this to provide attributes to the task.
		/// </summary>
		protected virtual void OnGetInputParameters(TaskPropertyInfoCollection inputParams)
		{
		}
		/// <summary>
		/// Override this to provide attributes to the output properties.
		/// </summary>
		/// <param name="outputProps">the attribute collection to add to.</param>
		protected virtual void OnGetOutputProperties(TaskPropertyInfoCollection outputProps)
		{
			// Both _TaskReturnValue_ and _TaskSuccess_ are
			// output properties that need to be defined.
			//
			// Database columns (task instance data output properties) need to
			// have certain attributes defined for them in order to
			// show up properly in the web UI.
			TaskPropertyInfo prop1 = new TaskPropertyInfo(
				OutputPropertyConstants.ReturnValue,
				NumberDisplayType.DisplayTypeItemGuid,
				new PresentationAttribute(new Guid("508e0b5d-007b-4626-adf8-1811ffd90393"), typeof(HiddenOutputDisplayCtrl).GUID)
				);
			TaskPropertyInfo prop2 = new TaskPropertyInfo(
				OutputPropertyConstants.Success,
				BoolDisplayType.DisplayTypeItemGuid,
				new PresentationAttribute(new Guid("ba55ea7e-fab8-4bf9-89a1-cd018a36384f"), typeof(HiddenOutputDisplayCtrl).GUID)
				);
			outputProps.Add(prop1);
			outputProps.Add(prop2);
		}
		/// <summary>
		/// Override this to provide definitions for the tokens you are creating.
		/// Call base first.
		/// </summary>
		/// <param name="tokens">add any additional tokens to this collection.</param>
		protected virtual void OnGetTokens(TokenDefinitionCollection tokens)
		{
		}
		/// <summary>
		/// Called right before creating the task instance object and right
		/// before calling ProcessPreExecuteInputParameters.
		/// </summary>
		public virtual void ProcessPreExecute(ITaskExecutionInstance instance, IList<string> userRoles)
		{
			using (CodeProfiler prof = CodeProfiler.StartProfiling(LogCategory, "ProcessPreExecute"))
			{
				if (prof != null)
				{
					prof.Attach("instance", instance.NameInstanceVersionGuid());
				}
				Set<string> roles = new Set<string>(userRoles);
				// Roles passed in, not the current thread identity, are checked, so a caller can
				// run the check on behalf of another user; failure is logged and then thrown.
				if (SecurityCache.Demand(Guid, TaskPermission.Run, roles) == false)
				{
					string const_err = string.Format(
						"User '{0}' (roles: {3}) doesn't have permission to run this task '{1}' ({2})",
						instance.ExecutedBy,
						this.Name,
						this.Guid,
						userRoles.Glue(',')
						);
					EventLog.ReportError( const_err );
					throw new BrireRenSecurityException( const_err );
				}
				// The override runs only after the run permission check has passed.
				OnProcessPreExecute(instance, userRoles);
			}
		}
		/// <summary>
		/// Called right before creating the task instance object and right
		/// before calling ProcessPreExecuteInputParameters.
		/// </summary>
		protected virtual void OnProcessPreExecute(ITaskExecutionInstance instance, IList<string> userRoles)
		{
		}
		/// <summary>
		/// Call this from the web UI right before casting the parameters
		/// to xml. This function fills in the TokenDefinitions parameter
		/// in the input parameter collection. It does this using
		/// the OnGetTokens function. If you override and don't
		/// call the OnGetTokens function than TokenDefinitions
		/// will be the empty string - and that is okay too.
		/// </summary>
		///<param name="inputParameters">is modified</param>
		public virtual void ProcessPreExecuteInputParameters(ParameterValueCollection inputParameters, IList<string> userRoles)
		{
			using (CodeProfiler prof = CodeProfiler.StartProfiling(LogCategory, "ProcessPreExecuteInputParameters"))
			{
				// Call the overriden function first before changing anything
				OnProcessPreExecuteInputParameters(inputParameters, userRoles);
				//
				// After giving opportunity to override, do our thing to fill in token defintions.
				TokenDefinitionCollection tokens = new TokenDefinitionCollection();
				OnGetTokens(tokens);
				// Always replaces an existing entry; an override that adds no tokens leaves an
				// empty collection, not the old value.
				if (inputParameters.ContainsKey(InputParamConstants.TokenDefinitions) == false)
				{
					inputParameters.Add(InputParamConstants.TokenDefinitions, tokens);
				}
				else
				{
					inputParameters[InputParamConstants.TokenDefinitions] = tokens;
				}
			}
		}
		/// <summary>
		/// Special process pre-execute for execution service.  Does everything except token expansion.
		/// </summary>
		public virtual void ProcessPreExecuteInputParametersWithoutExpansion(ParameterValueCollection inputParameters, IList<string> userRoles)
		{
		}
		protected virtual void OnProcessPreExecuteInputParameters(ParameterValueCollection inputParameters, IList<string> userRoles)
		{
		}
		/// <summary>
		/// This function takes care of all the implementation nuances that are required to execute
		/// a task. This function should be called internally by the infrastructure and by the
		/// execution service agent. You shouldn't be calling this function externally.
		/// </summary>
		public static ITaskExecutionInstance ExecuteTask(
			TaskVersionGuid taskVersionGuid,
			string name,
			string executedBy,
			Guid parentTaskInstanceGuid,
			JobNodeGuid jobNodeGuid,
			ParameterValueCollection inputParameterValues,
			IList<string> userRoles)
		{
			using (CodeProfiler prof = CodeProfiler.StartProfiling(LogCategory, "ExecuteTask"))
			{
				if (prof != null)
				{
					prof.Attach("version", taskVersionGuid);
				}
				//
				// Load the task object from the item system
				var versItem = VersionItem.GetVersion(taskVersionGuid);
				IBaseTask task = versItem as IBaseTask;
				if (task == null)
					throw new Exception("The specified taskVersionGuid is not a valid IBaseTask item");
				//
				// Create the task instance
				ITaskExecutionInstance instance = task.CreateTaskInstance(
					name, executedBy, parentTaskInstanceGuid, jobNodeGuid, inputParameterValues, userRoles);
				if (EventLog.IsVerbose)
				{
					EventLog.ReportVerbose(
						string.Format(
							"Instance of Item Task '{0}' ({1}) created: '{2}', {3}",
							task.Name,
							task.Guid,
							instance.Name,
							instance.TaskInstanceGuid),
						LogCategory);
				}
				return instance;
			}
		}
		/// <summary>
		/// This simplified version of ExecuteTask takes the common case and streamlines it by
		/// providing default values.
		/// </summary>
		public static ITaskExecutionInstance ExecuteTask(
			TaskVersionGuid taskVersionGuid,
			string name,
			string executedBy,
			Guid parentTaskInstanceGuid,
			JobNodeGuid jobNodeGuid,
			ParameterValueCollection inputParameterValues)
		{
			// Roles come from the current user's memberships, so permission checks use the
			// caller's identity.
			return ExecuteTask(taskVersionGuid, name, executedBy, parentTaskInstanceGuid, jobNodeGuid, inputParameterValues, SecurityTrusteeManager.GetCurrentUserMemberships());
		}
		/// <summary>
		/// This simplified version of ExecuteTask takes the common case and streamlines it by
		/// providing default values.
		/// </summary>
		public static ITaskExecutionInstance ExecuteTask(
			TaskVersionGuid taskVersionGuid,
			string name,
			Guid parentTaskInstanceGuid,
			ParameterValueCollection inputParameterValues)
		{
			return ExecuteTask(
				taskVersionGuid, name, SecurityContextManager.GetAuthenticationNameFromContext(), parentTaskInstanceGuid, JobNodeGuid.EmptyNode,
				inputParameterValues, SecurityTrusteeManager.GetCurrentUserMemberships());
		}
		public static ITaskExecutionInstance ExecuteTask(
			TaskVersionGuid taskVersionGuid,
			string name,
			string executedBy,
			Guid parentTaskInstanceGuid,
			ParameterValueCollection inputParameterValues,
			IList<string> userRoles)
		{
			return ExecuteTask(
				taskVersionGuid, name, executedBy, parentTaskInstanceGuid, JobNodeGuid.EmptyNode,
				inputParameterValues, userRoles);
		}
		public static ITaskExecutionInstance ExecuteTask(
			TaskVersionGuid taskVersionGuid,
			string name,
			ParameterValueCollection inputParameterValues)
		{
			return ExecuteTask(
				taskVersionGuid, name, SecurityContextManager.GetAuthenticationNameFromContext(), Guid.Empty, JobNodeGuid.EmptyNode,
				inputParameterValues, SecurityTrusteeManager.GetCurrentUserMemberships());
		}
		public static ITaskExecutionInstance ExecuteTask(
			TaskVersionGuid taskVersionGuid,
			string name,
			string executedBy,
			ParameterValueCollection inputParameterValues,
			IList<string> userRoles)
		{
			return ExecuteTask(
				taskVersionGuid, name, executedBy, Guid.Empty, JobNodeGuid.EmptyNode,
				inputParameterValues, userRoles);
		}
		/// <summary>
		/// Fill an empty collection with task instances for this item.
		/// </summary>
		///<param name="parentGuid">
		/// use TaskInstanceData.ROOT_PARENT_GUID to get only root instances. Pass in
		/// the parent guid to get all of the child instances of another instance.
		///</param>
		public virtual Dictionary<TaskInstanceGuid, ITaskExecutionInstance> GetTaskInstances(BrarezaGuid parentGuid)
		{
			Dictionary<TaskInstanceGuid, ITaskExecutionInstance> rv = new Dictionary<TaskInstanceGuid, ITaskExecutionInstance>();
			Dictionary<TaskInstanceGuid, IBaseTaskExecutionInstance> dictionary = TaskExecutionInstance.GetTaskInstances(new NSItemGuid(Guid), parentGuid);
			foreach (ITaskExecutionInstance inst in dictionary.Values)
			{
				rv[inst.TaskInstanceGuid] = inst;
			}
			return rv;
		}
		/// <summary>
		/// Fill an empty collection with task instances for this item.
		/// And load them.
		/// </summary>
		public virtual Dictionary<TaskInstanceGuid, ITaskExecutionInstance> GetRunningInstances()
		{
			using (CodeProfiler.StartProfiling(LogCategory, "GetRunningInstances"))
			{
				var dt = TaskStatusData.GetRawTaskInstanceDataLite(null, new NSItemGuid(Guid), null, null, TaskInstanceStatus.Running, false);
				return TaskExecutionInstance.LoadInstancesFromData(dt);
			}
		}
		#endregion // Functions
		#region Property Definitions
		/// <summary>
		/// Returns the base set of input parameters for this task. The input parameter
		/// collection is the properties needed for a specific instance of this task. If this
		/// task didn't need any parameters, you wouldn't need to use the task instance to run
		/// this task - you could run it straight from this item. However, if the task has
		/// more flexibility than could be done through a simple step based task, than you want
		/// to override this function and specify a task instance that will collect these properties
		/// in the web and has a function that will take these collected properties and run the
		/// task.
		/// If you override this function and don't specify the properties we talked about 
		/// required by the infrastructure - you should override ExecuteTask.
		/// </summary>
		public virtual TaskPropertyInfoCollection InputParameters
		{
			get
			{
				TaskPropertyInfoCollection inputParams = new TaskPropertyInfoCollection();
				OnGetInputParameters(inputParams);
				// Version guid stamping is skipped when there are no parameters, avoiding
				// CreateTaskVersionGuid for empty collections.
				if (inputParams.Count > 0)
				{
					TaskVersionGuid verGuid = TaskVersionGuid.CreateTaskVersionGuid(VersionGuid);
					foreach (TaskPropertyInfo info in inputParams.Values)
					{
						info.TaskVersionGuid = verGuid;
					}
				}
				return inputParams;
			}
		}
		/// <summary>
		/// Returns the base set of output paramters for this task. After the task is run (which
		/// created a task instance to do so), the task output needs to be returned. Currently
		/// this output is returned a number of different ways depending in the type of task.
		/// It would be nice to know a priori the structure of the output of a task (such as
		/// return code, success, cancelled, etc) and to specify the output of the task.
		/// </summary>
		public virtual TaskPropertyInfoCollection OutputProperties
		{
			get
			{
				TaskPropertyInfoCollection outputProps = new TaskPropertyInfoCollection();
				OnGetOutputProperties(outputProps);
				if (outputProps.Count > 0)
				{
					TaskVersionGuid verGuid = TaskVersionGuid.CreateTaskVersionGuid(VersionGuid);
					foreach (TaskPropertyInfo info in outputProps.Values)
					{
						info.TaskVersionGuid = verGuid;
					}
				}
				return outputProps;
			}
		}
		/// <summary>
		/// Create a task instance based on the requirements of this task.
		/// </summary>
		public virtual ITaskExecutionInstance CreateTaskInstance(
			string name,
			string executedBy,
			Guid parentTaskInstanceGuid,
			JobNodeGuid jobNodeGuid,
			ParameterValueCollection inputParameterValues,
			IList<string> userRoles)
		{
			using (CodeProfiler prof = CodeProfiler.StartProfiling(LogCategory, "CreateTaskInstance"))
			{
				// The cast requires the override to return a TaskExecutionInstance; any other
				// ITaskExecutionInstance throws InvalidCastException here.
				TaskExecutionInstance instance =
					(TaskExecutionInstance)CreateNewExecutionInstanceObject();
				instance.Initialize(
					new TaskInstanceGuid(Guid.NewGuid()),
					"Server",	/* This is the server not the client */
					name,
					new TaskVersionGuid(VersionGuid.Guid),
					executedBy,
					parentTaskInstanceGuid,
					jobNodeGuid,
					inputParameterValues
					);
				// This marks the context so that a subsequent call to ExecuteTask can know how it was called (by processors, for example).
				using (TaskExecutionContext ctxResource = TaskExecutionContext.EnsureContextTaskData(Guid, instance))
				{
					// Add profiling for tracking down the source of repeated calls (which aren't supposed to happen).
					if (prof != null)
					{
						prof.Attach("caller", TaskExecutionContext.Caller);
						var ctx = TaskExecutionContext.GetTaskDataFromContext();
						if (ctx != null)
						{
							prof.Attach("taskGuid", ctx.Guid);
							prof.Attach("taskVersionGuid", ctx.Instance.TaskVersionGuid);
							prof.Attach("taskInstanceGuid", ctx.Instance.TaskInstanceGuid);
							prof.Attach("isJob", ctx.IsJob);
						}
					}
					// Permission check and token definitions run before Create, so a denied user
					// throws before anything is persisted.
					ProcessPreExecute(instance, userRoles);
					ProcessPreExecuteInputParameters(instance.InputParameterValues, userRoles);
					instance.Create();
					return instance;
				}
			}
		}
		/// <summary>
		/// Returns the data structure for the task instance governed by this item
		/// with the specified guid.
		/// </summary>
		/// <returns>null if the guid is an empty guid.</returns>
		public ITaskExecutionInstance LoadTaskInstance(TaskInstanceGuid taskInstanceGuid)
		{
			// The base CreateNewExecutionInstanceObject throws, so every LoadTaskInstance overload
			// requires a subclass override.
			ITaskExecutionInstance p = CreateNewExecutionInstanceObject();
			p.Load(taskInstanceGuid);
			return p;
		}
		/// <summary>
		/// Use this only when you know that you have a row for a task instance that
		/// is associated with this item - you do not check for it.
		/// </summary>
		public ITaskExecutionInstance LoadTaskInstance(DataRow dr)
		{
			ITaskExecutionInstance p = CreateNewExecutionInstanceObject();
			p.Load(dr);
			return p;
		}
		/// <summary>
		/// This function returns the first task instance that matches the specified parent and job
		/// node arguments.
		/// </summary>
		/// <param name="parentTaskInstanceGuid">
		/// null will not check the parent Guid
		/// </param>
		/// <param name="jobNodeGuid">
		/// null will not check the job step Guid
		/// </param>
		/// <returns>
		/// Return the first task instance with the specified metadata
		/// </returns>
		public ITaskExecutionInstance LoadTaskInstance(TaskInstanceGuid parentTaskInstanceGuid, JobNodeGuid jobNodeGuid)
		{
			ITaskExecutionInstance ret;
			ret = CreateNewExecutionInstanceObject();
			ret.Load(parentTaskInstanceGuid, jobNodeGuid);
			return ret;
		}
		/// <summary>
		/// If you don't want the users to pick the control to use - then override this function
		/// and return the guid of your control.
		/// </summary>
		public virtual TaskStatusControlClassGuid TaskInstancesStatusGridControl
		{
			get
			{
				throw new Exception("Override this function and return the Guid of a task instance congrol");
			}
		}
		/// <summary>
		/// Let's you specify an override for the edit control.
		/// </summary>
		public virtual TaskEditControlClassGuid TaskEditControl
		{
			get
			{
				throw new Exception("You must override this function and specify the Guid of your edit control");
			}
		}
		/// <summary>
		/// Let's you specify the name of your task type item.
		/// </summary>
		public virtual TaskTypeItemGuid TaskTypeItem
		{
			get { throw new Exception("You must override this function and specify the Guid of your task type item"); }
		}
		/// <summary>
		/// Get a list of input params that match the requirements. requiredAttributes
		/// indicates attributes that it must have; forbid indicates attribute Types that this
		/// property must not have.
		/// </summary>
		public virtual TaskPropertyInfoCollection GetFilteredInputParameters(Type[] requiredPresentAttributes, Type[] requiredNotPresentAttributes)
		{
			TaskPropertyInfoCollection allProps = InputParameters;
			TaskPropertyInfoCollection rvProps = new TaskPropertyInfoCollection();
			foreach (TaskPropertyInfo prop in allProps.Values)
			{
				bool include = true;
				// A property is kept only if it has every required attribute and none of the
				// forbidden ones; empty arrays impose no condition on that side.
				foreach (Type atType in requiredPresentAttributes)
				{
					if (prop.HasAttribute(atType) == false)
					{
						include = false;
						break;
					}
				}
				if (include)
				{
					foreach (Type atType in requiredNotPresentAttributes)
					{
						if (prop.HasAttribute(atType))
						{
							include = false;
							break;
						}
					}
					if (include)
					{
						rvProps.Add(prop);
					}
				}
			}
			return rvProps;
		}
		/// <summary>
		/// By default, tasks have references tracked for tokens. Tokens can be changed
		/// by 3rd parties for tasks that are already installed and if we don't keep up to
		/// date, we're going to have a mess when someone tries to delete a token item. 
		/// Therefore, references should also be tracked for jobs - but there is no generic
		/// intelligent way to get that information. You'll need to override this function
		/// to determine all the jobs that use this task. This would be a good target for something
		/// that would return a fully qualified sql query (not a function), but that's for later.
		/// </summary>
		public virtual List<Guid> GetJobReferences()
		{
			return DataAccessLayer<TaskManagementDal>.Instance.SelectJobReferencesForTask(Guid);
		}
		// Looks for any Job Folder policy references in System Tasks.
		/// <summary>
		/// Method for obtaining the guids of policies that reference this task
		/// </summary>
		/// <remarks>
		/// This will only ever be a policy that is defined in a Job Folder
		/// </remarks>
		/// <returns>A list of guids, one per policy, that reference the task</returns>
		public virtual List<Guid> GetTaskBasedPolicyReferences()
		{
			return DataAccessLayer<TaskManagementDal>.Instance.SelectPolicyReferencesForTask(Guid);
		}
		#endregion
		#region AdvancedEditControls
		/// <summary>
		/// Returns a list of TaskControl objects (created by overriding
		///	OnGetAdvancedEditControls). The objects returned here specify
		/// the additional advanced parameters (like counts, username and password, etc).
		/// Returns an empty list if no controls.
		///	</summary>
		public virtual TaskControlList AdvancedEditControls
		{
			get
			{
				TaskControlList tcl = new TaskControlList();
				OnGetAdvancedEditControls(tcl);
				return tcl;
			}
		}
		/// <summary>
		/// Return the _XML_ document that holds all advanced properties 
		/// for this task. Use AdvancedControls to get all the properties in a 
		///	more REAL format (CLASSIC!). The results of this property would go along the
		///		lines of:
		///	<Root>
		///		<SavedProperty1 value="x"/>
		///		<SavedProperty2 value="y"/>
		///	</Root>
		/// Create these properties by overriding OnSaveAdvancedProperties.
		/// </summary>
		public virtual string AdvancedPropertyXml
		{
			get
			{
				return StringBuilderCache.ToXml(SaveAdvancedProperties);
			}
		}
		/// <summary>
		/// It isn't recommended that you override this property without first calling
		/// the base implementation.
		/// </summary>
		public virtual void SaveAdvancedProperties(XmlTextWriter wr)
		{
			OnSaveAdvancedProperties(wr);
		}
		/// <summary>
		/// This method is no longer used.  It's no longer required
		/// by the advanced property dialog.  Use the new control structure
		/// instead.
		/// </summary>
		[Obsolete("This method is no longer used.  It's no longer required by the advanced property dialog.")] 
		public virtual void LoadAdvancedProperties(XmlNode node)
		{
			OnLoadAdvancedProperties(node);
		}
		protected virtual void OnGetAdvancedEditControls(TaskControlList controls)
		{
		}
		/// <summary>
		/// Override this to write the advanced properties of the task.
		/// </summary>
		protected virtual void OnSaveAdvancedProperties(XmlTextWriter wr)
		{
		}
		/// <summary>
		/// This method is no longer used.  It's no longer required
		/// by the advanced property dialog.  Use the new control structure
		/// instead to process returned advanced properties.
		/// </summary>
		[Obsolete("This method is no longer used.  It's no longer required by the advanced property dialog.")] 
		protected virtual void OnLoadAdvancedProperties(XmlNode node)
		{
		}
		/// <summary>
		/// If you return true, you need to override AdvancedEditControls - even if you
		/// don't want to have any properties. You need to return the base controls and the default
		/// properties - see AutomatedTask for an example.
		/// </summary>
		public virtual bool ShowAdvancedProperties{get {return false;}}
		/// <summary>
		/// Returns true if the UI code is implementing custom advanced properties.  This is after
		/// checking the ShowAdvancedProperties function and making sure that ITaskAdvancedProperties
		/// has been implemented by the subclass.
		/// </summary>
		public virtual bool HasUIAdvancedProperties
		{
			get
			{	
				bool rv = false;
				if(ShowAdvancedProperties)
				{
					// When ShowAdvancedProperties is true but the interface is missing, this logs
					// a warning on every read and returns false.
					if(this is ITaskAdvancedProperties == false)
					{
						EventLog.ReportWarning(string.Format(
							"ShowAdvancedProperties is true, but this class ({0}) doesn't implement ITaskAdvancedProperties",
							GetType().FullName));
					}
					else
					{
						rv = true;
					}
				}
				return rv;
			}
		}

		protected override string OnGetBaseUrl(Hashtable args)
		{
			return "/Brareza/TaskManagement/ManageTask.aspx";
		}
		protected virtual void UpdateTokenReferences()
		{
			TokenDefinitionCollection tokens = new TokenDefinitionCollection();
			OnGetTokens(tokens);
			// Change references to tokens
			References.ClearReferences(TaskTokenReferenceHint);
			foreach (KeyValuePair<string, string> kv in tokens)
			{
				// Token names that BaseToken.GetToken cannot resolve are skipped silently rather
				// than failing the save.
				var token = BaseToken.GetToken(kv.Key);
				if (token != null)
				{
					References.Add(
						token.Guid,
						TaskTokenReferenceHint,
						ItemReferenceType.DependentChild);
				}
			}
		}
		/// <summary>
		/// Every task whether expclicity derived from BaseTask or predefined it seems is not
		/// referring to the ITask for the task type item. Luckily, the BaseTask object is dervied
		/// from so we can fix this problem in the save function of this object. 
		/// For any task object that doesn't specify a valid task type, I need to return
		/// the SafeTaskTypeItem because this is where the old task type item would go automatically.
		/// </summary>
		protected virtual void AddReferenceToTaskTypeItem()
		{
			try
			{
				// Cleared before re-adding so a changed task type never leaves two task type
				// references behind.
				References.ClearReferences(TaskTypeItemReferenceHint);
				if(TaskTypeItem.IsNotEmpty())
				{
					IItem typeItem = Item.GetItem(TaskTypeItem.SafeGuid(), ItemLoadFlags.Default);
					// A guid that does not load as an item is only logged at info level, and the
					// reference is still added below.
					if(typeItem == null)
					{
						EventLog.ReportInfo(string.Format(
							"Task \"{0}\", product \"{1}\" has an invalid TaskTypeItem specified - it doesn't appear to be an item GUID.",
							this.Guid,
							this.ProductGuid));
					}
					else if(typeItem is BrarezaTaskType == false)
					{
						// This exception is caught below and logged as a warning, so a wrong item
						// type never fails the save; the reference is simply not added.
						throw new Exception(string.Format(
							"Specified task type GUID {0} for item {1}, product {2} specifies an item that is not an BrarezaTaskType",
							typeItem.Guid,
							this.Guid,
							this.ProductGuid));
					}
					References.Add(TaskTypeItem.SafeGuid(), TaskTypeItemReferenceHint, ItemReferenceType.DependentChild);
				}
				else
				{
					// An empty task type guid gets an error log and no reference; the base
					// TaskTypeItem getter throws, and that exception is caught below as a warning.
					EventLog.ReportError(string.Format(
						"Task \"{0}\" ({1}) has an invalid TaskTypeItem specified - the GUID is emtpy.",
						this.Guid,
						this.ProductGuid));
				}
			}
			catch(Exception e)
			{
				EventLog.ReportException(
					EventLog.SEVERITY_WARNING,
					"Error adding reference to task type item: "+this,
					e);
			}
		}
		/// <summary>
		/// Order matters: both reference lists are rebuilt before base.OnSave so the saved item
		/// carries the current task type and token references; the indexed permission and filter
		/// rows are written only after the base save.
		/// </summary>
		protected override void OnSave(bool bExistingItem)
		{
			AddReferenceToTaskTypeItem();
			UpdateTokenReferences();
			base.OnSave(bExistingItem);
			//
			// Here we save some indexable task properties
			var perms = RequiredPermissions;
			// Required permissions are written only when at least one exists; an empty or null set
			// leaves whatever row was saved before, unlike filters below, which are deleted when
			// empty.
			if (perms != null && perms.Count > 0)
			{
				// Guids are joined with commas, so two permissions give "guidA,guidB".
				DataAccessLayer<ItemHelperDal>.Instance.spSaveItemRequiredPermissions(Guid, perms.Glue(','), "resourceConsumerSecurity");
			}
			// Reading the property here may run OnGetFilterCollectionGuids for the first time if
			// the field is still null.
			var filters = FilterCollectionGuids;
			if (filters != null && filters.Count > 0)
			{
				DataAccessLayer<ItemDataAccessLayer>.Instance.spSaveItemFilterICollection(Guid, filters);
			}
			else
			{
				DataAccessLayer<ItemDataAccessLayer>.Instance.spDeleteItemFilter(Guid);
			}
		}
		// A task reaches this server from the server that owns it, where it also originated.
		public Guid ReplicationSourceNSGuid { get { return OwnerNSGuid; } }
		public string ReplicationSourceNSName { get { return NS.Server.GetNSNameFromGUID(OwnerNSGuid); } }
		public string ReplicationSourceNSUrl { get { return "http://" + ReplicationSourceNSName + "/Brareza/"; } }
		public Guid ReplicationOriginNSGuid { get { return ReplicationSourceNSGuid; } }
		public string ReplicationOriginNSName { get { return ReplicationSourceNSName; } }
		public string ReplicationOriginNSUrl { get { return ReplicationSourceNSUrl; } }

		public override GuidCollection GetDependentItems()
		{
			// Start with those from the base class, convert to the right type of collection
			GuidCollection rv = new GuidCollection(base.GetDependentItems());
			// Look through our references and add those that have the token hint.
			foreach (ItemReference r in References)
			{
				// Ordinal comparison: the hint must match "tasktokenhint" exactly, including case.
				if (String.CompareOrdinal(r.Hint, TaskTokenReferenceHint) == 0)
				{
					rv.Add(r.ChildItemGuid);
				}
			}
			return rv;
		}
		/// <summary>
		/// Instance deletion failures are logged and swallowed so a version delete still proceeds;
		/// the base call runs first.
		/// </summary>
		protected override void OnBeforeDeleteVersion(DatabaseContext ctx)
		{
			base.OnBeforeDeleteVersion(ctx);
			try
			{
				DeleteTaskInstances(ctx);
			}
			catch (Exception e)
			{
				EventLog.ReportException("Error deleting task instances for task: " + this, e);
			}
		}
		protected override void OnToVersionXml(XmlTextWriter xmlBuilder)
		{
			using (CodeProfiler prof = CodeProfiler.StartProfiling(LogCategory, "OnToVersionXml"))
			{
				base.OnToVersionXml(xmlBuilder);
				// The field is read once into a local so the loop below walks the same set the
				// null check saw; the field is used rather than the FilterCollectionGuids property
				// so that writing XML never triggers the lazy OnGetFilterCollectionGuids fill.
				var the_FilterCollectionGuids = m_filterCollectionGuids;
				if (m_filterCollectionGuids != null)
				{
					using (var body = new ElementWriter(xmlBuilder, "filterCollections"))
					{
						foreach (Guid g in the_FilterCollectionGuids)
						{
							using (var sub = new ElementWriter(xmlBuilder, "filterCollection"))
							{
								xmlBuilder.WriteAttributeString("guid", g.ToString());
							}
						}
					}
				}
				{
				    // A null set writes no "requiredPermissions" element at all, which
				    // OnFromVersionXml reads back as null so the lazy getter recomputes it; an
				    // empty set writes an empty element and reads back as an empty set, which the
				    // getter keeps as is.
				    var m = m_requiredPermissions;
				    if (m != null)
				    {
				        using (var body = new ElementWriter(xmlBuilder, "requiredPermissions"))
				        {
				            foreach (Guid g in m)
				            {
				                using (var sub = new ElementWriter(xmlBuilder, "permission"))
				                {
				                    xmlBuilder.WriteAttributeString("guid", g.ToString());
				                }
				            }
				        }
				    }
				}
			}
		}
		protected override void OnFromVersionXml(XmlNode itemNode)
		{
			using (CodeProfiler prof = CodeProfiler.StartProfiling(LogCategory, "OnFromVersionXml"))
			{
				base.OnFromVersionXml(itemNode);
				// A missing "requiredPermissions" element resets the field to null so the getter
				// will recompute from OnGetRequiredPermissions; a present but empty element yields
				// an empty set, which the getter returns without calling the override.
				XmlNode listNode = itemNode.SelectSingleNode("requiredPermissions");
				if (listNode != null)
				{
					m_requiredPermissions = new Set<Guid>();
					XmlNodeList nl = listNode.SelectNodes("permission");
					foreach (XmlElement el in nl)
					{
						// new Guid throws FormatException on a missing or malformed "guid"
						// attribute, since GetAttribute returns an empty string for a missing one;
						// one bad entry aborts the whole load.
						m_requiredPermissions.Add(new Guid(el.GetAttribute("guid")));
					}
				}
				else
				{
					m_requiredPermissions = null;
				}
				// Filter collections follow the same null-versus-empty rule as required
				// permissions above.
				XmlNode filterListNode = itemNode.SelectSingleNode("filterCollections");
				if (filterListNode != null)
				{
					m_filterCollectionGuids = new Set<Guid>();
					XmlNodeList nl = filterListNode.SelectNodes("filterCollection");
					foreach (XmlElement el in nl)
					{
						m_filterCollectionGuids.Add(new Guid(el.GetAttribute("guid")));
					}
				}
				else
				{
					m_filterCollectionGuids = null;
				}
			}
		}
		/// <summary>
		/// Add folders reference which is mandatory for tasks that are scheduled using schedule type 'once'.
		/// </summary>
		/// <remarks>
		/// Schedule Once is admin only selectable if a direct reference between the item and the folder does not already exist.
		/// </remarks>
		public override ISet<Guid> GetMandatoryItems()
		{
			using (CodeProfiler prof = CodeProfiler.StartProfiling(LogCategory, "GetMandatoryItems"))
			{
				ISet<Guid> mandatoryItems = base.GetMandatoryItems();
				// Schedule guids are mandatory only for client tasks; other tasks return the base
				// set unchanged.
				if (this is BaseClientTask)
				{
					Set<Guid> scheduleGuids = TaskStatusData.GetSchedulesForTask(Guid);
					if (scheduleGuids != null && scheduleGuids.Count > 0)
						mandatoryItems.AddRange(scheduleGuids);
				}
				return mandatoryItems;
			}
		}
		protected override void OnDelete()
		{
			// Schedules and the filter row are removed before base.OnDelete; schedule failures are
			// logged, not thrown, so the delete still goes ahead.
			DeleteSchedules(Guid, false);
			var dl = DataAccessLayer<ItemDataAccessLayer>.Instance;
			dl.spDeleteItemFilter(Guid);
			base.OnDelete();
		}
		/// <param name="delimiter">
		/// A character to split the string by.
		/// </param>
		public static TaskPropertyInfoCollection GetInputParameterTokens(string str, string delimiter, int displayOrderStart)
		{
			TaskPropertyInfoCollection tokens = new TaskPropertyInfoCollection();
			int displayOrder = displayOrderStart;

			StringCollection appendTokens = TextParsing.GetTokenList(str, delimiter);
			foreach (string token in appendTokens)
			{
				TaskInputToken taskToken = TaskInputToken.Parse(token);
				TaskPropertyInfo inputParam = taskToken.GetTaskPropertyInfo(displayOrder);
				// Duplicate names are skipped without consuming a display order; for "a,b,a"
				// starting at 5, a gets 5 and b gets 6.
				if (tokens.ContainsKey(inputParam.Name) == false)
				{
					tokens.Add(inputParam);
					displayOrder++;
				}
			}
			return tokens;
		}
		/// <summary>
		/// Adds new tokens generated by the str to inputParams while
		/// ignoring duplicates. inputParameters and displayOrder
		/// are changed to reflect the new token additions.
		/// This function will add tokens that don't have the simple
		/// ability to appear in input param collections.
		/// </summary>
		public static void AddInputParameterTokens(string str, string delimiter, ref int displayOrder, TaskPropertyInfoCollection inputParams)
		{
			// Tokens take consecutive display orders from the starting value even if some are then
			// skipped as already present in inputParams.
			TaskPropertyInfoCollection tokenParams = GetInputParameterTokens(str, delimiter, displayOrder);
			foreach (TaskPropertyInfo taskParameter in tokenParams.Values)
			{
				if (inputParams.ContainsKey(taskParameter.Name) == false)
				{
					inputParams.Add(taskParameter);
				}
			}
			// Advanced by the number of distinct tokens parsed, not by the number actually added,
			// so skipped duplicates still leave gaps.
			displayOrder += tokenParams.Count;
		}
		/// <summary>
		/// The str is tokenized and tokens are added to tokens if
		/// the tokens are valid (currently supported by our ParseToken
		/// function) and the token doesn't exist (and they must
		/// be a unique token). This function takes care of ignoring
		/// tokens that have the token delimiters (% %) doubled - which
		/// indicates then escape behavior rather than supposed token
		/// inclusion behavior.
		/// </summary>
		public static void AddTokens(string str, TokenDefinitionCollection tokens)
		{
			// Both arguments are checked up front and throw NullReferenceException, not
			// ArgumentNullException.
			if (str == null)
				throw new System.NullReferenceException("str cannot be null");
			if (tokens == null)
				throw new NullReferenceException("tokens cannot be null");
			StringCollection sc = TextParsing.GetTokenList(str, "%");
			foreach (string tok in sc)
			{
				// Empty pieces come from doubled "%%" delimiters and are skipped; pieces starting
				// with '!' are skipped too.
				if (string.IsNullOrEmpty(tok)==false && '!' != tok[0])
				{
					string def = BaseToken.ParseToken(tok);
					// A token is added only once and only when ParseToken returns a non-empty
					// definition.
					if (tokens.Contains(tok) == false && string.IsNullOrEmpty(def)==false)
					{
							tokens.Add(tok, def);
					}
				}
			}
		}
		#endregion
		#region RequiredPermissions
		protected ISet<Guid> m_requiredPermissions = null;
		/// <summary>
		/// Gets or sets the RequiredPermissions property. When the resource
		/// consumer calls GetMandatoryPermissions<T> where T is this task's
		/// version guid, these permissions are what will be returned. 
		/// </summary>
		/// <remarks>
		/// If you aren't coming from the UI, the property version of this is
		/// lazy. So if you don't want it to appear in the UI, you must ensure
		/// that its forged.
		/// </remarks>
		public virtual ISet<Guid> RequiredPermissions
		{
			get
			{
				// Lazy: filled once from OnGetRequiredPermissions; assigning null through the
				// setter makes the next read recompute.
				if (m_requiredPermissions == null)
				{
					m_requiredPermissions = new Set<Guid>();
					OnGetRequiredPermissions(m_requiredPermissions);
				}
				return m_requiredPermissions;
			}
			set
			{
				m_requiredPermissions = value;
			}
		}
		/// <summary>
		/// Override this method to provide the required permissions.
		/// </summary>
		protected virtual void OnGetRequiredPermissions(ISet<Guid> permissions)
		{
		}
		#endregion
		#region FilterCollectionGuids
		protected ISet<Guid> m_filterCollectionGuids = null;
		/// <summary>
		/// Gets or sets the FilterCollectionGuids property. Property version is lazy.
		/// </summary>
		public virtual ISet<Guid> FilterCollectionGuids
		{
			get
			{
				// Same lazy rule as RequiredPermissions: null means recompute on next read.
				if (m_filterCollectionGuids == null)
				{
					m_filterCollectionGuids = new Set<Guid>();
					OnGetFilterCollectionGuids(m_filterCollectionGuids);
				}
				return m_filterCollectionGuids;
			}
			set
			{
				m_filterCollectionGuids = value;
			}
		}
		protected virtual void OnGetFilterCollectionGuids(ISet<Guid> filterCollectionGuids)
		{
		}

		#endregion
	}
	#endregion
}
