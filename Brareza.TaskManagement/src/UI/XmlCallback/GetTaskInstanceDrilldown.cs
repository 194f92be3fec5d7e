using System;
using System.Collections;
using System.IO;
using System.Runtime.InteropServices;
using Brareza.Common.Collections.Generic;
using Brareza.NS.Exceptions;
using Brareza.NS.ItemManagement;
using Brareza.NS.Security;
using Brareza.NS.DataAccessLayer;

using Brareza.TaskManagement.Common.XmlHttp;
using Brareza.TaskManagement.Data;
using Brareza.TaskManagement.ServerTasks;
using Brareza.TaskManagement.Tokens;

using dame=Brareza.NS;

namespace Brareza.TaskManagement.UI.XmlCallback
{
	[Guid("d066366f-74ed-4e98-a18a-b247ff4a1cd3")]
	public class GetTaskInstanceDrilldown : BaseTextXmlHttpCallback
	{
        /// <summary>
        /// Gets a value indicating whether another request can use the <see cref="T:System.Web.IHttpHandler"></see> instance.
        /// </summary>
        /// <returns>true if the <see cref="T:System.Web.IHttpHandler"></see> instance is reusable; otherwise, false.</returns>
        public override bool IsReusable
        {
            // Reuse across requests is possible because all request state is held in locals and
            // the handler has no instance fields.
            get { return true; }
        }

		protected override void WriteResponse(StringWriter sw)
		{
			string instanceId = Request.Params["TaskInstanceGuid"];
			if( string.IsNullOrEmpty( instanceId ) )
				throw new Exception( "No TaskInstanceGuid specified on the URL." );

		    string operation = Request.Params["Operation"]; 
			if( string.IsNullOrEmpty( operation ) )
				throw new Exception( "No Operation specified on URL." );
			
			// This is used to associate the databasetime with the profiling results
			Brareza.Profiling.CodeProfiling.CodeProfiler codeProfiler = Brareza.Profiling.CodeProfiling.CodeProfiler.GetEnclosing();
			using ( dame.ContextManagement.AdminDatabaseContext.GetTopContext() )
			{
				if (codeProfiler != null)
				{
					Brareza.Profiling.CodeProfiling.CodeProfiler.Attach(codeProfiler, "instance", instanceId);
					Brareza.Profiling.CodeProfiling.CodeProfiler.Attach(codeProfiler, "operation", operation);
				}

				// Input that is not a valid guid throws here, and the caller then gets the generic
				// drilldown failure text.
				Guid instanceGuid = new Guid(instanceId);

				// First, see if this is a schedule and return it to the caller
				if ( Item.ItemExists(instanceGuid) )
				{
					// Schedule guids are checked first. For a schedule, only task view permission
					// is checked, with no per-computer resource check.
					TaskSchedule taskSchedule = (TaskSchedule)Item.GetItem(instanceGuid);
					IBaseTask task = (IBaseTask)VersionItem.GetVersion( taskSchedule.TaskToRunGuid);
					if (!task.UserCanView)
						throw new BrireRenSecurityException("User doesn't have permission to view the task related to this instance.");

					// details
					if (String.Compare(operation, "Drilldown", StringComparison.OrdinalIgnoreCase) == 0)
					{
						sw.Write("/Brareza/TaskManagement/TaskScheduleMaintenance.aspx?ScheduleGuid={0}&Function=modify", instanceGuid);
					}

					// view task
					else if (String.Compare(operation, "ViewTask", StringComparison.OrdinalIgnoreCase) == 0)
					{
						sw.Write(task.GetUrl(new Hashtable()));
					}

					// don't know what to do so leave
					else
						throw new Exception("Invalid operation");
				}

				// If it isn't a schedule, then maybe it's a task_execution_instance
				else if ( TaskExecutionInstance.InstanceExists(instanceGuid) )
				{
					var tempTask = TaskExecutionInstance.GetTaskInstance( instanceGuid );
					bool isServerInstance = tempTask is ServerTaskExecutionInstance;
					IBaseTask task = (IBaseTask)VersionItem.GetVersion(tempTask.TaskVersionGuid);
					if (!task.UserCanView)
						throw new BrireRenSecurityException("User doesn't have permission to view the task related to this instance.");

					// Both checks must pass: the user must be able to view the task and, for
					// composite client instances, every involved computer.
					ApplySecurity( instanceGuid, isServerInstance );

					// details
					if (String.Compare(operation, "Drilldown", StringComparison.OrdinalIgnoreCase) == 0)
					{
						// For tasks that are not replicable, an absolute drilldown url is reduced to its
						// path and query so that it is resolved against the current server.
						string url = tempTask.StatusDrilldownUrl;
						// A non-replicable task loses the scheme and host of an absolute URL,
						// keeping only path and query. Relative or malformed URLs, and URLs of
						// replicable tasks, are written unchanged.
						if (!((VersionItemBase)task).IsReplicable() && Uri.IsWellFormedUriString(tempTask.StatusDrilldownUrl, UriKind.Absolute))
							url = new Uri(tempTask.StatusDrilldownUrl, UriKind.Absolute).PathAndQuery;

						sw.Write(url);
					}

					// view computer
					else if (String.Compare(operation, "ViewComputer", StringComparison.OrdinalIgnoreCase) == 0)
					{
						sw.Write(TaskExecutionInstance.GetResourceManagerUrl(tempTask.ResourceGuid));
					}

					// view task
					else if (String.Compare(operation, "ViewTask", StringComparison.OrdinalIgnoreCase) == 0)
					{
						sw.Write(task.GetUrl(new Hashtable()));
					}

					// don't know what to do so leave
					else
						throw new Exception("Invalid operation");
				}

				// not a schedule or task_execution_instance guid so no instance exists
				else
				{
					// Unknown guids get this page for any operation, including one that would
					// otherwise be rejected as invalid.
					sw.Write("/Brareza/TaskManagement/NoInstance.aspx");
				}
			}
		}


