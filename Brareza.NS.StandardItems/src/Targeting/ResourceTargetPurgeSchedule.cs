/*
 * Scheduled job that deletes the resource targets the data layer reports as ready for purging,
 * with the whole run inside one profiling scope.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using Brareza;
using Brareza.NS.ItemManagement;
using Brareza.NS.DataAccessLayer;
using Brareza.NS.StandardItems;
using Brareza.NS.StandardItems.Targeting.DataAccessLayer;
using Brareza.Profiling.CodeProfiling;
using Brareza.Resource;

namespace Brareza.NS.StandardItems.Targeting
{
	[Guid("9D49C6BA-7A13-4d96-9F98-3D8F93CAC113")]
	public class ResourceTargetPurgeSchedule : Item, IItemScheduling
	{
		public ResourceTargetPurgeSchedule()
		{
		}

		public override void OnSchedule(string identifier)
        {
            using (CodeProfiler.StartProfiling("ResourceTargetPurgeSchedule", "OnSchedule"))
            {
                // The list is fetched once, up front, so targets that change during the loop are
                // not queried again.
                List<Guid> targetsToPurge = DataAccessLayer<TargetingDataAccessLayer>.Instance.spGetResourceTargetsToPurge();

                // A null list from the data layer means there is nothing to purge.
                if (targetsToPurge != null)
                {
                    foreach (Guid targetGuid in targetsToPurge)
                    {
                        Item targetingItem = null;

                        try
                        {
                            // Each target is loaded and deleted separately; a target stays in
                            // place when CanDelete returns false.
                            targetingItem = GetItem<Item>(targetGuid);

                            if (targetingItem.CanDelete())
                            {
                                targetingItem.Delete();
                            }
                        }
                        catch
                        {
                            // catch anything, it probably means a targeting item was deleted since the query was run
                            // we will just ignore exceptions and continue since this is a background process
                        }
                    }
                }
            }
		}
	}
}
