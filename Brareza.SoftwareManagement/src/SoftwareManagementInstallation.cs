/*
 * Installs, upgrades and uninstalls the software management product by overriding the base product
 * installation hooks, and each override calls its base hook before doing its own work.
 * Installation converts legacy product filters, imports post-install SQL objects from the
 * installation XML, adds inventory data classes to a replication rule, raises the package
 * repository session timeout, and registers a merging resource type key. Failures in the last
 * three of those steps are logged as warnings rather than stopping the install. Upgrade schedules
 * a delayed policy fixup, and uninstall clears the merging key registration.
 */
using System;
using System.Xml;
using Brareza.SoftwareManagement.Constants;
using Brareza.NS;
using Brareza.NS.ItemManagement;
using Brareza.NS.Replication.Hierarchy;
using Brareza.NS.ResourceManagement;
using Brareza.Common;
using Brareza.NS.Logging;
using Brareza.Resource;
using System.Linq;
using Brareza.SoftwareManagement.Resources;
using Brareza.SoftwareManagement.SDK;
using Brareza.SoftwareManagement.SoftwareDelivery;


namespace Brareza.SoftwareManagement
{
    [System.Runtime.InteropServices.GuidAttribute("c64d0eb9-b791-445c-ae96-3778de430f1e")]
    public class SoftwareManagementInstallation : NS.StandardItems.Product.ProductInstallation
    {
        /// <summary>
        /// Caches the install directory. A null or empty lookup result is not kept, so the next
        /// read of InstallationPath looks it up again.
        /// </summary>
        private static String _installPath;
        public static String InstallationPath
        {
            get
            {
                if (String.IsNullOrEmpty(_installPath))
                {
                    _installPath = MsiHelper.GetProductInstallationDirectory(Guids.ProductInstall);
                }

                return _installPath;
            }
        }

        protected override void OnInstallProductWebs(XmlNode installationNode)
        {
            // Runs before the base web installation, so the icons directory exists before that
            // base work begins.
            SoftwareComponentResource.EnsureAppIconsDirExists();

            base.OnInstallProductWebs(installationNode);
        }

        protected override void OnInstallProduct(XmlNode installationNode)
        {
            base.OnInstallProduct(installationNode);

            // convert legacy software product filters
            ConvertLegaceSoftwareProductFilters();

            // post install sql objects
            XmlNodeList postInstallappSqlNodes = installationNode.SelectNodes(@"postInstallSqlObjects/sqlObject");
            // The SQL objects come from the postInstallSqlObjects/sqlObject children of the
            // installation node, and they are imported after the legacy filter conversion.
            ItemHelper.ImportSqlObjectNodes(postInstallappSqlNodes);

            // Extend the NS Computer Replication Rule to replicate SWInventory data as a transferData class
            ResourceDataHierarchyRule ruleResource;
            // The rule is loaded writeable. When it cannot be loaded, only a warning is logged and
            // the install carries on.
            if (Item.TryGetItem(new Guid("75092a53-fe9e-4dc7-be47-52ce1475a6ce"), ItemLoadFlags.WriteableIgnoreAll, out ruleResource))
            {
                // Add SWSummmaryItemResource
                Guid swInventoryResGuid = new Guid("A51C1D4C-44EF-4396-A726-510199F6334B");
                // Each Contains check keeps a reinstall from adding the same data class twice. All
                // four additions are saved together by the single Save below.
                if (!ruleResource.DataClasses.Contains(swInventoryResGuid))
                    ruleResource.DataClasses.Add(swInventoryResGuid);

                // Add SWInventoryResource
                swInventoryResGuid = new Guid("491218BB-6D8B-44B6-A3B9-127E9E428077");
                if (!ruleResource.DataClasses.Contains(swInventoryResGuid))
                    ruleResource.DataClasses.Add(swInventoryResGuid);

                // Add SWInventoryItemResource
                swInventoryResGuid = new Guid("9AD97065-1993-43C3-979D-D0621D66B6F0");
                if (!ruleResource.DataClasses.Contains(swInventoryResGuid))
                    ruleResource.DataClasses.Add(swInventoryResGuid);

                // Add SWCustomInventoryResource
                swInventoryResGuid = new Guid("8dfc7d01-d2c6-4b6a-9228-27f3b5ce28eb");
                if (!ruleResource.DataClasses.Contains(swInventoryResGuid))
                    ruleResource.DataClasses.Add(swInventoryResGuid);

                ruleResource.Save();
            }
            else
            {
                EventLog.ReportWarning("Failed to load NS computer resource replication rule.  Software summary data may not replicate up the hierarchy by default.");
            }

            //update the session timeout to a minimum of 600 for deployment using a connection that is limited to less than 8 KB/Sec (56Kps)
            try
            {
                PackageRepositoryConfig config = null;
                if (PackageRepositoryConfig.TryGetItem(Guids.PackageRepositoryConfig, ItemLoadFlags.WriteableIgnoreAll, out config))
                {
                    string folder = config.RepositoryUNC;
                    // The rearrangement runs for the repository folder before the timeout check
                    // and whatever the timeout's value is. Its returned count only goes to the
                    // verbose log.
                    EventLog.ReportVerbose(NS.StandardItems.SoftwareDelivery.SWDSupport.RearrangePackageSharesForPackagesUnderFolder(folder) + " package items were marked for group root rearrangement." + "Package folder: '" + folder + "'.");
                   
                    // Raises the timeout to at least 600: "300" or an empty value becomes "600",
                    // while "900" is left alone and not saved. A non-numeric value makes int.Parse
                    // throw, and the catch below turns that into a warning with nothing saved.
                    if (String.IsNullOrEmpty(config.SessionTimeout) || (int.Parse(config.SessionTimeout) < 600))
                    {
                        config.SessionTimeout = "600";
                        config.Save();
                    }
                }
            }
            catch (Exception e)
            {
                EventLog.ReportWarning(String.Format("Failed to load Package Repository Config to update session timeout. {0}", e));
            }

            // register the SMFResourceTypeKey as merging item
            try
            {
                // A failure here is logged as a warning, so it does not abort the remaining
                // install step.
                ResourceKeyHelper.AddMergingResourceTypeKey(ResourceTypes.Company, Guids.SMFResourceTypeKeyItemGuid);
            }
            catch (Exception e)
            {
                EventLog.ReportWarning(string.Format("Failed to register SMFResourceTypeKey as merging item. error:{0}", e));
            }

            SoftwareManagementHelper.DeleteNonLoadableDataProviderPluginTasks("Brareza.WPSProvider.Plugin");
        }

