using System;

namespace Brareza.NS.UI.Controls
{
    /// <summary>
    /// Delegate for when a Selection is changed in the Result Control.
    /// </summary>
    public delegate void SelectionChangeEventHandler(object sender, EventArgs e);
}
