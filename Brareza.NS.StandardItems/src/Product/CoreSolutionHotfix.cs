/*
 * Runs extra steps when the core product is upgraded or uninstalled. On upgrade it runs the base
 * upgrade, fixes the agent web, and disables old rollout policies for the agent, agent x64 upgrade
 * and package server programs, keeping the Guids in OldRolloutPoliciesToKeepGuids. It then updates
 * distribution points. On uninstall it restores those rollout policies and updates distribution
 * points before the base uninstall runs. Each step runs in a NestedProgressContext whose name
 * matches a work estimate registered by the matching measure method.
 */
using System;
using System.Xml;
using System.Runtime.InteropServices;

using Brareza.NS;
using Brareza.NS.Configuration;
using Brareza.NS.Logging;
using Brareza.NS.ContextManagement;
using Brareza.NS.ItemManagement;

namespace Brareza.NS.StandardItems.Product
{
    [Guid("aad3d1a8-116d-45f9-880a-80ffdbad1302")]
    internal class CoreSolutionHotfix : ProductInstallation 
    {
        // upgrade
        //
        private void UpdateRolloutPolicies()
        {
            // Each program group has its own try block, so a failure for the agent programs is
            // logged and the package server policies are still processed; errors are logged, not
            // rethrown.
            try
            {
                EventLog.ReportVerbose("Updating Agent rollout policies");
                // The agent and its x64 upgrade program share one try block, so if the first call
                // throws, the second is skipped.
                ProductInstallationHelper.DisableOldRolloutPolicies(ProductGuid,
                    ProductInstallationHelper.AgentProgramGuid,
                    OldRolloutPoliciesToKeepGuids);
                ProductInstallationHelper.DisableOldRolloutPolicies(ProductGuid,
                    ProductInstallationHelper.Agent_Upgrade_To_x64_ProgramGuid,
                    OldRolloutPoliciesToKeepGuids);
                EventLog.ReportVerbose("Updating Agent rollout policies complete");
            }
            catch (Exception ex)
            {
                EventLog.ReportException("Failed to update Agent rollout policies.", ex);
            }
            try
            {
                EventLog.ReportVerbose("Updating Package Server rollout policies");
                ProductInstallationHelper.DisableOldRolloutPolicies(ProductGuid,
                    ProductInstallationHelper.PackageServerProgramGuid,
                    OldRolloutPoliciesToKeepGuids);
                EventLog.ReportVerbose("Updating Package Server rollout policies complete");
            }
            catch (Exception ex)
            {
                EventLog.ReportException("Failed to update Package Server rollout policies.", ex);
            }
        }

        // uninstall
        //

        private void RestoreRolloutPolicies()
        {
            // Mirrors UpdateRolloutPolicies for uninstall. Restore calls take no keep list, and
            // each program group again fails on its own with errors only logged.
            try
            {
                EventLog.ReportVerbose("Restoring Agent rollout policies");
                ProductInstallationHelper.RestoreOldRolloutPolicy(ProductGuid,
                    ProductInstallationHelper.AgentProgramGuid);
                ProductInstallationHelper.RestoreOldRolloutPolicy(ProductGuid,
                    ProductInstallationHelper.Agent_Upgrade_To_x64_ProgramGuid);
                EventLog.ReportVerbose("Restoring Agent rollout policies complete");
            }
            catch (Exception ex)
            {
                EventLog.ReportException("Failed to restore Agent rollout policies.", ex);
            }
            try
            {
                EventLog.ReportVerbose("Restoring Package Server rollout policies");
                ProductInstallationHelper.RestoreOldRolloutPolicy(ProductGuid,
                    ProductInstallationHelper.PackageServerProgramGuid);
                EventLog.ReportVerbose("Restoring Package Server rollout policies complete");
            }
            catch (Exception ex)
            {
                EventLog.ReportException("Failed to restore Package Server rollout policies.", ex);
            }
        }

        //
        // Implementation
        //
        protected override void OnUpgradeProduct(XmlNode updateNode)
        {
            // Base upgrade work runs first, before the hotfix steps.
            base.OnUpgradeProduct(updateNode);

            // fix up the agent web so it is a webSolution type
            CoreSolutionHelper.FixAgentWeb();

            #region Agent 6.2 Revert Hotfix

            using (NestedProgressContext context = NestedProgressContext.Execute("UpdateAgentRolloutPolicies",
                "Update Agent and Package Server rollout policies."))
            {
                UpdateRolloutPolicies();
            }
            using (NestedProgressContext context = NestedProgressContext.Execute("UpdateDistributionPoints",
                "Update package distribution points."))
            {
                // Distribution points are updated for Core.ProductGuid, both here and on
                // uninstall.
                ProductInstallationHelper.UpdateDistributionPoints(Core.ProductGuid);
            }

            #endregion
        }

        #region Agent 6.2 Revert Hotfix
        protected override void OnMeasureUpgradeProduct(XmlNode installationNode) 
        {
            base.OnMeasureUpgradeProduct(installationNode);
            // Names match those passed to NestedProgressContext.Execute in OnUpgradeProduct; the
            // 2.0 and 5.0 weights give the distribution point step the larger share of progress.
            NestedProgressContext.EstimateWork("UpdateAgentRolloutPolicies", 2.0);
            NestedProgressContext.EstimateWork("UpdateDistributionPoints", 5.0);

            #endregion
        }

        protected override void OnUninstallProduct(XmlNode installationNode) 
        {
            #region Agent 6.2 Revert Hotfix
            // Hotfix changes are reverted before base.OnUninstallProduct runs, the reverse of
            // upgrade, where the base runs first.
            using (NestedProgressContext context = NestedProgressContext.Execute("RestoreAgentRolloutPolicies",
                "Restore Agent and Package Server rollout policies."))
            {
                RestoreRolloutPolicies();
            }
            using (NestedProgressContext context = NestedProgressContext.Execute("UpdateDistributionPoints",
                "Update package distribution points."))
            {
                ProductInstallationHelper.UpdateDistributionPoints(Core.ProductGuid);
            }

            #endregion

            base.OnUninstallProduct(installationNode);
        }

        protected override void OnMeasureUninstallProduct(XmlNode installationNode) 
        {
            #region Agent 6.2 Revert Hotfix
            // Estimates come before the base measure, in the same order as the steps run in
            // OnUninstallProduct.
            NestedProgressContext.EstimateWork("RestoreAgentRolloutPolicies", 2.0);
            NestedProgressContext.EstimateWork("UpdateDistributionPoints", 5.0);

            #endregion

            base.OnMeasureUninstallProduct(installationNode);
        }
    }
}
