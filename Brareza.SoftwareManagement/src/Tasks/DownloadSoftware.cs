/*
 * Defines a client task that carries an advert id, a package id, a command-line id, a status-event
 * flag and an optional override fragment. The task turns these into agent instructions, and a
 * companion task type creates it. The fields are saved and restored through the version XML
 * overrides. ClientAgentHandlerXml looks up the referenced package and command-line items to build
 * the XML sent to agents. The platform list is derived from the handler list, and change detection
 * compares the agent XML of the current values against a temporary instance holding the new ones.
 */
using System;
using System.Xml;
using System.IO;
using System.Collections.Specialized;
using System.Runtime.InteropServices;
using NSDiagnostics = Brareza.Diagnostics;

using Brareza.NS.ItemManagement;
using Brareza.Common;
using Brareza.NS;
using Brareza.NS.Logging;
using Brareza.NS.Replication;
using Brareza.TaskManagement;
using Brareza.TaskManagement.ClientTask;
using Brareza.TaskManagement.Common;
using Brareza.TaskManagement.Common.ClientTask;
using Brareza.SoftwareManagement.Resources;
using Brareza.NS.Security;
using Brareza.TaskManagement.Common.ClientTask.Platforms;

namespace Brareza.SoftwareManagement.Tasks
{
	/// <summary>
	/// Fields default to empty ids, an empty override and no status events. Every XML output is
	/// computed from these public fields each time it is requested.
	/// </summary>
	[Guid( "95c1ea8b-ed67-4c81-bf01-8614f7537a24" )]
	public class DownloadSoftware :	OnlineClientTask
	{
		/// <summary>
		/// A value of Guid.Empty means not set. The agent XML skips the package and command-line
		/// sections for empty ids, but AdvertId is always written.
		/// </summary>
		public Guid AdvertGuid;
		public Guid PackageGuid;
		public Guid CommandLineGuid;
		[Obsolete("The property is not used anymore")]
		public string AlternateLocationOverride;
		[Obsolete("The property is not used anymore")]
		public int MinConnectionSpeedOverride;
		[Obsolete("The property is not used anymore")]
		public int MinExecutionSpeedOverride;
		public bool SendStatusEvents;
		/// <summary>
		/// A raw XML fragment written verbatim inside the DownloadSoftware element with no
		/// validation. On load it is taken from the outer XML of an "overrides" child, so only a
		/// fragment rooted at "overrides" round-trips.
		/// </summary>
		public string OverrideXml;

		public DownloadSoftware()
		{
			AdvertGuid = Guid.Empty;
			PackageGuid = Guid.Empty;
			CommandLineGuid = Guid.Empty;
			OverrideXml = string.Empty;
			SendStatusEvents = false;
		    RemoteAdvancedProperties.TaskCompatibility = ClientTaskCompatibility.None;
		}

		/// <summary>
		/// Writes the base content first and then this task's element. These attribute names differ
		/// from the agent XML, for example "advertGuid" here versus "AdvertId" there.
		/// </summary>
		protected override void OnToVersionXml( XmlTextWriter xmlBuilder )
		{
			base.OnToVersionXml( xmlBuilder );

			xmlBuilder.WriteStartElement( "DownloadSoftware" );
				xmlBuilder.WriteAttributeString("advertGuid", AdvertGuid.ToString());
				xmlBuilder.WriteAttributeString("packageGuid", PackageGuid.ToString());
				xmlBuilder.WriteAttributeString("commandGuid", CommandLineGuid.ToString());
				xmlBuilder.WriteAttributeString("sendStatusEvents", SendStatusEvents.ToString());
				if ( ! string.IsNullOrEmpty( OverrideXml ) )
					xmlBuilder.WriteRaw( OverrideXml );
			xmlBuilder.WriteEndElement();
		}
		
		/// <summary>
		/// Reads this task's element before calling the base, the reverse of the write order. If
		/// the element is absent, every field keeps its current value.
		/// </summary>
		protected override void OnFromVersionXml( XmlNode itemNode )
		{
			XmlElement node = ( XmlElement ) itemNode.SelectSingleNode( "DownloadSoftware" );
			if ( node != null )
			{
				AdvertGuid		  = NSDiagnostics.Utility.XmlHelper.GetAttrGuid( node, "advertGuid" );
				PackageGuid		  = NSDiagnostics.Utility.XmlHelper.GetAttrGuid( node, "packageGuid" );
				CommandLineGuid   = NSDiagnostics.Utility.XmlHelper.GetAttrGuid( node, "commandGuid" );
				// A missing attribute yields false.
				SendStatusEvents  = NSDiagnostics.Utility.XmlHelper.GetAttrBool( node, "sendStatusEvents", false );
				XmlElement overrides    = ( XmlElement ) node.SelectSingleNode( "overrides" );
				// When no "overrides" child exists, OverrideXml is left as it was rather than
				// cleared.
				if ( overrides != null )
				{
					OverrideXml = overrides.OuterXml;
				}
			}
			base.OnFromVersionXml( itemNode );
		}

