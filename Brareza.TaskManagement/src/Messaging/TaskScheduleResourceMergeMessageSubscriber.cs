/*
 * Hands every NS message it receives to ProcessResourceMergeMessages.AddMessage as a
 * ResourceMergedMessage, where any other message type becomes null and is dropped. Failures while
 * queuing are logged, not rethrown.
 */
using System;
using System.Runtime.InteropServices;
using Brareza.NS.Logging;
using Brareza.NS.Messaging;
using Brareza.NS.ResourceManagement;

namespace Brareza.TaskManagement.Messaging
{
    [Guid("d91a9cff-2c37-4bab-aa64-cf7120f487ce")]
    public class TaskScheduleResourceMergeMessageSubscriber :
        NSMessageSubscriber
    {
        public override void OnNSMessage(INSMessage message)
        {
            try
            {
                ProcessResourceMergeMessages.AddMessage(message as ResourceMergedMessage);
            }
            catch (Exception ex)
            {
                EventLog.ReportException("Failed to enqueue message to resource processor: " + message, ex);
            }
        }
    }
}
