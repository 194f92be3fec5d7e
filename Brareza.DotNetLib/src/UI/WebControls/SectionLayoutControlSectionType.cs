/*
 * Names the top, middle and bottom sections; Top is zero because it is declared first.
 */
using System.Web.UI.WebControls;
using System.Web.UI;
using System.Drawing.Design;
using System.ComponentModel.Design;

namespace Brareza.DotNetLib.UI.WebControls
{
    public enum SectionLayoutControlSectionType
    {
        Top,
        Middle,
        Bottom
    }
}
