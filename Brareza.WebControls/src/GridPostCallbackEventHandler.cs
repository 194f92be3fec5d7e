using System.Web;
using System.Web.UI;
using ComponentArt.Web.UI;


namespace Brareza.WebControls
{
    /// <summary>
    /// Defines the handler for all callbacks that take the COmponentArt CallBackEventArgs
    /// </summary>
    public delegate void GridPostCallbackEventHandler(object sender, CallBackEventArgs args);


}
