/*
 * Shows an ExpandableStatusControl on the design surface with a frame whose background depends on
 * its Status and whose border is always a one-pixel solid line. When HeaderText is set, it is used
 * as the frame caption.
 */
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Web.UI;
using System.Web.UI.Design;
using System.Web.UI.WebControls;

namespace Brareza.WebControls
{
	internal class ExpandableStatusControlDesigner : ContainerControlDesigner
	{
		public override Style FrameStyle 
		{
			get
			{
				ExpandableStatusControl statusControl = (ExpandableStatusControl)this.Component;
				
				Style style = base.FrameStyle;
				
				// Any Status other than Critical, Ok or Warning gets the background in the last
				// branch.
				if (statusControl.Status == ExpandableStatus.Critical)
					style.BackColor = Color.FromArgb(234,165,167);
				else if (statusControl.Status == ExpandableStatus.Ok)
					style.BackColor = Color.FromArgb(169,234,165);
				else if (statusControl.Status == ExpandableStatus.Warning)
					style.BackColor = Color.FromArgb(251,250,191);
				else
					style.BackColor = Color.FromArgb(233,235,245);

				style.BorderColor = Color.FromArgb(145,155,156);
				style.BorderWidth = new Unit(1);
				style.BorderStyle = BorderStyle.Solid;

				return style;
			}
		}

		
		public override string FrameCaption
		{
			get
			{
				ExpandableStatusControl component = (ExpandableStatusControl)base.Component;
				// Null and empty header text both fall back to the base caption.
				if(component.HeaderText!=null && component.HeaderText!="")
					return component.HeaderText;

				return base.FrameCaption;
			}
		}
	}
}
