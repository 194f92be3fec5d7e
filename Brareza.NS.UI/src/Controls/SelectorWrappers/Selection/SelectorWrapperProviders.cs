/*
 * Holds the guid and display name pair that selection providers return for each selected entity.
 * It also defines two design-time designers that draw the throttle and blockout container controls
 * as a framed area. Both designers take the base frame style and set a gray fill with a lighter
 * one-pixel solid border, and each supplies its own caption telling the page author which windows
 * to place inside.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.Design;
using System.Drawing;
using System.Web.UI.WebControls;

using Brareza.NS.UI.Controls.SelectorWrappers.Selection;

namespace Brareza.NS.UI.Controls.SelectorWrappers.Selection
{
	#region SelectorWrapperSelectedItem
	public class SelectorWrapperSelectedItem
	{
		/// <summary>
		/// The field defaults mean the parameterless constructor gives an empty guid and an empty
		/// name rather than null.
		/// </summary>
		public Guid Guid = Guid.Empty;
		public string Name = string.Empty;

		public SelectorWrapperSelectedItem()
		{
		}

		public SelectorWrapperSelectedItem(Guid guid, string name)
		{
			Guid = guid;
			Name = name;
		}
	}
	#endregion
}

namespace Brareza.NS.UI.Controls
{
	internal class DownloadThrottleControlDesigner : ContainerControlDesigner
	{
		public override Style FrameStyle
		{
			get
			{
				Style style = base.FrameStyle;
				style.BackColor = Color.FromArgb(193, 193, 193);
				style.BorderColor = Color.FromArgb(222, 222, 222);
				style.BorderWidth = Unit.Pixel(1);
				style.BorderStyle = System.Web.UI.WebControls.BorderStyle.Solid;

				return style;
			}
		}

		public override string FrameCaption
		{
			get
			{
				return "Download Throttle Selector (Add download throttle windows inside this control)";
			}
		}
	}

	internal class DownloadBlockoutControlDesigner : ContainerControlDesigner
	{
		public override Style FrameStyle
		{
			get
			{
				Style style = base.FrameStyle;
				style.BackColor = Color.FromArgb(193, 193, 193);
				style.BorderColor = Color.FromArgb(222, 222, 222);
				style.BorderWidth = Unit.Pixel(1);
				style.BorderStyle = System.Web.UI.WebControls.BorderStyle.Solid;

				return style;
			}
		}

		public override string FrameCaption
		{
			get
			{
				return "Download Blockout Selector (Add download Blockout windows inside this control)";
			}
		}
	}
}
