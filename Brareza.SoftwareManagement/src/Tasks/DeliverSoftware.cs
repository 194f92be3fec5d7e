/*
 * Delivers a software package to managed computers and can also run a program from it. The task
 * carries package, program, command-line, return-code and working-directory settings, plus a
 * nested advanced-options object. WriteState writes all of these as one DeliverSoftware XML
 * element, used both for the stored version XML and for the XML sent to agents. A hash of the
 * hashing form of that XML is kept in m_sStateHash, so CreateTaskInstance can save the task first
 * if it changed since the last save or load. Before execution, ValidateLicensedTargets trims the
 * target list through a license checker and records failed targets separately; on Start, Execute
 * may pass the package to a delivery accelerator. Saving rebuilds the item references to the
 * package, the program and a message-capture item, and OnMessage forwards item messages to
 * referenced children.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Data;
using System.IO;
using System.Reflection;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Xml;
using Brareza.Common;
using Brareza.Common.Collections.Generic;
using Brareza.Common.Delegates;
using Brareza.DotNetLib; 
using Brareza.DotNetLib.Collections;
using Brareza.DotNetLib.Xml;
using Brareza.NS;
using static Brareza.NS.Configuration.Core;
using Brareza.NS.Exceptions;
using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;
using Brareza.NS.Replication;
using Brareza.NS.StandardItems.Policies;
using Brareza.NS.StandardItems.SoftwareDelivery;
using Brareza.NS.Utilities;
using Brareza.Profiling;
using Brareza.SoftwareManagement.ClientTasks;
using Brareza.SoftwareManagement.ClientTasks.Data;
using Brareza.SoftwareManagement.Constants;
using Brareza.SoftwareManagement.Extensions;
using Brareza.SoftwareManagement.Resources;
using Brareza.TaskManagement;
using Brareza.TaskManagement.ClientTask;
using Brareza.TaskManagement.ClientTask.Exceptions;
using Brareza.TaskManagement.Common;
using Brareza.TaskManagement.Common.ClientTask;
using Brareza.TaskManagement.Common.ClientTask.Platforms;
using Brareza.TaskManagement.Common.Data;
using Brareza.TaskManagement.Common.Execution;
using Brareza.TaskManagement.Common.Execution.Engine;
using Brareza.TaskManagement.UI;
using Brareza.WebControls;
using ExecutionContext = Brareza.NS.StandardItems.SoftwareDelivery.ExecutionContext;
using DisplayTypes=Brareza.TaskManagement.DisplayTypes;
using CodeProfiling = Brareza.Profiling.CodeProfiling;
using Brareza.Resource;
using Brareza.TaskManagement.Data;
using Brareza.TaskManagement.UI.Attributes;

namespace Brareza.SoftwareManagement.Tasks
{
    /// <summary>
    /// The fixed Guid attribute gives the class a stable COM identity. The class combines the
    /// remote client task base with the advanced-properties, item-messaging, advanced-options and
    /// deliver-software interfaces, and each of these is served by members further down.
    /// </summary>
    [Guid("762dd891-4b01-4836-a976-ba8bafe66f2d")]
    public class DeliverSoftware : RemoteExecClientTask, ITaskAdvancedProperties, IItemMessaging, ISWDAdvancedOptionsTask, IDeliverSoftwareTask
	{
		#region Constants

        /// <summary>
        /// Resource manager scoped to this type. ValidateLicensedTargets reads the
        /// "SmsLicenseExpired" message from it when the license checker cannot be created.
        /// </summary>
        private static readonly BrarezaResourceManager ResMgr = new BrarezaResourceManager(typeof(DeliverSoftware));

		/// <summary>
		/// OnMessage and OnMessageToDisabledItem compare reference hints against this constant,
		/// ignoring case. OnSave, however, writes the capture-item reference under
		/// ClientConfigMessagingHandlerPolicy's hint string, not this one.
		/// </summary>
		public const string DelegateMessagesToItemHintString = "DelegateMessagesToItems";
		/// <summary>
		/// Category name passed to the code profiler when ValidateLicensedTargets starts profiling.
		/// </summary>
		private readonly string LogCategory = "DeliverSoftware";
		#endregion 



        #region Private members

		/// <summary>
		/// Backing field for PackageGuid. The XML loaders assign this field directly, which skips
		/// the setter's step of copying defaults from the package item.
		/// </summary>
		private Guid _packageGuid = Guid.Empty;
		/// <summary>
		/// Hint strings that tag the package and program references. OnSave clears each hint's
		/// references and then re-adds one, so exactly one reference of each kind exists when the
		/// matching guid is set.
		/// </summary>
		private readonly string PackageReferenceHint = "swdadvertisement uses swdpackage";
		private readonly string ProgramReferenceHint = "swdadvertisement uses swdprogram";

		/// <summary>
		/// Resource manager tied to the advanced edit control type. AdvancedDialogTitle reads its
		/// "DialogHeader" string from here.
		/// </summary>
		private BrarezaResourceManager m_advOptionsResMgr = new BrarezaResourceManager(typeof(DSWAdvancedEditCtrl));

		/// <summary>
		/// Holds the advanced options: destination, cleanup interval, termination time, start
		/// window, execution context, run restriction, credentials and the interactive flag. The
		/// object is written by ToXml in WriteState and restored by FromXml in OnFromVersionXml,
		/// and AdvancedOptions exposes this same instance.
		/// </summary>
		protected readonly DSWAdvancedOptions m_dswAdvancedOptions = new DSWAdvancedOptions();

		/// <summary>
		/// Hash of the hashing-form XML, recorded when version XML is written or loaded.
		/// IsTaskChanged compares a fresh hash against it; an empty value never matches a computed
		/// hash, so a task that was never saved or loaded counts as changed.
		/// </summary>
		private string m_sStateHash = string.Empty;

		#endregion

		/// <summary>
		/// Initializes a new instance of the <see cref="DeliverSoftware"/> class.
		/// </summary>
		public DeliverSoftware()
		{
		    // Sets the compatibility value in the remote advanced properties each time a task
		    // object is constructed.
		    RemoteAdvancedProperties.TaskCompatibility = 0;
		}

        #region IDeliverSoftwareTask Members

        /// <summary>
        /// Package Guid
        /// </summary>
        public Guid PackageGuid
        {
            get
            {
                return _packageGuid;
            }
            // Switching from one non-empty package to another copies that package's client
            // destination and cleanup interval into the advanced options. An empty
            // DestinationOnClient or a DeleteAfterInterval of -1 leaves the current option in
            // place. The first assignment from Guid.Empty copies nothing, and neither does
            // assigning the same guid again or a guid with no PackageItem.
            set
            {
                if (_packageGuid != value && _packageGuid != Guid.Empty)
                {
                    PackageItem packageResource = PackageItem.GetItem<PackageItem>(value);
                    if (packageResource != null)
                    {
                        if (!string.IsNullOrEmpty(packageResource.DestinationOnClient))
                        {
                            AdvancedOptions.PackageDestinationOnClient = packageResource.DestinationOnClient;
                        }
                        if (packageResource.DeleteAfterInterval != -1)
                        {
                            AdvancedOptions.CleanupPackageAfter = packageResource.DeleteAfterInterval;
                        }
                    }
                }
                // Stored in every case, even when no PackageItem exists for the new guid.
                _packageGuid = value;
            }
        }

        /// <summary>
        /// Software Guid
        /// </summary>
        public Guid SoftwareGuid { get; set; } = Guid.Empty;

        /// <summary>
        /// Program Guid
        /// </summary>
        public Guid ProgramGuid { get; set; } = Guid.Empty;

        /// <summary>
        /// Program Name
        /// </summary>
        public string ProgramName { get; set; } = string.Empty;

        /// <summary>
        /// Command Line
        /// </summary>
        public string CommandLine { get; set; } = string.Empty;

        /// <summary>
        /// Package Name
        /// </summary>
        public string PackageName { get; set; } = string.Empty;

        /// <summary>
        /// Package Version
        /// </summary>
        public string InternalVersion { get; set; } = string.Empty;

        /// <summary>
        /// Whether or not the Package contains a file flag
        /// </summary>
        public string PackageContainsFile { get; set; } = "True";

        /// <summary>
        /// Whether or not the Program should be executed. If the package contains no file this
        /// flag is forced to be false 
        /// </summary>
        public string ExecuteProgramFlag { get; set; } = "True";

        /// <summary>
        /// Valid return codes for the program, comma-delimited
        /// </summary>
        public string SuccessCodes { get; set; } = string.Empty;

        /// <summary>
        /// Failure return codes for the program, comma-delimited
        /// </summary>
        public string FailureCodes { get; set; } = string.Empty;

        /// <summary>
        /// Working Dir
        /// </summary>
        public string WorkingDir { get; set; } = string.Empty;

        /// <summary>
        /// Gets a value indicating whether the task has been changed or not
        /// </summary>
        /// <returns>A boolean indicating whether the task has been changed or not.</returns>
        public bool IsTaskChanged()
        {
            // Recomputes the hash from the current properties, built without the item guid or the
            // looked-up internal version. Any edit to the written attributes or the advanced
            // options since the last save or load makes it differ from m_sStateHash.
            return (CalculateTaskStateHash() != m_sStateHash);
        }

        #endregion

        #region RemoteExecClientTask members

        /// <summary>
        /// Factory hook used by the base class. Execution instances of this task are
        /// DeliverSoftwareExecutionInstance, which AcceleratePackageDeliveryOnPS later checks for.
        /// </summary>
        protected override ITaskExecutionInstance CreateNewExecutionInstanceObject()
        {
            return new DeliverSoftwareExecutionInstance();
        }

        /// <summary>
        /// Called when the Package Delivery Task has been sent as a task.
        /// </summary>
        /// <returns></returns>
        public override ITaskExecutionInstance CreateTaskInstance(string name, string executedBy, Guid parentTaskInstanceGuid,JobNodeGuid jobNodeGuid,
                                                                  ParameterValueCollection inputPropertyValues, IList<string> userRoles)
        {
            // If the properties changed since the last save, the task is saved first. Saving runs
            // OnToVersionXml and refreshes m_sStateHash, so the instance is created against the
            // new VersionGuid shown in the verbose log.
            if (IsTaskChanged())
            {
                Save();
                if (EventLog.IsVerbose)
                {
                    EventLog.ReportVerbose("Package Delivery Task state hash has been changed and task is updated. New version: " + VersionGuid.Guid);
                }
            }

	        // A using statement on null simply disposes nothing. With no parent instance, a
	        // standalone context is opened for the base call, and inside it PartOfJob is false.
	        // With a parent, no context is created.
	        using (parentTaskInstanceGuid == Guid.Empty ? StandAloneQdTaskContext.CreateContext() : null)
	        {
		        return base.CreateTaskInstance(name, executedBy, parentTaskInstanceGuid, jobNodeGuid, inputPropertyValues, userRoles);
	        }
        }

        /// <summary>
        /// Adds the package and program guids to the base dependencies, but only when they are not
        /// empty. For example, a task with a package but no program adds one guid.
        /// </summary>
        public override GuidCollection GetDependentItems()
        {
            GuidCollection guidCollection = base.GetDependentItems();

            if (Guid.Empty != PackageGuid)
            {
                guidCollection.Add(PackageGuid);
            }

            if (Guid.Empty != ProgramGuid)
            {
                guidCollection.Add(ProgramGuid);
            }
            return guidCollection;
        }

        /// <summary>
        /// Writes the hashing form of the state into the version XML, then stores its hash both in
        /// m_sStateHash and in a stateHash element. OnFromVersionXml reads that element back, which
        /// keeps IsTaskChanged consistent after a reload.
        /// </summary>
        protected override void OnToVersionXml(XmlTextWriter xmlBuilder)
        {
            base.OnToVersionXml(xmlBuilder);
            WriteState(xmlBuilder);
            m_sStateHash = CalculateTaskStateHash();
            xmlBuilder.WriteElementString("stateHash", m_sStateHash);
        }

        /// <summary>
        /// The hash input is CurrentVersionXml(true), so the item guid and InternalVersion are
        /// excluded. Two tasks with the same settings therefore produce the same hash.
        /// </summary>
        private string CalculateTaskStateHash()
        {
            return CurrentVersionXml(true).GetSym5Hash();
        }

        /// <summary>
        /// References are rebuilt on each save. Clearing by hint before re-adding means that
        /// setting PackageGuid or ProgramGuid back to empty removes the old reference instead of
        /// leaving it behind.
        /// </summary>
        protected override void OnSave(bool bExistingItem)
        {
            References[PackageReferenceHint].Clear();
            if (Guid.Empty != PackageGuid)
            {
                References.Add(new ItemReference(PackageGuid, PackageReferenceHint, ItemReferenceType.RelatedChild));
            }

            References[ProgramReferenceHint].Clear();
            if (Guid.Empty != ProgramGuid)
            {
                References.Add(new ItemReference(ProgramGuid, ProgramReferenceHint, ItemReferenceType.RelatedChild));
            }

            // The message-capture reference is cleared and added again unconditionally. Each saved
            // task therefore references Guids.SwdEventCaptureItemGuid exactly once under this
            // hint.
            References[ClientConfigMessagingHandlerPolicy.DelegateMessagesToItemHintString].Clear();

            References.Add(Guids.SwdEventCaptureItemGuid, ClientConfigMessagingHandlerPolicy.DelegateMessagesToItemHintString, ItemReferenceType.RelatedChild);

            // Runs after the reference changes, so the base save sees the rebuilt reference list.
            base.OnSave(bExistingItem);
        }

		/// <summary>
		/// Overridable entry point used by OnToVersionXml. It always writes the hashing form,
		/// without the guid and without InternalVersion.
		/// </summary>
		protected virtual void WriteState(XmlTextWriter wr)
		{
            WriteState(wr, true);
		}

        /// <summary>
        /// Opens a DeliverSoftware element and never closes it. Callers close it: CurrentVersionXml
        /// calls WriteEndElement after this, and the XmlTextWriter's start-element call closes open
        /// elements in the version XML. isHashing decides whether item-specific values are written.
        /// </summary>
        private void WriteState(XmlTextWriter wr, bool isHashing)
        {
            wr.WriteStartElement("DeliverSoftware");
            // The item guid is left out when hashing, so the hash depends only on the settings.
            if (!isHashing) 
                wr.WriteAttributeString("guid", Guid.ToString("B"));
            wr.WriteAttributeString("PackageGuid", PackageGuid.ToString("B"));
            wr.WriteAttributeString("SoftwareGuid", SoftwareGuid.ToString("B"));
            wr.WriteAttributeString("PackageName", PackageName);
            wr.WriteAttributeString("PackageContainsFile", PackageContainsFile);

        	// The internal version is fetched live from the package item, and only for the
        	// agent-facing XML. A missing package item writes an empty attribute.
        	if (!isHashing)
        	{
        		SoftwarePackageResource sw = Item.GetItem<SoftwarePackageResource>(PackageGuid, ItemLoadFlags.Default);
        		wr.WriteAttributeString("InternalVersion",sw != null? sw.InternalVersion : "");
        	}
            wr.WriteAttributeString("ProgramGuid", ProgramGuid.ToString("B"));
            wr.WriteAttributeString("ProgramName", ProgramName);
            // Only spaces are trimmed from both ends of the command line, so a quoted argument at
            // the end keeps its quote.
            wr.WriteAttributeString("CommandLine", CommandLine.Trim((char) ' '));
            wr.WriteAttributeString("ExecutionFlag", ExecuteProgramFlag);
            wr.WriteAttributeString("SuccessCodes", SuccessCodes);
            wr.WriteAttributeString("FailureCodes", FailureCodes);
            // Both double quotes and spaces are stripped from the ends in any mix. For example,
            // the value ["  work dir " ] is written as [work dir].
            wr.WriteAttributeString("WorkingDir", WorkingDir.Trim(new char[] {'\"', ' '}));

            // The advanced options write their own XML, and isHashing is passed through so they
            // can match the same hashing form.
            m_dswAdvancedOptions.ToXml(wr, isHashing);
        }

		/// <summary>
		/// Restores the properties from the DeliverSoftware element. Each attribute is applied only
		/// when it is present and non-empty, so missing attributes keep the constructor defaults.
		/// new Guid and Int32.Parse throw FormatException on malformed text, and Enum.Parse throws
		/// ArgumentException on an unknown name (case is ignored).
		/// </summary>
		protected override void OnFromVersionXml(XmlNode itemNode)
		{
            base.OnFromVersionXml(itemNode);

            // Attributes such as CleanupAfter, TerminateAfter, StartingWindow, AlternateLocation,
            // ExecutionContext, ProgramCanRun, User, Password, Domain and IsInteractive are read
            // here even though WriteState does not write them. When present, they go straight into
            // m_dswAdvancedOptions.
            XmlNode dswNode = XmlNodeHelper.SelectSingleNode("DeliverSoftware", itemNode);
            string value = XmlNodeHelper.GetAttr(dswNode, "PackageGuid");
            // Assigns the backing field instead of the PackageGuid setter, so loading does not
            // overwrite the advanced options with the package's defaults.
            if (!string.IsNullOrEmpty(value))
                _packageGuid = new Guid(value);

            value = XmlNodeHelper.GetAttr(dswNode, "SoftwareGuid");
            if (!string.IsNullOrEmpty(value))
                SoftwareGuid = new Guid(value);

            value = XmlNodeHelper.GetAttr(dswNode, "PackageName");
            if (!string.IsNullOrEmpty(value))
                PackageName = value;

            value = XmlNodeHelper.GetAttr(dswNode, "PackageContainsFile");
            if (!string.IsNullOrEmpty(value))
                PackageContainsFile = value;

            value = XmlNodeHelper.GetAttr(dswNode, "CleanupAfter");
            if (!string.IsNullOrEmpty(value))
                m_dswAdvancedOptions.CleanupPackageAfter = Int32.Parse(value);

            value = XmlNodeHelper.GetAttr(dswNode, "ProgramGuid");
            if (!string.IsNullOrEmpty(value))
                ProgramGuid = new Guid(value);

            value = XmlNodeHelper.GetAttr(dswNode, "ProgramName");
            if (!string.IsNullOrEmpty(value))
                ProgramName = value;

            value = XmlNodeHelper.GetAttr(dswNode, "CommandLine");
            if (!string.IsNullOrEmpty(value))
                CommandLine = value;

            value = XmlNodeHelper.GetAttr(dswNode, "ExecutionFlag");
            if (!string.IsNullOrEmpty(value))
                ExecuteProgramFlag = value;

            value = XmlNodeHelper.GetAttr(dswNode, "TerminateAfter");
            if (!string.IsNullOrEmpty(value))
                m_dswAdvancedOptions.TerminateTaskAfter = Int32.Parse(value);

            value = XmlNodeHelper.GetAttr(dswNode, "StartingWindow");
            if (!string.IsNullOrEmpty(value))
                m_dswAdvancedOptions.StartWindow = (StartWindow)Enum.Parse(typeof(StartWindow), value, true);
            
            value = XmlNodeHelper.GetAttr(dswNode, "SuccessCodes");
            if (!string.IsNullOrEmpty(value))
                SuccessCodes = value;

            value = XmlNodeHelper.GetAttr(dswNode, "FailureCodes");
            if (!string.IsNullOrEmpty(value))
                FailureCodes = value;

            value = XmlNodeHelper.GetAttr(dswNode, "AlternateLocation", string.Empty);
            if (!string.IsNullOrEmpty(value))
                m_dswAdvancedOptions.PackageDestinationOnClient = value;

            value = XmlNodeHelper.GetAttr(dswNode, "WorkingDir");
            if (!string.IsNullOrEmpty(value))
                WorkingDir = value;

            value = XmlNodeHelper.GetAttr(dswNode, "ExecutionContext");
            if (!string.IsNullOrEmpty(value))
                m_dswAdvancedOptions.ExecutionContext = (ExecutionContext)Enum.Parse(typeof(ExecutionContext), value, true);

            value = XmlNodeHelper.GetAttr(dswNode, "ProgramCanRun");
            if (!string.IsNullOrEmpty(value))
                m_dswAdvancedOptions.RunRestriction = (RunRestriction)Enum.Parse(typeof(RunRestriction), value, true);

            value = XmlNodeHelper.GetAttr(dswNode, "User");
            if (!string.IsNullOrEmpty(value))
                m_dswAdvancedOptions.UserName = value;

            value = XmlNodeHelper.GetAttr(dswNode, "Password");
            if (!string.IsNullOrEmpty(value))
                m_dswAdvancedOptions.UserPassword = value;

            value = XmlNodeHelper.GetAttr(dswNode, "Domain");
            if (!string.IsNullOrEmpty(value))
                m_dswAdvancedOptions.UserDomain = value;

            value = XmlNodeHelper.GetAttr(dswNode, "IsInteractive");
            if (!string.IsNullOrEmpty(value))
                m_dswAdvancedOptions.RunInteractive = StringUtils.IsTrueText(value);

            // Runs after the attribute reads. Any values the advanced options restore from their
            // own XML are applied last and take precedence over the attributes above.
            m_dswAdvancedOptions.FromXml(itemNode);
            // Restores the saved hash, so an unchanged loaded task reports IsTaskChanged as false.
            // If there is no stateHash element, the empty default makes the task count as changed.
            m_sStateHash = XmlUtils.GetXmlNodeText(itemNode, "stateHash", string.Empty);
		}

        /// <summary>
        /// Maps each platform key to the agent handler class name; both keys use the same handler.
        /// A new collection is built on every read.
        /// </summary>
        public override ClientAgentHandlerCollection ClientTaskHandlerList
        {
            get
            {
                ClientAgentHandlerCollection handlerList = new ClientAgentHandlerCollection
                {
                    {"Win32", "SMFAgent.DeliverySoftwareTaskHandler"},
                    {"Unix", "SMFAgent.DeliverySoftwareTaskHandler"}
                };
                return handlerList;
            }
        }

        /// <summary>
        /// The agent receives the full form of the state, including the item guid and the package's
        /// InternalVersion.
        /// </summary>
        public override string ClientAgentHandlerXml
        {
            get
            {
                return CurrentVersionXml(false);
            }
        }

        /// <summary>
        /// Wraps WriteState in a DeliverSoftwareTask root element and returns the XML as a string.
        /// With forHashing true, the output is the input that CalculateTaskStateHash hashes.
        /// </summary>
        internal string CurrentVersionXml(bool forHashing)
        {
            StringWriter sw = new StringWriter();
            XmlTextWriter xmlBuilder = new XmlTextWriter(sw);
            xmlBuilder.WriteStartElement("DeliverSoftwareTask");
            WriteState(xmlBuilder, forHashing);
            xmlBuilder.WriteEndElement();
            return sw.ToString();
        }

        

        /// <summary>
        /// Fixed class guid of the edit control used for this task type.
        /// </summary>
        public override TaskEditControlClassGuid TaskEditControl
        {
            get { return new TaskEditControlClassGuid("fd041787-750f-4afb-be42-5f7a1023b3da"); }
        }

        public override TaskTypeItemGuid TaskTypeItem
        {
            get { return new TaskTypeItemGuid("dbef3259-2419-4ab6-8745-82b5bcc466f8"); }
        }

        /// <summary>
        /// Gets the agent platforms the client task is supported on.
        /// </summary>
        public override PlatformInformationCollection SupportedAgentPlatforms
        {
            // Collects the handler-list keys ("Win32" and "Unix") into one name list. It then
            // registers a single platform entry, of type Win32, that carries both names.
            get
            {
                PlatformInformationCollection platformInformation
                    = new PlatformInformationCollection();
                ClientAgentHandlerCollection clientTaskHandlerList = ClientTaskHandlerList;
                StringCollection handlerNames = new StringCollection();
                foreach (string platformName in clientTaskHandlerList.Keys)
                {
                    handlerNames.Add(platformName);
                }
                platformInformation.Add(new PlatformInformation(PlatformType.Win32, handlerNames));
                return platformInformation;
            }
        }

        #endregion

        /// <summary>
        /// Same image path for every requested node image kind.
        /// </summary>
        protected override string OnGetTreeNodeImage(TreeNodeImage treeNodeImage)
        {
            return "/Brareza/SoftwareManagement/Images/packagedelivery20.gif";
        }

        /// <summary>
        /// Adds nine text output properties after the base ones, in the order of the Add calls
        /// below. The failure message and download status attributes carry no trailing number. Run
        /// status and the six download or package fields pass 1 to 7 in turn.
        /// </summary>
        protected override void OnGetOutputProperties(TaskPropertyInfoCollection outputProps)
        {
            base.OnGetOutputProperties(outputProps);

            TaskPropertyInfo failureMessage = new TaskPropertyInfo(SwTaskOutputProperties.FailureMessagePropertyName,
                                                                   DisplayTypes.TextDisplayType.DisplayTypeItemGuid,
                                                                   new PresentationAttribute(Guids.FailureMessageGuid, Guids.LocalizablePresentationControlGuid));
            TaskPropertyInfo packageDownloadStatus 
                = new TaskPropertyInfo(SwTaskOutputProperties.PackageDownloadStatusPropertyName,
                                              DisplayTypes.TextDisplayType.DisplayTypeItemGuid,
                                              new PresentationAttribute(Guids.PackageDownloadStatusGuid,
                                                                        Guids.LocalizablePresentationControlGuid));
            TaskPropertyInfo taskRunStatus = new TaskPropertyInfo(SwTaskOutputProperties.TaskRunStatusPropertyName,
                                                                  DisplayTypes.TextDisplayType.DisplayTypeItemGuid,
                                                                  new PresentationAttribute(Guids.TaskRunStatusGuid,
                                                                                            Guids.LocalizablePresentationControlGuid,
                                                                                            1));
            TaskPropertyInfo downloadStartedAt = new TaskPropertyInfo(SwTaskOutputProperties.DownloadStartedAtPropertyName,
                                                                      DisplayTypes.TextDisplayType.DisplayTypeItemGuid,
                                                                      new PresentationAttribute(Guids.DownloadStartedAtGuid, 
                                                                                                Guids.PresentationControlGuid,
                                                                                                2));
            TaskPropertyInfo downloadCompletedAt = new TaskPropertyInfo(SwTaskOutputProperties.DownloadCompletedAtPropertyName,
                                                                        DisplayTypes.TextDisplayType.DisplayTypeItemGuid,
                                                                        new PresentationAttribute(Guids.DownloadCompletedAtGuid, 
                                                                                                  Guids.PresentationControlGuid,
                                                                                                  3));
            TaskPropertyInfo packageSourceLocation = new TaskPropertyInfo(SwTaskOutputProperties.PackageSourceLocationPropertyName,
                                                                          DisplayTypes.TextDisplayType.DisplayTypeItemGuid,
                                                                          new PresentationAttribute(Guids.PackageSourceLocationGuid, 
                                                                                                    Guids.PresentationControlGuid,
                                                                                                    4));
            TaskPropertyInfo packageDestinationLocation = new TaskPropertyInfo(SwTaskOutputProperties.PackageDestinationLocationPropertyName,
                                                                          DisplayTypes.TextDisplayType.DisplayTypeItemGuid,
                                                                          new PresentationAttribute(Guids.PackageDestinationLocationGuid,
                                                                                                    Guids.PresentationControlGuid,
                                                                                                    5));
            TaskPropertyInfo packageDownloadRate = new TaskPropertyInfo(SwTaskOutputProperties.PackageDownloadRatePropertyName,
                                                                              DisplayTypes.TextDisplayType.DisplayTypeItemGuid,
                                                                              new PresentationAttribute(Guids.PackageDownloadRateGuid,
                                                                                                        Guids.PresentationControlGuid,
                                                                                                        6));
            TaskPropertyInfo packageSize = new TaskPropertyInfo(SwTaskOutputProperties.PackageSizePropertyName,
                                                                DisplayTypes.TextDisplayType.DisplayTypeItemGuid,
                                                                new PresentationAttribute(Guids.PackageSizeGuid,
                                                                                          Guids.PresentationControlGuid,
                                                                                          7));
            
            // The order of these Add calls sets the order in which the properties appear in the
            // collection.
            outputProps.Add(failureMessage);
            outputProps.Add(packageDownloadStatus);
            outputProps.Add(taskRunStatus);
            outputProps.Add(downloadStartedAt);
            outputProps.Add(downloadCompletedAt);
            outputProps.Add(packageSourceLocation);
            outputProps.Add(packageDestinationLocation);
            outputProps.Add(packageDownloadRate);
            outputProps.Add(packageSize);
        }

        #region Client Task Execution

		/// <summary>
		/// Only a Start request on a task with a package can trigger acceleration. For other
		/// operations, or when PackageGuid is empty, the call goes straight to the base execution.
		/// </summary>
		public override ExecutionResult Execute(ITaskExecutionEngine engine, IBaseTaskExecutionInstance instance, TaskInstanceRequest request)
		{
            if (EventLog.IsVerbose)
            {
                EventLog.ReportVerbose("Execute package delivery task. instance guid: " + instance.TaskInstanceGuid.Guid);
            }

            if (request.Operation == TaskInstanceOperation.Start && PackageGuid != Guid.Empty)
            {
                AcceleratePackageDeliveryOnPS(PackageGuid.OneToList(), instance);
            }

			return base.Execute(engine, instance, request);
		}

		/// <summary>
		/// Returns without acting when either argument is null, or when the instance is not a
		/// DeliverSoftwareExecutionInstance. Otherwise it passes the packages and the instance's
		/// target resource guids to the accelerator.
		/// </summary>
		internal static void AcceleratePackageDeliveryOnPS(ICollection<Guid> packageGuids, IBaseTaskExecutionInstance instance)
		{
			if (packageGuids == null || instance == null)
			{
				return;
			}

			// The cast assumes the resources input parameter holds a GuidCollection; any other
			// type throws InvalidCastException.
			GuidCollection targetsGuids = (GuidCollection)instance.InputParameterValues[InputParamConstants.ResourcesParameterName];
			
			if(instance is DeliverSoftwareExecutionInstance)
			{
				// Acceleration runs when delivery is not urgent, or whenever it is a portal
				// delivery. For example, urgent without portal skips it, while urgent with portal
				// still runs it.
				if(!((DeliverSoftwareExecutionInstance)instance).UrgentDelivery ||
				   ((DeliverSoftwareExecutionInstance)instance).PortalDelivery)
				{
					PsPackageDeliveryAccelerator.AcceleratePackageDeliveryOnPS(packageGuids, targetsGuids);
				}
			}
		}

		#endregion

		#region license check

        /// <summary>
        /// Name of the configuration setting read by AllowTargetingToNonLicensedComputers, which
        /// defaults to false.
        /// </summary>
        internal static string SmsAllowJobTargetingToNonLicensedComputers = "SmsAllowJobTargetingToNonLicensedComputers";
        /// <summary>
        /// One-element set holding the all-computers filter guid. FilterCollectionGuids returns it
        /// unless job targeting of unlicensed computers is allowed.
        /// </summary>
        internal static Set<Guid> AllManagedComputersSet = new Set<Guid> { Brareza.Resource.Constants.GeneralConstants.AllComputersFilterGuid };

        /// <summary>
        /// Applies the same attribute reads as OnFromVersionXml during import, with the same parse
        /// exceptions. It does not call m_dswAdvancedOptions.FromXml and does not restore the state
        /// hash.
        /// </summary>
        protected override void OnPreImport(XmlNode itemNode)
        {
            base.OnPreImport(itemNode);

            XmlNode dswNode = XmlNodeHelper.SelectSingleNode("DeliverSoftware", itemNode);
            string value = XmlNodeHelper.GetAttr(dswNode, "PackageGuid");
            if (!string.IsNullOrEmpty(value))
                _packageGuid = new Guid(value);

            value = XmlNodeHelper.GetAttr(dswNode, "SoftwareGuid");
            if (!string.IsNullOrEmpty(value))
                SoftwareGuid = new Guid(value);

            value = XmlNodeHelper.GetAttr(dswNode, "PackageName");
            if (!string.IsNullOrEmpty(value))
                PackageName = value;

            value = XmlNodeHelper.GetAttr(dswNode, "PackageContainsFile");
            if (!string.IsNullOrEmpty(value))
                PackageContainsFile = value;

            value = XmlNodeHelper.GetAttr(dswNode, "CleanupAfter");
            if (!string.IsNullOrEmpty(value))
                m_dswAdvancedOptions.CleanupPackageAfter = Int32.Parse(value);

            value = XmlNodeHelper.GetAttr(dswNode, "ProgramGuid");
            if (!string.IsNullOrEmpty(value))
                ProgramGuid = new Guid(value);

            value = XmlNodeHelper.GetAttr(dswNode, "ProgramName");
            if (!string.IsNullOrEmpty(value))
                ProgramName = value;

            value = XmlNodeHelper.GetAttr(dswNode, "CommandLine");
            if (!string.IsNullOrEmpty(value))
                CommandLine = value;

            value = XmlNodeHelper.GetAttr(dswNode, "ExecutionFlag");
            if (!string.IsNullOrEmpty(value))
                ExecuteProgramFlag = value;

            value = XmlNodeHelper.GetAttr(dswNode, "TerminateAfter");
            if (!string.IsNullOrEmpty(value))
                m_dswAdvancedOptions.TerminateTaskAfter = Int32.Parse(value);

            value = XmlNodeHelper.GetAttr(dswNode, "StartingWindow");
            if (!string.IsNullOrEmpty(value))
                m_dswAdvancedOptions.StartWindow = (StartWindow)Enum.Parse(typeof(StartWindow), value, true);

            value = XmlNodeHelper.GetAttr(dswNode, "SuccessCodes");
            if (!string.IsNullOrEmpty(value))
                SuccessCodes = value;

            value = XmlNodeHelper.GetAttr(dswNode, "FailureCodes");
            if (!string.IsNullOrEmpty(value))
                FailureCodes = value;

            value = XmlNodeHelper.GetAttr(dswNode, "AlternateLocation", string.Empty);
            if (!string.IsNullOrEmpty(value))
                m_dswAdvancedOptions.PackageDestinationOnClient = value;

            value = XmlNodeHelper.GetAttr(dswNode, "WorkingDir");
            if (!string.IsNullOrEmpty(value))
                WorkingDir = value;

            value = XmlNodeHelper.GetAttr(dswNode, "ExecutionContext");
            if (!string.IsNullOrEmpty(value))
                m_dswAdvancedOptions.ExecutionContext = (ExecutionContext)Enum.Parse(typeof(ExecutionContext), value, true);

            value = XmlNodeHelper.GetAttr(dswNode, "ProgramCanRun");
            if (!string.IsNullOrEmpty(value))
                m_dswAdvancedOptions.RunRestriction = (RunRestriction)Enum.Parse(typeof(RunRestriction), value, true);

            value = XmlNodeHelper.GetAttr(dswNode, "User");
            if (!string.IsNullOrEmpty(value))
                m_dswAdvancedOptions.UserName = value;

            value = XmlNodeHelper.GetAttr(dswNode, "Password");
            if (!string.IsNullOrEmpty(value))
                m_dswAdvancedOptions.UserPassword = value;

            value = XmlNodeHelper.GetAttr(dswNode, "Domain");
            if (!string.IsNullOrEmpty(value))
                m_dswAdvancedOptions.UserDomain = value;

            value = XmlNodeHelper.GetAttr(dswNode, "IsInteractive");
            if (!string.IsNullOrEmpty(value))
                m_dswAdvancedOptions.RunInteractive = StringUtils.IsTrueText(value);
        }

        /// <summary>
        /// True unless a standalone context is active. CreateTaskInstance opens that context for
        /// tasks started without a parent instance.
        /// </summary>
        private bool PartOfJob
        {
			get { return !StandAloneQdTaskContext.InContext; }
        }

        /// <summary>
        /// Read from core settings on every access, with false when the setting is absent.
        /// </summary>
        private bool AllowTargetingToNonLicensedComputers
        {
            get { return Brareza.NS.Configuration.Core.Settings.GetBool(SmsAllowJobTargetingToNonLicensedComputers, false); }
        }

        /// <summary>
        /// License checking applies only when the item's product is the software management
        /// solution.
        /// </summary>
        private bool CheckSmsLicense
        {
            get { return ProductGuid == Guids.ProductSoftwareManagementSolution; }
        }

        /// <summary>
        /// Comes from the current execution context. It is Guid.Empty when there is no context data
        /// or the context is not a job.
        /// </summary>
        private static Guid JobGuid
        {
            get 
            { 
                TaskExecutionContextTaskData contestTaskData = TaskExecutionContext.GetTaskDataFromContext();
                // Guid.Empty when the context has no data or is not a job; otherwise the context's
                // guid.
                return contestTaskData == null || !contestTaskData.IsJob ? Guid.Empty : contestTaskData.Guid;
            }
        }

        /// <summary>
        /// Replaces the resources input parameter with the checker's resulting target list. Targets
        /// that failed licensing go into a separate ResourcesToFail parameter. The profiler parts
        /// only record values and run only when profiling is active (profiler not null).
        /// </summary>
        protected internal void ValidateLicensedTargets(ParameterValueCollection inputParameters)
        {
			using (CodeProfiling.CodeProfiler profiler = CodeProfiling.CodeProfiler.StartProfiling(LogCategory, "ValidateLicensedTargets"))
			{
				if (profiler != null)
				{
					CodeProfiling.CodeProfiler.AttachFunctionParameter(profiler, "ChecksmsLicense", CheckSmsLicense);
					CodeProfiling.CodeProfiler.AttachFunctionParameter(profiler, "PartOfJob", PartOfJob);
					if (PartOfJob) CodeProfiling.CodeProfiler.AttachFunctionParameter(profiler, "JobGuid", JobGuid);
					CodeProfiling.CodeProfiler.AttachFunctionParameter(profiler, "AllowTargetingToNonLicensedComputers", AllowTargetingToNonLicensedComputers);
				}

				// Tasks of other products skip the check entirely and keep their input targets
				// unchanged.
				if (!CheckSmsLicense) return;

				SmsLicenseChecker checker;

				try
				{
					// Unlicensed targets are allowed only inside a job when the setting permits
					// it. The resources parameter must hold a List<Guid>, or the cast throws. The
					// label passed is the type name, " task ", and the task name.
					checker = SmsLicenseChecker.GetLicenceChecker((List<Guid>)inputParameters[InputParamConstants.ResourcesParameterName],
						PartOfJob && AllowTargetingToNonLicensedComputers, GetType().Name + " task " + Name, JobGuid);
				}
				catch (BrireRenException ex)
				{
					// A BrireRenException while creating the checker is logged and then raised as
					// NoComputersAssignedToTaskException with the localized license-expired
					// message. Other exception types propagate unchanged.
					EventLog.ReportException("License validation failed for Task " + Name, ex);
					throw new NoComputersAssignedToTaskException(ResMgr.GetString("SmsLicenseExpired"), false);
				}
			
				checker.RunCheck();

				// A null failure list counts as zero, so the arithmetic below never dereferences a
				// null list.
				int licensingNotAllowedCount = checker.LicensingNotAllowed?.Count ?? 0;
				int licenseRequestFailsByLimitCount = checker.LicenseRequestFailsByLimit?.Count ?? 0;
				int licenseRequestUnknownFailsCount = checker.LicenseRequestUnknownFails?.Count ?? 0;
				// Example: 2 not allowed, 1 over the limit and 0 unknown gives a total of 3. That
				// makes three entries in resToFail and three guids appended to
				// ResultTargetComputers.
				int licenseCheckTotalFailsCount = licensingNotAllowedCount + licenseRequestFailsByLimitCount + licenseRequestUnknownFailsCount;

				if (licenseCheckTotalFailsCount > 0)
				{
					// Capacity is set to the total failure count. Dictionary.Add throws
					// ArgumentException on a duplicate key, so each guid must appear in only one
					// failure list.
					Dictionary<Guid, object> resToFail = new Dictionary<Guid, object>(licenseCheckTotalFailsCount);
					// Copies the version guid's bytes into a plain Guid. Inside a job, every
					// failure entry pairs its reason with this task version.
					Guid tvGuid = new Guid(VersionGuid.ToByteArray());
					if (licensingNotAllowedCount > 0)
					{
						// Inside a job the value is a (reason, version) tuple; outside a job it is
						// just the reason string.
						checker.LicensingNotAllowed.ForEach(g => resToFail.Add(g, PartOfJob ? new Tuple<string, Guid>("licensingnotallowedexception", tvGuid) : (object)"licensingnotallowedexception"));
					}

					if (licenseRequestFailsByLimitCount > 0)
					{
						checker.LicenseRequestFailsByLimit.ForEach(g => resToFail.Add(g, PartOfJob ? new Tuple<string, Guid>("licenseexeededexception", tvGuid) : (object)"licenseexeededexception"));
					}

					if (licenseRequestUnknownFailsCount > 0)
					{
						// Unknown failures carry the checker's exception instead of a reason
						// string, paired with the version guid when the task is part of a job.
						foreach (KeyValuePair<Guid, Exception> kvexLicenseRequestUnknownFails in checker.LicenseRequestUnknownFails)
						{
							resToFail.Add(kvexLicenseRequestUnknownFails.Key, 
							              PartOfJob ? new Tuple<Exception, Guid>(kvexLicenseRequestUnknownFails.Value, tvGuid) : (object)kvexLicenseRequestUnknownFails.Value);
						}
					}

					// Failed targets are also appended to the result list below, so they remain
					// among the targets while their reasons travel in this separate parameter.
					inputParameters[InputParamConstants.ResourcesToFailParameterName] = resToFail;
					// Appends the failed keys to the checker's result list, so the resources
					// parameter assigned below includes them.
					checker.ResultTargetComputers.AddRange(resToFail.Keys);
				}

				if (profiler != null)
				{
					// Reads the resources parameter before the reassignment below, so the profiler
					// records the original target count.
					CodeProfiling.CodeProfiler.AttachCountOf(profiler, "OriginalTargetComputers", (List<Guid>)inputParameters[InputParamConstants.ResourcesParameterName]);
					CodeProfiling.CodeProfiler.AttachCountOf(profiler, "ResultTargetComputers", checker.ResultTargetComputers);
					CodeProfiling.CodeProfiler.AttachPositiveCountOf(profiler, "NewlyLicensed", checker.NewlyLicensed);
					CodeProfiling.CodeProfiler.AttachPositive(profiler, "LicenseCheckTotalFails", licenseCheckTotalFailsCount);
					CodeProfiling.CodeProfiler.AttachPositive(profiler, "LicensingNotAllowed", licensingNotAllowedCount);
					CodeProfiling.CodeProfiler.AttachPositive(profiler, "LicenseRequestFailsByLimit", licenseRequestFailsByLimitCount);
					CodeProfiling.CodeProfiler.AttachPositive(profiler, "LicenseRequestUnknownFails", licenseRequestUnknownFailsCount);
				}
				// Runs whether or not anything failed, so the resources parameter always becomes
				// the checker's result list once the check runs.
				inputParameters[InputParamConstants.ResourcesParameterName] = checker.ResultTargetComputers;
			}
        }

        /// <summary>
        /// License validation runs before the base processing, so the base sees the filtered target
        /// list and the ResourcesToFail parameter.
        /// </summary>
        protected override void OnProcessPreExecuteInputParameters(ParameterValueCollection inputParameters, IList<string> userRoles)
        {
            ValidateLicensedTargets(inputParameters);
            base.OnProcessPreExecuteInputParameters(inputParameters, userRoles);
        }

        /// <summary>
        /// Inside a job that allows unlicensed targets, no filter guids apply (empty set).
        /// Otherwise targets are limited to the all-computers filter.
        /// </summary>
        public override Brareza.Common.Collections.Generic.ISet<Guid> FilterCollectionGuids
        {
            get
            {
                return PartOfJob && AllowTargetingToNonLicensedComputers
						? (Brareza.Common.Collections.Generic.ISet<Guid>) Brareza.Common.Collections.Generic.EmptySet<Guid>.Instance
						: AllManagedComputersSet;
            }
            // The setter discards any assigned value; the getter depends only on PartOfJob and the
            // setting.
            set
            {
            }
        }

        #endregion

        /// <summary>
        /// The download control is added first, then the general advanced control, and the base
        /// controls come after both.
        /// </summary>
        protected override void OnGetAdvancedEditControls(TaskControlList controls)
        {
            controls.Add(typeof(DSWAdvancedDownloadEditCtrl).GUID);
            controls.Add(typeof(DSWAdvancedEditCtrl).GUID);

            base.OnGetAdvancedEditControls(controls);
        }

        /// <summary>
        /// Gets a value indicating whether the client task has advanced properties.
        /// </summary>
        public override bool ShowAdvancedProperties
        {
            // The advanced properties are always shown for this task.
            get
            {
                return true;
            }
        }

		/// <summary>
		/// The advanced options dialog title
		/// </summary>
		public virtual string AdvancedDialogTitle
		{
			// Title text comes from the advanced edit control's resources, not from this type's
			// own resource manager.
			get
			{
				return m_advOptionsResMgr.GetString("DialogHeader");
			}
		}

		/// <summary>
		/// The advanced options' "Run this Task on" option
		/// </summary>
		public override bool ShowAdvancedPlatform
		{
			// The advanced options always hide the "Run this Task on" platform choice.
			get { return false; }
		}


		#region ISWDAdvancedOptionsTask

    	/// <summary>
        /// Package destination on the client.
        /// </summary>
        [Obsolete("This property is obsolete, use AdvancedOptions.PackageDestinationOnClient instead.  Note that software task advanced properties are now default overrides and it is not required to set this property explicitly.",true)]
        public string AlternateLocation
        {
            // Reads and writes the same field as AdvancedOptions.PackageDestinationOnClient.
            // Because the Obsolete attribute is an error, compiled code cannot reference this
            // property.
            get
            {
                return m_dswAdvancedOptions.PackageDestinationOnClient;
            }
            set
            {
				m_dswAdvancedOptions.PackageDestinationOnClient = value;
            }
        }

        /// <summary>
        /// Seconds before the background program terminates. This will only
        /// happen if a background program was defined.
        /// </summary>
        [Obsolete("This property is obsolete, use AdvancedOptions.OverrideTerminateTaskAfter instead.  Note that software task advanced properties are now default overrides and it is not required to set this property explicitly.",true)]
        public string TerminateAfter
        {
            get
            {
                return m_dswAdvancedOptions.TerminateTaskAfter.ToString();
            }
            set
            {
				m_dswAdvancedOptions.TerminateTaskAfter = Int32.Parse(value);
            }
        }

        /// <summary>
        /// Obsolete with error set to true, so code referencing it fails to compile. Its getter
        /// returns the enum name, and its setter parses case-insensitively and throws
        /// ArgumentException on an unknown name.
        /// </summary>
        [Obsolete("This property is obsolete, use AdvancedOptions.OverrideStartingWindow instead.  Note that software task advanced properties are now default overrides and it is not required to set this property explicitly.",true)]
        public string StartingWindow
        {
            get
            {
                return m_dswAdvancedOptions.StartWindow.ToString();
            }
            set
            {
				m_dswAdvancedOptions.StartWindow = (StartWindow)Enum.Parse(typeof(StartWindow), value, true);
            }
        }

        /// <summary>
        /// Wraps the cleanup interval as text. The setter uses Int32.Parse, which throws on null,
        /// non-numeric or out-of-range input.
        /// </summary>
        [Obsolete("This property is obsolete, use AdvancedOptions.OverrideRemoveAfterRun instead.  Note that software task advanced properties are now default overrides and it is not required to set this property explicitly.",true)]
        public string CleanupAfter
        {
            get
            {
                return m_dswAdvancedOptions.CleanupPackageAfter.ToString();
            }
            set
            {
				m_dswAdvancedOptions.CleanupPackageAfter = Int32.Parse(value);
            }
        }

        /// <summary>
        /// String view of the advanced execution context, marked as a compile error for callers. It
        /// is parsed case-insensitively on assignment.
        /// </summary>
        [Obsolete("This property is obsolete, use AdvancedOptions.OverrideExecutionContext instead.  Note that software task advanced properties are now default overrides and it is not required to set this property explicitly.",true)]
        public string ExecutionContext
        {
            get
            {
                return m_dswAdvancedOptions.ExecutionContext.ToString();
            }
            set
            {
				m_dswAdvancedOptions.ExecutionContext = (ExecutionContext)Enum.Parse(typeof(ExecutionContext), value, true);
            }
        }

        /// <summary>
        /// String view of the run restriction, with the same parse rules as the other enum wrappers
        /// above.
        /// </summary>
        [Obsolete("This property is obsolete, use AdvancedOptions.OverrideRunRestriction instead.  Note that software task advanced properties are now default overrides and it is not required to set this property explicitly.",true)]
        public string ProgramCanRun
        {
            get
            {
                return m_dswAdvancedOptions.RunRestriction.ToString();
            }
            set
            {
				m_dswAdvancedOptions.RunRestriction = (RunRestriction)Enum.Parse(typeof(RunRestriction), value, true);
            }
        }

        /// <summary>
        /// Returns the flag's Boolean text ("True" or "False"). Assigned text is interpreted by
        /// StringUtils.IsTrueText.
        /// </summary>
        [Obsolete("This property is obsolete, use AdvancedOptions.OverrideRunInteractive instead.  Note that software task advanced properties are now default overrides and it is not required to set this property explicitly.",true)]
        public string IsInteractive
        {
            get
            {
                return m_dswAdvancedOptions.RunInteractive.ToString();
            }
            set
            {
				m_dswAdvancedOptions.RunInteractive = StringUtils.IsTrueText(value);
            }
        }

        /// <summary>
        /// Pass-through to the advanced options' user name, blocked for compiled callers by the
        /// Obsolete error flag.
        /// </summary>
        [Obsolete("This property is obsolete, use AdvancedOptions.OverrideUserName instead.  Note that software task advanced properties are now default overrides and it is not required to set this property explicitly.",true)]
        public string User
        {
            get
            {
                return m_dswAdvancedOptions.UserName;
            }
            set
            {
				m_dswAdvancedOptions.UserName = value;
            }
        }

        /// <summary>
        /// Pass-through to the advanced options' password, with no conversion.
        /// </summary>
        [Obsolete("This property is obsolete, use AdvancedOptions.OverrideUserPassword instead.  Note that software task advanced properties are now default overrides and it is not required to set this property explicitly.",true)]
        public string Password
        {
            get
            {
                return m_dswAdvancedOptions.UserPassword;
            }
            set
            {
				m_dswAdvancedOptions.UserPassword = value;
            }
        }

        /// <summary>
        /// Pass-through to the advanced options' domain.
        /// </summary>
        [Obsolete("This property is obsolete, use AdvancedOptions.OverrideUserDomain instead.  Note that software task advanced properties are now default overrides and it is not required to set this property explicitly.",true)]
        public string Domain
        {
            get
            {
                return m_dswAdvancedOptions.UserDomain;
            }
            set
            {
				m_dswAdvancedOptions.UserDomain = value;
            }
        }

        /// <summary>
        /// Returns the same instance this task serializes, so changes made through it appear in
        /// WriteState output and in the state hash.
        /// </summary>
        public ISWDAdvancedOptions AdvancedOptions
        {
            get
            {
                return m_dswAdvancedOptions;
            }
        }

        #endregion

        #region IItemMessaging Members

        /// <summary>
        /// Forwards the message to each referenced item whose hint matches
        /// DelegateMessagesToItemHintString, ignoring case, and which implements IItemMessaging.
        /// Each reference is handled in its own try block, so a failing child is logged and the
        /// loop moves on to the next one.
        /// </summary>
        public virtual void OnMessage(string message)
        {
            foreach (ItemReference reference in References)
            {
                try
                {
                    if (string.Compare(reference.Hint, DelegateMessagesToItemHintString, true) == 0)
                    {
                        IItem item = Brareza.NS.ItemManagement.Item.GetItem(reference.ChildItemGuid);
                        if( item is IItemMessaging )
                        {
                            ((IItemMessaging)item).OnMessage(message);
                        }
                    }
                }
                catch( Exception e )
                {
                    // The error text includes this item's guid, the child guid and the full
                    // exception. The declaring type's full name serves as the log source.
                    string errorMessage = string.Format(@"An unexpected exception occured while delegating a message to a child message item. (ItemGuid: {0} ChildItemGuid: {1} Exception: {2})", Guid.ToString("B"), reference.ChildItemGuid.ToString("B"), e);
                    EventLog.ReportError(errorMessage, MethodInfo.GetCurrentMethod().ReflectedType.FullName);
                }                
            }
        }

        /// <summary>
        /// Same delegation and per-reference error handling as OnMessage, but it calls
        /// OnMessageToDisabledItem on the matching children.
        /// </summary>
        public virtual void OnMessageToDisabledItem(string message)
        {
            foreach (ItemReference reference in References)
            {
                try
                {
                    if (string.Compare(reference.Hint, DelegateMessagesToItemHintString, true) == 0)
                    {
                        IItem item = Brareza.NS.ItemManagement.Item.GetItem(reference.ChildItemGuid);
                        if (item is IItemMessaging)
                        {
                            ((IItemMessaging)item).OnMessageToDisabledItem(message);
                        }
                    }
                }
                catch (Exception e)
                {
                    string errorMessage = string.Format(@"An unexpected exception occured while delegating a message to a child message item. (ItemGuid: {0} ChildItemGuid: {1} Exception: {2})", Guid.ToString("B"), reference.ChildItemGuid.ToString("B"), e);
                    EventLog.ReportError(errorMessage, MethodInfo.GetCurrentMethod().ReflectedType.FullName);
                }
            }
        }

        #endregion
    }
}
