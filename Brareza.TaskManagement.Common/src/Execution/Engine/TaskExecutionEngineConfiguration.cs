/*
 * Holds the task execution engine's limits and intervals, reads them from and writes them to an
 * XML element named by NodeName, and tells subscribers which settings changed. FromXml compares
 * each parsed attribute with the current value and collects the differences as ChangedSettingsType
 * bits. It then logs the result and raises OnLoadSettingsChanged. ToXml writes the same attribute
 * names FromXml reads, so a written element can be read back. Property setters clamp or normalize
 * values, while FromXml writes most fields directly.
 */
using System;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Threading;
using System.Xml;
using Brareza.DotNetLib.Configuration;
using Brareza.DotNetLib.Logging;
using Brareza.DotNetLib.Threading;
using Brareza.DotNetLib.Xml;

namespace Brareza.TaskManagement.Common.Execution.Engine {
	public class TaskExecutionEngineConfiguration : IEquatable<TaskExecutionEngineConfiguration> {
		[Flags]
        internal enum ChangedSettingsType : int {
            None = 0,
            CleanupIntervalSec = 1 << 0,
            CheckForWorkIntervalSec = 1 << 1,
            MaxThreads = 1 << 2,
            CacheReleaseSec = 1 << 3,
            MaxTaskInstanceRequests = 1 << 4,
            MaxTaskInstanceRequestQuery = 1 << 5,
            MaxTerminatingTaskThreads = 1 << 6,
            MaxServerTaskThreads = 1 << 7,
            MaxClientTaskThreads = 1 << 8,
        }

        /// <summary>
        /// Floors for the three interval settings: the matching setters apply them with Math.Max,
        /// and FromXml passes them as the default argument to XmlNodeHelper.GetAttrInt.
        /// </summary>
        internal const int MinCleanupIntervalSec = 300; // 5 min
        internal const int MinCheckForWorkIntervalSec = 10; // 10 sec
        internal const int MinCacheReleaseSec = 30; // 30 sec

        // - configurable root and node names
        internal const string DefaultRootNodeName = "configuration";
        internal const string DefaultNodeName = "taskExecutionEngine";

        private string _rootNodeName = DefaultRootNodeName;
        internal string RootNodeName {
            get { return _rootNodeName; }
            set { _rootNodeName = value; }
        }

        private string _nodeName = DefaultNodeName;
        internal string NodeName {
            get { return _nodeName; }
            set { _nodeName = value; }
        }

        /// <summary>
        /// Subscribers get the configuration as sender and the combined flags of the settings that
        /// differed from their previous values; during a configuration load the flags may be None.
        /// </summary>
        internal delegate void OnLoadSettingsChangedDelegate(object sender, ChangedSettingsType settingsType);

        #pragma warning disable 612, 618

        /// <summary>
        /// The settings fields are volatile, so a thread reading a setting sees the latest value
        /// written by FromXml or a setter; each field is read and written on its own.
        /// </summary>
        [Obsolete("Obsoleted in 8.0. Will be made internal.")]
        protected volatile int m_nCleanupIntervalSec = MinCleanupIntervalSec; // unsigned int
        [Obsolete("Obsoleted in 8.0. Will be made internal.")]
        protected volatile int m_nMaxThreads = 10; // unsigned int, ~ CPU cores
        [Obsolete("Obsoleted in 8.0. Will be made internal.")]
        protected volatile int m_nMaxTerminatingTaskThreads = 10;
        [Obsolete("Obsoleted in 8.0. Will be made internal.")]
        protected volatile int m_nMaxServerTaskThreads = 30; // may use sub-procs
        [Obsolete("Obsoleted in 8.0. Will be made internal.")]
        protected volatile int m_nMaxClientTaskThreads = 30; // doesn't use sub-procs
        [Obsolete("Obsoleted in 8.0. Will be made internal.")]
        protected volatile int m_nCheckForWorkIntervalSec = MinCleanupIntervalSec; // unsigned int
        [Obsolete("Obsoleted in 8.0. Will be made internal.")]
        protected volatile int m_nMaxTaskInstanceRequests = 15000; // - max threads ^ 2
        /// <summary>
        /// -1 means no per-query limit; the setter maps zero, negative values and int.MaxValue to
        /// -1.
        /// </summary>
        private volatile int _maxTaskInstanceRequestQuery = -1;
        private volatile int _cacheReleaseSec = MinCacheReleaseSec * 60; // 30 min

