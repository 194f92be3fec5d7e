/*
 * Renders the separator between two tabs as three spans, wrapping child controls 0, 1 and 2 in
 * that order. Which span is visible depends on how the tab strip's SelectedTabIndex compares with
 * LeftTabIndex and RightTabIndex. Both client modes render the same markup.
 */
using System;
using System.Security.Permissions;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

using Brareza.NS.Configuration;
using Brareza.NS.Logging;
using Brareza.NS.UI.Controls;

namespace Brareza.NS.UI.Controls
{
	[
		Obsolete("This class will be removed or made internal to the platform.")
	]

	[
		ControlBuilder(typeof(TemplateControlBuilder))
	]
	public class SeparatorContainer : BaseContainer
	{
		private int leftTabIndex;
		private int rightTabIndex;

		/// <summary>
		/// The tab strip passed in is given to the base class; the rendering below reads its
		/// SelectedTabIndex.
		/// </summary>
		internal SeparatorContainer(TabStripCtrl tabStripCtrl) : base(tabStripCtrl)
		{}
		
		public int LeftTabIndex
		{
			get { return leftTabIndex; }
			set { leftTabIndex = value; }
		}
		
		public int RightTabIndex
		{
			get { return rightTabIndex; }
			set { rightTabIndex = value; }
		}

		protected override void RenderDumbClient(HtmlTextWriter writer)
		{
			this.RenderSmartClient(writer);
		}
		
		protected override void RenderSmartClient(HtmlTextWriter writer)
		{
			// The container must hold at least three child controls, or indexing Controls fails.
			writer.WriteBeginTag("span");
			writer.WriteAttribute("id", this.UniqueID + "_unselected");
			writer.Write(" style");
			writer.Write("=\"");
			// Example: with Left=1 and Right=2, the unselected span shows only when the selected
			// tab is neither 1 nor 2, say 0 or 3.
			writer.WriteStyleAttribute("display", (TabStrip.SelectedTabIndex != LeftTabIndex && TabStrip.SelectedTabIndex != RightTabIndex)? "inline" : "none");
			writer.Write('"');
			writer.Write('>');
			this.Controls[0].RenderControl(writer);
			writer.WriteEndTag("span");

			writer.WriteBeginTag("span");
			writer.WriteAttribute("id", this.UniqueID + "_leftselected");
			writer.Write(" style");
			writer.Write("=\"");
			// If LeftTabIndex equals RightTabIndex and that tab is selected, both the left and
			// right spans are shown.
			writer.WriteStyleAttribute("display", (TabStrip.SelectedTabIndex == LeftTabIndex) ? "inline" : "none");
			writer.Write('"');
			writer.Write('>');
			this.Controls[1].RenderControl(writer);
			writer.WriteEndTag("span");

			writer.WriteBeginTag("span");
			writer.WriteAttribute("id", this.UniqueID + "_rightselected");
			writer.Write(" style");
			writer.Write("=\"");
			writer.WriteStyleAttribute("display", (TabStrip.SelectedTabIndex == RightTabIndex) ? "inline" : "none");
			writer.Write('"');
			writer.Write('>');
			this.Controls[2].RenderControl(writer);
			writer.WriteEndTag("span");
		}
	}
}
