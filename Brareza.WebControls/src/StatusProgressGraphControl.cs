using System.ComponentModel;

namespace Brareza.WebControls
{
    /// <summary>
    /// Status progress graph; only its design-time view is used.
    /// </summary>
    [Designer(typeof(StatusProgressGraphControlDesigner))]
    public class StatusProgressGraphControl : BrarezaCompositeControl
    {
    }
}
