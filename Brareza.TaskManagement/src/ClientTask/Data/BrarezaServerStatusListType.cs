/*
 * Labels which stage of a client task run a status event list reports.
 */
namespace Brareza.TaskManagement.ClientTask.Data
{
	public enum BrarezaServerStatusListType
	{
		BrarezaServerClientTaskStartedEvent = 0,
		ClientTaskIntermediateEvent = 1,
		BrarezaServerClientTaskRunEvent = 2,
		BrarezaServerClientTaskCompletedEvent = 3,
	}
}
