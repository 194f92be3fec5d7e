using System.ComponentModel;

namespace Brareza.WebControls
{
    /// <summary>
    /// Diagram control; only its design-time view is used.
    /// </summary>
    [Designer(typeof(DiagramControlDesigner))]
    public class DiagramControl : BrarezaCompositeControl
    {
    }
}
