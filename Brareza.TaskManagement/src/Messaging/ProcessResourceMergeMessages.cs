/*
 * Carries resource merge notifications onto the shared task server message thread and applies them
 * there to task schedule data. AddMessage queues each non-null message with
 * OnResourceMergedMessage as its callback, so the schedule update runs on the processor thread
 * rather than on the caller's thread. Start must run for that thread to begin draining the queue.
 * OnBeforeResourceMerge is a separate, synchronous hook that lets the task server data layer
 * prepare before a merge goes ahead.
 */
using System;
using System.Runtime;
using System.Runtime.CompilerServices;
using Brareza.Diagnostics.Logging;
using Brareza.NS.DataAccessLayer;
using Brareza.NS.ResourceManagement;
using Brareza.NS.Settings;
using Brareza.TaskManagement.Data;
using Brareza.TaskManagement.DAL;
using Brareza.TaskManagement.ServerTasks;
using Brareza.TaskManagement.UI;

namespace Brareza.TaskManagement.Messaging
{
    internal class ProcessResourceMergeMessages
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining), TargetedPatchingOptOut("Performance critical")]
        public static void Start()
        {
            TaskServerNsMessageProcessor.Start();
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining), TargetedPatchingOptOut("Performance critical")]
        public static void AddMessage(ResourceMergedMessage resourceMergedMessage)
        {
            // Null is skipped because the merge subscriber passes the result of an as cast, so any
            // message that is not a ResourceMergedMessage arrives here as null.
            if (resourceMergedMessage != null)
            {
                TaskServerNsMessageProcessor.Enqueue(resourceMergedMessage,
                    OnResourceMergedMessage);
            }
        }

        private static void OnResourceMergedMessage(ResourceMergedMessage resourceMergedMessage)
        {
            try
            {
                if (NsMessageActivitySettings.High)
                {
                    EventLog.ReportProfile(
                        "Processing resource merge message: " +
                        resourceMergedMessage.FromResourceGuid + " to " + resourceMergedMessage.ToResourceGuid);
                }

                TaskSchedule.MergeResourcesInScheduleDataTable(resourceMergedMessage.FromResourceGuid,
                    resourceMergedMessage.ToResourceGuid);

                TaskTargetDeviceCache.ScheduleRebuild();
                ServerTaskManager.CheckForTasksToProcess();
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed here, so a failed merge never throws back into
                // the queue thread's work loop.
                EventLog.ReportException(
                    "Cannot process resource merge message: " +
                    resourceMergedMessage.FromResourceGuid + " to " + resourceMergedMessage.ToResourceGuid, ex);
            }
        }

        public static bool OnBeforeResourceMerge(Guid action, Guid baseGuid, NS.ResourceManagement.Resource target,
            BeforeResourceMergeEventArgs args)
        {
            try
            {
                if (EventLog.IsProfile)
                    EventLog.ReportProfile("Preprocessing resource merge: " + target + ", from=" + args.Item);

                DataAccessLayer<TaskServer>.Instance.OnBeforeMerge(((target)).Guid, args.Item);
                return true;
            }
            catch (Exception ex)
            {
                EventLog.ReportException("Failed to preprocess resource merge: " + target, ex);
                // The caller gets false only when the data layer step throws, after the failure is
                // logged; otherwise it gets true.
                return false;
            }
        }
    }
}
