using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.Xml;
using Brareza.Common;
using Brareza.Common.Collections.Generic;
using Brareza.Common.Delegates;
using Brareza.DotNetLib.Collections;
using Brareza.NS;
using Brareza.NS.Exceptions;
using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;
using Brareza.NS.Serialization;
using Brareza.NS.Utilities;
using Brareza.Profiling.CodeProfiling;
using Brareza.SoftwareManagement.ClientTasks;
using Brareza.SoftwareManagement.ClientTasks.Data;
using Brareza.SoftwareManagement.Constants;
using Brareza.SoftwareManagement.Extensions;
using Brareza.SoftwareManagement.Resources;
using Brareza.SoftwareManagement.SoftwareDelivery;
using Brareza.TaskManagement;
using Brareza.TaskManagement.ClientTask;
using Brareza.TaskManagement.Common;
using Brareza.TaskManagement.Common.ClientTask;
using Brareza.TaskManagement.Common.Data;
using Brareza.TaskManagement.Common.Execution;
using Brareza.TaskManagement.Common.Execution.Engine;
using Brareza.TaskManagement.Data;
using Brareza.TaskManagement.DisplayTypes;
using Brareza.TaskManagement.UI;
using Brareza.TaskManagement.UI.Attributes;

namespace Brareza.SoftwareManagement.Tasks {

	[Guid("98ED4AEB-6C8E-472f-8AEE-E213016CA4FF")]
	public class DeliverSoftwareEx : RemoteExecClientTask, ITaskAdvancedProperties, ISWDAdvancedOptionsTask, IDeliverSoftwareTask
	{	public static readonly int DEFAULT_MAX_RUN_TIME = 300;

		/// <summary>
		/// Referenceable item guid
		/// </summary>
		public static string ComponentReferenceHint { get { return "task uses software resource"; } }

		/// <summary>
		/// Referenceable item guid
		/// </summary>
		public static string DSTaskReferenceHint { get { return "task uses deliversoftware task"; } }

		private DeliverSoftware _deliverTask = new DeliverSoftware( );
		public SoftwareDeliveryItem SoftwareDeliveryItem { get; set;} = new SoftwareDeliveryItem( );

		private readonly BrarezaResourceManager _advOptionsResMgr = new BrarezaResourceManager(typeof(DSWAdvancedEditCtrl));

		private string _stateHash = string.Empty;
		private string _previousSaveHash = string.Empty;

		#region Log Categories
		private string LogCategory = "DeliverSoftwareEx";
		#endregion

		#region Constructors
		/// <summary>
		/// Constructor
		/// </summary>
		public DeliverSoftwareEx( )
		{
			RemoteAdvancedProperties.TaskCompatibility = ClientTaskCompatibility.AnyClientVersion;
			InitDefaultValues( );
		}

		#endregion

		/// <summary>
		/// Returns true if task properties were changed (SoftwareDeliveryItem or underlying deliversofware was changed). Use it to supply hash value for delivery agent
		/// </summary>
		/// <returns></returns>
		public bool IsTaskChanged( )
		{
			return CalculateTaskStateHash( ) != _stateHash;
		}

		public ISWDAdvancedOptions AdvancedOptions
		{
			get { return SoftwareDeliveryItem; }
		}
		#region Private Methods

		# region IDeliverSoftwareTask implementation
		/// <summary>
		/// Returns guid of underlying deliver software task
		/// </summary>
		public Guid SoftwareDeliverTaskGuid
		{
			get { return _deliverTask == null ? Guid.Empty : _deliverTask.Guid; }
		}
		#endregion
		/// <summary>
		/// Creates new execution instance object.
		/// </summary>
		/// <returns>new execution instance.</returns>
		protected override ITaskExecutionInstance CreateNewExecutionInstanceObject( )
		{
			return new DeliverSoftwareExExecutionInstance( );
		}

