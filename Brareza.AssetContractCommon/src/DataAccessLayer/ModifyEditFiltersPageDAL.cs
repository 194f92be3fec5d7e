using System;
using System.Collections.Generic;
using Brareza.NS.DataAccessLayer;

namespace Brareza.AssetContractCommon.DataAccessLayer
{
	/// <summary>
	/// The data classes and association types an edit filter can list for a resource type.
	/// </summary>
	public abstract class ModifyEditFiltersPageDAL : DataAccessLayer<ModifyEditFiltersPageDAL>
	{
		public abstract List<Guid> CMDB_GetDataClassesForResourceType(Guid resourceTypeGuid);
		public abstract List<Guid> CMDB_GetForwardAssociationsForResourceType(Guid resourceTypeGuid);
		public abstract List<Guid> CMDB_GetReverseAssociationsForResourceType(Guid resourceTypeGuid);
	}
}
