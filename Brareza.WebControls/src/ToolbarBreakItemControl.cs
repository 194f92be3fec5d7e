using System;
using System.Web.UI;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;

namespace Brareza.WebControls
{
	/// <summary>
	/// Item which take whole line. (It is separator for control with <code>ToolbarItemPosition.Menu</code> type.
	/// </summary>
	[Guid("18FA09F0-FC4F-413a-B7FE-6B5F55391713"),
	DefaultProperty("Text"),
	ToolboxData("<{0}:ToolbarBreakItemControl runat=server></{0}:ToolbarBreakItemControl>"),
	ToolboxBitmap(typeof(ToolbarBreakItemControl), "ToolbarControl.ToolbarSeparatorControl.bmp"),
	ToolboxItem(false)]
	public class ToolbarBreakItemControl : ToolbarButtonControl, INamingContainer
	{
		/// <summary>
		/// Break for menu-position toolbars that fills a whole row. Only its CSS class sets how it
		/// looks.
		/// </summary>
		public ToolbarBreakItemControl()
		{
			// A break takes no client action, so no script registration is needed.
			EnableScriptManager = false;
			CssClass = "ToolbarMenuBreak";
		}
	}
}