		#region [ IClientTask Members ]

        /// <summary>
        /// Gets the client task handler list.
        /// </summary>
        /// <value>The client task handler list.</value>
		public override TaskManagement.Common.ClientTask.ClientAgentHandlerCollection ClientTaskHandlerList
		{
			get
			{
			    // A new collection is built on each access. Both platform keys map to the same
			    // handler name, and these keys become the supported platform list.
			    return new ClientAgentHandlerCollection
			    {
			        {"Win32", "SMFAgent.DownloadSoftwareTaskHandler"},
			        {"Unix", "SMFAgent.DownloadSoftwareTaskHandler"}
			    };
			}
		}

        /// <summary>
        /// Clients the agent handler XML.
        /// </summary>
        /// <value>The client agent handler XML.</value>
		public override string ClientAgentHandlerXml
		{
			get
			{
				// packageName carries the package name into CommandName, unless the command line's
				// component supplies a non-empty name, which takes precedence.
				string packageName = string.Empty;
				StringWriter stringBuilder = new StringWriter();
				XmlTextWriter xmlBuilder = new XmlTextWriter( stringBuilder );
				xmlBuilder.WriteStartElement( "DownloadSoftware" );
					// The "B" format wraps the id in braces, which is then upper-cased, giving for
					// example {0A1B...} as {0A1B...} in capitals.
					xmlBuilder.WriteAttributeString("AdvertId", AdvertGuid.ToString("B").ToUpper() );
					xmlBuilder.WriteAttributeString("sendStatusEvents", SendStatusEvents.ToString());

					if ( PackageGuid != Guid.Empty )
					{
						// Only failures in the package lookup are caught and logged. When that
						// happens, or when the item is null, the element simply lacks Id,
						// PackageName, Hash and Size.
						try
						{
							SoftwarePackageResource package = Item.GetItem<SoftwarePackageResource>( PackageGuid, ItemLoadFlags.Default );
							if ( package != null )
							{
                                // packageName is still empty here, so this takes the package name
                                // whenever that name is non-empty.
                                if (String.IsNullOrEmpty(packageName) && !String.IsNullOrEmpty(package.Name))
                                {
                                    packageName = package.Name;
                                }

								xmlBuilder.WriteAttributeString("Id", PackageGuid.ToString("B").ToUpper());
								xmlBuilder.WriteAttributeString("PackageName", package.Name);
								xmlBuilder.WriteAttributeString("Hash", package.InternalVersion);
								xmlBuilder.WriteAttributeString("Size", package.Size);														
							}
						}
						catch (Exception ex)
						{
							EventLog.ReportException(string.Format("Failed to create download task based on package {0}.", PackageGuid), ex);
						}
					}
					
					if ( CommandLineGuid != Guid.Empty )
					{
						SoftwareCommandLine swcmdLine = Item.GetItem<SoftwareCommandLine>( CommandLineGuid, ItemLoadFlags.Default );
						if ( swcmdLine != null )
						{
                            string name = Item.GetName(swcmdLine.SoftwareComponent);

						    if (!string.IsNullOrEmpty(name))
					        {
					            packageName = name;
					        }

                            // With packageName "Reader" and a command named "Install", this gives
                            // "Reader - Install". With an empty packageName it gives just
                            // "Install".
                            xmlBuilder.WriteAttributeString("CommandName", (!string.IsNullOrEmpty(packageName) ? packageName + " - " : "") + swcmdLine.Name);							
							xmlBuilder.WriteAttributeString("CommandLine", swcmdLine.CommandLine);
							xmlBuilder.WriteAttributeString("SuccessCodes", swcmdLine.SuccessCodes);
							xmlBuilder.WriteAttributeString("ErrorCodes", swcmdLine.FailureCodes);
							xmlBuilder.WriteAttributeString("ForceRestart", swcmdLine.ForceRestart.ToString());
							xmlBuilder.WriteAttributeString("Interactive", swcmdLine.IsInteractive.ToString());
						}
					}

					if ( ! string.IsNullOrEmpty( OverrideXml ) )
						xmlBuilder.WriteRaw( OverrideXml );
				xmlBuilder.WriteEndElement();
				// Returns the text accumulated in the StringWriter by the XmlTextWriter.
				return stringBuilder.ToString();
			}
		}

