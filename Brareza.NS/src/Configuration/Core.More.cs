using System;
using System.Net;

namespace Brareza.NS.Configuration
{
    /// <summary>
    /// Further core settings, each read from the setting of the same name (CoreSettings.config or set at run time);
    /// without one the default shown applies. Flags are stored as integers (non-zero is true).
    /// </summary>
    public static partial class Core
    {
        public static Guid NSLocalizationFallbackGuid { get { return Settings.Get("NSLocalizationFallbackGuid", Guid.Empty); } }
        public static Guid NSCommunicationProfileGuid { get { return Settings.Get("NSCommunicationProfileGuid", Guid.Empty); } }
        public static Guid NSAgentInstallationSettingsItemGuid { get { return Settings.Get("NSAgentInstallationSettingsItemGuid", Guid.Empty); } }
        public static Guid ResourceTypeItemClassGuid { get { return Settings.Get("ResourceTypeItemClassGuid", Guid.Empty); } }
        public static Guid EditableResourceAssociationTypeGuid { get { return Settings.Get("EditableResourceAssociationTypeGuid", Guid.Empty); } }
        public static Guid NSReportRunDataClassGuid { get { return Settings.Get("NSReportRunDataClassGuid", Guid.Empty); } }
        public static Guid NSProductInstallationDataClassGuid { get { return Settings.Get("NSProductInstallationDataClassGuid", Guid.Empty); } }
        public static Guid NSProcessStatisticsDataClassGuid { get { return Settings.Get("NSProcessStatisticsDataClassGuid", Guid.Empty); } }
        public static Guid NSPkgSvrConfigWarningDataClassGuid { get { return Settings.Get("NSPkgSvrConfigWarningDataClassGuid", Guid.Empty); } }
        public static Guid NSItemManagementDataClassGuid { get { return Settings.Get("NSItemManagementDataClassGuid", Guid.Empty); } }
        public static Guid NSEventPrimaryUserClassGuid { get { return Settings.Get("NSEventPrimaryUserClassGuid", Guid.Empty); } }
        public static Guid NSClientPkgInfoRequestDataClassGuid { get { return Settings.Get("NSClientPkgInfoRequestDataClassGuid", Guid.Empty); } }

        public static bool PauseActivities { get { return GetBoolSetting("PauseActivities", false); } }
        public static bool LogPackageInfoEvents { get { return GetBoolSetting("LogPackageInfoEvents", false); } }
        public static bool LegacyAgentCommunicationMode { get { return GetBoolSetting("LegacyAgentCommunicationMode", false); } }
        public static bool KeepTreeCache { get { return GetBoolSetting("KeepTreeCache", true); } }
        public static bool PersonalizationEnabled { get { return GetBoolSetting("PersonalizationEnabled", true); } }
        public static bool GenerateNSUNCPackageCodebases { get { return GetBoolSetting("GenerateNSUNCPackageCodebases", true); } }
        public static bool GenerateNSHTTPPackageCodebases { get { return GetBoolSetting("GenerateNSHTTPPackageCodebases", true); } }
        public static bool ClientLogging { get { return GetBoolSetting("ClientLogging", true); } }
        public static bool CalendarLoadParentItemsExpanded { get { return GetBoolSetting("CalendarLoadParentItemsExpanded", false); } }
        public static bool AlwaysUpdateInventorySchema { get { return GetBoolSetting("AlwaysUpdateInventorySchema", false); } }
        public static bool AllowLegacyAgentCommunicationsKeyUsage { get { return GetBoolSetting("AllowLegacyAgentCommunicationsKeyUsage", false); } }
        public static bool SpeedTestCodebases { get { return GetBoolSetting("SpeedTestCodebases", false); } }

        public static int DbUpgradeTimeout { get { return GetIntValue("DbUpgradeTimeout", 0, 3600); } }
        public static int TaskServerCapacityCacheSize { get { return GetIntValue("TaskServerCapacityCacheSize", 1, 1000); } }
        public static int IBCMSiteCertificateExpiryDays { get { return GetIntValue("IBCMSiteCertificateExpiryDays", 1, 365); } }
        public static int ReportMaxRowCount { get { return GetIntValue("ReportMaxRowCount", 0, 100000); } }
        public static int PwrMgmtTCPIPPort { get { return GetIntValue("PwrMgmtTCPIPPort", 1, 52029); } }
        public static int PwrMgmtMulticastPort { get { return GetIntValue("PwrMgmtMulticastPort", 1, 52028); } }
        public static int MaxAgentDownloadTryingTimeMins { get { return GetIntValue("MaxAgentDownloadTryingTimeMins", 0, 0); } }
        public static int TaskServerMaxCapacityCacheExpiry { get { return GetIntValue("TaskServerMaxCapacityCacheExpiry", 0, 3600); } }
        public static int TaskServerLoadCacheExpiry { get { return GetIntValue("TaskServerLoadCacheExpiry", 0, 60); } }
        public static int MaxPkgSvrConfigRequests { get { return GetIntValue("MaxPkgSvrConfigRequests", 1, 50); } }
        public static int KeepTreeCacheMinutes { get { return GetIntValue("KeepTreeCacheMinutes", 0, 60); } }
        public static int DataLoaderBatchSize { get { return GetIntValue("DataLoaderBatchSize", 1, 500); } }
        public static int CodebaseCacheSize { get { return GetIntValue("CodebaseCacheSize", 1, 10000); } }
        public static int CodebaseCacheMissCountLoadAllThreshold { get { return GetIntValue("CodebaseCacheMissCountLoadAllThreshold", 0, 100); } }
        public static int CodebaseCacheMinScavengerUtilization { get { return GetIntValue("CodebaseCacheMinScavengerUtilization", 0, 75); } }
        public static int CodebaseCacheMaxScavengerUtilization { get { return GetIntValue("CodebaseCacheMaxScavengerUtilization", 0, 90); } }
        public static int CodebaseCacheItemExpirySlidingWindowMins { get { return GetIntValue("CodebaseCacheItemExpirySlidingWindowMins", 0, 60); } }
        public static int CodebaseCacheExpiryIntervalMins { get { return GetIntValue("CodebaseCacheExpiryIntervalMins", 1, 10); } }

        public static string PreferredNSHost { get { return Settings.GetString("PreferredNSHost", Server.HostName); } }
        public static string InstallPath { get { return Settings.GetString("InstallPath", Installation.InstallationHelper.InstallPath); } }
        public static string BrarezaWebSite { get { return Settings.GetString("BrarezaWebSite", "Default Web Site"); } }
        public static string PwrMgmtMulticastAdderss { get { return Settings.GetString("PwrMgmtMulticastAdderss", "239.255.255.250"); } }

        /// <summary>
        /// The web proxy set in the CustomWebProxy settings when enabled (with its credentials when a user is set), else the system's.
        /// </summary>
        public static IWebProxy GetDefaultProxy()
        {
            string address = Settings.GetString("CustomWebProxyAddress", string.Empty);
            if (!GetBoolStringSetting("CustomWebProxyEnabled", false) || address.Length == 0)
                return WebRequest.DefaultWebProxy;
            var proxy = new WebProxy(address, GetBoolStringSetting("CustomWebProxyByPassOnLocalAddresses", false));
            string user = Settings.GetString("CustomWebProxyCredentialUser", string.Empty);
            if (user.Length > 0)
                proxy.Credentials = new NetworkCredential(user, Settings.GetString("CustomWebProxyCredentialPassword", string.Empty),
                    Settings.GetString("CustomWebProxyCredentialDomain", string.Empty));
            return proxy;
        }
    }
}
