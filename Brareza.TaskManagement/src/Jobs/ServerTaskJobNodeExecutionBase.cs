using System;
using System.Collections;
using Brareza.DotNetLib;
using Brareza.DotNetLib.Collections;
using Brareza.NS.Logging;
using Brareza.TaskManagement.Common;
using Brareza.TaskManagement.Common.Data;
using Brareza.TaskManagement.Common.Jobs;
using Brareza.TaskManagement.Data;
using Brareza.TaskManagement.DisplayTypes;
using Brareza.TaskManagement.Jobs.Conditions;
using Brareza.TaskManagement.ServerTasks;

namespace Brareza.TaskManagement.Jobs
{
	/// <summary>
	/// Part of the execution handler for ServerTaskJobs, this execution handler handles task nodes
	/// </summary>
	public class ServerTaskJobNodeExecutionBase
	{
		#region public members
		protected TaskVersionGuid m_taskVersionGuid = TaskVersionGuid.EmptyTask;
		public TaskVersionGuid TaskVersionGuid
		{
			get { return m_taskVersionGuid; }
			set	{ m_taskVersionGuid = value; }
		}

		protected JobNodeGuid m_nodeGuid = JobNodeGuid.EmptyNode;
		public JobNodeGuid JobNodeGuid
		{
			get { return m_nodeGuid; }
			set { m_nodeGuid = value; }
		}
		#endregion

		#region constructors and destructors
		/// <summary>
		/// Initializes a new instance of the ServerTaskJobNodeExecutionBase class.
		/// </summary>
		public ServerTaskJobNodeExecutionBase( TaskVersionGuid taskVersionGuid, JobNodeGuid nodeGuid ) : base()
		{
			m_taskVersionGuid = taskVersionGuid;
			m_nodeGuid = nodeGuid;
		}
		#endregion

		#region protected members
		/// <summary>
		/// Only attempts to convert the input if there is a definite need and the conversion succeeds.
		/// Need is estimated by comparing the runtime type of the provided input against the framework type associated with the display type
		/// for the input parameter.
		/// </summary>
		/// <param name="paramName">The string representing the name of the input parameter that will accept this value.</param>
		/// <param name="output">The object with the realt type of the output parameter that will be passed to the given input parameter.</param>
		/// <returns>An object with a type that the dispaly type can understand.</returns>
		protected object ConvertParam( IBaseTask nodeTask, string paramName, object output )
		{
			if ( output == null )
				throw new Exception( String.Format( "The output {0} from {1} was null", paramName, nodeTask.Name ) );

			object input = output;

			if ( nodeTask.InputParameters.ContainsKey( paramName ) )
			{
				BasePropertyDisplayType displayType = (BasePropertyDisplayType)NS.ItemManagement.Item.GetItem( nodeTask.InputParameters[paramName].DisplayTypeGuid, NS.ItemManagement.ItemLoadFlags.Default );
				// Converts only when the runtime type differs from the display type's framework
				// type. Matching values are passed as they are.
				if ( output.GetType() != displayType.FrameworkType )
					input = displayType.Convert( output );
			}
			else
				EventLog.ReportWarning( "Trying to map output to input, we have a node map entry for \"" + paramName + "\" but the task doesn't have that listed as an input" );
			return input;
		}

