using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;
using Microsoft.Win32;
using Brareza.NS.Configuration.Constructs;

namespace Brareza.NS.Configuration
{
    public static partial class Core
    {
        private const int DEFAULT_INV_FWD_VERIFY_DAYS_THRESHOLD = 30;
        private const int DEFAULT_SECURITY_MEMBERSHIP_CACHE_SIZE = 10000;
        private const int DEFAULT_SECURITY_CACHE_MAX_TRUSTEES_PER_ITEM = 1000;
        private const int DEFAULT_APPLICABLE_SECURITY_PERMISSION_CACHE_SIZE = 10000;
        private const int DEFAULT_SECURITY_PERMISSION_INFO_CACHE_SIZE = 10000;

        private const string m_AgentPublicKeyCacheMaxSize = "AgentPublicKeyCacheMaxSize";
        private const string m_AgentPublicKeyCacheTimeoutSecs = "AgentPublicKeyCacheTimeoutSecs";
        private const string m_AgentPublicKeyEncryption = "AgentPublicKeyEncryption";
        private const string m_AgentStatusFlushTimeoutSecs = "AgentStatusFlushTimeoutSecs";
        private const string m_ApplicableSecurityPermissionsCacheSize = "ApplicableSecurityPermissionsCacheSize";
        private const string m_ClientPolicyCacheTimeoutSecs = "ClientPolicyCacheTimeoutSecs";
        private const string m_CustomWebProxyKeepAlive = "CustomWebProxyKeepAlive";
        private const string m_InvForwadingVerifyDaysThreshold = "InvForwadingVerifyDaysThreshold";
        private const string m_LastAppliedAgentInstallSettingsHash = "LastAppliedAgentInstallSettingsHash";
        private const string m_MaxConcurrentConfigThreadPoolSizePerCPU = "MaxConcurrentConfigThreadPoolSizePerCPU";
        private const string m_MaxConcurrentCreateExternalPackageRequests = "MaxConcurrentCreateExternalPackageRequests";
        private const string m_MaxConcurrentCreateExternalPackageThreadPoolSizePerCPU = "MaxConcurrentCreateExternalPackageThreadPoolSizePerCPU";
        private const string m_MaxConcurrentDefaultMsgsThreadPoolSize = "MaxConcurrentDefaultMsgsThreadPoolSize";
        private const string m_MaxConcurrentFastMsgsThreadPoolSize = "MaxConcurrentFastMsgsThreadPoolSize";
        private const string m_MaxConcurrentFastMsgsThreadPoolSizePerCPU = "MaxConcurrentFastMsgsThreadPoolSizePerCPU";
        private const string m_MaxConcurrentLargeMsgsThreadPoolSize = "MaxConcurrentLargeMsgsThreadPoolSize";
        private const string m_MaxConcurrentMessageQueueThreadPoolSize = "MaxConcurrentMessageQueueThreadPoolSize";
        private const string m_MaxConcurrentMessageQueueThreadPoolSizePerCPU = "MaxConcurrentMessageQueueThreadPoolSizePerCPU";
        private const string m_MaxConcurrentPackageInfoRequests = "MaxConcurrentPackageInfoRequests";
        private const string m_MaxConcurrentPackageItemThreadPoolSize = "MaxConcurrentPackageItemThreadPoolSize";
        private const string m_MaxConcurrentPackageItemThreadPoolSizePerCPU = "MaxConcurrentPackageItemThreadPoolSizePerCPU";
        private const string m_MaxConcurrentPackageServerInfoRequests = "MaxConcurrentPackageServerInfoRequests";
        private const string m_MaxConcurrentPackageSnapshotThreadPoolSize = "MaxConcurrentPackageSnapshotThreadPoolSize";
        private const string m_MaxConcurrentPackageSnapshotThreadPoolSizePerCPU = "MaxConcurrentPackageSnapshotThreadPoolSizePerCPU";
        private const string m_MaxConcurrentPriorityMsgsThreadPoolSize = "MaxConcurrentPriorityMsgsThreadPoolSize";
        private const string m_MaxConcurrentPriorityMsgsThreadPoolSizePerCPU = "MaxConcurrentPriorityMsgsThreadPoolSizePerCPU";
        private const string m_MaxConcurrentSiteServerInfoRequests = "MaxConcurrentSiteServerInfoRequests";
        private const string m_MaxConcurrentSiteServerInfoThreadPoolSizePerCPU = "MaxConcurrentSiteServerInfoThreadPoolSizePerCPU";
        private const string m_MaxConcurrentSlowMsgsThreadPoolSize = "MaxConcurrentSlowMsgsThreadPoolSize";
        private const string m_MaxConcurrentSlowMsgsThreadPoolSizePerCPU = "MaxConcurrentSlowMsgsThreadPoolSizePerCPU";
        private const string m_MinConcurrentConfigThreadPoolSize = "MinConcurrentConfigThreadPoolSize";
        private const string m_MinConcurrentConfigThreadPoolSizePerCPU = "MinConcurrentConfigThreadPoolSizePerCPU";
        private const string m_MinConcurrentCreateExternalPackageThreadPoolSize = "MinConcurrentCreateExternalPackageThreadPoolSize";
        private const string m_MinConcurrentCreateExternalPackageThreadPoolSizePerCPU = "MinConcurrentCreateExternalPackageThreadPoolSizePerCPU";
        private const string m_MinConcurrentMessageQueueThreadPoolSize = "MinConcurrentMessageQueueThreadPoolSize";
        private const string m_MinConcurrentMessageQueueThreadPoolSizePerCPU = "MinConcurrentMessageQueueThreadPoolSizePerCPU";
        private const string m_MinConcurrentPackageItemThreadPoolSize = "MinConcurrentPackageItemThreadPoolSize";
        private const string m_MinConcurrentPackageItemThreadPoolSizePerCPU = "MinConcurrentPackageItemThreadPoolSizePerCPU";
        private const string m_MinConcurrentPackageSnapshotThreadPoolSize = "MinConcurrentPackageSnapshotThreadPoolSize";
        private const string m_MinConcurrentPackageSnapshotThreadPoolSizePerCPU = "MinConcurrentPackageSnapshotThreadPoolSizePerCPU";
        private const string m_MinConcurrentSiteServerInfoThreadPoolSize = "MinConcurrentSiteServerInfoThreadPoolSize";
        private const string m_MinConcurrentSiteServerInfoThreadPoolSizePerCPU = "MinConcurrentSiteServerInfoThreadPoolSizePerCPU";
        private const string m_MinMsgSizeBeforeTriggeringGC = "MinMsgSizeBeforeTriggeringGC";
        private const string m_NSPackageShareLockDown = "NSPackageShareLockDown";
        private const string m_PauseNSTaskManagers = "PauseNSTaskManagers";
        private const string m_SecurityCacheMaxScavengerUtilization = "SecurityCacheMaxScavengerUtilization";
        private const string m_SecurityCacheMaximumTrusteesPerItem = "SecurityCacheMaximumTrusteesPerItem";
        private const string m_SecurityCacheMinScavengerUtilization = "SecurityCacheMinScavengerUtilization";
        private const string m_SecurityCacheSize = "SecurityCacheSize";
        private const string m_SecurityMembershipCacheSize = "SecurityMembershipCacheSize";
        private const string m_SecurityPermissionInfoCacheSize = "SecurityPermissionInfoCacheSize";
        private const string m_ShowLegacyAgentCommunicationModeAlert = "ShowLegacyAgentCommunicationModeAlert";
        private const string _maxConcurrentPackageServerInfoRequests = m_MaxConcurrentPackageServerInfoRequests;
        private static readonly BoolConfigurationSetting _blockClientMessages = new BoolConfigurationSetting("BlockClientMessages", false);

