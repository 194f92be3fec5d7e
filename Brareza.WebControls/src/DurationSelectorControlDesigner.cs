/*
 * Design-time frame for the duration selector container: it draws a grey background with a lighter
 * 1-pixel solid border, and its caption tells the page author to place maintenance windows inside
 * the control.
 */
using System.Drawing;
using System.Web;
using System.Web.UI;
using System.Web.UI.Design;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace Brareza.WebControls
{
	internal class DurationSelectorControlDesigner : ContainerControlDesigner
	{
		public override System.Web.UI.WebControls.Style FrameStyle
		{
			get
			{
				System.Web.UI.WebControls.Style frameStyle = base.FrameStyle;
				frameStyle.BackColor = Color.FromArgb( 193, 193, 193);
				frameStyle.BorderColor = Color.FromArgb( 222, 222, 222);
				frameStyle.BorderWidth = 1;
				frameStyle.BorderStyle = BorderStyle.Solid;
				return frameStyle;
			}
		}

		public override string FrameCaption
		{
			get
			{
				return "Duration Selector (Add maintenance windows inside this control)";
			}
		}



	}
}
