/*
 * Drives the core solution's install and upgrade through overrides of ProductInstallation. Upgrade
 * steps run in a fixed order, each inside a named NestedProgressContext whose name must match a
 * weight registered in the matching measure override. The agent package migration hides the old
 * package and clones its visible programs into the new package. It then repoints advertisements
 * using an old-to-new program guid map that the copy step extends. Most steps catch and log their
 * own failures, so one bad item or step does not stop the rest. After the upgrade, resource type
 * hierarchy views are regenerated and unfiled shared schedules are moved into their home folder.
 */
using System;
using System.Collections.Generic;
using Brareza.NS;
using Brareza.NS.ItemManagement;
using Brareza.NS.Messaging;
using Brareza.NS.DataAccessLayer;
using System.Data;
using System.Xml;
using System.Runtime.InteropServices;
using Brareza.NS.Logging;
using Brareza.Common;
using Brareza.Resource;
using Brareza.NS.StandardItems.SoftwareDelivery;
using Brareza.NS.StandardItems.SoftwareDelivery.DataAccessLayer;
using Brareza.NS.ResourceManagement;
using Brareza.NS.Scheduling;
using Brareza.NS.ResourceManagement.DataAccessLayer;
using Brareza.NS.Configuration;
using Brareza.NS.ContextManagement;
using Brareza.NS.StandardItems.Collection;
using Brareza.NS.Installation;
using Brareza.NS.Security;
using Brareza.NS.Exceptions;

namespace Brareza.NS.StandardItems.Product
{
	#region CoreSolutionUpdate
	/// <summary>
	/// Registered under a fixed guid and internal, so it is reached only through the
	/// ProductInstallation machinery rather than by name from other assemblies.
	/// </summary>
	[GuidAttribute("9E8A07EC-E916-41A2-A5EF-9BD2320A9E91")]
	internal class CoreSolutionUpgrade : ProductInstallation
	{
		/// <summary>
		/// The base upgrade runs first, then each step in turn. The step names here are the same
		/// strings weighted in OnMeasureUpgradeProduct, so renaming one means renaming both.
		/// </summary>
		protected override void OnUpgradeProduct(XmlNode updateNode)
		{
			base.OnUpgradeProduct(updateNode);

			// This runs before any progress context opens, so it has no weight of its own in the
			// progress estimate.
			CoreSolutionHelper.FixAgentWeb();

			using (NestedProgressContext.Execute("RemoveLegacyPackageVirtualDirectories", "Remove package virtual directories under the old location."))
			{
				CoreSolutionHelper.RemoveLegacyPackageVirtualDirectories();
			}

			using (NestedProgressContext.Execute("UpdateAgentInstallPackage", "Update Agent installation package."))
			{
				UpdateAgentInstallPackage();
			}

			using (NestedProgressContext.Execute("UpdateAgentRolloutPolicies", "Update Agent and Package Server rollout policies."))
			{
				UpdateRolloutPolicies();
			}

			using (NestedProgressContext.Execute("UpdateDistributionPoints", "Update package distribution points."))
			{
				// Failures here are not caught in this method, so they leave OnUpgradeProduct and
				// skip the remaining steps.
				ProductInstallationHelper.UpdateDistributionPoints(Core.ProductGuid);
			}

			using (NestedProgressContext.Execute("UpdateDbSchemaVersion", "Write database schema version"))
			{
				CoreSolutionHelper.WriteDbSchemaVersion();
			}

			using (NestedProgressContext.Execute("ClearEditableResourceAssociationTypeReverseDisplayName", "Clear resource association's reverse display name"))
			{
				this.ClearEditableResourceAssociationTypeReverseDisplayName();
			}

			using (NestedProgressContext.Execute("ResaveDataClasses", "Resave all data class items."))
			{
				// this must be called after the resource types are resaved
				CoreSolutionHelper.ResaveDataClasses();
			}
		}