        /// <summary>
        /// Gets the TaskEditControl belonging to this task instance.
        /// </summary>
        /// <returns>A TaskEditControl for this type of task</returns>
        public override TaskEditControlClassGuid TaskEditControl
        {
            get
            {
                // Guid.Empty is returned as the edit control id for this task.
                return new TaskEditControlClassGuid( Guid.Empty );
            }
        }

        /// <summary>
        /// Gets the TaskType for this task instance.
        /// </summary>
        /// <returns>A TaskType which represents the type of this task</returns>
        public override TaskTypeItemGuid TaskTypeItem
        {
            get
            {
                // A fixed task-type id that is returned on every access.
                return new TaskTypeItemGuid( "98b9b010-f01a-4fc0-84d8-0517d3fd686a" );
            }
        }

        #endregion

        #region [ Platform support ] 

        /// <summary>
        /// Returns a list of supported platforms
        /// </summary>
        /// <returns>A PlatformInformationCollection with a list of PlatformInformation items</returns>
        public override PlatformInformationCollection SupportedAgentPlatforms
        {
            get
            {
                // Produces a single AgentPlatform entry listing every handler key, here "Win32"
                // and "Unix".
                PlatformInformationCollection platforms = new PlatformInformationCollection();
                ClientAgentHandlerCollection handlers = ClientTaskHandlerList;
                StringCollection supportedPlatforms = new StringCollection();
                foreach (string platform in handlers.Keys)
                {
                    supportedPlatforms.Add(platform);
                }
                platforms.Add(new PlatformInformation(PlatformType.AgentPlatform, supportedPlatforms));
                return platforms;
            }
        }
        #endregion

        /// <summary>
        /// Builds a throwaway task from the proposed values and compares agent XML, so differences
        /// in looked-up package or command details count too. Values that do not reach the agent
        /// XML count for nothing; for example, two package ids whose lookups both fail produce
        /// identical output.
        /// </summary>
        internal bool TaskDefinitionHasChanged(Guid newAdvertGuid, Guid newPackageGuid, Guid newCmdLineGuid, bool newStatusEventsEnabled, string newOverrideXml)
        {
            DownloadSoftware newTask = new DownloadSoftware
                 {
                     AdvertGuid = newAdvertGuid,
                     PackageGuid = newPackageGuid,
                     CommandLineGuid = newCmdLineGuid,
                     SendStatusEvents = newStatusEventsEnabled,
                     OverrideXml = newOverrideXml
                 };

            // A non-zero result under invariant-culture comparison means the definitions differ.
            return string.Compare(newTask.ClientAgentHandlerXml, ClientAgentHandlerXml, StringComparison.InvariantCulture) != 0;
        }

	}


	/// <summary>
	/// Factory type that produces DownloadSoftware instances for the task framework.
	/// </summary>
	[Guid( "9e613ce4-4880-4588-a0bc-90c8b58044a4" )]
	public class DownloadSoftwareTaskType : BaseClientTaskType
	{
		/// <summary>
		/// Default constructor for serialized instantiation
		/// </summary>
		public DownloadSoftwareTaskType()
		{
			
		}

		/// <summary>
		/// Creates a new download software task
		/// </summary>
		public override BaseTask OnCreateNew()
		{
			// The returned instance carries the constructor defaults: empty ids, an empty override
			// and status events off.
			return new DownloadSoftware();
		}

		/// <summary>
		/// Gets the create new tool tip.
		/// </summary>
		/// <value>The create new tool tip.</value>
		public override string CreateNewToolTip
		{
			get{ return "The DownloadSoftwareTaskType task will (do the following)"; }
		}

		/// <summary>
		/// Called when [get tree node image].
		/// </summary>
		/// <param name="treeNodeImage">The tree node image.</param>
		protected override string OnGetTreeNodeImage( TreeNodeImage treeNodeImage )
		{
			// The same image path is returned for every treeNodeImage value.
			return "/Brareza/SoftwareManagement/Images/scPackage.gif";
		}
		
		/// <summary>
		/// Gets the large icon URL.
		/// </summary>
		/// <value>The large icon URL.</value>
		public override string LargeIconUrl
		{
			// Matches the tree node image path.
			get { return "/Brareza/SoftwareManagement/Images/scPackage.gif"; }
		}
	}
}