        /// <summary>
        /// Returns without checking for administrators, for server instances and for instances with
        /// no child rows. Otherwise it throws unless every involved computer is visible.
        /// </summary>
        private static void ApplySecurity(Guid taskInstanceGuid, bool isServerInstance )
		{
			// If crs, no need to check anything
			if (SecurityTrusteeManager.IsAlvovioAdministrator)
				return;

			// If this is a server task, it's always targeted to the server as a scripting host, so we always assume visibility
			if ( isServerInstance )
				return;

			/*
			 * This is just a simple collection with KPIs. If this is empty, it just means that this isn't a 
			 * composite instance; this is just a regular, simple instance.
			 */
			System.Data.DataTable retVal = DataAccessLayer<DAL.TaskInstance>.Instance.GetSimpleChildInstanceStatus( taskInstanceGuid );
			if (retVal == null || retVal.Rows.Count <= 0)
				return;

			// The set removes duplicates, so several child rows on one computer count once and the
			// count comparison below stays meaningful.
			Set<Guid> resourcesInvolved = new Set<Guid>(retVal.Rows.Count);
			foreach (System.Data.DataRow dr in retVal.Rows)
				resourcesInvolved.Add(Diagnostics.Utility.GuidOps.Obj2Guid(dr["ResourceGuid"]));

			var resourcesVisible = SecurityCache.DemandResources(resourcesInvolved);

			if (resourcesVisible.Count < resourcesInvolved.Count)
				throw new BrireRenSecurityException("User doesn't have permission to view the computers related to this instance.");
		}

		/// <summary>
		/// Security failures get their own message. Every other error, including a missing
		/// parameter, a bad guid or an invalid operation, shares the drilldown failure text.
		/// </summary>
		protected override string GetExceptionResponseText(Exception e)
		{
			if (e is BrireRenSecurityException)
				return Resources.GetString("taskInstanceSecurityFailure");
			return Resources.GetString("taskInstanceDrilldownFailure");
		}
	}
}
