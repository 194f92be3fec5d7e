/*
 * Models one software installation step inside a delivery policy: it ties a software component
 * resource to a command line and package, carries the client-side execution, download,
 * notification and restart settings, and turns them into XML and back. Around the main item it
 * lazily builds four child lists (dependencies, service packs and updates, superceded and
 * superceding components) by walking resource associations, each child being another delivery item
 * seeded from m_defaults. Setting ItemGuid recalculates the default command line and package and
 * drops the child lists, so the property getters rebuild them on next access. OnToXml and
 * OnFromXml round-trip the settings, and BuildDeliveryXml writes the client-facing subset. On load
 * the child lists can be regenerated from current associations and merged with what the XML
 * stored, and DeleteMismatchedDeliveryItems compares two item trees by delivery item Guid and
 * deletes what the reference tree no longer holds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml;
using System.Data;
using System.Configuration;
using System.Web.Configuration;

using Brareza.Common;
using Brareza.Diagnostics;
using Brareza.NS;
using Brareza.NS.Configuration;
using Brareza.NS.Exceptions;
using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;
using Brareza.NS.Replication;
using Brareza.NS.Replication.Hierarchy;
using Brareza.NS.StandardItems.Policies;
using Brareza.NS.StandardItems.SoftwareDelivery;
using Brareza.NS.Utilities;

using Brareza.Reporting;

using Brareza.Resource;

using Brareza.SoftwareManagement;
using Brareza.SoftwareManagement.Constants;
using ResourceAssociations = Brareza.SoftwareManagement.Constants.ResourceAssociations;
using Brareza.SoftwareManagement.Resources;
using Brareza.SoftwareManagement.Utilities;

using Brareza.InventoryRuleManagement;
using Brareza.InventoryRuleManagement.Constants;

#region Description
/* 	File: 		DeliveryItem.cs	
 *  Description:The delivery item is an "atomic" entity use to build a
 *  delivery "chain" or "stack" that will be passed to
 *  the client via a policy that will ultimately take care of the 
 *  delivery or management of the delivery.  As it stands the delivery item can
 *  be specialized into either a "Software Delivery Item" or a "Task Delivery Item"
 * */
#endregion
namespace Brareza.SoftwareManagement.SoftwareDelivery
{
	#region SoftwareDeliveryItem
	/// <summary>
	/// Delivery item for one software component resource; its child lists hold further
	/// SoftwareDeliveryItem or TaskDeliveryItem objects, so both list building and XML handling
	/// recurse.
	/// </summary>
	[Guid("BCBFB5DA-01D6-41d4-AE0A-981EC3725C9B")]
	public class SoftwareDeliveryItem : DeliveryItem, ISWDAdvancedOptions
	{				
		#region fields
		/// <summary>
		/// Lazily built through the Dependencies getter; null means not built yet, and the ItemGuid
		/// setter resets it to null so the new component's dependencies are computed fresh.
		/// </summary>
		protected List<DeliveryItem> m_Dependencies;
		/// <summary>
		/// Same lazy pattern as m_Dependencies, filled by CreateServicePackAndUpdateList with
		/// patches for this component and for each of its dependencies.
		/// </summary>
		protected List<DeliveryItem> m_ServicePacksAndUpdates;
		protected List<DeliveryItem> m_SupercededComponents;             // What items are being replaced with this software.
		protected List<DeliveryItem> m_SupercedingComponents;            // This replaces what components?
		/// <summary>
		/// Trigger identifiers are created in the default constructor. OnFromXml can overwrite them
		/// with Guid.Empty when an element is absent, and the getters then generate a new value on
		/// first read.
		/// </summary>
		protected Guid m_applicabilityTriggerGuid = Guid.Empty;
		protected Guid m_detectionTriggerGuid = Guid.Empty;
		protected Guid m_downloadTriggerGuid = Guid.Empty;
		/// <summary>
		/// Backing fields for UserDomain and UserName, whose setters turn null into an empty string
		/// and trim whitespace.
		/// </summary>
		protected string m_sUserDomain;
        protected string m_sUserName;
		/// <summary>
		/// Cached resource for ItemGuid; the SoftwareComponent getter reloads it when it is null or
		/// its Guid no longer matches.
		/// </summary>
		protected SoftwareComponentResource m_SWResource;
		/// <summary>
		/// Cached command line for CommandLineGuid; reloaded by the CommandLine getter on mismatch
		/// and cleared by RefreshCommandLine.
		/// </summary>
		protected SoftwareCommandLine m_SWCommand;
		#endregion

		//--------------------------------------------------------------------------
		#region Construction/Destruction/Clean Up		
		public SoftwareDeliveryItem()
		{
			// Defaults here pair with the fallbacks OnFromXml uses for missing elements:
			// CleanupPackageAfter -1 and DownloadTimeout 360 match the "-1" and "360" read
			// defaults, while a missing maxDeferral attribute reads as 0 rather than the 60 set
			// below.
			ExecutionContext = ExecutionContext.SystemAccount;
			// Each new instance starts with its own trigger Guids; OnFromXml replaces them with
			// the stored values when an item is loaded.
			m_applicabilityTriggerGuid = Guid.NewGuid();
			m_detectionTriggerGuid = Guid.NewGuid();
			m_downloadTriggerGuid = Guid.NewGuid();
			FailIfNotApplicable = true;
			RunInteractive = true;
			CleanupPackageAfter = -1;
			StartWindow = StartWindow.Normal;
			UseClientDefaults = true;
			DoNotInstallIfSuperceded = true;
			PackageDestinationOnClient = string.Empty;

			m_sUserDomain = string.Empty;
			m_sUserName = string.Empty;
			UserPassword = string.Empty;

			NotifyBeforeExecutionMessage = string.Empty;

			ActionAfterRun = ActionAfterRun.NoAction;
			LogoffRestartMessage = string.Empty;
			MaximumLogoffRestartDeferral = 60;

			DownloadTimeout = 360; // by default 6 hours

		}
		
		/// <summary>
		/// Shorthand for the install command line type.
		/// </summary>
		public SoftwareDeliveryItem(Guid softwareComponentGuid)
			: this(softwareComponentGuid, CommandLineTypes.Install)
		{
		}

		/// <summary>
		/// Assigns the inherited field instead of the ItemGuid property, so the override's setter
		/// does not run; the default command line and package are then derived once, for the
		/// requested type.
		/// </summary>
		public SoftwareDeliveryItem(Guid softwareComponentGuid, Guid commandLineType)
			: this()
		{
			m_DeliveryItemGuid = softwareComponentGuid;
			CalculateDefaultPackageProgram(commandLineType);
		}
		#endregion

		#region Properties
		public bool ForceInstall
		{
			get;
			set;
		}

		public int DownloadTimeout
		{
			get;
			set;
		}

		public SoftwareComponentResource SoftwareComponent
		{
			get
			{
				// Reloads when nothing is cached or the cached resource belongs to an earlier
				// ItemGuid, so changing ItemGuid is enough to switch the resource.
				if( m_SWResource == null || m_SWResource.Guid != this.ItemGuid )
				{
					Item.TryGetItem( this.ItemGuid, ItemLoadFlags.IgnoreSecurity, out m_SWResource );
				}
				return m_SWResource;
			}
		}

		public SoftwareCommandLine CommandLine
		{
			get
			{
				// Same reload rule as SoftwareComponent, keyed on CommandLineGuid.
				if( m_SWCommand == null || m_SWCommand.Guid != CommandLineGuid )
				{
					Item.TryGetItem( CommandLineGuid, ItemLoadFlags.IgnoreSecurity, out m_SWCommand );
				}
				return m_SWCommand;
			}
		}

