/*
 * Declares the data layer contract for one inventory cleanup call taking a resource guid, an event
 * time and a source table name; concrete subclasses supply the implementation.
 */
using System;
using System.Data.SqlClient;
using System.Security.Principal;
using Brareza.NS.DataAccessLayer;
using Brareza.AssetContractCommon.Exceptions;
using Brareza.Common;

namespace Brareza.AssetContractCommon.Settings.DataAccessLayer
{
    // dal for inventory cleanup
    public abstract class InventoryCleanUpDAL : DataAccessLayer<InventoryCleanUpDAL>
    {
        public abstract void spCMDB_Settings_InventoryCleanUp_ExecuteInventoryCleanUp(Guid _ResourceGuid,
            DateTime _eventTime, string SourceTable);

    }
}
