using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls ;
using System.Web.UI.WebControls;
using System.Data.SqlClient;
using System.Resources;
using Brareza.NS.UI.Controls.Utilities;
using Brareza.NS.UI.Controls.Utilities.Converters ;

namespace Brareza.NS.UI.Controls.CheckTree
{
	// CheckTreeRendering Enumeration
	/// <summary>
	/// Enumerates the rendering style of the CheckTree control.
	/// </summary>
	public enum CheckTreeRendering
	{
		/// <summary>
		/// Renders items as a check box list.
		/// </summary>
		CheckboxList,
		/// <summary>
		/// Renders items as a windows explorer style tree browser.
		/// </summary>
		CheckTree
	}
}
