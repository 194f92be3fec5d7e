using System;
using System.Web;
using System.Web.UI;
using System.Web.Compilation;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace Brareza.NS.UI.Controls
{
	/// <summary>
	/// This class is no longer used by Brareza. 
	/// </summary>
	[Obsolete("This class will be removed or made internal to the platform.")]
	public class TemplateControlBuilder : ControlBuilder
	{
		/// <summary>
		/// Returning false drops whitespace-only literal text between child controls when a page is
		/// parsed.
		/// </summary>
		public override bool AllowWhitespaceLiterals()
		{
			return false;
		}
	}
}
