using System;

namespace Brareza.WebControls
{
    /// <summary>
    /// The event handler used for the various Duration events.
    /// </summary>
    public delegate void DurationSelectorEventHandler(DurationSelectorControl sender, EventArgs e);


}
