/*
 * Makes the page parser discard whitespace-only literal text between this builder's nested child
 * tags.
 */
using System.Web.UI;

namespace Brareza.NS.UI.Controls
{
   class WebControlsCompositeControlBuilder : ControlBuilder
    {
        public override bool AllowWhitespaceLiterals()
        {
 	        return false;
        }
    }
}
