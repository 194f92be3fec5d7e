/*
 * Makes the page parser treat a button child tag inside StatusButtonPanel, in any letter case, as
 * a PanelButton, and gives other tags their default type.
 */
using System;
using System.Collections;
using System.Security.Permissions;
using System.Web;
using System.Web.Util;
using System.Web.UI;
using System.Web.UI.Design;
using System.Web.UI.WebControls;

namespace Brareza.Common.UI.Controls
{
    public class StatusButtonPanelBuilder : ControlBuilder
    {
        public override Type GetChildControlType(string tagName, IDictionary attribs)
        {
            if (tagName.ToLower() == "button")
                return typeof(PanelButton);
            else
                return base.GetChildControlType(tagName, attribs);
        }
    }
}
