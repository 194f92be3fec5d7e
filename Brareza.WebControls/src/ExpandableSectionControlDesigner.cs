/*
 * Gives the expandable section control its frame in the designer. The base frame style gets a
 * fixed background and a one-pixel solid border. The frame caption shows the control's HeaderText,
 * or the base caption when that text is null or empty.
 */
using System.Resources;
using System.Web;
using System.Web.UI;
using System.Web.UI.Design;
using System.Web.SessionState;
using System.ComponentModel.Design;
using System.Web.UI.WebControls;
using System.Drawing;

/*! \addtogroup ExpandableSectionControl
 *  \{
 */

namespace Brareza.WebControls
{
    class ExpandableSectionControlDesigner : ContainerControlDesigner
    {
        public override Style FrameStyle
        {
            get
            {
                Style style = base.FrameStyle;

                style.BackColor = Color.FromArgb(191, 210, 236);
                style.BorderColor = Color.FromArgb(145, 155, 156);
                style.BorderWidth = Unit.Pixel(1);
                style.BorderStyle = BorderStyle.Solid;

                return style;
            }
        }


        public override string FrameCaption
        {
            get
            {
                string caption;

                ExpandableSectionControl c = (ExpandableSectionControl)Component;

                // An empty HeaderText counts as unset, so a section with HeaderText "" still shows
                // the default caption instead of a blank title.
                if (c.HeaderText != null && c.HeaderText != "")
                {
                    caption = c.HeaderText;
                }
                else
                {
                    caption = base.FrameCaption;
                }

                return caption;
            }
        }
    }
}

/*! \} */