        public TaskExecutionEngineConfiguration() {
        }

        /// <summary>
        /// Throws when nodeName is null or empty, so an instance built through this constructor
        /// always has a named element to read and write.
        /// </summary>
        public TaskExecutionEngineConfiguration(string nodeName) {
            if (String.IsNullOrEmpty(nodeName))
                throw new InvalidOleVariantTypeException("Node name should not be empty");

            NodeName = nodeName;
        }

        #pragma warning restore 612, 618

        /// <summary>
        /// A value below MinCleanupIntervalSec is stored as the minimum, e.g. 60 becomes 300.
        /// </summary>
        public int CleanupIntervalSec {
            get { return m_nCleanupIntervalSec; }
            set { m_nCleanupIntervalSec = Math.Max(MinCleanupIntervalSec, value); }
        }

        public int MaxThreads {
            get { return m_nMaxThreads; }
            set { m_nMaxThreads = value; }
        }

        public int MaxTerminatingTaskThreads {
            get { return m_nMaxTerminatingTaskThreads; }
            set { m_nMaxTerminatingTaskThreads = value; }
        }

        public int MaxServerTaskThreads {
            get { return m_nMaxServerTaskThreads; }
            set { m_nMaxServerTaskThreads = value; }
        }

        public int MaxClientTaskThreads {
            get { return m_nMaxClientTaskThreads; }
            set { m_nMaxClientTaskThreads = value; }
        }

        /// <summary>
        /// A value below the minimum is raised to it, e.g. 5 becomes 10.
        /// </summary>
        public int CheckForWorkIntervalSec {
            get { return m_nCheckForWorkIntervalSec; }
            set { m_nCheckForWorkIntervalSec = Math.Max(MinCheckForWorkIntervalSec, value); }
        }

        public int MaxTaskInstanceRequests {
            get { return m_nMaxTaskInstanceRequests; }
            set { m_nMaxTaskInstanceRequests = value; }
        }

        /// <summary>
        /// Normalized so callers only need to test for a positive value: 0, -5 and int.MaxValue are
        /// all stored as -1, while 25 stays 25.
        /// </summary>
        public int MaxTaskInstanceRequestQuery {
            get { return _maxTaskInstanceRequestQuery; }
            set { _maxTaskInstanceRequestQuery = value <= 0 || value == int.MaxValue ? -1 : value; }
        }

        /// <summary>
        /// 60 stays 60, but 10 is raised to 30.
        /// </summary>
        public int CacheReleaseSec {
            get { return _cacheReleaseSec; }
            set { _cacheReleaseSec = Math.Max(MinCacheReleaseSec, value); }
        }

        /// <summary>
        /// Caps a requested count at the query limit when both are positive. With a limit of 10, a
        /// count of 100 becomes 10 and a count of 4 stays 4. With the limit at -1, or a count of 0
        /// or less, the count comes back unchanged.
        /// </summary>
        internal int ApplyMaxTaskInstanceRequestQuery(int count) {
            if (count > 0 && MaxTaskInstanceRequestQuery > 0 && MaxTaskInstanceRequestQuery != Int32.MaxValue)
                count = Math.Min(MaxTaskInstanceRequestQuery, count);
            return count;
        }

        internal event OnLoadSettingsChangedDelegate OnLoadSettingsChanged;

