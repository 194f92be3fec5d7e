/*
 * Declares an abstract data-access contract keyed by a resource guid: one member yields a count
 * through an out parameter, another returns a DataTable.
 */
using System;
using System.Data.SqlClient;
using System.Data;
using Brareza.NS;
using Brareza.NS.DataAccessLayer;

namespace Brareza.AssetContractCommon.Types.DataAccessLayer
{
    public abstract class FixedAssetHelperDAL : DataAccessLayer<FixedAssetHelperDAL>
    {
        public abstract void spAssetControl_Types_Asset_FixedAssetHelper_CountCostItems(Guid resourceGuid, out int count);
        public abstract DataTable spAssetControl_Types_Asset_FixedAssetHelper_SummedCostItems(Guid resourceGuid);
    }
}
