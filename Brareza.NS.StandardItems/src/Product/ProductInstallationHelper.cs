using System;
using System.Collections.Generic;
using System.Data;
using Brareza.NS;
using Brareza.NS.Configuration;
using Brareza.NS.ContextManagement;
using Brareza.NS.Exceptions;
using Brareza.NS.Logging;
using Brareza.NS.ItemManagement;
using Brareza.NS.Installation;
using Brareza.NS.DataAccessLayer;
using Brareza.NS.StandardItems.SoftwareDelivery;
using Brareza.NS.StandardItems.SoftwareDelivery.DataAccessLayer;
using Brareza.Common;
using Brareza.NS.Scheduling;

namespace Brareza.NS.StandardItems.Product
{
    /// <summary>
    /// Helper class that is intended to be shared between products that provide common
    /// functionality to Deployment Solution framework.
    /// </summary>
    public static class ProductInstallationHelper
    {
        /// <summary>
        /// Item attribute flag that is cleared on a rollout policy before it is deleted.
        /// </summary>
        private const ItemAttributes DeletePreparationAttribute = (ItemAttributes)16;

        /// <summary>
        /// Gets the guid of the Agent program item.
        /// </summary>
        public static readonly Guid AgentProgramGuid = new Guid ( "{460FD9F8-E978-4364-8495-AB6098121457}" );

        /// <summary>
        /// Gets the guid of the Agent upgrade to x64 program item.
        /// </summary>
        public static readonly Guid Agent_Upgrade_To_x64_ProgramGuid = new Guid ( "{7b48825f-58e6-4077-ba9f-e9d83dfd2021}" );

        /// <summary>
        /// Gets the guid of the Package Server program item.
        /// </summary>
        public static readonly Guid PackageServerProgramGuid = new Guid ( "{DB26D865-C1B6-4998-9878-727044EC9710}" );

        /// <summary>
        /// Deletes the older versions of the product's rollout policies.
        /// </summary>
        /// <param name="excludeProductGuid">The product guid whose rollout policies must not be disabled.</param>
        /// <param name="programGuid">The identifier of the program whose advertisements must be found.</param>
        /// <param name="excludePolicies">The identifiers of any advertisements that must not be deleted.</param>
        public static void DeleteOldRolloutPolicies ( Guid excludeProductGuid, Guid programGuid, params Guid[] excludePolicies )
        {
            IList<AdvertisementItem> advertisements = GetSoftwareDeliveryAdsByProgram ( programGuid );

            // safety - this check exists so that we do nothing if the new standard rollout policy has not been created
            // for some reason (e.g. we're on the wrong server).
            if ( false == HasNewStandardRolloutPolicy ( excludeProductGuid, advertisements ) )
            {
                return;
            }

            foreach ( AdvertisementItem advertisement in advertisements )
            {
                if ( ShouldExcludePolicy ( advertisement, excludeProductGuid, excludePolicies ) )
                {
                    continue;
                }
                EventLog.ReportVerbose ( string.Format ( "Deleting rollout policy {0} ({1})", advertisement.Name, advertisement.Guid ) );

                // Delete follows without Save, so the cleared flag is set only on the loaded item
                // when it is deleted.
                advertisement.ItemAttributes &= ~DeletePreparationAttribute;
                advertisement.Delete();
            }
        }

        /// <summary>
        /// Deletes the older versions of the product's rollout policies.
        /// </summary>
        /// <param name="excludeProductGuid">The product guid whose rollout policies must not be disabled.</param>
        /// <param name="programGuid">The identifier of the program whose advertisements must be found.</param>
        public static void DeleteOldRolloutPolicies ( Guid excludeProductGuid, Guid programGuid )
        {
            // The null array reaches ShouldExcludePolicy as null, and then no advertisement is
            // excluded by identifier.
            ProductInstallationHelper.DeleteOldRolloutPolicies ( excludeProductGuid, programGuid, null );
        }