		public override void InstallProduct()
		{
			// The whole base install runs inside a security installation context that is disposed
			// when the install returns or throws.
			using (SecurityInstallationContext.CreateContext(true))
			{
				base.InstallProduct();
			}
		}

		protected override void OnInstallProductPostDatabase(XmlNode installationNode)
		{
			base.OnInstallProductPostDatabase (installationNode);

			// The name matches the single unit of work estimated in
			// OnMeasureInstallProductPostDatabase.
			using (NestedProgressContext.Execute("ResaveResourceTypes", "Resave all resource types."))
			{
				CoreSolutionHelper.ResaveResourceTypes();
			}

		}

		protected override void OnMeasureInstallProductPostDatabase(XmlNode installationNode)
		{
			base.OnMeasureInstallProductPostDatabase (installationNode);

			NestedProgressContext.EstimateWork("ResaveResourceTypes", 1);
		}

		/// <summary>
		/// These weights cover the seven upgrade steps: 1+5+2+5+1+1+1 = 16 units. For example,
		/// UpdateAgentInstallPackage and UpdateDistributionPoints each account for 5 of the 16.
		/// </summary>
		protected override void OnMeasureUpgradeProduct(XmlNode installationNode)
		{
			base.OnMeasureUpgradeProduct (installationNode);
			
			// estimate granular progress
			NestedProgressContext.EstimateWork("RemoveLegacyPackageVirtualDirectories", 1);
			NestedProgressContext.EstimateWork("UpdateAgentInstallPackage", 5);
			NestedProgressContext.EstimateWork("UpdateAgentRolloutPolicies", 2);
			NestedProgressContext.EstimateWork("UpdateDistributionPoints", 5);
			NestedProgressContext.EstimateWork("UpdateDbSchemaVersion", 1);
			NestedProgressContext.EstimateWork("ClearEditableResourceAssociationTypeReverseDisplayName", 1);
			NestedProgressContext.EstimateWork("ResaveDataClasses", 1);
		}

		protected override void OnInstallProduct_AccountManagement(XmlNode installationNode)
		{
			// The helper is initialized before the base account setup, then initialized again
			// below so that it sees the accounts created in between.
			AccountManagementUpgradeHelper accountManagementUpgradeHelper = new AccountManagementUpgradeHelper();
			accountManagementUpgradeHelper.Initialize();

			base.OnInstallProduct_AccountManagement (installationNode);            
            CoreSolutionHelper.CreateDefaultAccountManagementItems();

			// Update SecurityTrustee DBTrustee classes for predefined SecurityTrustee items
			// For these, always create DBTrustee's (independent of existing account
			// settings)
			accountManagementUpgradeHelper.UpgradeRolesAndTrustees(true);
            CoreSolutionHelper.UpdateCurrentUserSecurityTrusteeSid();
			
            // Properly get accounts
			accountManagementUpgradeHelper.Initialize();

			// Create remaining trustees (except for current user) - Note: Pass in 
			// createAllTrustees to false to create only trustees that are not user
			// accounts.
			accountManagementUpgradeHelper.UpgradeRolesAndTrustees(false);

			// Create the trustee for the current user.
			CoreSolutionHelper.SetSecurityContextForCurrentUser();
		}

		#region Migration from old Brareza Agent package model


