/*
 * Listens for NS messages and asks the task target device cache to schedule a rebuild when a
 * resource is added or removed. Other message types are ignored, and any exception is logged
 * rather than thrown.
 */
using System;
using System.Runtime.InteropServices;
using Brareza.NS.Logging;
using Brareza.NS.Messaging;
using Brareza.NS.ResourceManagement;
using Brareza.TaskManagement.Data;

namespace Brareza.TaskManagement.Messaging
{
    [Guid("a09dafb0-1e35-4683-abd6-6654e066bc2b")]
    public class ResourceMessageReceived :
        NSMessageSubscriber
    {
        public override void OnNSMessage(INSMessage message)
        {
            try
            {
                if (message is ResourceAddedMessage
                    || message is ResourceRemovedMessage)
                    TaskTargetDeviceCache.ScheduleRebuild();
            }
            catch (Exception ex)
            {
                EventLog.ReportException("Error receiving message", ex);
            }
        }
    }
}
