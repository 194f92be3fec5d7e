/*
 * Delegate with a sender and CallbackStartEventArgs, matching CallbackStartEventHandler's
 * signature.
 */
namespace Brareza.WebControls
{
    public delegate void GridControlPreCallbackEventHandler(object sender, CallbackStartEventArgs args);


}