		/// <summary>
		/// Update Brareza Agnet package and programs.
		/// </summary>
		static private void UpdateAgentInstallPackage()
		{
			EventLog.ReportVerbose("Updating Brareza Agent installation package and programs");

            // These six fixed guids pair the old and new agent package, plus the old and new x86
            // and x64 programs. Each pair is used as a seed entry in the program map.
            Guid oldPackageGuid = Guid.Parse("5fa31642-cb4a-43de-a538-cbb8b6e3bcb7");
            Guid newPackageGuid = Guid.Parse("47e1f709-5ef8-44ea-9a1a-955620a09ed4");
            Guid oldProgram_86Guid = Guid.Parse("51B56B8E-AFC3-495b-99C0-A815EB418220");
            Guid newProgram_86Guid = Guid.Parse("460fd9f8-e978-4364-8495-ab6098121457");
            Guid oldProgram_x64Guid = Guid.Parse("10245656-35e4-4056-94f8-8ab7b99d10fa");
            Guid newProgram_x64Guid = Guid.Parse("ceb1a863-b3d4-4306-989c-a450f2489bfc");

            // A rerun is skipped once the new package holds more than two programs, which happens
            // after this migration has copied extra programs into it. A failure to load the
            // package is not caught here and leaves the whole upgrade.
            if (IsAgentInstallPackageCustomized(newPackageGuid))
            {
                EventLog.ReportVerbose("Updating Brareza Agent installation package and programs has already been performed.");
            }
            else
            {
                // Hide the legacy package
                HidePackage(oldPackageGuid);

                // Copy programs
                IDictionary<Guid, Guid> srcToDstProgramGuidMap = new Dictionary<Guid, Guid>();
                // Seeding the map with the known x86 and x64 pairs makes CopyPackagePrograms skip
                // those programs. Advertisements using them are then pointed at the existing new
                // programs instead of at clones.
                srcToDstProgramGuidMap.Add(oldProgram_86Guid, newProgram_86Guid);
                srcToDstProgramGuidMap.Add(oldProgram_x64Guid, newProgram_x64Guid);
                // On return, the map also holds an original-to-clone entry for every program that
                // was copied and committed.
                CopyPackagePrograms(oldPackageGuid, newPackageGuid, ref srcToDstProgramGuidMap);

                // Update software delivery advertisement references to the updated package
                try
                {
                    // Advertisements whose program is not in the map, such as those using hidden
                    // or failed programs, are left untouched.
                    IList<AdvertisementItem> advertisements = GetSoftwareDeliveryAdsByPackage(oldPackageGuid);
                    foreach (AdvertisementItem advertisement in advertisements)
                    {
                        try
                        {
                            if (srcToDstProgramGuidMap.ContainsKey(advertisement.ProgramGuid))
                            {
                                advertisement.ProgramGuid = srcToDstProgramGuidMap[advertisement.ProgramGuid];
                                // The old package reference is removed before the new one is
                                // added, so the advertisement ends up referencing only the new
                                // package.
                                advertisement.References.ClearReferences("swdadvertisement uses swdpackage");
                                advertisement.References.Add(newPackageGuid, "swdadvertisement uses swdpackage", ItemReferenceType.RelatedChild);
                                advertisement.Save();
                            }
                        }
                        catch (Exception exc)
                        {
                            // A failure on one advertisement is logged, and the loop moves on to
                            // the next.
                            EventLog.ReportException(
                                string.Format("Failed to update Brareza Agent package reference for advertisement '{0}' ({1}).", advertisement.Name, advertisement.Guid),
                                exc);
                        }
                    }
                }
                catch (Exception exc)
                {
                    EventLog.ReportException("Failed to obtain the list of advertisements to update the Brareza Agent package references for.", exc);
                }

                EventLog.ReportVerbose("Updating Brareza Agent installation package and programs complete");
            }
		}

		/// <summary>
		/// Checks to see if the package is customized by having more then 2 programs.
		/// </summary>
		static private bool IsAgentInstallPackageCustomized(Guid packageGuid)
		{
			// This loads the package without ignoring security, unlike the other loads in this
			// region.
			PackageItem package = Item.GetItem<PackageItem>(packageGuid);
			return (package.ProgramGuids.Count > 2);
		}


        static private void HidePackage(Guid packageGuid)
        {
            try
            {
                // The Hidden flag is OR-ed in so that the package's other attributes are kept.
                PackageItem package = Item.GetItem<PackageItem>(packageGuid, ItemLoadFlags.IgnoreSecurity);
                package.ItemAttributes |= ItemAttributes.Hidden;
                package.Save();
            }
            catch (Exception exc)
            {
                EventLog.ReportException(string.Format("Failed to mark package {0} as hidden.", packageGuid), exc);
            }
        }