        /// <summary>
        /// Disables the older versions of the product's rollout policies.
        /// </summary>
        /// <param name="excludeProductGuid">The product guid whose rollout policies must not be disabled.</param>
        /// <param name="programGuid">The identifier of the program whose advertisements must be found.</param>
        /// <param name="excludePolicies">The identifiers of any advertisements that must not be disabled.</param>
        public static void DisableOldRolloutPolicies ( Guid excludeProductGuid, Guid programGuid, params Guid[] excludePolicies )
        {
            IList<AdvertisementItem> advertisements = GetSoftwareDeliveryAdsByProgram ( programGuid );

            // safety - this check exists so that we do nothing if the new standard rollout policy has not been created
            // for some reason (e.g. we're on the wrong server).
            if ( false == HasNewStandardRolloutPolicy ( excludeProductGuid, advertisements ) )
            {
                return;
            }

            foreach ( AdvertisementItem advertisement in advertisements )
            {
                if ( ShouldExcludePolicy ( advertisement, excludeProductGuid, excludePolicies ) )
                {
                    continue;
                }
                EventLog.ReportVerbose ( string.Format ( "Disabling and hiding rollout policy {0} ({1})", advertisement.Name, advertisement.Guid ) );
                // Policies are disabled and hidden, not deleted, so RestoreOldRolloutPolicy can
                // unhide them later. That method clears only HideInConsole, and Enabled stays
                // false.
                advertisement.Enabled = false;
                advertisement.ItemAttributes |= ItemAttributes.HideInConsole;
                advertisement.Save();
            }
        }

        /// <summary>
        /// Disables the older versions of the product's rollout policies.
        /// </summary>
        /// <param name="excludeProductGuid">The product guid whose rollout policies must not be disabled.</param>
        /// <param name="programGuid">The identifier of the program whose advertisements must be found.</param>
        public static void DisableOldRolloutPolicies ( Guid excludeProductGuid, Guid programGuid )
        {
            ProductInstallationHelper.DisableOldRolloutPolicies ( excludeProductGuid, programGuid, null );
        }

        /// <summary>
        /// Restores to visibility the older versions of the product's rollout policies.
        /// </summary>
        /// <param name="excludeProductGuid">The product guid whose rollout policies must not be disabled.</param>
        /// <param name="programGuid">The identifier of the program whose advertisements must be found.</param>
        public static void RestoreOldRolloutPolicy ( Guid excludeProductGuid, Guid programGuid )
        {
            IList<AdvertisementItem> advertisements = GetSoftwareDeliveryAdsByProgram ( programGuid );

            List<Guid> installedVersions = new List<Guid> ();

            // The search order is Core.ProductGuid first, then the installed product guids in the
            // order returned.
            installedVersions.Add ( Core.ProductGuid );

            installedVersions.AddRange ( Brareza.NS.Licensing.ProductManager.GetInstalledProducts () );

            // Find the most recently installed version that doesn't have a new rollout policy.
            // Likewise, remember the program items associated with that older version.
            int ix = 0;
            List<AdvertisementItem> restorePolicies = new List<AdvertisementItem> ();
            // The policies kept belong to the product found at the highest position in
            // installedVersions. With [A, B, C] and policies for B, C, B, ix ends at 2 and only C
            // is restored. Products not in the list are ignored.
            foreach ( AdvertisementItem policy in advertisements )
            {
                // The new product's own policies are never unhidden here.
                if ( excludeProductGuid == policy.ProductGuid )
                {
                    continue;
                }

                if ( IsStandardRolloutPolicy ( policy ) == false )
                {
                    continue;
                }

                // The search starts at ix, so products positioned before the current best are
                // skipped.
                for ( int i = ix; i < installedVersions.Count; ++i )
                {
                    if ( policy.ProductGuid == installedVersions[i] )
                    {
                        if ( ix < i )
                        {
                            restorePolicies.Clear ();
                            ix = i;
                        }
                        restorePolicies.Add ( policy );
                        break;
                    }
                }
            }

            // Restore the most recently installed version that doesn't have a new rollout policy
            // to visibility in the Brareza Console.
            if ( restorePolicies.Count > 0 )
            {
                foreach ( AdvertisementItem policy in restorePolicies )
                {
                    EventLog.ReportVerbose ( string.Format ( "Unhinding rollout policy {0} ({1})", policy.Name, policy.Guid ) );
                    // Only HideInConsole is cleared; the other attributes and Enabled are left as
                    // they are.
                    policy.ItemAttributes = ( policy.ItemAttributes & ~ItemAttributes.HideInConsole );
                    policy.Save ();
                }
            }
        }

