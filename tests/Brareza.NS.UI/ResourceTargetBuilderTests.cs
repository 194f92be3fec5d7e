using System;
using Brareza.NS.Targeting;
using Brareza.NS.UI.DataProviders;
using Xunit;

namespace Brareza.Tests
{
	public class ResourceTargetBuilderTests
	{
		[Fact]
		public void ComputerBuilderGridLimitsToManagedComputersUnlessUnmanagedAreQuickApplied()
		{
			ResourceTargetComputerBuilderProvider provider = new ResourceTargetComputerBuilderProvider();
			ResourceTargetBuilderGridProvider grid = (ResourceTargetBuilderGridProvider)provider.GridDataProvider;
			Assert.Equal(new Guid("91c68fcb-1822-e793-b59c-2684e99a64cd").ToString("B"), grid.SelectedId);
			Assert.Single(grid.PostFilters);
			Assert.Equal(ResourceTargetOperation.Intersect, grid.PostFilters[0].Operation);

			provider.QuickApplyUnmanagedComputers = true;
			Assert.Empty(((ResourceTargetBuilderGridProvider)provider.GridDataProvider).PostFilters);
		}

		[Fact]
		public void BuilderModePicksTheOpenSaveAndSearchProviders()
		{
			Assert.IsType<ResourceGroupComputerOpenSaveProvider>(new ResourceTargetComputerBuilderProvider().OpenSaveDataProvider);
			ResourceTargetUserBuilderProvider user = new ResourceTargetUserBuilderProvider();
			Assert.IsType<ResourceGroupUserOpenSaveProvider>(user.OpenSaveDataProvider);
			Assert.IsType<UserResourceSearchSelectProvider>(user.FilterBuilderProvider.SearchSelectProvider);
			Assert.IsType<ResourceGroupOpenSaveProvider>(new ResourceTargetBuilderProvider().OpenSaveDataProvider);
		}
	}
}
