/*
 * Declares an abstract data access contract, typed on itself through the DataAccessLayer base,
 * with one query that takes a culture string and returns a DataTable.
 */
using System.Data.SqlTypes;
using System.Data;

using Brareza.NS.DataAccessLayer;
using Brareza.Common;
using Brareza.NS.Security;
using Brareza.NS;

namespace Brareza.AssetContractCommon.DataAccessLayer
{
    public abstract class InventoryCleanUpPageDAL : DataAccessLayer<InventoryCleanUpPageDAL>
    {
        #region Contract Table Procedures
        public abstract DataTable spCMDB_GetFixedAssetStatus_NoActive(string culture);
        #endregion

    }
}
