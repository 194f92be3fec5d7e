using System;
using Brareza.WebControls;

namespace Brareza.NS.UI.DataProviders
{
	// The filter builder's providers for resource groups: resource browsing and search within the scope of the item given by m_itemGuid, and the group open/save.
	public class ResourceGroupFilterBuilderProvider : ScopeConsumerProviderBase, IFilterBuilderProvider
	{
		public ResourceGroupFilterBuilderProvider()
		{
		}

		public ResourceGroupFilterBuilderProvider( Guid itemGuid ) : base( itemGuid )
		{
		}

		public virtual ISelectorProvider ResourceSelectorProvider
		{
			get { return new ResourceSelectorProvider( this.m_itemGuid ); }
		}

		public virtual ISearchSelectProvider SearchSelectProvider
		{
			get { return new ResourceSearchSelectProvider( this.m_itemGuid ); }
		}

		public virtual IOpenSaveProvider OpenSaveProvider
		{
			get { return new ResourceGroupOpenSaveProvider(); }
		}
	}
}
