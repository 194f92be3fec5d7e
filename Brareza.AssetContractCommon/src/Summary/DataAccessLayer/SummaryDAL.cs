/*
 * Abstract data access layer for the summary queries. Each abstract method is named after a stored
 * procedure and returns either a TypedRecordset of one of this namespace's row classes, whose
 * fields are bound by column number, or, for the report list of a resource item, a plain GUID
 * collection.
 */
using System;
using System.Data.Common;
using Brareza.Common;
using Brareza.NS;
using Brareza.NS.DataAccessLayer;
using Brareza.NS.Exceptions;
using Brareza.NS.ContextManagement;
using Brareza.Resource;
using Brareza.NS.ResourceManagement;
using Brareza.NS.ItemManagement;
using Brareza.Database.DataAccessLayer;
using Brareza.Database.DataAccessLayer.Attributes;


namespace Brareza.AssetContractCommon.Summary.DataAccessLayer
{
	public abstract class SummaryDAL : DataAccessLayer<SummaryDAL>
	{
		public abstract TypedRecordset<AssignedAssetCostRow> spCMDB_AssignedAssetCostSummary( Guid Guid );


		public abstract TypedRecordset<AssignedContractRow> spCMDB_AssignedContractSummary( Guid Guid );


		public abstract TypedRecordset<DepartmentAssignedUsersSummaryRow> spDepartmentAssetRolledUpCosts(System.Guid rootResourceGuid);


        public abstract TypedRecordset<ResourceTypeRow> spCMDB_GetResourceTypesByBaseType(System.Guid BaseResourceTypeGuid, string Culture);


        public abstract GuidCollection spCMDB_GetResRptListByResItem(System.Guid ResourceItemGuid);
	}
}
