using System;
using System.Collections.Generic;
using Brareza.WebControls;

namespace Brareza.NS.UI.DataProviders
{
	// Data of the resource target builder: the grid evaluates the built target with the post filters in the default scope collection; Mode picks the computer or user open/save and filter builder.
	public class ResourceTargetBuilderProvider : PostFilterProvider, ISelectorProvider
	{
		private static readonly Guid UnmanagedComputersCollectionGuid = new Guid("eb3a1a12-e1c7-4431-b060-f0333e4e488c");

		public ResourceTargetBuilderProvider() : base()
		{
		}

		public ResourceTargetBuilderProvider(Guid itemGuid) : base(itemGuid)
		{
		}

		public ResourceTargetBuilderMode Mode { get; set; }

		// When set, the grid does not limit the target to the collection that leaves out unmanaged computers.
		public bool QuickApplyUnmanagedComputers { get; set; }

		public virtual IGridProvider GridDataProvider
		{
			get
			{
				List<ResourceTargetBuilderPostFilter> postFilters = new List<ResourceTargetBuilderPostFilter>();
				foreach (ResourceTargetBuilderPostFilter filter in PostFilters)
				{
					ResourceTargetBuilderPostFilter.ResourceCollectionPostFilter collectionFilter = filter as ResourceTargetBuilderPostFilter.ResourceCollectionPostFilter;
					if (QuickApplyUnmanagedComputers && collectionFilter != null && collectionFilter.ResourceCollectionGuid == UnmanagedComputersCollectionGuid)
						continue;
					postFilters.Add(filter);
				}
				return new ResourceTargetBuilderGridProvider(m_itemGuid, postFilters, DefaultScopeCollectionGuid);
			}
		}

		public virtual ITreeViewProvider TreeDataProvider
		{
			get { return new NSScopedTreeViewProvider(); }
		}

		public virtual IOpenSaveProvider OpenSaveDataProvider
		{
			get
			{
				ResourceGroupOpenSaveProvider provider;
				if (Mode == ResourceTargetBuilderMode.Computers)
					provider = new ResourceGroupComputerOpenSaveProvider();
				else if (Mode == ResourceTargetBuilderMode.Users)
					provider = new ResourceGroupUserOpenSaveProvider();
				else
					provider = new ResourceGroupOpenSaveProvider();
				provider.DefaultScopeCollectionGuid = DefaultScopeCollectionGuid;
				return provider;
			}
		}

		public virtual IFilterBuilderProvider FilterBuilderProvider
		{
			get
			{
				if (Mode == ResourceTargetBuilderMode.Users)
					return new ResourceGroupUserFilterBuilderProvider(m_itemGuid);
				return new ResourceGroupFilterBuilderProvider(m_itemGuid);
			}
		}
	}
}