		/// <summary>
		/// Each program is cloned, moved to the destination package and committed on its own. A
		/// failure rolls back only that program, is logged, and lets the loop go on. Failures while
		/// loading the two packages are logged by the outer catch.
		/// </summary>
		static private void CopyPackagePrograms(
			Guid srcPackageGuid, 
			Guid dstPackageGuid, 
			ref IDictionary<Guid, Guid> mapping)
		{
			try
			{
				PackageItem srcPackage = Item.GetItem<PackageItem>(srcPackageGuid);
				PackageItem dstPackage = Item.GetItem<PackageItem>(dstPackageGuid, ItemLoadFlags.IgnoreSecurity);

				IList<ProgramItem> srcProgramList;
				Item.TryGetItems<ProgramItem>(srcPackage.ProgramGuids, ItemLoadFlags.IgnoreSecurity, out srcProgramList);
                foreach (ProgramItem srcProgram in srcProgramList)
                {
                    try
                    {
                        // Copy each program in a separate transaction
                        if (!mapping.ContainsKey(srcProgram.Guid) && ((srcProgram.ItemAttributes & ItemAttributes.Hidden) == 0))
                        {
                            using (DatabaseContext databaseContext = DatabaseContext.GetContext(true))
                            {
                                try
                                {
                                    // The guid is captured before Clone, because afterwards
                                    // srcProgram.Guid is used as the copy's identity when it is
                                    // added to the destination package and the map.
                                    Guid originalProgramGuid = srcProgram.Guid;

                                    srcProgram.Clone();
                                    srcProgram.PackageGuid = dstPackageGuid;
                                    srcProgram.Save();

                                    dstPackage.AddProgramGuid(srcProgram.Guid);
                                    dstPackage.Save();


                                    databaseContext.Commit();

                                    // The map entry is added only after commit. A program whose
                                    // copy failed gets no entry, so its advertisements stay on the
                                    // old program.
                                    mapping.Add(originalProgramGuid, srcProgram.Guid);
                                }
                                catch
                                {
                                    databaseContext.Rollback();
                                    // The rethrow reaches the per-program catch below, which logs
                                    // it and continues with the next program.
                                    throw;
                                }
                            }
                        }
                    }
                    catch (Exception exc)
                    {
                        EventLog.ReportException(
                            string.Format("Failed to copy package {0} program to package {1}.", srcPackageGuid, dstPackageGuid), 
                            exc);
                    }
                }
            }
            catch (Exception exc)
            {
                EventLog.ReportException(string.Format("Failed to copy package {0} programs to package {1} as hidden.", srcPackageGuid, dstPackageGuid), exc);
            }
        }

		private static IList<AdvertisementItem> GetSoftwareDeliveryAdsByPackage(Guid packageGuid)
		{
			// The data access layer returns the guids of advertisements using the package. They
			// are loaded ignoring security, and the result is handed back without further checks.
			GuidCollection advertisementGuidCollection = DataAccessLayer<SWDSupportDAL>.Instance.spGetAdvertisementsUsingPackage(packageGuid);

			IList<AdvertisementItem> advertisements;
			Item.TryGetItems<AdvertisementItem>(advertisementGuidCollection, ItemLoadFlags.IgnoreSecurity, out advertisements);
			return advertisements;
		}

