using System;

namespace Brareza.NS.Messaging
{
	/// <summary>
	/// A message subscriber item that hands each message it is given to the handlers of MessageReceived.
	/// </summary>
	[Serializable]
	public class BroadcastSubscriber : NSMessageSubscriber, IDisposable
	{
		public event EventHandler<NSMessageEventArgs> MessageReceived;

		public override void OnNSMessage(INSMessage message)
		{
			EventHandler<NSMessageEventArgs> handler = MessageReceived;
			if (handler != null)
				handler(this, new NSMessageEventArgs(message));
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
				MessageReceived = null;
		}
	}
}
