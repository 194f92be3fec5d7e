using System;
using Brareza.NS.StandardItems.Collection.Scoping;

namespace Brareza.NS.UI.DataProviders
{
	// Limits targets to users: the user scope collection plus an Intersect post-filter of the user collection under the reserved user filter GUID.
	public class ResourceTargetUserBuilderProvider : ResourceTargetBuilderProvider
	{
		public ResourceTargetUserBuilderProvider() : base()
		{
			DefaultScopeCollectionGuid = ScopeHelper.UserScopeCollectionGuid;
			PostFilters.Add( new ResourceTargetBuilderPostFilter.ResourceCollectionPostFilter(
				new Guid("5EC44715-9924-4b1d-BD46-10777D3FB274"),
				Targeting.ResourceTargetOperation.Intersect,
				ResourceGroupOpenSaveProvider.ReservedUserFilterGuid ) );
			Mode = WebControls.ResourceTargetBuilderMode.Users;
		}
	}
}
