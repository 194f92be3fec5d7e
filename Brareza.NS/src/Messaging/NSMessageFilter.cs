using System;
using System.Runtime.InteropServices;
using Brareza.NS.DataAccessLayer;
using Brareza.NS.ItemManagement;

namespace Brareza.NS.Messaging
{
	/// <summary>
	/// An item that selects messages of one type (and source, when given); saving it stores its NSMessageFilter row.
	/// </summary>
	[Serializable]
	[Guid("7E3C2A10-5D6B-4F8E-A1C9-0B2D4E6F8A31")]
	public class NSMessageFilter : Item, INSMessageFilter
	{
		/// <summary>
		/// Accepts a message of the filter's type (any type when it names none) from the filter's source (any when empty).
		/// </summary>
		public virtual bool EvaluateNSMessage(INSMessage message)
		{
			if (message == null)
				return false;
			if (NSMessageTypeGuid != Guid.Empty && message.GetType().GUID != NSMessageTypeGuid)
				return false;
			return string.IsNullOrEmpty(NSMessageSource) || string.Equals(NSMessageSource, message.Source, StringComparison.OrdinalIgnoreCase);
		}

		public virtual string NSMessageSource
		{
			get { return string.Empty; }
		}

		public virtual Guid NSMessageTypeGuid
		{
			get { return Guid.Empty; }
		}

		protected override void OnSave(bool bExistingItem)
		{
			base.OnSave(bExistingItem);
			NSMessaging.RegisterNSMessageFilter(Guid, NSMessageTypeGuid, NSMessageSource);
		}

		protected override void OnDelete()
		{
			NSMessaging.UnRegisterNSMessageFilter(Guid);
			base.OnDelete();
		}
	}
}
