/*
 * Delegate for handlers that take a sender and CallbackStartEventArgs.
 */
namespace Brareza.WebControls
{
    public delegate void CallbackStartEventHandler(object sender, CallbackStartEventArgs args);


}
