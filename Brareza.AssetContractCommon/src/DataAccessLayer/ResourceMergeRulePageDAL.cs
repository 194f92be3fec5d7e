/*
 * Declares the two lookups behind the resource merge rule page as abstract stored-procedure
 * methods, both taking a culture string and returning ResTypeRow lists.
 */
using System;
using System.Data.SqlClient;
using System.Collections.Generic;
using Brareza.NS.ContextManagement;
using Brareza.NS.DataAccessLayer;
using Brareza.Database.DataAccessLayer;
using Brareza.Database.DataAccessLayer.Attributes;
using Brareza.NS.ItemManagement;

namespace Brareza.AssetContractCommon.DataAccessLayer
{
	/// <summary>
	/// Row shape shared by both procedures: column 0 fills Guid and column 1 fills Name.
	/// </summary>
	public class ResTypeRow
	{
		[ColumnNumber(0)]
		public Guid Guid;

		[ColumnNumber(1)]
		public string Name;
	}

	public abstract class ResourceMergeRulePageDAL : DataAccessLayer<ResourceMergeRulePageDAL>
	{	
		public abstract List<ResTypeRow> spCMDB_ResourceMergeRulePage_RetrieveResourceTypes (string culture);
		
		public abstract List<ResTypeRow> spCMDB_ResourceMergeRulePage_RetrieveMergeKeysForResourceType (Guid resourceType, string culture);
		
	}
}
