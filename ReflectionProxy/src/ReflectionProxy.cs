/*
 * Implements the service by calling into NS assemblies through reflection: each method looks up a
 * type by name in Utils.BrarezaNS or Utils.BrarezaNSStandardItems, then invokes a static, often
 * non-public, method with the client's arguments. Some calls run inside
 * AppDomainManager.ExecuteInAppDomain and return its result; others run directly in the service's
 * domain. Repository-path, backup, restore and service-configuration calls first invoke
 * SecurityContextManager.EnsureContextData(false). Exceptions, including the
 * TargetInvocationException wrappers that Invoke produces, reach Proxy.ProvideFault and return to
 * the client as faults.
 */
using Brareza.Database;
using Brareza.NS.ContextManagement;
using Brareza.NS.ItemManagement;
using Brareza.NS.Licensing;
using Alvovio.Installation.Helpers;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security;
using System.Collections;
using Alvovio.Installation.PlatformInterface.Licensing;
using System.Data.SqlClient;
using System.Xml;
using Brareza.NS.Utilities;
using Brareza.NS.Configuration;
using Alvovio.Installation.PlatformInterface;
using AppDomainManager = Alvovio.Installation.Helpers.AppDomainManager;

namespace ReflectionProxy
{
    /// <summary>
    /// [Proxy] applies Proxy's request counting and fault handling to this service.
    /// </summary>
    [Proxy]
    public class ReflectionProxy : IReflectionProxy
    {

        public string GetCurrentRepositoryPath()
        {
            // Returns whatever the delegate returns; a non-string result from the manager becomes
            // null through the as cast.
            return AppDomainManager.ExecuteInAppDomain(delegate
            {
                Utils.BrarezaNS.GetType("Brareza.NS.Security.SecurityContextManager").GetMethod("EnsureContextData").Invoke(null, new object[] { false });

                var backupManagerType = Utils.BrarezaNSStandardItems
                    .GetType("Brareza.NS.StandardItems.Backup.NSBackupRestoreManager");

                object res = backupManagerType.GetMethod("GetCurrentRepositoryPath", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);

                return res as string;
            });
        }

        public string GetNSDataToRestore(string repositoryPath, string password)
        {
            // Unlike GetCurrentRepositoryPath, this runs in the current domain without
            // EnsureContextData; a null password throws ArgumentNullException in
            // StringToSecureString before the call.
            return Utils.BrarezaNSStandardItems.GetType("Brareza.NS.StandardItems.Backup.NSBackupRestoreManager").GetMethod("GetAvailableNSDataToRestore",
                                                                BindingFlags.Static | BindingFlags.NonPublic)
                    .Invoke(null, new object[] { repositoryPath, StringToSecureString(password) }) as string;
        }

        public Guid PeformNSDataBackup(string repository, string password, Guid groupGuid, List<Guid> providers, List<Guid> content)
        {
            Utils.BrarezaNS.GetType("Brareza.NS.Security.SecurityContextManager").GetMethod("EnsureContextData").Invoke(null, new object[] { false });
            var backupManagerType = Utils.BrarezaNSStandardItems.GetType("Brareza.NS.StandardItems.Backup.NSBackupRestoreManager");

            // The boxed result is unboxed to Guid. The argument order must match BackupData's
            // parameters, because reflection binds by position and throws on a count or type
            // mismatch.
            return (Guid)backupManagerType.GetMethod("BackupData",
                                                         BindingFlags.Static | BindingFlags.NonPublic)
                .Invoke(null, new object[] { repository, StringToSecureString(password), groupGuid, providers, content });
        }

        public Guid PeformNSDataRecovery(string repository, string password, List<Guid> providers, List<Guid> content)
        {
            Utils.BrarezaNS.GetType("Brareza.NS.Security.SecurityContextManager").GetMethod("EnsureContextData").Invoke(null, new object[] { false });
            var backupManagerType = Utils.BrarezaNSStandardItems.GetType("Brareza.NS.StandardItems.Backup.NSBackupRestoreManager");

            // Same pattern as backup but without the group Guid; the returned Guid identifies the
            // restore task.
            return (Guid)backupManagerType.GetMethod("RestoreData",
                                                         BindingFlags.Static | BindingFlags.NonPublic)
                .Invoke(null, new object[] { repository, StringToSecureString(password), providers, content });
        }

        public string PollProgress(Guid taskGuid)
        {
            // A direct (string) cast, so a non-null result that is not a string throws
            // InvalidCastException, unlike the as casts elsewhere.
            return (string)Utils.BrarezaNSStandardItems.GetType("Brareza.NS.StandardItems.Backup.NSBackupRestoreManager").GetMethod("PollProgress",
                                                                BindingFlags.Static | BindingFlags.NonPublic)
                    .Invoke(null, new object[] { taskGuid });
        }