		public override ITaskExecutionInstance CreateTaskInstance( string name, string executedBy, Guid parentTaskInstanceGuid,
			JobNodeGuid jobNodeGuid, ParameterValueCollection inputPropertyValues, IList<string> userRoles )
		{
			using (CodeProfiler.StartProfiling( LogCategory, "CreateTaskInstance" ))
			{
				// Instead checking SWDVersion we may check whether hash for SoftwareDeliveryItem need to update.
				if (IsTaskChanged( ))
				{
					Save( );

					if (EventLog.IsVerbose)
					{
						EventLog.ReportVerbose( "Quick Delivery Task state hash has been changed and task is updated. New version: " + VersionGuid.Guid );
					}
				}

				// A stand-alone context is opened only when there is no parent instance; for child
				// instances the using block gets null, which it accepts and disposes nothing.
				using (parentTaskInstanceGuid == Guid.Empty ? StandAloneQdTaskContext.CreateContext( ) : null)
				{
					return base.CreateTaskInstance( name, executedBy, parentTaskInstanceGuid, jobNodeGuid, inputPropertyValues, userRoles );
				}
			}
		}

		/// <summary>
		/// Gets the set of item Guids this item depends upon.
		/// </summary>
		/// <returns></returns>
		public override GuidCollection GetDependentItems( )
		{
			GuidCollection dependentItems = base.GetDependentItems( );

			// add the component and package that we depend upon, the hierarchy does not know about the references.
			if (SoftwareDeliveryItem != null)
			{
				dependentItems.Add( SoftwareDeliveryItem.ItemGuid );
				dependentItems.Add( SoftwareDeliveryItem.CommandLineGuid );
				dependentItems.Add( SoftwareDeliveryItem.PackageGuid );
				// SoftwareComponent is dereferenced without a null check, so a delivery item must
				// always carry a component object here.
				dependentItems.Add( SoftwareDeliveryItem.SoftwareComponent.Guid );
			}

			// Empty guids appear whenever no component, command line or package is chosen; they
			// are dropped here together with duplicates.
			return SoftwareManagementHelper.RemoveDuplicatesAndEmptyGuids( dependentItems );
		}

		/// <summary>
		/// Ensures _deliverTask refers to a stored task: reuses an already created one, otherwise
		/// loads the one referenced earlier, and only if that fails keeps the new in-memory task as
		/// a hidden item with a strong reference to its guid.
		/// </summary>
		private void LoadDeliverySoftwareTask( )
		{
			if (_deliverTask.IsCreated)
			{
				return;
			}

			if (this.References[DSTaskReferenceHint].Count > 0)
			{
				var oldDSTaskGuid = this.References.GetFirst( DSTaskReferenceHint ).ChildItemGuid;

				if (oldDSTaskGuid != Guid.Empty && Item.TryGetItem<DeliverSoftware>( oldDSTaskGuid, ItemLoadFlags.WriteableIgnoreAll, out var loadedTask ))
				{
					_deliverTask = loadedTask;
					return;
				}
			}

			_deliverTask.ItemAttributes = ItemAttributes.Hidden;			
			// Any stale reference is replaced so exactly one wrapped task is referenced.
			this.References[DSTaskReferenceHint].Clear();
			this.References[DSTaskReferenceHint].Add( _deliverTask.Guid, DSTaskReferenceHint, ItemReferenceType.DependentChild );
		}

		public sealed override RemoteExecClientTaskAdvancedProperties RemoteAdvancedProperties
		{
			get { return base.RemoteAdvancedProperties; }
			set
			{
				base.RemoteAdvancedProperties = value;
			}
		}

