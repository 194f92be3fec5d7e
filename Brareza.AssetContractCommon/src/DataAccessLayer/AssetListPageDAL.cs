/*
 * Declares an abstract data-access call that takes a resource type Guid and returns a list of
 * ReportRow records, each carrying a name, a Guid and a hint string mapped to result columns 0, 1
 * and 2 in field order.
 */
using System;
using System.Collections.Generic;
using Brareza.Database.DataAccessLayer;
using Brareza.NS.DataAccessLayer;
using Brareza.Database;
using Brareza.AssetContractCommon.DataAccessLayer;

using Brareza.Database.DataAccessLayer.Attributes;

namespace Brareza.AssetContractCommon.DataAccessLayer
{
    public class ReportRow
    {
        [ColumnNumber(0)]
        public string Name;

        [ColumnNumber(1)]
        public Guid Guid;

        [ColumnNumber(2)]
        public string Hint;
    }

	public abstract class AssetListPageDAL : DataAccessLayer<AssetListPageDAL>
	{ 
		public abstract List<ReportRow> spCMDB_AssetListPage_AddDefaultSystemReport(Guid ResourceTypeGuid);
	}
}
