using System;
using System.Collections.Generic;
using Brareza.NS.Targeting;

namespace Brareza.NS.UI.DataProviders
{
	/// <summary>
	/// A filter the resource target builder adds to every target it builds (unless the target already holds a filter
	/// with the same FilterGuid): a resource collection, individual resources or a scope collection, with its operation.
	/// </summary>
	[Serializable]
	public abstract class ResourceTargetBuilderPostFilter
	{
		protected ResourceTargetBuilderPostFilter(ResourceTargetOperation operation, Guid filterGuid)
		{
			Operation = operation;
			FilterGuid = filterGuid;
		}

		public ResourceTargetOperation Operation { get; private set; }

		public Guid FilterGuid { get; private set; }

		[Serializable]
		public class ResourceCollectionPostFilter : ResourceTargetBuilderPostFilter
		{
			public ResourceCollectionPostFilter(Guid resourceCollectionGuid, ResourceTargetOperation operation, Guid filterGuid) : base(operation, filterGuid)
			{
				ResourceCollectionGuid = resourceCollectionGuid;
			}

			public Guid ResourceCollectionGuid { get; private set; }
		}

		[Serializable]
		public class ResourcePostFilter : ResourceTargetBuilderPostFilter
		{
			public ResourcePostFilter(IList<Guid> resourceGuids, ResourceTargetOperation operation, Guid filterGuid) : base(operation, filterGuid)
			{
				ResourceGuids = resourceGuids;
			}

			public IList<Guid> ResourceGuids { get; private set; }
		}

		[Serializable]
		public class ScopeCollectionPostFilter : ResourceTargetBuilderPostFilter
		{
			public ScopeCollectionPostFilter(Guid scopeCollectionGuid, ResourceTargetOperation operation, Guid filterGuid) : base(operation, filterGuid)
			{
				ScopeCollectionGuid = scopeCollectionGuid;
			}

			public Guid ScopeCollectionGuid { get; private set; }
		}
	}
}
