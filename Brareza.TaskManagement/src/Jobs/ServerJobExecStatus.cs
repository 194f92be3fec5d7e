/*
 * Outcomes returned by IServerJobExecution.Execute, fixed at 0, 1 and 2.
 */
namespace Brareza.TaskManagement.Jobs
{
    public enum ServerJobExecStatus
    {
        Continue = 0,
        Done = 1,
        Sleep = 2
    }
}