        /// <summary>
        /// Reads each attribute from the child element named NodeName under root; a null root gives
        /// a null node. The three interval settings pass their minimum constants as the GetAttrInt
        /// default, while the other settings pass their current value. Thread and request counts
        /// are stored as read, with no floor.
        /// </summary>
        public virtual void FromXml(XmlNode root) {
            // parse the new configuration first to detect changed settings
            var changedSettings = ChangedSettingsType.None;
            var node = (root != null) ? root.SelectSingleNode(NodeName) : null;
            // This value and the check-for-work value are written to their fields directly, so the
            // Math.Max floors in their setters are not applied on this path.
            var attrInt = XmlNodeHelper.GetAttrInt(node, "cleanupIntervalSec", MinCleanupIntervalSec);
            if (m_nCleanupIntervalSec != attrInt) {
                m_nCleanupIntervalSec = attrInt;
                changedSettings |= ChangedSettingsType.CleanupIntervalSec;
            }
            attrInt = XmlNodeHelper.GetAttrInt(node, "checkForWorkIntervalSec", MinCheckForWorkIntervalSec);
            if (m_nCheckForWorkIntervalSec != attrInt) {
                m_nCheckForWorkIntervalSec = attrInt;
                changedSettings |= ChangedSettingsType.CheckForWorkIntervalSec;
            }
            attrInt = XmlNodeHelper.GetAttrInt(node, "maxThreads", m_nMaxThreads);
            if (m_nMaxThreads != attrInt) {
                m_nMaxThreads = attrInt;
                changedSettings |= ChangedSettingsType.MaxThreads;
            }
            attrInt = XmlNodeHelper.GetAttrInt(node, "maxTerminatingTaskThreads", m_nMaxTerminatingTaskThreads);
            if (m_nMaxTerminatingTaskThreads != attrInt) {
                m_nMaxTerminatingTaskThreads = attrInt;
                changedSettings |= ChangedSettingsType.MaxTerminatingTaskThreads;
            }
            attrInt = XmlNodeHelper.GetAttrInt(node, "maxServerTaskThreads", m_nMaxServerTaskThreads);
            if (m_nMaxServerTaskThreads != attrInt) {
                m_nMaxServerTaskThreads = attrInt;
                changedSettings |= ChangedSettingsType.MaxServerTaskThreads;
            }
            attrInt = XmlNodeHelper.GetAttrInt(node, "maxClientTaskThreads", m_nMaxClientTaskThreads);
            if (m_nMaxClientTaskThreads != attrInt) {
                m_nMaxClientTaskThreads = attrInt;
                changedSettings |= ChangedSettingsType.MaxClientTaskThreads;
            }
            attrInt = XmlNodeHelper.GetAttrInt(node, "maxTaskInstanceRequests", m_nMaxTaskInstanceRequests);
            if (m_nMaxTaskInstanceRequests != attrInt) {
                m_nMaxTaskInstanceRequests = attrInt;
                changedSettings |= ChangedSettingsType.MaxTaskInstanceRequests;
            }
            // This value and cacheReleaseSec go through their setters, so the stored value can
            // differ from attrInt: an attribute of 0 is stored as -1, and a cacheReleaseSec of 10
            // is stored as 30.
            attrInt = XmlNodeHelper.GetAttrInt(node, "maxTaskInstanceRequestQuery", MaxTaskInstanceRequestQuery);
            if (MaxTaskInstanceRequestQuery != attrInt) {
                MaxTaskInstanceRequestQuery = attrInt;
                changedSettings |= ChangedSettingsType.MaxTaskInstanceRequestQuery;
            }
            attrInt = XmlNodeHelper.GetAttrInt(node, "cacheReleaseSec", MinCacheReleaseSec);
            if (CacheReleaseSec != attrInt) {
                CacheReleaseSec = attrInt;
                changedSettings |= ChangedSettingsType.CacheReleaseSec;
            }

            // IsLoading changes only the log wording and, below, whether subscribers are notified
            // when nothing changed.
            var isLoading = BaseXmlConfigurationObject.IsLoading;
            if (SellarixLog.IsProfile) {
                SellarixLog.ReportProfile("[" + GetType().Name + "] Configuration " + (isLoading ? "loaded" : "parsed") +
                                      ":\n node name=" + NodeName +
                                      ",\n cleanup interval=" + TimeSpan.FromSeconds(CleanupIntervalSec) +
                                      ",\n check for work=" + TimeSpan.FromSeconds(CheckForWorkIntervalSec) +
                                      ",\n cache release=" + TimeSpan.FromSeconds(CacheReleaseSec) +
                                      ",\n maximum # of threads for task base handling=" + MaxThreads +
                                      ",\n maximum # of threads for task stop/kill=" + MaxTerminatingTaskThreads +
                                      ",\n maximum # of threads for server task=" + MaxServerTaskThreads +
                                      ",\n maximum # of threads for client task=" + MaxClientTaskThreads +
                                      ",\n maximum instance requests=" + MaxTaskInstanceRequests +
                                      ",\n maximum requests to query for at time=" +
                                        (MaxTaskInstanceRequestQuery <= 0 ||
                                                MaxTaskInstanceRequestQuery == Int32.MaxValue ?
                                            "<no limit>" :
                                            MaxTaskInstanceRequestQuery.ToString(CultureInfo.InvariantCulture)) +
                                      ",\n changed settings:" + changedSettings);
            }

            // Outside a configuration load, an unchanged reparse raises no event; during a load,
            // subscribers are called even when the flags are None.
            if (!isLoading && changedSettings == ChangedSettingsType.None)
                return;
                
            // Copying the event to a local means a subscriber removed from another thread cannot
            // turn it null between the check and the call.
            var handler = OnLoadSettingsChanged;
            if (handler == null)
                return;

            // A subscriber's exception is logged instead of propagated, except thread aborts and
            // exceptions that IsShutdownException recognizes, which are rethrown. Subscribers
            // after a throwing one in the invocation list are not called.
            try {
                handler(this, changedSettings);
            }
            catch (System.Threading.ThreadAbortException) {
                throw;
            } catch (Exception ex) {
                if (ex.IsShutdownException())
                    throw;

                SellarixLog.ReportErrorWithSource(GetType().Name,
                            SellarixLog.ExceptionMessage("Failed to notify subscribers about changed settings", ex));
            }
        }

