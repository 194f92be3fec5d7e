using System;
using System.Runtime.InteropServices;
using Brareza.NS.ItemManagement;

namespace Brareza.NS.Messaging
{
	/// <summary>
	/// An item that is handed the messages its bound filters accept.
	/// </summary>
	[Serializable]
	[Guid("1A9D5E42-7C3B-4E60-8F21-6D0B3C9E4A57")]
	public class NSMessageSubscriber : Item, INSMessageSubscriber
	{
		public virtual void OnNSMessage(INSMessage message)
		{
		}

		protected override void OnDelete()
		{
			NSMessaging.UnRegisterNSMessageSubscriber(Guid);
			base.OnDelete();
		}
	}
}
