using System;

namespace Brareza.WebControls
{
	/// <summary>
	/// Design time view of the SectionHeadingControl: its heading text.
	/// </summary>
	internal class SectionHeadingControlDesigner : BrarezaDesignerBase
	{
		public override string GetDesignTimeHtml()
		{
			try
			{
				SectionHeadingControl c = (SectionHeadingControl)this.Component;
				return "<div class=\"SectionHeading\">" + c.Text + "</div>";
			}
			catch (Exception e)
			{
				return GetErrorDesignTimeHtml(e);
			}
		}
	}
}