        protected override void OnUpgradeProduct(XmlNode installationNode)
        {
            base.OnUpgradeProduct(installationNode);

            EventLog.ReportInfo("Registering Delayed Activity for MDP fixup");
            // The fixup is scheduled for the current UTC time, after the base upgrade has
            // finished.
            SwdTaskBasedPolicyFixup.Schedule(DateTime.UtcNow);
        }

        protected override void OnUninstallProduct(XmlNode installationNode)
        {
            base.OnUninstallProduct(installationNode);

            try
            {                
                // un-register the SMFResourceTypeKey as merging item
                ResourceKeyHelper.ClearMergingResourceTypeKey(ResourceTypes.Company, Guids.SMFResourceTypeKeyItemGuid);
            }
            catch (Exception e)
            {
                EventLog.ReportWarning(string.Format("Failed to register SMFResourceTypeKey as merging item. error:{0}", e));
            }
        }
        // convert legacy software product filters
        private void ConvertLegaceSoftwareProductFilters()
        {
            EventLog.ReportInfo("Converting legacy software product filters.");
            var dataAccess = new InventoryDataAccessImp();

            // ToList materializes the filters, so the list is counted and filtered without
            // enumerating the query again.
            var legacyFilters = dataAccess.GetLegacySoftwareProductFilters().ToList();
            EventLog.ReportInfo(string.Format("{0} legacy filters read.", legacyFilters.Count()));
            // When no legacy filters are read, nothing is created and the legacy table is left
            // untouched.
            if (legacyFilters.Count>0)
            {
                // The existing filters' product GUIDs are sorted so that BinarySearch can test
                // membership, and a negative result means the GUID is absent. For example, with
                // existing {A, C}, legacy filters for A, B and C create only B, so a rerun does
                // not duplicate filters.
                var newfilterGuids = dataAccess.GetSoftwareProductFilters().Select(filter => filter.ProductGuid).ToList();
                newfilterGuids.Sort();
                ProductManagementInternal.CreateProductFilters(legacyFilters.Where(filter => (newfilterGuids.BinarySearch(filter.ProductGuid) < 0)));

                // Copies the legacy table into Inv_SoftwareProductFilter_Backup and then empties
                // it, but only when the legacy table exists and no backup exists yet. SELECT INTO
                // cannot target an existing table, and the guard also keeps the first backup from
                // being replaced.
                using (var dbContext = Database.DatabaseContext<NS.ContextManagement.AdminDatabaseContext>.GetContext())
                using (
                    var command =
                        dbContext.CreateCommand(
                            "IF EXISTS (SELECT id FROM sysobjects WHERE [name] = 'Inv_SoftwareProductFilter') AND NOT EXISTS (SELECT id FROM sysobjects WHERE [name] = 'Inv_SoftwareProductFilter_Backup')\r\n" +
                            "begin\r\n" +
                            "	Select * Into Inv_SoftwareProductFilter_Backup From Inv_SoftwareProductFilter\r\n" +
                            "	delete from Inv_SoftwareProductFilter\r\n" +
                            "end"))
                {
                    command.ExecuteScalar();
                }
                EventLog.ReportInfo("Converting legacy software product filters completed.");
            }
        }
    }
}
