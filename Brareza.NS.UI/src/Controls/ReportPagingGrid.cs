/*
 * A ReportGrid that turns on paging and sorting during init, after creating child controls, and
 * exposes IPagingGrid's DataBinding event by forwarding subscriptions to the control's own
 * DataBinding event.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Web.UI;

namespace Brareza.NS.UI.Controls
{
	[
	Guid( "121f2a66-9898-48f1-a671-540521a7d163" )
	,ToolboxData("<{0}:ReportPagingGrid runat=server></{0}:ReportPagingGrid>")
	,DefaultProperty("Text")
	]
	public class ReportPagingGrid : ReportGrid, IPagingGrid
	{
		public ReportPagingGrid()
		{
		}

		protected override void OnInit(EventArgs e)
		{
			this.EnsureChildControls();
			AllowPaging = true;
			AllowSorting = true;
			base.OnInit(e);
		}

		event EventHandler IPagingGrid.DataBinding
		{
			add
			{
				this.DataBinding += value;
			}
			remove
			{
				this.DataBinding -= value;
			}
		}
	}
}
