/*
 * A page exposing its PageDirtyControl through a read-only property.
 */
using Brareza.WebControls;

namespace Brareza.TaskManagement.UI
{
    public interface IPageDirtyControlPage
    {
        PageDirtyControl PageDirtyControl { get; }
    }
}
