/*
 * Declares abstract query methods for general resource data, reached through the
 * DataAccessLayer<GeneralDAL> base. Subclasses supply the bodies, and results come back as counts,
 * Guid lists or a summed cost.
 */
using System;
using System.Collections.Generic;

using Brareza.Common;
using Brareza.NS.DataAccessLayer;
using Brareza.NS.Exceptions;
using Brareza.NS.Logging;
using Brareza.NS.ContextManagement;
using Brareza.NS.ResourceManagement;

namespace Brareza.AssetContractCommon.ResourceTypeDefinition.General.DataAccessLayer
{
	public abstract class GeneralDAL : DataAccessLayer<GeneralDAL>
	{
		public abstract int spCMDB_ComputerType_IsServer( Guid ResourceItemGuid );
		/// <summary>
		/// Returns its sum through the out parameter, not as a return value.
		/// </summary>
		public abstract void spCMDB_GetSummedCostItems( Guid RATypeGuid, Guid ResourceItemGuid, out double SummedCostItem );
		public abstract List<Guid> spCMDB_GetAssetsByRATypeAndChildResource(Guid RATypeGuid, Guid ChildResourceGuid);
		public abstract List<int> sppAssetCountAssignedUsers( Guid Guid );
		public abstract int spCMDB_CountCostItemsByAssociation( Guid RATypeGuid, Guid ChildResGuid );
		public abstract int spCMDB_CountAssociatedParentResourceByRAType( Guid RATypeGuid, Guid ChildResGuid );
	}
}
