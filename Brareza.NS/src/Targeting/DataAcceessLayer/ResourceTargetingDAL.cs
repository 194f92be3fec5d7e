using System;
using System.Collections.Generic;
using Brareza.NS.DataAccessLayer;
using Brareza.NS.ResourceManagement.DataAccessLayer;

namespace Brareza.NS.Targeting.DataAcceessLayer
{
	// Stored procedures of resource targeting.
	public abstract class ResourceTargetingDAL : DataAccessLayer<ResourceTargetingDAL>
	{
		// The targets the user used last (at most count), newest first, with their names in the culture.
		public abstract List<GuidNameRow> spGetRecentlyUsedTargets(Guid TrusteeGuid, string Culture, int Count);
	}
}
