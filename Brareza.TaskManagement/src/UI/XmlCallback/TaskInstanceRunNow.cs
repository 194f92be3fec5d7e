/*
 * Answers an XML HTTP callback that starts task runs from the UI. WriteResponse dispatches on the
 * Function query value. RestartInstance reruns existing task instances; any other value quick-runs
 * a task version against targets posted in the body. A multi-instance restart reads guids from the
 * POST body, splits instances from schedules, and either restarts the instances inline or, past
 * the count thresholds, queues a delayed background run and returns a warning text. Instance guids
 * are parsed once per request and cached in private fields, and failures go back as XML failure
 * responses.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;
using System.Threading;
using System.Xml;
using Brareza.Common;
using Brareza.Common.Collections.Generic;
using Brareza.Common.Threading;
using Brareza.DotNetLib;
using Brareza.DotNetLib.Collections;
using Brareza.DotNetLib.Xml;
using Brareza.Diagnostics.Utility;
using static Brareza.NS.Configuration.Core;
using Brareza.NS.ContextManagement;
using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;
using Brareza.NS.Utilities;
using Brareza.TaskManagement.Common;
using Brareza.TaskManagement.Common.XmlHttp;
using Brareza.TaskManagement.Data;
using Brareza.TaskManagement.UI.Exceptions;
using Brareza.Profiling.CodeProfiling;

namespace Brareza.TaskManagement.UI.XmlCallback
{
	[Guid("e1f36da2-f7c6-4ed5-be14-7c19d6a8586f")]
	public class TaskInstanceRunNow : BaseTextXmlHttpCallback
	{
		private static readonly BrarezaResourceManager _rm = BrarezaResourceManager.GetResourceManager(typeof(TaskInstanceRunNow));
		private const string LogCategory = "TaskInstanceRunNow";

		/// <summary>
		/// Null until IsMultiInstanceRequest first reads the MultiInstance request value.
		/// </summary>
		private bool? _isMultiInstanceRequest;
		/// <summary>
		/// Filled on first access so the query string or body is parsed only once per request.
		/// </summary>
		private Set<Guid> _taskInstanceGuids;

		private static int TaskAsyncRunCountThreshold
		{
			// Compared in DecideAsync with the instance count including children. It is read from
			// settings on each access, with bounds 1 and int.MaxValue and a default of 10000.
			get { return Settings.GetInt("TaskAsyncRunCountThreshold", 1, int.MaxValue, 10000); }
		}

		protected string Function
		{
			get { return Request.QueryString["Function"]; }
		}

		[SuppressMessage("Microsoft.ACESec.CATNet.Core.Rules", "ACESEC05", Justification = "This is false positive. And not used in any redirect flow.")]
		protected TaskVersionGuid TaskVersionGuid
		{
			get { return new TaskVersionGuid(Request.QueryString["TaskVersionGuid"]); }
		}

		protected TaskInstanceGuid TaskInstanceGuid
		{
			get
			{
				Set<Guid> instances = TaskInstanceGuids;
				// Returns the first guid the parsed set enumerates, or the empty instance guid
				// when nothing was parsed.
				return instances != null && instances.Count > 0 ?
					new TaskInstanceGuid(instances.First()) : TaskInstanceGuid.EmptyInstance;
			}
		}

		private bool IsMultiInstanceRequest
		{
			get
			{
				if (_isMultiInstanceRequest == null)
				{
					// A missing MultiInstance value falls back to false, which means a
					// single-instance request.
					_isMultiInstanceRequest = BoolOps.Str2Bool(Request["MultiInstance"], false);
				}
				return (bool)_isMultiInstanceRequest;
			}
		}

		private Set<Guid> TaskInstanceGuids
		{
			get
			{
				if (_taskInstanceGuids == null)
				{
					if (IsMultiInstanceRequest)
					{
						_taskInstanceGuids = ReadTaskInstanceGuidCollection();
					}
					else
					{
						string param = Request.QueryString["TaskInstanceGuid"] ?? string.Empty;
						// The query value may hold several guids. Set capacity is guessed at one
						// per 32 characters plus one; a 36-character guid gives 36/32+1 = 2.
						_taskInstanceGuids = GuidOps.AllGuids(new Set<Guid>(param.Length/32 + 1), param);
					}
				}
				return _taskInstanceGuids;
			}
		}

		protected List<NSItemGuid> ReadTargetGuidList()
		{
			List<NSItemGuid> list = new List<NSItemGuid>(16);

			StreamReader sr = new StreamReader(Request.InputStream, Encoding.UTF8);
			using (XmlTextReader xtr = new XmlTextReader(sr))
			{
				// Prohibiting DTDs means a posted body cannot declare a DTD for the reader to
				// process.
				xtr.DtdProcessing = DtdProcessing.Prohibit;
				XmlTextReaderHelper.MoveToExpectedNode(xtr, "items");
				XmlNodeSetReader nsr = new XmlNodeSetReader(xtr);
				while (nsr.Next())
				{
					list.Add(new NSItemGuid(xtr.GetAttribute("value")));
				}
			}

			return list;

		}

		/// <summary>
		/// Reads the posted items XML and turns each child's value attribute into a Guid. A missing
		/// or malformed value makes the Guid constructor throw, and the exception reaches
		/// WriteExceptionResponse.
		/// </summary>
		private GuidCollection ReadTargetGuidCollection()
		{
			GuidCollection col = new GuidCollection(16);

			StreamReader sr = new StreamReader(Request.InputStream, Encoding.UTF8);
			using (XmlTextReader xtr = new XmlTextReader(sr))
			{
				xtr.DtdProcessing = DtdProcessing.Prohibit;
				XmlTextReaderHelper.MoveToExpectedNode(xtr, "items");
				XmlNodeSetReader nsr = new XmlNodeSetReader(xtr);
				while (nsr.Next())
				{
					col.Add(new Guid(xtr.GetAttribute("value")));
				}
			}
			return col;
		}

		protected List<TaskInstanceGuid> ReadTaskInstanceGuidList()
		{
			StreamReader sr = new StreamReader(Request.InputStream, Encoding.UTF8);
			string postData = sr.ReadToEnd();

			var guids = GuidOps.AllGuids(new Set<Guid>(postData.Length / 32 + 1), postData);

			// Empty guids are dropped, unlike ReadTaskInstanceGuidCollection, which keeps every
			// guid found.
			return guids.Where(guid => guid != Guid.Empty).Select(guid => new TaskInstanceGuid(guid)).ToList();
		}

		/// <summary>
		/// Reads the whole body as text and collects every guid in it, whatever separators are
		/// used.
		/// </summary>
		private Set<Guid> ReadTaskInstanceGuidCollection()
		{
			StreamReader sr = new StreamReader(Request.InputStream, Encoding.UTF8);
			string postData = sr.ReadToEnd();

			return (GuidOps.AllGuids(new Set<Guid>(postData.Length/32 + 1), postData));
		}

		protected void ProcessQuickRunNow(StringWriter sw)
		{
			// Stays empty when no targets were posted, so the response is then the empty instance
			// guid.
			TaskInstanceGuid runGuid = TaskInstanceGuid.EmptyInstance;
			GuidCollection targetGuids = ReadTargetGuidCollection();
			if (targetGuids != null && targetGuids.Count > 0)
			{
				using (var evt = EventLog.MeasureOperationTime(EventLog.SEVERITY_INFORMATION, "Performed Quick Run for " + targetGuids.Count + " targets", LogCategory))
				{
					ParameterValueCollection resourceCollectionInput = new ParameterValueCollection { { InputParamConstants.ResourcesParameterName, targetGuids } };
					ParameterValueCollection inputPropertyValues = resourceCollectionInput;
					// The display name combines the version's name with the first target's item
					// name, while all targets go in as the resources parameter.
					var task = Item.GetItem(targetGuids.First());
					IBaseTask taskVersion = (IBaseTask)VersionItem.GetVersion(TaskVersionGuid);
					string execInstanceDisplayName = string.Format(Resources.GetString("quickRunNowInstance"), taskVersion.Name, task.Name);
					runGuid = BaseTask.ExecuteTask(TaskVersionGuid, execInstanceDisplayName, inputPropertyValues).TaskInstanceGuid;

					// The measurement object is checked for null before each use, as everywhere
					// else in this class.
					if (evt != null)
					{
						evt.AttachCompletionParameters("task instance=" + runGuid);
					}
				}
			}

			sw.Write(runGuid);
		}

		protected void ProcessRestartInstance(StringWriter sw)
		{
			if (IsMultiInstanceRequest)
			{
				ProcessRestartMultiInstance(sw);
				return;
			}

			ParameterValueCollection parameters = new ParameterValueCollection();
			// The posted guids are mapped to their assigned resources, which become the resources
			// input of the rerun.
			Set<Guid> targetGuids = ReadTaskInstanceGuidCollection();
			if (targetGuids != null && targetGuids.Count > 0)
			{
				var resourceCollectionInput = TaskExecutionInstance.GetAssignedResources(targetGuids);
				parameters[InputParamConstants.ResourcesParameterName] = resourceCollectionInput;
			}
			// Reruns the instance named in the query string; the response gets the new guid only
			// when one comes back non-empty.
			var inst = TaskExecutionInstanceHelper.RunNow(TaskInstanceGuid, parameters);
			if (inst != null && inst.TaskInstanceGuid != Guid.Empty)
			{
				sw.Write(inst.TaskInstanceGuid);
			}
		}

		private void ProcessRestartMultiInstance(TextWriter responseWriter)
		{
			using (var profiler = CodeProfiler.StartProfiling(LogCategory, "ProcessRestartMultiInstance"))
			{
				var enqueued = TaskInstanceGuids;
				if (profiler != null) { profiler.AttachCount("guids", enqueued); }

				Set<Guid> instances, schedules;
				// Only the instances half is restarted here; the schedules half is only counted
				// for profiling.
				BaseTaskInstanceRequest.SplitInstancesFromSchedules(enqueued, out instances, out schedules);

				if (profiler != null)
				{
					profiler.AttachCount("instances", instances);
					profiler.AttachCount("schedules", schedules);
				}

				string reason = DecideAsync(instances);
				if (reason != null)
				{
					EventLog.ReportWarning(reason, LogCategory);
					// The delayed callback gets the full comma-joined guid list, schedules
					// included, and splits it again itself.
					BaseTaskInstanceRequest.ScheduleDelayed(RunTaskInstancesCallback, GuidOps.Glue(enqueued, ','));
					// The client receives the warning text instead of an instance guid.
					responseWriter.Write(reason);
				}
				else
				{
					// In the inline path the response stays empty.
					RestartInstances(instances);
				}
			}
		}

		/// <summary>
		/// Returns a warning message when the run must be asynchronous, or null to run inline. For
		/// example, with 50 instances under the top threshold but a tree count of 12000, the
		/// default threshold of 10000 triggers the second message.
		/// </summary>
		private static string DecideAsync(ICollection<Guid> instances)
		{
			int instcnt = instances.Count;
			if (instcnt >= BaseTaskInstanceRequest.TaskAsyncTopInstanceCountThreshold)
			{
				// Falls back to built-in English text when the resource string is missing.
				return string.Format(
					_rm.GetString("asyncTopRunStarted") ?? "There are too many instances to run: {0}, operation will run asynchronously.",
					instcnt
					);
			}

			var cnt = BaseTaskInstanceRequest.InstanceTreeCount(instances);
			if (cnt >= TaskAsyncRunCountThreshold)
			{
				return string.Format(
					_rm.GetString("asyncRunStarted") ?? "There are too many instances (with children) to run: {0}, operation will run asynchronously.",
					cnt
					);
			}

			return null;
		}

		private static void RunTaskInstancesCallback(object state)
		{
			using (var profiler = CodeProfiler.StartProfiling(LogCategory, "RunTaskInstancesCallback"))
			{
				// Runs outside the request, so it opens its own database context. Exceptions other
				// than ThreadAbortException are logged and swallowed.
				try
				{
					using (AdminDatabaseContext.GetContext())
					{
						var ids = StringOps.ToString(state);
						var enqueued = GuidOps.AllGuids(new Set<Guid>(ids.Length / 32 + 1), ids);

						Set<Guid> instances, schedules;
						BaseTaskInstanceRequest.SplitInstancesFromSchedules(enqueued, out instances, out schedules);

						if (profiler != null)
						{
							profiler.AttachCount("guids", enqueued);
							profiler.AttachCount("instances", instances);
							profiler.AttachCount("schedules", schedules);
						}

						EventLog.ReportInfo("Asynchronous task instance run launched for " + instances.Count + " instances.");

						RestartInstances(instances);
					}
				}
				catch (ThreadAbortException) { throw; }
				catch (Exception ex)
				{
					EventLog.ReportException("Failed to run task instances.", ex);
				}
			}
		}

		/// <summary>
		/// Returns the number of instances whose rerun threw; null or empty input returns 0 without
		/// logging.
		/// </summary>
		private static int RestartInstances(ICollection<Guid> instances)
		{
			if (instances == null || instances.Count <= 0)
			{
				return 0;
			}

			using (var evt = EventLog.MeasureOperation(EventLog.SEVERITY_INFORMATION, "Restarting task instances", LogCategory, "RestartInstances"))
			{
				if (evt != null && evt.IsProfiling)
				{
					evt.AttachProfilerParameter("count", instances.Count);
				}

				// The progress counter exists only when measurement is active.
				using (var counter = evt != null ? new FetchCounter { Total = instances.Count, NoNames = true, ShowETA = true, ShowPCT = true } : null)
				{
					if (counter != null) { evt.AttachCompletionParameters(counter); }

					var limiter = new TimeoutCheck(50000000, false);

					var deleted = 0;
					var failed = 0;
					foreach (var instance in instances)
					{
						if (counter != null) { counter.NextApplicable(); }
						if (evt != null) { evt.ReportProgress(EventLog.SEVERITY_PROFILE, counter, limiter, instance); }

						try
						{
							// Each instance reruns with empty parameters. A failure is logged and
							// counted, and the loop carries on with the rest; the deleted counter
							// counts successful reruns.
							TaskExecutionInstanceHelper.RunNow(new TaskInstanceGuid(instance), new ParameterValueCollection());
							deleted++;
						}
						catch (ThreadAbortException) { throw; }
						catch (Exception ex)
						{
							EventLog.ReportException("Failed to restart instance: " + instance, ex);
							failed++;
						}
					}

					if (evt != null)
					{
						evt.AttachResult("deleted", deleted);
						evt.AttachResult("failed", failed);
					}

					return failed;
				}
			}
		}

		/// <summary>
		/// Maps the task instance guids posted in the body to the resources assigned to them.
		/// </summary>
		protected GuidCollection GetRemoteResourceGuids()
		{
			Set<Guid> targetGuids = ReadTaskInstanceGuidCollection();

			return TaskExecutionInstance.GetAssignedResources(targetGuids);
		}

		protected override void WriteResponse(StringWriter sw)
		{
			// Every branch runs inside one top-level admin database context.
			using (AdminDatabaseContext.GetTopContext())
			{
				if (String.Compare(Function, "RestartInstance", StringComparison.OrdinalIgnoreCase) == 0)
				{
					var taskInstanceGuid = TaskInstanceGuid;

					// In multi-instance mode this checks only the first guid parsed from the body.
					if (TaskExecutionInstance.InstanceExists(TaskInstanceGuid))
					{
						ProcessRestartInstance(sw);
					}
					else
					{
						// The response stays empty when the instance is missing.
						EventLog.ReportWarning("Task instance does not exist, restart is not possible: " + taskInstanceGuid);
					}
				}
				else
				{
					ProcessQuickRunNow(sw);
				}
			}
		}

		/// <summary>
		/// Writes out the exception response back through the callback execution
		/// </summary>
		protected override void WriteExceptionResponse(Exception e, XmlTextWriter xwr)
		{
			// Validation errors pass their own message on, while security errors get a localized
			// generic message instead of e.Message.
			if (e is IUIValidationException)
			{
				xwr.WriteAttributeString("result", "failure");
				xwr.WriteCData(e.Message);
			}
			else if (e is SecurityException)
			{
				xwr.WriteAttributeString("result", "failure");
				xwr.WriteCData(_rm.GetString("securityException"));
			}
			else
			{
				base.WriteExceptionResponse(e, xwr);
			}
		}
	}
}