        public void CancelBackupRestoreTask(Guid taskGuid)
        {
            // Forwards the task Guid to the manager's CancelTask; nothing is returned to confirm
            // cancellation.
            Utils.BrarezaNSStandardItems.GetType("Brareza.NS.StandardItems.Backup.NSBackupRestoreManager").GetMethod("CancelTask",
                                                                BindingFlags.Static | BindingFlags.NonPublic)
                    .Invoke(null, new object[] { taskGuid });
        }

        public string GetAvailableBackupProviders()
        {
            return AppDomainManager.ExecuteInAppDomain(delegate
            {
                var backupManagerType = Utils.BrarezaNSStandardItems
                    .GetType("Brareza.NS.StandardItems.Backup.NSBackupRestoreManager");

                // Returns the manager's provider data as a string, or null when it is not a
                // string.
                object map = backupManagerType.GetMethod("GetAvailableBackupProvidersData", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);

                return map as string;
            });
        }


        public string GetLicenses()
        {
            return AppDomainManager.ExecuteInAppDomain(delegate
            {
                var brarezaNSAssembly = Utils.BrarezaNS;
                // Picks the non-generic GetItem overload whose parameters are exactly (Guid,
                // ItemLoadFlags); First throws InvalidOperationException if no overload matches.
                var getItemMethod = brarezaNSAssembly.GetType("Brareza.NS.ItemManagement.Item").GetMethods().First(m => m.Name == "GetItem" && m.GetGenericArguments().Length == 0
                        && m.GetParameters().Select(p => p.ParameterType).SequenceEqual(new[] { typeof(Guid), brarezaNSAssembly.GetType("Brareza.NS.ItemManagement.ItemLoadFlags") }));


                // A null result, or one that is not an IEnumerable<Guid>, leaves sites empty
                // instead of failing.
                var products = brarezaNSAssembly.GetType("Brareza.NS.Licensing.ProductManager").GetMethod("GetInstalledProducts").Invoke(null, null) as IEnumerable<Guid>;

                var sites = new Dictionary<Guid, IEnumerable>();

                if (products != null)
                {
                    foreach (var guid in products)
                    {
                        // Each product item is loaded with fixed load flags, and its
                        // LicensingPolicies collection is stored under the product Guid; Add
                        // throws ArgumentException if the same Guid appears twice.
                        var res = getItemMethod.Invoke(null, new object[] { guid, 0x14 });
                        var siteIds = res.GetType().GetProperty("LicensingPolicies").GetValue(res) as IEnumerable;
                        sites.Add(guid, siteIds);
                    }
                }

                // A helper in an assembly loaded by name turns the product-to-policies map into
                // the offline license XML; a null result becomes an empty string.
                return (Assembly.Load("Brareza").GetType("Alvovio.Installation.PlatformInterface.Licensing.LicensingHelper").GetMethod("GetOfflineLicenseDetailsXML").Invoke(null, new object[] { sites }) as string) ?? string.Empty;
            });

        }

        public void ReinitLicenes()
        {
            // Forwards straight to the licensing helper, without reflection or a separate app
            // domain.
            Brareza.NS.Licensing.LicensingHelper.ReinitializeLicensing();
        }

        public int ImportKMSKeys(string path, string password)
        {
            // Path and password go unchanged to KmsHelper, and its int result is returned to the
            // client.
            return Alvovio.Installation.PlatformInterface.KmsHelper.ImportKeys(path, password);
        }

        public int ExportKMSKeys(string path, string password)
        {
            return Alvovio.Installation.PlatformInterface.KmsHelper.ExportKeys(path, password);
        }

        public void SetCoreSettingString(string settingName, string value)
        {
            // Direct call into Helper; SetCoreSettingStringEx below differs only in the Helper
            // method it calls.
            Helper.SetCoreSettingString(settingName, value);
        }
        public void SetCoreSettingStringEx(string settingName, string value)
        {
            Helper.SetCoreSettingStringEx(settingName, value);
        }