        /// <summary>
        /// Resolves the check through the command line's CommandLineType item. When the command
        /// line cannot be loaded, the Custom command line type is used instead; when no type item
        /// loads at all, a warning is logged and None is returned.
        /// </summary>
        public CommandLineType.ClientDetectionCheckOptions ClientDetectionCheck
        {
            get
            {
                CommandLineType commandLineType;
                if (this.CommandLine != null)
                {
                    Item.TryGetItem(this.CommandLine.CommandLineType, ItemLoadFlags.IgnoreSecurity, out commandLineType);
                }
                else
                {
                    // For some reason the Command Line is not found on the server. Assume this is 
                    // a custom command and get the command line info.
                    Item.TryGetItem(SoftwareManagement.Constants.CommandLineTypes.Custom, ItemLoadFlags.IgnoreSecurity, out commandLineType);
                }
                if (commandLineType != null)
                {
                    return commandLineType.ClientDetectionCheck;
                }
                
                // By default, we do not check for anything
                EventLog.ReportWarning(string.Format("Unable to get CommandLineType property for command line {0}, so the ClientDetectionckeck is being set to none.", CommandLineGuid));
                return CommandLineType.ClientDetectionCheckOptions.None;
            }
        }

        /// <summary>
        /// Returns the delivery item's own Guid, not ItemGuid, which names the software component.
        /// </summary>
        public Guid AdvertGuid
		{
			get
			{
				return Guid;
			}
		}

		public Guid PackageGuid
		{
			get;
			set;
		}

		public Guid CommandLineGuid
		{
			get;
			set;
		}

		public bool SupercedeOlderSoftware
		{
			get;
			set;
		}

		public bool DoNotInstallIfSuperceded
		{
			get;
			set;
		}

		/// <summary>
		/// Get whether the client should continue on applicability failure
		/// </summary>
		internal bool ContinueOnApplicabilityFailure
		{
            // True only for the Abort failure option combined with FailIfNotApplicable turned off;
            // every other combination gives false.
            get { return this.m_eFailureOption == SWDTaskBasedPolicy.FailureOptions.Abort && this.FailIfNotApplicable == false; }
		}

		public bool UseClientDefaults
		{
			get;
			set;
		}

		public SWDTaskBasedPolicy.DownloadSpeedOptions MinimumSpeedToStartDownloads
		{
			get;
			set;
		}
		
		public SWDTaskBasedPolicy.ExecuteSpeedOptions MinimumSpeedForServerExecution
		{
			get;
			set;
		}
		
		/// <summary>
		/// local download means both MinimumSpeedToStartDownloads must be None and MinimumSpeedForServerExecution must be Never
		/// 
		/// local download == false means both MinimumSpeedToStartDownloads must Never and MinimumSpeedForServerExecution must be must be something other than Never
		/// </summary>
		public bool LocalDownload
		{
			// Derived from the two speed settings rather than stored. The setter's states read
			// back correctly: true stores None and Never, which the getter sees as a download
			// speed other than Never with server execution Never; false stores Never and Always,
			// which reads as false.
			get
			{
				return MinimumSpeedToStartDownloads != SWDTaskBasedPolicy.DownloadSpeedOptions.Never &&
					MinimumSpeedForServerExecution == SWDTaskBasedPolicy.ExecuteSpeedOptions.Never;
			}
			set
			{
				if (value)
				{
					MinimumSpeedToStartDownloads = SWDTaskBasedPolicy.DownloadSpeedOptions.None;
					MinimumSpeedForServerExecution = SWDTaskBasedPolicy.ExecuteSpeedOptions.Never;
				}
				else
				{
					MinimumSpeedToStartDownloads = SWDTaskBasedPolicy.DownloadSpeedOptions.Never;
					MinimumSpeedForServerExecution = SWDTaskBasedPolicy.ExecuteSpeedOptions.Always;
				}
			}
		}

		public MulticastOption MulticastDownload
		{
			get;
			set;
		}

		public string PackageDestinationOnClient
		{
			get;
			set;
		}

		public bool UseGuidFolders
		{
			get;
			set;
		}

		public int CleanupPackageAfter
		{
			get;
			set;
		}

		public StartWindow StartWindow
		{
			get;
			set;
		}

		public ExecutionContext ExecutionContext
		{
			get;
			set;
		}

		public bool RunOnceForEachLoggedOnUser
		{
			get;
			set;
		}

		public ActionAfterRun ActionAfterRun
		{
			get;
			set;
		}

		public string UserDomain
		{
			get { return m_sUserDomain; }
			// Null or empty becomes string.Empty and anything else is trimmed, so " dom " is
			// stored as "dom" and a blank string ends up empty; OnFromXml and CopySettingsFrom
			// also go through this setter.
			set { m_sUserDomain = string.IsNullOrEmpty(value) ? string.Empty : value.Trim(); }
		}

		public string UserName
		{
			get { return m_sUserName; }
			set { m_sUserName = string.IsNullOrEmpty(value) ? string.Empty : value.Trim(); }
		}

		public string UserPassword
		{
			get;
			set;
		}

		public bool NotifyBeforeExecution
		{
			get;
			set;
		}

		public string NotifyBeforeExecutionMessage
		{
			get;
			set;
		}

		[Obsolete("The property is obsoleted in 8.5 RU4, no one uses it  since 7.0")]
		public bool OverrideNotifyBeforeExecutionMessage
		{
			get;
			set;
		}

		/// <summary>
		/// Number of times the user can "defer" the processing of the delivery...
		/// </summary>
		public int MaximumExecutionDeferral
		{
			get;
			set;
		}

		/// <summary>
		/// Indicates if the task should execute on the client...
		/// </summary>
		public bool RunInteractive
		{
			get;
			set;
		}

		public bool ForceLogoffRestart
		{
			get;
			set;
		}

		public bool LogoffRestartDeferralAllowed
		{
			get;
			set;
		}

		public bool NotifyUserAboutAction
		{
			get;
			set;
		}

		public int PerformActionAfter
		{
			get;
			set;
		}

		public int MaximumLogoffRestartDeferral
		{
			get;
			set;
		}

		public string LogoffRestartMessage
		{
			get;
			set;
		}

		public List<DeliveryItem> Dependencies
		{
			// First access builds the list from the component's depends-on associations; later
			// accesses return the same list until the ItemGuid setter or Regenerate replaces it.
			// CreateServicePackAndUpdateList reads this property, so it can start the build as
			// well.
			get
			{
				if (m_Dependencies == null)
				{
					CreateDependencyList();
				}
				return m_Dependencies;
			}

			// Lets internal callers install a ready-made list and skip the lazy build.
			internal set
			{
				m_Dependencies = value;
			}
		}

		public List<DeliveryItem> ServicePacksAndUpdates
		{
			get
			{
				if (m_ServicePacksAndUpdates == null)
				{
					CreateServicePackAndUpdateList();
				}
				return m_ServicePacksAndUpdates;
			}

			internal set
			{
				m_ServicePacksAndUpdates = value;
			}
		}

		public List<DeliveryItem> SupercededComponents
		{
			get
			{
				// Built by the supercedence resolver on first access, like the other child lists.
				if (m_SupercededComponents == null)
				{
					CreateSupercededComponentList();
				}

				return m_SupercededComponents;
			}

			internal set
			{
				m_SupercededComponents = value;
			}
		}

		public List<DeliveryItem> SupercedingComponents
		{
			get
			{
				if (m_SupercedingComponents == null)
				{
					CreateSupercedingComponentList();
				}

				return m_SupercedingComponents;
			}

			internal set
			{
				m_SupercedingComponents = value;
			}
		}

		public bool FailIfNotFound
		{
			get;
			set;
		}

		public bool FailIfNotApplicable
		{
			get;
			set;
		}

		public Guid ApplicabilityTriggerGuid
		{
			get
			{
				// Guid.Empty here means OnFromXml found no stored trigger; a new identifier is
				// generated once and kept, so OnToXml writes a non-empty value.
				if (m_applicabilityTriggerGuid == Guid.Empty)
				{
					m_applicabilityTriggerGuid = Guid.NewGuid();
				}
				return m_applicabilityTriggerGuid;
			}
		}
		
		public Guid DetectionTriggerGuid
		{
			get
			{
				if (m_detectionTriggerGuid == Guid.Empty)
				{
					m_detectionTriggerGuid = Guid.NewGuid();
				}
				return m_detectionTriggerGuid;
			}
		}
		
		public Guid DownloadTriggerGuid
		{
			get
			{
				if (m_downloadTriggerGuid == Guid.Empty)
				{
					m_downloadTriggerGuid = Guid.NewGuid();
				}
				return m_downloadTriggerGuid;
			}
		}
		#endregion

