/*
 * Creates three throttled log settings for the event router and keeps them current. The static
 * constructor builds them, creates a single instance, reloads them once and registers that
 * instance with HouseKeepingList, which can then call DoHouseKeeping to reload them again.
 */
using Brareza.Common.Threading;
using Brareza.NS.Configuration;
using System.Runtime.CompilerServices;

namespace Brareza.NS {
    /// <summary>
    /// Settings related to EventRouter that require periodic reloads.
    /// </summary>
    class EventRouterSettings : IHouseKeepingCapable {

        static readonly EventRouterSettings Instance;
        public static readonly ThrottledLogSettings Busy, Flush, Cert;

        #region Settings

        /// <summary>
        /// Converts the configured kilobyte limit to bytes, so 512 KB gives 524288; the setter
        /// discards any assigned value.
        /// </summary>
        public static long MaxQueueSizeBytes { [MethodImpl(MethodImplOptions.AggressiveInlining), System.Runtime.TargetedPatchingOptOut("Performance critical")] get { return 1024 * Core.MaxFileQSizeKb; } set { } }

        #endregion

        /// <summary>
        /// The settings objects are created before the instance, so DoHouseKeeping finds them set,
        /// and the first reload runs before registration.
        /// </summary>
        static EventRouterSettings() {
            Busy = new ThrottledLogSettings("EventRouterBusyLog", 0, Logging.EventLog.SEVERITY_WARNING, 5);
            Flush = new ThrottledLogSettings("EventRouterFlushLog", Logging.EventLog.SEVERITY_WARNING, 0, 0);
            Cert = new ThrottledLogSettings("EventRouterCertLog", Logging.EventLog.SEVERITY_WARNING, 0, 0);

            Instance = new EventRouterSettings();
            Instance.DoHouseKeeping();
            HouseKeepingList.Register(Instance);
        }

        long rr;

        public long LastHouseKeepingTime {
            [System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.AggressiveInlining), System.Runtime.TargetedPatchingOptOut("Performance critical")]
            get { return rr; }
            set { rr = value; }
        }

        public void DoHouseKeeping() {
            Busy.UpdateSettings();
            Flush.UpdateSettings();
            Cert.UpdateSettings();
        }

        /// <summary>
        /// Always true, so readiness never holds back a reload.
        /// </summary>
        public bool ReadyForHouseKeeping {
            [System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.AggressiveInlining), System.Runtime.TargetedPatchingOptOut("Performance critical")]
            get { return true; }
        }

    }

}
