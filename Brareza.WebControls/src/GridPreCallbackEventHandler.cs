/*
 * Delegate taking a sender and the ComponentArt CallBackEventArgs.
 */
using System.Web;
using System.Web.UI;
using ComponentArt.Web.UI;

namespace Brareza.WebControls
{
    public delegate void GridPreCallbackEventHandler(object sender, CallBackEventArgs args);


}
