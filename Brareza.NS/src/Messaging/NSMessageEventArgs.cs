using System;

namespace Brareza.NS.Messaging
{
	public class NSMessageEventArgs : EventArgs
	{
		private readonly INSMessage _message;

		public NSMessageEventArgs(INSMessage message)
		{
			_message = message;
		}

		public INSMessage Message
		{
			get { return _message; }
		}
	}
}
