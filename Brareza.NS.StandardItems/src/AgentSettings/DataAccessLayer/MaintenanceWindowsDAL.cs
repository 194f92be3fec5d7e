using System;
using System.Collections.Generic;
using Brareza.NS.ContextManagement;
using Brareza.NS.DataAccessLayer;

namespace Brareza.NS.StandardItems.AgentSettings.DataAccessLayer
{
    /// <summary>
    /// This class describes DAL functions for trigger/disable maintenance windows.
    /// </summary>
    public abstract class MaintenanceWindowsDAL : DataAccessLayer<MaintenanceWindowsDAL>
    {
        /// <summary>
        /// Data access contract for maintenance windows. The collections argument is a single
        /// string split by delim.
        /// </summary>
        public abstract List<Guid> spGetMaintenanceWindowsForResource(Guid resGuid);
        public abstract List<Guid> spGetMaintenanceWindowsForCollections(string collections, string delim);
 }
}
