/*
 * Reacts to ResourceCollectionChangedMessage by updating the membership of the collection it names
 * and of each collection in its list, forcing each update; other message types get only the base
 * handling. A single schedule message is shared, and its CollectionGuid is reset before each
 * UpdateMembership call. Any exception is written to the event log instead of propagating.
 */
using System;
using System.Runtime.InteropServices;
using Brareza.NS.ItemManagement;
using Brareza.NS.Messaging;
using Brareza.NS.StandardItems.Collection;
using Brareza.NS.Exceptions;
using Brareza.NS.Logging;

namespace Brareza.NS.StandardItems.NSMessaging.Subscribers
{
	[Guid("A4AA327D-9515-4f78-BB02-731BD8BFB51E")]
	public class UpdateCollectionMsgSubscriber: NSMessageSubscriber
	{
    public UpdateCollectionMsgSubscriber()
    {
    } // UpdateCollectionMsgSubscriber


    /// <summary>
	  /// Update a specified collection
	  /// </summary>
	  /// <param name="message">The NSMessage object with a CollectionGuid property</param>
		public override void OnNSMessage( INSMessage message)
		{
      try 
      {
        base.OnNSMessage (message);

        if (message is ResourceCollectionChangedMessage)
        {
          CollectionUpdateScheduleMessage collectionUpdateScheduleMessage = new CollectionUpdateScheduleMessage();
          // ForceUpdate is set once and stays true for every call that reuses this message.
          collectionUpdateScheduleMessage.ForceUpdate = true;

          Guid oneCollectionGuid = ((ResourceCollectionChangedMessage)message).CollectionGuid;

          // An empty guid means no single collection is named, so only the list is processed.
          if (oneCollectionGuid.CompareTo(Guid.Empty) != 0)
          {
            IItem item = Item.GetItem(oneCollectionGuid);

            if (item is IResourceCollection)
            {
              collectionUpdateScheduleMessage.CollectionGuid = oneCollectionGuid;
              ((IResourceCollection)item).UpdateMembership(collectionUpdateScheduleMessage);
            }
            else
            {
              // Throwing here skips the whole list below, because the catch ends the handler.
              throw new BrireRenException(string.Format("Invalid collection Guid - {0}", oneCollectionGuid.ToString("B")));
            }
          }

          // Collections are updated in list order; a non-collection item stops the loop, and the
          // collections after it are not updated.
          foreach(IItem item in Item.GetItems(((ResourceCollectionChangedMessage)message).ListOfCollections))
          {
            if (item is IResourceCollection)
            {
              collectionUpdateScheduleMessage.CollectionGuid = item.Guid;
              ((IResourceCollection)item).UpdateMembership(collectionUpdateScheduleMessage);
            }
            else
            {
              throw new BrireRenException(string.Format("Invalid collection Guid - {0}", item.Guid.ToString("B")));
            }
          }
        }
      }
      catch(Exception ex)
      {
        EventLog.ReportError(string.Format("Unable to process the NS message (Exception: {0})", ex.ToString()), "UpdateCollectionMsgSubscriber::OnNSMessage");
      }
		}
	} // class UpdateCollectionMsgSubscriber
} // namespace Brareza.NS.StandardItems.NSMessaging.Subscribers
