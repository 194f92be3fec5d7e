/*
 * Callback signature that receives a task's Guid and a caller-supplied state object.
 */
using System;
using Brareza.DotNetLib.Logging;

namespace Brareza.DotNetLib.Threading
{
    internal delegate void ScheduledTaskCallback(Guid taskId, object state);
}
