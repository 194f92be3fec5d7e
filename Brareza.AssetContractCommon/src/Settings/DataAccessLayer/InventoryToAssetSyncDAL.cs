/*
 * Declares one abstract stored-procedure call that takes source and destination data class guids
 * and column names, a resource guid, and include and exclude collection identifiers passed as
 * strings. It returns an int.
 */
using System;
using System.Data.SqlClient;
using Brareza.Database.DataAccessLayer;
using Brareza.NS.DataAccessLayer;
using Brareza.NS.ContextManagement;

namespace Brareza.AssetContractCommon.Settings.DataAccessLayer
{
    public abstract class InventoryToAssetSyncDAL : DataAccessLayer<InventoryToAssetSyncDAL>
    {
		public abstract int spAssetInventorySync(System.Guid srcDataClassGuid, System.Guid desDataClassGuid, string srcColumnName, string desColumnName,
												System.Guid resourceGuid, string includeCollectionGuid, string excludeCollectionGuid);
	}	
}
