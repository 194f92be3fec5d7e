/*
 * Shows a LabelControl in the designer as a span carrying the control's ID, with its Text inserted
 * as the content. Exceptions are turned into the base error markup.
 */
namespace Brareza.WebControls.Secure
{
	using System;
	using System.ComponentModel;
	using System.Web.UI.Design;

    /// <summary>
    /// Class: LabelControlDesigner -- the designer for LabelControl
    /// </summary>
	internal class LabelControlDesigner : BrarezaDesignerBase
	{
		public override string GetDesignTimeHtml()
		{
            string s = "";

            try
			{
				s = GenerateControlDesignHTML();
			}
			catch( Exception e )
			{
				s = GetErrorDesignTimeHtml( e );
			}
			if ( s.Length == 0 )
			{
				s = GetEmptyDesignTimeHtml();
			}

			return s;
		}

		private string GenerateControlDesignHTML()
		{
			string s = "";

			LabelControl c = (LabelControl)this.Component;

			// Even with a null ID and Text this string is never empty, so the empty-markup
			// fallback is not reached from here.
			s = "<span id=\"" + c.ID + "\">" + c.Text + "</span>";
			return s;
		}
	}
}