		/// <summary>
		/// Replaces any input values passed in that are really output values from previous tasks with those output values.
		/// </summary>
		/// <param name="nodeTask"></param>
		/// <param name="input">Modified with the values from the provided map</param>
		/// <param name="jobState"></param>
		/// <param name="instance"></param>
		protected void UpdateTaskOutputInParamList( BaseTask nodeTask, ParameterValueCollection input, Hashtable jobState, TaskManagement.Data.ITaskExecutionInstance instance )
		{
			// Copies the keys first, because input is assigned to inside the loop.
			ArrayList keys = new ArrayList();
			keys.AddRange( input.Keys );

			foreach ( string paramName in keys )
			{
				object val = input[paramName];

				// Only PreviousTaskOutputParameterValue placeholders are replaced. Literal values
				// stay as they are.
				if ( val != null && val is PreviousTaskOutputParameterValue )
				{
					PreviousTaskOutputParameterValue prevVal = (PreviousTaskOutputParameterValue)val;
					// The earlier task's instance is found by this job's instance GUID together
					// with the producing node GUID.
					ITaskExecutionInstance prevExe = TaskExecutionInstance.GetTaskInstance( instance.TaskInstanceGuid, prevVal.JobNodeGuid );
					if ( prevExe == null )
						throw new Exception( "Unable to load task instance \"" + prevVal.JobNodeGuid.ToString() + "\" whose output was to be used for this tasks input" );
					else
					{
						// Success and ReturnValue are matched ignoring case and read from the
						// instance itself, not from its output property values.
						if ( string.Compare( prevVal.PropertyName, OutputPropertyConstants.Success, true ) == 0 )
							input[paramName] = ConvertParam( nodeTask, paramName, prevExe.Success );
						else if ( string.Compare( prevVal.PropertyName, OutputPropertyConstants.ReturnValue, true ) == 0 )
							input[paramName] = ConvertParam( nodeTask, paramName, prevExe.ReturnCode );
						else if ( !prevExe.OutputPropertyValues.ContainsKey( prevVal.PropertyName ) )
							EventLog.ReportError( "Unable to find output '" + prevVal.PropertyName + "' from job node " + prevVal.JobNodeGuid + " which was supposed to be used as the input '" + paramName + "' for this task" );
						else						
							input[paramName] = ConvertParam( nodeTask, paramName, prevExe.OutputPropertyValues[prevVal.PropertyName] );
					}
				}
			}
		}

		/// <summary>
		/// Overlays the input parameters from the the instance to the task and initializes the parameters needed
		/// that have output parameters mapped to the input of this task
		/// </summary>
		/// <returns></returns>
		protected ParameterValueCollection GetTaskInputParameters( BaseTask nodeTask, Hashtable jobState, TaskManagement.Data.ITaskExecutionInstance instance )
		{
            ParameterValueCollection input = new ParameterValueCollection();
            JobInputParameterMap map = (JobInputParameterMap)jobState["@JobInputParameterMap"];
			TaskPropertyInfoCollection ips = nodeTask.InputParameters;

			if ( map.ContainsKey( JobNodeGuid ) && map[JobNodeGuid].Count > 0 )
			{
				// Clones the mapped collection so the map kept in job state is not changed by the
				// substitution below.
				input = map[JobNodeGuid].Clone();
				UpdateTaskOutputInParamList( nodeTask, input, jobState, instance );
			}

			//overlay any of the input from the job that override the tasks default input values
			foreach ( string propName in instance.InputParameterValues.Keys )
			{
				if ( propName.IndexOf( '.' ) != -1 )
				{
					string[] splitName = propName.Split( new char[] { '.' } );
					if ( splitName[0].Length == 36 && splitName[0].IndexOf( '-' ) != -1 && (BrarezaGuid)JobNodeGuid == new JobNodeGuid( splitName[0] ) )
						input[splitName[1]] = instance.InputParameterValues[propName];
				}
				else if ( ips.ContainsKey( propName ) )
				{
					// Mapped and resolved values win over plain job-level values with the same
					// name.
					if ( !input.ContainsKey( propName ) || input[propName] == null )
						input[propName] = instance.InputParameterValues[propName];
				}
			}
            
			return input;
		}

