/*
 * Bundles grid, tree, open/save and filter builder providers for selector controls.
 */
namespace Brareza.WebControls
{
    public interface ISelectorProvider : IProvider
    {
        IGridProvider GridDataProvider { get; }
        ITreeViewProvider TreeDataProvider { get; }
        IOpenSaveProvider OpenSaveDataProvider { get; }
        IFilterBuilderProvider FilterBuilderProvider { get; }
    }


}