        public void ConfigureServices(Brareza.NS.Installation.InstallationCredential credentials)
        {
            // Get reference to Brareza.NS.dll
            Assembly brarezaNSAssembly = Utils.BrarezaNS;

            // Ensure SecurityManager is initialized
            brarezaNSAssembly.GetType("Brareza.NS.Security.SecurityContextManager").GetMethod("EnsureContextData").Invoke(null, new Object[] { false });

            // Get reference to Brareza.NS.Installation.ServiceConfiguration
            Type serviceConfigurationType = brarezaNSAssembly.GetType("Brareza.NS.Installation.ServiceConfiguration");

            // Call ConfigureServices on Brareza.NS.Installation.ServiceConfiguration
            serviceConfigurationType.GetMethod("ConfigureServices").Invoke(null, new Object[] { credentials.DomainAndUsername, credentials.Password });
        }

        /// <summary>
        /// Unlike ConfigureServices, this skips EnsureContextData; the trailing true is passed as
        /// SetupDatabase's last argument.
        /// </summary>
        public void ConfigureDatabase(Brareza.NS.Installation.InstallationCredential credentials, string server, string dbname, int timeout)
        {
            // Get reference to Brareza.NS
            Assembly brarezaNSAssembly = Utils.BrarezaNS;

            // Get reference to Brareza.NS.Installation.DbConfiguration
            Type dbConfigurationType = brarezaNSAssembly.GetType("Brareza.NS.Installation.DbConfiguration");

            // Call SetupDatabase on Brareza.NS.Installation.DbConfiguration
            dbConfigurationType.GetMethod("SetupDatabase", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new Object[] { credentials.DomainAndUsername, credentials.Password, server, dbname, timeout, true });
        }

        public void ConfigureDatabaseReporting(Brareza.NS.Installation.InstallationCredential credentials, string server, string dbname)
        {
            // Get reference to Brareza.NS
            Assembly brarezaNSAssembly = Utils.BrarezaNS;

            // Get reference to Brareza.NS.Installation.DbConfiguration
            Type dbConfigurationType = brarezaNSAssembly.GetType("Brareza.NS.Installation.DbConfiguration");

            // Call ConfigureReportingDatabase on Brareza.NS.Installation.DbConfiguration
            dbConfigurationType.GetMethod("ConfigureReportingDatabase", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new Object[] { credentials.DomainAndUsername, credentials.Password, server, dbname });
        }

        public void InstallSqlClassNodes(string configFile, bool installClasses)
        {
            // Get references from NS
            var dbUtilsType = Utils.BrarezaNS.GetType("Brareza.NS.Utilities.DbUtils");
            // The empty Type array selects the parameterless CreateConnection overload, so calling
            // it with no arguments matches.
            var createConnectionMethodInfo = dbUtilsType.GetMethod("CreateConnection", BindingFlags.Public | BindingFlags.Static, null, new System.Type[] { }, null);
            var closeConnectionMethodInfo = dbUtilsType.GetMethod("CloseConnection", BindingFlags.Public | BindingFlags.Static);

            //Set delegates, unless the server's DbUtils is this very DbUtils (one assembly here): they would call themselves
            if (dbUtilsType != typeof(DbUtils))
            {
                // These static hooks stay assigned after the method returns; each invocation calls
                // the NS DbUtils CreateConnection or CloseConnection through reflection.
                DbUtils.CreateExternalConnection = new Func<SqlConnection>(() =>
                {
                    return (SqlConnection)createConnectionMethodInfo.Invoke(null, null);
                });
                DbUtils.CloseExternalConnection = new Action<SqlConnection>((conn) =>
                {
                    closeConnectionMethodInfo.Invoke(null, new object[] { conn });
                });
            }

            // The admin database context stays open for the whole import and is disposed at the
            // end of the block, even on failure.
            using (var ctx = DatabaseContext<AdminDatabaseContext>.GetContext())
            {
                var doc = new XmlDocument();
                doc.Load(configFile);
                // Source nodes are transformed relative to the config file's directory before
                // import; SQL is always imported, classes only when installClasses is true.
                Brareza.NS.Utilities.XmlUtils.TransformSourceNodes(doc, Path.GetDirectoryName(configFile), true);
                Brareza.NS.ItemManagement.ItemHelper.ImportSql(doc.DocumentElement);
                if (installClasses)
                    ItemHelper.ImportClasses(doc.DocumentElement, null);
            }
        }
        #region SecureString

        /// <summary>
        /// Copies each character into a new SecureString and locks it with MakeReadOnly; for "abc"
        /// three characters are appended, and an empty string yields an empty read-only instance.
        /// </summary>
        internal static SecureString StringToSecureString(string str)
        {

            if (str == null)
            {
                throw new ArgumentNullException("str");
            }
            var secureString = new SecureString();
            foreach (char c in str)
                secureString.AppendChar(c);
            secureString.MakeReadOnly();

            return secureString;
        }

        #endregion
    }
}
