/*
 * Builds and stores a software delivery policy: a list of software and task delivery items that
 * becomes client tasks and a nested job description for an agent. One job-building walk runs in
 * two modes, chosen by ClientConfigGenerationContext. During Save it creates or updates the
 * download, execution, setup and inventory-rule tasks and records them as registered tasks and
 * references. During client configuration it also builds ClientJobNode trees that are written into
 * the policy XML. The helpers share the context's compliance-check list and task manager, so
 * SetContext must run before the walk.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml;

using Brareza.Common;
using Brareza.Common.Scheduling;
using Brareza.DotNetLib.Collections;
using Brareza.DotNetLib.Xml;
using Brareza.NS.Configuration.Constructs;
using Brareza.NS.ContextManagement;
using Brareza.NS.Exceptions;
using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;
using Brareza.NS.Replication.Hierarchy.EmergencyPolicyUpdate;
using Brareza.NS.Serialization;
using Brareza.NS.StandardItems.Policies;
using Brareza.NS.Utilities;
using Brareza.Profiling.CodeProfiling;
using Brareza.Profiling.Support;
using Brareza.SoftwareManagement.Constants;
using Brareza.SoftwareManagement.Extensions;
using Brareza.SoftwareManagement.Resources;
using Brareza.SoftwareManagement.Tasks;
using Brareza.SoftwareManagement.Utilities;
using Brareza.TaskManagement;
using Brareza.TaskManagement.ClientTask;
using Brareza.TaskManagement.Common;
using Brareza.TaskManagement.Data;
using Brareza.TaskManagement.TaskBasedPolicies;
using Brareza.TaskManagement.UI;

namespace Brareza.SoftwareManagement.SoftwareDelivery
{
	/// <summary>
	/// Policy item whose state is the delivery-item list plus scheduling, remediation, Wake-on-LAN
	/// and virtualization options. The nested context, check and task-manager types below carry the
	/// state of one generation walk.
	/// </summary>
	[Guid("e7ec983c-1d55-4e9c-91fb-4f6f69c2330e")]
    public class SWDTaskBasedPolicy : ClientTaskBasedPolicy, IItemScheduling, IEmergencySWDPolicy, 
        IItemClientConfig4
	{
        private static readonly BoolConfigurationSetting VerbosePolicyXmlSetting = new BoolConfigurationSetting("MdpVerbosePolicyXml", false);
        /// <summary>
        /// Each new instance copies the configuration setting's Value into this field. OnFromXml
        /// then overwrites it from the stored verboseXml element, which defaults to false, so the
        /// setting decides the value only for policies not loaded from XML. The value is passed to
        /// the job serializer.
        /// </summary>
        public bool VerbosePolicyXml = VerbosePolicyXmlSetting.Value;
        /// <summary>
        /// Agent versions are compared as integers built by GetAgentVerion as Major*100000000 +
        /// Minor*1000000 + Build*10. This value is what 8.0.0 gives, and it is the threshold for
        /// AgentSupportsFips and for the flag passed to BuildDeliveryXml.
        /// </summary>
        internal const int CLIENT_JOB_VER_80 = 800000000;
        /// <summary>
        /// GetAgentVerion returns this value for 8.5.5300 (800000000 + 5000000 + 53000). Agents
        /// below it get the NoPendingReboot modifier stripped from schedule XML.
        /// </summary>
        internal const int CLIENT_JOB_VER_8_5_RU3 = 805053000;
        /// <summary>
        /// Version assumed by Save and by OnBuildClientConfigXml, because neither has an agent
        /// version from a request.
        /// </summary>
        internal const int CLIENT_JOB_VER_CURRENT = CLIENT_JOB_VER_8_5_RU3;
        /// <summary>
        /// Shared key for the hierarchy-editable check and for the serialization state that
        /// OnPreImport saves and OnFromXml restores.
        /// </summary>
        protected const string EditablePropertyRemediationSetting = "RemediationSetting";
        private const string LogCategory = "SWDTaskBasedPolicy";
        private static readonly BrarezaResourceManager ResourceManager = BrarezaResourceManager.GetResourceManager(typeof(SWDTaskBasedPolicy));
	    /// <summary>
	    /// Filled on first use by ThisAssemblyVersion.
	    /// </summary>
	    private static string _thisAssemblyVersion;

        /// <summary>
        /// Snapshot of DeliveryItems taken at load and after each Save. Save hands it to
        /// DeleteMismatchedDeliveryItems together with the current list, and OnClone empties it.
        /// </summary>
        private List<DeliveryItem> _lastSavedDeliveryItems;
        /// <summary>
        /// Filled lazily by SrmDeliveryItems from m_deliveryItemNodes.
        /// </summary>
        private List<DeliveryItem> _deliveryItemsWithSrmState;
        /// <summary>
        /// Raw deliveryItems child nodes kept by OnFromXml, so SrmDeliveryItems can parse them
        /// again with a different flag than the normal load.
        /// </summary>
        private XmlNodeList m_deliveryItemNodes;
        /// <summary>
        /// Schedule XML keyed by schedule id. The compliance and remediation schedules live here
        /// under ComplianceSharedScheduleGuid and RemediationSharedScheduleGuid, and both XML
        /// writers and the Wake-on-LAN schedules read from it.
        /// </summary>
        protected Dictionary<Guid, string> m_RegisteredSchedules;
        protected Guid m_gSetupPolicyOptionsTrigger;
        /// <summary>
        /// Virtualization layer id. OnToXml regenerates it when the delivery-item hash changes or
        /// when it is still Empty.
        /// </summary>
        protected Guid m_gLayerGuid;
        /// <summary>
        /// Hash of the delivery items as last written. OnToXml compares it with a fresh hash to
        /// decide whether a new layer id is needed.
        /// </summary>
        protected string m_sLastPolicyHash;
        protected Guid m_gSVSDetectionTriggerGuid;
        /// <summary>
        /// Backing id for RemediationSharedScheduleGuid. Empty means the getter generates a new id
        /// on first read.
        /// </summary>
        protected Guid m_gRemediationScheduleID;
        /// <summary>
        /// Backing id for ComplianceSharedScheduleGuid, with the same lazy rule.
        /// </summary>
        protected Guid m_gComplianceScheduleID;
        /// <summary>
        /// Component id that CreateVirtualizationTask loads. The constructor sets it to
        /// Guids.VirtualizationAgentGuid.
        /// </summary>
        protected Guid m_gVirtualizationAgent;

        #region IItemClientConfig4 Members

        /// <summary>
        /// Name under which the request reports the agent plugin version that OnGetConfigXml4
        /// reads.
        /// </summary>
        string IItemClientConfig4.PluginId => "SMFAgent.SMFAgent";

        bool IItemClientConfig4.CacheConfigXml => true;

        string IItemClientConfig4.GetConfigXml(IClientConfigRequest request)
        {
            return OnGetConfigXml4(request);
        }


        protected virtual string OnGetConfigXml4(IClientConfigRequest request)
        {
            string agentVersion = request.GetPluginVersion(((IItemClientConfig4)this).PluginId);
            // Turns the agent's reported plugin version into the integer scale of the
            // CLIENT_JOB_VER constants. An empty version makes GetAgentVerion throw, so no XML is
            // produced for that request.
            int smfAgentVersion = GetAgentVerion(agentVersion);

            // The Policy root carries the policy id in braced upper-case form, the name and this
            // assembly's version. The full client config written by OnBuildClientConfigXmlByVers
            // for the computed version follows them.
            return XmlFormatOps.ToXml(
                xwr =>
                {
                    // Generate the XML specific to the SMFAgent
                    xwr.WriteAttributeString("guid", this.Guid.ToString("B").ToUpper());
                    xwr.WriteAttributeString("name", this.Name);
                    xwr.WriteAttributeString("version", ThisAssemblyVersion);

                    // The presentation attribute is left out when the active presentation is
                    // Unspecified.
                    if (ActiveSmaPresentation != ESmaPresentation.Unspecified)
                        xwr.WriteAttributeString("presentation", ActiveSmaPresentation.ToString());

                    OnBuildClientConfigXmlByVers(request.HostGuid, xwr, smfAgentVersion);
                }, "Policy", true);
        }

        #endregion IItemClientConfig4 Members
        
        /// <summary>
        /// Writes the client policy for one agent version. SetContext resets the per-operation
        /// context for this policy and version, so every helper that calls GetContext during the
        /// walk shares the same compliance-check list and registered-task manager. Any exception is
        /// reported and rethrown.
        /// </summary>
        public void OnBuildClientConfigXmlByVers(Guid workstationGuid, XmlTextWriter xmlBuilder, int agentVersion)
		{
			using (CodeProfiler.StartProfiling(LogCategory, "OnBuildClientConfigXmlByVers"))
			{
				using (ClientConfigGenerationContext context = ClientConfigGenerationContext.SetContext(this, agentVersion))
				{
					try
					{
						CodeProfiler.AttachFunctionParameter("InitialRegisteredTasksCount", RegisteredTasks.Count); 

						using (ElementWriter clientPolicy = (new ElementWriter(xmlBuilder, "ClientPolicy")))
						{
							xmlBuilder.WriteAttributeString("agentClsid", "SMFAgent.SMFAgent");
							// managedDelivery wraps the policy settings, schedules, job and
							// registered tasks. The WriteEndElement after the registered tasks
							// closes it, so ClientConfigXmlCustomSection writes after it.
							xmlBuilder.WriteStartElement("managedDelivery");
							// The invariant culture keeps locale-specific digits and separators
							// out of the number.
							xmlBuilder.WriteAttributeString("interval", PolicyWakeupInterval.ToString(CultureInfo.InvariantCulture));

							xmlBuilder.WriteElementString("title", DisplayName);
							xmlBuilder.WriteStartElement("description");
							// CDATA lets markup characters in the description pass without
							// escaping.
							xmlBuilder.WriteCData(DisplayDescription);
							xmlBuilder.WriteEndElement();

							xmlBuilder.WriteElementString("maxRetries", MaxRetries.ToString(CultureInfo.InvariantCulture));
							// Boolean and enum elements use their ToString text, so booleans
							// appear as True or False.
							xmlBuilder.WriteElementString("notifyAvailable", NotifyWhenAvailable.ToString());
							xmlBuilder.WriteElementString("userExecution", UserExecution.ToString());
							xmlBuilder.WriteElementString("progressStatusEventsEnabled", ProgressStatusEventsEnabled.ToString());
							xmlBuilder.WriteStartElement("DefaultExecution");
							// The compliance schedule is written raw, after
							// GetAgentVersionBasedScheduleXml has removed modifiers that older
							// agents cannot read.
							xmlBuilder.WriteRaw(GetAgentVersionBasedScheduleXml(ComplianceSchedule));
							xmlBuilder.WriteEndElement();
							CreateXmlForRegisteredSchedules(xmlBuilder);

							// Generate Client Job
							var managedDeliveryJobNode = new ClientJobNode("jobs");
							// Besides building the job tree, this call creates and registers every
							// task the job refers to. It must run before the registered tasks are
							// written below, or they would be missing from the output.
							managedDeliveryJobNode.AddNextNode(CreateManagedDeliveryJob("7.5", "job for SMF Agent 7.5"));
							managedDeliveryJobNode.Serialize(xmlBuilder, agentVersion, VerbosePolicyXml);

							// EffectivePolicy is the policy itself when it was loaded writeable,
							// and a helper policy otherwise. Either way, the tasks registered
							// during this walk are the ones written out.
							var tasksManager = context.TasksManager.EffectivePolicy;
							CodeProfiler.AttachFunctionParameter("EffectiveRegisteredTasksCount", tasksManager.RegisteredTasks.Count);
							tasksManager.WriteRegisteredTasksToXml(xmlBuilder, "registeredTasks", true);
                                
							xmlBuilder.WriteEndElement();
							// Subclass hook, written inside ClientPolicy after managedDelivery.
							ClientConfigXmlCustomSection(workstationGuid, xmlBuilder, agentVersion);
						}

						using (CodeProfiler.StartProfiling(LogCategory, "BuildTaskBasedPolicyTasks"))
						{
							// The base task-based policy output is written after the ClientPolicy
							// writer scope ends. It uses the registered tasks collected above.
							base.OnBuildClientConfigXml(workstationGuid, xmlBuilder);
						}
					}
					catch (Exception e)
					{
						EventLog.ReportException("Failed to builc client config for: " + this, e);
						throw;
					}
				}
			}
		}

		/// <summary>
		/// Empty by default. Overrides may write extra elements for the given workstation and agent
		/// version.
		/// </summary>
		protected virtual void ClientConfigXmlCustomSection(Guid workstationGuid, XmlTextWriter xmlBuilder, int smfAgentVersion)
		{
		}

		/// <summary>
		/// containsSwd becomes true when there is at least one software item. complianceOnly stays
		/// true unless some software item's OverrideRemediationSetting differs from NoRemediation.
		/// Example: items set to NoRemediation and ASAP give true and false, so the full job is
		/// built. No software items at all give false and true, which also leads to the full
		/// branch.
		/// </summary>
		private void CalcSwdAndRemediationFlags(out bool containsSwd, out bool complianceOnly)
		{
			containsSwd = false;
			complianceOnly = true;
			foreach (SoftwareDeliveryItem deliveryItem in DeliveryItems.OfType<SoftwareDeliveryItem>())
			{			
				if (deliveryItem.OverrideRemediationSetting != RemediationSettings.NoRemediation)
					complianceOnly = false;
			
				containsSwd = true;
			}
		}

        /// <summary>
        /// method resposible for creating an xml that gets pushed to clients. This method gets called in 2 places
        /// 1. OnSave i.e done when config changes and then pushed to all clients
        /// 2. During client config generation for an agent
        /// the method should always generate registered tasks. These registered tasks are then
        /// checked in OnSave to generate the MDPVersionGuid. If we do not generate registered tasks
        /// the MDPVersion guid will get changed all clients will download the task again.
        /// </summary>
        /// <param name="versionString"></param>
        /// <param name="comment"></param>
        /// <returns></returns>
        internal virtual ClientJobNode CreateManagedDeliveryJob(string versionString, string comment)
		{
			using (CodeProfiler profiler = CodeProfiler.StartProfiling(LogCategory, "CreateManagedDeliveryJob"))
			{
				using (var ctx = ClientConfigGenerationContext.GetContext())
				{
					// Both Save and client-config generation call SetContext before this method.
					// Without a context there is nowhere to collect compliance checks or
					// registered tasks.
					if (ctx == null) throw new BrireRenException("ClientConfigGenerationContext is not set");

					CodeProfiler.AttachFunctionParameter(profiler, "Policy", this);
					CodeProfiler.AttachFunctionParameter(profiler, "GeneratePolicyXml", ctx.GeneratePolicyXml);
					CodeProfiler.AttachFunctionParameter(profiler, "AgentVersion", ctx.AgentVersion);
					CodeProfiler.AttachFunctionParameter(profiler, "AgentSupportsFips", ctx.AgentSupportsFips);

					// Nodes are built only when the context generates policy XML. In the Save pass
					// jobNode stays null, and only the tasks and references behind the nodes are
					// created.
					bool isTraceMode = ctx.GeneratePolicyXml;
					ClientJobNode jobNode = isTraceMode ? new ClientJobNode("job") { Comment = comment } : null;
					if (isTraceMode)
						jobNode.AddAttribute("version", versionString);

					// With a null item list the job holds only its version attribute, or is null
					// in the Save pass.
					if (DeliveryItems == null)
						return jobNode;

					try
					{
						bool containsSwd, complianceOnly;
						CalcSwdAndRemediationFlags(out containsSwd, out complianceOnly);
						CodeProfiler.AttachFunctionParameter(profiler, "ContainsSwd", containsSwd);
						CodeProfiler.AttachFunctionParameter(profiler, "ComplianceOnly", complianceOnly);

						// When every software item skips remediation, the job is compliance-only.
						// Its checks are visible and flagged for targeted inventory, and one
						// compliance section also runs the detection tasks and ends the job.
						if (containsSwd && complianceOnly)
						{
							BuildComplianceCheckTasks(DeliveryItems, false, true, true);
							if (isTraceMode)
							{
								ClientJobSection complianceSection = AddComplianceChecksToJob(false, true, "compliance", StringRefs.compliance);
								jobNode.AddNextNode(complianceSection);
							}
						}
						else
						{
							if (containsSwd)
							{
								// Applicability comes first because it registers the applicability
								// rule tasks and caches the task-based rules. Later steps read
								// those rules for return codes and detection nodes.
								ClientJobSection applicabilitySection = BuildApplicabilityTasksAndChecks(DeliveryItems, "initial applicability tasks and checks", true);
								if (isTraceMode)
									jobNode.AddNextNode(applicabilitySection);

								// Hidden checks, without the targeted-inventory flag, fill the
								// context list. The not-applicable and compliance sections below
								// read that list, so this must precede them.
								BuildComplianceCheckTasks(DeliveryItems, true, true, false);

								if (isTraceMode)
								{
									// CalculateNotApplicableCondition returns null unless every
									// item is a software item that may continue when not
									// applicable.
									jobNode.AddNextNode(CalculateNotApplicableCondition(ctx));
									ClientJobSection preDownloadSection = AddComplianceChecksToJob(true, false, "pre-download compliance", StringRefs.preDownload, HasContinueIfNotApplicableComponents);
									jobNode.AddNextNode(preDownloadSection);
								}

								// CreateVirtualizationTask runs only when virtualization is on. It
								// may switch VirtualizeSoftware off, which changes the parameters
								// chosen for the setup node just below.
								if (VirtualizeSoftware && CreateVirtualizationTask(ctx) && isTraceMode)
								{
									jobNode.AddNextNode(new ClientJobTask(m_gSVSDetectionTriggerGuid, "", false) { Comment = "Check if software virtualization agent is installed" });
								}

								// The default options task must exist before the downloads,
								// because each download node takes @DefaultPolicy from its
								// trigger.
								CreateDefaultPolicyOptionsTask(ctx);
								if (isTraceMode)
								{
									jobNode.AddNextNode(new ClientJobComment("Setup default policy options"));
									ClientJobTask setupTaskNode = new ClientJobTask(m_gSetupPolicyOptionsTrigger, string.Empty, true);
									if (VirtualizeSoftware)
									{
										// With virtualization, @Virtualize comes from the agent
										// detection result at run time, and the layer id and name
										// go along. Otherwise @Virtualize is fixed to 0.
										setupTaskNode.AddParameterFromTrigger(m_gSVSDetectionTriggerGuid, "@Success", "@Virtualize");
										setupTaskNode.AddParameter("@LayerGuid", "System.String", LayerGuid.ToString("b"), false);
										setupTaskNode.AddParameter("@LayerName", "System.String", LayerName, false);
									}
									else
									{
										setupTaskNode.AddParameter("@Virtualize", "System.Boolean", "0", false);
									}
									jobNode.AddNextNode(setupTaskNode);
								}

								// Two passes over the same items. The queue pass creates the
								// DownloadSoftware tasks and, in the Save pass, the item
								// references. The second pass only contributes download nodes in
								// XML mode.
								ClientJobNode queueDownloadsNode = BuildDownloadTasks(ctx.AgentVersion, DeliveryItems, "queue downloads", true);
								ClientJobNode downloadsNode = BuildDownloadTasks(ctx.AgentVersion, DeliveryItems, "downloads", false);
								if (isTraceMode)
								{
									jobNode.AddNextNode(queueDownloadsNode);
									jobNode.AddNextNode(downloadsNode);
								}
							}

							// Execution is built even when there are no software items, so task
							// delivery items are still registered and executed.
							ClientJobNode executionNode = BuildExecutionTasks(DeliveryItems, "top level execution");
							if (isTraceMode)
							{
								jobNode.AddNextNode(executionNode);
								// Final compliance runs the detection tasks again
								// (runDetectionTasks true) with continueJob false, so the job ends
								// with the resulting status.
								ClientJobSection finalComplianceSection = AddComplianceChecksToJob(false, true, "final compliance", StringRefs.postInstall, HasContinueIfNotApplicableComponents);
								jobNode.AddNextNode(finalComplianceSection);
							}
						}
					}
					catch (Exception ex)
					{
						EventLog.ReportException(string.Format("Error while Creating Managed Delivery Job: {0}", this.Guid), ex);
						throw;
					}

					return jobNode;
				}
			}
		}

		/// <summary>
		/// Builds the check that compares an item's detection result with its expected code. It
		/// returns null when no detection rule exists, or when the item may fail and continue
		/// outside targeted inventory. VerifyInstalled items expect the true return code and others
		/// the false one. For DoNotInstallIfSuperceded items, each non-forced superseding component
		/// adds a sub-check on its false detection code. DetectionTaskExists also registers the
		/// detection task.
		/// </summary>
		private ComplianceCheck BuildComplianceCheckTasksForSelf(SoftwareDeliveryItem softDeliveryItem, bool bHidden, bool bCalledForTargetedInventory)
		{
			// if (detection task exists), then insert the detection task
			// and insert the if condition for installation (add a component for it)
			if (DetectionTaskExists(softDeliveryItem) && (softDeliveryItem.FailureOption != FailureOptions.Continue || bCalledForTargetedInventory))
			{
				ComplianceCheck check = new ComplianceCheck
				{
                    TaskTrigger = softDeliveryItem.DetectionTriggerGuid,
					ValueName = "@ReturnValue",
					Value = (softDeliveryItem.ClientDetectionCheck == CommandLineType.ClientDetectionCheckOptions.VerifyInstalled) ?
					DetectionTaskReturnCode(softDeliveryItem, true).ToString() :
					DetectionTaskReturnCode(softDeliveryItem, false).ToString(),
					SoftDeliveryitem = softDeliveryItem,
					Hidden = bHidden
				};

				if (softDeliveryItem.DoNotInstallIfSuperceded)
				{
                    // With bIncludeConditionForSelf false, the superseding components add no
                    // checks of their own, but their dependencies and service packs are still
                    // walked with it set.
                    BuildComplianceCheckTasks(softDeliveryItem.SupercedingComponents, bHidden, false, bCalledForTargetedInventory);

                    foreach (SoftwareDeliveryItem softSuperceding in softDeliveryItem.SupercedingComponents.OfType<SoftwareDeliveryItem>())
					{

						if (!softSuperceding.ForceInstall)
                            check.ArrSupercedingChecks.Add(new ComplianceCheck
                            {
                                TaskTrigger = softSuperceding.DetectionTriggerGuid,
                                ValueName = "@ReturnValue",
                                Value = DetectionTaskReturnCode(softSuperceding, false).ToString(),
                                SoftDeliveryitem = softSuperceding,
                                Hidden = bHidden
                            });
					}
				}

				return check;
			}

			return null;
		}

        /// <summary>
        /// Walks the item tree and appends a ComplianceCheck to the context for each included
        /// software item that is not force-installed and not AlwaysInstall; targeted inventory
        /// ignores the AlwaysInstall rule. Dependencies are always walked with
        /// bIncludeConditionForSelf true. Service packs are walked only below an item that passed
        /// the filters. Exceptions are reported and not rethrown, which leaves the checks added so
        /// far in place.
        /// </summary>
        protected void BuildComplianceCheckTasks(List<DeliveryItem> colDeliveryItems, bool bHidden,
                                                 bool bIncludeConditionForSelf, bool bCalledForTargetedInventory)
		{
		    using (var ctx = ClientConfigGenerationContext.GetContext())
		    {
		        try
		        {
		            if (colDeliveryItems == null || colDeliveryItems.Count == 0)
                        return;
					
                    foreach (SoftwareDeliveryItem softwareDeliveryItem in colDeliveryItems.OfType<SoftwareDeliveryItem>())
                    {
                        if (softwareDeliveryItem.Include)
                        {
                            // Do not include compliance for  dependent packages
                            BuildComplianceCheckTasks(softwareDeliveryItem.Dependencies, bHidden, true,
                                                      bCalledForTargetedInventory);
                            if (!softwareDeliveryItem.ForceInstall ) 
                            {
                                if (softwareDeliveryItem.ClientDetectionCheck != CommandLineType.ClientDetectionCheckOptions.AlwaysInstall || bCalledForTargetedInventory)
                                {
                                    ComplianceCheck check = bIncludeConditionForSelf
                                        ? BuildComplianceCheckTasksForSelf(softwareDeliveryItem, bHidden,
                                                                           bCalledForTargetedInventory)
                                        : null;
                                    if (check != null)
                                        ctx.ArrComplianceChecks.Add(check);

                                    BuildComplianceCheckTasks(softwareDeliveryItem.ServicePacksAndUpdates, bHidden, true,
                                                              bCalledForTargetedInventory);
                                }
                            }
                        }
                    }
                }
		        catch (Exception ex)
		        {
		            EventLog.ReportException("Failed to build compliance check tasks for: " + this, ex);
		        }
		    }
		}

		/// <summary>
		/// Builds the applicability section for a list of items and recurses into dependencies,
		/// superseding and superseded components, and service packs. In the Save pass no nodes
		/// exist, but ApplicabilityTaskExists still registers applicability tasks. Returns null for
		/// an empty list or after a reported exception.
		/// </summary>
		private ClientJobSection BuildApplicabilityTasksAndChecks(List<DeliveryItem> colDeliveryItems, string sectionName, bool includeApplicability)
		{
            using (var ctx = ClientConfigGenerationContext.GetContext())
            {
		        if (colDeliveryItems == null || colDeliveryItems.Count == 0)
		            return null;
				 
				// Only the recursion for superseding components passes a name containing
				// "superceding". In that mode no nested dependency, superseding, superseded or
				// service-pack sections are generated.
				bool bSuperceding = sectionName.ToLower().Contains("superceding");
				
				try
				{
					bool isTraceMode = ctx.GeneratePolicyXml;
					// Generate the section
					ClientJobSection applicabilitySection = isTraceMode ? new ClientJobSection(sectionName) : null;
                    foreach (SoftwareDeliveryItem deliveryItem in colDeliveryItems.OfType<SoftwareDeliveryItem>())
					{
						ClientJobIfElse notApplicableNode = null;
						ClientJobIfElse detectionCheckNode = null;
						  
                        if (deliveryItem.Include)
                        {
							// Items are recorded in the context's included list only while
							// generating XML.
							if (isTraceMode)
							ctx.IncludeDeliveryItem(deliveryItem);
							
							// Dependencies
							if (!bSuperceding)
							{
								ClientJobSection dependencySection =
									BuildApplicabilityTasksAndChecks(deliveryItem.Dependencies,
																	 "applicability for dependencies of " +
																	 deliveryItem.SoftwareComponent,
																	 true);
								if (isTraceMode)
									applicabilitySection.AddNextNode(dependencySection);
							}
							
							if (deliveryItem.DoNotInstallIfSuperceded)
							{
								// Superceded components
								if (!bSuperceding)
								{
									// Superseding components are walked with includeApplicability
									// false, so they get detection nodes but no applicability
									// checks.
									ClientJobSection supercInstallerSection =
										BuildApplicabilityTasksAndChecks(deliveryItem.SupercedingComponents,
																		 "applicability for superceding of " +
																		 deliveryItem.SoftwareComponent, false);
									if (isTraceMode)
									{
										applicabilitySection.AddNextNode(supercInstallerSection);
										
										if (!deliveryItem.ForceInstall)
										{
											// Each non-forced superseding component adds an if on
											// its detection result equal to its false code, nested
											// in the previous if's true branch. notApplicableNode
											// ends as the innermost if, and the item's later nodes
											// go under it. Example: superseding S1 and S2 give
											// section -> if(S1) -> true: if(S2) -> true: the
											// item's nodes.
											foreach (var superComponent in deliveryItem.SupercedingComponents)
											{
												var superDeliveryItem = superComponent as SoftwareDeliveryItem;
												if (superDeliveryItem == null)
													continue;

												if (!superDeliveryItem.ForceInstall)
												{
                                                    var searchForSuperComonentInstalled = new ClientJobIfElse(superDeliveryItem.DetectionTriggerGuid,
																						   "@ReturnValue",
																						   DetectionTaskReturnCode(superDeliveryItem, false).ToString());
													if (notApplicableNode == null)
													{
                                                        applicabilitySection.AddNextNode(searchForSuperComonentInstalled);
                                                        notApplicableNode = searchForSuperComonentInstalled;
                                                    }
                                                    else
													{
														notApplicableNode.AddTrueSubNode(searchForSuperComonentInstalled);
                                                        notApplicableNode = searchForSuperComonentInstalled;
                                                    }
												}
											}
										}
									}
								}
							}
							if (deliveryItem.SupercedeOlderSoftware)
							{
								// Superceded components
								if (!bSuperceding)
								{
									ClientJobSection supercSection =
										BuildApplicabilityTasksAndChecks(deliveryItem.SupercededComponents,
																		 "applicability for superceded components of " +
																		 deliveryItem.SoftwareComponent, false);
									if (isTraceMode)
									{
										if (notApplicableNode != null)
										notApplicableNode.AddTrueSubNode(supercSection);
										else
										applicabilitySection.AddNextNode(supercSection);
									}
								}
							}

                            if (!deliveryItem.ForceInstall)
                            {
                                bool bIncludeApplicabilityCheck = includeApplicability;
                                // The applicability check is dropped when no applicability rule
                                // exists, when the item's override is NoRemediation, or when the
                                // item has neither a package nor a command line.
                                if (!ApplicabilityTaskExists(deliveryItem) ||
                                    deliveryItem.OverrideRemediationSetting == RemediationSettings.NoRemediation ||
                                    (deliveryItem.PackageGuid == Guid.Empty && deliveryItem.CommandLineGuid == Guid.Empty))
                                    bIncludeApplicabilityCheck = false;

                                // Generate the detection task
                                if (isTraceMode && DetectionTaskExists(deliveryItem))
                                {
                                    ClientJobTask taskNode = CreateDetectionTaskNode(deliveryItem,
                                                                                     SWDTaskBasedPolicy.StringRefs.
                                                                                         preDownload, false, false);
                                    if (notApplicableNode != null)
                                        notApplicableNode.AddTrueSubNode(taskNode);
                                    else
                                        applicabilitySection.AddNextNode(taskNode);

                                    if (bIncludeApplicabilityCheck)
                                    {
                                        // Applicability then runs only in the true branch of the
                                        // item's detection comparison. The expected code follows
                                        // the same VerifyInstalled rule as the compliance checks.
                                        detectionCheckNode = new ClientJobIfElse(deliveryItem.DetectionTriggerGuid,
                                                                                "@ReturnValue",
                                                                                (deliveryItem.ClientDetectionCheck ==
                                                                                 CommandLineType.
                                                                                     ClientDetectionCheckOptions.
                                                                                     VerifyInstalled)
                                                                                    ?
                                                                                        DetectionTaskReturnCode(
                                                                                            deliveryItem, true).ToString()
                                                                                    :
                                                                                        DetectionTaskReturnCode(
                                                                                            deliveryItem, false).ToString());
                                        if (notApplicableNode != null)
                                            notApplicableNode.AddTrueSubNode(detectionCheckNode);
                                        else
                                            applicabilitySection.AddNextNode(detectionCheckNode);
                                    }
                                }

                                // Applicability check
                                if (bIncludeApplicabilityCheck)
                                {
                                    if (isTraceMode)
                                    {
                                        ClientJobTask applicabilityTaskNode = CreateApplicabilityTaskNode(
                                            deliveryItem,
                                            SWDTaskBasedPolicy.StringRefs
                                                .preDwnlAppl,
                                            false);
                                        if (detectionCheckNode != null)
                                            detectionCheckNode.AddTrueSubNode(applicabilityTaskNode);
                                        else
                                            applicabilitySection.AddNextNode(applicabilityTaskNode);

                                        // Required items, neither optional nor allowed to continue
                                        // on applicability failure, get NotApplicable status when
                                        // applicability returns the false code.
                                        if (deliveryItem.FailureOption != FailureOptions.Continue &&
                                            !deliveryItem.ContinueOnApplicabilityFailure)
                                        {
                                            ClientJobIfElse ifNotApplicable = new ClientJobIfElse(
                                                deliveryItem.ApplicabilityTriggerGuid,
                                                "@ReturnValue", ApplicabilityTaskReturnCode(deliveryItem, false).ToString());
                                            ifNotApplicable.AddTrueSubNode(new ClientJobSetComplianceStatusNotApplicable
                                            {
                                                Comment = deliveryItem.SoftwareComponent.Name +
                                                          " is required and not applicable, fail compliance."
                                            });
                                            if (detectionCheckNode != null)
                                                detectionCheckNode.AddTrueSubNode(ifNotApplicable);
                                            else if (notApplicableNode != null)
                                                notApplicableNode.AddTrueSubNode(ifNotApplicable);
                                            else applicabilitySection.AddNextNode(ifNotApplicable);
                                        }
                                    }
                                } // end if (bIncludeApplicabilityCheck)
                            } // end if (!deliveryItem.ForceInstall)

                            // Service packs, update checks
                            if (!bSuperceding)
							{
								// Service-pack sections hang under the innermost superseding if
								// when there is one, so they are skipped whenever that chain is.
								ClientJobSection spCheckSection =
									BuildApplicabilityTasksAndChecks(deliveryItem.ServicePacksAndUpdates,
																	 "applicability check for service pack", true);
								if (isTraceMode)
								{
									if (notApplicableNode != null)
									  notApplicableNode.AddTrueSubNode(spCheckSection);
									else
									  applicabilitySection.AddNextNode(spCheckSection);
								}
							}                          
                        }
                    }

				 
					return applicabilitySection;
				}
				catch (Exception ex)
				{
                    EventLog.ReportException(string.Format("Error while Building Applicability Tasks for {0}", this.Guid), ex);
		        }

                return null;
		    }
		}

		/// <summary>
		/// Builds download sections recursively for items whose effective remediation setting is
		/// not NoRemediation. With bQueueOnly in the Save pass, it makes sure each item exists as a
		/// stored item, adds delivery-item and package references, and creates the DownloadSoftware
		/// task. In XML mode it nests detection and optional applicability ifs around each download
		/// node.
		/// </summary>
		private ClientJobNode BuildDownloadTasks(int version, List<DeliveryItem> colDeliveryItems, string sectionName, bool bQueueOnly)
		{		   
			if (colDeliveryItems == null || colDeliveryItems.Count == 0)
				return null;

            using (var ctx = ClientConfigGenerationContext.GetContext())
            {
                bool isTraceMode = (ctx != null) && ctx.GeneratePolicyXml;
                // True only in the recursion for superseded components, which skips the optional
                // applicability gate.
                bool bSuperceding = sectionName.Contains("superceded");
                ClientJobSection downloadsSection = isTraceMode ? new ClientJobSection(sectionName) : null;
                foreach (SoftwareDeliveryItem deliveryItem in colDeliveryItems.OfType<SoftwareDeliveryItem>())
                {
                    if (deliveryItem.Include)
                    {
                        // The effective setting is the item's override when UseOverrides is set,
                        // and the policy's RemediationSetting otherwise.
                        bool valid = (deliveryItem.UseOverrides
                                ? deliveryItem.OverrideRemediationSetting
                                : RemediationSetting) != SWDTaskBasedPolicy.RemediationSettings.NoRemediation;

                        if (valid)
                        {
                            // Dependencies
                            ClientJobNode dependencySection =
                                BuildDownloadTasks(version, deliveryItem.Dependencies,
                                                   "download tasks for dependencies", bQueueOnly);
                            if (isTraceMode)
                                downloadsSection.AddNextNode(dependencySection);

                            ClientJobIfElse continueNode = null;
                            ClientJobIfElse downloadNode = null;

                            if (isTraceMode)
                            {
                                // Superceded components
                                if (deliveryItem.DoNotInstallIfSuperceded)
                                {
                                    // Non-forced superseding components form a chain of nested
                                    // ifs. downloadNode keeps the innermost one, and continueNode
                                    // starts from it.
                                    foreach (DeliveryItem superceding in deliveryItem.SupercedingComponents)
                                    {
                                        SoftwareDeliveryItem superSwDeliveryItem = superceding as SoftwareDeliveryItem;
                                        if (superSwDeliveryItem != null && !superSwDeliveryItem.ForceInstall)
                                        {
                                            ClientJobIfElse supercOK = new ClientJobIfElse(
                                                superSwDeliveryItem.DetectionTriggerGuid,
                                                "@ReturnValue", DetectionTaskReturnCode(deliveryItem, false).ToString(), null);
                                            if (downloadNode == null)
                                                downloadsSection.AddNextNode(supercOK);
                                            else
                                                downloadNode.AddTrueSubNode(supercOK);
                                            downloadNode = supercOK;
                                        }
                                    }

                                    continueNode = downloadNode;
                                }
                            }


                            // A download is produced in the queue pass always. In the other pass
                            // it is produced only when there is no command line, or when a set
                            // command line needs a package.
                            if (bQueueOnly || deliveryItem.CommandLine == null ||
                                (deliveryItem.CommandLineGuid != Guid.Empty &&
                                 deliveryItem.CommandLine.RequiresPackage))
                            {
                                // Item creation and references happen once, in the Save pass's
                                // queue call.
                                if (!isTraceMode && bQueueOnly)
                                {
                                    // Generate software delivery item
                                    if (!(Item.GetItem(deliveryItem.Guid, ItemLoadFlags.Default) is SoftwareDeliveryItem))
                                    {
                                        deliveryItem.Create(ProductGuid);
                                    }

                                    References[DeliveryItemReferenceHint].Add(deliveryItem.Guid,
                                                                              DeliveryItemReferenceHint,
                                                                              ItemReferenceType.DependentChild);

                                    // Add the download array to the policy stuff
                                    if (deliveryItem.PackageGuid != Guid.Empty)
                                        References[PackageServerAssignmentHint].Add(deliveryItem.PackageGuid,
                                                                                    PackageServerAssignmentHint,
                                                                                    ItemReferenceType.RelatedChild);
                                }

                                if (isTraceMode)
                                {
                                    // Write out the XML for downloading this package
                                    // Do detection here

                                    bool bDetectionExists = DetectionTaskExists(deliveryItem);

                                    // if detection is available and not a force install
                                    if (bDetectionExists && !deliveryItem.ForceInstall && deliveryItem.ClientDetectionCheck != CommandLineType.ClientDetectionCheckOptions.AlwaysInstall)
                                    {
                                        // The download sits in the true branch of the detection
                                        // comparison, so an item whose detection gives another
                                        // result skips it. Forced and AlwaysInstall items get no
                                        // such if.
                                        ClientJobIfElse ifCond = new ClientJobIfElse(deliveryItem.DetectionTriggerGuid,
                                                                                     "@ReturnValue",
                                                                                     (deliveryItem.ClientDetectionCheck ==
                                                                                      CommandLineType.
                                                                                          ClientDetectionCheckOptions.
                                                                                          VerifyInstalled)
                                                                                         ?
                                                                                             DetectionTaskReturnCode(
                                                                                                 deliveryItem, true).ToString
                                                                                             ()
                                                                                         :
                                                                                             DetectionTaskReturnCode(
                                                                                                 deliveryItem, false).ToString
                                                                                             ());

                                        if (continueNode != null)
                                            continueNode.AddTrueSubNode(ifCond);
                                        else
                                            downloadsSection.AddNextNode(ifCond);

                                        continueNode = ifCond;
                                    } // end detection used

                                    //==== begin of test for software delivery item "FailureOption = Continue" hack						   		
                                    bool bApplicabilityExists = (deliveryItem.FailureOption == FailureOptions.Continue ||
                                                                 deliveryItem.ContinueOnApplicabilityFailure) &&
                                                                (!deliveryItem.ForceInstall &&
                                                                 ApplicabilityTaskExists(deliveryItem)) &&
                                                                !bSuperceding;

                                    // Optional or continue-on-failure items get an applicability
                                    // gate here, instead of the NotApplicable status used in the
                                    // applicability section. Forced items, items without an
                                    // applicability rule and superseded items skip it.
                                    if (bApplicabilityExists)
                                    {
                                        // abliOptstr only fills the comment text.
                                        string abliOptstr = deliveryItem.FailureOption == FailureOptions.Continue
                                            ? "optional"
                                            : string.Empty;
                                        ClientJobIfElse abliCheck = new ClientJobIfElse(
                                            deliveryItem.ApplicabilityTriggerGuid,
                                            "@ReturnValue", ApplicabilityTaskReturnCode(deliveryItem, true).ToString());
                                        abliCheck.Comment =
                                            string.Format(@"Check if {0} software {1} is applicable to this system",
                                                abliOptstr,
                                                deliveryItem.SoftwareComponent.Name);
                                        if (continueNode != null)
                                            continueNode.AddTrueSubNode(abliCheck);
                                        else
                                            downloadsSection.AddNextNode(abliCheck);

                                        continueNode = abliCheck;
                                    }
                                    //==== end of test for software delivery item "FailureOption = Continue" hack
                                } // end if(isTraceMode)

                                //Add download tasks for superceded items
                                ClientJobNode supercedeSection = null;
                                // Superseded downloads are built in both passes. In XML mode they
                                // are placed just before this item's download node.
                                if (deliveryItem.SupercedeOlderSoftware)
                                {
                                    supercedeSection = BuildDownloadTasks(version,
                                                                          deliveryItem.SupercededComponents,
                                                                          "download tasks for superceded",
                                                                          bQueueOnly);
                                }

                                // New style of dl task generation.
                                if (bQueueOnly)
                                    CreateSoftwareDownloadTask(ctx, deliveryItem, version);

                                if (isTraceMode)
                                {
                                    ClientJobTask downloadNode3 = CreateSoftwareDownloadTaskNode(deliveryItem, bQueueOnly);
                                    if (continueNode != null)
                                    {
                                        continueNode.AddTrueSubNode(supercedeSection);
                                        continueNode.AddTrueSubNode(downloadNode3);
                                    }
                                    else
                                    {
                                        downloadsSection.AddNextNode(supercedeSection);
                                        downloadsSection.AddNextNode(downloadNode3);
                                    }
                                }
                            }

                            // Service packs, update downloads
                            ClientJobNode spCheckSection =
                                BuildDownloadTasks(version, deliveryItem.ServicePacksAndUpdates,
                                                   "downloads for service pack and updates",
                                                   bQueueOnly);
                            // Service-pack downloads go under the superseding chain, not under
                            // this item's detection or applicability ifs.
                            if (isTraceMode)
                            {
                                if (downloadNode != null)
                                    downloadNode.AddTrueSubNode(spCheckSection);
                                else
                                    downloadsSection.AddNextNode(spCheckSection);
                            }
                        } // end if(valid)
                    }
                }


                return downloadsSection;
            }
		}

		/// <summary>
		/// Builds the execution section recursively. A software item adds its dependencies first,
		/// then superseding detection tasks and ifs, its own detection and optional applicability
		/// ifs, service packs, superseded executions and its execution task. Task items are
		/// registered and executed directly. Null or excluded items are skipped, as are items whose
		/// effective remediation is NoRemediation.
		/// </summary>
		private ClientJobNode BuildExecutionTasks(List<DeliveryItem> deliveryItems, string sectionName)
		{
			if (deliveryItems == null || deliveryItems.Count == 0)
				return null;

		    using (var ctx = ClientConfigGenerationContext.GetContext())
		    {
		        bool isTraceMode = (ctx != null) && ctx.GeneratePolicyXml;
		        ClientJobSection executionsSection = isTraceMode ? new ClientJobSection(sectionName) : null;
		        // True only inside the recursion for superseded components.
		        bool bSuperceded = sectionName.Contains("superceded");
			
		        foreach (DeliveryItem deliveryItem in deliveryItems)
		        {
                    if (deliveryItem == null)
                        continue;

					bool valid = deliveryItem.UseOverrides ? deliveryItem.OverrideRemediationSetting != RemediationSettings.NoRemediation : RemediationSetting != RemediationSettings.NoRemediation;
		            if (!deliveryItem.Include)
                        continue;
					
					if(!valid)
						continue;  

                    SoftwareDeliveryItem softwareDeliveryItem = deliveryItem as SoftwareDeliveryItem;
		            TaskDeliveryItem taskDeliveryItem = deliveryItem as TaskDeliveryItem;
		            if (softwareDeliveryItem != null)
                    {
		                ClientJobNode deliverySubGroup =
		                    BuildExecutionTasks(softwareDeliveryItem.Dependencies, "execution for dependencies");
		                if (isTraceMode)
		                    executionsSection.AddNextNode(deliverySubGroup);

		                ClientJobIfElse sectionContinueNode = null;
		                ClientJobIfElse ifElseTaskInstalledContDel = null;

		                // Each non-forced superseding component gets a scheduled detection task
		                // and an if on its false code. Both are placed in the previous if's true
		                // branch, or directly in the section for the first one.
		                if (isTraceMode && softwareDeliveryItem.DoNotInstallIfSuperceded)
		                {
		                    foreach (
		                        var superding in
		                            softwareDeliveryItem.SupercedingComponents.OfType<SoftwareDeliveryItem>())
		                    {
		                        if (superding.ForceInstall)
		                            continue;

		                        ClientJobIfElse supercOK = new ClientJobIfElse(superding.DetectionTriggerGuid,
		                                                                       "@ReturnValue",
		                                                                       DetectionTaskReturnCode(superding, false).
		                                                                           ToString(), null);
		                        ClientJobTask taskNode = CreateDetectionTaskNode(superding,
		                                                                         StringRefs.preInstall, true, true);

		                        if (ifElseTaskInstalledContDel == null)
		                        {
		                            executionsSection.AddNextNode(taskNode);
		                            executionsSection.AddNextNode(supercOK);
		                        }
		                        else
		                        {
		                            ifElseTaskInstalledContDel.AddTrueSubNode(taskNode);
		                            ifElseTaskInstalledContDel.AddTrueSubNode(supercOK);
		                        }

		                        ifElseTaskInstalledContDel = supercOK;
		                    }
		                    // end foreach

		                    sectionContinueNode = ifElseTaskInstalledContDel;
		                }

		                // Detection Checks
		                var isDdtctExistsPerComponent = DetectionTaskExists(softwareDeliveryItem);
		                // Detection and applicability nodes are built only for items that have a
		                // command line or a package.
		                if (isTraceMode && (softwareDeliveryItem.CommandLineGuid != Guid.Empty || softwareDeliveryItem.PackageGuid != Guid.Empty))
		                {
		                    // Generate the detection task
		                    if (isDdtctExistsPerComponent && !softwareDeliveryItem.ForceInstall && softwareDeliveryItem.ClientDetectionCheck != CommandLineType.ClientDetectionCheckOptions.AlwaysInstall)
		                    {
		                        ClientJobTask taskNode = CreateDetectionTaskNode(softwareDeliveryItem,
		                                                                         SWDTaskBasedPolicy.StringRefs.
		                                                                             preInstall,
		                                                                         true, true, true);

		                        // failureAction goes on the detection node only when the item uses
		                        // overrides and must be found.
		                        if (softwareDeliveryItem.FailIfNotFound && softwareDeliveryItem.UseOverrides)
		                            taskNode.AddAttribute("failureAction",
		                                                  softwareDeliveryItem.FailureOption.ToString());

		                        if (sectionContinueNode != null)
		                            sectionContinueNode.AddTrueSubNode(taskNode);
		                        else
		                            executionsSection.AddNextNode(taskNode);

		                        ClientJobIfElse supercContinue = new ClientJobIfElse(
		                            softwareDeliveryItem.DetectionTriggerGuid,
		                            "@ReturnValue", (softwareDeliveryItem.ClientDetectionCheck ==
		                                             CommandLineType.ClientDetectionCheckOptions.VerifyInstalled)
		                                                ? DetectionTaskReturnCode(softwareDeliveryItem, true).ToString()
		                                                : DetectionTaskReturnCode(softwareDeliveryItem, false).ToString());

		                        if (sectionContinueNode != null)
		                            sectionContinueNode.AddTrueSubNode(supercContinue);
		                        else
		                            executionsSection.AddNextNode(supercContinue);

		                        sectionContinueNode = supercContinue;
		                    } //end detection exsists per component

		                    //==== begin of test for software delivery item "FailureOption = Continue" hack
		                    var userCollectInventoryRulesToCheckApplicabilityRule = (softwareDeliveryItem.FailureOption ==
		                                                                             FailureOptions.Continue ||
		                                                                             softwareDeliveryItem.
		                                                                                 ContinueOnApplicabilityFailure) &&
		                                                                            (!softwareDeliveryItem.ForceInstall &&
		                                                                             ApplicabilityTaskExists(
		                                                                                 softwareDeliveryItem)) &&
		                                                                            !bSuperceded;

		                    // Same rule as in the download pass: optional or continue-on-failure
		                    // items that are not forced and have an applicability rule, outside
		                    // the superseded recursion.
		                    string abliOptstr = softwareDeliveryItem.FailureOption == FailureOptions.Continue
		                        ? "optional"
		                        : string.Empty;
		                    if (userCollectInventoryRulesToCheckApplicabilityRule)
		                    {
		                        ClientJobTask abliCheckNode = CreateApplicabilityTaskNode(softwareDeliveryItem,
		                                                                                  SWDTaskBasedPolicy.StringRefs
		                                                                                      .preInstlAppl, true);
		                        abliCheckNode.Comment =
		                            string.Format(@"Check if {0} software {1} is applicable to this system", abliOptstr,
		                                          softwareDeliveryItem.SoftwareComponent.Name);

		                        if (sectionContinueNode != null)
		                            sectionContinueNode.AddTrueSubNode(abliCheckNode);
		                        else
		                            executionsSection.AddNextNode(abliCheckNode);

		                        ClientJobIfElse addJobContion = new ClientJobIfElse(
		                            softwareDeliveryItem.ApplicabilityTriggerGuid,
		                            "@ReturnValue",
		                            ApplicabilityTaskReturnCode(softwareDeliveryItem, true).ToString());

		                        if (sectionContinueNode != null)
		                            sectionContinueNode.AddTrueSubNode(addJobContion);
		                        else
		                            executionsSection.AddNextNode(addJobContion);

		                        sectionContinueNode = addJobContion;
		                    }
		                    //==== end of test for software delivery item "FailureOption = Continue" hack
		                } // end if(isTraceMode &&...)

                        // Service packs, update checks
		                if (softwareDeliveryItem.CommandLine != null
		                    && softwareDeliveryItem.CommandLine.CommandLineType ==
		                    Constants.CommandLineTypes.Uninstall)
		                {
		                    // For uninstall command lines, service packs run before the item's own
		                    // execution, inside its detection and applicability ifs. For other
		                    // command lines, the later block places them after it, under the
		                    // superseding chain only.
		                    ClientJobNode spCheckSection =
		                        BuildExecutionTasks(softwareDeliveryItem.ServicePacksAndUpdates,
		                                            "execution for service pack and updates");
		                    if (isTraceMode)
		                    {
		                        if (sectionContinueNode != null)
		                            sectionContinueNode.AddTrueSubNode(spCheckSection);
		                        else
		                            executionsSection.AddNextNode(spCheckSection);
		                    }
		                }

		                ClientJobNode sectionSuperceded = null;
		                if (softwareDeliveryItem.SupercedeOlderSoftware)
		                {
		                    sectionSuperceded = BuildExecutionTasks(softwareDeliveryItem.SupercededComponents,
		                                                            "execution for superceded");
		                }

		                ClientJobNode sectionTask = null;
		                // Only items with a command line get an execution task.
		                // CreateSoftwareExecutionTask creates and registers it in both passes.
		                if (softwareDeliveryItem.CommandLineGuid != Guid.Empty)
		                {
		                    CreateSoftwareExecutionTask(ctx, softwareDeliveryItem, isDdtctExistsPerComponent);
		                    if (isTraceMode)
		                        sectionTask = CreateSoftwareExecutionTaskNode(softwareDeliveryItem,
		                                                                      isDdtctExistsPerComponent);
		                }

		                if (isTraceMode)
		                {
		                    if (sectionContinueNode != null)
		                    {
		                        sectionContinueNode.AddTrueSubNode(sectionSuperceded);
		                        sectionContinueNode.AddTrueSubNode(sectionTask);
		                    }
		                    else
		                    {
		                        executionsSection.AddNextNode(sectionSuperceded);
		                        executionsSection.AddNextNode(sectionTask);
		                    }
		                }

		                // Service packs, update checks
		                if (softwareDeliveryItem.CommandLine != null
		                    && softwareDeliveryItem.CommandLine.CommandLineType !=
		                    Constants.CommandLineTypes.Uninstall)
		                {
		                    ClientJobNode spCheckSection =
		                        BuildExecutionTasks(softwareDeliveryItem.ServicePacksAndUpdates,
		                                            "execution for service pack and updates");
		                    if (isTraceMode)
		                    {
		                        if (ifElseTaskInstalledContDel != null)
		                            ifElseTaskInstalledContDel.AddTrueSubNode(spCheckSection);
		                        else
		                            executionsSection.AddNextNode(spCheckSection);
		                    }
		                }
		            }
		            else if (taskDeliveryItem != null && ctx != null) // it is  task delivery item
		            {
		                // Task items register their execution task as RelatedChild. When both a
		                // prerequisite and its task exist, the prerequisite task is registered as
		                // DependentChild.
		                ctx.TasksManager.AddRegisteredTask(taskDeliveryItem.ExecutionTriggerGuid,
		                                                    taskDeliveryItem.ItemGuid, ItemReferenceType.RelatedChild);
		                if (taskDeliveryItem.Prerequisite != null && taskDeliveryItem.PrerequisiteTask != null)
		                {
		                    ctx.TasksManager.AddRegisteredTask(taskDeliveryItem.PrerequisiteTriggerGuid,
		                                                        taskDeliveryItem.PrerequisiteTaskGuid,
		                                                        ItemReferenceType.DependentChild);
		                }

		                // The delivery task is saved again only when its state changed; the
		                // verbose log then reports its VersionGuid.
		                ResaveDeliveryTaskIfNeeded(taskDeliveryItem.ItemGuid);

		                if (isTraceMode)
		                {
		                    GenerateTaskExecutionSection(executionsSection, taskDeliveryItem);
		                }
		            }
		        }

		        return executionsSection;
		    }
		}

		private void GenerateTaskExecutionSection(ClientJobSection root, TaskDeliveryItem taskDeliveryItem)
		{
			ClientJobTask executionNode = CreateExecutionTaskNode(taskDeliveryItem);
			bool needsPrereqCheck = taskDeliveryItem.Prerequisite != null && taskDeliveryItem.PrerequisiteTask != null;

			if(needsPrereqCheck)
			{
				string message = string.Format(GetString(StringRefs.preRunTaskCheck), Item.GetName(taskDeliveryItem.ItemGuid));
				ClientJobTask prereqNode = new ClientJobTask(taskDeliveryItem.PrerequisiteTriggerGuid, message, false, false);
				AddScheduleToTask(taskDeliveryItem, ref prereqNode);
				root.AddNextNode(prereqNode);
			}

			// Prerequisite is dereferenced only when needsPrereqCheck holds, so a missing
			// prerequisite never reaches EvaluatedValue.
			ClientJobIfElse prereqIfElse = needsPrereqCheck ? new ClientJobIfElse(taskDeliveryItem.PrerequisiteTriggerGuid, "@ReturnValue", 
				taskDeliveryItem.Prerequisite.EvaluatedValue ? "1" : "0"): null;

			if(prereqIfElse != null)
			{
				prereqIfElse.AddTrueSubNode(executionNode);
				root.AddNextNode(prereqIfElse);
			} else
				root.AddNextNode(executionNode);
		}


		/// <summary>
		/// Reads the task read-only first and reloads it writeable only when IsTaskChanged reports
		/// a change, so unchanged tasks are not written. Tasks that are not IDeliverSoftwareTask
		/// are left alone.
		/// </summary>
		private static void ResaveDeliveryTaskIfNeeded(Guid taskGuid)
		{
			var baseTask = Item.GetItem<BaseTask>(taskGuid, ItemLoadFlags.Default);
			var deliveryTask = baseTask as IDeliverSoftwareTask;
			if(deliveryTask == null) return;

			if(deliveryTask.IsTaskChanged())
			{
				baseTask = Item.GetItem<BaseTask>(taskGuid, ItemLoadFlags.WriteableIgnoreAll);
				baseTask.Save();

				if(EventLog.IsVerbose)
					EventLog.ReportVerbose("Software Delivery Task state hash has been changed and task is updated. New version: " + baseTask.VersionGuid);
			}
		}

		/// <summary>
		/// Adds a task-based detection node to parentNode only when the context cached a task-based
		/// rule for the trigger, which InventoryRuleTaskExists does on first registration. It also
		/// copies the rule's TerminatedAfter onto parentNode. Applicability passes no
		/// InventoryRuleCheck.
		/// </summary>
		private static void AddTaskBasedDetectionSection(ClientJobNode parentNode,  SoftwareDeliveryItem deliveryItem, bool bDetection)
		{
		    using (var ctx = ClientConfigGenerationContext.GetContext())
		    {
		        Guid triggerGuid = bDetection ? deliveryItem.DetectionTriggerGuid : deliveryItem.ApplicabilityTriggerGuid;

		        var rule = ctx.TasksManager.GetTaskBasedInventoryRule(triggerGuid);

                if (rule == null)
                    return;

		        InventoryRuleCheck inventoryRuleCheck = bDetection ? deliveryItem.SoftwareComponent.DetectionTask : null;
                parentNode.AddNextNode(new ClientJobTaskBasedDetectionNode(inventoryRuleCheck, rule, bDetection));

		        parentNode.AddAttribute("terminateAfter", rule.TerminatedAfter.ToString());
		    }
		}

		/// <summary>
		/// Detection task node named from the nameRef resource and the component name. addSchedule
		/// adds the remediation schedule attributes, and a task-based rule adds its detection
		/// child.
		/// </summary>
		private ClientJobTask CreateDetectionTaskNode(SoftwareDeliveryItem deliveryItem, StringRefs nameRef, bool hidden, bool addSchedule, bool hiddenFirst = false)
		{
			if(deliveryItem == null)
				return null;
		
			ClientJobTask taskNode = new ClientJobTask(deliveryItem.DetectionTriggerGuid,
			                                 string.Format(GetString(nameRef), deliveryItem.SoftwareComponent.Name),
												 hidden, hiddenFirst);
            taskNode.AddExecutionContext(deliveryItem);
			if (addSchedule)
				AddScheduleToTask(deliveryItem, ref taskNode);

			AddTaskBasedDetectionSection(taskNode, deliveryItem, true);
			return taskNode;
		}

		/// <summary>
		/// Applicability counterpart of CreateDetectionTaskNode. It never carries a schedule.
		/// </summary>
		private static ClientJobTask CreateApplicabilityTaskNode(SoftwareDeliveryItem deliveryItem, StringRefs nameRef, bool hidden)
		{
			if(deliveryItem == null)
				return null;
        
			ClientJobTask taskNode = new ClientJobTask(deliveryItem.ApplicabilityTriggerGuid,
												  	   string.Format(GetString(nameRef), 
													   deliveryItem.SoftwareComponent.Name),
													   hidden);
			taskNode.Comment = "Check if " + deliveryItem.SoftwareComponent.Name + " is applicable";
            taskNode.AddExecutionContext(deliveryItem);
			AddTaskBasedDetectionSection(taskNode, deliveryItem, false);

			return taskNode;
		}

		private ClientJobTask CreateSoftwareDownloadTaskNode(SoftwareDeliveryItem deliveryItem, bool bQueueOnly)
		{
			// See if the software delivery item needs to be downloaded
			// Always download if it is queue mode, or package is empty
			ClientJobTask taskNode = new ClientJobTask(deliveryItem.DownloadTriggerGuid,
			                                 string.Format(GetString(bQueueOnly ? StringRefs.queueDownloadPackage : StringRefs.downloadPackage), deliveryItem.SoftwareComponent.Name),
												 (deliveryItem.PackageGuid == Guid.Empty) | bQueueOnly,
												 false);

			taskNode.AddAttribute("failureAction", deliveryItem.FailureOption.ToString());
			taskNode.AddAttribute("runRestriction", deliveryItem.RunRestriction.ToString());
			taskNode.AddAttribute("terminateAfter", deliveryItem.TerminateTaskAfter.ToString());
			taskNode.AddAttribute("maxRetries", deliveryItem.MaxRetries.ToString());

			// default policy
			taskNode.AddParameterFromTrigger(m_gSetupPolicyOptionsTrigger, "@DefaultPolicy", "@DefaultPolicy");
			// @DefaultPolicy is taken from the setup options trigger. @queueOnly is 1 in the queue
			// pass and 0 in the download pass.
			taskNode.AddParameter("@queueOnly", "System.Boolean", bQueueOnly ? "1" : "0", false);
			return taskNode;
		}

		private ClientJobTask CreateSoftwareExecutionTaskNode(SoftwareDeliveryItem deliveryItem, bool useDetection)
		{
			var taskNode = new ClientJobTask(deliveryItem.ExecutionTriggerGuid, 
                Brareza.SoftwareManagement.Tasks.SoftwareExecution.GetExecutionTaskName(deliveryItem), false) { Comment = "Execution for " + deliveryItem.SoftwareComponent.Name };

			taskNode.AddAttribute("failureAction", deliveryItem.FailureOption.ToString());
			taskNode.AddAttribute("maxRetries", deliveryItem.MaxRetries.ToString());
			taskNode.AddAttribute("terminateAfter", deliveryItem.TerminateTaskAfter.ToString());
			taskNode.AddAttribute("runRestriction", deliveryItem.RunRestriction.ToString());
			AddScheduleToTask(deliveryItem, ref taskNode);

			// Task-based detection already has its own node, so @includeDetection is set only for
			// other detection kinds, and only when detection applies to the item.
			if (useDetection 
                && !deliveryItem.ForceInstall && deliveryItem.ClientDetectionCheck != CommandLineType.ClientDetectionCheckOptions.AlwaysInstall &&
			    !DetectionTaskIsTaskBased(deliveryItem))
			{
				taskNode.AddParameter("@includeDetection", "System.Int32", "1", false);
			}
            taskNode.AddExecutionContext(deliveryItem);
            return taskNode;
		}

		/// <summary>
		/// Adds the 2 schedule attributes to the given taskNode
		/// </summary>
		/// <param name="deliveryItem"></param>
		/// <param name="taskNode"></param>
		private void AddScheduleToTask(DeliveryItem deliveryItem, ref ClientJobTask taskNode)
		{
			// With overrides, both attributes come from the item. Otherwise the policy's
			// RemediationSetting and shared remediation schedule are used. registeredSchedule is
			// written, in braced upper-case form, only for the RegisteredSchedule setting.
			if (deliveryItem.UseOverrides)
			{
				taskNode.AddAttribute("useMaintenanceWindow", deliveryItem.OverrideRemediationSetting == RemediationSettings.UseMaintenanceWindow ? "true" : "false");
				// add schedule if override is registered schedule and registered schedule is defined
				if (deliveryItem.RegisteredRemediationSchedule != Guid.Empty && 
					deliveryItem.OverrideRemediationSetting == RemediationSettings.RegisteredSchedule)
				{
					taskNode.AddAttribute("registeredSchedule", deliveryItem.RegisteredRemediationSchedule.ToString("B").ToUpper());
				}
			}
			else
			{
				taskNode.AddAttribute("useMaintenanceWindow", RemediationSetting == RemediationSettings.UseMaintenanceWindow ? "true" : "false");
				if (RemediationSetting.Equals(RemediationSettings.RegisteredSchedule))
				{
					if (!RemediationSharedScheduleGuid.Equals(Guid.Empty))
					{
						taskNode.AddAttribute("registeredSchedule", RemediationSharedScheduleGuid.ToString("B").ToUpper());
					}
				}
			}
		}

		/// <summary>
		/// Same schedule rules as AddScheduleToTask. The failure, retry, timeout and
		/// run-restriction attributes are written only when the task item uses overrides.
		/// </summary>
		private ClientJobTask CreateExecutionTaskNode(TaskDeliveryItem tdi)
		{
			ClientJobTask node = new ClientJobTask(tdi.ExecutionTriggerGuid, string.Empty, false);
			node.Comment = "Execute task " + Item.GetName(tdi.ItemGuid);

			if (tdi.UseOverrides)
			{
				node.AddAttribute("failureAction", tdi.FailureOption.ToString());
				node.AddAttribute("maxRetries", tdi.MaxRetries.ToString());
				node.AddAttribute("terminateAfter", tdi.TerminateTaskAfter.ToString());
				node.AddAttribute("runRestriction", tdi.RunRestriction.ToString());
				node.AddAttribute("useMaintenanceWindow", tdi.OverrideRemediationSetting == RemediationSettings.UseMaintenanceWindow ? "true" : "false");
				if (tdi.RegisteredRemediationSchedule != Guid.Empty && tdi.OverrideRemediationSetting == RemediationSettings.RegisteredSchedule)
					node.AddAttribute("registeredSchedule", tdi.RegisteredRemediationSchedule.ToString("B").ToUpper());
			}
			else
			{
				node.AddAttribute("useMaintenanceWindow", RemediationSetting == RemediationSettings.UseMaintenanceWindow ? "true" : "false");
				if (RemediationSetting.Equals(RemediationSettings.RegisteredSchedule))
				{
					if (!RemediationSharedScheduleGuid.Equals(Guid.Empty))
					{
						node.AddAttribute("registeredSchedule", RemediationSharedScheduleGuid.ToString("B").ToUpper());
					}
				}
			}
			
			return node;
		}

	    /// <summary>
	    /// Emits a detection task for every collected check, superseding ones first. The schedule
	    /// is added only for the postInstall name, which only the final compliance section uses.
	    /// </summary>
	    private void RunDetectionTasks(ClientConfigGenerationContext ctx, ClientJobSection root, StringRefs nameRef)
	    {
	        foreach (var check in ctx.ArrComplianceChecks)
	        {
	            // Detection for superceding components
	            foreach (var supercheck in check.ArrSupercedingChecks)
	            {
	                root.AddNextNode(CreateDetectionTaskNode(
	                    supercheck.SoftDeliveryitem,
	                    nameRef,
	                    check.Hidden,
	                    nameRef == StringRefs.postInstall, false));
	            }

	            root.AddNextNode(CreateDetectionTaskNode(
	                check.SoftDeliveryitem,
	                nameRef,
	                check.Hidden,
	                nameRef == StringRefs.postInstall, false));
	        }
	    }

	    /// <summary>
	    /// Checks for items that may continue on applicability failure get an extra applicability
	    /// condition before the item is marked non-compliant.
	    /// </summary>
	    private bool UseApplicabilityCheckForCompliance(ComplianceCheck check)
	    {
	        return check.SoftDeliveryitem != null && ApplicabilityTaskExists(check.SoftDeliveryitem) &&
	               check.SoftDeliveryitem.ContinueOnApplicabilityFailure && !check.SoftDeliveryitem.ForceInstall;
	    }

	    /// <summary>
	    /// Turns the collected checks into status nodes. Each if is linked into the chain held by
	    /// topIfElse. After a superseding if (bIsSecondIf true), the next if goes into its
	    /// TrueSubNode. After an item's own if, the next goes into its FalseSubNode, or in
	    /// notApplicableAllowedMode is appended to the section. Example in normal mode: checks A
	    /// and B without superseding give section -&gt; if(A), with if(B) set as A's FalseSubNode.
	    /// </summary>
	    private ClientJobSection AddComplianceChecksToJob(bool continueJob, bool runDetectionTasks, string sectionName,
	                                                      StringRefs nameRef, bool notApplicableAllowedMode = false)
	    {
	        using (var ctx = ClientConfigGenerationContext.GetContext())
	        {
	            ClientJobSection complianceCheck = new ClientJobSection(sectionName);

                // Generate nested if condition objects
                if (runDetectionTasks)
	                RunDetectionTasks(ctx, complianceCheck, nameRef);

	            ClientJobIfElse topIfElse = null;
	            bool bIsSecondIf = false;

	            // Needs at least one check, notApplicableAllowedMode and a continuing job. The
	            // Compliant status then precedes every check node.
	            if (ctx.ArrComplianceChecks.Count > 0 & notApplicableAllowedMode & continueJob)
	            {
	                complianceCheck.AddNextNode(new ClientJobSetComplianceStatus(ComplianceStatus.Compliant, true));
	            }

	            // Set up the compliant and non- compliant flags once
	            ClientJobSetComplianceStatus nonCompliantNode = new ClientJobSetComplianceStatus(
	                ComplianceStatus.NotCompliant, continueJob);
	            // Both status nodes are single instances shared by every check's if.
	            ClientJobSetComplianceStatus compliantNode = new ClientJobSetComplianceStatus(ComplianceStatus.Compliant,
	                                                                                          continueJob);
	            // Generate the compliance checks in the pre-install case
	            foreach (ComplianceCheck check in ctx.ArrComplianceChecks)
	            {
	                // Checks without a trigger are skipped entirely, including their superseding
	                // sub-checks.
	                if (check.TaskTrigger == Guid.Empty) continue;

	                // superceding component checks
	                foreach (ComplianceCheck superceding in check.ArrSupercedingChecks)
	                {
	                    // Software component is not installed, component is installed, and superceding components are installed
	                    ClientJobIfElse compliantSupercIf = new ClientJobIfElse(superceding.TaskTrigger,
	                                                                            superceding.ValueName,
	                                                                            check.Value, null,
	                                                                            (notApplicableAllowedMode)
	                                                                                ? null
	                                                                                : new ClientJobSetComplianceStatus(
	                                                                                      ComplianceStatus.Compliant,
	                                                                                      continueJob));

	                    // Each superseding if compares the superseding trigger's result with the
	                    // parent check's Value. In notApplicableAllowedMode it carries no
	                    // Compliant status.
	                    if (topIfElse != null)
	                    {
	                        if (bIsSecondIf)
	                            topIfElse.TrueSubNode = compliantSupercIf;
	                        else if (!notApplicableAllowedMode)
	                            topIfElse.FalseSubNode = compliantSupercIf;
	                    }
	                    else
	                        complianceCheck.AddNextNode(compliantSupercIf);

	                    topIfElse = compliantSupercIf;
	                    bIsSecondIf = true;
	                }

	                // Generate the sw delivery item check's sequence
	                var softDeliveryItem = check.SoftDeliveryitem;
	                // With an applicability condition, nonCompliantNode is handed to the
	                // applicability if's constructor. The item's if then gets that applicability
	                // if in its true branch instead of the status nodes.
	                ClientJobIfElse compliantIf = UseApplicabilityCheckForCompliance(check)
	                                                  ? new ClientJobIfElse(softDeliveryItem.ApplicabilityTriggerGuid,
	                                                                        "@ReturnValue",
	                                                                        ApplicabilityTaskReturnCode(softDeliveryItem,
	                                                                                                    true).ToString(),
	                                                                        nonCompliantNode)
	                                                  : null;

	                ClientJobIfElse ifElse = new ClientJobIfElse(check.TaskTrigger, check.ValueName, check.Value);

	                if (compliantIf != null)
	                    ifElse.AddTrueSubNode(compliantIf);
	                else
	                {
	                    ifElse.AddTrueSubNode(nonCompliantNode);
	                    if (!notApplicableAllowedMode)
	                        ifElse.AddFalseSubNode(compliantNode);
	                }

	                if (bIsSecondIf)
	                    topIfElse.TrueSubNode = ifElse;
	                else if (topIfElse == null || notApplicableAllowedMode)
                        complianceCheck.AddNextNode(ifElse);
	                else
	                    topIfElse.FalseSubNode = ifElse;

	                topIfElse = ifElse;
	                bIsSecondIf = false;
	            }

				// final check in job -> if(!continue){fail} -> will be reached when continueJob = false && containingNodesReached
	            if (!continueJob && (complianceCheck.SubNodesCount == 0 || notApplicableAllowedMode))
	                complianceCheck.AddNextNode(new ClientJobSetComplianceStatus(ComplianceStatus.Compliant, false));

	            return complianceCheck;
	        }
	    }

	    /// <summary>
	    /// True when any software item is not forced, has a component with an applicability rule
	    /// and may continue on applicability failure. Checking also registers the applicability
	    /// tasks of the items it reaches before the first match.
	    /// </summary>
	    private bool HasContinueIfNotApplicableComponents
	    {
	        get
	        {
	            if(DeliveryItems == null || DeliveryItems.Count == 0) 
	                return false;

	            foreach (var item in DeliveryItems.OfType<SoftwareDeliveryItem>())
	            {
	                if (!item.ForceInstall && item.SoftwareComponent != null && 
						ApplicabilityTaskExists(item) &&
	                    item.ContinueOnApplicabilityFailure)
	                    return true;
	            }
	            return false;
	        }
	    }

	    /// <summary>
	    /// Produces a section that sets NotApplicable only when every top-level item qualifies and,
	    /// at run time, each item's check matches and its applicability returns the false code.
	    /// Each item's ifNotApplicable is handed to its check's if constructor, and the next item's
	    /// check goes into that ifNotApplicable's true branch. The innermost one gets the
	    /// NotApplicable status.
	    /// </summary>
	    private ClientJobSection CalculateNotApplicableCondition(ClientConfigGenerationContext ctx)
	    {
	        // Return if there are no items
	        if (DeliveryItems == null || DeliveryItems.Count == 0)
	            return null;

	        // Return if not all delivery items are software delivery items
	        if (DeliveryItems.OfType<SoftwareDeliveryItem>().Count() < DeliveryItems.Count)
	            return null;

	        // Return if any delivery item cannot continue when not applicable:
	        foreach (var item in DeliveryItems.OfType<SoftwareDeliveryItem>())
	        {
	            if (item.ForceInstall || item.SoftwareComponent == null || !ApplicabilityTaskExists(item) ||
	                !item.ContinueOnApplicabilityFailure)
	                return null;
	        }
			
            // Generate the not applicable checks
	        ClientJobSection section = new ClientJobSection("Not Applicable check");
	        ClientJobIfElse topIfElse = null;

	        // Top-level item ids. They keep checks that belong to dependencies or service packs
	        // out of the chain.
	        List<Guid> mdpItems = (from deliveryItem in DeliveryItems
	                               select deliveryItem.Guid).ToList();
	        // Generate not applicable item checks first
	        foreach (ComplianceCheck check in ctx.ArrComplianceChecks)
	        {
	            if (mdpItems.Contains(check.SoftDeliveryitem.Guid))
	            {
	                ClientJobIfElse ifNotApplicable = new ClientJobIfElse(check.SoftDeliveryitem.ApplicabilityTriggerGuid,
	                                                                      "@ReturnValue",
	                                                                      ApplicabilityTaskReturnCode(
	                                                                          check.SoftDeliveryitem, false).ToString());
	                ClientJobIfElse ifItemSucceeded = new ClientJobIfElse(check.TaskTrigger, check.ValueName, check.Value,
	                                                                      ifNotApplicable, null);

	                if (topIfElse != null)
	                    topIfElse.AddTrueSubNode(ifItemSucceeded);
	                else
	                    section.AddNextNode(ifItemSucceeded);

	                topIfElse = ifNotApplicable;
	            }
	        }
	        if (topIfElse != null)
				// if nothing  else was perfromed
	            topIfElse.AddTrueSubNode(new ClientJobSetComplianceStatusNotApplicable());
	        return section;
	    }

	    /// <summary>
	    /// Returns true and records the trigger when the component has a detection or applicability
	    /// rule check. A trigger already registered in this walk returns at once. Otherwise the
	    /// trigger is registered against the task of a task-based rule when RuleGuid loads one, or
	    /// against the rule check itself, and the task-based rule is cached. Returns false only
	    /// when the component has no such rule check.
	    /// </summary>
	    private bool InventoryRuleTaskExists(SoftwareDeliveryItem deliveryItem, bool bDetection)
	    {
            using (var ctx = ClientConfigGenerationContext.GetContext())
            {
	            Guid triggerGuid = bDetection
	                                   ? deliveryItem.DetectionTriggerGuid
	                                   : deliveryItem.ApplicabilityTriggerGuid;

                // Previously registered.
	            if (ctx.TasksManager.IsTaskRegistered(triggerGuid))
	                return true;

            // Look up new client rule.
	            InventoryRuleCheck inventoryRuleCheck = bDetection
	                                                        ? deliveryItem.SoftwareComponent.DetectionTask
	                                                        : deliveryItem.SoftwareComponent.ApplicabilityCheckTask;

	            if (inventoryRuleCheck == null)
	                return false;

	            TaskBasedInventoryRule inventoryRule = inventoryRuleCheck.RuleGuid == Guid.Empty
	                                                       ? null
	                                                       : Item.GetItem(inventoryRuleCheck.RuleGuid,
	                                                                      ItemLoadFlags.Default) as
	                                                         TaskBasedInventoryRule;

	            ctx.TasksManager.AddInventoryRuleCheckData(triggerGuid, inventoryRule == null
	                                                                        ? inventoryRuleCheck.Guid
	                                                                        : inventoryRule.TaskGuid,
	                                                       inventoryRule);
	        }

	        return true;
	    }

	    private bool DetectionTaskExists(SoftwareDeliveryItem deliveryItem)
	    {
	        return InventoryRuleTaskExists(deliveryItem, true);
	    }

	    private bool DetectionTaskIsTaskBased(SoftwareDeliveryItem deliveryItem)
	    {
	        using (var ctx = ClientConfigGenerationContext.GetContext())
	        {
	            Guid triggerGuid = deliveryItem.DetectionTriggerGuid;
	            return ctx.TasksManager.GetTaskBasedInventoryRule(triggerGuid) != null;
	        }
	    }

	    private bool ApplicabilityTaskExists(SoftwareDeliveryItem deliveryItem)
	    {
	        return InventoryRuleTaskExists(deliveryItem, false);
	    }

	    /// <summary>
	    /// Uses the cached task-based rule's true or false code when one was registered for the
	    /// trigger in this walk, and 1 for true or 0 for false otherwise. Callers therefore
	    /// register the trigger first to get the rule's codes.
	    /// </summary>
	    internal static int InventoryRuleTaskReturnCode(SoftwareDeliveryItem deliveryItem, bool bDetection, bool trueReturnCode)
	    {
	        Guid triggerGuid = bDetection ? deliveryItem.DetectionTriggerGuid : deliveryItem.ApplicabilityTriggerGuid;
	        using (var ctx = ClientConfigGenerationContext.GetContext())
	        {
	            var rule = ctx.TasksManager.GetTaskBasedInventoryRule(triggerGuid);
	            if (rule != null)
	                return trueReturnCode ? rule.TrueDetectionReturnCode : rule.FalseDetectionReturnCode;
	        }

            return trueReturnCode ? 1 : 0;
	    }

	    internal static int DetectionTaskReturnCode(SoftwareDeliveryItem deliveryItem, bool trueReturnCode)
	    {
	        return InventoryRuleTaskReturnCode(deliveryItem, true, trueReturnCode);
	    }

	    internal static int ApplicabilityTaskReturnCode(SoftwareDeliveryItem deliveryItem, bool trueReturnCode)
	    {
	        return InventoryRuleTaskReturnCode(deliveryItem, false, trueReturnCode);
	    }

		/// <summary>
		/// Effective maintenance-window use, by the same override rule as AddScheduleToTask.
		/// </summary>
		private bool GetEffectiveMaintenanceWindowUsage(SoftwareDeliveryItem deliveryItem)
		{
			if (deliveryItem.UseOverrides)
				return deliveryItem.OverrideRemediationSetting == RemediationSettings.UseMaintenanceWindow;
			
			return RemediationSetting == RemediationSettings.UseMaintenanceWindow;
		}

		/// <summary>
		/// Serializes the item's delivery settings, the policy id and the maintenance-window flag.
		/// The result is stored on the download task and compared to decide whether the task must
		/// be saved. BuildDeliveryXml gets true for agents at or above CLIENT_JOB_VER_80.
		/// </summary>
		private string ConstructOverridesXmlForDownloadTask(SoftwareDeliveryItem deliveryItem, int aVersion)
		{
			StringWriter stringWriter = new StringWriter();
			XmlTextWriter w = new XmlTextWriter(stringWriter);
			w.WriteStartElement("overrides");
			deliveryItem.BuildDeliveryXml(w, (aVersion >= CLIENT_JOB_VER_80), this);
			w.WriteElementString("policyGuid", Guid.ToString("B"));
			// bool.ToString writes True or False, so any change in this text also counts as a task
			// definition change.
			w.WriteElementString("useMaintenanceWindow", GetEffectiveMaintenanceWindowUsage(deliveryItem).ToString());
			w.WriteEndElement();
			return stringWriter.ToString();
		}

		/// <summary>
		/// Finds the download task registered under the item's trigger, creates it if missing, and
		/// updates it only when TaskDefinitionHasChanged reports a difference, so unchanged tasks
		/// are not written again. The trigger is then registered in the context. If the writeable
		/// reload finds no task, nothing is saved or registered.
		/// </summary>
		private void CreateSoftwareDownloadTask(
			ClientConfigGenerationContext ctx,
			SoftwareDeliveryItem deliveryItem,
			int aVersion)
		{
			// Get the SoftwareDownload Task
			DownloadSoftware task = ctx.TasksManager.GetTaskByTriggerReadOnly<DownloadSoftware>(deliveryItem.DownloadTriggerGuid);
		
			// Check to see if the task exists, and if not, create it.
			bool bNewTask = false;
			
		    string strOverrideXml = this.ConstructOverridesXmlForDownloadTask(deliveryItem, aVersion);
			if (task == null)
			{
				task = new DownloadSoftware
				{
					Name = SoftwareManagementHelper.BuildItemNameString(string.Format(GetString(StringRefs.downloadPackage), deliveryItem.SoftwareComponent.Name)),
					ItemAttributes = ItemAttributes.DoNotExport,

					AdvertGuid = deliveryItem.AdvertGuid,
					PackageGuid = deliveryItem.PackageGuid,
					CommandLineGuid = deliveryItem.CommandLineGuid,

			        SendStatusEvents = StatusEventsEnabled,
				    OverrideXml = strOverrideXml
				};

				bNewTask = true;
			}

			// Database write optimization: Save only if something has changed in the task or if new task created
            bool bSaveTask = false;
            if (bNewTask || task.TaskDefinitionHasChanged(deliveryItem.AdvertGuid, deliveryItem.PackageGuid,
                    deliveryItem.CommandLineGuid, StatusEventsEnabled, strOverrideXml))
			{
				if(!bNewTask)
				{
					task = ctx.TasksManager.GetTaskByTriggerWriteable<DownloadSoftware>(deliveryItem.DownloadTriggerGuid);
					if (task != null)
					{
						task.AdvertGuid = deliveryItem.AdvertGuid;
						task.PackageGuid = deliveryItem.PackageGuid;
						task.CommandLineGuid = deliveryItem.CommandLineGuid;
						task.SendStatusEvents = StatusEventsEnabled;
                        task.OverrideXml = strOverrideXml;
                    }
						
				}

				if (task != null)
				{
					// The download's kill time is the item's DownloadTimeout plus five minutes: a
					// timeout of 30 gives 35.
					task.RemoteAdvancedProperties.TaskKillProperties.MaxRunTimeInMinutes =
						deliveryItem.DownloadTimeout + 5;
					bSaveTask = true;
				}
			}

			if (task == null)
				return;
						
			if (bSaveTask)
				task.SaveOrCreateItem(true);

			// Add it to the references
			ctx.TasksManager.AddRegisteredTask(deliveryItem.DownloadTriggerGuid, task.Guid, ItemReferenceType.DependentChild);
		}

		/// <summary>
		/// Keeps one setup task per policy holding the policy options XML. It is saved when new,
		/// when the options text differs ignoring case, or when the name changed, and is registered
		/// every time.
		/// </summary>
		private void CreateDefaultPolicyOptionsTask( ClientConfigGenerationContext ctx)
		{
			// Write out the policy information to the task.
			SetupDefaultPolicy task = ctx.TasksManager.GetTaskByTriggerReadOnly<SetupDefaultPolicy>(SetupPolicyOptionsTrigger);
			StringWriter sw = new StringWriter();
			XmlTextWriter w = new XmlTextWriter(sw);
			
			BuildPolicyOptionsXml(w);
			
			// The name is cut to 236 characters before the 14-character suffix is added, so the
			// longest result is 250 characters.
			string policyName = Name.Length > 236 ? Name.Substring(0, 236) + "_DefaultPolicy" : Name + "_DefaultPolicy";
			
			string oldOptions = (task != null) ? task.PolicyOptionsXml : string.Empty;
		
			if (task == null)
			{
				task = new SetupDefaultPolicy
				{
					Name = policyName,
					ItemAttributes = ItemAttributes.DoNotExport,
					PolicyOptionsXml = sw.ToString()
				};
				task.SaveOrCreateItem(true);
			}
			else 
				if (string.Compare(oldOptions, sw.ToString(), StringComparison.InvariantCultureIgnoreCase) != 0
				|| string.Compare(policyName, task.Name, StringComparison.InvariantCultureIgnoreCase) != 0)
				{
					task = ctx.TasksManager.GetTaskByTriggerWriteable<SetupDefaultPolicy>(SetupPolicyOptionsTrigger);
					task.PolicyOptionsXml = sw.ToString();
					task.Name = policyName;
					task.Save();
				}

			// Add it to the references
			ctx.TasksManager.AddRegisteredTask(m_gSetupPolicyOptionsTrigger, task.Guid, ItemReferenceType.DependentChild);
		}

		/// <summary>
		/// Creates the execution task from the item when it is missing, or reloads it writeable and
		/// refreshes it when TaskdefinitionChanged reports a change. bNewTask then means the task
		/// needs saving. KillAfterMaxMinutes is cleared only on creation.
		/// </summary>
		private void CreateSoftwareExecutionTask( ClientConfigGenerationContext ctx, SoftwareDeliveryItem deliveryItem, bool useDetection)
		{
			if(deliveryItem == null) return;

			bool bNewTask = false;

			SoftwareExecution task = ctx.TasksManager.GetTaskByTriggerReadOnly<SoftwareExecution>(deliveryItem.ExecutionTriggerGuid);

			if (task == null)
			{
				task = new SoftwareExecution()
				{
					Name = SoftwareExecution.GetExecutionTaskName(deliveryItem),
					ItemAttributes = ItemAttributes.DoNotExport,
				};
				task.FromSoftwardeliveryItem(deliveryItem, useDetection);
				task.RemoteAdvancedProperties.TaskKillProperties.KillAfterMaxMinutes = false;
				
				bNewTask = true;
			}

			// Database write optimization: Save only if something has changed in the task or if new task created...
			if (!bNewTask && task.TaskdefinitionChanged(deliveryItem, useDetection))
			{
				task = ctx.TasksManager.GetTaskByTriggerWriteable<SoftwareExecution>(deliveryItem.ExecutionTriggerGuid);
				task.FromSoftwardeliveryItem(deliveryItem, useDetection);
				bNewTask = true;
			}

			if (bNewTask)
				task.SaveOrCreateItem(true);

			// Add it to the references
			ctx.TasksManager.AddRegisteredTask(deliveryItem.ExecutionTriggerGuid, task.Guid, ItemReferenceType.DependentChild);
		}
         
		/// <summary>
		/// Registers the virtualization agent's detection check under the detection trigger, once
		/// per walk, and returns true. When the agent component cannot be loaded, it logs a
		/// warning, switches VirtualizeSoftware off on this policy and returns false.
		/// </summary>
		private bool CreateVirtualizationTask(ClientConfigGenerationContext ctx)
		{
			// Register the detection task of the virtualization agent if the agent component is available
			SoftwareComponentResource virtualizationAgent = Item.GetItem(VirtualizationAgentGuid, ItemLoadFlags.Default) as SoftwareComponentResource;
			if (virtualizationAgent != null)
			{
				if (!ctx.TasksManager.IsTaskRegistered(m_gSVSDetectionTriggerGuid))
				{
					InventoryRuleCheck detectionCheck = virtualizationAgent.DetectionTask;
					ctx.TasksManager.AddRegisteredTask(m_gSVSDetectionTriggerGuid, detectionCheck.Guid, ItemReferenceType.DependentChild);
				}
				return true;
			}

            EventLog.ReportWarning("Unable to find SVS agent component for delivery virtualization support. Please ensure the Software Management Solution is installed for Virtualization support.");
			VirtualizeSoftware = false;
			return false;
		}

        /// <summary>
        /// New policies get fresh trigger ids for setup options and virtualization detection;
        /// OnFromXml replaces them from stored XML. Remediation defaults to ASAP and the wakeup
        /// interval to 5.
        /// </summary>
        public SWDTaskBasedPolicy()
        {
            m_gSetupPolicyOptionsTrigger = Guid.NewGuid();
            m_gSVSDetectionTriggerGuid = Guid.NewGuid();
            DisplayName = string.Empty;
            DisplayDescription = string.Empty;
            m_RegisteredSchedules = new Dictionary<Guid, string>();
            Priority = PriorityOptions.Normal;
            UserExecution = UserExecutionOptions.UserCanRun;
            PolicyWakeupInterval = 5;
            LayerName = string.Empty;
            m_sLastPolicyHash = string.Empty;
            RemediationSetting = RemediationSettings.ASAP;
            m_gRemediationScheduleID = Guid.Empty;
            m_gComplianceScheduleID = Guid.Empty;
            m_gVirtualizationAgent = Guids.VirtualizationAgentGuid;
            DeliveryItems = new List<DeliveryItem>();
        }

		public virtual SoftwareDeliveryItem DefaultDeliveryItem { get; set; }

	    /// <summary>
	    /// Assembly version computed once and cached. Concurrent first calls just compute the same
	    /// value.
	    /// </summary>
	    internal static string ThisAssemblyVersion => _thisAssemblyVersion ?? (_thisAssemblyVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString());

		// constants for reference hint
		public static string ComponentReferenceHint
		{
			// Reference hints serve both as the lookup key in References and as the stored hint
			// text. DeleteRedundantReferencedTasksDuringClone compares some of them in lower case.
			get { return "ManagedDelivery uses Software Resource"; }
		}

		public static string PackageReferenceHint
		{
			get { return "ManagedDelivery uses Software Package"; }
		}

		public static string CommandLineReferenceHint
		{
			get { return "ManagedDelivery uses Command Line"; }
		}

		public static string TaskReferenceHint
		{
			get { return "ManagedDelivery uses Client Task"; }
		}

        public static string DeliveryItemReferenceHint
        {
            get { return "ManagedDelivery contains Delivery Item"; }
        }

		public static string WakeOnLanTaskReferenceHint
		{
			get { return "ManagedDelivery uses WOL Task"; }
		}

		public static string WakeOnLanRemediationTaskReferenceHint
		{
			get { return "ManagedDelivery uses WOL Remediation Task"; }
		}

		public static string PackageServerAssignmentHint
		{
			get { return "swdadvertisement uses swdpackage"; }
		}

		public static Guid DefaultComplianceSharedScheduleGuid
		{
			// Fixed default ids. OnFromXml moves schedules stored under them to per-policy ids.
			get { return new Guid("{4D258754-DFB8-4023-AD47-05D062F1D5A4}"); }
		}

		public static Guid DefaultRemediationSharedScheduleGuid
		{
			get { return new Guid("{ED5AAAD9-F9DA-4c0a-B2FC-D868A10CAED9}"); }
		}

		public Guid RemediationSharedScheduleGuid
		{
			get
			{
				// Reading the property fixes a new id when none is set, so the getter changes
				// state. The ComplianceSchedule and RemediationSchedule accessors rely on it.
				if (m_gRemediationScheduleID == Guid.Empty)
					m_gRemediationScheduleID = Guid.NewGuid();
				return m_gRemediationScheduleID;
			}
		}

		public Guid ComplianceSharedScheduleGuid
		{
			get
			{
				if (m_gComplianceScheduleID == Guid.Empty)
					m_gComplianceScheduleID = Guid.NewGuid();
				return m_gComplianceScheduleID;
			}
		}

		public Guid VirtualizationAgentGuid
		{
			get { return m_gVirtualizationAgent; }
			set { m_gVirtualizationAgent = value; }
		}

		/// <summary>
		/// Replaced as a whole by OnFromXml and SaveRespectSrmState. Save works on whatever list is
		/// here.
		/// </summary>
		public List<DeliveryItem> DeliveryItems { get; private set; }

        public List<DeliveryItem> SrmDeliveryItems
        {
            get
            {
                // Parsed on first read and cached. Before OnFromXml has stored nodes, the result
                // is an empty list.
                if (_deliveryItemsWithSrmState == null)
                {
                    _deliveryItemsWithSrmState = new List<DeliveryItem>();
                    if (m_deliveryItemNodes != null)
                        SoftwareDeliveryItem.ReadDeliveryItemsColl(m_deliveryItemNodes, _deliveryItemsWithSrmState, true, DefaultDeliveryItem);
                }
                return _deliveryItemsWithSrmState;
            }
        }

        [HierarchyEditable("ComplianceSchedule")]
        public string ComplianceSchedule
        {
            // Returns null when no schedule is stored under the compliance id.
            get
            {
                string strSchedule;
                m_RegisteredSchedules.TryGetValue(ComplianceSharedScheduleGuid, out strSchedule);
                return strSchedule;
            }
            // Inserts or replaces the entry under the compliance id.
            set
            {
                if (m_RegisteredSchedules.ContainsKey(ComplianceSharedScheduleGuid))
                    m_RegisteredSchedules[ComplianceSharedScheduleGuid] = value;
                else
                    m_RegisteredSchedules.Add(ComplianceSharedScheduleGuid, value);
            }
        }

        [HierarchyEditable("RemediationSchedule")]
        public string RemediationSchedule
        {
            get
            {
                string strSchedule;
                m_RegisteredSchedules.TryGetValue(RemediationSharedScheduleGuid, out strSchedule);
                return strSchedule;
            }
            set
            {
                if (m_RegisteredSchedules.ContainsKey(RemediationSharedScheduleGuid))
                    m_RegisteredSchedules[RemediationSharedScheduleGuid] = value;
                else
                    m_RegisteredSchedules.Add(RemediationSharedScheduleGuid, value);
            }
        }

		public Dictionary<Guid, string> RegisteredSchedules
		{
			get { return m_RegisteredSchedules; }
		}

		public bool WakeOnLAN { get; set; }

		public int MaxRetries { get; set; }

		public PriorityOptions Priority { get; set; }

		public UserExecutionOptions UserExecution { get; set; }

		public bool StatusEventsEnabled { get; set; }

		public bool RunRecoverySnapshot { get; set; }

		public bool DisableAfterRun { get; set; }

		public bool NotifyWhenAvailable { get; set; }
        public string DisplayName { get; set; }
        public string DisplayDescription { get; set; }

		public int PolicyWakeupInterval { get; set; }

		[HierarchyEditable("RemediationSetting")]
		public RemediationSettings RemediationSetting { get; set; }

		public Guid SetupPolicyOptionsTrigger
		{
			get { return m_gSetupPolicyOptionsTrigger; }
		}

		public bool VirtualizeSoftware { get; set; }

		public Guid LayerGuid
		{
			get { return m_gLayerGuid; }
		}

		public string LayerName { get; set; }

		public bool ProgressStatusEventsEnabled { get; set; }

		/// <summary>
		/// Deletes every existing schedule of the task, then adds one singleton schedule from
		/// scheduleXml only when create is true; a null task does nothing. Save calls it after
		/// base.Save, so turning Wake-on-LAN off leaves the task in place but without schedules.
		/// </summary>
		private static void UpdateWolTaskSchedule(PolicyPowerManagementTask wolTask, string scheduleXml, bool create)
		{
			if (wolTask == null)
				return;

			// Remove the existing schedules of the task
			DataTable schedules = TaskStatusData.GetRawSchedulesForTaskItem(new NSItemGuid(wolTask.Guid));
			foreach (DataRow row in schedules.Rows)
			{
				Guid taskInstanceGuid = (Guid)row["TaskInstanceGuid"];
				TaskSchedule taskSchedule = Item.GetItem<TaskSchedule>(taskInstanceGuid, ItemLoadFlags.WriteableIgnoreAll);
				taskSchedule.Delete();
			}

			if (!create)
				return;

			var executionHelper = new TaskExecutionHelper { Task = wolTask };
			var singletonSchedule = new SingletonTaskSchedule();
			executionHelper.ModifySchedule(singletonSchedule, scheduleXml, Guid.Empty);
		}

		/// <summary>
		/// Returns the singleton task referenced under hint. A new one is created and referenced
		/// only when none exists and create is true; with no reference and create false, the result
		/// is null. An existing task has its maximum run time synced with the configured setting
		/// and is saved only when the value differed.
		/// </summary>
		private PolicyPowerManagementTask AllocateWolTask(string hint, string scheduleType, bool create)
		{
			PolicyPowerManagementTask wolTask = null;
			int maxRuntimeMinutes = Brareza.NS.Configuration.Core.Settings.GetInt(ClientTasks.WakeOnLan.WolTaskMaxRuntimeSettingName, ClientTasks.WakeOnLan.DefaultWolTaskMaxRuntimeMinutes);

			if (References[hint].Count == 0 && create)
			{
				wolTask = new PolicyPowerManagementTask
				{
					ItemAttributes = ItemAttributes.DoNotExport,
					Name = string.Format("WOL {0} Task for MDP " + this.Guid, scheduleType),
					ClientPolicyGuid = this.Guid,
					TaskKillProperties = { KillAfterMaxMinutes = true, MaxRunTimeInMinutes = maxRuntimeMinutes }
				};
				wolTask.Create(ProductGuid);
				// The new task goes to a fixed folder and is referenced as SingletonChild, which
				// the other branch reads back with GetSingleton.
				wolTask.MoveToFolder(new Guid("{e64816bb-0193-4176-9820-177ef1e219e6}"));
				References[hint].Add(wolTask.Guid, hint, ItemReferenceType.SingletonChild);
			}
			else if (References[hint].Count > 0)
			{
				wolTask = Item.GetItem<PolicyPowerManagementTask>(References.GetSingleton(hint).ChildItemGuid, ItemLoadFlags.WriteableIgnoreAll);
				if (wolTask != null && maxRuntimeMinutes != wolTask.TaskKillProperties.MaxRunTimeInMinutes)
				{
					wolTask.TaskKillProperties.MaxRunTimeInMinutes = maxRuntimeMinutes;
					wolTask.Save();
				}
			}

			return wolTask;
		}

		/// <summary>
		/// Replaces every item in the list, in place, with a copy loaded from the item's serialized
		/// XML under a new random id, so a cloned policy does not share item ids with its source.
		/// Dependencies of software items are copied first, so the serialized copy already holds
		/// copied dependencies. Items that are neither software nor task items throw.
		/// </summary>
		private static void CopyDeliveryItems(ICollection<DeliveryItem> deliveryItems)
		{
			if (deliveryItems == null || deliveryItems.Count == 0)
				return;

			var originalItems = new List<DeliveryItem>();
			originalItems.AddRange(deliveryItems);
			deliveryItems.Clear();

			foreach (DeliveryItem originalItem in originalItems)
			{
				DeliveryItem copiedItem;
				Guid classGuid;

				var softwareDeliveryItem = originalItem as SoftwareDeliveryItem;
				if (softwareDeliveryItem != null)
				{
					CopyDeliveryItems(softwareDeliveryItem.Dependencies);
					copiedItem = new SoftwareDeliveryItem();
					classGuid = typeof(SoftwareDeliveryItem).GUID;
				}
				else if (originalItem is TaskDeliveryItem)
				{
					copiedItem = new TaskDeliveryItem();
					classGuid = typeof(TaskDeliveryItem).GUID;
				}
				else
				{
					throw new BrireRenException(string.Format("Unrecognized delivery item: '{0}' ({1}) ", originalItem.Name, originalItem.Guid));
				}

				var stringWriter = new StringWriter();
				var writer = new XmlTextWriter(stringWriter);
				writer.WriteStartElement("item");
				writer.WriteAttributeString("guid", Guid.NewGuid().ToString());
				writer.WriteAttributeString("class", classGuid.ToString());
				originalItem.SaveToXml(writer);
				writer.WriteEndElement();

				var document = new XmlDocument();
				document.LoadXml(stringWriter.ToString());
				copiedItem.LoadFromXml(document.FirstChild);
				deliveryItems.Add(copiedItem);
			}
		}

		/// <summary>
		/// Looks up a resource string named after the enum value. When the entry is missing or
		/// empty, or the lookup throws, the enum name itself is returned. string.Format with a
		/// missing preInstall entry therefore yields just "preInstall".
		/// </summary>
		internal static string GetString(StringRefs stringRef)
		{
			try
			{
				string value = ResourceManager.GetString(stringRef.ToString());
				if (!string.IsNullOrEmpty(value))
					return value;

				if (EventLog.IsWarning)
					EventLog.ReportWarning(string.Format("SWDTaskBasedPolicy: try to read undefined string from resources. stringRef={0}", stringRef));
			}
			catch (Exception e)
			{
				if (EventLog.IsError)
					EventLog.ReportException(string.Format("SWDTaskBasedPolicy: try to read undefined string from resources. stringRef={0}", stringRef), e);
			}

			return stringRef.ToString();
		}

		/// <summary>
		/// Writes the option elements shared by OnToXml and the setup options task. A null writer
		/// is reported and nothing is written.
		/// </summary>
		public void BuildPolicyOptionsXml(XmlTextWriter xmlBuilder)
		{
			if (xmlBuilder == null)
			{
				EventLog.ReportError("Failed to build policy xml: The XmlTextWriter that was passed in was null", default(string));
				return;
			}

			xmlBuilder.WriteElementString("priority", Priority.ToString());
			xmlBuilder.WriteElementString("statusEventsEnabled", StatusEventsEnabled.ToString());
			xmlBuilder.WriteElementString("notifyAvailable", NotifyWhenAvailable.ToString());
			if (!string.IsNullOrEmpty(DisplayName))
				xmlBuilder.WriteElementString("displayName", DisplayName);
			if (!string.IsNullOrEmpty(DisplayDescription))
				xmlBuilder.WriteElementString("displayDescription", DisplayDescription);
			xmlBuilder.WriteElementString("recoverySnapshot", RunRecoverySnapshot.ToString());
			xmlBuilder.WriteStartElement("executionEnvironment");
			xmlBuilder.WriteAttributeString("userExecution", UserExecution.ToString());
			xmlBuilder.WriteEndElement();
		}

		/// <summary>
		/// Converts a dotted version to the CLIENT_JOB_VER integer scale, ignoring Revision.
		/// "8.5.5300.1" gives 800000000 + 5000000 + 53000 = 805053000. A two-part string such as
		/// "8.5" has Build -1 and gives 804999990. An empty string throws here; other malformed
		/// strings throw from the Version constructor.
		/// </summary>
		private int GetAgentVerion(string agentVersion)
		{
			if (string.IsNullOrEmpty(agentVersion))
				throw new BrireRenException("Empty agent version provided");

			Version version = new Version(agentVersion);
			return version.Major * 100000000 + version.Minor * 1000000 + version.Build * 10;
		}

		/// <summary>
		/// Reads registeredSchedules/registeredSchedule entries keyed by their guid attribute.
		/// Entries without a guid or with empty content are skipped. An unparsable guid throws
		/// FormatException, and a repeated guid makes Dictionary.Add throw.
		/// </summary>
		public static Dictionary<Guid, string> CreateRegisteredSchedulesFromXml(XmlNode itemNode)
		{
			var schedules = new Dictionary<Guid, string>();
			if (itemNode == null)
				return schedules;

			XmlElement registeredSchedulesElement = (XmlElement)itemNode.SelectSingleNode("registeredSchedules");
			if (registeredSchedulesElement == null)
				return schedules;

			XmlNodeList scheduleNodes = registeredSchedulesElement.SelectNodes("registeredSchedule");
			if (scheduleNodes == null)
				return schedules;

			foreach (XmlNode scheduleNode in scheduleNodes)
			{
				Guid scheduleGuid = scheduleNode.Attributes != null && scheduleNode.Attributes["guid"] != null
					? new Guid(scheduleNode.Attributes["guid"].Value)
					: Guid.Empty;
				string scheduleXml = scheduleNode.InnerXml;
				if (scheduleGuid != Guid.Empty && !string.IsNullOrEmpty(scheduleXml))
					schedules.Add(scheduleGuid, scheduleXml);
			}

			return schedules;
		}

		/// <summary>
		/// Returns the schedule unchanged outside client-config generation and for agents at or
		/// above CLIENT_JOB_VER_8_5_RU3. For older agents it removes the exact NoPendingReboot
		/// modifier text.
		/// </summary>
		private static string GetAgentVersionBasedScheduleXml(string schedule)
		{
			using (var ctx = ClientConfigGenerationContext.GetContext())
			{
				if (ctx == null || !ctx.GeneratePolicyXml || ctx.AgentVersion >= CLIENT_JOB_VER_8_5_RU3)
					return schedule;

				// older agents do not support the pending reboot modifier
				string noPendingRebootModifier = "<modifier type=\"NoPendingReboot\" />";
				if (schedule != null && schedule.Contains("NoPendingReboot"))
					return schedule.Replace(noPendingRebootModifier, "");

				return schedule;
			}
		}

		/// <summary>
		/// Writes at most two entries, compliance then remediation, whatever else the dictionary
		/// holds. An empty dictionary writes no element at all, and an empty schedule string is
		/// skipped.
		/// </summary>
		protected void CreateXmlForRegisteredSchedules(XmlTextWriter xmlBuilder)
		{
			if (xmlBuilder == null)
				throw new BrireRenException("The supplied XmlTextWriter was null.");

			if (RegisteredSchedules == null || RegisteredSchedules.Count == 0)
				return;

			xmlBuilder.WriteStartElement("registeredSchedules");
			for (int i = 0; i < 2; i++)
			{
				string schedule = i == 0 ? ComplianceSchedule : RemediationSchedule;
				if (!string.IsNullOrEmpty(schedule))
				{
					Guid scheduleGuid = i == 0 ? ComplianceSharedScheduleGuid : RemediationSharedScheduleGuid;
					xmlBuilder.WriteStartElement("registeredSchedule");
					xmlBuilder.WriteAttributeString("guid", scheduleGuid.ToString("B").ToUpper());
					xmlBuilder.WriteRaw(GetAgentVersionBasedScheduleXml(schedule));
					xmlBuilder.WriteEndElement();
				}
			}
			xmlBuilder.WriteEndElement();
		}

		/// <summary>
		/// Parses every child of deliveryItems with the non-SRM flag and no default item.
		/// </summary>
		public static List<DeliveryItem> CreateDeliveryItemsFromXML(XmlNode xmlNode)
		{
			var deliveryItems = new List<DeliveryItem>();
			XmlNodeList deliveryItemNodes = xmlNode.SelectNodes("deliveryItems/*");
			SoftwareDeliveryItem.ReadDeliveryItemsColl(deliveryItemNodes, deliveryItems, false, null);
			return deliveryItems;
		}

		/// <summary>
		/// Writes each software or task item under an element named for its type, with its guid.
		/// Other item types are skipped.
		/// </summary>
		public static void CreateXmlForDeliveryItems(XmlTextWriter xmlBuilder, List<DeliveryItem> deliveryItems)
		{
			using (CodeProfiler.StartProfiling(LogCategory, "CreateXmlForDeliveryItems"))
			{
				if (deliveryItems == null)
					throw new BrireRenException("The supplied DeliveryItem List was null.");

				xmlBuilder.WriteStartElement("deliveryItems");
				foreach (DeliveryItem deliveryItem in deliveryItems)
				{
					if (deliveryItem is SoftwareDeliveryItem)
						xmlBuilder.WriteStartElement("SoftwareDeliveryItem");
					else if (deliveryItem is TaskDeliveryItem)
						xmlBuilder.WriteStartElement("TaskDeliveryItem");
					else
						continue;

					xmlBuilder.WriteAttributeString("guid", deliveryItem.Guid.ToString());
					deliveryItem.SaveToXml(xmlBuilder);
					xmlBuilder.WriteEndElement();
				}
				xmlBuilder.WriteEndElement();
			}
		}

		/// <summary>
		/// Builds a TreeViewNode tree of the component's depends-on components, recursively. Nodes
		/// are enabled and checkable only when the component has an install command line. A null
		/// component gives an empty DependencySoftware element.
		/// </summary>
		public static string CreateDependencyXml(SoftwareComponentResource softwareComponentResource)
		{
			string dependencyXml;
			using (StringWriter stringWriter = new StringWriter())
			{
				using (XmlTextWriter writer = new XmlTextWriter(stringWriter))
				{
					writer.WriteStartElement("DependencySoftware");
					if (softwareComponentResource != null)
					{
						foreach (Guid dependencyGuid in softwareComponentResource.Data.ParentResourceAssociations[ResourceAssociations.SoftwareComponentDependsonSoftwareComponentGuid].Resources)
						{
							CreateChildDependencyXml(dependencyGuid, writer);
						}
					}
					writer.WriteEndElement();
				}
				dependencyXml = stringWriter.ToString();
			}
			return dependencyXml;
		}

		public void RegenerateFromResources()
		{
			foreach (SoftwareDeliveryItem deliveryItem in DeliveryItems.OfType<SoftwareDeliveryItem>())
			{
				deliveryItem.Regenerate();
			}
		}

		/// <summary>
		/// A component that cannot be loaded is left out together with its subtree. Exceptions are
		/// reported, and the rest of the tree is still written.
		/// </summary>
		private static void CreateChildDependencyXml(Guid softwareComponentResourceGuid, XmlTextWriter writer)
		{
			try
			{
				SoftwareComponentResource component;
				if (Item.TryGetItem<SoftwareComponentResource>(softwareComponentResourceGuid, out component))
				{
					writer.WriteStartElement("TreeViewNode");
					writer.WriteAttributeString("Value", component.Guid.ToString());
					writer.WriteAttributeString("Checked", "false");
					writer.WriteAttributeString("Text", component.Name);
					SoftwareCommandLine installCommandLine = component.FindCommandLine(Constants.CommandLineTypes.Install);
					writer.WriteAttributeString("Enabled", installCommandLine != null ? "true" : "false");
					writer.WriteAttributeString("ShowCheckBox", installCommandLine != null ? "true" : "false");
					writer.WriteAttributeString("Selectable", installCommandLine != null ? "true" : "false");
					foreach (Guid dependencyGuid in component.Data.ParentResourceAssociations[ResourceAssociations.SoftwareComponentDependsonSoftwareComponentGuid].Resources)
					{
						CreateChildDependencyXml(dependencyGuid, writer);
					}
					writer.WriteEndElement();
				}
			}
			catch (Exception ex)
			{
				EventLog.ReportException("Failed to create child dependency xml", ex);
			}
		}

		/// <summary>
		/// Hashes the items' BuildHashXml output, wrapped like CreateXmlForDeliveryItems. An empty
		/// list gives an empty string, which OnToXml compares with the stored hash.
		/// </summary>
		protected string CalculateDeliveryItemHash()
		{
			string hash = string.Empty;
			if (DeliveryItems == null || DeliveryItems.Count <= 0)
				return hash;

			StringWriter stringWriter = new StringWriter();
			XmlTextWriter writer = new XmlTextWriter(stringWriter);
			writer.WriteStartElement("deliveryItems");
			foreach (DeliveryItem deliveryItem in DeliveryItems)
			{
				if (deliveryItem is SoftwareDeliveryItem)
					writer.WriteStartElement("SoftwareDeliveryItem");
				else if (deliveryItem is TaskDeliveryItem)
					writer.WriteStartElement("TaskDeliveryItem");
				else
					continue;

				deliveryItem.BuildHashXml(writer);
				writer.WriteEndElement();
			}
			writer.WriteEndElement();

			hash = HashingExtensions.GetSym5Hash(stringWriter.ToString());
			return hash;
		}

		/// <summary>
		/// Derives the remediation schedule id from the policy id, so repeated loads of one policy
		/// produce the same id. It falls back to a random id when the hash text does not parse as a
		/// Guid.
		/// </summary>
		private Guid GenerateReproducibleRemediationId()
		{
			Guid remediationId = GenerateReproducibleItemId("SWDPR", this.Guid);
			if (remediationId != Guid.Empty)
				return remediationId;

			return Guid.NewGuid();
		}

		private static Guid GenerateReproducibleItemId(string prefix, Guid id)
		{
			try
			{
				string hash = HashingExtensions.GetSym5Hash(prefix + id.ToString("B"));
				return new Guid(hash);
			}
			catch
			{
				return Guid.Empty;
			}
		}

		/// <summary>
		/// Moves the schedule stored under guidSchedule to a fresh id and updates the caller's
		/// field through ref. Empty or unknown ids are left unchanged.
		/// </summary>
		private void ReCreateSchedule(ref Guid guidSchedule)
		{
			if (guidSchedule == Guid.Empty)
				return;

			if (!RegisteredSchedules.ContainsKey(guidSchedule))
				return;

			string schedule = RegisteredSchedules[guidSchedule];
			RegisteredSchedules.Remove(guidSchedule);
			guidSchedule = Guid.NewGuid();
			RegisteredSchedules.Add(guidSchedule, schedule);
		}

        /// <summary>
        /// Clears the server task-policy references before the base delete, when the policy holds
        /// client task references.
        /// </summary>
        protected override void OnPreDelete()
        {
            if (References[TaskReferenceHint].Count > 0)
            {
                References.ClearReferences(ServerTaskBasedPolicy.PolicyUsesTaskHint);
            }

            base.OnPreDelete();
        }

		/// <summary>	
		/// Saves the values of hierarchy editable schedule properties of an existing item
		/// so that they can be restored after the import.
		/// </summary>	
		/// <param name="itemNode">Xml node for format of item to import</param>
        protected override void OnPreImport(XmlNode itemNode)
        {
			// Runs before OnFromXml during an import. Values saved here for an existing item
			// replace the imported ones when OnFromXml restores them.
			base.OnPreImport(itemNode);

			// Outside Import scope nothing is saved, and OnFromXml restores nothing either.
			if (!SerializationContext.IsScope(SerializationScope.Import) || itemNode == null) 
                return;

			Guid itemGuid = XmlUtils.GetXmlNodeGuid(itemNode, "//item/@guid");
			bool itemExists = Item.ItemExists(itemGuid);
			// If the item exists, we need to save it's editable hierarchy props 
			bool saveComplianceSchedule = false, saveRemediationSchedule = false, saveRemediationSetting = false;
			// Only an item that already exists can keep its values. For a new item all three
			// states end up null.
			if (itemExists)
			{
				XmlNodeList itemAttrib = itemNode.SelectNodes("hierarchyEditableProperties/hierarchyEditableProperty");

				if (itemAttrib != null)
				{
					bool found = false;
					// A value is kept only when the property is hierarchy editable on this policy
					// and is also listed that way in the incoming XML.
					if (ItemHelper.IsHierarchyEditableProperty(this, "ComplianceSchedule"))
					{
						found = itemAttrib.Cast<XmlNode>().Any(propertyNode => string.Compare(propertyNode.InnerText, "ComplianceSchedule", StringComparison.InvariantCulture) == 0);

						if (found)
						{
							SerializationContext.SaveState("ComplianceSchedule", this.ComplianceSchedule);
							saveComplianceSchedule = true;
						}
					}

					// Searches for RemediationSchedule within the list of hierarchy editable properties
					if (ItemHelper.IsHierarchyEditableProperty(this, "RemediationSchedule"))
					{
						found = itemAttrib.Cast<XmlNode>().Any(propertyNode => string.Compare(propertyNode.InnerText, "RemediationSchedule", StringComparison.InvariantCulture) == 0);

						if (found)
						{
							SerializationContext.SaveState("RemediationSchedule", this.RemediationSchedule);
							saveRemediationSchedule = true;
						}
					}

					// Searches for RemediationSetting within the list of hierarchy editable properties
					// Since the RemediationSetting is an enum, only save it's value if it has previously been explicitly set
					if (ItemHelper.IsHierarchyEditableProperty(this, EditablePropertyRemediationSetting))
					{
						if (itemAttrib.Cast<XmlNode>().Any(propertyNode => string.Compare(propertyNode.InnerText, EditablePropertyRemediationSetting, StringComparison.InvariantCulture) == 0))
						{
							SerializationContext.SaveState(EditablePropertyRemediationSetting, this.RemediationSetting);
							saveRemediationSetting = true;
						}
					}
				}
			}

			// Set the saved values to null indicating that the default value should be imported.
			if (!saveComplianceSchedule) SerializationContext.SaveState("ComplianceSchedule", null);
			if (!saveRemediationSchedule) SerializationContext.SaveState("RemediationSchedule", null);
			if (!saveRemediationSetting) SerializationContext.SaveState(EditablePropertyRemediationSetting, null);
        }

		protected override void OnFromXml(XmlNode itemNode)
		{
			base.OnFromXml(itemNode);

			// Obtain the last saved hash from the xml.  This is used to determine when
			// we should generate a new MDP layer guid (since a new guid indicates to the agent
			// that the content of the MDP layer has changed, and it should update files virtually.)
			m_sLastPolicyHash = XmlUtils.GetXmlNodeText(itemNode, "hash", string.Empty);

			// Obtain the general policy options
			WakeOnLAN = StringUtils.IsTrueText(XmlUtils.GetXmlNodeText(itemNode, "wakeOnLan", "false"));
			// Missing or unparsable numbers fall back to 5. Missing enum text falls back to the
			// defaults, such as Normal priority and ASAP remediation.
			PolicyWakeupInterval = Helpers.ParseInt(XmlUtils.GetXmlNodeText(itemNode, "policyWakeupInterval", "5"), 5);
			Priority = Helpers.ParseEnum<PriorityOptions>(XmlUtils.GetXmlNodeText(itemNode, "priority", "Normal"), true, PriorityOptions.Normal);
			// statusEventsEnabled defaults to true when missing, unlike the other flags.
			StatusEventsEnabled = StringUtils.IsTrueText(XmlUtils.GetXmlNodeText(itemNode, "statusEventsEnabled", "true"));
			MaxRetries = Helpers.ParseInt(XmlUtils.GetXmlNodeText(itemNode, "maxRetries", "5"), 5);
			// A missing defaultPolicyTrigger leaves the setup trigger Empty, replacing the id set
			// by the constructor.
			m_gSetupPolicyOptionsTrigger = XmlUtils.GetXmlNodeGuid(itemNode, "defaultPolicyTrigger", Guid.Empty);
			VerbosePolicyXml = StringUtils.IsTrueText(XmlUtils.GetXmlNodeText(itemNode, "verboseXml", "false"));
			RemediationSetting = Helpers.ParseEnum<RemediationSettings>(XmlUtils.GetXmlNodeText(itemNode, "remediationSetting", "ASAP"), true, RemediationSettings.ASAP);

			// Obtain the options for virtualizing software
			VirtualizeSoftware = StringUtils.IsTrueText(XmlUtils.GetXmlNodeText(itemNode, "virtualize", "false"));
			// A missing SVSDetectionGuid gets a new random id on every load until the policy is
			// written again.
			m_gSVSDetectionTriggerGuid = XmlUtils.GetXmlNodeGuid(itemNode, "SVSDetectionGuid", Guid.NewGuid());
			m_gLayerGuid = XmlUtils.GetXmlNodeGuid(itemNode, "layerGuid", Guid.Empty);
			LayerName = XmlUtils.GetXmlNodeText(itemNode, "layerName", string.Empty);

			// Obtain the options from the policy definition.
			DisableAfterRun = StringUtils.IsTrueText(XmlUtils.GetXmlNodeText(itemNode, "disableAfter", "false"));
			NotifyWhenAvailable = StringUtils.IsTrueText(XmlUtils.GetXmlNodeText(itemNode, "notifyAvailable", "false"));
			// Missing display text keeps the current values, which are empty for a new instance.
			DisplayName = XmlUtils.GetXmlNodeText(itemNode, "displayName", DisplayName);
			DisplayDescription = XmlUtils.GetXmlNodeText(itemNode, "displayDescription", DisplayDescription);

			UserExecution = Helpers.ParseEnum<UserExecutionOptions>(XmlUtils.GetXmlNodeText(itemNode, "executionEnvironment/@userExecution", UserExecutionOptions.UserCanRun.ToString()), true, UserExecutionOptions.UserCanRun);
			ProgressStatusEventsEnabled = StringUtils.IsTrueText(XmlUtils.GetXmlNodeText(itemNode, "progressStatusEventsEnabled", "false"));

			// Parse guids for remediation and compliance schedule			
			m_gComplianceScheduleID = new Guid(XmlUtils.GetXmlNodeText(itemNode, "complianceSharedSchdeduleID", DefaultComplianceSharedScheduleGuid.ToString()));
			// These element names must match OnToXml exactly, including
			// complianceSharedSchdeduleID. Missing ids fall back to the fixed default ids.
			m_gRemediationScheduleID = new Guid(XmlUtils.GetXmlNodeText(itemNode, "remediationSharedScheduleID", DefaultRemediationSharedScheduleGuid.ToString()));
			m_RegisteredSchedules = CreateRegisteredSchedulesFromXml(itemNode);

			// if compliance schedule guid is the default, change it to a generated one
			if (m_RegisteredSchedules.ContainsKey(DefaultComplianceSharedScheduleGuid))
			{
				// A schedule stored under the fixed default compliance id moves to a new random
				// id, or to the policy's own id when it already has a different one.
				var newComplianceSharedSchdeduleID = ComplianceSharedScheduleGuid == DefaultComplianceSharedScheduleGuid
														? Guid.NewGuid()
														: ComplianceSharedScheduleGuid;
				var sScheduleComp = m_RegisteredSchedules[DefaultComplianceSharedScheduleGuid];
				m_RegisteredSchedules.Remove(DefaultComplianceSharedScheduleGuid);
				m_gComplianceScheduleID = newComplianceSharedSchdeduleID;
				m_RegisteredSchedules[newComplianceSharedSchdeduleID] = sScheduleComp;
			}

		    // Outside Import and Create scopes, the remediation schedule moves from the default id
		    // to a reproducible id. A policy still on the default id with no stored schedule gets
		    // that id and a new schedule starting today.
		    if (!SerializationContext.IsScope(SerializationScope.Import, SerializationScope.Create))
		    {
		        if (m_RegisteredSchedules.ContainsKey(DefaultRemediationSharedScheduleGuid))
		        {
		            var newRemediationSharedScheduleID = RemediationSharedScheduleGuid ==
		                                                 DefaultRemediationSharedScheduleGuid
		                ? GenerateReproducibleRemediationId()
		                : RemediationSharedScheduleGuid;
		            var sScheduleRem = m_RegisteredSchedules[DefaultRemediationSharedScheduleGuid];
		            m_RegisteredSchedules.Remove(DefaultRemediationSharedScheduleGuid);
		            m_gRemediationScheduleID = newRemediationSharedScheduleID;
                    // replace remediation schedule Guid with reproducible Guid
                    m_RegisteredSchedules[newRemediationSharedScheduleID] = sScheduleRem;
                }
                else if(DefaultRemediationSharedScheduleGuid == RemediationSharedScheduleGuid)
		        {
		            m_gRemediationScheduleID = GenerateReproducibleRemediationId();
		            // DateTime.Now.Date is the local date of the machine running this code.
		            var sched = new Schedule {StartDate = DateTime.Now.Date};
		            m_RegisteredSchedules[m_gRemediationScheduleID] = sched.ToXml();
		        }
		    }

			// Get COMPLIANCE Schedule
			XmlElement eScheduleComp = (XmlElement)itemNode.SelectSingleNode("execSchedule");
			// An execSchedule element overrides the compliance schedule read from
			// registeredSchedules.
			if (eScheduleComp != null) ComplianceSchedule = eScheduleComp.InnerXml;
		 
			// during an import - use the saved values
			if (SerializationContext.IsImporting() && SerializationContext.IsScope(SerializationScope.Import))
			{
				// Only values saved by OnPreImport are restored. A null state keeps the imported
				// value.
				var sSchedCompExec = SerializationContext.RestoreState("ComplianceSchedule");
				if (sSchedCompExec != null)
					this.ComplianceSchedule = sSchedCompExec.ToString();

				var sRemediationSchedule = SerializationContext.RestoreState("RemediationSchedule");
				if (sRemediationSchedule != null)
					this.RemediationSchedule = sRemediationSchedule.ToString();

				var oRemediationSetting = SerializationContext.RestoreState(EditablePropertyRemediationSetting);
				if (oRemediationSetting != null)
					this.RemediationSetting = Helpers.ParseEnum<RemediationSettings>(oRemediationSetting.ToString(), true, RemediationSettings.ASAP);
			}

            // this is the ruleset for managed delivery				
            DeliveryItems = CreateDeliveryItemsFromXML(itemNode);				
			// Snapshot Save uses to find items removed since load.
			_lastSavedDeliveryItems = new List<DeliveryItem>(DeliveryItems);
		    // Raw nodes kept for SrmDeliveryItems.
		    m_deliveryItemNodes = itemNode.SelectNodes("deliveryItems/*");
		}

		/// <summary>
		/// Writes the options that OnFromXml reads back by element name. The hash is computed
		/// first, so a changed item list gives a new layer id when virtualizing. A first save with
		/// an Empty layer gets a new id; a second save with unchanged items keeps it.
		/// </summary>
		protected override void OnToXml(XmlTextWriter xmlBuilder)
		{
            base.OnToXml(xmlBuilder);
            string strHash = CalculateDeliveryItemHash();
			
			// Write out the general policy options
			xmlBuilder.WriteElementString("wakeOnLan", WakeOnLAN.ToString());
			xmlBuilder.WriteElementString("policyWakeupInterval", PolicyWakeupInterval.ToString());
			xmlBuilder.WriteElementString("maxRetries", MaxRetries.ToString());
			xmlBuilder.WriteElementString("defaultPolicyTrigger", m_gSetupPolicyOptionsTrigger.ToString());
			xmlBuilder.WriteElementString("verboseXml", VerbosePolicyXml.ToString());
			xmlBuilder.WriteElementString("remediationSetting", RemediationSetting.ToString());
			xmlBuilder.WriteElementString("virtualize", VirtualizeSoftware.ToString());
			xmlBuilder.WriteElementString("disableAfter", DisableAfterRun.ToString());
			xmlBuilder.WriteElementString("displayName", DisplayName);
			xmlBuilder.WriteElementString("displayDescription", DisplayDescription);

			// Write out the remediation and compliance schedule guids
			xmlBuilder.WriteElementString("complianceSharedSchdeduleID", ComplianceSharedScheduleGuid.ToString());
			// Reading these properties assigns ids when they are still Empty, so the written ids
			// are never Empty.
			xmlBuilder.WriteElementString("remediationSharedScheduleID", RemediationSharedScheduleGuid.ToString());

			// Generate NewGuid & write out if the last guid is empty (first time we are saving this policy, or it hasn't been initialized yet),
			// or if there is a change to the policy or the virtualization state, in that case
			// we need to initiate a new MDP layer on the agent side.
            if (VirtualizeSoftware) {
                if ((strHash != m_sLastPolicyHash) || (m_gLayerGuid == Guid.Empty)) {
                    m_gLayerGuid = Guid.NewGuid();
                }
            }
			xmlBuilder.WriteElementString("layerGuid", LayerGuid.ToString());
			xmlBuilder.WriteElementString("layerName", LayerName);

		    // Stored after the comparison, so the next write compares against this one.
		    m_sLastPolicyHash = strHash;
			xmlBuilder.WriteElementString("hash", m_sLastPolicyHash);
			xmlBuilder.WriteElementString("SVSDetectionGuid", m_gSVSDetectionTriggerGuid.ToString());

			// Write out the action options
			BuildPolicyOptionsXml(xmlBuilder);

			xmlBuilder.WriteElementString("progressStatusEventsEnabled", ProgressStatusEventsEnabled.ToString());
			CreateXmlForRegisteredSchedules(xmlBuilder);

			// Write out the deliveryItems
			CreateXmlForDeliveryItems(xmlBuilder, DeliveryItems);
        }

		/// <summary>
		/// Deletes the child items of DependentChild references whose hint is the task hint or the
		/// delivery-item hint, compared in lower case, or the server task-policy hint, compared as
		/// is.
		/// </summary>
		private void DeleteRedundantReferencedTasksDuringClone()
		{
			var ourRegisetedTaskHit = TaskReferenceHint.ToLower();
			var ourDeliveryItHint   = DeliveryItemReferenceHint.ToLower();

			foreach(var refLooP in References)
			{
				if(refLooP.ReferenceType == ItemReferenceType.DependentChild)
					if(refLooP.Hint.ToLower() == ourRegisetedTaskHit || 
					   refLooP.Hint == ServerTaskBasedPolicy.PolicyUsesTaskHint ||
					   refLooP.Hint.ToLower() == ourDeliveryItHint)
					{
						Item.DeleteItem(refLooP.ChildItemGuid);
					}
			}
		}

        protected override void OnClone()
        {
            // Schedules are moved to new ids and the items copied before the registered tasks and
            // referenced tasks are cleared. Dropping the Wake-on-LAN references lets the next
            // Save, finding none, create new Wake-on-LAN tasks when enabled.
            base.OnClone();
			ReCreateSchedule(ref m_gComplianceScheduleID);
			ReCreateSchedule(ref m_gRemediationScheduleID);

            // make copies of delivery items so that it can be editable
            CopyDeliveryItems(DeliveryItems);

            // clear the registered tasks. the save will take care of creating
            // the new net registered tasks
            RegisteredTasks.Clear();
			// Emptied so Save compares the copied items against an empty snapshot.
			_lastSavedDeliveryItems.Clear();
			DeleteRedundantReferencedTasksDuringClone();
            References.ClearReferences(WakeOnLanTaskReferenceHint);
            References.ClearReferences(WakeOnLanRemediationTaskReferenceHint);
        }

		public override void OnBuildClientConfigXml(Guid workstationGuid, XmlTextWriter xmlBuilder)
		{
		    // Without a request, the current client job version is used.
		    OnBuildClientConfigXmlByVers(workstationGuid, xmlBuilder, CLIENT_JOB_VER_CURRENT);
		}


		/// <summary>
		/// The Wake-on-LAN hints are not in this list, so those references survive the reset in
		/// Save.
		/// </summary>
		private void ClearAllWellKnownReferences()
		{
			References[ComponentReferenceHint].Clear();
			References[PackageReferenceHint].Clear();
			References[CommandLineReferenceHint].Clear();
			References[TaskReferenceHint].Clear();
			References[PackageServerAssignmentHint].Clear();
		    References[DeliveryItemReferenceHint].Clear();
		}

        /// <summary>
        /// Adds component references for included items. Package and command-line references are
        /// added when the effective remediation is not NoRemediation. It recurses into dependencies
        /// and service packs, and into superseding or superseded components by their flags.
        /// </summary>
        private void CreateSoftwareChildReferences(IEnumerable<SoftwareDeliveryItem> deliveryItems, string hint = "")
		{
			foreach (var deliveryItem in deliveryItems)
			{
				if (!deliveryItem.Include) continue;

				References[ComponentReferenceHint].Add(deliveryItem.ItemGuid, ComponentReferenceHint, ItemReferenceType.RelatedChild);

				// Superseding components stop here, with only the component reference and no
				// recursion.
				if (hint == "superseding")
					continue;

				bool bUsesOverRides = deliveryItem.UseOverrides ? deliveryItem.OverrideRemediationSetting != RemediationSettings.NoRemediation : RemediationSetting != RemediationSettings.NoRemediation;

				if (bUsesOverRides)
				{
					if (deliveryItem.PackageGuid != Guid.Empty)
						References[PackageReferenceHint].Add(deliveryItem.PackageGuid, PackageReferenceHint, ItemReferenceType.RelatedChild);

					if (deliveryItem.CommandLineGuid != Guid.Empty)
						References[CommandLineReferenceHint].Add(deliveryItem.CommandLineGuid, CommandLineReferenceHint, ItemReferenceType.RelatedChild);
				}

				//Get references for Dependencies
				CreateSoftwareChildReferences(deliveryItem.Dependencies.OfType<SoftwareDeliveryItem>(), "dependencies");

				// Get References for Service Pack And Updates
				CreateSoftwareChildReferences(deliveryItem.ServicePacksAndUpdates.OfType<SoftwareDeliveryItem>(), "sp");

				if (deliveryItem.DoNotInstallIfSuperceded)
				{
					// Get References for Superceding Components
                    CreateSoftwareChildReferences(deliveryItem.SupercedingComponents.OfType<SoftwareDeliveryItem>(), "superseding");
                }
				if (deliveryItem.SupercedeOlderSoftware)
				{
					// Get References for Superceded Components
                    CreateSoftwareChildReferences(deliveryItem.SupercededComponents.OfType<SoftwareDeliveryItem>(), "superseded");
				}
			}
		}

        /// <summary>
        /// Replaces DeliveryItems with the SRM-parsed list before saving.
        /// </summary>
        public void SaveRespectSrmState()
	    {
	        DeliveryItems = SrmDeliveryItems;
	        Save();
	    }

        /// <summary>
        /// Method used to save  a policy to database.
        /// </summary>
        public override void Save()
        {
            // Save order: reset the references and rebuild them from the items, register the job's
            // tasks in the Save pass without XML, allocate Wake-on-LAN tasks, save the item, then
            // schedule the Wake-on-LAN tasks and remove items no longer in the list. Errors are
            // reported and rethrown.
            try
            {
                ClearAllWellKnownReferences();
                CreateSoftwareChildReferences(DeliveryItems.OfType<SoftwareDeliveryItem>());

                // Create the registered tasks of the managed delivery job
                using (ClientConfigGenerationContext.SetContext(this, CLIENT_JOB_VER_CURRENT, true))
                {
                    CreateManagedDeliveryJob("7.5", "job for SMF Agent " + CLIENT_JOB_VER_CURRENT);
                }

                // A compliance Wake-on-LAN task needs the policy enabled, Wake-on-LAN on and at
                // least one resource target. The remediation one also needs RegisteredSchedule
                // remediation.
                bool bEnableWolTask = Enabled && WakeOnLAN && ResourceTargets.Count > 0;
				bool bRemediationWolTask = bEnableWolTask && RemediationSetting == RemediationSettings.RegisteredSchedule;
				PolicyPowerManagementTask wolTask = AllocateWolTask(WakeOnLanTaskReferenceHint, "Compliance", bEnableWolTask);
				PolicyPowerManagementTask wolRemediationTask = AllocateWolTask(WakeOnLanRemediationTaskReferenceHint, "Remediation", bRemediationWolTask);

				base.Save();

				UpdateWolTaskSchedule(wolTask, ComplianceSchedule, bEnableWolTask);
                UpdateWolTaskSchedule(wolRemediationTask, RemediationSchedule, bRemediationWolTask);

                // The snapshot comparison runs after base.Save, then the snapshot is refreshed
                // from the saved list.
                if (_lastSavedDeliveryItems != null)
                    SoftwareDeliveryItem.DeleteMismatchedDeliveryItems(DeliveryItems, _lastSavedDeliveryItems, true);
				_lastSavedDeliveryItems = new List<DeliveryItem>(DeliveryItems);
            }
            catch (Exception ex)
            {
                EventLog.ReportException("Failed to save Managed Delivery Policy", ex);
                throw;
            }
        }

        public override void Import(XmlNode itemNode)
		{
			if (itemNode == null)
				return;

			// Referenced items are imported first, each one on its own, so the base import finds
			// them. A failing reference is reported and the rest continue.
			XmlNodeList refnodes = itemNode.SelectNodes("itemReferences/itemReference/item");

			if (refnodes != null && refnodes.Count > 0)
			{
				for (var i = 0; i < refnodes.Count; i++)
				{
					try
					{
						Item.ImportItem(refnodes[i]);
					}
					catch (Exception refEx)
					{
						EventLog.ReportException("Failed to import itemreference for item: " + this, refEx);
						// In some cases, we don't want to fail the entire policy import... so we'll just log it for viewing later.
					}
				}
			}
			base.Import(itemNode);
		}

        protected override string OnGetBaseUrl(Hashtable args)
		{
			return "/Brareza/SoftwareManagement/Policies/SWDTaskBasedPolicy.aspx";
		}

		public override string GetTreeNodeImage(TreeNodeImage image)
		{
			if (Enabled)
				return "/Brareza/NS/images/icn20Tasks.gif";
			else
				return "/Brareza/NS/images/icn20TasksGray.gif";
		}

		/// <summary>
		/// Adds the detection and applicability rule ids of software items' components and the
		/// prerequisite rule ids of task items.
		/// </summary>
		protected override void GetDependentTaskItems(GuidCollection dependents)
		{
			base.GetDependentTaskItems(dependents);

			foreach (SoftwareDeliveryItem deliveryItem in DeliveryItems.OfType<SoftwareDeliveryItem>())
			{
				Guid detectionGuid = deliveryItem.SoftwareComponent.DetectionRule;
				Guid applicabilityGuid = deliveryItem.SoftwareComponent.ApplicabilityRule;

				if (detectionGuid != Guid.Empty)
					dependents.Add(deliveryItem.SoftwareComponent.DetectionRule);
				if (applicabilityGuid != Guid.Empty)
					dependents.Add(deliveryItem.SoftwareComponent.ApplicabilityRule);
			}

			foreach(TaskDeliveryItem deliveryItem in DeliveryItems.OfType<TaskDeliveryItem>())
			{
				if(deliveryItem.Prerequisite != null && !dependents.Contains(deliveryItem.Prerequisite.RuleGuid))
					dependents.Add(deliveryItem.Prerequisite.RuleGuid);
			}
		}

		/// <summary>
		/// Collects package ids from software items, and from task items whose task is a
		/// DeliverSoftware, or a DeliverSoftwareEx with a software item. Empty ids are skipped.
		/// </summary>
		public GuidCollection DistributedPackages
		{
			get
			{
				var packages = new GuidCollection();
				foreach (DeliveryItem deliveryItem in DeliveryItems)
				{
					Guid packageGuid = Guid.Empty;
					var softwareDeliveryItem = deliveryItem as SoftwareDeliveryItem;
					if (softwareDeliveryItem != null)
					{
						packageGuid = softwareDeliveryItem.PackageGuid;
					}
					else
					{
						BaseTask task;
						if (deliveryItem is TaskDeliveryItem && Item.TryGetItem<BaseTask>(deliveryItem.ItemGuid, out task))
						{
							var deliverSoftware = task as DeliverSoftware;
							if (deliverSoftware != null)
							{
								packageGuid = deliverSoftware.PackageGuid;
							}
							else
							{
								var deliverSoftwareEx = task as DeliverSoftwareEx;
								if (deliverSoftwareEx != null)
								{
									SoftwareDeliveryItem taskSoftwareDeliveryItem = deliverSoftwareEx.SoftwareDeliveryItem;
									if (taskSoftwareDeliveryItem != null)
										packageGuid = taskSoftwareDeliveryItem.PackageGuid;
								}
							}
						}
					}

					if (packageGuid != Guid.Empty)
						packages.Add(packageGuid);
				}
				// Duplicates are removed, since several items may share a package.
				return packages.RemoveDuplicates();
			}
		}

		public override ESmaPresentation EditableSmaPresentation
		{
			get { return ESmaPresentation.Standard; }
		}

		/// <summary>
		/// Per-operation state shared by every helper in one walk: agent version, Save or XML mode,
		/// collected compliance checks and the registered-task manager. Helpers get it with
		/// GetContext, and only SetContext resets it.
		/// </summary>
		public sealed class ClientConfigGenerationContext : CurrentOperationContext<ClientConfigGenerationContext>
		{
			private const string DefaultOperation = "ClientConfigGeneration";

			/// <summary>
			/// Filled by BuildComplianceCheckTasks and read by RunDetectionTasks,
			/// AddComplianceChecksToJob and CalculateNotApplicableCondition, so its order decides
			/// the order of the check nodes.
			/// </summary>
			internal readonly List<ComplianceCheck> ArrComplianceChecks = new List<ComplianceCheck>();
			private List<SoftwareDeliveryItem> _includedSoftwareDeliveryItems = new List<SoftwareDeliveryItem>(10);

			public void IncludeDeliveryItem(SoftwareDeliveryItem di)
			{
				// Items are deduplicated by ItemGuid with a linear scan.
				if (di != null && _includedSoftwareDeliveryItems.All(x => x.ItemGuid != di.ItemGuid))
					_includedSoftwareDeliveryItems.Add(di);
			}

			public List<SoftwareDeliveryItem> IncludedSoftwareDeliveryItems
			{
				get { return _includedSoftwareDeliveryItems; }
			}

			/// <summary>
			/// Fetches the context for this operation and, when one is returned, resets its
			/// version, mode and task manager. Creating the manager clears the policy's
			/// RegisteredTasks when the policy is writeable. savingPolicy true means the Save pass,
			/// where no XML nodes are built.
			/// </summary>
			public static ClientConfigGenerationContext SetContext(SWDTaskBasedPolicy policy, int agentVersion, bool savingPolicy = false)
			{
				ClientConfigGenerationContext context = CurrentOperationContext<ClientConfigGenerationContext>.GetContext(DefaultOperation, false);
				if (context != null)
				{
					context.AgentVersion = agentVersion;
					context.GeneratePolicyXml = !savingPolicy;
					context.TasksManager = new RegisteredTasksManager(policy);
				}
				return context;
			}

			public static ClientConfigGenerationContext GetContext()
			{
				return CurrentOperationContext<ClientConfigGenerationContext>.GetContext(DefaultOperation, true);
			}

			public int AgentVersion { get; private set; }

			public bool AgentSupportsFips
			{
				// True from CLIENT_JOB_VER_80 (800000000) upward.
				get { return AgentVersion >= CLIENT_JOB_VER_80; }
			}

			public bool GeneratePolicyXml { get; private set; }

			internal RegisteredTasksManager TasksManager { get; set; }
		}

        /// <summary>
        /// Expected detection result for one item: a trigger, the compared output name, the
        /// expected value as text, the item, whether its detection node is hidden, and superseding
        /// sub-checks.
        /// </summary>
        internal class ComplianceCheck
        {
            public Guid TaskTrigger;
            public string ValueName;
            public string Value;
            public SoftwareDeliveryItem SoftDeliveryitem;
            public bool Hidden;

            public readonly List<ComplianceCheck> ArrSupercedingChecks = new List<ComplianceCheck>();

            public ComplianceCheck()
            {
            }

            public ComplianceCheck(Guid taskTrigger, string valueName, string value, SoftwareDeliveryItem softDeliveryItem, bool bHidden)
            {
                TaskTrigger = taskTrigger;
                ValueName = valueName;
                Value = value;
                SoftDeliveryitem = softDeliveryItem;
                Hidden = bHidden;
            }
        }

		/// <summary>
		/// Tracks registered tasks for one walk. _existingRegisteredTasks starts as a copy of the
		/// policy's previous registrations, which lets the Create methods find and reuse old tasks.
		/// _outputRegisteredTasks receives this walk's registrations: the policy's cleared
		/// collection when writeable, or a helper policy's when read-only.
		/// </summary>
		internal class RegisteredTasksManager
		{
			private readonly SWDTaskBasedPolicy _policy;
			private Dictionary<Guid, TaskAndInputParametersEntry> _existingRegisteredTasks;
			private Dictionary<Guid, TaskAndInputParametersEntry> _outputRegisteredTasks;
			private readonly bool _readOnly;
			private readonly Dictionary<Guid, TaskBasedInventoryRule> _taskBasedRuleCache = new Dictionary<Guid, TaskBasedInventoryRule>();
			/// <summary>
			/// Fresh policy that holds the registered tasks in read-only mode.
			/// </summary>
			private readonly SWDTaskBasedPolicy _helperPolicy = new SWDTaskBasedPolicy();

			public RegisteredTasksManager(SWDTaskBasedPolicy pol)
			{
				_policy = pol;
				// Read-only unless the policy was loaded with the Writeable flag.
				_readOnly = (_policy.ItemLoadFlags & ItemLoadFlags.Writeable) == 0;
				InitRegisteredTasks();
			}

			private void InitRegisteredTasks()
			{
				_existingRegisteredTasks = new Dictionary<Guid, TaskAndInputParametersEntry>(_policy.RegisteredTasks.Count);

				foreach (KeyValuePair<Guid, TaskAndInputParametersEntry> kvp in _policy.RegisteredTasks)
				{
					_existingRegisteredTasks.Add(kvp.Key, kvp.Value);
				}

				if (!_readOnly)
				{
					_policy.RegisteredTasks.Clear();
					_outputRegisteredTasks = _policy.RegisteredTasks;
				}
				else
					_outputRegisteredTasks = _helperPolicy.RegisteredTasks;
			}

			public SWDTaskBasedPolicy EffectivePolicy
			{
				get { return (!_readOnly) ? _policy : _helperPolicy; }
			}


			/// <summary>
			/// The first registration of a trigger wins in both dictionaries. Later calls with
			/// another task are ignored.
			/// </summary>
			public void AddRegisteredTask(Guid triggerGuid, Guid taskGuid, ItemReferenceType refType)
			{
				if (!_existingRegisteredTasks.ContainsKey(triggerGuid))
				{
				_existingRegisteredTasks.Add(triggerGuid, new TaskAndInputParametersEntry(new TaskVersionGuid(taskGuid), new ParameterValueCollection(), string.Empty, refType));
				}

				if (!_outputRegisteredTasks.ContainsKey(triggerGuid))
				{
					_outputRegisteredTasks.Add(triggerGuid, new TaskAndInputParametersEntry(new TaskVersionGuid(taskGuid), new ParameterValueCollection(), string.Empty, refType)); 
				}
			}

			public void AddInventoryRuleCheckData(Guid triggerGuid, Guid taskGuid, TaskBasedInventoryRule tbr)
			{
				// Inventory rule checks are registered as RelatedChild, unlike the created tasks,
				// which are DependentChild.
				AddRegisteredTask(triggerGuid, taskGuid, ItemReferenceType.RelatedChild);
				UpdateTaskBasedRuleCache(triggerGuid, tbr);
			}

			private void UpdateTaskBasedRuleCache(Guid triggerGuid, TaskBasedInventoryRule tbr)
			{
				if (tbr == null)
					return;

				// Only the first rule per trigger is cached.
				if (!_taskBasedRuleCache.ContainsKey(triggerGuid))
					_taskBasedRuleCache[triggerGuid] = tbr;
			}

			public TaskBasedInventoryRule GetTaskBasedInventoryRule(Guid triggerGuid)
			{
				if (!_taskBasedRuleCache.ContainsKey(triggerGuid))
					return null;

				return _taskBasedRuleCache[triggerGuid];
			}

			/// <summary>
			/// Looks only at this walk's registrations, not at earlier ones.
			/// </summary>
			public bool IsTaskRegistered(Guid triggerGuid)
			{
				return _outputRegisteredTasks.ContainsKey(triggerGuid);
			}

			/// <summary>
			/// Also searches the previous registrations, so tasks from the last save are found and
			/// reused.
			/// </summary>
			public T GetTaskByTriggerReadOnly<T>(Guid triggerGuid) where T : OnlineClientTask
			{
				if (!_existingRegisteredTasks.ContainsKey(triggerGuid))
					return null;

				Guid taskGuid = _existingRegisteredTasks[triggerGuid].TaskVersionGuid.Guid;
				return Item.GetItem<T>(taskGuid, ItemLoadFlags.Default);
			}

			public T GetTaskByTriggerWriteable<T>(Guid triggerGuid) where T : OnlineClientTask
			{
				if (!_existingRegisteredTasks.ContainsKey(triggerGuid))
					return null;

				Guid taskGuid = _existingRegisteredTasks[triggerGuid].TaskVersionGuid.Guid;
				return Item.GetItem<T>(taskGuid, ItemLoadFlags.WriteableIgnoreAll);
			}
		}

		/// <summary>
		/// Status values used with the compliance status nodes.
		/// </summary>
		internal enum ComplianceStatus
		{
			NotCompliant = 0,
			Compliant = 3,
			NotApplicable = 6,
		}

		public enum DownloadSpeedOptions
		{
			Never = -1,
			None = 0,
			Kbps1 = 1,
			Kbps2 = 2,
			Kbps5 = 5,
			Kbps10 = 10,
			Kbps20 = 20,
			Kbps30 = 30,
			Kbps40 = 40,
			Kbps50 = 50,
			Kbps100 = 100,
			Kbps256 = 256,
			Kbps512 = 512,
			Mbps1 = 1024,
		}

		public enum ExecuteSpeedOptions
		{
			Never = -1,
			Always = 0,
			Kbps1 = 1,
			Kbps2 = 2,
			Kbps5 = 5,
			Kbps10 = 10,
			Kbps20 = 20,
			Kbps30 = 30,
			Kbps40 = 40,
			Kbps50 = 50,
			Kbps100 = 100,
			Kbps256 = 256,
			Kbps512 = 512,
			Mbps1 = 1024,
		}

		/// <summary>
		/// Continue makes an item optional: outside targeted inventory it gets no compliance check,
		/// and it gets applicability gates in downloads and execution.
		/// </summary>
		public enum FailureOptions
		{
			None = 0,
			Restart = 1,
			Continue = 2,
			Abort = 3,
		}

		public enum PriorityOptions
		{
			Low = 0,
			Normal = 1,
			High = 2,
			VeryHigh = 3,
		}

		/// <summary>
		/// NoRemediation is the value every validity check compares with. ASAP is the default for
		/// new and loaded policies.
		/// </summary>
		public enum RemediationSettings
		{
			NoRemediation = 0,
			ASAP = 1,
			UseMaintenanceWindow = 2,
			RegisteredSchedule = 3,
		}

        /// <summary>
        /// Value names are the resource keys used by GetString, so renaming one makes its lookup
        /// fall back to the name.
        /// </summary>
        internal enum StringRefs
        {
            preDownload,
            postDownload,
            preInstall,
            postInstall,
            compliance,
            executeTask,
            executeInstall,
            executeUninstall,
            executeCustom,
            downloadPackage,
            queueDownloadPackage,
            preDwnlAppl,
            preInstlAppl,
            preRunTaskCheck,
        }

		/// <summary>
		/// UserCanRun is the default for new and loaded policies.
		/// </summary>
		public enum UserExecutionOptions
		{
			UserCannotRun = 0,
			UserCanRun = 1,
			UserMustRun = 2,
		}
	}
}
