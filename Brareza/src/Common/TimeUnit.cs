using System;

namespace Brareza.Common
{
    /// <summary>
    /// Units of a duration; single bits, so a set of allowed units combines them.
    /// </summary>
    [Flags]
    public enum TimeUnit
    {
        None = 0,
        Second = 0x01,
        Minute = 0x02,
        Hour = 0x04,
        Day = 0x08,
        Week = 0x10,
        Month = 0x20,
        Year = 0x40
    }
}
