/*
 * Exposes software component maintenance as a schedulable item. Each OnSchedule call passes its
 * identifier to an internal worker, which is built at construction time with the inventory
 * data-access implementation and the framework bridge.
 */
using Brareza.SoftwareManagement.DataAccess;
using Brareza.NS.ItemManagement;
using System;
using System.Runtime.InteropServices;

namespace Brareza.SoftwareManagement.Schedules
{
    [Guid("93CB67F6-E3CB-4326-8F51-625CFF5BC99C")]
    public class SoftwareComponentsMaintenanceSchedule : Item, IItemScheduling
    {
        SoftwareComponentsMaintenanceScheduleInternal _softwareCatalogNightlyScheduleInternal =
            new SoftwareComponentsMaintenanceScheduleInternal(new DataAccess.InventoryDataAccessImp(), new NsFrameworkBridgeImpl());

        public override void OnSchedule(string identifier)
        {
            _softwareCatalogNightlyScheduleInternal.OnSchedule(identifier);
        }
    }
}
