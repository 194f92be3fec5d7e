/*
 * Master agent install policy that, after saving itself, copies a fixed set of settings to each
 * shadow AgentInstall referenced under the "mastertoshadow" hint and saves each shadow. Shadows
 * are loaded fresh through ProcessShadowPolicies, and a failure on one shadow is logged without
 * stopping the others or undoing the master save. As client configuration it returns an empty
 * string, and its ProgramGuid is Guid.Empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Brareza.NS.ContextManagement;
using Brareza.NS.ItemManagement;
using Brareza.NS.Configuration;
using Brareza.NS.Logging;

namespace Brareza.NS.StandardItems.SoftwareDelivery
{
    [Serializable]
    [Guid("DAB38CB5-2790-4c31-BA93-2736E76C3291")]
    public class AgentInstallMaster : AgentInstall, IItemClientConfig2
    {
        /// <summary>
        /// Reference hint that links this master to its shadow policies. It is read by
        /// ShadowAgentInstallPolicyGuids.
        /// </summary>
        public static readonly string MasterToShadowHint = "mastertoshadow";

        #region IItemClientConfig2 Members

        /// <summary>
        /// Both overloads return an empty string for any resource, so the master itself contributes
        /// no client configuration.
        /// </summary>
        public override string GetConfigXml(Guid resourceGuid)
        {
            return string.Empty;
        }

        public override string GetConfigXml(Guid resourceGuid, string requestXml)
        {
            return string.Empty;
        }

        #endregion

        public IList<Guid> ShadowAgentInstallPolicyGuids
        {
            get
            {
                // Builds a new list on each read. Callers can therefore iterate it while
                // references change, and changes to the list do not affect References.
                List<Guid> workingCopy = References.Cast<ItemReference>().Where(ir => ir.Hint == MasterToShadowHint).Select(ir => ir.ChildItemGuid).ToList();
                return workingCopy;
            }
        }

        public Guid ProgramGuid
        {
            get
            {
                return Guid.Empty;
            }
        }

        /// <summary>
        /// Each shadow is handled inside its own try block, so one failed load or callback is
        /// logged and the loop goes on. A shadow Guid that loads as null is skipped.
        /// </summary>
        protected void ProcessShadowPolicies(Action<AgentInstall> processPolicy)
        {
            var workingCopy = ShadowAgentInstallPolicyGuids;
            foreach (var shadowPolicyGuid in workingCopy)
            {
                try
                {
                    // NoCache makes each shadow be read fresh rather than from a cached copy
                    // before it is changed and saved.
                    var policy = Item.GetItem<AgentInstall>(shadowPolicyGuid, ItemLoadFlags.Redirected | ItemLoadFlags.NoCache | ItemLoadFlags.WithReferences);

                    if (null != policy)
                    {
                        processPolicy(policy);
                    }
                }
                catch (Exception ex)
                {
                    EventLog.ReportException(string.Format("Failed to update shadow policy {0} with settings from master policy {1}", shadowPolicyGuid, Guid), ex);
                }
            }
        }

        protected override void OnSave(bool bExistingItem)
        {
            // The master is saved before any shadow is touched. A later failure on a shadow is
            // only logged and leaves the master saved.
            base.OnSave(bExistingItem);

            ProcessShadowPolicies(
                (theShadowPolicy) =>
                {
                    try
                    {
                        EventLog.ReportInfo(string.Format("OnSave() - master AgentInstall policy {0} mirroring settings to shadow policy {1}", Guid, theShadowPolicy.Guid));
                        theShadowPolicy.Enabled = Enabled;
                        // Copies only the listed settings; other shadow settings keep their own
                        // values.
                        theShadowPolicy.ResourceTargets = ResourceTargets;
                        theShadowPolicy.MulticastDownload = MulticastDownload;
                        theShadowPolicy.StatusEventsEnabled = StatusEventsEnabled;
                        theShadowPolicy.ClientScheduleXml = ClientScheduleXml;
                        theShadowPolicy.AllowIndependentExecution = AllowIndependentExecution;
                        theShadowPolicy.NotifyWhenAvailable = NotifyWhenAvailable;
                        theShadowPolicy.NotifyBeforeExecution = NotifyBeforeExecution;
                        theShadowPolicy.MaximumExecutionDeferral = MaximumExecutionDeferral;
                        // Failures during copying or saving are caught here with the same message
                        // as in ProcessShadowPolicies, so that outer handler only sees failures
                        // from loading.
                        theShadowPolicy.Save();
                    }
                    catch (Exception ex)
                    {
                        EventLog.ReportException(string.Format("Failed to update shadow policy {0} with settings from master policy {1}", theShadowPolicy.Guid, Guid), ex);
                    }
                });
        }
    }
}
