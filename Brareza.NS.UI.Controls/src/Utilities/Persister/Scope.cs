using System.Web;
using System.Web.UI ;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using System.Resources;

using Brareza.NS.UI.Controls.Utilities ;

namespace Brareza.NS.UI.Controls.Utilities.Persister
{
	/// <summary>
	/// The scope of the object - server side only or both server side and client side
	/// </summary>
	public enum Scope
	{
		Server	= 0,
		ServerAndClient = 1
	}
}
