/*
 * Holds a single process-wide settable string, BrarezaServerWeb.
 */
namespace Brareza.TaskManagement.Common.ClientTask.Configuration
{
    public static class BrarezaAgentConfiguration
    {
        public static string BrarezaServerWeb { get; set; }
    }
}