		/// <summary>
		/// Initializes this task to certain default values.
		/// </summary>
		private void InitDefaultValues( )
		{
			bool killTaskAfterMaxMinutes = true;
			int maxRunTimeInMinutes = DEFAULT_MAX_RUN_TIME;

			try
			{
				var configurationItem = Item.PeekGetItem<DeliverSoftwareExConfig>(
					Guids.DeliveryConfigurationGuid, null, ItemLoadFlags.OnlyIfCached);
				if (configurationItem != null)
				{
					killTaskAfterMaxMinutes = configurationItem.KillTaskAfterMaxMinutes;
					maxRunTimeInMinutes = configurationItem.MaxRunTimeInMinutes;
				}
			}
			catch (Exception ex)
			{
				EventLog.ReportException( "Error getting the default configuration for the delivery software item: " + this, ex );
			}

			if (SoftwareDeliveryItem != null)
			{
				// Package cleanup defaults to 10080 minutes, which is 7 days.
				SoftwareDeliveryItem.CleanupPackageAfter = 10080;
				SoftwareDeliveryItem.MinimumSpeedForServerExecution = SWDTaskBasedPolicy.ExecuteSpeedOptions.Never;
				SoftwareDeliveryItem.TerminateTaskAfter = maxRunTimeInMinutes; 
			}
			RemoteAdvancedProperties.TaskKillProperties.KillAfterMaxMinutes = killTaskAfterMaxMinutes;
			RemoteAdvancedProperties.TaskKillProperties.MaxRunTimeInMinutes = maxRunTimeInMinutes; 
		}

		/// <summary>
		/// Writes out any task parameters to an xml writer.
		/// </summary>
		/// <param name="xmlBuilder"></param>
		protected override void OnToVersionXml( XmlTextWriter xmlBuilder )
		{
			base.OnToVersionXml (xmlBuilder);

			xmlBuilder.WriteElementString( "deliverTaskGuid", _deliverTask.Guid.ToString() );
		
			// The hash is computed before the delivery item is written, from the same state that
			// CalculateTaskStateHash reads on load, so the stored and recalculated values match
			// for unchanged data.
			string stateHash = CalculateTaskStateHash( );
			xmlBuilder.WriteStartElement( "deliveryItem" );
			SoftwareDeliveryItem.SaveToXml(xmlBuilder);
			xmlBuilder.WriteEndElement();
			xmlBuilder.WriteElementString( "stateHash", stateHash );
		}

		private string CalculateTaskStateHash( )
		{
			return CurrentAgentHandlerXml( true ).GetSym5Hash( );
		}

		/// <summary>
		/// Loads any task parameters from an xml item node.
		/// </summary>
		/// <param name="itemNode">The xml item node.</param>
		protected override void OnFromVersionXml( XmlNode itemNode )
		{
			base.OnFromVersionXml (itemNode);

			// A missing element falls back to the empty guid, which leaves the constructed
			// in-memory task in place and logs an error.
			Guid deliverTaskGuid = new Guid( XmlUtils.GetXmlNodeText( itemNode, "deliverTaskGuid", Guid.Empty.ToString( ) ) );
			if (deliverTaskGuid != Guid.Empty )
			{
				if (Item.TryGetItem<DeliverSoftware>( deliverTaskGuid, ItemLoadFlags.WriteableIgnoreAll, out var loadedTask ))
				{
					_deliverTask = loadedTask;
				}
			}
			else
			{
				EventLog.ReportError( "Unable to load deliver software task!" );
			}

			var deliverySoftwareItemNode = (XmlElement)(itemNode.SelectSingleNode("deliveryItem"));
			// When no deliveryItem element exists the current SoftwareDeliveryItem, including
			// constructor defaults, is kept.
			if (deliverySoftwareItemNode != null)
			{
				SoftwareDeliveryItem = new SoftwareDeliveryItem( );
				SoftwareDeliveryItem.LoadFromXml(deliverySoftwareItemNode);
			}

			_stateHash = XmlUtils.GetXmlNodeText( itemNode, "stateHash", string.Empty );
			// Captured before any recalculation so ResaveRequired compares against what is
			// actually stored.
			_previousSaveHash = _stateHash;

			// Save recalculated hash as original one in case there is mismatch between saved and from version xml. Otherwise task will be always updated during agent's deliver request.
			// This happens because old task doesn't contain enough properties to match up to new representation.
			var recalculatedHash =CalculateTaskStateHash( );
			if (string.Compare( _stateHash, recalculatedHash, StringComparison.Ordinal ) != 0)
			{
				_stateHash = recalculatedHash;
			}
		}