		/// <summary>
		/// The program and package are set to be the default
		/// values as defined by the software component resource
		/// </summary>
		public virtual void CalculateDefaultPackageProgram(Guid commandLineTypeGuid)
		{
			// An empty type means install, which is how the ItemGuid setter asks for the default
			// command line.
			if (commandLineTypeGuid == Guid.Empty)
			{
				commandLineTypeGuid = CommandLineTypes.Install;
			}
			SoftwareComponentResource resource;

			// Loads with default flags, unlike the cached getters that pass IgnoreSecurity. On
			// failure the error is logged and CommandLineGuid and PackageGuid keep whatever values
			// they already had.
			if (!Item.TryGetItem(this.ItemGuid, out resource))
			{
				EventLog.ReportException(string.Format("Failed to get item {0}, so the default package and command line could not be set", this.ItemGuid), null);
				return;
			}

			SoftwareCommandLine commandLine = resource.FindCommandLine(commandLineTypeGuid);
			// A component with no command line of this type leaves both Guids unchanged and logs
			// nothing.
			if (null == commandLine)
			{
				return;
			}

			this.CommandLineGuid = commandLine.Guid;
			// PackageGuid is assigned only for command lines that need a package; otherwise its
			// previous value is kept, not cleared.
			if (commandLine.RequiresPackage)
			{
				this.PackageGuid = commandLine.PackageGuid;
			}
		}

		#region Dependency Analysis
		private void CreateDependencyList()
		{
			// The seed list holds this item's own component Guid, so a component that lists
			// itself, directly or through a chain, is not added as its own dependency.
			CreateDependencyList(new List<Guid> { this.ItemGuid });
		}

		private void CreateDependencyList(ICollection<Guid> checkList)
		{
			// Replaced before any check, so an empty ItemGuid, a missing resource or a failure
			// still leaves an empty, non-null list and the getter does not rebuild on every
			// access.
			m_Dependencies = new List<DeliveryItem>();
			// Software Dependencies
			try
			{
				if (ItemGuid == Guid.Empty)
				{
					return;
				}
				if (null == this.SoftwareComponent)
				{
					return;
				}

				// Pull out the dependencies for this software component
				Guid dependenceesAssocId = ResourceAssociations.SoftwareComponentDependsonSoftwareComponentGuid;
				// Reads the component's depends-on association; a null entry is taken as missing
				// read permission and the list stays empty.
				IResourceAssociations dependencies = this.SoftwareComponent.Data.ParentResourceAssociations[dependenceesAssocId];
				if (null == dependencies)
				{
					// If permissions do not allow, we lack this...
                    EventLog.ReportWarning(@"The user does not have access to the dependencies for the referenced software resource. Check that the user has permissions to read the ""Software Component Depends on Software Component"" resource association.");
					return;
				}

				foreach (Guid swGuid in dependencies.Resources)
				{
					CreateDependencyListRecursive(swGuid, checkList);
				}
			}
			catch (Exception ex)
			{
				EventLog.ReportException("Failed to create dependency list for: " + this, ex);
			}
		}

		/// <summary>
		/// Depth-first walk over depends-on associations with one shared checklist, so each
		/// component is visited at most once per walk and cycles end.
		/// </summary>
		private void CreateDependencyListRecursive(Guid softwareComponentResourceGuid, ICollection<Guid> checklist)
		{
			try
			{
				if (softwareComponentResourceGuid == Guid.Empty || checklist.Contains(softwareComponentResourceGuid))
				{
					return;
				}

				SoftwareComponentResource softwareItem;

				if (!Item.TryGetItem(softwareComponentResourceGuid, out softwareItem))
				{
					return;
				}

				// Marked visited before recursing, so a cycle such as A to B to A stops when A's
				// Guid comes up again.
				checklist.Add(softwareItem.Guid);
				
				// Create a new software delivery item and add it to the dependency list
				SoftwareDeliveryItem childItem = new SoftwareDeliveryItem(softwareItem.Guid)
				{
					Include = false
				};
				// Each dependency takes its settings from m_defaults rather than from this item,
				// and is created with Include set to false.
				childItem.CopySettingsFrom(m_defaults);
				// The empty list must be set before the patch list is built:
				// CreateServicePackAndUpdateList iterates Dependencies, and with the field still
				// null the getter would start a separate dependency walk for the child. The
				// child's own dependencies are instead flattened into this item's list by the
				// recursion below.
				childItem.m_Dependencies = new List<DeliveryItem>();
				// The child gets a copy of the checklist, so Guids it marks while collecting
				// patches do not hide components from the rest of the dependency walk.
				childItem.CreateServicePackAndUpdateList(new List<Guid>(checklist));
				childItem.CreateSupercededComponentList();
				childItem.CreateSupercedingComponentList();

				// Inserting at the front reverses discovery order. Trace: A depends on B and D,
				// and B depends on C; B gives [B], C gives [C, B], then D gives [D, C, B].
				m_Dependencies.Insert(0, childItem);
				
				// Now, go through the children and try to recurse again...
				foreach (Guid swdGuid in softwareItem.Data.ParentResourceAssociations[ResourceAssociations.SoftwareComponentDependsonSoftwareComponentGuid].Resources)
				{
					// Any exception in this branch is logged by the catch below and stops only
					// this component's subtree; siblings continue in the caller's loop.
					CreateDependencyListRecursive(swdGuid, checklist);
				}
			}
			catch (Exception ex)
			{
				EventLog.ReportException(string.Format("Failed to create dependency list for resource {0}", softwareComponentResourceGuid), ex);
			}
		}

		/// <summary>
		/// Replaces the dependency list with items read from a DependencySoftware root whose
		/// children are SoftwareDeliveryItem or TaskDeliveryItem elements; nested Dependencies
		/// elements are flattened into the same list, each parent ahead of its children.
		/// </summary>
		public void CreateDependencyListFromXml(string xml)
		{
			// Going through the property builds the association-based list first when none exists,
			// and Clear then empties it, so the result holds only items from the XML.
			Dependencies.Clear();
			XmlDocument doc = new XmlDocument();
			// With no resolver the document cannot pull in external DTDs or entities.
			doc.XmlResolver = null;
			doc.LoadXml(xml);
			XmlNodeList deliveryItemsNodes = doc.SelectNodes("DependencySoftware/*");
			if (deliveryItemsNodes == null)
			{
				return;
			}
			foreach (XmlNode currentNode in deliveryItemsNodes)
			{
				try
				{
					DeliveryItem item;
					switch (currentNode.Name)
					{
						case "TaskDeliveryItem":
							item = new TaskDeliveryItem();
							break;
						case "SoftwareDeliveryItem":
							item = new SoftwareDeliveryItem();
							break;
						default:
							throw new BrireRenException("Unrecognized delivery item type!");
					}
					item.LoadFromXml(currentNode);
					// An entry without an ItemGuid is skipped together with its nested
					// dependencies, because continue comes before the recursive call.
					if (item.ItemGuid == Guid.Empty)
					{
						continue;
					}
					Dependencies.Add(item);
					CreateDependencyListFromXmlRecursive(currentNode);
				}
				catch (Exception ex)
				{
					EventLog.ReportException("Failed to load deliveryItem from xml", ex);
					// Any failure, including an unknown element name, ends the whole load; items
					// added before it stay in the list.
					return;
				}
			}
		}

		/// <summary>
		/// Reads the Dependencies child element of one item, appends its entries to the flat list
		/// and descends into each of them.
		/// </summary>
		private void CreateDependencyListFromXmlRecursive(XmlNode parentNode)
		{
			XmlNodeList childDependencies = parentNode.SelectNodes("Dependencies/*");
			if (childDependencies == null)
			{
				return;
			}
			foreach (XmlNode dependency in childDependencies)
			{
				try
				{
					DeliveryItem item;
					switch (dependency.Name)
					{
						case "TaskDeliveryItem":
							item = new TaskDeliveryItem();
							break;
						case "SoftwareDeliveryItem":
							item = new SoftwareDeliveryItem();
							break;
						default:
							throw new BrireRenException("Unrecognized delivery item type!");
					}
					item.LoadFromXml(dependency);
					// Unlike the top level, an entry with an empty ItemGuid is dropped here but
					// its own nested dependencies are still read.
					if (item.ItemGuid != Guid.Empty)
					{
						Dependencies.Add(item);
					}
					CreateDependencyListFromXmlRecursive(dependency);
				}
				catch (Exception ex)
				{
					EventLog.ReportException("Failed to load deliveryItem from xml", ex);
					// A failure ends only this nesting level; the caller's loop goes on with its
					// next sibling.
					return;
				}
			}
		}
		#endregion

