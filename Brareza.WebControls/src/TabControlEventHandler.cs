using System;

namespace Brareza.WebControls
{
    /// <summary>Used by the TabControl.PreRender event</summary>
    public delegate void TabControlEventHandler(TabControl sender, EventArgs e);


}
