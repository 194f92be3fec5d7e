using System;

namespace Brareza.SoftwareManagement.SDK
{
    [Flags]
    public enum SetProductFilterFlags
    {
        None = 0,
        Force = 1
    }
}
