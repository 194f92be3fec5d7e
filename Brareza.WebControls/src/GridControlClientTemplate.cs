using ComponentArt.Web.UI;

namespace Brareza.WebControls
{
    /// <summary>
    /// A wrapper around the ComponentArt.Web.UI.ClientTemplate type.
    /// </summary>
    public class GridControlClientTemplate : ClientTemplate
    {
    }
}
