using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Brareza.WebControls
{
	/// <summary>
	/// Inherits from ControlBuilder / Designed to get rid of whitespaces.
	/// </summary>
	class BrarezaCompositeControlBuilder : ControlBuilder
	{
		/// <summary>
		/// Whitespace between child tags is dropped, so stray text does not turn into literal
		/// children of the dropdown.
		/// </summary>
		public override bool AllowWhitespaceLiterals()
		{
			return false;
		}
	}
}