		/// <summary>
		/// Modifies preexisting Brareza Agent and Package Server rollout policies
		/// so that they are cleaner.
		/// </summary>
		private void UpdateRolloutPolicies()
		{
			// The agent and package server deletions sit in separate try blocks, so a failure in
			// the first does not stop the second.
			try
			{
				EventLog.ReportVerbose("Deleting old Agent rollout policies");
				// OldRolloutPoliciesToKeepGuids is passed to each call, covering the agent, the
				// agent upgrade-to-x64 program and the package server program.
				ProductInstallationHelper.DeleteOldRolloutPolicies(ProductGuid, ProductInstallationHelper.AgentProgramGuid, OldRolloutPoliciesToKeepGuids);
                ProductInstallationHelper.DeleteOldRolloutPolicies(ProductGuid, ProductInstallationHelper.Agent_Upgrade_To_x64_ProgramGuid, OldRolloutPoliciesToKeepGuids);
                EventLog.ReportVerbose("Deleting old Agent rollout policies complete");
            }
			catch(Exception exc)
			{
				EventLog.ReportException("Failed to update Agent rollout policies.", exc);
			}

			try
			{
				EventLog.ReportVerbose("Deleting old Package Server rollout policies");
				ProductInstallationHelper.DeleteOldRolloutPolicies(ProductGuid, ProductInstallationHelper.PackageServerProgramGuid, OldRolloutPoliciesToKeepGuids);
				EventLog.ReportVerbose("Deleting old Package Server rollout policies complete");
			}
			catch(Exception exc)
			{
				EventLog.ReportException("Failed to update Package Server rollout policies.", exc);
			}
		}
		#endregion

        /// <summary>
        /// Dev clears the reverse names for resource directions which are from Migration XML 
        /// and default for all syncs, don't want user to see reverse_names in UI regardless of sync settings.
        /// This functionality from inside of NS.Resource would be preferred, however, there is not a 
        /// view for all EditableAssociationTypes.
        /// </summary>
        private void ClearEditableResourceAssociationTypeReverseDisplayName()
        {
            // Guids are collected first and the reader is closed before any item is loaded or
            // saved. Items are then updated one at a time.
            System.Collections.Generic.List<Guid> editableResourceAssociationTypeGuids = new System.Collections.Generic.List<Guid>();

            try
            {
                using (DatabaseContext context = DatabaseContext.GetContext())
                {
                    // query for EditableResourceAssociationTypeGuids using the ResourceAssociationType class
                    string commandText =
                        "select Guid FROM vItem " +
                        "WHERE ClassGuid = '62B33897-54C1-443b-A795-26F53EE57C40' " +
                        "AND (Attributes & 256 = 256 OR Attributes & 2 = 2)";

                    IDbCommand command = context.CreateCommand(commandText);
                    command.CommandType = System.Data.CommandType.Text;

                    using (IDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                            editableResourceAssociationTypeGuids.Add(reader.GetGuid(0));
                    }
                }
            }
            catch (Exception ex)
            {
                EventLog.ReportException("Failed to obtain the list of editable resource association types. Unable to clear their ReverseDisplayName.", ex);
                // If the query fails, no association is changed at all.
                return;
            }

            foreach (Guid editableResourceAssociationTypeGuid in editableResourceAssociationTypeGuids)
            {
                try
                {
                    // Each item is loaded writable with the broadest ignore flags so that its
                    // ReverseDisplayName can be cleared and saved.
                    EditableResourceAssociationType association = Item.GetItem<EditableResourceAssociationType>(editableResourceAssociationTypeGuid, ItemLoadFlags.WriteableIgnoreAll);
                    association.ReverseDisplayName = string.Empty;
                    association.Save();
                }
                catch (Exception ex)
                {
                    // One failing association is logged and skipped, and the rest are still
                    // processed.
                    EventLog.ReportException(string.Format("Unknown error has occurred during the clearing of ReverseDisplayName for the EditableResourceAssociationType '{0}'. Association skipped.", editableResourceAssociationTypeGuid), ex);

                }
            }
        }

