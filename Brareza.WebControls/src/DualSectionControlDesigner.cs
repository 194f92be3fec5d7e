using System.Drawing;
using System.Drawing.Text;
using System.Security.Cryptography;
using System.Web;
using System.Web.UI;
using System.Web.UI.Design;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls; 

namespace Brareza.WebControls
{
	internal class DualSectionControlDesigner : System.Web.UI.Design.ContainerControlDesigner
	{
		#region FrameStyle

		/// <summary>
		/// Adjusts the frame and border styles to match a Box.
		/// </summary>
		public override Style FrameStyle 
		{
			get 
			{
				// The colors and the 1-pixel solid border overwrite whatever the base frame style
				// holds, and are applied again on every read of this property.
				Style lFrameStyle = base.FrameStyle;
				lFrameStyle.BackColor = Color.FromArgb(234, 234, 248);
				lFrameStyle.BorderColor = Color.FromArgb(145, 155, 156);
				lFrameStyle.BorderWidth = Unit.Pixel(1);
				lFrameStyle.BorderStyle = BorderStyle.Solid;
				
				return lFrameStyle;
			}
		}

		/// <summary>
		/// Returns the base frame caption.
		/// </summary>
		public override string FrameCaption
		{
			get
			{
				return base.FrameCaption;
			}
		}

		#endregion FrameStyle
	}
}
