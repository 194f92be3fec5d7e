/*
 * Delegate that takes no arguments and returns nothing.
 */
namespace Brareza.WebControls
{
    public delegate void GridDataBindEventHandler();


}