		#region serviceUpdateList
		/// <summary>
		/// Starts a fresh checklist seeded with this item's Guid, so a patch association pointing
		/// back at the component itself is ignored.
		/// </summary>
		private void CreateServicePackAndUpdateList()
		{
			CreateServicePackAndUpdateList(new List<Guid> { this.ItemGuid });
		}

		private void CreateServicePackAndUpdateList(ICollection<Guid> checklist)
		{
			// Replaced up front so a failure still leaves a non-null list and the getter does not
			// retry.
			m_ServicePacksAndUpdates = new List<DeliveryItem>();
			try
			{
				// This item's patches come first, then those of each dependency. With the shared
				// checklist, a patch that applies to several of them is added once, under the
				// first item that lists it.
				AddServicePacksAndUpdatesForItem(this, checklist);
				foreach (DeliveryItem childItem in Dependencies)
				{
					// Task items among the dependencies become null through the cast and are
					// skipped by the null check in AddServicePacksAndUpdatesForItem.
					AddServicePacksAndUpdatesForItem(childItem as SoftwareDeliveryItem, checklist);
				}
			}
			catch (Exception ex)
			{
				EventLog.ReportException("Failed to create Service Pack And Update list", ex);
			}
		}

		/// <summary>
		/// Adds to this item's list the updates and service packs that apply to the given item's
		/// component.
		/// </summary>
		private void AddServicePacksAndUpdatesForItem(SoftwareDeliveryItem item, ICollection<Guid> checklist)
		{
			if (null == item)
			{
				return;
			}

			// Only software release resources carry update and service pack associations; any
			// other component type adds nothing.
			SoftwareReleaseResource release = item.SoftwareComponent as SoftwareReleaseResource;
			if (null == release)
			{
				return;
			}

			// this will add both the updates and service packs...
			Action<SoftwareManagementCollection, Guid> addPatches = (collction, guidAssociationType) =>
			{
			    // Inside the lambda, this is the item building the list, so patches found for a
			    // dependency land in the top item's list. A candidate is skipped when empty,
			    // already collected, or when IsRecursive finds it linking back to the top item
			    // through another association type.
			    foreach (var serviceUpdateGuid in ((IEnumerable<Guid>)collction).Where(guid => guid != Guid.Empty && !checklist.Contains(guid) && !this.IsRecursive(guid, guidAssociationType)))
			    {
			        checklist.Add(serviceUpdateGuid);

			        // Create the sub elements for the list of service packs and updates for this given deliverItem
			        var deliveryItem = new SoftwareDeliveryItem(serviceUpdateGuid) {Include = false};
			        deliveryItem.CopySettingsFrom(this.m_defaults);
			        // Each patch item builds its own nested patch list with the same shared
			        // checklist, so Guids it claims are excluded from the rest of this pass; its
			        // Dependencies getter also runs here.
			        deliveryItem.CreateServicePackAndUpdateList(checklist);
			        this.m_ServicePacksAndUpdates.Add(deliveryItem);
			    }
			};

			// Updates are collected before service packs, so for each item the list holds its
			// updates and then its service packs, with dependencies' patches following this
			// item's.
			addPatches(release.ApplicableSoftwareUpdates, ResourceAssociations.SoftwareUpdateAppliesToSoftwareReleaseGuid);
			addPatches(release.ApplicableServicePacks, ResourceAssociations.ServicePackAppliesToSoftwareReleaseGuid);
		}
		#endregion

		#region Supercededence Analysis
		internal void CreateSupercededComponentList()
		{
			try
			{
				// The resolver receives this item and a mode; errors are logged instead of thrown,
				// so Regenerate and the lazy getters carry on.
				SupercedenceResolver resolver = new SupercedenceResolver(this, SupercedenceResolver.WorkingMode.Superceded);
				resolver.CreateSupercededComponentsList();
			}
			catch (Exception ex)
			{
				EventLog.ReportException("Failed to create Superceded Component list", ex);
			}
		}

		internal void CreateSupercedingComponentList()
		{
			try
			{
				// Same entry method as the superceded list, with the mode switched to Superceding.
				SupercedenceResolver resolver = new SupercedenceResolver(this, SupercedenceResolver.WorkingMode.Superceding);
				resolver.CreateSupercededComponentsList();
			}
			catch (Exception ex)
			{
				EventLog.ReportException("Failed to create Superceded Component list", ex);
			}
		}
		#endregion

		/// <summary>
		///  Writes the list of delivery items to the passed xml file. This will write
		///  out each item and all of its children. This is useful for dependencies and
		///  services packs and updates since they can each have several children...
		/// </summary>
		private static void WriteDeliveryItems(XmlTextWriter xmlBuilder, List<DeliveryItem> deliveryItems)
		{
			foreach (DeliveryItem deliveryItem in deliveryItems)
			{
				try
				{
					// The element names match the names the readers switch on, so written items
					// are read back as the same type.
					if (deliveryItem is SoftwareDeliveryItem)
					{
						xmlBuilder.WriteStartElement("SoftwareDeliveryItem");
					}
					else if (deliveryItem is TaskDeliveryItem)
					{
						xmlBuilder.WriteStartElement("TaskDeliveryItem");
					}
					else
					{
						throw new BrireRenException("Unrecognized delivery item type");
					}

					// The guid attribute carries the delivery item Guid, which
					// ReadDeliveryItemsColl passes to Item.CreateInstance when reading.
					xmlBuilder.WriteAttributeString("guid", deliveryItem.Guid.ToString());
					deliveryItem.SaveToXml(xmlBuilder);
					xmlBuilder.WriteEndElement();
				}
				catch (Exception ex)
				{
					EventLog.ReportException(string.Format("Failed to write delivery item {0}", deliveryItem.Guid), ex);
					// After a logged failure the loop moves on to the next item, unless the writer
					// has entered the Error state, in which case the remaining items are
					// abandoned.
					if (xmlBuilder.WriteState == WriteState.Error)
					{
						return;
					}
				}
			}
		}

		/// <summary>
		/// Regenerate regenerates the child delivery objects or, the dependencies and service packs and updates
		/// </summary>
		public void Regenerate()
		{
			// Dependencies are rebuilt first because the patch list iterates Dependencies and
			// includes patches for each of them.
			this.CreateDependencyList();
			this.CreateServicePackAndUpdateList();
			this.CreateSupercededComponentList();
			this.CreateSupercedingComponentList();
		}

		/// <summary>
		/// Determines if a given parent item is self-referencial
		/// 
		/// This was added due to the fact that these parent-child reltionships
		/// are not resource associations and, therefore, can self-reference leading
		/// to a never ending list...
		/// </summary>
		private bool IsRecursive(Guid softwareComponentResourceGuid, Guid associationTypeGuid)
		{
			// Loads the candidate, scans its parent associations other than those of the given
			// type, and returns true on the first one whose resources include this item's
			// ItemGuid. A candidate that cannot be loaded counts as not recursive.
			bool found = false;

			SoftwareComponentResource softwareItem;

			if (!Item.TryGetItem(softwareComponentResourceGuid, out softwareItem))
			{
				return false;
			}

			foreach (IResourceAssociations currentAssociation in softwareItem.Data.ParentResourceAssociations)
			{
				// if it's not there, skip it
				if (null == currentAssociation || currentAssociation.ResourceAssociationType.Guid == associationTypeGuid)
				{
					continue;
				}

				// found is overwritten for each association, so the break right after it is what
				// keeps a true result.
				found = ((IEnumerable<Guid>)currentAssociation.Resources).Any(o => o == this.ItemGuid);

				if (found)
				{
					break;
				}
			}
			return found;
		}