        /// <summary>
        /// Set by test hosts: lets concurrency limits drop to zero.
        /// </summary>
        public static bool UnitTestMode { get; set; }

        public static int DBDeadlockMaxRetries { get { return GetIntValue("DBDeadlockMaxRetries", 0, 100, 5); } }
        public static int DBDeadlockDelayMSecs { get { return GetIntValue("DBDeadlockDelayMSecs", 0, 60000, 500); } }
        public static int DBTimeoutMaxRetries { get { return GetIntValue("DBTimeoutMaxRetries", 0, 100, 2); } }
        public static int DBTimeoutDelayMSecs { get { return GetIntValue("DBTimeoutDelayMSecs", 0, 60000, 1000); } }
        public static int MaxFileQSizeKb { get { return GetIntValue("MaxFileQSizeKb", 1, int.MaxValue / 1024, 10240); } }
        public static int CoreVerboseLevel { get { return GetIntValue("CoreVerboseLevel", 0, 10, 0); } }
        public static bool FIPSModeEnabled { get { return GetBoolStringSetting("FIPSModeEnabled", false); } }
        /// <summary>
        /// The culture set to override the user's (OverrideCultureInfo setting); null when none is set.
        /// </summary>
        public static CultureInfo OverrideCultureInfo
        {
            get
            {
                string name = Settings.GetString("OverrideCultureInfo", string.Empty);
                return name.Length == 0 ? null : CultureInfo.GetCultureInfo(name);
            }
        }
        public static Guid NSResourceGuid { get { return Settings.Get("NSResourceGuid", Guid.Empty); } }
        public static Guid ProductGuid { get { return Settings.Get("ProductGuid", Guid.Empty); } }
        public static Guid NSLogDataClassGuid { get { return Settings.Get("NSLogDataClassGuid", Guid.Empty); } }

        /// <summary>
        /// Reads an integer setting; a missing or unreadable value gives the default, values are held within [min, max].
        /// </summary>
        private static int GetIntValue(string name, int min, int max, int defaultValue)
        {
            int value = Settings.GetInt(name, defaultValue);
            return value < min ? min : (value > max ? max : value);
        }

        private static int GetIntValue(string name, int min, int defaultValue)
        {
            return GetIntValue(name, min, int.MaxValue, defaultValue);
        }

