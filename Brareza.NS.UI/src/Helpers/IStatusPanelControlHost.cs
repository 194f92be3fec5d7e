/*
 * Interface for a type that exposes a StatusPanelControl through a read-only Panel property.
 */
using Brareza.WebControls;

namespace Brareza.NS.UI.Helpers
{
    public interface IStatusPanelControlHost
    {
        StatusPanelControl Panel { get; }
    }
}
