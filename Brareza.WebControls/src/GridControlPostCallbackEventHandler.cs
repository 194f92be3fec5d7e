/*
 * Delegate with a sender and CallbackStartEventArgs, the same shape as the Pre variant.
 */
namespace Brareza.WebControls
{
    public delegate void GridControlPostCallbackEventHandler(object sender, CallbackStartEventArgs args);


}