        public virtual void ToXml(XmlWriter wr) {
            // An unlimited MaxTaskInstanceRequestQuery is written as -1, which the setter accepts
            // back on the next FromXml. Numbers use the invariant culture, so the text does not
            // depend on the current culture.
            using (new ElementWriter(wr, NodeName)) {
                wr.WriteAttributeString("cleanupIntervalSec", m_nCleanupIntervalSec.ToString(CultureInfo.InvariantCulture));
                wr.WriteAttributeString("checkForWorkIntervalSec", m_nCheckForWorkIntervalSec.ToString(CultureInfo.InvariantCulture));
                wr.WriteAttributeString("maxThreads", m_nMaxThreads.ToString(CultureInfo.InvariantCulture));
                wr.WriteAttributeString("maxTerminatingTaskThreads", m_nMaxTerminatingTaskThreads.ToString(CultureInfo.InvariantCulture));
                wr.WriteAttributeString("maxServerTaskThreads", m_nMaxServerTaskThreads.ToString(CultureInfo.InvariantCulture));
                wr.WriteAttributeString("maxClientTaskThreads", m_nMaxClientTaskThreads.ToString(CultureInfo.InvariantCulture));
                wr.WriteAttributeString("maxTaskInstanceRequests",
                                        m_nMaxTaskInstanceRequests.ToString(CultureInfo.InvariantCulture));
                wr.WriteAttributeString("maxTaskInstanceRequestQuery", MaxTaskInstanceRequestQuery.ToString(CultureInfo.InvariantCulture));
                wr.WriteAttributeString("cacheReleaseSec", CacheReleaseSec.ToString(CultureInfo.InvariantCulture));
            }
        }

        /// <summary>
        /// Compares the nine setting values only; NodeName and RootNodeName are not part of
        /// equality, so a base and a server configuration holding the same values are equal.
        /// </summary>
        public bool Equals(TaskExecutionEngineConfiguration other) {
            if (other == null)
                return false;
            if (ReferenceEquals(this, other))
                return true;

            return m_nCheckForWorkIntervalSec == other.m_nCheckForWorkIntervalSec &&
                m_nCleanupIntervalSec == other.m_nCleanupIntervalSec &&
                _cacheReleaseSec == other._cacheReleaseSec &&
                m_nMaxTaskInstanceRequests == other.m_nMaxTaskInstanceRequests &&
                _maxTaskInstanceRequestQuery == other._maxTaskInstanceRequestQuery &&
                m_nMaxThreads == other.m_nMaxThreads &&
                m_nMaxTerminatingTaskThreads == other.m_nMaxTerminatingTaskThreads &&
                m_nMaxServerTaskThreads == other.m_nMaxServerTaskThreads &&
                m_nMaxClientTaskThreads == other.m_nMaxClientTaskThreads;
        }
    }

    /// <summary>
    /// Starts with a 30-second check-for-work interval and a query limit of 10. FromXml passes
    /// MinCheckForWorkIntervalSec, not the current 30, as the default for checkForWorkIntervalSec,
    /// while the query limit's default is its current value of 10.
    /// </summary>
    public class ServerTaskExecutionEngineConfiguration : TaskExecutionEngineConfiguration {
        /// <summary>
        /// Hides the base class constant; the base constructor receives this name and stores it as
        /// NodeName.
        /// </summary>
        internal const string DefaultNodeName = "serverTaskExecutionEngine";

        public ServerTaskExecutionEngineConfiguration() : base(DefaultNodeName) {
            CheckForWorkIntervalSec = MinCheckForWorkIntervalSec * 3; // 30 sec: query for pending execution
            MaxTaskInstanceRequestQuery = 10;
        }
    }
}
