/*
 * Reads the SuppressInstallErrors setting and splits it into bit flags, one for each kind of
 * installation exception to suppress; every property reads the setting again on each access.
 */
using Brareza.NS;
using Brareza.NS.Logging;
using Brareza.NS.Utilities;
using Brareza.NS.Installation.Bulk;
using Brareza.NS.Installation.Bulk.Installers.Core;
using System.Diagnostics.CodeAnalysis;
using Brareza.NS.Configuration;
using static Brareza.NS.Configuration.Core;

namespace Brareza.NS.Installation
{
    /// <summary>
    /// Exposes the settings that control which product installation errors are suppressed.
    /// </summary>
    internal class ProductConfigurationWorker
    {
        /// <summary>
        /// Defaults to 0, so nothing is suppressed when the setting is absent.
        /// </summary>
        public static int SuppressInstallErrors => Core.Settings.Get<int>("SuppressInstallErrors", 0);
        public static bool SuppressItemExceptions => (ProductConfigurationWorker.SuppressInstallErrors & 1) != 0;
        /// <summary>
        /// A setting of 5 sets bits 1 and 4, suppressing item and class exceptions but not SQL
        /// ones.
        /// </summary>
        public static bool SuppressSqlExceptions => (ProductConfigurationWorker.SuppressInstallErrors & 2) != 0;
        public static bool SuppressClassExceptions => (ProductConfigurationWorker.SuppressInstallErrors & 4) != 0;
    }
}