		/// <summary>
		/// If the Job is in FailIfAnyTasksFail mode, checks to see if the task just
		/// finished failed, and if so causes the Job to quit
		/// </summary>
		/// <param name="jobState"></param>
		/// <param name="nodeInstance"></param>
		/// <returns></returns>
		protected ServerJobExecStatus CheckTaskFailures( Hashtable jobState, TaskManagement.Data.ITaskExecutionInstance nodeInstance )
		{
			ServerJobExecStatus execStatus = ServerJobExecStatus.Continue;

			//if we're in fail if any task fails mode and we encountered a failed task, then
			//end job execution immediately
			if ( jobState.Contains( "@FailIfAnyTasksFail" )
				&& (bool)jobState["@FailIfAnyTasksFail"]
				&& nodeInstance.InstanceStatus == TaskInstanceStatus.Failed )
			{
				IBaseTask nodeTask = (IBaseTask) TaskManagement.VersionItem.GetVersion( nodeInstance.TaskVersionGuid );
				if ( !( nodeTask is IConditionTask ) )			// We don't want to consider condition tasks on failure
					throw new ServerJobFailedOnTaskException( nodeInstance.ReturnCode, nodeInstance.TaskInstanceGuid );
			}
			return execStatus;
		}
		#endregion

		#region IServerJobExecution members
		/// <summary>
		/// The first call starts the child task, records the node with a null value and returns
		/// Sleep. Later calls poll the child: once it has succeeded or failed, the node maps to the
		/// child's instance GUID, and that GUID maps to its success flag.
		/// </summary>
		public ServerJobExecStatus Execute( Hashtable jobState, TaskManagement.Data.ITaskExecutionInstance instance )
		{
			Hashtable executedNodes = (Hashtable)jobState["@ExecutedNodes"];
			ServerJobExecStatus execStatus = ServerJobExecStatus.Continue;
			BaseTask nodeTask = (BaseTask)TaskManagement.VersionItem.GetVersion( TaskVersionGuid );
			if ( executedNodes.Contains( JobNodeGuid ) )
			{
				IServerTaskExecutionInstance nodeInstance = (IServerTaskExecutionInstance)nodeTask.LoadTaskInstance( instance.TaskInstanceGuid, JobNodeGuid );
				if ( nodeInstance.IsSucceededOrFailed() )
				{
					executedNodes[JobNodeGuid] = nodeInstance.TaskInstanceGuid;
					executedNodes[nodeInstance.TaskInstanceGuid] = nodeInstance.Success;
					// Records the last finished node for use later in the job.
					jobState["@LastNodeGuid"] = JobNodeGuid;
					execStatus = CheckTaskFailures( jobState, nodeInstance );
				}
				else
					execStatus = ServerJobExecStatus.Sleep;
			}
			else
			{
				// Inputs are resolved just before the child starts, so outputs of nodes that
				// finished earlier are available.
				ParameterValueCollection input = GetTaskInputParameters( nodeTask, jobState, instance );

				// Special handling to extract the roles being used when the Job was invoked and pass them on to the task
				if ( instance.InputParameterValues.ContainsKey( ServerJob.UserRolesInputParameterName ) ) 
				{
					System.Collections.Generic.IList<string> roles = new System.Collections.Generic.List<string>();

					// The roles arrive as one comma-separated string. With "a,b", the task gets
					// the roles "a" and "b".
					string[] roleArray = instance.InputParameterValues[ServerJob.UserRolesInputParameterName].ToString().Split(',');
					foreach ( string role in roleArray ) 
					{
						roles.Add( role );
					}
					BaseTask.ExecuteTask( new TaskVersionGuid( nodeTask.VersionGuid.Guid ), string.Empty, instance.ExecutedBy, instance.TaskInstanceGuid.Guid, JobNodeGuid, input, roles );
			        // Asks the task manager to look for work again, so the newly queued child is
			        // picked up. Only this branch does this.
			        ServerTaskManager.CheckForTasksToProcess();
				}
				else 
				{
					EventLog.ReportWarning("ServerTaskJobExecutionBase.Execute(): No user roles passed in - task will be run with all permissions");
					BaseTask.ExecuteTask( new TaskVersionGuid( nodeTask.VersionGuid.Guid ), string.Empty, instance.ExecutedBy, instance.TaskInstanceGuid.Guid, JobNodeGuid, input );
				}

				// Recorded as null until the child finishes. The group treats a null value as not
				// yet run, so this node is revisited on the next pass.
				executedNodes.Add( JobNodeGuid, null );
				execStatus = ServerJobExecStatus.Sleep;
			}
			return execStatus;
		}
		#endregion
	}
}