		#endregion

		#region ClientBaseTask Accessors

		/// <summary>
		/// Returns the client task handler list
		/// </summary>
		public override ClientAgentHandlerCollection ClientTaskHandlerList
        {
			get { return _deliverTask.ClientTaskHandlerList; }
		}

		/// <summary>
		/// Returns the xml that the handlers need.
		/// </summary>
		public override string ClientAgentHandlerXml
		{
			get { return CurrentAgentHandlerXml(false); }
		}

		/// <summary>
		/// Copies SoftwareDeliveryItem into the wrapped task before reading its XML, so both the
		/// agent XML and the state hash reflect current settings. This mutates _deliverTask on
		/// every call, including hash checks and the ClientAgentHandlerXml getter.
		/// </summary>
		private string CurrentAgentHandlerXml(bool forHashing)
		{
			// Update underlying deliver software task properties from SoftwareDeliveryItem
			if (SoftwareDeliveryItem != null && _deliverTask != null)
			{
				if (SoftwareDeliveryItem.PackageGuid != Guid.Empty)
				{
					_deliverTask.PackageContainsFile = "True";
					_deliverTask.PackageGuid = SoftwareDeliveryItem.PackageGuid;
					// A package that cannot be peeked without the database keeps the previous
					// PackageName.
					if (Item.TryGetItem<SoftwarePackageResource>( SoftwareDeliveryItem.PackageGuid, ItemLoadFlags.OnlyIfCached, out var packageResource ))
					{
						_deliverTask.PackageName = packageResource.Name;
					}
				}
				else
				{
					_deliverTask.PackageContainsFile = "False";
				}

				if (SoftwareDeliveryItem.CommandLine != null)
				{
					_deliverTask.ProgramName = SoftwareDeliveryItem.CommandLine.Name;
					_deliverTask.CommandLine = SoftwareDeliveryItem.CommandLine.CommandLine;
					_deliverTask.ExecuteProgramFlag = "True";
					_deliverTask.SuccessCodes = SoftwareDeliveryItem.CommandLine.SuccessCodes;
					_deliverTask.FailureCodes = SoftwareDeliveryItem.CommandLine.FailureCodes;
					_deliverTask.ProgramGuid = SoftwareDeliveryItem.CommandLine.ProgramGuid;
				}
				else
				{
					// We have to be explicit, otherwise bad client might start execution with the old command line saved in underlying deliver software task
					_deliverTask.ExecuteProgramFlag = "False";
				}

				/***** Advanced options *****/
				_deliverTask.AdvancedOptions.CleanupPackageAfter = SoftwareDeliveryItem.CleanupPackageAfter;
				_deliverTask.AdvancedOptions.UserDomain = SoftwareDeliveryItem.UserDomain;
				_deliverTask.AdvancedOptions.UserName = SoftwareDeliveryItem.UserName;
				_deliverTask.AdvancedOptions.UserPassword = SoftwareDeliveryItem.UserPassword;
				_deliverTask.AdvancedOptions.ExecutionContext = SoftwareDeliveryItem.ExecutionContext;
				_deliverTask.AdvancedOptions.RunInteractive = SoftwareDeliveryItem.RunInteractive;
				_deliverTask.AdvancedOptions.RunRestriction = SoftwareDeliveryItem.RunRestriction;
				_deliverTask.AdvancedOptions.StartWindow = SoftwareDeliveryItem.StartWindow;
				// The wrapped task's own time limit is set one minute past this task's kill limit,
				// so with the default 300 it becomes 301 and the outer kill limit is reached
				// first.
				_deliverTask.AdvancedOptions.TerminateTaskAfter = RemoteAdvancedProperties.TaskKillProperties.MaxRunTimeInMinutes + 1;
				_deliverTask.AdvancedOptions.UseClientDefaults = SoftwareDeliveryItem.UseClientDefaults;
				_deliverTask.AdvancedOptions.MinimumSpeedForServerExecution = SoftwareDeliveryItem.MinimumSpeedForServerExecution;
				_deliverTask.AdvancedOptions.MinimumSpeedToStartDownloads = SoftwareDeliveryItem.MinimumSpeedToStartDownloads;
				_deliverTask.AdvancedOptions.PackageDestinationOnClient = SoftwareDeliveryItem.PackageDestinationOnClient;
				/****************************/
			}

			string xml = _deliverTask == null ? string.Empty : _deliverTask.CurrentVersionXml( forHashing );

			// Add software component xml
			if (SoftwareDeliveryItem != null && SoftwareDeliveryItem.SoftwareComponent != null && SoftwareDeliveryItem.SoftwareComponent.Keys.Count > 0)
			{
				//get a reference to the xml string
				var xDoc = new XmlDocument( );
				// Throws if xml is empty, which happens when _deliverTask is null while a
				// component with keys is set.
				xDoc.LoadXml( xml );

				// The wrapped task's XML must contain a DeliverSoftwareTask element to take the
				// component data; without it saving fails rather than sending XML without the
				// component key.
				var deliverSoftwareTask = (XmlElement)(xDoc.SelectSingleNode( "//DeliverSoftwareTask" ));
				if (deliverSoftwareTask == null)
				{
					throw new BrireRenNullReferenceException("Error saving deliver software task: No DeliverSoftwareTask element was found!");
				}

				var componentKeyElement = xDoc.CreateElement("componentKey");
				componentKeyElement.SetAttribute("value", SoftwareDeliveryItem.SoftwareComponent.Keys[0].Value );

				deliverSoftwareTask.AppendChild(componentKeyElement);

				if (SoftwareDeliveryItem.SoftwareComponent.DetectionRule != Guid.Empty)
				{
					var detectionGuidElement = xDoc.CreateElement( "detectionGuid" );
					detectionGuidElement.SetAttribute( "value", SoftwareDeliveryItem.SoftwareComponent.DetectionRule.ToString( "B" ) );
					deliverSoftwareTask.AppendChild( detectionGuidElement );
				}

				var softwareComponentElement = xDoc.CreateElement( "SoftwareComponent" );
				deliverSoftwareTask.AppendChild( softwareComponentElement );
				var nameElement = xDoc.CreateElement( "Name" );
				softwareComponentElement.AppendChild( nameElement );
				// A CDATA section carries the name as is, so XML-special characters in it need no
				// escaping.
				var nameData = xDoc.CreateCDataSection( SoftwareDeliveryItem.SoftwareComponent.Name );
				nameElement.AppendChild( nameData );

				xml = xDoc.InnerXml;
			}

			return xml;
		}

