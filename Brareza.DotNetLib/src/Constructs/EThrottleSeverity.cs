/*
 * Flag set of log severities, each plain severity paired with a throttled counterpart, so several
 * can be combined in one mask.
 */
using System;

namespace Brareza.DotNetLib.Constructs
{
    [Flags]
    internal enum EThrottleSeverity
    {
        None = 0,
        Error = 0x01,
        Warning = 0x2,
        Info = 0x4,
        Verbose = 0x8,
        Profile = 0x10,
        /// <summary>
        /// Throttled flags sit 16 bits above their plain counterparts: Error 0x01 becomes
        /// ThrottledError 0x10000, and Profile 0x10 becomes ThrottledProfile 0x100000.
        /// </summary>
        ThrottledError = 0x10000,
        ThrottledWarning = 0x20000,
        ThrottledInfo = 0x40000,
        ThrottledVerbose = 0x80000,
        ThrottledProfile = 0x100000,
        /// <summary>
        /// Trace, Severity03 and Minute reuse existing values, so at run time they can't be told
        /// apart from Verbose, ThrottledWarning and ThrottledError.
        /// </summary>
        Trace = Verbose,
        Severity03 = ThrottledWarning,
        Minute = ThrottledError,
        /// <summary>Logs the throttled severity on every call, without the interval.</summary>
        LogAlways = 0x40000000
    }
}
