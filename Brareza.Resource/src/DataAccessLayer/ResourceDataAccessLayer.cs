using System;
using System.Collections.Generic;

using Brareza.NS.DataAccessLayer;

namespace Brareza.Resource.DataAccessLayer
{
	/// <summary>
	/// Stored procedures of resource types; the calls are supplied by the data access layer from
	/// these signatures, so the method names stay as the procedure names.
	/// </summary>
	public abstract class ResourceDataAccessLayer : DataAccessLayer<ResourceDataAccessLayer>
	{
		public abstract ResourceTypeBaseResourceRow spResourceTypeLoadBaseResourceType(Guid resourceTypeGuid);

		public abstract List<Guid> spGetNonInheritedInventoryClassesForResourceType(Guid resourceTypeGuid);

		public abstract void spResourceTypeSave(Guid resourceTypeGuid, string name, string description, Guid classGuid,
			Guid defaultFolderGuid, string listUrl, byte? displayViewType, string displayView, string imageUrl,
			string expandedImageUrl, bool? supportsDownLevelBrowser);

		public abstract void spGetAssetTagCounter(out int NextCounter);
	}
}
