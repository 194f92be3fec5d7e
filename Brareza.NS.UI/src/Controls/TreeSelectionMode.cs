using System;

namespace Brareza.NS.UI.Controls
{
    /// <summary>
    /// Indicates the selection mode for a Browse Tree.
    /// </summary>
    [Obsolete("This class will be removed or made internal to the platform.")]
    public enum TreeSelectionMode
    {
        /// <summary>
        /// First member, so an unset mode selects the item and its contents.
        /// </summary>
        SelectItemAndContents,
        SelectedItemOnly
    }
}
