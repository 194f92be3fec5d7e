/*
 * Tree node contract that adds a read-only Checked flag.
 */
namespace Brareza.WebControls
{
    public interface ICheckableTreeViewNode : ITreeViewNode
    {
        bool Checked { get; }
    }


}
