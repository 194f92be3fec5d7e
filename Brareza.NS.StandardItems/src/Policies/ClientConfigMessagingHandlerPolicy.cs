/*
 * Passes item messages on to child items. For each reference whose hint matches
 * DelegateMessagesToItems, ignoring case, the referenced item is looked up and, if it implements
 * IItemMessaging, handed the same message. Normal messages and disabled-item messages take the
 * same path and differ only in which method is called on the child. A failure with one child is
 * logged, and the loop moves on to the next reference.
 */
using System;
using Brareza.NS.ClientMessaging;
using System.Runtime.InteropServices;
using Brareza.NS.ItemManagement;
using Brareza.NS.StandardItems.Messaging;

namespace Brareza.NS.StandardItems.Policies
{
	/// <summary>
	/// Summary description for ClientConfigMessagingHandlerPolicy.
	/// </summary>
	[Serializable]
	[Guid("29B9F0EE-77D1-4c69-A9F3-AFD51CC2264D")]
	public abstract class ClientConfigMessagingHandlerPolicy : ClientConfigPolicy, IItemMessaging
	{
		public static readonly string DelegateMessagesToItemHintString = "DelegateMessagesToItems";

		public ClientConfigMessagingHandlerPolicy()
		{
		}

		#region IItemMessaging Members
		public virtual void OnMessage(string message)
		{
			// Check for any delegate hints
			foreach (ItemReference anItemReference in this.References)
			{
				try
				{
					// String.Compare with ignoreCase true, so a hint of "delegatemessagestoitems"
					// also matches; references with other hints are skipped.
					if (String.Compare(anItemReference.Hint, ClientConfigMessagingHandlerPolicy.DelegateMessagesToItemHintString, true) == 0)
					{
						// Found one, let see if it supports IItemMessaging;
						IItem delegateItem = Item.GetItem( anItemReference.ChildItemGuid );
						// Children that do not implement IItemMessaging are skipped without any
						// log entry.
						if (delegateItem is IItemMessaging) ((IItemMessaging)delegateItem).OnMessage(message);
					}
				}
				catch (Exception ex)
				{
					// The log entry names both this item and the child in braced "B" Guid format,
					// so the failing reference can be found.
					string sMessage = string.Format("An unexpected exception occured while delegating a message to a child message item. (ItemGuid: {0} ChildItemGuid: {1} Exception: {2})", Guid.ToString("B"), anItemReference.ChildItemGuid.ToString("B"), ex.ToString());
					Logging.EventLog.ReportError(sMessage, System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName);
				}
			}
		}


		/// <summary>
		/// Mirrors OnMessage but calls OnMessageToDisabledItem on each delegate; any change to the
		/// hint rule or the error handling has to be made in both methods.
		/// </summary>
		public virtual void OnMessageToDisabledItem(string message)
		{
			// Check for any delegate hints
			foreach (ItemReference anItemReference in this.References)
			{
				try
				{
					if (String.Compare(anItemReference.Hint, ClientConfigMessagingHandlerPolicy.DelegateMessagesToItemHintString, true) == 0)
					{
						// Found one, let see if it supports IItemMessaging;
						IItem delegateItem = Item.GetItem( anItemReference.ChildItemGuid );
						if (delegateItem is IItemMessaging) ((IItemMessaging)delegateItem).OnMessageToDisabledItem(message);
					}
				}
				catch (Exception ex)
				{
					string sMessage = string.Format("An unexpected exception occured while delegating a message to a child message item. (ItemGuid: {0} ChildItemGuid: {1} Exception: {2})", Guid.ToString("B"), anItemReference.ChildItemGuid.ToString("B"), ex.ToString());
					Logging.EventLog.ReportError(sMessage, System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName);
				}
			}
		}
		#endregion
	}
}
