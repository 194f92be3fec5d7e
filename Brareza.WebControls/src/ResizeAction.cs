/*
 * Flags enum where each value is a distinct bit, so 3 means EnsureMinWidth plus MakeSameWidth.
 */
using System;

namespace Brareza.WebControls
{
    [Flags]
    public enum ResizeAction
    {
        EnsureMinWidth = 1,
        MakeSameWidth = 2,
        MakeOptimalWidth = 4
    }


}