        /// <summary>
        /// This runs two independent tasks: regenerating resource type hierarchy views, then filing
        /// shared schedules. Each has its own catch, so a failure in the first does not prevent the
        /// second.
        /// </summary>
        protected override void OnPostUpgradeProduct(XmlNode installationNode)
        {
            Brareza.NS.Logging.EventLog.ReportInfo("Beginning upgrade of Resource Type Database Views...");
            try
            {
                using (DatabaseContext context = DatabaseContext.GetContext())
                {
                    // This command gets all of the ResourceType's Guid and ResourceItemViewName in the ResourceType 
                    // table and dumps them into a list so that the reader
                    // can be closed.
                    IDbCommand command = context.CreateCommand("SELECT rt.Guid, rt.ResourceItemViewName FROM ResourceType rt");

                    List<KeyValuePair<Guid, string>> resourceTypeResourceItemViewNameRows 
                        = new List<KeyValuePair<Guid, string>>();
                    using (IDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Nulls become Guid.Empty or an empty string so that the filter below
                            // can drop those rows.
                            Guid resourceTypeGuid
                                = reader.IsDBNull(0) ? Guid.Empty : reader.GetGuid(0);

                            string resourceItemViewName
                                = reader.IsDBNull(1) ? string.Empty : reader.GetString(1);

                            KeyValuePair<Guid, string> resourceTypeResourceItemViewName
                                = new KeyValuePair<Guid, string>(resourceTypeGuid, resourceItemViewName);

                            resourceTypeResourceItemViewNameRows.Add(resourceTypeResourceItemViewName);
                        }
                    }
                    
                    // make sure neither the ResourceType's Guid or ResourceItemViewName are empty since either 
                    // of these would create a bad view
                    foreach (KeyValuePair<Guid, string> resourceTypeResourceItemViewName in resourceTypeResourceItemViewNameRows)
                    {
                        Guid resourceTypeGuid = resourceTypeResourceItemViewName.Key;
                        string resourceItemViewName = resourceTypeResourceItemViewName.Value;

                        // Rows with an empty guid or view name are skipped without logging.
                        if (resourceTypeGuid != Guid.Empty && !string.IsNullOrEmpty(resourceItemViewName))
                        {
                            try
                            {
                                // Generates SQL to update existing Resource Type views. 
                                // NOTE: it always updates the Resource_Hierarchy managed hierarchy view 
                                // since this is the only managed hierarchy view that has the potential 
                                // to have been changed in the update of the SQL view generator.
                                List<ResourceViewSqlRow> updatedResourceViewSql 
                                    = DataAccessLayer<ResourceManagementDataAccessLayer>.Instance
                                    .spResourceTypeGetCreateResourceItemViewSql(
                                        resourceTypeGuid,
                                        false,
                                        resourceItemViewName + "_Hierarchy",
                                        ResourceViewType.ManagedHierarchy);

                                CreateResourceTypeResourceView(updatedResourceViewSql);
                            }
                            catch (Exception ex)
                            {
                                // A failure for one resource type is logged, and the loop
                                // continues with the next type.
                                Brareza.NS.Logging.EventLog.ReportException(
                                    string.Format(
                                        System.Globalization.CultureInfo.InvariantCulture,
                                        "An exception occured whilst updating the Resource Type views for the Resource Type '{0}' of Product '{1}'.",
                                        resourceTypeGuid.ToString("B").ToUpperInvariant(),
                                        ProductGuid.ToString("B").ToUpperInvariant()),
                                    ex);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Brareza.NS.Logging.EventLog.ReportException(
                    string.Format(
                        System.Globalization.CultureInfo.InvariantCulture,
                        "An exception occured whilst updating the Resource Type Database Views for the product '{0}'.",
                        ProductGuid.ToString("B").ToUpperInvariant()),
                    ex);
            }
            Brareza.NS.Logging.EventLog.ReportInfo("Upgrade of Resource Type Database Views complete.");

            Brareza.NS.Logging.EventLog.ReportInfo("Beginning move of custom shared schedules to the internal visible items folder...");
            try
            {
                this.MoveSharedSchedulesToInternalVisibleItemsFolder();
            }
            catch (Exception ex)
            {
                Brareza.NS.Logging.EventLog.ReportException(
                    string.Format(
                        System.Globalization.CultureInfo.InvariantCulture,
                        "An exception occured whilst moving custom shared schedules to the internal visible items folder. Product: '{0}'.",
                        ProductGuid.ToString("B").ToUpperInvariant()),
                    ex);
            }
            Brareza.NS.Logging.EventLog.ReportInfo("Completed moving custom shared schedules to the internal visible items folder.");
        }

        public override void InstallDefaultProductConfiguration()
        {
            base.InstallDefaultProductConfiguration();

            // this will force a pkg refresh on all children after ns content upgrades
            if(this.DefaultInstalltionProductGuid == CoreSolutionInstallation.CoreSolnGuid)
                ProductInstallationHelper.NSPackageRefresh();
        }

        /// <summary>
        /// Applies sql configuration by running sql in resource type views.
        /// </summary>
        /// <param name="sqlRows">The SQL rows.</param>
        private void CreateResourceTypeResourceView(List<ResourceViewSqlRow> sqlRows)
        {
            // now run the sql related to the views
            using (DatabaseContext context = DatabaseContext.GetContext())
            {
                // Rows are gathered into batches split on rows that read GO, compared without
                // regard to case, and each batch is run as one command. For example, rows A, GO,
                // B, go run as two commands, "A" and "B". A null list runs nothing.
                System.Text.StringBuilder sqlUnit = new System.Text.StringBuilder();

                if (sqlRows != null)
                {
                    foreach (ResourceViewSqlRow row in sqlRows)
                    {
                        if (string.Compare(row.SqlStatement, "GO", true) == 0)
                        {
                            string sqlUnitText = sqlUnit.ToString();
                            if (string.Compare(sqlUnitText, "GO", true) != 0)
                            {
                                IDbCommand command = context.CreateCommand(sqlUnitText);
                                command.ExecuteNonQuery();
                            }

                            // The builder is replaced after every GO row, so each batch contains
                            // only the rows since the previous separator.
                            sqlUnit = new System.Text.StringBuilder();
                        }
                        else
                        {
                            sqlUnit.AppendLine(row.SqlStatement);
                        }
                    }

                    // A final batch that has no GO after it is still executed here.
                    if (sqlUnit.Length > 0)
                    {
                        string sqlUnitText = sqlUnit.ToString();
                        if (string.Compare(sqlUnitText, "GO", true) != 0)
                        {
                            IDbCommand command = context.CreateCommand(sqlUnitText);
                            command.ExecuteNonQuery();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Fixes shared schedules that don't reside in the internal visible items folder.
        /// </summary>
        private void MoveSharedSchedulesToInternalVisibleItemsFolder()
        {
            // This collects the guids of every Schedule-class item. Schedules that already have a
            // parent folder are filtered out in the loop.
            GuidCollection scheduleGuidsThatDoNotResideInTheVisibleFolder
                = ItemHelper.GetGuidsByClass(typeof(Brareza.NS.Scheduling.Schedule).GUID);

            foreach (Guid scheduleGuid in scheduleGuidsThatDoNotResideInTheVisibleFolder)
            {
                try
                {
                    Brareza.NS.Scheduling.Schedule scheduleItem
                        = Brareza.NS.ItemManagement.Item.GetItem<Brareza.NS.Scheduling.Schedule>(scheduleGuid, ItemLoadFlags.IgnoreSecurity);

                    // only move the item if it doesn't already have a folder
                    if (scheduleItem.ParentFolderGuid == Guid.Empty)
                    {
                        // The move takes effect only once the item is saved on the next line.
                        scheduleItem.MoveToFolder(ScheduleManager.SharedScheduleHomeFolderGuid);
                        scheduleItem.Save();
                    }
                }
                catch (Exception ex)
                {
                    // A failure for one schedule is logged, and the remaining schedules are still
                    // processed.
                    Brareza.NS.Logging.EventLog.ReportException(
                        string.Format("Failed to move shared schedule: {0} to {1}.", scheduleGuid.ToString(), ScheduleManager.SharedScheduleHomeFolderGuid.ToString()), ex);
                }
            }
        }
    }
    #endregion
}
