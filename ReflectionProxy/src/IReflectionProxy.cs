/*
 * Defines the WCF service contract that Program hosts on a named pipe and ReflectionProxy
 * implements. No member is marked one-way, so each call gets a reply and passes through Proxy's
 * request counting on the way in and on the way out. The operations cover backup and restore of NS
 * data, licensing queries, KMS key import and export, core settings, and service and database
 * configuration during installation.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;

namespace ReflectionProxy
{
    [ServiceContract]
    public interface IReflectionProxy
    {

        [OperationContract]
        string GetCurrentRepositoryPath();

        [OperationContract]
        string GetNSDataToRestore(string repositoryPath, string password);

        /// <summary>
        /// Returns a task Guid; the implementation's PollProgress and CancelBackupRestoreTask take
        /// such a Guid to query or stop that task.
        /// </summary>
        [OperationContract]
        Guid PeformNSDataBackup(string repository, string password, Guid groupGuid, List<Guid> providers, List<Guid> content);

        [OperationContract]
        Guid PeformNSDataRecovery(string repository, string password, List<Guid> providers, List<Guid> content);

        [OperationContract]
        string PollProgress(Guid taskGuid);

        [OperationContract]
        void CancelBackupRestoreTask(Guid taskGuid);

        [OperationContract]
        string GetAvailableBackupProviders();

        [OperationContract]
        string GetLicenses();
        
        [OperationContract]
        void ReinitLicenes();
        
        [OperationContract]
        int ImportKMSKeys(string path, string password);
        
        [OperationContract]
        int ExportKMSKeys(string path, string password);


        [OperationContract]
        void SetCoreSettingString(string settingName, string value);

        [OperationContract]
        void SetCoreSettingStringEx(string settingName, string value);

        /// <summary>
        /// Credentials arrive as one serializable object; the implementation splits them into
        /// DomainAndUsername and Password.
        /// </summary>
        [OperationContract]
        void ConfigureServices(Brareza.NS.Installation.InstallationCredential credentials);

        [OperationContract]
        void ConfigureDatabase(Brareza.NS.Installation.InstallationCredential credentials, string server, string dbname, int timeout);

        [OperationContract]
        void ConfigureDatabaseReporting(Brareza.NS.Installation.InstallationCredential credentials, string server, string dbname);

        [OperationContract]
        void InstallSqlClassNodes(string configFile, bool installClasses);
    }

}