		#region Readers and Writers

		/// <summary>
		/// Creates each item with Item.CreateInstance under the Guid from its guid attribute and
		/// loads it with the given SRM flag and defaults. A missing attribute makes new Guid throw,
		/// as does a child that is not an element, through the foreach cast; either way the items
		/// added so far remain.
		/// </summary>
		internal static void ReadDeliveryItemsColl(XmlNodeList componentNodes, List<DeliveryItem> deliveryItems, bool respectSrmState, DeliveryItem defaults)
		{
			foreach (XmlElement item in componentNodes)
			{
				Guid itemGuid = new Guid(item.GetAttribute("guid"));

				DeliveryItem deliveryItem;
				switch (item.Name)
				{
					case "SoftwareDeliveryItem":
						deliveryItem = Item.CreateInstance<SoftwareDeliveryItem>(itemGuid);
						break;
					case "TaskDeliveryItem":
						deliveryItem = Item.CreateInstance<TaskDeliveryItem>(itemGuid);
						break;
					default:
						throw new BrireRenException("Unrecognized delivery item type: " + item.Name);
				}
				deliveryItem.LoadFromXml(item, respectSrmState, defaults);
				deliveryItems.Add(deliveryItem);
			}
		}
		
		public void UpdateItemGuid(Guid itemGuid)
		{
			// Writes through base.ItemGuid, so the override's setter is skipped: command line,
			// package and child lists stay as they are.
			base.ItemGuid = itemGuid;
		}

		/// <summary>
		/// Reads the child items stored under nodeName; when an SRM list is supplied, that list
		/// decides membership and order. Trace: SRM list [A, B] and XML items [B, C] give [A from
		/// SRM, B from XML], and C is dropped. Without an SRM list the XML items are returned as
		/// read, or an empty list when the node is absent.
		/// </summary>
		protected static List<DeliveryItem> ReadDependencesList(XmlElement element, string nodeName, List<DeliveryItem> itemsFromSrmState, DeliveryItem defaults)
		{
			var items = new List<DeliveryItem>();

			var dependenciesNode = (XmlElement)element.SelectSingleNode(nodeName);
			if (dependenciesNode != null)
			{
				try
				{
					// Reading stops at the first bad child, but items read before it stay in
					// items.
					ReadDeliveryItemsColl(dependenciesNode.ChildNodes, items, false, defaults);
				}
				catch (Exception ex)
				{
					EventLog.ReportException("Failed to read delivery items", ex);
				}
			}

			// give priority to item objects from SRMState, because they have title/description overridden where applicable
			if (itemsFromSrmState != null)
			{
				var resultedItems = new List<DeliveryItem>();

				foreach (var itemFromSrm in itemsFromSrmState)
				{
					var itemFromSrmCaptured = itemFromSrm;
					// Matching is by ItemGuid, the software component, not by delivery item Guid.
					var itemFromXml = items.FirstOrDefault(item => item.ItemGuid == itemFromSrmCaptured.ItemGuid);

					// if the SRM state contains software and the store does not, it means that the object was recently linked with the parent, and thus the store needs updating
					resultedItems.Add(itemFromXml ?? itemFromSrm);
				}
				
				return resultedItems;
			}
			else
			{
				return items;
			}
		}

		protected static void WriteDependencesList(XmlTextWriter xmlBuilder, string nodeName, List<DeliveryItem> items)
		{
			// The wrapper element is written even for an empty list; the callers check Count
			// first.
			xmlBuilder.WriteStartElement(nodeName);
			WriteDeliveryItems(xmlBuilder, items);
			xmlBuilder.WriteEndElement();
		}

		#endregion

		/// <summary>
		/// Walks the reference and analyzed trees side by side: deletes analyzed items whose
		/// delivery item Guid has no counterpart in the reference list, recurses into matched
		/// software items, and removes task prerequisites the reference no longer has.
		/// </summary>
		public static void DeleteMismatchedDeliveryItems(List<DeliveryItem> referenceItems,
		                                                 List<DeliveryItem> itemsToAnalyze, bool ignoreParentReferences)
		{
			// && binds tighter than ||, so this returns for a null list or when both lists are
			// empty; an empty reference list with a non-empty analyzed list deletes every analyzed
			// item.
			if (referenceItems == null || itemsToAnalyze == null || referenceItems.Count == 0 && itemsToAnalyze.Count == 0)
			{
				return;
			}

			foreach (var itemToDelete in itemsToAnalyze.Where(
				analyzedItem => referenceItems.All(referenceItem => referenceItem.Guid != analyzedItem.Guid)))
			{
				DeliveryItem.DeleteDeliveryItem(itemToDelete.Guid, ignoreParentReferences);
				// For a task, its prerequisite task is deleted as well and the in-memory reference
				// is cleared.
				var task = itemToDelete as TaskDeliveryItem;
				if (task != null)
				{
					task.DeletePrerequisiteTask();
					task.Prerequisite = null;
				}
			}

			foreach (var swDeliveryItem in referenceItems.OfType<SoftwareDeliveryItem>())
			{
				var pairSw = itemsToAnalyze.FirstOrDefault(item => item.Guid == swDeliveryItem.Guid) as SoftwareDeliveryItem;
				if (pairSw != null)
				{
					// Reading the four list properties on either item builds any list still null
					// from current associations before the comparison.
					DeleteMismatchedDeliveryItems(swDeliveryItem.Dependencies, pairSw.Dependencies, ignoreParentReferences);
					DeleteMismatchedDeliveryItems(swDeliveryItem.ServicePacksAndUpdates, pairSw.ServicePacksAndUpdates, ignoreParentReferences);
					DeleteMismatchedDeliveryItems(swDeliveryItem.SupercededComponents, pairSw.SupercededComponents, ignoreParentReferences);
					DeleteMismatchedDeliveryItems(swDeliveryItem.SupercedingComponents, pairSw.SupercedingComponents, ignoreParentReferences);
				}
			}

			foreach (var taskDeliveryItem in referenceItems.OfType<TaskDeliveryItem>())
			{
				var taskItemToProcess = itemsToAnalyze.FirstOrDefault(item => item.Guid == taskDeliveryItem.Guid) as TaskDeliveryItem;
				// Only a prerequisite present on the analyzed task but absent from the reference
				// is removed; when both sides have one, nothing is deleted here.
				if (taskItemToProcess != null && taskItemToProcess.Prerequisite != null && taskDeliveryItem.Prerequisite == null)
				{
					taskItemToProcess.DeletePrerequisiteTask();
				}
			}
		}

		public void RefreshCommandLine()
		{
			// Unlike the CommandLine getter, this reload passes no IgnoreSecurity flag.
			m_SWCommand = null;
			Item.TryGetItem(CommandLineGuid, out m_SWCommand);
		}

		public void BuildDeliveryXml(XmlTextWriter xmlBuilder)
		{
			// Defaults to database form, which selects StrongAgentEncrypt for the password, with
			// no parent policy.
			this.BuildDeliveryXml(xmlBuilder, true, null);
		}

		/// <summary>
		/// Without a parent the item's own message is used. With one, the parent's
		/// DisplayDescription wins, then its Description, else an empty string, so the item's own
		/// message is never used once a parent is given.
		/// </summary>
		private string GetNotifyBeforeExecutionMessage(SWDTaskBasedPolicy parent)
		{
			if (parent == null)
			{
				return NotifyBeforeExecutionMessage;
			}

			if (!string.IsNullOrEmpty(parent.DisplayDescription))
			{
				return parent.DisplayDescription;
			}

			if (!string.IsNullOrEmpty(parent.Description))
			{
				return parent.Description;
			}

			return string.Empty;
		}

