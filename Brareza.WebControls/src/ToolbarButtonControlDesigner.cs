/*
 * Renders a toolbar button in the designer. When the button has no text, the control's ID is lent
 * to Text so the button shows something, and Text is cleared again after rendering. A rendering
 * failure is turned into the designer's error HTML.
 */
using System;
using System.Resources;
using System.Web;
using System.Web.UI;
using System.Web.UI.Design;
using System.Web.SessionState;
using System.ComponentModel.Design;

/*! \addtogroup ToolbarControl
 *  \{
 */

namespace Brareza.WebControls
{
    class ToolbarButtonControlDesigner : ControlDesigner
    {
        public ToolbarButtonControlDesigner()
        {
        }

        #region Make Design View WYSIWYG

        public override string GetDesignTimeHtml(DesignerRegionCollection regions)
        {
            string designTimeHtml = string.Empty;

            ToolbarButtonControl b = (ToolbarButtonControl)Component;

            bool changed = false;

            try 
            {
                if (b.Text == null || b.Text == string.Empty)
                {
                    b.Text = b.ID;
                    changed = true;
                }

                designTimeHtml = base.GetDesignTimeHtml();
            }
            catch (Exception ex)
            {
                designTimeHtml = GetErrorDesignTimeHtml(ex);
            }
            finally
            {
                // This runs in finally, so the borrowed ID never stays in Text, even when
                // rendering throws; a Text that was null comes back as an empty string, not null.
                if (changed)
                {
                    b.Text = string.Empty;
                }
            }

            return designTimeHtml;
        }
        #endregion
    }
}

/*! \} */