		/// <summary>
		/// Returns the task edit control to use.
		/// </summary>
		public override TaskEditControlClassGuid TaskEditControl
		{
			get { return new TaskEditControlClassGuid("D5219C6E-AC14-4d0b-8ABB-5791A8B220C4"); }
		}

		/// <summary>
		/// Returns the task type item to use.
		/// </summary>
		public override TaskTypeItemGuid TaskTypeItem
		{
			get { return new TaskTypeItemGuid("DBD99FB7-1536-4b4b-9E3C-13719216BEF2"); }
		}

		#endregion

		/// <summary>
		/// Gets called when the client plugins want to save their data
		/// </summary>
		/// <param name="bExistingItem"></param>
		protected override void OnSave(bool bExistingItem)
		{
			// During cloning or import the wrapped task is neither loaded nor saved, and
			// references are left as they come in.
			if (!SerializationContext.IsScope(SerializationScope.Clone, SerializationScope.Import))
			{
				//Load the deliversoftware task, from the reference
				LoadDeliverySoftwareTask();

				//Clear the component reference
				this.References[ComponentReferenceHint].Clear();

				if (SoftwareDeliveryItem != null)
				{
					//sets the software component this task references
					//set the references to match up the saved package and deliversoftware task
					this._deliverTask.Name = Name;
					this._deliverTask.Description = Description;
					if (Guid.Empty != SoftwareDeliveryItem.ItemGuid )
					{
						// Weak, unlike the strong reference to the wrapped task, which this task
						// owns.
						this.References[ComponentReferenceHint].Add( SoftwareDeliveryItem.ItemGuid, ComponentReferenceHint, ItemReferenceType.RelatedChild );
					}
					if (SoftwareDeliveryItem.PackageGuid != Guid.Empty)
					{
						if (Item.TryGetItem<SoftwarePackageResource>( SoftwareDeliveryItem.PackageGuid, out var packageResource ))
						{
							// Here, unlike in CurrentAgentHandlerXml, a package whose source type
							// is the default counts as containing no file, and nothing is updated
							// if the package item cannot be loaded.
							_deliverTask.PackageContainsFile = (packageResource.SourceType == default( SoftwarePackageResource.SourceTypes ) )  ? "False" : "True";
							_deliverTask.PackageGuid = SoftwareDeliveryItem.PackageGuid;
							_deliverTask.PackageName = packageResource.Name;
						}
					}
					else
					{
						_deliverTask.PackageContainsFile = "False";
					}

					if (SoftwareDeliveryItem.CommandLine != null)
					{
						_deliverTask.ProgramName = SoftwareDeliveryItem.CommandLine.Name;
						_deliverTask.CommandLine = SoftwareDeliveryItem.CommandLine.CommandLine;
						_deliverTask.ExecuteProgramFlag = "True";
						_deliverTask.SuccessCodes = SoftwareDeliveryItem.CommandLine.SuccessCodes;
						_deliverTask.FailureCodes = SoftwareDeliveryItem.CommandLine.FailureCodes;
						_deliverTask.ProgramGuid = SoftwareDeliveryItem.CommandLine.ProgramGuid;
					}
					else
					{
						// We have to be explicit, otherwise bad client might start execution with the old command line saved in underlying deliver software task
						_deliverTask.ExecuteProgramFlag = "False";
					}

					/***** Advanced options *****/
					_deliverTask.AdvancedOptions.CleanupPackageAfter = SoftwareDeliveryItem.CleanupPackageAfter;
					_deliverTask.AdvancedOptions.UserDomain = SoftwareDeliveryItem.UserDomain;
					_deliverTask.AdvancedOptions.UserName = SoftwareDeliveryItem.UserName;
					_deliverTask.AdvancedOptions.UserPassword = SoftwareDeliveryItem.UserPassword;
					_deliverTask.AdvancedOptions.ExecutionContext = SoftwareDeliveryItem.ExecutionContext;
					_deliverTask.AdvancedOptions.RunInteractive = SoftwareDeliveryItem.RunInteractive;
					_deliverTask.AdvancedOptions.RunRestriction = SoftwareDeliveryItem.RunRestriction;
					_deliverTask.AdvancedOptions.StartWindow = SoftwareDeliveryItem.StartWindow;
					// Kept one minute above the kill limit, as in CurrentAgentHandlerXml; the two
					// copies must stay in step or the saved task and the hashed XML will differ.
					_deliverTask.AdvancedOptions.TerminateTaskAfter = RemoteAdvancedProperties.TaskKillProperties.MaxRunTimeInMinutes + 1;
					_deliverTask.AdvancedOptions.UseClientDefaults = SoftwareDeliveryItem.UseClientDefaults;
					_deliverTask.AdvancedOptions.MinimumSpeedForServerExecution = SoftwareDeliveryItem.MinimumSpeedForServerExecution;
					_deliverTask.AdvancedOptions.MinimumSpeedToStartDownloads = SoftwareDeliveryItem.MinimumSpeedToStartDownloads;
					_deliverTask.AdvancedOptions.PackageDestinationOnClient = SoftwareDeliveryItem.PackageDestinationOnClient;
					/****************************/

					//Save the underlying deliversoftware task
					if (_deliverTask.IsCreated)
					{
						_deliverTask.Save();
					}
					else
					{
						_deliverTask.Create(ProductGuid);
					}
				}
			}

			base.OnSave(bExistingItem);
			_stateHash = CalculateTaskStateHash( );
			// After saving, the last save hash follows the current state hash, so ResaveRequired
			// reflects edits made since then.
			_previousSaveHash = _stateHash;
		}

