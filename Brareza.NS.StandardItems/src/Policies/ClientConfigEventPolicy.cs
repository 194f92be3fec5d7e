/*
 * Sends every client message that arrives through the messaging policy base to
 * EventCaptureItem.ProcessEventMessage, together with the event schemas that each concrete
 * subclass supplies.
 */
using System;
using Brareza.NS.ClientMessaging;
using System.Xml;
using System.Runtime.InteropServices;
using Brareza.NS.ItemManagement;
using Brareza.NS.StandardItems.Messaging;

namespace Brareza.NS.StandardItems.Policies
{
	/// <summary>
	/// Summary description for ClientConfigEventPolicy.
	/// </summary>
	[Guid("09D9D93C-9B1C-4109-9421-F6CDBC70F130")]
	public abstract class ClientConfigEventPolicy : ClientConfigMessagingPolicy
	{
		public ClientConfigEventPolicy()
		{
		}

		#region ClientConfigMessagingItem Overrides
		protected override void OnClientMessage(ClientMessage message)
		{
			EventCaptureItem.ProcessEventMessage(message, this.EventSchemas);
		}
		#endregion

		#region Abstract Properties
		/// <summary>
		/// Read again on each incoming message, since OnClientMessage fetches it per call.
		/// </summary>
		protected abstract XmlNode EventSchemas{get;}
		#endregion
	}
}
