/*
 * Starts item tasks through ItemTaskManager for one or several item GUIDs, and offers the action
 * unless a task is already running or starting. The multi-item callback swallows each failure and
 * continues. The single-item callback lets exceptions reach its caller. Both callbacks return
 * Guid.Empty.
 */
using System;
using System.Runtime.InteropServices;

using Brareza.Common;
using Brareza.NS.ItemManagement;
using Brareza.NS.ItemTaskManagement;
using Brareza.NS.StandardItems.ItemActions;

namespace Brareza.NS.StandardItems.Tasks
{
    /// <summary>
    /// ItemTaskStartAction
    /// </summary>
    [Serializable]
    [Guid("DDF67C18-410F-4abd-B8DA-C38CDFAB6CD5")]
    public class ItemTaskStartAction : GenericItemAction, IItemActionCallback
    {
        public ItemTaskStartAction()
        {

        }

        #region IItemActionCallback Members

        public virtual Guid OnItemActionCallback(GuidCollection itemGuids, string data)
        {
            foreach (Guid itemGuid in itemGuids)
            {
                try
                {
                    // Any exception is swallowed so the remaining items are still started.
                    ItemTaskManager.Start(itemGuid);
                }
                catch
                {
                    // Continue with other items.
                }
            }

            return Guid.Empty;
        }

        public virtual Guid OnItemActionCallback(Guid itemGuid, string data)
        {
            try
            {
                // The finally block is empty, so an exception from Start propagates to the caller.
                ItemTaskManager.Start(itemGuid);
            }
            finally
            { }

            return Guid.Empty;
        }

        public override bool DoesItemActionApply(Brareza.Common.GuidCollection itemGuids)
        {
            // Returns true as soon as any item applies. An empty collection returns false.
            foreach (Guid itemGuid in itemGuids)
            {
                if (DoesItemActionApply(itemGuid) == true)
                {
                    return true;
                }
            }

            return false;
        }

        public override bool DoesItemActionApply(Guid itemGuid)
        {
            ItemTaskState itstate = ItemTaskManager.GetItemTaskState(itemGuid);

            // An item with no task state counts as applicable. Only the Running and StartPending
            // statuses block it.
            if (itstate != null && (itstate.Status == ItemTaskStatus.Running || itstate.Status == ItemTaskStatus.StartPending))
            {
                return false;
            }

            return true;
        }

        #endregion
    }
}
