namespace Brareza.GroupCommunications
{
	// Carries objects to the members of a group.
	public interface ITransport
	{
		Address LocalAddress { get; }

		void SendObject(object message);
	}
}
