using System;

namespace Brareza.GroupCommunications.Constructs
{
	// An event raised on every member of a channel's group; handlers on each member get the
	// raising member's address. Events of one name only reach handlers of that name.
	public class SharedEvent<T> where T : EventArgs
	{
		public delegate void SharedEventHandler(Address sender, T args);

		[Serializable]
		private sealed class Raised
		{
			public string Name;
			public T Args;
		}

		private readonly Channel _channel;
		private readonly string _name;

		public SharedEvent(Channel channel, string name)
		{
			_channel = channel;
			_name = name;
			_channel.ObjectReceived += OnObjectReceived;
		}

		public event SharedEventHandler Event;

		public void Raise(T args)
		{
			_channel.SendObject(new Raised { Name = _name, Args = args });
		}

		private void OnObjectReceived(Address sender, object message)
		{
			Raised raised = message as Raised;
			SharedEventHandler handler = Event;
			if (raised != null && raised.Name == _name && handler != null)
				handler(sender, raised.Args);
		}
	}
}
