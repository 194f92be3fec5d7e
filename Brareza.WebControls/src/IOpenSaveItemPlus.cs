/*
 * Open/save item that also reports a reference count and an edit flag.
 */
namespace Brareza.WebControls
{
    public interface IOpenSaveItemPlus : IOpenSaveItem
    {
        int ReferenceCount { get; }
        bool CanEdit { get; }
    }
}
