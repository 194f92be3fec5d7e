/*
 * A task schedule that runs its assigned task only when no instance of that task is already
 * running. For a PolicyPowerManagementTask, it also skips the run while the linked WakeOnLan task
 * has running instances. Each skip is logged at info level and, when profiling is active, tagged
 * on the profiler; otherwise it hands off to TaskSchedule.OnSchedule.
 */
using System;
using System.Runtime.InteropServices;
using Brareza.Diagnostics.Logging;
using Brareza.NS.ItemManagement;
using Brareza.Profiling.CodeProfiling;
using Brareza.SoftwareManagement.ClientTasks;
using Brareza.TaskManagement;
using Brareza.TaskManagement.UI;

namespace Brareza.SoftwareManagement.Tasks
{
    [Serializable]
    [Guid("1F38EBCC-E68C-4A9A-810F-1F7ADC4166D6")]
    public class SingletonTaskSchedule : TaskSchedule
    {
        public SingletonTaskSchedule()
        {
        }

        public override void OnSchedule(string identifier)
        {
            using (CodeProfiler cp = CodeProfiler.StartProfiling("SingletonTaskSchedule", "OnSchedule"))
            {

                // A null AssignedTask, or one that is not a BaseTask, is logged and nothing runs.
                BaseTask task = AssignedTask as BaseTask;
                if (task == null)
                {
                    if (cp != null)
                    {
                        CodeProfiler.AttachFunctionParameter("NoAssignedTask", true);
                    }

                    EventLog.ReportInfo("No task is assigned to run for  " + this);
                    return;
                }

                if (AnotherInstanceOfTaskIsRunning(task))
                {
                    if (cp != null)
                    {
                        CodeProfiler.AttachFunctionParameter("AnotherInstanceIsRunning", true);
                    }

                    EventLog.ReportInfo("Another instance of Task " + this + " is running. This new schedule instance will not be executed.");
                    return;
                }

                // Reloads the task by guid with Native flags to test whether it is a
                // PolicyPowerManagementTask.
                PolicyPowerManagementTask ppmTask = Item.GetItem(task.Guid, ItemLoadFlags.Native) as PolicyPowerManagementTask;
                if (ppmTask != null)
                {
                    // Passing false and Default means this check never creates a WakeOnLan task
                    // and never triggers the max-run-time sync, which needs the Native flag.
                    WakeOnLan wntTask = ppmTask.GetWolTask(cp, false, ItemLoadFlags.Default);
                    if (wntTask != null)
                    {
                        if (AnotherInstanceOfTaskIsRunning(wntTask))
                        {
                            if (cp != null)
                            {
                                CodeProfiler.AttachFunctionParameter("AnotherWOLInstanceIsRunning", true);
                            }

                            EventLog.ReportInfo("Another instance of associated WOL Task " + wntTask + " is running. This new schedule instance will not be executed.");
                            return;
                        }
                    }
                    else
                    {
                        // Having no WakeOnLan task yet does not block the run; execution falls
                        // through to the base schedule.
                        if (cp != null)
                        {
                            CodeProfiler.AttachFunctionParameter("NoWoltaskYet", true);
                        }
                    }


                }

                base.OnSchedule(identifier);
            }
        }



        /// <summary>
        /// True when GetRunningInstances returns at least one entry.
        /// </summary>
        private bool AnotherInstanceOfTaskIsRunning(BaseTask t)
        {
            if (t.GetRunningInstances().Count > 0)
                return true;
            return false;
        }
    }
}
