using System;
using System.Collections.Generic;
using System.Data;
using System.Runtime.InteropServices;
using Brareza.DotNetLib;
using Brareza.DotNetLib.Collections;
using Brareza.NS.ItemManagement;
using Brareza.TaskManagement.Common;
using Brareza.TaskManagement.Data;

namespace Brareza.TaskManagement
{
	[Guid("63d428e4-defd-48b4-b511-93b9469c4741")]
	public interface IBaseTask : IItemVersion, IItemReference, IItemReplication
	{
		// The page that shows the task.
		string GetUrl(System.Collections.Hashtable args);

		/// <summary>Gets the saved input parameters for the version.</summary>
		TaskPropertyInfoCollection InputParameters { get; }

		/// <summary>Gets the saved output parameters for the version.</summary>
		TaskPropertyInfoCollection OutputProperties { get; }

		/// <summary>Gets a ClassInfo item that points to a class literal that is guaranteed to be the UI component for this task type.</summary>
		TaskEditControlClassGuid TaskEditControl { get; }

		/// <summary>Gets a ClassInfo item that points to a class literal that is guaranteed to be the UI component for this task type.</summary>
		TaskStatusControlClassGuid TaskInstancesStatusGridControl { get; }

		/// <summary>Gets the task type (task list, software, inventory, etc)</summary>
		TaskTypeItemGuid TaskTypeItem { get; }

		/// <summary>
		/// Whether the task UI offers advanced properties.
		/// </summary>
		bool HasUIAdvancedProperties { get; }

		/// <summary>Creates a new TaskInstance for this task.</summary>
		ITaskExecutionInstance CreateTaskInstance(string name, string executedBy, Guid parentTaskInstanceGuid,
			JobNodeGuid jobNodeGuid, ParameterValueCollection inputPropertyValues, IList<string> userRoles);

		/// <summary>
		/// Three ways to load an instance: by its GUID, from an already fetched data row, or as the
		/// child of a parent instance for one job node.
		/// </summary>
		ITaskExecutionInstance LoadTaskInstance(TaskInstanceGuid taskInstanceGuid);

		ITaskExecutionInstance LoadTaskInstance(DataRow dr);

		ITaskExecutionInstance LoadTaskInstance(TaskInstanceGuid parentTaskInstanceGuid, JobNodeGuid jobNodeGuid);

		/// <summary>
		/// Gets a collection of runtime input parameters by filtering the master collection
		/// based on type.
		/// </summary>
		/// <param name="requiredPresentAttributes">
		/// Any attributes in this array are required to be present on the property.
		/// </param>
		/// <param name="requiredNotPresentAttributes">
		/// Any attributes in this array cannot be present on the property.
		/// </param>
		/// <returns>A param collection of properties that meet the attribute listing criteria</returns>
		TaskPropertyInfoCollection GetFilteredInputParameters(Type[] requiredPresentAttributes,
			Type[] requiredNotPresentAttributes);

		/// <summary>
		/// Called before a task instance is started and after scheduling.
		/// </summary>
		/// <param name="instance">
		/// The instance that has just been allocated
		/// </param>
		/// <param name="userRoles">
		/// User roles (can be NULL).
		/// </param>
		void ProcessPreExecute(ITaskExecutionInstance instance, IList<string> userRoles);

		/// <summary>
		/// Runs the pre-execute processing on input values before an instance exists; userRoles may
		/// be null as in ProcessPreExecute.
		/// </summary>
		void ProcessPreExecuteInputParameters(ParameterValueCollection inputParameters, IList<string> userRoles);

		/// <summary>
		/// Like ProcessPreExecuteInputParameters, but the input values are not expanded.
		/// </summary>
		void ProcessPreExecuteInputParametersWithoutExpansion(ParameterValueCollection inputParameters, IList<string> userRoles);

		/// <summary>
		/// Permission checks for the current user against this task.
		/// </summary>
		bool UserCanView { get; }

		bool UserCanRun { get; }

		bool UserCanEdit { get; }

		bool UserCanDelete { get; }

		List<Guid> GetJobReferences();

		List<Guid> GetTaskBasedPolicyReferences();

		/// <summary>
		/// Instances keyed by instance GUID, limited to those under the given parent.
		/// </summary>
		Dictionary<TaskInstanceGuid, ITaskExecutionInstance> GetTaskInstances(BrarezaGuid parentGuid);

		Dictionary<TaskInstanceGuid, ITaskExecutionInstance> GetRunningInstances();

		/// <summary>
		/// Sets of GUIDs for the permissions required and the filter collections used.
		/// </summary>
		Brareza.Common.Collections.Generic.ISet<Guid> RequiredPermissions { get; set; }

		Brareza.Common.Collections.Generic.ISet<Guid> FilterCollectionGuids { get; set; }
	}
}
