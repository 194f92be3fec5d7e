using System.Web.UI.WebControls ;
using System.Web ;
using System.Web.UI ;

namespace Brareza.NS.UI.Controls
{
	/// <summary>
	/// The time zone setting that used to display time info
	/// </summary>
	public enum TimeZoneSetting 
	{
		/// <summary>
		/// Local is zero, the default when no setting is assigned.
		/// </summary>
		Local = 0,
		Server = 1,
		UTC = 2
	} ;
}
