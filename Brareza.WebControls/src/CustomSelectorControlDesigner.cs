/*
 * Design-time view for a base selector control. It never draws the control itself and only shows a
 * fixed notice naming the derived controls to use instead. GetDesignTimeHtml falls back to the
 * base class's error box if building the notice throws, and to the empty box if the result has no
 * text.
 */
using System;
using System.ComponentModel.Design;
using System.Web.UI;
using System.Web.UI.Design;
using System.Web;

namespace Brareza.WebControls
{
	internal class CustomSelectorControlDesigner : BrarezaDesignerBase
	{
        #region Public
        public override string GetDesignTimeHtml()
		{
            string designTimeHtml = "";

			try
			{
                // Generate Design html.
                designTimeHtml = GenerateControlDesignHTML();
			}
			catch (Exception exception)
			{
				designTimeHtml = this.GetErrorDesignTimeHtml(exception);
			}

            // This runs after the catch as well, so an error text that came back empty is also
            // replaced by the empty placeholder.
            if (designTimeHtml.Length == 0)
            {
                designTimeHtml = this.GetEmptyDesignTimeHtml();
            }

            return designTimeHtml;
		}
        #endregion

        #region Private
        private string GenerateControlDesignHTML()
        {
            string strHtml = "";

            // The notice is a constant, so the Length check in GetDesignTimeHtml never sees an
            // empty string from here.
            strHtml = "Note: Do not used this control. It's a base class. Use the following instead:<BR>ComputerSelectControl<BR>DataSelectorControl<BR>ResourceTargetBuilderControl<BR>SoftwareSelectorControl<BR>UserSelectorControl<BR>";

            return strHtml;
        }
        #endregion
	}
}
