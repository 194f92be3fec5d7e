using System;

namespace Brareza.WebControls
{
    /// <summary>
    /// This defines the Type of the menu control copied from OpenWithScript
    /// </summary>
    public enum MenuControlType
    {
        /// <summary>
        /// How the menu is opened; the breadcrumb control uses OpenWithScript.
        /// </summary>
        RightClickElement,
        OpenWithScript,
        AlwaysOnPage,
        RightClickPage
    }


}