		/// <summary>
		/// Writes the client-facing settings as sibling elements into whatever element the caller
		/// has open; it opens elements of its own only for destination and actionAfterRun.
		/// </summary>
		public void BuildDeliveryXml(XmlTextWriter xmlBuilder, bool toDatabase, SWDTaskBasedPolicy parent = null)
		{
			if (xmlBuilder == null)
			{
				EventLog.ReportException("Failed to build delivery xml: The XmlTextWriter that was passed in was null", null);
				return;
			}

			xmlBuilder.WriteElementString("useClientDefaults", UseClientDefaults.ToString());
			// Speed and multicast settings are written only when client defaults are off;
			// OnFromXml reads them only in that case too.
			if (!UseClientDefaults)
			{
				xmlBuilder.WriteElementString("minDownloadSpeed", ((int)MinimumSpeedToStartDownloads).ToString());
				xmlBuilder.WriteElementString("minExecutionSpeed", ((int)MinimumSpeedForServerExecution).ToString());
				xmlBuilder.WriteElementString("multicast", MulticastDownload.ToString());
			}

			// An empty destination writes no element, so the guidFolders flag is not stored then.
			if (!string.IsNullOrEmpty(PackageDestinationOnClient))
			{
				xmlBuilder.WriteStartElement("destination");
				xmlBuilder.WriteAttributeString("guidFolders", UseGuidFolders.ToString().ToLower());
				xmlBuilder.WriteString(PackageDestinationOnClient);
				xmlBuilder.WriteEndElement();
			}

			xmlBuilder.WriteElementString("deleteAfter", CleanupPackageAfter.ToString());
			xmlBuilder.WriteElementString("notifyBeforeExecution", NotifyBeforeExecution.ToString());
			var message = GetNotifyBeforeExecutionMessage(parent);
			// An empty message writes no notifyMessage element.
			if (!string.IsNullOrEmpty(message))
			{
				xmlBuilder.WriteElementString("notifyMessage", message);
			}
			xmlBuilder.WriteElementString("maxExecutionDeferral", MaximumExecutionDeferral.ToString());
			xmlBuilder.WriteElementString("executionContext", ExecutionContext.ToString());
			// Account details are written only for SpecifiedAccount; other contexts store no user
			// data here.
			if (ExecutionContext == ExecutionContext.SpecifiedAccount)
			{
				xmlBuilder.WriteElementString("userdomain", UserDomain);
				xmlBuilder.WriteElementString("username", UserName);
				// Database output, or any output while FIPS mode is on, uses StrongAgentEncrypt,
				// the form OnFromXml decrypts with StrongAgentDecrypt.
				if (toDatabase || Brareza.NS.Configuration.Core.FIPSModeEnabled)
				{
					xmlBuilder.WriteElementString("userpassword", Helpers.StrongAgentEncrypt(UserPassword));
				}
				else
				{
					// Save it for the client in an insecure way because the client does not support other data types.
					xmlBuilder.WriteElementString("userpassword", Helpers.StrongAgentEncrypt_NonFIPS(UserPassword));
				}
			}
			xmlBuilder.WriteElementString("startWindow", StartWindow.ToString());			
            
			xmlBuilder.WriteElementString("runInteractive", RunInteractive.ToString());
			xmlBuilder.WriteElementString("runForEachUser", RunOnceForEachLoggedOnUser.ToString());
			xmlBuilder.WriteStartElement("actionAfterRun");
			xmlBuilder.WriteAttributeString("action", ActionAfterRun.ToString());
			// With NoAction only the action attribute is written, and OnFromXml falls back to zero
			// or false for the others.
			if (ActionAfterRun != ActionAfterRun.NoAction)
			{
				xmlBuilder.WriteAttributeString("notifyUser", NotifyUserAboutAction.ToString());
				xmlBuilder.WriteAttributeString("performAfter", PerformActionAfter.ToString());
				xmlBuilder.WriteAttributeString("force", ForceLogoffRestart.ToString());
				xmlBuilder.WriteAttributeString("deferralAllowed", LogoffRestartDeferralAllowed.ToString());
				xmlBuilder.WriteAttributeString("maxDeferral", MaximumLogoffRestartDeferral.ToString());
				xmlBuilder.WriteAttributeString("message", LogoffRestartMessage);
			}
			xmlBuilder.WriteEndElement();
			xmlBuilder.WriteElementString("terminateAfter", TerminateTaskAfter.ToString());
			xmlBuilder.WriteElementString("downloadTimeout", DownloadTimeout.ToString());
            xmlBuilder.WriteElementString("runRestriction", RunRestriction.ToString());
		}

		#region Overridden Base Class Properties
		public override Guid ItemGuid
		{
			get
			{
				return base.ItemGuid;
			}

			set
			{
				// Don't do anything if there's nothing to do...
				if (base.ItemGuid != Guid.Empty && base.ItemGuid == value)
				{
					return;
				}
				base.ItemGuid = value;
				// Guid.Empty selects the install command line type.
				this.CalculateDefaultPackageProgram(Guid.Empty);

				// Clearing the lists makes the lazy getters rebuild them for the new component on
				// next access.
				m_Dependencies = null;
				m_ServicePacksAndUpdates = null;
				m_SupercededComponents = null;
				m_SupercedingComponents = null;
			}
		}

		public override bool IsCacheable
		{
			get
			{
				return true;
			}
		}

		#endregion

		#region Overridden Base Class Methods
		
		/// <summary>
		/// Adds package, command line and account fields and the four child lists to the base hash
		/// content; it writes fewer settings than OnToXml, with no trigger Guids and no
		/// BuildDeliveryXml output.
		/// </summary>
		public override void BuildHashXml(XmlTextWriter xmlBuilder)
		{
			try
			{
				base.BuildHashXml(xmlBuilder);

				xmlBuilder.WriteElementString("pkgguid", PackageGuid.ToString());
				xmlBuilder.WriteElementString("cmdguid", CommandLineGuid.ToString());
				xmlBuilder.WriteElementString("userdomain", UserDomain);
				xmlBuilder.WriteElementString("username", UserName);
				xmlBuilder.WriteElementString("userpassword", UserPassword);

				// Count is read through the property, which builds a list still null, so the field
				// passed next is populated.
				if (Dependencies.Count > 0)
				{
					WriteDependencesList(xmlBuilder, "Dependencies", m_Dependencies);
				}

				if (ServicePacksAndUpdates.Count > 0)
				{
					WriteDependencesList(xmlBuilder, "ServicePacksAndUpdates", m_ServicePacksAndUpdates);
				}

				if (SupercededComponents.Count > 0)
				{
					WriteDependencesList(xmlBuilder, "SupercededComponents", m_SupercededComponents);
				}

				if (SupercedingComponents.Count > 0)
				{
					WriteDependencesList(xmlBuilder, "SupercedingComponents", m_SupercedingComponents);
				}
			}
			catch (Exception ex)
			{
				// Any failure is logged and whatever XML was already written stays as it is.
				EventLog.ReportException(String.Format("Failed to write software delivery item {0}", this.ItemGuid), ex);
			}
		}

		protected override void OnCreate()
		{
			base.OnCreate();
			// Each newly created item registers the event capture item as a related child
			// reference.
			References.Add(SoftwareManagement.Constants.Guids.SwdEventCaptureItemGuid,
						   ClientConfigMessagingHandlerPolicy.DelegateMessagesToItemHintString,
						   ItemReferenceType.RelatedChild);
		}

		protected override void OnDelete()
		{
			// Child items are deleted before the base deletion; reading the properties builds any
			// list still null, so children computed from current associations are passed along.
			DeleteDeliveryItems(Dependencies, true);
			DeleteDeliveryItems(ServicePacksAndUpdates, true);
			DeleteDeliveryItems(SupercededComponents, true);
			DeleteDeliveryItems(SupercedingComponents, true);

			base.OnDelete();
		}

		public override void OnMessageToDisabledItem(string message)
		{
			// Messages are handled the same way whether or not the item is disabled.
			OnMessage(message);
		}

