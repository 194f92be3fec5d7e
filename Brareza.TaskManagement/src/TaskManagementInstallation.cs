/*
 * Installs, upgrades and uninstalls the product by overriding the ProductInstallation hooks and
 * chaining helper steps. Install runs the base install, repoints task service configuration
 * policies, launches an external Task Server setup built from a package item's location and a
 * program item's command line, sets an HTTP expiry on a virtual directory, registers a dependent
 * service and repairs task server filter references. The manifest hook also imports SQL objects,
 * rewrites schedule references and patches web.config. Upgrade removes old rollout policies,
 * resaves task item versions with versioning switched off, then runs three progress-tracked steps
 * whose names must match those estimated in OnMeasureUpgradeProduct. Many steps catch and log
 * their own exceptions; the policy update, the SQL object import and the three progress-context
 * upgrade steps do not, so their failures reach the caller.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Xml;
using System.Diagnostics;
using System.DirectoryServices;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using System.ServiceProcess;
using System.IO;
using Microsoft.Win32;
using Brareza.NS;
using Brareza.NS.ContextManagement;
using Brareza.NS.DataAccessLayer;
using Brareza.NS.Installation;
using Brareza.NS.ItemManagement;
using Brareza.NS.ItemManagement.DataAccessLayer;
using Constants = Brareza.TaskManagement.Constants;
using Brareza.NS.Logging;
using EventLog = Brareza.NS.Logging.EventLog;
using Brareza.NS.Serialization;
using Brareza.NS.StandardItems.Collection;
using Brareza.NS.StandardItems.Policies;
using Brareza.NS.StandardItems.Product;
using Brareza.NS.StandardItems.SoftwareDelivery;
using Brareza.NS.Utilities.AgentSite;
using Brareza.NS.Security;
using Brareza.TaskManagement.ClientTask.SiteServer;
using Brareza.TaskManagement.ClientTask.SiteServer.Policies;
using Brareza.TaskManagement.Common;
using Brareza.TaskManagement.DAL;
using Brareza.TaskManagement.UI;
using Brareza.TaskManagement.UI.Policies;
using Microsoft.Web.Administration;
using Guids = Brareza.TaskManagement.Constants.Guids;

namespace Brareza.TaskManagement
{
    using System.Runtime.InteropServices;
    using System.Xml.Serialization;

    /// <summary>
    /// Installation script for the Task Management product.
    /// </summary>
   
    [Guid( "35906eb4-6173-45b1-b7e9-f328ea89f905" )]
    public class TaskManagementInstallation : ProductInstallation
    {
        #region members

        /// <summary>
        /// Service name that InstallProduct passes to RegisterAgentSiteService, which registers it
        /// as a dependent of the agent site configuration.
        /// </summary>
        private const string ATRSHOST_SERVICE_NAME = "SellarixHost";
        /// <summary>
        /// Metabase path of the product's web root. The registry value "WebSite" under
        /// HKLM\SOFTWARE\Brareza replaces the default site-1 path when present; if the key or
        /// value is missing, the default is returned.
        /// </summary>
        protected String WebDirectory
        {
            get
            {
                string webdirectory = "IIS://LocalHost/W3SVC/1/Root/Brareza";

                RegistryKey RK1 = Registry.LocalMachine;
                RegistryKey RK2 = RK1.OpenSubKey( "SOFTWARE\\Brareza" );

                if( RK2 != null )
                {
                    string[] BrarezaKeys = RK2.GetValueNames();

                    // Value names are matched with an ordinal ==, so only a value named exactly
                    // "WebSite" in this casing replaces the default. The first match ends the
                    // loop.
                    foreach( string strValue in BrarezaKeys )
                    {
                        if( strValue == "WebSite" )
                        {
                            // The stored value is converted with ToString. InstallProduct appends
                            // "/TaskManagement" to the result to bind a DirectoryEntry.
                            webdirectory = RK2.GetValue( "WebSite" ).ToString();
                            break;
                        }
                    }
                }

                return webdirectory;
            }
        }

        /// <summary>
        /// Cache for InstallationPath. It stays null until the first read, and if the lookup
        /// returns null it stays null, so the next read queries again.
        /// </summary>
        static string _installPath;
        public static string InstallationPath
        {
            get
            {
                if( _installPath == null )
                {
                    // On first read, the folder is looked up from installer data by the product
                    // install GUID.
                    _installPath = Brareza.Common.MsiHelper.GetProductInstallationDirectory( Guids.ProductInstall );
                }
                return _installPath;
            }
        }

        /// <summary>
        /// Both categories are passed to EventLog.MeasureOperation by the credential-upgrade
        /// helpers further down.
        /// </summary>
        private const string ProfileCategory = "TaskManagementInstallation";
        private const string LogCategory = "TaskManagementInstallation";

        /// <summary>
        /// Package and program item GUIDs for the Task Server setup. RunTsSetup picks the
        /// installation pair or the uninstallation pair according to its bInstall argument.
        /// </summary>
        private static Guid TaskServerInstallationPackageGuid
        {
            get
            {
                return new Guid( "{840ec827-dbef-43d7-a3e5-71e96ca4944b}" );
            }
        }

        private static Guid TaskServerUninstallationPackageGuid
        {
            get
            {
                return new Guid( "{9849850e-a66c-4d94-9f9f-6599d31d0f97}" );
            }
        }

        private static Guid TaskServerInstallationProgramGuid
        {
            get
            {
                return new Guid( "9d5dc82a-86a4-4823-88cb-7e33b871afde" );
            }
        }

        private static Guid TaskServerUninstallationProgramGuid
        {
            get
            {
                return new Guid( "31a07c7a-824d-453a-880f-85be5d664cf4" );
            }
        }

        /// <summary>
        /// Loads the package item and returns its Location, which BuildTsSetupPath combines with
        /// the executable name. A load failure is logged as a warning and rethrown by the bare
        /// throw with its stack intact, so RunTsSetup's catch records it.
        /// </summary>
        private static string GetPackageFolder( Guid guidPackageItem )
        {
            string strResult;
            try
            {
                PackageItem pi = new PackageItem();
                pi.Load( guidPackageItem );
                strResult = pi.Location;
            }
            catch( Exception )
            {
                EventLog.ReportWarning( "Unable to get package location for package item: " + guidPackageItem );
                throw;
            }

            return strResult;
        }

        /// <summary>
        /// Follows the same pattern as GetPackageFolder, but for a program item's CommandLine: it
        /// logs a warning and rethrows to RunTsSetup.
        /// </summary>
        private static string GetPackageCmdline( Guid guidProgramItem )
        {
            string strResult;
            try
            {
                ProgramItem pi = new ProgramItem();
                pi.Load( guidProgramItem );
                strResult = pi.CommandLine;
            }
            catch( Exception )
            {
                EventLog.ReportWarning( "Unable to get commandline for program item: " + guidProgramItem );
                throw;
            }

            return strResult;
        }

        /// <summary>
        /// Splits the command line on single spaces and combines the first token with the package
        /// folder. Split always yields at least one element, so the first token is always used. For
        /// "setup.exe /q /x" and folder F, the result is Path.Combine(F, "setup.exe").
        /// </summary>
        private static string BuildTsSetupPath( string strPackageFolder, string strCmdLine )
        {
            string[] parts = strCmdLine.Split( ' ' );

            string strPath = "";
            if( parts.Length > 0 )
            {
                strPath = Path.Combine( strPackageFolder, parts[ 0 ] );
            }
            return strPath;
        }

        /// <summary>
        /// Rejoins every token after the first with single spaces. For "setup.exe /q /x" the loop
        /// builds "/q /x " and TrimEnd gives "/q /x"; a one-token line gives an empty string. A run
        /// of spaces yields empty tokens, so "a  b" becomes " b" with the leading space kept.
        /// </summary>
        private static string BuildTsSetupCmdLine( string strCmdLine )
        {
            string[] parts = strCmdLine.Split( ' ' );

            string strArgs = "";
            if( parts.Length > 1 )
            {
                for( int i = 1; i < parts.Length; i++ )
                {
                    strArgs += parts[ i ] + ' ';
                }
            }

            return strArgs.TrimEnd( ' ' );
        }

        /// <summary>
        /// Runs the Task Server install or uninstall program and blocks until it exits. It does
        /// nothing when there is no current NestedProgressContext, or when any context up the
        /// parent chain has the fixed GUID description checked below. Every exception, from item
        /// lookup to process start, is caught and logged as an error, so callers continue either
        /// way.
        /// </summary>
        private static void RunTsSetup( bool bInstall )
        {
            string strPath = "";
            string strArgs = "";

            try
            {
                NestedProgressContext currentContext = NestedProgressContext.CurrentContext;

                if( currentContext == null )
                {
                    EventLog.ReportInfo( "Running outside of SIM or DB configuration, skipping configuration of Task Server." );
                    return;
                }

                bool bNeedsExit = false;

                // Walks from the current context through ParentContext until the chain ends or a
                // description matches. The comparison ignores case.
                while( currentContext != null )
                {
                    EventLog.ReportVerbose( "TaskManagementInstallation::_runTsSetup(): context name is [" + currentContext.Description + "]." );

                    if( String.Compare( currentContext.Description, "{f9369133-974d-4105-b118-f6a092decdb2}", StringComparison.OrdinalIgnoreCase ) == 0 )
                    {
                        bNeedsExit = true;
                        break;
                    }

                    currentContext = currentContext.ParentContext;

                }

                if( bNeedsExit )
                {
                    EventLog.ReportInfo( "Database reconfiguration takes place, skipping configuration of Task Server." );
                    return;
                }

                EventLog.ReportInfo( "SIM installation takes place, will try to configure Task Server." );

                // Both lookups can throw. The catch below still logs strPath and strArgs, which
                // are empty if the failure happened before they were built.
                string packageFolder = GetPackageFolder( bInstall ? TaskServerInstallationPackageGuid : TaskServerUninstallationPackageGuid );
                string cmdline = GetPackageCmdline( bInstall ? TaskServerInstallationProgramGuid : TaskServerUninstallationProgramGuid );

                strPath = BuildTsSetupPath( packageFolder, cmdline );
                strArgs = BuildTsSetupCmdLine( cmdline );

                EventLog.ReportInfo( String.Format( "Starting Task Server installation, using package [{0}] with commandline [{1}].", strPath, strArgs ) );

                // Process.Start returns null when no new process is started; that case is turned
                // into an exception so the catch logs it.
                Process proc = Process.Start( strPath, strArgs );

                if( proc == null )
                {
                    throw new Exception( "Could not start process." );
                }

                EventLog.ReportInfo( "Installation of Task Server started, waiting for completion ..." );
                // Blocks the installer thread until the program ends. The completion message below
                // is logged whatever the process's exit code.
                proc.WaitForExit();

                EventLog.ReportInfo( "Installation of Task Server completed." );
            }
            catch( Exception ex )
            {
                EventLog.ReportError( String.Format( "Failed to run process [{0}] with commandline [{1}]. Exception: {2}", strPath, strArgs, ex.Message ) );
            }
        }

        /// <summary>
        /// Runs the base uninstall first, then the Task Server uninstall program through
        /// RunTsSetup(false).
        /// </summary>
        public override void UninstallProduct()
        {
            base.UninstallProduct();

            RunTsSetup( false );
        }

        /// <summary>
        /// The steps run in this order: base install, policy web-site update, Task Server setup,
        /// HTTP expiry, service registration, filter repair. The policy loop has no try block, so a
        /// failure there aborts every later step; each later step catches its own errors.
        /// </summary>
        public override void InstallProduct()
        {
            base.InstallProduct();

            // Update Task Service Configuration Policies to point to current Web Site
            IList<TaskServiceConfigurationPolicy> policies = TaskServiceConfigurationPolicy.GetPolicies(true);
            // Every policy returned by GetPolicies(true) updates its task servers' web site
            // setting.
            foreach (TaskServiceConfigurationPolicy policy in policies)
            {
                policy.UpdateTaskServersWebSite();
            }
            
            RunTsSetup( true );
            // Set the HTTP content expiration on the Task Management virtual directory.
            try
            {
                // Binds the metabase path from WebDirectory plus "/TaskManagement". RefreshCache
                // loads the properties before the value is set, and CommitChanges writes it back.
                // Any failure here, such as a missing directory, is logged as a warning.
                DirectoryEntry directoryEntry = new DirectoryEntry( WebDirectory + "/TaskManagement" );
                using( directoryEntry )
                {
                    directoryEntry.RefreshCache();
                    directoryEntry.Properties[ "HttpExpires" ].Value = "D, 0x1e13380";
                    directoryEntry.CommitChanges();
                }
            }
            catch( Exception ex )
            {
                EventLog.ReportException( EventLog.SEVERITY_WARNING, "Unable to set HttpExpires property on Task Management virtual directory.", ex );
            }

           

            // Registration runs before the filter repair, and its failures are logged inside the
            // helper.
            RegisterAgentSiteService(ATRSHOST_SERVICE_NAME);
            //Restore Task Server associated filter
            RestoreLostTaskServerAssociatedFilters();

        }

        /// <summary>
        /// Manifest-driven install hook. After the base handling it imports the sqlObject nodes
        /// under postInstallSqlObjects, then rewrites schedule references, patches web.config and
        /// calls UpdateSecurity, in that order. SelectNodes returns an empty list, not null, when
        /// the manifest has no such nodes.
        /// </summary>
        protected override void OnInstallProduct( XmlNode installationNode )
        {
            base.OnInstallProduct( installationNode );
            XmlNodeList sqlObjectManifestNodes = installationNode.SelectNodes( "postInstallSqlObjects/sqlObject" );
            ItemHelper.ImportSqlObjectNodes( sqlObjectManifestNodes );
            UpdateScheduleReferences();
            AddHttpHandlersToWebConfig();
           UpdateSecurity();
        }

        /// <summary>
        /// Wraps the single name in an array for AgentSiteSettings.RegisterDependentServices.
        /// Success and failure are both logged, and no exception escapes.
        /// </summary>
        private static void RegisterAgentSiteService(string name)
        {
            try
            {
                string[] servicenames = { name };
                AgentSiteSettings.RegisterDependentServices(servicenames);
                EventLog.ReportInfo(string.Format("Service {0} registered and marked as dependent for agent site configuration.", name));
            }
            catch (Exception ex)
            {
                EventLog.ReportException(string.Format("Error during service registration as Agent Site dependent: {0}", name), ex);
            }
        }


        private static void UpdateSecurity()
        {

        }

        protected override void OnInstallDefaultProductConfiguration(XmlNode configurationNode)
        {
            base.OnInstallDefaultProductConfiguration(configurationNode);
        }

        /// <summary>
        /// Makes sure the NS web.config has exactly one httpHandlers entry for
        /// BrarezaNSHttpHandler.aspx, matched case-insensitively by path. The file is only
        /// rewritten when the entry is missing, so repeated installs do not duplicate it. Every
        /// failure, including missing registry values or a missing httpHandlers node, is logged and
        /// not rethrown.
        /// </summary>
        private static void AddHttpHandlersToWebConfig()
        {
            try
            {
                // Resolves the NS install folder from HKLM. A missing key or InstallPath value
                // becomes an exception that the outer catch only logs.
                RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Brareza\eXpress\Notification Server");
                if (key == null)
                {
                    throw new Exception(@"Can't find install path for /Brareza/NS - SOFTWARE\Brareza\eXpress\Notification Server is not in the registry");
                }

                object nsInstallPathObject = key.GetValue("InstallPath");

                if (nsInstallPathObject == null)
                {
                    throw new Exception(@"There is no InstallPath value under SOFTWARE\Brareza\eXpress\Notification Server is not in the registry");
                }

                // For an InstallPath of X, the file read and later saved is X\Web\web.config.
                string webconfig = Path.Combine(nsInstallPathObject.ToString(), @"Web\web.config");

                XmlDocument doc = new XmlDocument();
                // With no resolver set, loading does not fetch external DTDs or entities that the
                // file refers to.
                doc.XmlResolver = null;
                doc.Load( webconfig );

                XmlNode httpHandlerNode = doc.SelectSingleNode("/configuration/system.web/httpHandlers" );

                if (httpHandlerNode == null)
                {
                    throw new Exception("Cannot find node /configuration/system.web/httpHandlers");
                }

                // Only the direct "add" children of httpHandlers are checked for the path.
                XmlNodeList list = httpHandlerNode.SelectNodes("add");

                bool found = false;

                foreach (XmlNode node in list)
                {
                    string path = Brareza.Diagnostics.Utility.XmlHelper.GetAttr(node, "path", String.Empty);

                    if (string.Compare( path, "BrarezaNSHttpHandler.aspx", StringComparison.OrdinalIgnoreCase ) == 0)
                    {
                        EventLog.ReportInfo("BrarezaNSHttpHandler is already in the web.config file");
                        found = true;
                        break;
                    }
                }

                if (!found)
                {
                    EventLog.ReportInfo("TaskManagementInstallation::AddHttpHandlersToWebConfig(): Unable to find BrarezaNSHttpHandler, adding it now");
                    XmlElement element = doc.CreateElement("add");
                    element.SetAttribute("verb", "*");
                    element.SetAttribute("path", "BrarezaNSHttpHandler.aspx");
                    element.SetAttribute("type", "Brareza.TaskManagement.UI.XmlCallback.BrarezaNSHttpHandler, Brareza");
                    element.SetAttribute("validate", "false");

                    // The new element is appended after any existing entries, and the whole
                    // document is saved back to the same path.
                    httpHandlerNode.AppendChild(element);
                    doc.Save(webconfig);

                    EventLog.ReportInfo("Successfully saved: " + webconfig);
                }
            }
            catch (Exception ex)
            {
                EventLog.ReportException("Failed to add http handlers.", ex);
            }
        }

        /// <summary>
        /// Resaves every item that is the child of a "taskschedulehint" reference and whose class
        /// derives from the TaskSchedule class, then reorients those references in SQL. A failure
        /// on one schedule is logged and skipped, a failure of the swap is logged only at verbose
        /// level, and any other failure goes to the outer handler.
        /// </summary>
        private static void UpdateScheduleReferences()
        {
            try
            {
                // Both database calls below run while this admin database context is open. It is
                // disposed after the swap.
                using (AdminDatabaseContext db = AdminDatabaseContext.GetContext())
                {
                    // The hint is matched through lower(), so any casing of "taskschedulehint"
                    // qualifies. The class filter goes through ClassBaseClass, so classes derived
                    // from the schedule base class are included.
                    Brareza.Common.Collections.Generic.Set<Guid> scheduleGuids = DatabaseAbilities.ExecuteGuidSet( @"select ir.[ChildItemGuid]
	from [dbo].[ItemReference] ir
	where lower( ir.[Hint] ) = 'taskschedulehint' and
		ir.[ChildItemGuid] in ( select i.[Guid] 
			from [dbo].[ItemClass] i
				where i.[ClassGuid] in (
					select cbc.[ClassGuid]" +
   // -- check that the base class is the TaskSchedule base class
							"\r\n\t\t\t\t\t\tfrom [dbo].[ClassBaseClass] cbc\r\n" +
							"\t\t\t\t\t\twhere cbc.[BaseClassGuid] = @ScheduleClassGuid ) )",
							16, "@ScheduleClassGuid", typeof(TaskSchedule).GUID );

                    EventLog.ReportInfo("Updating schedule references: " + scheduleGuids.Count );
                    foreach (Guid scheduleGuid in scheduleGuids)
                    {
                        try
                        {
                            // Each schedule is loaded and saved in its own try, so one failure
                            // does not stop the rest.
                            TaskSchedule schedule = Item.GetItem<TaskSchedule>( scheduleGuid );
                            EventLog.ReportInfo("Updating schedule: " + schedule);
                            schedule.Save();
                            EventLog.ReportInfo("Schedule updated: " + schedule.Name);
                        }
                        catch (Exception ex)
                        {
                            EventLog.ReportException("Failed to update references for schedule: " + scheduleGuid, ex);
                        }
                    }

                    try
                    {
                        // The UPDATE swaps parent and child on each schedule-child row that has no
                        // reverse row with the same hint, found by the LEFT JOIN matching nothing.
                        // SQL Server computes both assignments from the old values, so the swap is
                        // exact. The DELETE then removes rows whose child is still a schedule,
                        // which are the ones that already had a reverse row. Example: task T to
                        // schedule S with no S-to-T row becomes S to T; if S to T already existed,
                        // the T-to-S row is deleted.
                        DatabaseAbilities.ExecuteNonQuery( @"UPDATE ItemReference SET ItemReference.ChildItemGuid = ItemReference.ParentItemGuid, ItemReference.ParentItemGuid = ItemReference.ChildItemGuid
    FROM [ItemReference]
    LEFT JOIN [ItemReference] ir ON ir.ChildItemGuid = ItemReference.ParentItemGuid AND ir.ParentItemGuid = ItemReference.ChildItemGuid AND ir.Hint = ItemReference.Hint
    WHERE LOWER( [ItemReference].[Hint] ) = 'taskschedulehint' AND
          [ItemReference].[ChildItemGuid] IN 
          ( SELECT i.[Guid] FROM [dbo].[ItemClass] i
            WHERE i.[ClassGuid] IN 
             ( SELECT cbc.[ClassGuid]
               FROM [dbo].[ClassBaseClass] cbc
               WHERE cbc.[BaseClassGuid] = @ScheduleClassGuid ) ) AND
          ir.ChildItemGuid IS NULL					" + "\r\n\r\n" + @"    DELETE ir FROM ItemReference ir
    WHERE LOWER( ir.[Hint] ) = 'taskschedulehint' AND
          ir.[ChildItemGuid] IN 
          ( SELECT i.[Guid] FROM [dbo].[ItemClass] i
            WHERE i.[ClassGuid] IN 
            ( SELECT cbc.[ClassGuid]
              FROM [dbo].[ClassBaseClass] cbc
              WHERE cbc.[BaseClassGuid] = @ScheduleClassGuid ) )",
                            "@ScheduleClassGuid", typeof(TaskSchedule).GUID );
                    }
                    catch (Exception ex)
                    {
                        // This failure is reported only when verbose logging is on; otherwise it
                        // is dropped.
                        if (EventLog.IsVerbose)
                        {
                            EventLog.ReportException(EventLog.SEVERITY_VERBOSE, "Error swapping schedule references.", ex);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                EventLog.ReportException("Failed to update schedule references.", ex);
            }
        }

        /// <summary>
        /// Upgrade hook. After the base upgrade it removes old rollout policies and resaves task
        /// item versions, then runs three progress-tracked steps. Only the first two stages catch
        /// their exceptions; errors in the progress steps reach the caller.
        /// </summary>
        protected override void OnUpgradeProduct(XmlNode installationNode)
        {
            base.OnUpgradeProduct(installationNode);

            Guid wizardItem = new Guid("{13df4df8-3ea5-4750-9c1c-81d7b080d599}");
            // This is the same GUID value as TaskServerInstallationProgramGuid. Both items are
            // cleaned against the same otherItems list.
            Guid detailsItem = new Guid("{9d5dc82a-86a4-4823-88cb-7e33b871afde}");
            Guid[] otherItems = new Guid[] { new Guid("{37c2897d-09e7-46f5-a6ea-67615493f2e1}"), new Guid("{df18f1bc-bce9-4ab6-894f-b2bbe494ce83}") };

            try
            {
                EventLog.ReportVerbose("Deleting old upgrade policies for Task Server");
                ProductInstallationHelper.DeleteOldRolloutPolicies(ProductGuid, wizardItem, otherItems);
                ProductInstallationHelper.DeleteOldRolloutPolicies(ProductGuid, detailsItem, otherItems);

                EventLog.ReportVerbose("Deleting old upgrade policies for Task Server complete");
            }
            catch (Exception ex)
            {
                EventLog.ReportException("Failed to update old policies for Task Server.", ex);
            }


            try
            {
                // This is a static switch. The finally block resets it even when
                // UpgradeTaskCredentials throws, so later saves are versioned again.
                VersionItem.IsVersioningDisabled = true;
                UpgradeTaskCredentials();
            }
            catch (Exception exception)
            {
              EventLog.ReportException("An exception has occurred while updating legacy tasks.", exception);
            }
            finally
            {
                VersionItem.IsVersioningDisabled = false;
            }

            // Each Execute name must match an EstimateWork key in OnMeasureUpgradeProduct, so
            // renaming one means renaming the other.
            using (NestedProgressContext.Execute("UpdateDistributionPoints", "Update package distribution points."))
            {
                ProductInstallationHelper.UpdateDistributionPoints(Guids.Product);
            }

            using (NestedProgressContext.Execute("UpdateVirtualApplications", "Remove Basic Authentication from TS virtual applications."))
            {
                RemoveBasicAuthentication();
            }

            using (NestedProgressContext.Execute("MigrateDataForTaskSummary", "Migrating Started/NotStarted data for task summary"))
            {
                // The migration runs only in Server serialization mode; in any other mode the step
                // completes without work.
                if (SerializationContext.IsMode(SerializationMode.Server))
                {
                    DataAccessLayer<TaskSummaryData>.Instance.MigrateDataForTaskSummary();
                }
            }

        }
        #region Private Methods
        /// <summary>
        /// Removes Basic Auth from IIS Virtual Application
        /// </summary>
        private void RemoveBasicAuthentication()
        {
            //Get the name of the virtual application from the DB
            string url = Brareza.NS.Configuration.Core.BrarezaWebSite;
            // Derives the IIS configuration path from the site URL. For example,
            // ".../Root/Brareza" becomes NSSiteName + "/Brareza/ClientTaskServer", because the 5
            // characters after the index keep the "/" that follows "root". If "/root/" is absent,
            // IndexOf gives -1 and Substring starts at 4, so the path is wrong. Changes are
            // committed only when basic authentication is currently enabled.
            if (!string.IsNullOrEmpty(url))
            {
                using (ServerManager serverManager = new ServerManager())
                {
                    // Get the ApplicationHost.config file
                    Microsoft.Web.Administration.Configuration config = serverManager.GetApplicationHostConfiguration();

                    // Get the system.webServer/security/authentication/basicAuthentication section in the configuration
                    // Specify the path to our virtual application.
         ConfigurationSection authenticationSection = config.GetSection("system.webServer/security/authentication/basicAuthentication", AgentSiteSettings.NSSiteName + url.Substring(url.ToLower().IndexOf("/root/") + 5) + "/ClientTaskServer");

                    // Find if BasicAuth is enabled on the 'system.webServer/security/authentication/basicAuthentication'
                    if (Convert.ToBoolean(authenticationSection["enabled"]) == true)
                    {
                        EventLog.ReportInfo("Removing Basic Authentication from ClientTaskServer IIS virtual application.");

                        // Disable BasicAuth on the 'system.webServer/security/authentication/basicAuthentication'
                        authenticationSection["enabled"] = false;

                        // Commit the configuration change to a configuration file
                        serverManager.CommitChanges();
                    }
                }
            }
            else
            {
                // A null or empty BrarezaWebSite takes this branch, and only a verbose message is
                // logged.
                EventLog.ReportVerbose("ClientTaskServer IIS virtual application does not exists.");
            }
        }
        #endregion
        /// <summary>
        /// Reserves progress units for the named upgrade steps: 5 for distribution points and 1
        /// each for the other two. The names match the Execute calls in OnUpgradeProduct.
        /// </summary>
        protected override void OnMeasureUpgradeProduct(XmlNode installationNode)
        {
            base.OnMeasureUpgradeProduct(installationNode);

            // Update all distributed packages. This operation will replicate all smallest-package-update packages on to all the distribution points
            NestedProgressContext.EstimateWork( "UpdateDistributionPoints", 5 );
            NestedProgressContext.EstimateWork("UpdateVirtualApplications", 1);
            NestedProgressContext.EstimateWork("MigrateDataForTaskSummary", 1);
        }

        #region Task Upgrade

        /// <summary>
        /// Resaves all versions of items in three fixed classes and returns the total saved, summed
        /// over the ResaveTaskItems calls. The operation is null-checked before any result is
        /// attached.
        /// </summary>
        private static int UpgradeTaskCredentials()
        {
            Guid[] taskClassGuids = new Guid[] {
        	    new Guid("{4f1b9b32-b5c6-4d83-8992-f73582217aac}"),
				new Guid("{2e0a6f75-ed5b-46e0-8fb7-4827ac0165b2}"),
				new Guid("{29cf22f6-b869-4dec-b101-0f5fdf99fdbf}")
				};


            int versionsReconfigured = 0;
            using (EventLog.IMeasureOperation operation = EventLog.MeasureOperation(EventLog.SEVERITY_VERBOSE, "UpgradeTaskCredentials()", LogCategory, ProfileCategory))
            {
                foreach (Guid taskClassGuid in taskClassGuids)
                    versionsReconfigured += ResaveTaskItems(taskClassGuid);
                if (operation != null) operation.AttachResult("Versions reconfigured", versionsReconfigured);
            }

            return versionsReconfigured;
        }

        /// <summary>
        /// Collects the GUIDs of all items of one class and sums SaveVersionsForItem over them.
        /// When the operation exists, the item count and the saved count are attached to it.
        /// </summary>
        private static int ResaveTaskItems(Guid itemClassGuid)
        {
            int versionsSaved = 0;
            using (EventLog.IMeasureOperation operation = EventLog.MeasureOperation(EventLog.SEVERITY_VERBOSE, "ResaveTaskItems( " + itemClassGuid + " )", LogCategory, ProfileCategory))
            {
                if (operation != null) operation.AttachProfilerParameter("itemClassGuid", itemClassGuid);

                Brareza.Common.Collections.Generic.ISet<Guid> itemGuids = ItemHelper.GetItemGuidsByClassAsSet(itemClassGuid);

                foreach (Guid itemGuid in itemGuids)
                    versionsSaved += SaveVersionsForItem(new NSItemGuid(itemGuid));

                if (operation != null)
                {
                    operation.AttachResult("Items found", itemGuids.Count);
                    operation.AttachResult("Versions saved", versionsSaved);
                }
            }
            return versionsSaved;
        }

        /// <summary>
        /// Saves every version of one item and counts the successes. A failing version save is
        /// logged at verbose level and skipped. A failure while loading or enumerating the versions
        /// ends the method with the count reached. Example: four versions where one save fails
        /// return 3.
        /// </summary>
        private static int SaveVersionsForItem(NSItemGuid nsItemGuid)
        {
            int versionsSaved = 0;
            using (EventLog.IMeasureOperation operation = EventLog.MeasureOperation(EventLog.SEVERITY_VERBOSE, "SaveVersionsForItem( " + nsItemGuid + " )", LogCategory, ProfileCategory))
            {
                if (operation != null) operation.AttachProfilerParameter("nsItemGuid", nsItemGuid);

                try
                {
                    ICollection<IItemVersion> versions = VersionItem.GetVersions(nsItemGuid);

                    if (operation != null) operation.AttachResult("Versions found", versions.Count);

                    foreach (IItemVersion version in versions)
                    {
                        try
                        {
                            version.Save();
                            versionsSaved++;
                        }
                        catch (Exception exception)
                        {
                            EventLog.ReportVerbose(String.Format("Exception has occurred while saving version [{0}]. Exception: [{1}]", version.VersionGuid, exception));
                        }
                    }
                }
                catch (Exception exception)
                {
                    EventLog.ReportVerbose(String.Format("Exception has occurred while loading versions for item [{0}]. Exception: [{1}]", nsItemGuid != null ? nsItemGuid.ToString() : "null", exception));
                }

                if (operation != null) operation.AttachResult("Versions saved", versionsSaved);
            }

            return versionsSaved;
        }


        /// <summary>
        /// Restores task servers' associated filter if it was damaged during upgrade
        /// </summary>
        public static void RestoreLostTaskServerAssociatedFilters()
        {
            // Phase one finds each item of the fixed task server class that has no
            // "associatedfilter" reference. It loads the item without cache, attaches its lost
            // filter if one is found or creates a new filter otherwise, and saves it. The try
            // wraps the whole loop, so one failing server ends this phase for the servers after
            // it.
            try
            {

                EventLog.ReportInfo("TaskManagementInstallation: restoring task server associated filters... ");
                Guid tsClassGuid = new Guid("2ef03107-5954-40ea-b430-cc9f479de2ca");
                Brareza.Common.Collections.Generic.ISet<Guid> tsGuids = ItemHelper.GetItemGuidsByClassAsSet(tsClassGuid);
                foreach (Guid tsGuid in tsGuids)
                {
                    // check if ts associated filter is damaged
                    List<ItemReferenceRow> tsAssociatedFilterRef = DataAccessLayer<ItemDataAccessLayer>.Instance.spGetItemReferences(tsGuid, Guid.Empty, "associatedfilter");
                    if (tsAssociatedFilterRef == null || tsAssociatedFilterRef.Count == 0)
                    {
                        // An item that is not a TaskServiceResource becomes null through the as
                        // cast and is skipped.
                        TaskServiceResource ts = Item.GetItem(tsGuid, ItemLoadFlags.NoCache) as TaskServiceResource;
                        if (ts != null)
                        {
                            Guid existingFilter = ts.FindLostAssociatedFilter();
                            // Guid.Empty from FindLostAssociatedFilter means there is no reusable
                            // filter, so a new one is created instead.
                            if (existingFilter != Guid.Empty)
                            {
                                ts.AttachAssociatedFilter(existingFilter);
                                EventLog.ReportInfo("TaskManagementInstallation: restored task server " + tsGuid + " associated filter " + existingFilter);
                            }
                            else
                            {
                                ts.CreateAssociatedFilter();
                                EventLog.ReportInfo("TaskManagementInstallation: created new associated filter for task server " + tsGuid);
                            }
                            ts.Save();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                EventLog.ReportException("TaskManagementInstallation.RestoreLostTaskServerAssociatedFilters: ", ex);
            }

            // remove unused filters
            try
            {
                // Phase two runs even if phase one failed. Under a fixed folder, it takes filters
                // of the explicit-resource collection class whose invariant name ends with
                // "Managed Task Agents" and deletes those with no references. EndsWith here is
                // case-sensitive.
                EventLog.ReportInfo("TaskManagementInstallation: removing orphan task server filters... ");
                Guid managedTaskAgentsFilterFolderGuid = new Guid("{bdcfa6d4-8239-4279-9711-71043968674c}");
                Brareza.Common.Collections.Generic.ISet<Guid> childFilters = Folder.GetChildrenByClassSet(managedTaskAgentsFilterFolderGuid, typeof(NSDataSrcBasedWithExplicitResourceCollection).GUID);
                foreach (Guid childFilter in childFilters)
                {
                    string itemName = Item.GetInvariantName(childFilter);
                    if (itemName.EndsWith("Managed Task Agents"))
                    {
                        List<ItemReferenceRow> references = DataAccessLayer<ItemDataAccessLayer>.Instance.spGetItemReferences(Guid.Empty, childFilter, null);
                        if (references == null || references.Count == 0)
                        {
                            try
                            {
                                // Delete failures are logged at info level, and the loop moves on
                                // to the next filter.
                                Item.DeleteItem(childFilter);
                            }
                            catch (Exception ex)
                            {
                                EventLog.ReportInfo("TaskManagementInstallation.RestoreLostTaskServerAssociatedFilters: unable to delete filter " + childFilter + ". " + ex.Message);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                EventLog.ReportException("TaskManagementInstallation.RestoreLostTaskServerAssociatedFilters: ", ex);
            }

        }


        #endregion


    }
     


    #endregion
   
}
