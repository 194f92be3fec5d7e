/*
 * Makes a SelectorControlBase selector whose grid uses special-case column sizing. The flag is set
 * in OnInit before base initialisation runs, so whatever the base class sets up during init
 * already sees it.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Web.UI;

using ComponentArt.Web.UI;

namespace Brareza.WebControls
{
	/// <summary>
	/// Summary description for DataSelectorControl.
	/// </summary>
	[Guid( "163bd6b3-8645-40c8-ad0c-a4c5bd4b86ea" )]
	[ToolboxBitmap( typeof( SelectorControlBase ), "SelectorControlBase.SelectorControlBase.bmp" )]
	[RenderCssAndJSFiles( true, true )]
	[Designer( typeof( DataSelectorControlDesigner ) )]
    [ToolboxData("<{0}:DataSelectorControl runat=server></{0}:DataSelectorControl>")]
	public class DataSelectorControl : SelectorControlBase
	{
		protected override void OnInit( EventArgs e )
		{
            grid.EnableSpecialCaseColumnSizing = true;
            base.OnInit(e);
		}
	}
}