		protected override void OnToXml(XmlTextWriter xmlBuilder)
		{
            // A SystemAccount execution context always forces RunRestriction to None before writing.
            // OnFromXml applies the same rule after reading, so the two stay consistent.
            if (this.ExecutionContext == ExecutionContext.SystemAccount)
            {
                this.RunRestriction = RunRestriction.None;
            }
			try
			{
				base.OnToXml(xmlBuilder);

				// These element names are the ones OnFromXml reads, so renaming one side loses
				// that setting on reload.
				xmlBuilder.WriteElementString("pkgguid", PackageGuid.ToString());
				xmlBuilder.WriteElementString("cmdguid", CommandLineGuid.ToString());
				xmlBuilder.WriteElementString("force", ForceInstall.ToString());
				xmlBuilder.WriteElementString("supercede", SupercedeOlderSoftware.ToString());
				xmlBuilder.WriteElementString("failnotfound", FailIfNotFound.ToString());
				xmlBuilder.WriteElementString("failnotapplicable", FailIfNotApplicable.ToString());
				// Triggers are read through their getters, so an empty stored value is replaced by
				// a new Guid before writing.
				xmlBuilder.WriteElementString("applicabilityTrigger", ApplicabilityTriggerGuid.ToString());
				xmlBuilder.WriteElementString("detectionTrigger", DetectionTriggerGuid.ToString());
				xmlBuilder.WriteElementString("downloadTrigger", DownloadTriggerGuid.ToString());
				xmlBuilder.WriteElementString("executionTrigger", ExecutionTriggerGuid.ToString());
				xmlBuilder.WriteElementString("checkifsuperceded", DoNotInstallIfSuperceded.ToString());

				xmlBuilder.WriteElementString("downloadTimeout", DownloadTimeout.ToString());

				// The client-facing settings follow in the same element, with the password in
				// database form.
				this.BuildDeliveryXml(xmlBuilder);

				// As in BuildHashXml, each list is written only when non-empty, after the property
				// access has built it.
				if (Dependencies.Count > 0)
				{
					WriteDependencesList(xmlBuilder, "Dependencies", m_Dependencies);
				}

				if (ServicePacksAndUpdates.Count > 0)
				{
					WriteDependencesList(xmlBuilder, "ServicePacksAndUpdates", m_ServicePacksAndUpdates);
				}

				if (SupercededComponents.Count > 0)
				{
					WriteDependencesList(xmlBuilder, "SupercededComponents", m_SupercededComponents);
				}

				if (SupercedingComponents.Count > 0)
				{
					WriteDependencesList(xmlBuilder, "SupercedingComponents", m_SupercedingComponents);
				}
			}
			catch(Exception ex)
			{
				EventLog.ReportException(String.Format("Failed to write software delivery item {0}", this.m_DeliveryItemGuid), ex);
			}
		}

		protected override void OnFromXml(XmlNode node)
		{
			try
			{
				// The base reads its own fields first; the values below then set this type's
				// settings, each with a fallback for a missing element.
				base.OnFromXml(node);

				XmlElement element = node as XmlElement;

				if (element != null)
				{
					// Missing Guids fall back to Guid.Empty; malformed text makes new Guid throw,
					// and the catch at the end logs it and leaves later settings unread.
					this.PackageGuid = new Guid(XmlUtils.GetXmlNodeText(element, "pkgguid", Guid.Empty.ToString()));
					this.CommandLineGuid = new Guid(XmlUtils.GetXmlNodeText(element, "cmdguid", Guid.Empty.ToString()));
					this.ForceInstall = StringUtils.IsTrueText(XmlUtils.GetXmlNodeText(element, "force", "false"));
					this.SupercedeOlderSoftware = StringUtils.IsTrueText(XmlUtils.GetXmlNodeText(element, "supercede", "false"));
					// A missing checkifsuperceded element reads as false, although new items
					// default DoNotInstallIfSuperceded to true.
					this.DoNotInstallIfSuperceded = StringUtils.IsTrueText(XmlUtils.GetXmlNodeText(element, "checkifsuperceded", "false"));
					this.FailIfNotFound = StringUtils.IsTrueText(XmlUtils.GetXmlNodeText(element, "failnotfound"));
					this.FailIfNotApplicable = StringUtils.IsTrueText(XmlUtils.GetXmlNodeText(element, "failnotapplicable"));
					// Assigned to the fields directly, so an absent trigger stays Guid.Empty until
					// its getter generates a new one.
					m_applicabilityTriggerGuid = new Guid(XmlUtils.GetXmlNodeText(element, "applicabilityTrigger", Guid.Empty.ToString()));
					m_detectionTriggerGuid = new Guid(XmlUtils.GetXmlNodeText(element, "detectionTrigger", Guid.Empty.ToString()));
					m_downloadTriggerGuid = new Guid(XmlUtils.GetXmlNodeText(element, "downloadTrigger", Guid.Empty.ToString()));
					m_executionTriggerGuid = new Guid(XmlUtils.GetXmlNodeText(element, "executionTrigger", Guid.Empty.ToString()));
					UseClientDefaults = StringUtils.IsTrueText(XmlUtils.GetXmlNodeText(element, "useClientDefaults", "true"));

					// With client defaults on, the speed and multicast properties keep their
					// current values, matching BuildDeliveryXml, which skips them then.
					if (!this.UseClientDefaults)
					{
						this.MinimumSpeedToStartDownloads = Helpers.ParseEnum(
							XmlUtils.GetXmlNodeText(element, "minDownloadSpeed",
													SWDTaskBasedPolicy.DownloadSpeedOptions.None.ToString()),
							true, SWDTaskBasedPolicy.DownloadSpeedOptions.None);
						this.MinimumSpeedForServerExecution = Helpers.ParseEnum(
							XmlUtils.GetXmlNodeText(element, "minExecutionSpeed",
													SWDTaskBasedPolicy.ExecuteSpeedOptions.Never.ToString()),
							true, SWDTaskBasedPolicy.ExecuteSpeedOptions.Never);
						this.MulticastDownload = Helpers.ParseEnum(
							XmlUtils.GetXmlNodeText(element, "multicast", MulticastOption.Disable.ToString()),
							true, MulticastOption.Disable);
					}

					var destinationNode = element.SelectSingleNode("destination") as XmlElement;
					if (destinationNode != null)
					{
						// The text comes from the destination element; the guidFolders attribute
						// goes through bool.Parse, so text other than true or false throws and
						// aborts the rest of the load.
						this.PackageDestinationOnClient =
							XmlUtils.GetXmlNodeText(element, "destination");
						UseGuidFolders = destinationNode.HasAttribute("guidFolders") &&
						                 bool.Parse(destinationNode.GetAttribute("guidFolders"));
					}

					this.CleanupPackageAfter = Helpers.ParseInt(
						XmlUtils.GetXmlNodeText(element, "deleteAfter", "-1"), -1);

					NotifyBeforeExecution = StringUtils.IsTrueText(XmlUtils.GetXmlNodeText(element, "notifyBeforeExecution"));
					NotifyBeforeExecutionMessage = XmlUtils.GetXmlNodeText(element, "notifyMessage");
					MaximumExecutionDeferral = Helpers.ParseInt(XmlUtils.GetXmlNodeText(element, "maxExecutionDeferral", "0"), 0);

					this.ExecutionContext = Helpers.ParseEnum(
						XmlUtils.GetXmlNodeText(element, "executionContext",
							                    ExecutionContext.SystemAccount.ToString()),
						true, ExecutionContext.SystemAccount);
						
					UserDomain = XmlUtils.GetXmlNodeText(element, "userdomain");
					UserName = XmlUtils.GetXmlNodeText(element, "username");
					// Decrypts with StrongAgentDecrypt, matching the database form written by
					// BuildDeliveryXml.
					UserPassword = Helpers.StrongAgentDecrypt(XmlUtils.GetXmlNodeText(element, "userpassword"));

                    if (ExecutionContext == ExecutionContext.SystemAccount)
                    {
                        this.RunRestriction = RunRestriction.None;
                    }

					this.StartWindow = Helpers.ParseEnum(
						XmlUtils.GetXmlNodeText(element, "startWindow",
							                    StartWindow.Normal.ToString()),
						true, StartWindow.Normal);

					RunInteractive = StringUtils.IsTrueText(XmlUtils.GetXmlNodeText(element, "runInteractive", "true"));
					RunOnceForEachLoggedOnUser = StringUtils.IsTrueText(XmlUtils.GetXmlNodeText(element, "runForEachUser", "false"));
					ActionAfterRun = Helpers.ParseEnum(
						XmlUtils.GetXmlNodeText(element, "actionAfterRun/@action",
											    ActionAfterRun.NoAction.ToString()),
						true, ActionAfterRun.NoAction);
					ForceLogoffRestart = StringUtils.IsTrueText(XmlUtils.GetXmlNodeText(element, "actionAfterRun/@force", "false"));
					MaximumLogoffRestartDeferral = Helpers.ParseInt(XmlUtils.GetXmlNodeText(element, "actionAfterRun/@maxDeferral", "0"), 0);
					// A non-zero maxDeferral turns deferral on whatever the stored flag says:
					// maxDeferral 30 with deferralAllowed false gives LogoffRestartDeferralAllowed
					// true.
					LogoffRestartDeferralAllowed = MaximumLogoffRestartDeferral != 0 || StringUtils.IsTrueText(XmlUtils.GetXmlNodeText(element, "actionAfterRun/@deferralAllowed", "false"));
					PerformActionAfter = Helpers.ParseInt(XmlUtils.GetXmlNodeText(element, "actionAfterRun/@performAfter", "0"), 0);
					// Allowed deferral or a non-zero delay forces notification on; continuing the
					// trace, NotifyUserAboutAction becomes true even when notifyUser is false.
					NotifyUserAboutAction = LogoffRestartDeferralAllowed || PerformActionAfter != 0 || StringUtils.IsTrueText(XmlUtils.GetXmlNodeText(element, "actionAfterRun/@notifyUser", "false"));
					LogoffRestartMessage = XmlUtils.GetXmlNodeText(element, "actionAfterRun/@message");
					RunRestriction = Helpers.ParseEnum(XmlUtils.GetXmlNodeText(element, "runRestriction", RunRestriction.UserIsLoggedOn.ToString()), true, RunRestriction.UserIsLoggedOn);
					DownloadTimeout = Helpers.ParseInt(XmlUtils.GetXmlNodeText(element, "downloadTimeout", "360"), 360);

					//dependencies / service packs
					if (m_respectSrmState)
					{
						// With SRM state respected, the child lists are first rebuilt from current
						// associations, and each ReadDependencesList call below then merges that
						// fresh list with the stored one; the order matters because the merge
						// takes the fields as its SRM input.
						this.Regenerate();
					}

					// Without SRM state each list becomes exactly what the XML holds, an empty
					// list for a missing section.
					m_Dependencies = ReadDependencesList(element, "Dependencies", m_respectSrmState ? m_Dependencies : null, m_defaults);
					m_ServicePacksAndUpdates = ReadDependencesList(element, "ServicePacksAndUpdates", m_respectSrmState ? m_ServicePacksAndUpdates : null, m_defaults);
					m_SupercededComponents = ReadDependencesList(element, "SupercededComponents", m_respectSrmState ? m_SupercededComponents : null, m_defaults);
					m_SupercedingComponents = ReadDependencesList(element, "SupercedingComponents", m_respectSrmState ? m_SupercedingComponents : null, m_defaults);
				}
				else 
				{
					// A node that is not an element leaves every setting of this type unchanged.
					EventLog.ReportWarning("Failed to deserialize delivery item!");
		    	}
			}
			catch (Exception ex)
			{
				EventLog.ReportException("Failed to deserialize delivery item: " + this, ex); 
			}
		}

