/*
 * Resource target view contract: builds a grid provider from a set of target Guids, exposes
 * selector and search-select providers, and holds a settable view type.
 */
using System;
using System.Collections.Generic;

namespace Brareza.WebControls
{
    public interface IResourceTargetViewProvider : IProvider
    {
        IGridProvider GetGridDataProvider(IEnumerable<Guid> resourceTargets);
        ISelectorProvider ResourceTargetBuilderDataProvider { get; }
        ISelectorProvider UserSelectorDataProvider { get; }
        ISearchSelectProvider QuickApplyDataProvider { get; }
        ResourceTargetViewType ViewType { get; set; }
    }


}
