/*
 * Read-only tree node: id, text, image URL and child nodes, plus flags for checkbox, expansion,
 * selection and selectability.
 */
using System.Collections.Generic;

namespace Brareza.WebControls
{
    public interface ITreeViewNode
    {
        IList<ITreeViewNode> ChildNodes { get; }
        string Id { get; }
        string Text { get; }
        string ImageUrl { get; }
        bool ShowCheckBox { get; }
        bool Expanded { get; }
        bool Selected { get; }
        bool Selectable { get; }
    }


}