		/// <summary>
		/// Collects the Guids this item needs: component, package, command line, and the
		/// component's detection and applicability rules, plus those of its dependencies and,
		/// depending on the supercedence flags, of superceding or superceded components. Empty
		/// Guids, such as PackageGuid for a command line without a package, and duplicates are
		/// removed.
		/// </summary>
		public override GuidCollection GetDependentItems()
		{
			var dependencies = new GuidCollection();

			// Without a component there is nothing to report, and the empty collection is
			// returned.
			if (this.ItemGuid == Guid.Empty || this.SoftwareComponent == null)
			{
				return SoftwareManagementHelper.RemoveDuplicatesAndEmptyGuids(dependencies);
			}

			dependencies.Add(this.ItemGuid);
			dependencies.Add(this.PackageGuid);
			dependencies.Add(this.CommandLineGuid);
			dependencies.Add(this.SoftwareComponent.DetectionRule);
			dependencies.Add(this.SoftwareComponent.ApplicabilityRule);

			foreach (DeliveryItem childItem in Dependencies)
			{
				dependencies.AddRange(childItem.GetDependentItems());
			}

			// Superceding components count only when the item refuses to install over them, and
			// superceded ones only when it is set to replace them.
			if (DoNotInstallIfSuperceded)
			{
				foreach (DeliveryItem childItem in SupercedingComponents)
				{
					dependencies.AddRange(childItem.GetDependentItems());
				}
			}

            if (this.SupercedeOlderSoftware)
            {
				foreach (DeliveryItem childItem in SupercededComponents)
				{
					dependencies.AddRange(childItem.GetDependentItems());
				}
            }
			return SoftwareManagementHelper.RemoveDuplicatesAndEmptyGuids(dependencies);
		}

		/// <summary>
		/// Copies the base settings and, when the source is also a SoftwareDeliveryItem, its
		/// execution, download, notification and restart settings. The component identity is not
		/// copied: PackageGuid, CommandLineGuid, the trigger Guids and the child lists stay this
		/// item's own.
		/// </summary>
		public override void CopySettingsFrom(DeliveryItem itemFrom)
		{
			base.CopySettingsFrom(itemFrom);

			SoftwareDeliveryItem deliveryItemFrom = itemFrom as SoftwareDeliveryItem;
			if (deliveryItemFrom == null)
			{
				// A source of another delivery item type contributes only the base settings.
				return;
			}

			ActionAfterRun = deliveryItemFrom.ActionAfterRun;
			CleanupPackageAfter = deliveryItemFrom.CleanupPackageAfter;
			DoNotInstallIfSuperceded = deliveryItemFrom.DoNotInstallIfSuperceded;
			ForceInstall = deliveryItemFrom.ForceInstall;

			DownloadTimeout = deliveryItemFrom.DownloadTimeout;

			ExecutionContext = deliveryItemFrom.ExecutionContext;
			ForceLogoffRestart = deliveryItemFrom.ForceLogoffRestart;
			MaximumExecutionDeferral = deliveryItemFrom.MaximumExecutionDeferral;
			LogoffRestartDeferralAllowed = deliveryItemFrom.LogoffRestartDeferralAllowed;
			MaximumLogoffRestartDeferral = deliveryItemFrom.MaximumLogoffRestartDeferral;
			NotifyUserAboutAction = deliveryItemFrom.NotifyUserAboutAction;
			PerformActionAfter = deliveryItemFrom.PerformActionAfter;
			LogoffRestartMessage = deliveryItemFrom.LogoffRestartMessage;
			MinimumSpeedToStartDownloads = deliveryItemFrom.MinimumSpeedToStartDownloads;
			MinimumSpeedForServerExecution = deliveryItemFrom.MinimumSpeedForServerExecution;
			MulticastDownload = deliveryItemFrom.MulticastDownload;
			NotifyBeforeExecution = deliveryItemFrom.NotifyBeforeExecution;
			NotifyBeforeExecutionMessage = deliveryItemFrom.NotifyBeforeExecutionMessage;
			PackageDestinationOnClient = deliveryItemFrom.PackageDestinationOnClient;
			UseGuidFolders = deliveryItemFrom.UseGuidFolders;
			RunInteractive = deliveryItemFrom.RunInteractive;
			RunOnceForEachLoggedOnUser = deliveryItemFrom.RunOnceForEachLoggedOnUser;
			RunRestriction = deliveryItemFrom.RunRestriction;
			StartWindow = deliveryItemFrom.StartWindow;
			SupercedeOlderSoftware = deliveryItemFrom.SupercedeOlderSoftware;
			TerminateTaskAfter = deliveryItemFrom.TerminateTaskAfter;
			UseClientDefaults = deliveryItemFrom.UseClientDefaults;
			// Domain and name pass through the trimming setters.
			UserDomain = deliveryItemFrom.UserDomain;
			UserName = deliveryItemFrom.UserName;
			UserPassword = deliveryItemFrom.UserPassword;
			FailIfNotFound = deliveryItemFrom.FailIfNotFound;
			FailIfNotApplicable = deliveryItemFrom.FailIfNotApplicable;
		}
		#endregion
	}
	#endregion
}
