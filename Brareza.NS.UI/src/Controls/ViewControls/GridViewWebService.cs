/*
 * Declares a class with no state, whose only member is an empty public constructor.
 */
namespace Brareza.NS.UI.Controls.ViewControls
{
    public class GridViewWebService
    {
        public GridViewWebService()
        {
        }
    }
}
