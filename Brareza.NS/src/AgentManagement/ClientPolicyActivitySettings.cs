using System.Reflection.Emit;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Security;
using System.Security.Permissions;

using Brareza.NS.Configuration;
using Brareza.NS.Configuration.Constructs;
using Brareza.NS.Logging;
using Brareza.Diagnostics;

namespace Brareza.NS.AgentManagement
{
    /// <summary>
    /// Settings specific to client policy operations
    /// </summary>
    public static class ClientPolicyActivitySettings
    {
        /// <summary>
        /// Defaults to 0 when the setting is not configured.
        /// </summary>
        private static readonly IntConfigurationSetting Value = new IntConfigurationSetting("ClientPolicyVerboseLevel", 0);

        /// <summary>
        /// The configured client policy verbose level. Turned off (0) by ClientLogging off.
        /// </summary>
        public static int VerboseLevel
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining), TargetedPatchingOptOut("Performance critical")]
            get
            {
                // With client logging off the level reads as 0 whatever is configured.
                if (!Core.ClientLogging) return 0;

                return Value.Value;
            }
        }

        public static bool Low
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining), TargetedPatchingOptOut("Performance critical")]
            get
            {
                // Level is never negative once logging is off, so Low is true whenever profiling
                // is on, even at level 0.
                return EventLog.IsProfile && VerboseLevel >= 0;
            }
        }

        public static bool Medium
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining), TargetedPatchingOptOut("Performance critical")]
            get
            {
                // Levels run 0 to 3 and above: Medium needs 1, High 2, Ultra 3.
                return EventLog.IsProfile && VerboseLevel > 0;
            }
        }

        public static bool High
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining), TargetedPatchingOptOut("Performance critical")]
            get
            {
                return EventLog.IsProfile && VerboseLevel > 1;
            }
        }

        /// <summary>
        /// The highest verboselevel if logging activated. extensive information that may generate alot of data, i.e. script output, messages received.
        /// Usable for high load operations.
        /// </summary>
        public static bool Ultra
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining), TargetedPatchingOptOut("Performance critical")]
            get
            {
                return EventLog.IsProfile && VerboseLevel > 2;
            }
        }

        /// <summary>
        /// Extra debug information enabled or disabled.
        /// </summary>
        public static bool DebugProfile
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining), TargetedPatchingOptOut("Performance critical")]
            get
            {
                return EventLog.IsProfile && Debugging.Enabled;
            }
        }


        /// <summary>
        /// measures for timeout when getting policies, ms.
        /// </summary>
        public static int GetPoliciesMeasureTimeout
        {
            get
            {
                // Ultra returns -1 before the other checks are reached.
                if (Ultra)
                {
                    return -1;
                }

                // Level 2 gives 5 ms, level 1 gives 100 ms, and level 0 or profiling off gives 500
                // ms.
                if (!High)
                {
                    if (Medium)
                    {
                        return 100;
                    }

                    return 500;
                }

                return 5;
            }
        }
    }
}
