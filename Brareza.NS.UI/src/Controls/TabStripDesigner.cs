/*
 * Design-time designer that draws a placeholder box instead of the tab strip: it shows a warning
 * normally, an empty placeholder for an empty control, and the exception message on rendering
 * errors.
 */
using System;
using System.Web.UI;
using System.Web.UI.Design;

namespace Brareza.NS.UI.Controls
{
	public class TabStripDesigner : System.Web.UI.Design.ControlDesigner
	{
		public TabStripDesigner()
		{
		}

		public override string GetDesignTimeHtml()
		{
			return CreatePlaceHolderDesignTimeHtml("Warning: Do <b>NOT</b> use the properties window to modify this control");
		}

		protected override string GetEmptyDesignTimeHtml()
		{
			return CreatePlaceHolderDesignTimeHtml();
		}

		protected override string GetErrorDesignTimeHtml(System.Exception e)
		{
			return CreatePlaceHolderDesignTimeHtml("Error rendering control: " + e.Message);
		}

	}
}