        /// <summary>
        /// Determines whether a policy must be excluded.
        /// </summary>
        /// <param name="policy">The policy item that must be validated.</param>
        /// <param name="excludeProductGuid">The product whose policy must not be excluded.</param>
        /// <param name="excludePolicies">The policies that must not be excluded.</param>
        /// <returns><see langword="true"/> when the policy must be excluded, <see langword="false"/> when the policy must not be excluded.</returns>
        private static bool ShouldExcludePolicy ( AdvertisementItem policy, Guid excludeProductGuid, Guid[] excludePolicies )
        {
            // only delete a policy if it belongs to the specified product and it is a 'standard' rollout
            // policy (e.g. can be identified as the old out-of-the-box rollout policy as compared to an
            // augmented policy)

            if ( policy.ProductGuid == excludeProductGuid )
                return true;

            // Policies without the StandardItem flag are always excluded, so they are never
            // deleted or disabled.
            if ( false == IsStandardRolloutPolicy ( policy ) )
                return true;

            // Array.IndexOf compares by value. A null array excludes no policy by identifier.
            if ( excludePolicies != null && Array.IndexOf<Guid> ( excludePolicies, policy.Guid ) >= 0 )
                return true;

            return false;
        }

        /// <summary>
        /// Gets a list of the software delivery advertisements using a program.
        /// </summary>
        /// <param name="programGuid">The identifier of the program whose advertisements must be retrieved.</param>
        /// <returns>An <see cref="IList&lt;AdvertisementItem&gt;" /> object with the matching advertisements.</returns>
        private static IList<AdvertisementItem> GetSoftwareDeliveryAdsByProgram ( Guid programGuid )
        {
            // The program guid is passed as a string in braces ("B" format).
            GuidCollection adGuids = DataAccessLayer<SWDSupportDAL>.Instance.spGetAdvertisementsUsingProgram ( programGuid.ToString ( "B" ) );

            IList<AdvertisementItem> advertisements;

            Item.TryGetItems<AdvertisementItem> ( adGuids, (ItemLoadFlags.DataOnly | ItemLoadFlags.MustAlreadyExist | ItemLoadFlags.Erase), out advertisements );

            return advertisements;
        }

        /// <summary>
        /// Determines if a policy is a standard rollout policy.
        /// </summary>
        /// <param name="policy">The policy item to examine.</param>
        /// <returns><see langword="true"/> if the policy is a standard rollout policy, otherwise <see langword="false"/>.</returns>
        private static bool IsStandardRolloutPolicy ( AdvertisementItem policy )
        {
            return ( 0 != ( policy.ItemAttributes & ItemAttributes.StandardItem ) );
        }

        /// <summary>
        /// Determines if a product has a standard rollout policy.
        /// </summary>
        /// <param name="productGuid">The product identifier of the product whose policies will be examined.</param>
        /// <param name="policies">The set of policies to check.</param>
        /// <returns><see langword="true"/> if the product has a standard rollout policy, otherwise <see langword="false"/>.</returns>
        private static bool HasNewStandardRolloutPolicy ( Guid productGuid, IEnumerable<AdvertisementItem> policies )
        {
            // Needs both the matching product and the StandardItem flag. An empty sequence gives
            // false.
            foreach ( AdvertisementItem policy in policies )
            {
                if ( policy.ProductGuid == productGuid && IsStandardRolloutPolicy ( policy ) )
                    return true;
            }

            return false;
        }


