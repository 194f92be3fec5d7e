/*
 * Offers a stop action for item tasks. It applies only to tasks whose state is StartPending or
 * Running, and only when the inherited privilege and permission checks pass. The callbacks call
 * ItemTaskManager.Stop for each permitted item.
 */
namespace Brareza.NS.StandardItems.Tasks
{
    using System;

    using Brareza.Common;
    using Brareza.NS.StandardItems.ItemActions;
    using Brareza.NS.ItemManagement;
    using Brareza.NS.ItemTaskManagement;
    using Brareza.NS.Logging;
    /// <summary>
    ///      Represents the specific <code>GenericItemAction</code> for stopping an item task.
    /// </summary>
    [Serializable]
    [System.Runtime.InteropServices.Guid("37A11DB9-16F6-402e-967F-29F83C554C01")]
    public class ItemTaskStopAction : GenericItemAction, IItemActionCallback
	{


		/// <summary>
		///      Default constructor.
		/// </summary>
		public ItemTaskStopAction()
		{
		}

        /// <summary>
        /// Unlike the base version, this ignores MultiItemEnabled and returns true as soon as one
        /// item qualifies; an empty collection returns false.
        /// </summary>
        public override bool DoesItemActionApply(GuidCollection itemGuids)
        {
            // Override generic implementation to 
            // return true if any one item matches (so if
            // the user selected a stopped task with a running
            // job, they could still stop that one running job.)

            foreach (Guid itemGuid in itemGuids)
            {
                if (DoesItemActionApply(itemGuid))
                    return true;
            }

            return false;
        }

        public override bool DoesItemActionApply(Guid itemGuid)
        {
            // A task with no state, or with any status other than StartPending or Running, cannot
            // be stopped, so the security checks are skipped for it.
            ItemTaskState state = ItemTaskManager.GetItemTaskState(itemGuid);
            if (state != null && (state.Status == ItemTaskStatus.StartPending ||
                state.Status == ItemTaskStatus.Running)) {
                return IsItemActionPermitted(itemGuid);
            } else {
                return false;
            }
        }

        /// <summary>
        /// Runs the inherited privilege and permission checks for a single item.
        /// </summary>
        private bool IsItemActionPermitted(Guid itemGuid)
        {
            GuidCollection itemGuids = new GuidCollection();
            itemGuids.Add(itemGuid);
            return CheckAllPrivileges() && CheckPermissions(itemGuids);
        }

		#region IItemActionCallback Members
		
		/// <summary>
		/// Items that fail the checks are skipped silently instead of failing the whole call. Task
		/// state is not rechecked here, and Guid.Empty is returned once the loop finishes.
		/// </summary>
		public virtual Guid OnItemActionCallback(GuidCollection itemGuids, string data)
		{
		    foreach(Guid guid in itemGuids)
		    {
                if (!IsItemActionPermitted(guid))
                    continue;

                try
                {
                    ItemTaskManager.Stop(guid);
                }
                finally
                {
                }
		    }
			
			return Guid.Empty;
		}

		#endregion

		#region IItemActionCallback Members
		
		/// <summary>
		/// Stops the single item only when it is permitted; otherwise nothing happens, and
		/// Guid.Empty is returned either way.
		/// </summary>
		public virtual Guid OnItemActionCallback(Guid itemGuid, string data)
		{
            if (IsItemActionPermitted(itemGuid))
            {
                try
                {
                    ItemTaskManager.Stop(itemGuid);
                }
                finally
                {
                }
            }
			
			return Guid.Empty;
		}

		#endregion
	}
}
