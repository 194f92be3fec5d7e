using System;
using System.Runtime;
using System.Runtime.CompilerServices;
using Brareza.NS.Configuration.Constructs;

namespace Brareza.NS.Configuration
{
    public static partial class Core
    {
        /// <summary>
        /// Indicate what encryption algorithm an application should use to encrypt/decrypt SMTP password.
        /// </summary>
        /// <remarks>
        /// Always true: the .NET SMTP password encryption is used.
        /// </remarks>
        [Obsolete("Do not use - legacy format is no longer supported.")]
        public static bool SMTPPasswordCryptDOTNET
        {
            // The getter always returns true, whatever has been stored, so callers always take the
            // .NET password path.
            [TargetedPatchingOptOut("Performance critical")]
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return true; }
            // Writes are discarded on purpose, so assigning false has no effect and nothing
            // reaches Settings.
            set {  }
        }

        /// <summary>
        /// There is no attribute list on this property. The getter falls back to false, so the task
        /// managers run unless the stored value says to pause them.
        /// </summary>
        public static bool PauseNSTaskManagers
        {
            [TargetedPatchingOptOut("Performance critical")]
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return GetBoolSetting(m_PauseNSTaskManagers, false); }
            // The flag is stored as the integer 1 or 0 because the getter reads it with
            // GetBoolSetting. A bool written here would not match the integer form that reader
            // expects.
            set { Settings[m_PauseNSTaskManagers] = (value) ? 1 : 0; }
        }

        #region Schedule Manager
        /// <summary>
        /// Indicate if the agent is going to use http keepalive
        /// when making calls to the proxy.
        /// </summary>
        /// <remarks>
        /// Defaults to false
        /// </remarks>
        public static bool CustomWebProxyKeepAlive
        {
            [TargetedPatchingOptOut("Performance critical")]
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return GetBoolStringSetting(m_CustomWebProxyKeepAlive, false); }
            // A bool is stored here, matching the GetBoolStringSetting reader in the getter. If
            // you change one side, change the other, or the stored value and the value read back
            // will disagree.
            set { Settings[m_CustomWebProxyKeepAlive] = value; }
        }
        #endregion

        #region Inventory Forwarding
        public static int InvForwadingVerifyDaysThreshold
        {
            [TargetedPatchingOptOut("Performance critical")]
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return GetIntValue(m_InvForwadingVerifyDaysThreshold, 0, DEFAULT_INV_FWD_VERIFY_DAYS_THRESHOLD); }
            set { Settings[m_InvForwadingVerifyDaysThreshold] = value; }
        }
        #endregion

        #region Package Service Configuration Settings
        /// <summary>
        /// Enable share security for packages i.e. ACL packages before they are provided to the client
        /// </summary>
        public static bool NSPackageShareLockDown
        {
            [TargetedPatchingOptOut("Performance critical")]
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return GetBoolSetting(m_NSPackageShareLockDown, true); }
        }
        #endregion

        #region SecurityCache Configuration Settings

        /// <summary>
        /// Maximum number of items in the security cache
        /// </summary>
        public static int SecurityCacheSize
        {
            [TargetedPatchingOptOut("Performance critical")]
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return GetIntValue(m_SecurityCacheSize, 1, 100000); }
        } // public static int SecurityCacheSize { get; }

        /// <summary>
        /// Maximum number of items in the security membership cache
        /// </summary>
        /// <remarks>
        /// <para>
        ///    NOTE: this value should not be greater than SecurityCacheSize
        /// </para>
        /// </remarks>
        public static int SecurityMembershipCacheSize
        {
            [TargetedPatchingOptOut("Performance critical")]
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return GetIntValue(m_SecurityMembershipCacheSize, 1, DEFAULT_SECURITY_MEMBERSHIP_CACHE_SIZE); }
        }

        /// <summary>
        /// Maximum number of trustees/extended permission per trustee per item
        /// </summary>
        public static int SecurityCacheMaximumTrusteesPerItem
        {
            [TargetedPatchingOptOut("Performance critical")]
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return GetIntValue(m_SecurityCacheMaximumTrusteesPerItem, 1, DEFAULT_SECURITY_CACHE_MAX_TRUSTEES_PER_ITEM); }
        } // public static int SecurityCacheMaximumTrusteesPerItem { get; }

        /// <summary>
        /// The 'Utilization' an ItemPermissionSet or PermissionInfo resources has must reach to expire instead of trimmed
        /// </summary>
        public static int SecurityCacheMaxScavengerUtilization
        {
            [TargetedPatchingOptOut("Performance critical")]
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return GetIntValue(m_SecurityCacheMaxScavengerUtilization, 1, 100); }
        } // public static int SecurityCacheMaxScavengerUtilization { get; }

        /// <summary>
        /// The 'Utilization' an ItemPermissionSet or PermissionInfo resources must go at least below to expire
        /// </summary>
        public static int SecurityCacheMinScavengerUtilization
        {
            [TargetedPatchingOptOut("Performance critical")]
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return GetIntValue(m_SecurityCacheMinScavengerUtilization, 1, 80); }
        } // public static int SecurityCacheMinScavengerUtilization { get; }

        /// <summary>
        /// Maximum number of applicable security permission queries in the security cache
        /// </summary>
        public static int ApplicableSecurityPermissionsCacheSize
        {
            [TargetedPatchingOptOut("Performance critical")]
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return GetIntValue(m_ApplicableSecurityPermissionsCacheSize, 1, DEFAULT_APPLICABLE_SECURITY_PERMISSION_CACHE_SIZE); }
        } // public static int ApplicableSecurityPermissionsCacheSize { get; }

        ///<summary>
        ///Maximum number of security permissions in the SecurityPermissionInfoCache
        ///</summary>
        public static int SecurityPermissionInfoCacheSize
        {
            [TargetedPatchingOptOut("Performance critical")]
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return GetIntValue(m_SecurityPermissionInfoCacheSize, 1, DEFAULT_SECURITY_PERMISSION_INFO_CACHE_SIZE); }
        } // public static int SecurityPermissionInfoCacheSize { get; }
        #endregion SecurityCache Configuration Settings

        #region Message Queuing System Settings

        /// <summary>
        /// <para>
        ///   Threshold used to determine the message size that determines if the 
        ///   message goes to the fast queue.
        ///   Fast fail messages are always placed in the fast queue as a high priority message
        /// </para>
        /// </summary>
        public static int FastQueueThreshold
        {
            [TargetedPatchingOptOut("Performance critical")]
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return GetIntValue("FastQueueThreshold", 0, 0); }
            set { Settings["FastQueueThreshold"] = value; }
        }

        /// <summary>
        /// <para>
        ///   Threshold used to determine the message size that determines if the 
        ///   message goes to the slow queue.
        /// </para>
        /// <para>
        ///   If the message size is greater than this value and smaller than 
        ///   LargeQueueThreshold, the message goes to the slow queue.
        /// </para>
        /// </summary>
        public static int SlowQueueThreshold
        {
            // The three size thresholds are only meaningful in increasing order: fast, then slow,
            // then large. The setters accept any int and do not check that order against the other
            // two.
            [TargetedPatchingOptOut("Performance critical")]
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return GetIntValue("SlowQueueThreshold", 0, 1048576); }
            set { Settings["SlowQueueThreshold"] = value; }
        }

        /// <summary>
        /// <para>
        ///   Threshold used to determine the message size that determines if the 
        ///   message goes to the large queue.
        /// </para>
        /// <para>
        ///   If the message size is greater than this value, the message goes to 
        ///   the large queue.
        /// </para>
        /// </summary>
        public static int LargeQueueThreshold
        {
            [TargetedPatchingOptOut("Performance critical")]
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return GetIntValue("LargeQueueThreshold", 0, 20971520); }
            set { Settings["LargeQueueThreshold"] = value; }
        }

        #endregion Message Queuing System Settings

        #region MSM Settings

        /// <summary>
        /// Used to determine whether the client is allowed to receive messages.
        /// <para>
        /// If the value is 'true', the client will not be allowed to 
        /// receive any 'message' onchange events.  The client will still be able 
        /// to receive notifications indirectly as a result of the 'on change' 
        /// events, or any other type of event not related to messages.
        /// </para>
        /// <para>
        /// If the value is 'false', the client is allowed to receive all messages.
        /// </para>
        /// </summary>
        /// <remarks>
        /// <para>
        /// This setting can be configured on the Hierarchy or Computer(s).
        /// </para>
        /// </remarks>
        public static bool BlockClientMessages
        {
            [TargetedPatchingOptOut("Performance critical")]
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return _blockClientMessages.Value; }
            set { Settings[_blockClientMessages] = value; }
        }

        /// <summary>
        /// Value used to determine whether the client should flush events in its cache to 
        /// the server during the next synchronization.
        /// </summary>
        public static bool FlushAgentEvents
        {
            [TargetedPatchingOptOut("Performance critical")]
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return GetBoolStringSetting("FlushAgentEvents", false); }
            set { Settings["FlushAgentEvents"] = value; }
        }

        /// <summary>
        /// Value used to determine whether the client event queue is full.
        /// </summary>
        public static bool QueueFull
        {
            // The property name and the stored key differ ("EvtQueueFull"). Search by the key when
            // tracing where this flag is used.
            [TargetedPatchingOptOut("Performance critical")]
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return GetBoolStringSetting("EvtQueueFull", false); }
            set { Settings["EvtQueueFull"] = value; }
        }

        /// <summary>
        /// For Fast Queue: Set this Property to true when the queue is full => throw an event in the event queue.
        /// get this property to tell if you already throw an event in the event queue = > do not throw another one
        /// </summary>
        public static bool FastQueueFull
        {
            // This flag suppresses duplicate "queue full" events: it is set when the first event
            // is raised and checked before raising another. It must be cleared again, or later
            // full conditions go unreported. The key is "EvtQFastFull".
            [TargetedPatchingOptOut("Performance critical")]
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return GetBoolStringSetting("EvtQFastFull", false); }
            set { Settings["EvtQFastFull"] = value; }
        }

        /// <summary>
        /// For Slow Queue: Set this Property to true when the queue is full => throw an event in the event queue.
        /// get this property to tell if you already throw an event in the event queue = > do not throw another one
        /// </summary>
        public static bool SlowQueueFull
        {
            // This works the same way as the fast-queue flag, stored under "EvtQSlowFull". It is
            // not reset automatically, so whoever drains the queue must write false.
            [TargetedPatchingOptOut("Performance critical")]
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return GetBoolStringSetting("EvtQSlowFull", false); }
            set { Settings["EvtQSlowFull"] = value; }
        }

        /// <summary>
        /// For Large Queue: Set this Property to true when the queue is full => throw an event in the event queue.
        /// get this property to tell if you already throw an event in the event queue = > do not throw another one
        /// </summary>
        public static bool LargeQueueFull
        {
            // This works the same way as the fast-queue flag, stored under "EvtQLargeFull". It
            // must be reset after the queue drains, or no further full events are raised.
            [TargetedPatchingOptOut("Performance critical")]
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return GetBoolStringSetting("EvtQLargeFull", false); }
            set { Settings["EvtQLargeFull"] = value; }
        }

        /// <summary>
        /// For Priority Queue: Set this Property to true when the queue is full => throw an event in the event queue.
        /// get this property to tell if you already throw an event in the event queue = > do not throw another one
        /// </summary>
        public static bool PriorityQueueFull
        {
            // This works the same way as the fast-queue flag, stored under "EvtQPriorityFull". It
            // must be reset after the queue drains, or no further full events are raised.
            [TargetedPatchingOptOut("Performance critical")]
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return GetBoolStringSetting("EvtQPriorityFull", false); }
            set { Settings["EvtQPriorityFull"] = value; }
        }

        /// <summary>
        /// Agent uses the value of this configuration during start up to determine
        /// if the agent should load BrarezaNS encrypted on disk trial key
        /// </summary>
        public static string TrialInfo
        {
            [TargetedPatchingOptOut("Performance critical")]
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return Settings.GetString("Config", String.Empty); }
            // Any string is accepted, including null, and it is stored as given under "Config".
            set { Settings["Config"] = value; }
        }

        /// <summary>
        /// Size of agent message that will trigger a garbage collection
        /// </summary>
        public static int MinMsgSizeBeforeTriggeringGC
        {
            [TargetedPatchingOptOut("Performance critical")]
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return GetIntValue(m_MinMsgSizeBeforeTriggeringGC, 1, DEFAULT_SECURITY_MEMBERSHIP_CACHE_SIZE, 10); }
            set { Settings[m_MinMsgSizeBeforeTriggeringGC] = value; }
        }
        #endregion MSM Settings

        #region ThreadPool Configuration Settings

        #region Message Queueing System

        /// <summary>
        /// Thread pool size of the Priority Queue
        /// </summary>
        /// <remarks>
        /// <para>
        ///	This thread pool controls the number of concurrent priority queue messages being processed
        /// </para>
        /// </remarks>
        public static int MaxConcurrentPriorityMsgsThreadPoolSize
        {
            [TargetedPatchingOptOut("Performance critical")]
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return GetIntValue(m_MaxConcurrentPriorityMsgsThreadPoolSize, 1, 100, 10); }
            set { Settings[m_MaxConcurrentPriorityMsgsThreadPoolSize] = value; }
        }

        /// <summary>
        /// Thread pool size of the Fast Queue
        /// </summary>
        /// <remarks>
        /// <para>
        ///	This thread pool controls the number of concurrent fast queue messages being processed
        /// </para>
        /// </remarks>
        public static int MaxConcurrentFastMsgsThreadPoolSize
        {
            [TargetedPatchingOptOut("Performance critical")]
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return GetIntValue(m_MaxConcurrentFastMsgsThreadPoolSize, 1, 100, 10); }
            set { Settings[m_MaxConcurrentFastMsgsThreadPoolSize] = value; }
        }

        /// <summary>
        /// Thread pool size of the Slow Queue
        /// </summary>
        /// <remarks>
        /// <para>
        ///	This thread pool controls the number of concurrent Slow queue messages being processed
        /// </para>
        /// </remarks>
        public static int MaxConcurrentSlowMsgsThreadPoolSize
        {
            [TargetedPatchingOptOut("Performance critical")]
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return GetIntValue(m_MaxConcurrentSlowMsgsThreadPoolSize, 1, 100, 1); }
            set { Settings[m_MaxConcurrentSlowMsgsThreadPoolSize] = value; }
        }

        /// <summary>
        /// Thread pool size of the Large Queue
        /// </summary>
        /// <remarks>
        /// <para>
        ///	This thread pool controls the number of concurrent Large queue messages being processed
        /// </para>
        /// </remarks>
        public static int MaxConcurrentLargeMsgsThreadPoolSize
        {
            [TargetedPatchingOptOut("Performance critical")]
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return GetIntValue(m_MaxConcurrentLargeMsgsThreadPoolSize, 1, 100, 1); }
            set { Settings[m_MaxConcurrentLargeMsgsThreadPoolSize] = value; }
        }
        #endregion Message Queueing System

        /// <summary>
		/// Thread pool size of the Default Queue
        /// </summary>
        /// <remarks>
        /// <para>
        ///	This thread pool controls the number of concurrent default queue messages being processed
        /// </para>
        /// </remarks>
        public static int MaxConcurrentDefaultMsgsThreadPoolSize
        {
            [TargetedPatchingOptOut("Performance critical")]
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return GetIntValue(m_MaxConcurrentDefaultMsgsThreadPoolSize, 1, 100, 10); }
            set { Settings[m_MaxConcurrentDefaultMsgsThreadPoolSize] = value; }
        }

        /// <summary>
        /// Maximum concurrent priority queue messages to be handled by a single CPU
        /// </summary>
        /// <remarks>
        /// This setting is no longer used.  The thread pool is no longer scaled based on # of logical processors.
        /// </remarks>
        [Obsolete("This setting is not used anymore and will be removed")]
        public static int MaxConcurrentPriorityMsgsThreadPoolSizePerCPU
        {
            [TargetedPatchingOptOut("Performance critical")]
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return GetIntValue(m_MaxConcurrentPriorityMsgsThreadPoolSizePerCPU, 1, 100, 10); }
            set { Settings[m_MaxConcurrentPriorityMsgsThreadPoolSizePerCPU] = value; }
        }// public static int MaxConcurrentPriorityMsgsThreadPoolSizePerCPU { get; }

        /// <summary>
        /// Maximum concurrent fast queue messages to be handled by a single CPU
        /// </summary>
        /// <remarks>
        /// This setting is no longer used.  The thread pool is no longer scaled based on # of logical processors.
        /// </remarks>
        [Obsolete("This setting is not used anymore and will be removed")]
        public static int MaxConcurrentFastMsgsThreadPoolSizePerCPU
        {
            [TargetedPatchingOptOut("Performance critical")]
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return GetIntValue(m_MaxConcurrentFastMsgsThreadPoolSizePerCPU, 1, 100, 10); }
            set { Settings[m_MaxConcurrentFastMsgsThreadPoolSizePerCPU] = value; }
        }// public static int MaxConcurrentFastMsgsThreadPoolSizePerCPU { get; }

        /// <summary>
        /// Maximum concurrent slow queue messages to be handled by a single CPU
        /// </summary>
        /// <remarks>
        /// This setting is no longer used.  The thread pool is no longer scaled based on # of logical processors.
        /// </remarks>
        [Obsolete("This setting is not used anymore and will be removed")]
        public static int MaxConcurrentSlowMsgsThreadPoolSizePerCPU
        {
            [TargetedPatchingOptOut("Performance critical")]
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return GetIntValue(m_MaxConcurrentSlowMsgsThreadPoolSizePerCPU, 1, 100, 10); }
            set { Settings[m_MaxConcurrentSlowMsgsThreadPoolSizePerCPU] = value; }
        } // public static int MaxConcurrentSlowMsgsThreadPoolSizePerCPU { get; }

        /// <summary>
        /// Minimum number of delegate threads to satisfy Configuration managers request
        /// </summary>
        public static int MinConcurrentConfigThreadPoolSize
        {
            [TargetedPatchingOptOut("Performance critical")]
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return GetIntValue(m_MinConcurrentConfigThreadPoolSize, 1, 10, 1); }
            set { Settings[m_MinConcurrentConfigThreadPoolSize] = value; }
        } // public static int MinConcurrentConfigThreadPoolSize { get; }

        /// <summary>
        /// Maximum number of delegate threads to satisfy Configuration managers request per CPU
        /// </summary>
        public static int MaxConcurrentConfigThreadPoolSizePerCPU
        {
            [TargetedPatchingOptOut("Performance critical")]
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return GetIntValue(m_MaxConcurrentConfigThreadPoolSizePerCPU, 1, 100, 10); }
        } // public static int MaxConcurrentConfigThreadPoolSizePerCPU { get; }

        /// <summary>
        /// Minimum number of delegate threads to satisfy Configuration managers request per CPU
        /// </summary>
        public static int MinConcurrentConfigThreadPoolSizePerCPU
        {
            [TargetedPatchingOptOut("Performance critical")]
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return GetIntValue(m_MinConcurrentConfigThreadPoolSizePerCPU, 1, 10, 1); }
        } // public static int MinConcurrentConfigThreadPoolSizePerCPU { get; }

        #region Package Service

        /// <summary>
        /// Amount of Concurrent Package information requests
        /// </summary>
        public static int MaxConcurrentPackageInfoRequests
        {
            [TargetedPatchingOptOut("Performance critical")]
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return GetIntValue(m_MaxConcurrentPackageInfoRequests, UnitTestMode ? 0 : 1, 100, 10); }
            set { Settings[m_MaxConcurrentPackageInfoRequests] = value; }
        }

        /// <summary>
        /// Amount of Concurrent Package Server informtion requests
        /// </summary>
        public static int MaxConcurrentPackageServerInfoRequests
        {
            [TargetedPatchingOptOut("Performance critical")]
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return GetIntValue(_maxConcurrentPackageServerInfoRequests, UnitTestMode ? 0 : 1, 100); }
            // The setter writes through m_MaxConcurrentPackageServerInfoRequests, while the getter
            // reads through _maxConcurrentPackageServerInfoRequests.
            set { Settings[m_MaxConcurrentPackageServerInfoRequests] = value; }
        }

        /// <summary>
        /// The number of concurrent threads in the thread pool used to take an inventory snapshot of ACL packages
        /// </summary>
        [Obsolete("This setting will not be used in 7.7")]
        public static int MaxConcurrentPackageSnapshotThreadPoolSize
        {
            [TargetedPatchingOptOut("Performance critical")]
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return GetIntValue(m_MaxConcurrentPackageSnapshotThreadPoolSize, 1, 100, 10); }
            set { Settings[m_MaxConcurrentPackageSnapshotThreadPoolSize] = value; }
        }

        /// <summary>
        /// The minimum of concurrent threads in the thread pool used to take an inventory snapshot of ACL packages
        /// </summary>
        [Obsolete("This setting will not be used in 7.7")]
        public static int MinConcurrentPackageSnapshotThreadPoolSize
        {
            [TargetedPatchingOptOut("Performance critical")]
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return GetIntValue(m_MinConcurrentPackageSnapshotThreadPoolSize, 1, 10, 1); }
            set { Settings[m_MinConcurrentPackageSnapshotThreadPoolSize] = value; }
        }

        /// <summary>
        /// The maximum number of concurrent Package Snapshot threads per CPU
        /// </summary>
        [Obsolete("This setting will not be used in 7.7")]
        public static int MaxConcurrentPackageSnapshotThreadPoolSizePerCPU
        {
            [TargetedPatchingOptOut("Performance critical")]
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return GetIntValue(m_MaxConcurrentPackageSnapshotThreadPoolSizePerCPU, 1, 100, 10); }
            set { Settings[m_MaxConcurrentPackageSnapshotThreadPoolSizePerCPU] = value; }
        }

        /// <summary>
        /// The minimum number of concurrent Package Snapshot threads per CPU
        /// </summary>
        [Obsolete("This setting will not be used in 7.7")]
        public static int MinConcurrentPackageSnapshotThreadPoolSizePerCPU
        {
            [TargetedPatchingOptOut("Performance critical")]
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return GetIntValue(m_MinConcurrentPackageSnapshotThreadPoolSizePerCPU, 1, 10, 1); }
            set { Settings[m_MinConcurrentPackageSnapshotThreadPoolSizePerCPU] = value; }
        }
        #endregion Package Service

        #region Site Server Service

        /// <summary>
        /// The maximum number of concurrent Site Server Info requests
        /// </summary>
        public static int MaxConcurrentSiteServerInfoRequests
        {
            [TargetedPatchingOptOut("Performance critical")]
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return GetIntValue(m_MaxConcurrentSiteServerInfoRequests, UnitTestMode ? 0 : 1, 100, 10); }
            set { Settings[m_MaxConcurrentSiteServerInfoRequests] = value; }
        }

        /// <summary>
        /// The minimum number of concurrent threads in the thread pool to get SiteServerInfo info
        /// </summary>
        [Obsolete("This setting will not be used in 7.7")]
        public static int MinConcurrentSiteServerInfoThreadPoolSize
        {
            [TargetedPatchingOptOut("Performance critical")]
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return GetIntValue(m_MinConcurrentSiteServerInfoThreadPoolSize, 1, 10, 1); }
            set { Settings[m_MinConcurrentSiteServerInfoThreadPoolSize] = value; }
        }

        /// <summary>
        /// The maximum number of concurrent Site thread pool size per CPU to get SiteServerInfo info
        /// </summary>
        [Obsolete("This setting will not be used in 7.7")]
        public static int MaxConcurrentSiteServerInfoThreadPoolSizePerCPU
        {
            [TargetedPatchingOptOut("Performance critical")]
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return GetIntValue(m_MaxConcurrentSiteServerInfoThreadPoolSizePerCPU, 1, 100, 10); }
            set { Settings[m_MaxConcurrentSiteServerInfoThreadPoolSizePerCPU] = value; }
        }

        /// <summary>
        /// The minimum number of concurrent Site thread pool size per CPU to get SiteServerInfo info
        /// </summary>
        [Obsolete("This setting will not be used in 7.7")]
        public static int MinConcurrentSiteServerInfoThreadPoolSizePerCPU
        {
            [TargetedPatchingOptOut("Performance critical")]
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return GetIntValue(m_MinConcurrentSiteServerInfoThreadPoolSizePerCPU, 1, 10, 1); }
            set { Settings[m_MinConcurrentSiteServerInfoThreadPoolSizePerCPU] = value; }
        }
        #endregion Site Server Service

        #region ExternalDistributionMetadata

        /// <summary>
        /// The maximum number of concurrent threads in the thread pool that creates external package Metadata.
        /// </summary>
        public static int MaxConcurrentCreateExternalPackageRequests
        {
            [TargetedPatchingOptOut("Performance critical")]
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return GetIntValue(m_MaxConcurrentCreateExternalPackageRequests, UnitTestMode ? 0 : 1, 100, 10); }
            set { Settings[m_MaxConcurrentCreateExternalPackageRequests] = value; }
        }

        /// <summary>
        /// The minimum number of concurrent threads in the thread pool that creates external package Metadata.
        /// </summary>
        [Obsolete("This setting will not be used in 7.7")]
        public static int MinConcurrentCreateExternalPackageThreadPoolSize // OBSOLETE
        {
            [TargetedPatchingOptOut("Performance critical")]
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return GetIntValue(m_MinConcurrentCreateExternalPackageThreadPoolSize, 1, 10, 1); }
            set { Settings[m_MinConcurrentCreateExternalPackageThreadPoolSize] = value; }
        }

        /// <summary>
        /// The maximum number of concurrent threads in the thread pool that 
        /// creates external package Metadata.
        /// </summary>
        [Obsolete("This setting will not be used in 7.7")]
        public static int MaxConcurrentCreateExternalPackageThreadPoolSizePerCPU // OBSOLETE
        {
            [TargetedPatchingOptOut("Performance critical")]
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return GetIntValue(m_MaxConcurrentCreateExternalPackageThreadPoolSizePerCPU, 1, 100, 10); }
            set { Settings[m_MaxConcurrentCreateExternalPackageThreadPoolSizePerCPU] = value; }
        }

        /// <summary>
        /// The minimum number of concurrent threads in the thread pool that 
        /// creates external package Metadata.
        /// </summary>
        [Obsolete("This setting will not be used in 7.7")]
        public static int MinConcurrentCreateExternalPackageThreadPoolSizePerCPU // OBSOLETE
        {
            [TargetedPatchingOptOut("Performance critical")]
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return GetIntValue(m_MinConcurrentCreateExternalPackageThreadPoolSizePerCPU, 1, 10, 1); }
            set { Settings[m_MinConcurrentCreateExternalPackageThreadPoolSizePerCPU] = value; }
        }

        #endregion ExternalDistributionMetadata

        /// <summary>
        /// Maximum number of concurrent handlers for the MessageQueueService
        /// </summary>
        public static int MaxConcurrentMessageQueueThreadPoolSize
        {
            [TargetedPatchingOptOut("Performance critical")]
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return GetIntValue(m_MaxConcurrentMessageQueueThreadPoolSize, 1, 100, 10); }
            set { Settings[m_MaxConcurrentMessageQueueThreadPoolSize] = value; }
        }

        /// <summary>
        /// Minimum number of concurrent threads for the MessageQueueService
        /// </summary>
        public static int MinConcurrentMessageQueueThreadPoolSize
        {
            [TargetedPatchingOptOut("Performance critical")]
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return GetIntValue(m_MinConcurrentMessageQueueThreadPoolSize, 1, 10, 1); }
            set { Settings[m_MinConcurrentMessageQueueThreadPoolSize] = value; }
        }

        /// <summary>
        /// Maximum number of concurrent handlers for the MessageQueueService per CPU
        /// </summary>
        public static int MaxConcurrentMessageQueueThreadPoolSizePerCPU
        {
            [TargetedPatchingOptOut("Performance critical")]
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return GetIntValue(m_MaxConcurrentMessageQueueThreadPoolSizePerCPU, 1, 100, 10); }
            set { Settings[m_MaxConcurrentMessageQueueThreadPoolSizePerCPU] = value; }
        }

        /// <summary>
        /// Minimum number of concurrent handlers for the MessageQueueService per CPU
        /// </summary>
        public static int MinConcurrentMessageQueueThreadPoolSizePerCPU
        {
            [TargetedPatchingOptOut("Performance critical")]
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return GetIntValue(m_MinConcurrentMessageQueueThreadPoolSizePerCPU, 1, 10, 1); }
            set { Settings[m_MinConcurrentMessageQueueThreadPoolSizePerCPU] = value; }
        }

        #region Package Item
        /// <summary>
        /// Maximum number of concurrent requests to retrieve package item information
        /// </summary>
        public static int MaxConcurrentPackageItemThreadPoolSize
        {
            [TargetedPatchingOptOut("Performance critical")]
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return GetIntValue(m_MaxConcurrentPackageItemThreadPoolSize, 1, 100, 1); }
            set { Settings[m_MaxConcurrentPackageItemThreadPoolSize] = value; }
        }

        /// <summary>
        /// Minimum number of concurrent requests to retrieve package item information
        /// </summary>
        public static int MinConcurrentPackageItemThreadPoolSize
        {
            [TargetedPatchingOptOut("Performance critical")]
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return GetIntValue(m_MinConcurrentPackageItemThreadPoolSize, 1, 10, 1); }
            set { Settings[m_MinConcurrentPackageItemThreadPoolSize] = value; }
        }

        /// <summary>
        /// Maximum number of concurrent requests to retrieve package item information per CPU
        /// </summary>
        public static int MaxConcurrentPackageItemThreadPoolSizePerCPU
        {
            [TargetedPatchingOptOut("Performance critical")]
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return GetIntValue(m_MaxConcurrentPackageItemThreadPoolSizePerCPU, 1, 100, 1); }
            set { Settings[m_MaxConcurrentPackageItemThreadPoolSizePerCPU] = value; }
        }

        /// <summary>
        /// Minimum number of concurrent requests to retrieve package item information per CPU
        /// </summary>
        public static int MinConcurrentPackageItemThreadPoolSizePerCPU
        {
            [TargetedPatchingOptOut("Performance critical")]
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return GetIntValue(m_MinConcurrentPackageItemThreadPoolSizePerCPU, 1, 10, 1); }
            set { Settings[m_MinConcurrentPackageItemThreadPoolSizePerCPU] = value; }
        }
        #endregion Package Item
        #endregion ThreadPool Configuration Settings

        #region ClientPolicy

        /// <summary>
        /// Number of seconds before the NSClient policies are reloaded.
        /// </summary>
        public static int ClientPolicyCacheTimeoutSecs
        {
            [TargetedPatchingOptOut("Performance critical")]
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return GetIntValue(m_ClientPolicyCacheTimeoutSecs, 0, 43200, 3600); }
            set { Settings[m_ClientPolicyCacheTimeoutSecs] = value; }
        }

        #endregion ClientPolicy

        #region Agent Configuration

        /// <summary>
        /// Last applied agent install settings hash to keep property installs in sync
        /// </summary>
        public static string LastAppliedAgentInstallSettingsHash
        {
            [TargetedPatchingOptOut("Performance critical")]
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return Settings.GetString(m_LastAppliedAgentInstallSettingsHash, String.Empty); }
            set { Settings[m_LastAppliedAgentInstallSettingsHash] = value; }
        }

        /// <summary>
        /// Whether the legacy agent communication mode alert is shown
        /// </summary>
        public static bool ShowLegacyAgentCommunicationModeAlert
        {
            [TargetedPatchingOptOut("Performance critical")]
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return GetBoolStringSetting(m_ShowLegacyAgentCommunicationModeAlert, true); }
            set { Settings[m_ShowLegacyAgentCommunicationModeAlert] = value; }
        }
        #endregion Agent Configuration

        /// <summary>
        /// Is agent public key encryption enabled
        /// </summary>
        public static int AgentPublicKeyEncryption
        {
            [TargetedPatchingOptOut("Performance critical")]
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return GetIntValue(m_AgentPublicKeyEncryption, 0, 1, 0); }
            set { Settings[m_AgentPublicKeyEncryption] = value; }
        }

        /// <summary>
        /// What's the max cache size
        /// </summary>
        public static int AgentPublicKeyCacheMaxSize
        {
            [TargetedPatchingOptOut("Performance critical")]
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return GetIntValue(m_AgentPublicKeyCacheMaxSize, 0, int.MaxValue, 100000); }
            set { Settings[m_AgentPublicKeyCacheMaxSize] = value; }
        }

        /// <summary>
        /// What's the timeout before fetching the latest public key from the db
        /// </summary>
        public static int AgentPublicKeyCacheTimeoutSecs
        {
            [TargetedPatchingOptOut("Performance critical")]
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return GetIntValue(m_AgentPublicKeyCacheTimeoutSecs, 0, 43200, 7200); }
            set { Settings[m_AgentPublicKeyCacheTimeoutSecs] = value; }
        }

        /// <summary>
        /// Number of seconds to wait before flushing computer agent status to the database
        /// </summary>
        public static int AgentStatusFlushTimeoutSecs
        {
            [TargetedPatchingOptOut("Performance critical")]
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return GetIntValue(m_AgentStatusFlushTimeoutSecs, 0, 3600, DEFAULT_INV_FWD_VERIFY_DAYS_THRESHOLD); }
            set { Settings[m_AgentStatusFlushTimeoutSecs] = value; }
        }
    } // public static class Core
} // namespace Brareza.NS.Configuration