        /// <summary>
        /// Method to update all the distribution points on a product/agent upgrade.
        /// </summary>
        /// <param name="productGuid">The product guid of the package that was updated</param>
        public static void UpdateDistributionPoints ( Guid productGuid )
        {
            EventLog.ReportVerbose ( "Updating Package Distribution points" );
            GuidCollection packages = new GuidCollection ();

            // If the package list cannot be read, the error is logged and no distribution point is
            // updated.
            try
            {
                //Get list of Packages that have the previous agent as a product
                using ( DatabaseContext ctx = DatabaseContext.GetContext () )
                {
                    IDbCommand cmd = ctx.CreateCommand ( "spProductPackagesGet" );
                    cmd.CommandType = CommandType.StoredProcedure;
                    // Type.GUID gives the GuidAttribute value of PackageItem, which is used as the
                    // package class identifier.
                    ctx.AddParameter ( cmd, "@PackageClassGuid", DbType.Guid ).Value = typeof ( PackageItem ).GUID; ;
                    ctx.AddParameter ( cmd, "@ProductGuid", DbType.Guid ).Value = productGuid;

                    using ( IDataReader reader = cmd.ExecuteReader () )
                    {
                        while ( reader.Read () )
                            packages.Add ( reader.GetGuid ( 0 ) );
                    }
                }
            }
            catch ( Exception ex )
            {
                EventLog.ReportException ( "Failed to obtain the list of packages to update the distribution points for.", ex );
                return;
            }

            //Update Each package
            NestedProgressContext.EstimateWork ( 0, packages.Count );
            foreach ( Guid packageGuid in packages )
            {
                using ( NestedProgressContext.Execute ( null, null ) )
                {
                    // A failure on one package is logged, and the remaining packages are still
                    // processed.
                    try
                    {
                        SWDSupport.ManageDistributionPoints ( packageGuid );
                    }
                    catch ( Exception ex )
                    {
                        EventLog.ReportException ( String.Format ( "Failed to update distribution points for package '{0}'.", packageGuid ), ex );
                    }
                }
            }
            EventLog.ReportVerbose ( "Updating Distribution points complete" );
        }

        /// <summary>
        /// Method to run the NS Package Refresh schedule.
        /// </summary>
        public static void NSPackageRefresh ()
        {
            // Every exception here is logged and not rethrown.
            try
            {
                string siteServer_NSPackageRefreshScheduleGuid = "BD6BF880-BFAE-4DAD-B746-E8BE99F3B8A8";    //NS Package Refresh
                Guid nsPackageRefreshScheduleGuid = new Guid ( siteServer_NSPackageRefreshScheduleGuid );

                if ( Item.ItemExists ( nsPackageRefreshScheduleGuid ) )
                {
                    bool changedSchedule = false;
                    Guid updateTaskGuid = new Guid ( "94FA536C-885C-4b73-92DE-BB49A7F0244E" );

                    IItemScheduling taskItem = null;

                    // Disable Schedule if it is going to run again before this one finishes
                    if ( Item.ItemExists ( updateTaskGuid ) )
                    {
                        taskItem = Item.GetItem<IItemScheduling> ( updateTaskGuid, ItemLoadFlags.Writeable | ItemLoadFlags.Erase );

                        if ( taskItem != null )
                        {
                            // The task is disabled only when it is enabled and bound to this
                            // shared schedule. changedSchedule records this so that only a task
                            // disabled here is re-enabled.
                            if ( taskItem.ScheduleEnabled && taskItem.SharedScheduleGuid == nsPackageRefreshScheduleGuid )
                            {
                                // If the enabled schedule is the NS Package Refresh share schedule, disable it so that it does not run while this
                                // is still executing. It will have to get restore after running.
                                taskItem.ScheduleEnabled = false;
                                taskItem.Save ();
                                changedSchedule = true;
                            }
                        }
                    }

                    //Run Schedule
                    ScheduleService schedService = new ScheduleService ();
                    // If ProcessSchedule throws, the re-enable step still runs.
                    try
                    {
                        schedService.ProcessSchedule ( siteServer_NSPackageRefreshScheduleGuid );
                    }
                    finally
                    {
                        // If it had been enabled before, re-enable it now.
                        if ( changedSchedule && taskItem != null )
                        {
                            taskItem.ScheduleEnabled = true;
                            taskItem.Save ();
                        }
                    }
                }
            }
            catch ( Exception ex )
            {
                EventLog.ReportException ( "NS failed to run NS Package Refresh schedule.", ex );
            }
        }
    }
}
