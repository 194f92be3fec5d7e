/*
 * Declares, as an abstract data-access class, a single query that takes a product Guid and a class
 * Guid and returns its rows as an untyped DataTable.
 */
using System;
using System.Data;
using Brareza.Database.DataAccessLayer;
using Brareza.NS.DataAccessLayer;
using Brareza.Database;

using Brareza.Database.DataAccessLayer.Attributes;

namespace Brareza.AssetContractCommon.DataAccessLayer
{
	public abstract class AssetGlobalSettingsPageDAL : DataAccessLayer<AssetGlobalSettingsPageDAL>
	{
		public abstract DataTable spCMDB_GetItemByProdGuidClassGuid(Guid ProdGuid, Guid ClassGuid);
	}
}
