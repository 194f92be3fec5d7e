namespace Brareza.TaskManagement.Common.ClientTask.Tickle
{
	/// <summary>
	/// Kind of a tickle message; written by name in the "type" attribute of its "msg" element.
	/// </summary>
	public enum MessageType
	{
		Tickle,
		Register,
		Check,
		GetTrustInfo,
		TaskMergesReady,
		TaskServerConfiguration,
		CommunicationCheck,
		EndpointTrustInfo,
		LacmChangedEvent,
		EndpointRegistrationDeletedEvent
	}
}
