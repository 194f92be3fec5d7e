/*
 * Delegate shape that hands over a list of server status events, its list type and a tick count.
 */
using System.Collections.Generic;
using Brareza.TaskManagement.Common.ClientTask.Events;

namespace Brareza.TaskManagement.ClientTask.Data
{
    public delegate void StatusListInsertedDelegate(List<BrarezaServerStatusEvent> list, BrarezaServerStatusListType type, long nTicks);
}
