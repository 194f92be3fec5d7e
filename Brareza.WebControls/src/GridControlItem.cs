using ComponentArt.Web.UI;

namespace Brareza.WebControls
{
    /// <summary>
    /// A row of the GridControl.
    /// </summary>
    public class GridControlItem : GridItem
    {
    }
}
