/*
 * A base task with settable kill properties, read and written as TaskKillProperties.
 */
using Brareza.TaskManagement.Common;

namespace Brareza.TaskManagement.ServerTasks
{
    public interface IBaseServerTask : IBaseTask
    {
        TaskKillProperties TaskKillProperties
        {
            get; set;
        }
    }
}
