using System;
using System.Runtime.InteropServices;
using Brareza.Common;
using Brareza.NS.AgentManagement;
using Brareza.NS.ClientMessaging;
using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;
using Brareza.NS.Scoping;
using Brareza.NS.Serialization;
using Brareza.NS.StandardItems.Collection.Scoping;
using Brareza.NS.StandardItems.Policies;
using Brareza.NS.StandardItems.Targeting;
using Brareza.NS.Targeting;
using Brareza.NS.Utilities;
using System.Security.Permissions;

namespace Brareza.NS.StandardItems.Policies
{
	/// <summary>
	///	This is the baseclass for all Client Configuration Diarective Policies.
	///<para>
	///	This class provides default implementations for methods and properties related to
	///	Client Configuration.  You should not derive from this class unless you find that
	///	Policy base class does not meet your needs.  This class is only to be inherited if
	///	you intend to write a client component for your Policy.
	///	</para><para>
	///	This item exists entirely in the Config collection.  Therefore, to filter which
	///	clients the data is sent to, use the Set objects.
	///	</para>
	///	</summary>
	[Guid("65FEE4BB-8F07-4be8-B16C-60BA2E97FFF4")]
	[Serializable]
	public abstract class ClientConfigMessagingPolicy :
		ClientConfigPolicy,
		IItemMessaging
	{
		/// <summary>
		///	When the item gets a message, this method is called to handle it.
		///	</summary>
		///	<param name="message">The message sent to the item.</param>
		protected abstract void
		OnClientMessage(ClientMessage message);

		#region Constructors
		/// <summary>
		///	Initializes an instance of ClientConfigMessagingPolicy
		/// </summary>
		public
		ClientConfigMessagingPolicy()
		{
		}
		#endregion

		#region IItemMessaging Members
		/// <summary>
		///	Called by the item framework to send the message to the item.
		///	</summary>
		/// <param name="message">Message for this item.</param>
		public virtual void
		OnMessage(String message)
		{
			OnClientMessage(new ClientMessage(message));
		}

		public virtual void OnMessageToDisabledItem(string message)
		{
			OnClientMessageToDisabledItem(new ClientMessage(message));
		}

		/// <summary>
		/// Called by the item framework to send the message to the disabled item.
		/// </summary>
		/// <param name="message">Message for this item.</param>
		protected virtual void OnClientMessageToDisabledItem(ClientMessage message)
		{ }
		#endregion IItemMessaging Members
	}

}
