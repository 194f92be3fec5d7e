/*
 * Delegate receiving only GridControlCallbackEventArgs, with no sender parameter.
 */
namespace Brareza.WebControls
{
    public delegate void GridCallbackEventHandler(GridControlCallbackEventArgs args);


}