		#region ITaskAdvancedProperties interface implementation

		protected override void OnGetOutputProperties( TaskPropertyInfoCollection outputProps )
		{
			base.OnGetOutputProperties( outputProps );

			TaskPropertyInfo tpi = new TaskPropertyInfo( "FM", TextDisplayType.DisplayTypeItemGuid, new PresentationAttribute( Guids.FailureMessageGuid, Guids.LocalizablePresentationControlGuid ) );
			outputProps.Add( tpi );
		}

		/// <summary>
		/// Returns true if task properties were changed (SoftwareDeliveryItem or underlying deliversofware was changed) after last saved version. If true your client has to resave task to avoid caching problems. (calling Save( )) 
		/// </summary>
		/// <returns></returns>
		public bool ResaveRequired
		{
			get
			{
				// Compares against the hash as last loaded or saved, not the recalculated one used
				// by IsTaskChanged, so a task stored with an outdated hash still reports that a
				// resave is needed.
				return CalculateTaskStateHash( ) != _previousSaveHash;
			}
		}
		#endregion

		public override ExecutionResult Execute(ITaskExecutionEngine engine, IBaseTaskExecutionInstance instance,
			TaskInstanceRequest request)
		{
			if (EventLog.IsVerbose)
			{
				EventLog.ReportVerbose( "Execute quick delivery task. insance guid: " + instance.TaskInstanceGuid.Guid);
			}

			if (request.Operation == TaskInstanceOperation.Initiate && SoftwareDeliveryItem != null
				&& SoftwareDeliveryItem.PackageGuid != Guid.Empty)
			{
				// Package acceleration runs only on the initiating request and only when a package
				// is chosen.
				DeliverSoftware.AcceleratePackageDeliveryOnPS(SoftwareDeliveryItem.PackageGuid.OneToList(), instance);
			}

			return base.Execute( engine, instance, request );
		}

