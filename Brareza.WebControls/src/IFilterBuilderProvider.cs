/*
 * Groups three providers: a resource selector, a search-select source and an open/save source.
 */
namespace Brareza.WebControls
{
    public interface IFilterBuilderProvider
    {
        ISelectorProvider ResourceSelectorProvider { get; }

        ISearchSelectProvider SearchSelectProvider { get; }

        IOpenSaveProvider OpenSaveProvider { get; }
    }


}
