using System;

namespace Brareza.NS.Targeting
{
	// A member of a resource target with its resource type and domain.
	public class ResourceTargetResourceInfo
	{
		public ResourceTargetResourceInfo(Guid resourceTypeGuid, string domain)
		{
			ResourceTypeGuid = resourceTypeGuid;
			Domain = domain;
		}

		public Guid ResourceTypeGuid { get; private set; }

		public string Domain { get; private set; }
	}
}
