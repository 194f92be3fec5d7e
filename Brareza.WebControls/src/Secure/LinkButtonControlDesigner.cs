namespace Brareza.WebControls.Secure
{
	using System;

    /// <summary>
    /// Class: LinkButtonControlDesigner -- the designer for LinkButtonControl
    /// </summary>
	internal class LinkButtonControlDesigner : BrarezaDesignerBase
	{
		public override string GetDesignTimeHtml()
		{
			try
			{
				LinkButtonControl c = (LinkButtonControl)this.Component;
				return "<a id=\"" + c.ID + "\" href=\"#\">" + c.Text + "</a>";
			}
			catch( Exception e )
			{
				return GetErrorDesignTimeHtml( e );
			}
		}
	}
}
