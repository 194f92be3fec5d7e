/*
 * Reruns an existing task schedule or task execution instance as a new execution, and names the
 * rerun as a restart. RunNow gathers the inputs, version and name from whichever kind of item the
 * GUID resolves to, folds in the caller's merge values, and passes the result to
 * BaseTask.ExecuteTask, all under one admin database context. GetNextInstanceName adds the
 * localized restart text in parentheses unless the name already ends with it in any registered
 * language, so repeated restarts don't stack suffixes.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Brareza.DotNetLib;
using Brareza.DotNetLib.Collections;
using Brareza.NS.ContextManagement;
using Brareza.NS.Exceptions;
using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;
using Brareza.NS.Security;
using Brareza.NS.Utilities;
using Brareza.Profiling.CodeProfiling;
using Brareza.TaskManagement.Common;
using Brareza.TaskManagement.Common.Execution.Exceptions;
using Brareza.TaskManagement.UI;
using Guid = System.Guid;


namespace Brareza.TaskManagement.Data
{
    /// <summary>
    /// IsRestartString reads this fixed GUID through Type.GUID and uses it as the key for the
    /// restart text in every registered language.
    /// </summary>
    [System.Runtime.InteropServices.Guid("4bc25254-af82-4e74-9d91-a3e6160b7d43")]
    internal static class TaskExecutionInstanceHelper
    {
        /// <summary>
        /// Matches a trailing space followed by one parenthesized group with no nested parentheses,
        /// and group 2 is the inner text. For example, "Job (abc)" gives "abc", while "Job" or "Job
        /// (a(b))" gives an empty group.
        /// </summary>
        internal const string bracketsPattern = @"( \(([^)(]+)\))$";
        private const string stringRefRestarted = "restarted";
        private static readonly BrarezaResourceManager resourceManager
            = BrarezaResourceManager.GetResourceManager(typeof (TaskExecutionInstanceHelper));

        private static readonly TaskTypeItemGuid
            UpdateCollectionTaskTypeItemGuid = new TaskTypeItemGuid("29c3c310-adec-4943-8705-33f2303e70ff");

        /// <summary>
        /// Example with restart text R: "Job" becomes "Job (R)", "Job (R)" is returned unchanged,
        /// and "Job (x)" becomes "Job (x) (R)" because x is not a restart string.
        /// </summary>
        internal static string GetNextInstanceName(string instanceName)
        {
            var result = instanceName;
            var text = System.Text.RegularExpressions.Regex.Match(instanceName, bracketsPattern).Groups[2].Value;
            var localizedRestart = resourceManager.GetString(stringRefRestarted);

            //if the name doesn't end in brackets OR if <whatever is in brackets> doesn't correspond to the expected restart text
            if (String.IsNullOrEmpty(text) || !IsRestartString(text, localizedRestart))
            {
                result = new System.Text.StringBuilder(instanceName).AppendFormat(" ({0})", localizedRestart).ToString();
            }

            return result;
        }

        /// <summary>
        /// An exact, case-sensitive match against the current localized text is checked first.
        /// Otherwise the text still counts as a restart marker if any string registered for this
        /// class under the "restarted" reference has that value, so a name restarted under another
        /// language is recognized.
        /// </summary>
        private static bool IsRestartString(string text, string localizedRestart)
        {
            if (String.Equals(text, localizedRestart))
            {
                return true;
            }
            
            var nonDefaultLangCodes = StringManager.GetStrings(typeof(TaskExecutionInstanceHelper).GUID, false).ToList();
            return nonDefaultLangCodes.Exists(t => t.Value == text && t.StringRef == stringRefRestarted); 
        }


        internal static ITaskExecutionInstance RunNow(TaskInstanceGuid taskInstanceGuid,
                                                      ParameterValueCollection mergeInput)
        {
            string schduleName;
            TaskVersionGuid taskversionGuid;
            ParameterValueCollection inputParameters;
            using (var profilor = CodeProfiler.StartProfiling("TaskExecutionInstance", "RunNow"))
            using (AdminDatabaseContext.GetTopContext())
            {
                if (profilor != null)
                {
                    CodeProfiler.Attach(profilor, "taskInstanceGuid", taskInstanceGuid);
                    CodeProfiler.AttachCount(profilor, "mergeInput", mergeInput);
                }

                // The item's runtime type picks the source: a schedule is reloaded as a
                // TaskSchedule, and anything else is treated as an execution instance.
                IItem item = Item.GetItem<IItem>(taskInstanceGuid.Guid);

                if (item is TaskSchedule)
                {
                    var taskSchedule = new TaskSchedule();
                    taskSchedule.Load(taskInstanceGuid.Guid);

                    inputParameters = taskSchedule.TaskInputParameterValues;
                    taskversionGuid = taskSchedule.TaskToRunGuid;
                    schduleName = taskSchedule.Name;
                }
                else
                {
                    ITaskExecutionInstance taskExecutionInstance = TaskExecutionInstance.GetTaskInstance(taskInstanceGuid);
                    inputParameters = taskExecutionInstance.InputParameterValues;
                    if (inputParameters.ContainsKey(InputParamConstants.TaskSchedulerParameterName))
                    {
                        //do not take inputParameter TaskScheduler into consideration while calculating its checksum
                        inputParameters.Remove(InputParamConstants.TaskSchedulerParameterName);
                    }

                    if (profilor != null)
                    {
                        CodeProfiler.AttachCountOf(profilor, "inputParameters", inputParameters);
                    }
                    // The rerun targets the latest version related to the instance's task version,
                    // which is not necessarily the version the instance ran.
                    taskversionGuid =
                        new TaskVersionGuid(
                            VersionItem.GetLatestVersionForVersion(taskExecutionInstance.TaskVersionGuid).Guid);

                    // A null from GetVersion stays null through the cast, and the check below
                    // guards against it.
                    var baseTaskToRun = (IBaseTask)VersionItem.GetVersion(taskversionGuid);
                    // For this task type every input is reset to its declared default through
                    // mergeInput, overriding both the stored inputs and any caller values for
                    // those keys. When mergeInput is null the defaults are written straight into
                    // the stored inputs.
                    if (baseTaskToRun != null && baseTaskToRun.TaskTypeItem.Equals(UpdateCollectionTaskTypeItemGuid))
                    {
                        var defaultsTarget = mergeInput ?? inputParameters;
                        foreach (var param in baseTaskToRun.InputParameters)
                        {
                            if (defaultsTarget.ContainsKey(param.Key))
                                defaultsTarget[param.Key] = param.Value.DefaultValue;
                            else
                                defaultsTarget.Add(param.Key, param.Value.DefaultValue);
                        }
                    }

                    schduleName = taskExecutionInstance.Name;
                }

                // For a schedule, the caller's values are merged into the schedule's stored inputs
                // as well. With no mergeInput, the gathered inputs run unchanged.
                if (mergeInput != null)
                {
                    inputParameters.Merge(mergeInput, true);
                }

                // The new instance is named from the schedule or instance name through
                // GetNextInstanceName.
                return BaseTask.ExecuteTask(taskversionGuid, GetNextInstanceName(schduleName), inputParameters);
            }
        }
    }
}