		protected override void OnProcessPreExecuteInputParameters(ParameterValueCollection inputParameters,
			IList<string> userRoles)
		{
			// Validate count of allowed targets
			_deliverTask.ValidateLicensedTargets( inputParameters );

			base.OnProcessPreExecuteInputParameters( inputParameters, userRoles );
		}

		protected override string OnGetTreeNodeImage( TreeNodeImage treeNodeImage )
		{
			return "/Brareza/SoftwareManagement/Images/quickdelivery20.gif";
		}

		/// <summary>
		/// Gets the filter collection guids for this client task.
		/// </summary>
		public override Brareza.Common.Collections.Generic.ISet<Guid> FilterCollectionGuids
		{
			get
			{
				// Before this task is created the wrapped task may not exist yet, so all managed
				// computers are returned.
				if (!IsCreated)
				{
					return DeliverSoftware.AllManagedComputersSet;
				}

				return this._deliverTask.FilterCollectionGuids;
			}

			// Filters are taken from the wrapped task, so values assigned here are discarded.
			set
			{
				// silently ignore
			}
		}

		// Advanced properties dialog support

		#region ITaskAdvancedProperties Members
		string ITaskAdvancedProperties.AdvancedDialogTitle
		{
			get { return _advOptionsResMgr.GetString("DialogHeader"); }
		}

		protected override void OnGetAdvancedEditControls(TaskControlList controls)
		{
			// controls for Software Download options
			controls.Add(typeof(DSWAdvancedDownloadEditCtrl).GUID);

			// controls for Execution Options
			controls.Add(typeof(DSWAdvancedEditCtrl).GUID);

			base.OnGetAdvancedEditControls(controls);
		}

		public override bool ShowAdvancedProperties
		{
			get { return true; }
		}
		#endregion
	}
}
