/*
 * Sets how the designer frame around a TabControl looks: a fixed background colour and a one-pixel
 * solid border. The frame caption is the control's Text.
 */
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Resources;
using System.Web;
using System.Web.UI;
using System.Web.UI.Design;
using System.Web.UI.WebControls;


namespace Brareza.WebControls
{
	internal class TabControlDesigner : ContainerControlDesigner
	{
		public override Style FrameStyle
		{
			get
			{
				Style style=base.FrameStyle;

				style.BackColor=Color.FromArgb((int)234,(int)234,(int)248);	// (234, 234, 248);
				style.BorderColor=Color.FromArgb((int)145,(int)155,(int)156);	// (145, 155, 156);
				style.BorderWidth=Unit.Pixel(1);
				style.BorderStyle=BorderStyle.Solid;

				return style;
			}
		}

		public override string FrameCaption
		{
			get
			{
				TabControl tabCtl = (TabControl)Component;
				// A null or empty Text falls back to the base caption.
				if((tabCtl.Text != null) && (tabCtl.Text != ""))
					return tabCtl.Text;
				return base.FrameCaption;
			}
		}
	}
}
