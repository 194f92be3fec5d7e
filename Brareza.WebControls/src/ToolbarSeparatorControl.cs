/*
 * A toolbar button that acts as a separator. Its constructor turns off the script manager and sets
 * the icon to a separator image looked up by ResourceDealer. ToolboxItem(false) hides it from the
 * designer toolbox.
 */
using System;

using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Drawing;

using Brareza.Common;

namespace Brareza.WebControls
{
	[ToolboxData("<{0}:ToolbarSeparatorControl runat=server></{0}:ToolbarSeparatorControl>")]
	[DefaultProperty("Text"),
	RenderCssAndJSFiles(false,false),
	ToolboxBitmap(typeof(ToolbarSeparatorControl), "ToolbarControl.ToolbarSeparatorControl.bmp"),
	ToolboxItem(false),
	Guid("A3B3D3C2-C5AF-4a43-84BC-0852B0BB614F")]
	public class ToolbarSeparatorControl : ToolbarButtonControl, INamingContainer
	{
		public ToolbarSeparatorControl()
		{
			EnableScriptManager = false;
			// The image link comes from the file name and the "ToolbarControl" group, and code
			// that sets IconUrl later replaces it.
			IconUrl = ResourceDealer.GetResourceLink("tbseparator.gif","ToolbarControl");
		}
	}
}