        /// <summary>
        /// Reads a flag stored as an integer (non-zero is true).
        /// </summary>
        private static bool GetBoolSetting(string name, bool defaultValue)
        {
            return Settings.GetInt(name, defaultValue ? 1 : 0) != 0;
        }

        /// <summary>
        /// Reads a flag stored as "true"/"false".
        /// </summary>
        private static bool GetBoolStringSetting(string name, bool defaultValue)
        {
            return Settings.GetBool(name, defaultValue);
        }

        /// <summary>
        /// The core settings: the CoreSettings.config customSetting entries, overlaid by values set at run time.
        /// </summary>
        public static readonly SettingsCollection Settings = new SettingsCollection();

        public sealed class SettingsCollection
        {
            private static readonly ConcurrentDictionary<string, object> _values = new ConcurrentDictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            private static readonly ConcurrentDictionary<string, ConfigurationSettingWatcher> _watchers = new ConcurrentDictionary<string, ConfigurationSettingWatcher>(StringComparer.OrdinalIgnoreCase);
            private static Dictionary<string, string> _file;
            private static long _version;

            /// <summary>
            /// The settings file; by default CoreSettings.config under the common application data settings folder.
            /// </summary>
            public static string FileLocation = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Alvovio", "SMP", "Settings", "CoreSettings.config");

            public object this[string name]
            {
                get
                {
                    object value;
                    if (_values.TryGetValue(name, out value))
                        return value;
                    string s;
                    return FileValues().TryGetValue(name, out s) ? s : null;
                }
                set
                {
                    if (value == null)
                        _values.TryRemove(name, out value);
                    else
                        _values[name] = value;
                    ConfigurationSettingWatcher watcher;
                    if (_watchers.TryGetValue(name, out watcher))
                        watcher.NotifyChange(null, new ConfigurationSettingEventArgs(name, value, System.Threading.Interlocked.Increment(ref _version)));
                }
            }

            public object this[ConfigurationSetting setting]
            {
                get { return this[setting.Name]; }
                set { this[setting.Name] = value; }
            }

            public T Get<T>(string name, T defaultValue)
            {
                object value = this[name];
                if (value == null)
                    return defaultValue;
                if (value is T)
                    return (T)value;
                try
                {
                    string s = Convert.ToString(value, CultureInfo.InvariantCulture).Trim();
                    if (typeof(T) == typeof(Guid))
                        return (T)(object)new Guid(s);
                    if (typeof(T) == typeof(bool))
                    {
                        int i;
                        return (T)(object)(int.TryParse(s, out i) ? i != 0 : bool.Parse(s));
                    }
                    if (typeof(T).IsEnum)
                        return (T)Enum.Parse(typeof(T), s, true);
                    return (T)Convert.ChangeType(s, typeof(T), CultureInfo.InvariantCulture);
                }
                catch (FormatException) { return defaultValue; }
                catch (InvalidCastException) { return defaultValue; }
                catch (OverflowException) { return defaultValue; }
                catch (ArgumentException) { return defaultValue; }
            }

            public int GetInt(string name, int defaultValue) { return Get(name, defaultValue); }

            public int GetInt(string name, int min, int max, int defaultValue)
            {
                int value = Get(name, defaultValue);
                return value < min ? min : (value > max ? max : value);
            }

            public bool GetBool(string name, bool defaultValue) { return Get(name, defaultValue); }

            public string GetString(string name, string defaultValue) { return Get(name, defaultValue); }

            /// <summary>
            /// The watcher of a setting: its OnChanged fires when the setting is set.
            /// </summary>
            public ConfigurationSettingWatcher Watcher(string name)
            {
                return _watchers.GetOrAdd(name, n => new ConfigurationSettingWatcher(this[n]));
            }

            /// <summary>
            /// Drops the cached file values so the next read loads the file again.
            /// </summary>
            public void Reload()
            {
                _file = null;
                foreach (var watcher in _watchers.Values)
                    watcher.Reset();
            }

            private static Dictionary<string, string> FileValues()
            {
                var file = _file;
                if (file != null)
                    return file;
                file = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                try
                {
                    if (File.Exists(FileLocation))
                    {
                        var doc = new XmlDocument();
                        doc.Load(FileLocation);
                        foreach (XmlElement node in doc.SelectNodes("//customSetting"))
                        {
                            string value = node.HasAttribute("value") ? node.GetAttribute("value") : node.GetAttribute("defaultValue");
                            string key = node.GetAttribute("key");
                            if (string.Equals(node.GetAttribute("type"), "registry", StringComparison.OrdinalIgnoreCase))
                            {
                                string regKey = node.HasAttribute("regKey") ? node.GetAttribute("regKey") : "Notification Server";
                                object reg = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Brareza\eXpress\" + regKey, key, null);
                                if (reg != null)
                                    value = Convert.ToString(reg, CultureInfo.InvariantCulture);
                            }
                            file[key] = value;
                        }
                    }
                }
                catch (IOException) { }
                catch (XmlException) { }
                catch (UnauthorizedAccessException) { }
                _file = file;
                return file;
            }
        }
    }
}
