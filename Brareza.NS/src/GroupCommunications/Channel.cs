using System;

namespace Brareza.GroupCommunications
{
	// A channel to the group of servers. This build has no server group: the group is this server
	// alone, so an object sent reaches this server's own receivers, from its own address.
	public class Channel : ITransport
	{
		private readonly Address _localAddress;

		public Channel(Address localAddress)
		{
			_localAddress = localAddress;
		}

		public Address LocalAddress
		{
			get { return _localAddress; }
		}

		// Raised for each object the group delivers, with the sender's address.
		public event Action<Address, object> ObjectReceived;

		public void SendObject(object message)
		{
			Action<Address, object> received = ObjectReceived;
			if (received != null)
				received(_localAddress, message);
		}
	}
}
