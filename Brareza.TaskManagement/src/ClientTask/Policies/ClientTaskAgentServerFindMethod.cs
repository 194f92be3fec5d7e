/*
 * Server-finding options with fixed values; the default zero value is FastestConnection, not None.
 */
namespace Brareza.TaskManagement.ClientTask.Policies
{
    public enum ClientTaskAgentServerFindMethod
    {
        FastestConnection = 0,
        FewestComputers = 1,
        AvailableCapacity = 2,
        None = 3
    }
}
