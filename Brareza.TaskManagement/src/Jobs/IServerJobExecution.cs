/*
 * Job node executed with shared hashtable state and an instance, returning a ServerJobExecStatus.
 */
namespace Brareza.TaskManagement.Jobs
{
    public interface IServerJobExecution: Common.Jobs.IBaseJobNode
    {
        Jobs.ServerJobExecStatus Execute(System.Collections.Hashtable jobState, Data.ITaskExecutionInstance instance);
    }
}
