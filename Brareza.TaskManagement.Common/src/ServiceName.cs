namespace Brareza.TaskManagement.Common
{
	/// <summary>
	/// The hosted services reached through RemotingProxy, by their service name; values index its
	/// client table.
	/// </summary>
	public enum ServiceName
	{
		ClientTaskTickleHost = 0,
		DataLoader = 1,
		TaskMgmtService = 2,
		AgentWebService = 3
	}
}
