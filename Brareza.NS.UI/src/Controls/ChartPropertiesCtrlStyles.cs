using System;

namespace Brareza.NS.UI.Controls
{
    /// <summary>
    /// Plot Chart button styles
    /// </summary>
    [Obsolete("This class will be made internal to the platform.")]
    public enum ChartPropertiesCtrlStyles
    {
        PushButton = 0,
        ImageButton = 1,
        /// <summary>
        /// No member has value 2; NoButton is explicitly 3.
        /// </summary>
        NoButton = 3
    }
}
