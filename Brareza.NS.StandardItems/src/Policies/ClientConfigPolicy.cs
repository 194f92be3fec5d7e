using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Xml;
using Brareza.Common;
using Brareza.Common.Collections.Generic;
using Brareza.NS.AgentManagement;
using Brareza.NS.DataAccessLayer;
using Brareza.NS.ItemManagement;
using Brareza.NS.ItemManagement.DataAccessLayer;
using Brareza.NS.Licensing;
using Brareza.NS.Logging;
using Brareza.NS.Scoping;
using Brareza.NS.Security;
using Brareza.NS.Serialization;
using Brareza.NS.StandardItems.Collection.Scoping;
using Brareza.NS.StandardItems.Policies;
using Brareza.NS.StandardItems.Targeting;
using Brareza.NS.Targeting;
using Brareza.NS.Utilities;
using System.Security.Permissions;
using System.Reflection;

namespace Brareza.NS.StandardItems.Policies
{
	/// <summary>
	///	This is the baseclass for all Client Configuration Policies.
	///<para>
	///	This class provides default implementations for methods and properties related to
	///	Client Configuration.  You should not derive from this class unless you find that
	///	Policy base class does not meet your needs.  This class is only to be inherited if
	///	you intend to write a client component for your Policy.
	///	</para><para>
	///	This item exists entirely in the Config collection.  Therefore, to filter which
	///	clients the data is sent to, use the Set objects.
	///	</para>
	///	</summary>
	[Guid("BCA3D7A7-10C2-4b56-A999-74508A99FD71")]
	[Serializable]
	public abstract class ClientConfigPolicy	: Policy,
		IItemClientConfig,
		IResourceConsumerSecurity,
		IScopeConsumer,
		IItemClientConfigPriority,
		IItemClientConfig2,
		IItem
	{
		private Guid m_categoryGuid;

		/// <summary>
		///	The serialized node that contains the list of resource targets for this policy.
		/// </summary>
		private IResourceTargetList					m_targets						= null;

		/// <summary>
		/// The priority of a specific policy.
		/// </summary>
		private int m_priority = 0;

		private GuidCollection						m_filterGuids					= null;
		/// <summary>
		///	The serialized node that contains the list of guids for security
		/// </summary>
		protected Brareza.Common.Collections.Generic.ISet<Guid>	m_requiredPermissions			= null;
		#region Constructors
		/// <summary>
		///	Initializes an instance of Policy
		/// </summary>
		public
		ClientConfigPolicy()
		{
			Guid clientServerFilterGuid = new Guid("eb3a1a12-e1c7-4431-b060-f0333e4e488c");
			Guid computerFilterGuid = new Guid("5ec44715-9924-4b1d-bd46-10777d3fb274");

			if (!FilterCollectionGuids.Contains(clientServerFilterGuid))
			{
				FilterCollectionGuids.Add(clientServerFilterGuid);
			}

			if (!FilterCollectionGuids.Contains(computerFilterGuid))
			{
				FilterCollectionGuids.Add(computerFilterGuid);
			}
		}
		#endregion

		/// <summary>
		/// The presentation the policy offers the agent; a policy that has one overrides this.
		/// </summary>
		public virtual ESmaPresentation EditableSmaPresentation
		{
			get { return ESmaPresentation.Unspecified; }
		}

		protected ESmaPresentation ActiveSmaPresentation
		{
			get { return EditableSmaPresentation; }
		}

		#region Hints
		/// <summary>
		///	Gets the string used in ItemReferenceCollection objects to identify references between
		///	this item and a CollectionItem when the relationship is the that the Policy gets
		///	applied to the Collection.
		///	</summary>
		[Obsolete("Use the 'ResourceTargets' property on the IScopeConsumer interface", false)]
		public static string PolicyAppliesToCollectionHint
		{
			get
			{
				return @"PolicyAppliesToCollection";
			}
		}

		/// <summary>
		///	Gets the string used in ItemReferenceCollection objects to identify references between
		///	this item and a ResourceTarget (private ) when the relationship is the that the resource target gets
		///	applied to this policy.
		///	</summary>
		private static string PrivateResourceTargetHint
		{
			get
			{
				return @"PrivateResourceTarget";
			}
		}
		#endregion

		#region IItemClientConfig Members
		public virtual String GetConfigXml(Guid resourceGuid)
		{
			if (!Enabled)
			{
				return string.Empty;
			}

			if (resourceGuid == Guid.Empty)
			{
				throw new ArgumentException("Unable to get the client configuration - the resourceGuid cannot be empty", "resourceGuid");
			}

			System.IO.StringWriter			stringWriter	= new System.IO.StringWriter();
			System.Xml.XmlTextWriter		xmlBuilder		= new System.Xml.XmlTextWriter(stringWriter);

			xmlBuilder.Formatting	= System.Xml.Formatting.Indented;

			xmlBuilder.WriteStartElement("Policy");

			//Start Policy Element
			xmlBuilder.WriteAttributeString("guid", this.Guid.ToString("B").ToUpper());
			xmlBuilder.WriteAttributeString("name", this.Name);
			xmlBuilder.WriteAttributeString("version", System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString());

			//Get the rest of the data from the child
			this.OnBuildClientConfigXml(resourceGuid, xmlBuilder);

			//End Policy Element
			xmlBuilder.WriteEndElement();

			return stringWriter.ToString();
		}

		public virtual bool ResourceSpecific
		{
			get
			{
				return false;
			}
		}

		public virtual bool CacheConfigXml
		{
			get
			{
				return true;
			}
		}

		public virtual String GetConfigXml(Guid resourceGuid, String requestXml)
		{
			if (!Enabled)
			{
				return string.Empty;
			}
			if (Guid.Empty == resourceGuid)
			{
				throw new ArgumentException("Unable to get the client configuration - the resourceGuid cannot be empty", "resourceGuid");
			}

			System.IO.StringWriter			stringWriter	= new System.IO.StringWriter();
			System.Xml.XmlTextWriter		xmlBuilder		= new System.Xml.XmlTextWriter(stringWriter);

			xmlBuilder.Formatting	= System.Xml.Formatting.Indented;

			xmlBuilder.WriteStartElement("Policy");

			//Start Policy Element
			xmlBuilder.WriteAttributeString("guid", this.Guid.ToString("B").ToUpper());
			xmlBuilder.WriteAttributeString("name", this.Name);
			xmlBuilder.WriteAttributeString("version", System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString());
			System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
			doc.XmlResolver = null;
			doc.LoadXml(requestXml);
			//Get the rest of the data from the child
			this.OnBuildClientConfigXml2(resourceGuid, doc.DocumentElement, xmlBuilder);

			//End Policy Element
			xmlBuilder.WriteEndElement();

			return stringWriter.ToString();
		}
		#endregion

		#region Implementation
		/// <summary>
		///	Gets the collection item references that this policy applies to.
		///	</summary>
		[Obsolete("Use the 'ResourceTargets' property on the IScopeConsumer interface", false)]
		public ItemReferenceCollection
		AppliesToCollections
		{
			get
			{
				return References[PolicyAppliesToCollectionHint];
			}

			set
			{
				References[PolicyAppliesToCollectionHint] = value;
			}
		}

		#endregion

		#region Overrideables
		/// <summary>
		///	Returns the xml used to configure a client (agent) for this item.
		///	</summary>
		[Obsolete("5_5 xml support has been removed. This function has been changed to throw an exception.")]
		protected override void
		OnFromLegacyXml(System.Xml.XmlNode itemNode)
		{
			throw new NotSupportedException("5.5 item xml is no longer supported.");
		}

		/// <summary>
		///	Deriving classes should override this and add any needed client configuration xml to the
		///	xmlBuilder.
		///	</summary>
		///	<param name="workstationGuid">Guid of target computer.</param>
		///	<param name="xmlBuilder">Xml Builder to write client settings to.</param>
		public virtual void
		OnBuildClientConfigXml(Guid workstationGuid, System.Xml.XmlTextWriter xmlBuilder)
		{
		}

		/// <summary>
		///	Deriving classes should override this and add any needed client configuration xml to the
		///	xmlBuilder. This is the expanded version of OnBuildClientConfigXml
		///	</summary>
		///	<param name="workstationGuid">Guid of target computer.</param>
		///	<param name="requestDocumentElement">The RequestClientSettings element from the agent.</param>
		///	<param name="xmlBuilder">Xml Builder to write client settings to.</param>
		public virtual void OnBuildClientConfigXml2(Guid workstationGuid, System.Xml.XmlNode requestDocumentElement, System.Xml.XmlTextWriter xmlBuilder)
		{
			OnBuildClientConfigXml(workstationGuid, xmlBuilder);
		}

		/// <summary>
		///	When the item gets serialized, this method is called to serialize any non-standard properties
		///	since those properties are not automatically serialized.
		///	</summary>
		///	<param name="xmlBuilder">The document being constructed.  Add properties to the xml document
		///	with this parameter.</param>
		protected override void
		OnToXml(System.Xml.XmlTextWriter xmlBuilder)
		{
			base.OnToXml(xmlBuilder);

			if (m_categoryGuid != System.Guid.Empty)
			{
				xmlBuilder.WriteElementString("categoryGuid", m_categoryGuid.ToString("B"));
			}

			if (m_priority > 0)
			{
				xmlBuilder.WriteElementString("clientConfigPriority", m_priority.ToString());
			}
		}

		/// <summary>
		/// When the item is deserialized, this method is called to deserialize any non-standard properties
		/// since those properties are not automatically deserialized.
		/// </summary>
		/// <param name="itemElem">The XmlNode for the item element.</param>
		protected override void OnFromXml(System.Xml.XmlNode itemElem)
		{
			base.OnFromXml(itemElem);

			m_categoryGuid = XmlUtils.GetXmlNodeGuid(itemElem,	"categoryGuid", Guid.Empty);
			m_priority =  int.Parse(XmlUtils.GetXmlNodeText(itemElem, "clientConfigPriority", "0"));
		}

		/// <summary>
		///	Called after an item has been loaded.
		///	</summary>
		protected override void
		OnLoad()
		{
			base.OnLoad();
			LoadResourceTargets();
			LoadFilterCollectionGuids();
			ResourceConsumerSecurityHelper.Load(this);
		}

		/// <summary>
		///	Called to load the filter collectionsGuids.
		///	</summary>
		protected virtual void LoadFilterCollectionGuids()
		{
			FilterCollectionGuids.Clear();
			List<Guid> ids = DataAccessLayer<ItemDataAccessLayer>.Instance.spLoadItemFilter(Guid);
			if (ids != null)
			{
				FilterCollectionGuids.AddRange(ids);
			}
		}

		/// <summary>
		///	Called before an item is saved.
		///	</summary>
		protected override void
		OnSave(bool existingItem)
		{
			// Clear the policy caches
			TargetPolicyCache.InvalidatePolicy(m_itemGuid);
			PolicyCache.InvalidatePolicy(m_itemGuid);

			if (AppliesToCollections.Count > 0)
			{
				CreateEquivalentResourceTarget();
			}

			base.OnSave(existingItem);

			SaveResourceTargets();
			SaveFilterCollectionGuids();
			ResourceConsumerSecurityHelper.Save(this);
		}

		/// <summary>
		///	Called to save the filter collection guids
		///	</summary>

		protected virtual void SaveFilterCollectionGuids()
		{
			if (FilterCollectionGuids != null && FilterCollectionGuids.Count > 0)
			{
				List<Guid> ids = new List<Guid>(FilterCollectionGuids);
				DataAccessLayer<ItemDataAccessLayer>.Instance.spSaveItemFilter(Guid, ids);
			}
			else
			{
				DataAccessLayer<ItemDataAccessLayer>.Instance.spDeleteItemFilter(Guid);
			}
		}

		/// <summary>
		/// Creates the portal collection referenced policy, this isn't used explicitly anymore but is still pushed through so that old agents won't be affected.
		/// </summary>
		/// <returns></returns>
		private IResourceTarget CreateEquivalentResourceTarget()
		{
			bool needToSave = false;
			ResourceTarget target = null;
			if (References[PrivateResourceTargetHint].Count == 0)
			{
				target = Item.CreateInstance<ResourceTarget>();
				target.ItemAttributes = ItemAttributes.InternalUseOnly;
				target.ScopeCollectionGuid = ScopeHelper.ComputerScopeCollectionGuid;
				target.Name = string.Format("{0} *", Name);
				target.AutoGenerated =	true;
				needToSave = true;
			}
			else
			{
				Guid targetGuid = References.GetFirst(PrivateResourceTargetHint).ChildItemGuid;
				target = Item.GetItem(targetGuid, ItemLoadFlags.Writeable) as ResourceTarget;
				if (target == null)
				{
					// we need to create a new target.
					target = Item.CreateInstance<ResourceTarget>();
					target.ItemAttributes = ItemAttributes.InternalUseOnly;
					target.ScopeCollectionGuid = ScopeHelper.ComputerScopeCollectionGuid;
					target.Name = string.Format("{0} *", Name);
					target.AutoGenerated = true;
					needToSave = true;

					References.ClearReferences(PrivateResourceTargetHint);
					ResourceTargetList tmpTargetList = new ResourceTargetList();
					foreach (Guid tmpGuid in ResourceTargets.Keys)
					{
						if (tmpGuid != targetGuid)
							tmpTargetList.Add(tmpGuid);
					}
					this.ResourceTargets = tmpTargetList;
				}
			}
			target.Filters.Clear();

			bool first = true;
			foreach (ItemReference item in AppliesToCollections)
			{
				ResourceCollectionTargetFilter targetFilter = new ResourceCollectionTargetFilter(first ? ResourceTargetOperation.Union : ResourceTargetOperation.Except, item.ChildItemGuid, Guid.NewGuid());
				target.Filters.Add(targetFilter);
				first = false;
			}

			if (needToSave)
			{
				target.Create(ProductGuid);
				ResourceTargets.Add(target.Guid);
				References.Add(target.Guid, PrivateResourceTargetHint, ItemReferenceType.RelatedChild);
			}
			else
			{
				target.Save();
			}
			return target;
		}

		/// <summary>
		///	Save the resource targets the policy is applied to - RemoveDeleted anything unused.
		///	</summary>
		private void SaveResourceTargets()
		{
			List<Guid> targets = new List<Guid>();
			foreach (Guid t in ResourceTargets.Keys)
			{
				try
				{
					TargetPolicyCache.InvalidateTarget(t);
				} catch(Exception e)
				{
					EventLog.ReportInfo("Failed to invalidate collection policy cache for item: "+ this.m_itemGuid.ToString() +" : "+ e.Message);
				}

				targets.Add(t);
			}

			ScopeConsumerHelper.UpdateAppliedResourceTargets(m_itemGuid, targets);
		}

		/// <summary>
		///	Called when the item is deleted; removes the applied resource targets and clears the policy caches.
		///	</summary>
		protected override void
		OnDelete()
		{
			ScopeConsumerHelper.RemoveAllAppliedResourceTargets(m_itemGuid);

			base.OnDelete();

			PolicyCache.InvalidatePolicy(m_itemGuid);
			TargetPolicyCache.InvalidatePolicy(m_itemGuid);
		}

		/// <summary>
		///	Called before the item is imported; reads the resource targets, required permissions
		///	and filter collections from the item xml.
		///	</summary>
		///	<param name="itemNode">The node for the item element.</param>
		protected override void
		OnPreImport(System.Xml.XmlNode itemNode)
		{
			base.OnPreImport(itemNode);

			bool targetsEditable = false;
			if (SerializationContext.IsScope(new SerializationScope[] { SerializationScope.Hierarchy })
				&& ItemHelper.IsHierarchyEditableProperty(this, "ResourceTargets")
				&& ItemHelper.IsHierarchyEditablePropertyEnabled(itemNode, "ResourceTargets",
					ItemHelper.GetHierarchyEditablePropertyDefaultValue(this, "ResourceTargets")))
			{
				targetsEditable = true;
			}

			Guid importedGuid = XmlUtils.GetXmlNodeGuid(itemNode, "//item/@guid");
			bool newItem = !Item.ItemExists(importedGuid);

			if (newItem || !targetsEditable)
			{
				ResourceTargets.Clear();
				XmlNodeList targetNodes = itemNode.SelectNodes("resourceTargets/resourceTarget");
				if (targetNodes != null && targetNodes.Count > 0)
				{
					lock (ResourceTargets)
					{
						foreach (XmlNode targetNode in targetNodes)
						{
							XmlAttribute guidAttribute = targetNode.Attributes["guid"];
							if (guidAttribute != null)
							{
								Guid targetGuid = new Guid(guidAttribute.Value);
								if (!ResourceTargets.Keys.Contains(targetGuid))
									ResourceTargets.Add(targetGuid);
							}
						}
					}
				}
			}

			XmlNode permissionsNode = itemNode.SelectSingleNode("requiredPermissions");
			if (permissionsNode != null)
			{
				RequiredPermissions.Clear();
				foreach (XmlNode permissionNode in permissionsNode.ChildNodes)
				{
					try
					{
						RequiredPermissions.Add(new Guid(permissionNode.Attributes["guid"].Value));
					}
					catch
					{
						// skip entries without a valid guid
					}
				}
			}

			FilterCollectionGuids.Clear();
			XmlNodeList filterNodes = itemNode.SelectNodes("filterCollections/filterCollection");
			foreach (XmlNode filterNode in filterNodes)
			{
				XmlAttribute guidAttribute = filterNode.Attributes["guid"];
				if (guidAttribute != null)
				{
					FilterCollectionGuids.Add(new Guid(guidAttribute.Value));
				}
				else if (!string.IsNullOrEmpty(filterNode.InnerText))
				{
					FilterCollectionGuids.Add(new Guid(filterNode.InnerText));
				}
			}
		}

		/// <summary>
		///	When the item gets deseriailzed, this method is called to deserialize any non-standard properties
		///	since those properties are not automatically deserialized.
		///	</summary>
		///	<param name="itemNode">The node for the item element.</param>
		protected override void
		OnImport(System.Xml.XmlNode itemNode)
		{
			base.OnImport(itemNode);

			// Clear the policy caches
			PolicyCache.InvalidatePolicy(m_itemGuid);
			TargetPolicyCache.InvalidatePolicy(m_itemGuid);

			if(this.AppliesToCollections.Count > 0)
				this.Save();
		}

		/// <summary>
		///	When the item gets serialized, this method is called to serialize any non-standard properties
		///	since those properties are not automatically serialized.
		///	</summary>
		///	<param name="xmlBuilder">The document being constructed.  Add properties to the xml document
		///	with this parameter.</param>
		protected override void
		OnExport(System.Xml.XmlTextWriter xmlBuilder)
		{
			base.OnExport(xmlBuilder);
			if (ResourceTargets.Count > 0)
			{
				xmlBuilder.WriteStartElement("resourceTargets");
				foreach (Guid key in ResourceTargets.Keys)
				{
					xmlBuilder.WriteStartElement("resourceTarget");
					xmlBuilder.WriteAttributeString("guid",key.ToString());
					xmlBuilder.WriteEndElement();
				}
				xmlBuilder.WriteEndElement();
			}

			if (RequiredPermissions.Count > 0)
			{
				xmlBuilder.WriteStartElement("requiredPermissions");
				foreach (Guid key in RequiredPermissions)
				{
					xmlBuilder.WriteStartElement("permission");
					xmlBuilder.WriteAttributeString("guid",key.ToString());
					xmlBuilder.WriteEndElement();
				}
				xmlBuilder.WriteEndElement();
			}

			if (FilterCollectionGuids.Count > 0)
			{
				xmlBuilder.WriteStartElement("filterCollections");
				foreach (Guid key in FilterCollectionGuids)
				{
					xmlBuilder.WriteElementString("filterCollection", key.ToString("B"));
				}
				xmlBuilder.WriteEndElement();
			}
		}

		#endregion Overrideables

		#region Implementation

		/// <summary>
		///	Retrieves the list of resource targets from the database and if they
		///	are not loaded, loads them and adds them to the resource targets list.
		///	</summary>
		private void
		LoadResourceTargets()
		{
			lock (ResourceTargets)
			{
				IList<Guid> currentTargetGuids = ScopeConsumerHelper.LoadAppliedResourceTargets(this.m_itemGuid);
				foreach (Guid guid in currentTargetGuids)
				{
					if (!ResourceTargets.Keys.Contains(guid))
						ResourceTargets.Add(guid);
				}
			}
		}
		#endregion

		#region Properties
		public const string NameOfResourceTargetsHep = "ResourceTargets";

		/// <summary>
		///	Gets/sets the collection of computer groups (resource targets) to which this item is applied.
		///	Policies only apply to Computers/CollectionItems.
		///	</summary>
		[HierarchyEditable("ResourceTargets")]
		public IResourceTargetList ResourceTargets
		{
			get
			{
				if (m_targets == null)
				{
					m_targets = new ResourceTargetList();
				}
				return m_targets;
			}
			set
			{
				m_targets = value;
			}
		}

		/// <summary>
		/// Category Id
		/// </summary>
		public Guid
		CategoryGuid
		{
			get
			{
				return m_categoryGuid;
			}

			set
			{
				m_categoryGuid = value;
			}
		}

		/// <summary>
		/// This will return the priority value for this policy.
		/// </summary>
		/// <value><see cref="int"/> priority value.</value>
		public int PolicyPriority
		{
			get
			{
				return m_priority;
			}
			set
			{
				m_priority = value;
			}
		}

		/// <summary>
		/// Guids of the filter resource collections this policy is applied to.
		/// </summary>
		public GuidCollection FilterCollectionGuids
		{
			get
			{
				if (m_filterGuids == null)
				{
					m_filterGuids = new GuidCollection();
				}
				return m_filterGuids;
			}
			set
			{
				m_filterGuids = value;
			}
		}


		#endregion Properties

		#region IScopeConsumer Members

		/// <summary>
		/// Resolves the scope collections.
		/// </summary>
		/// <returns></returns>
		public Brareza.NS.Scoping.IResourceList ResolveResources()
		{
			return TargetHelper.EvaluateScopeConsumer(this);
		}

		#endregion IScopeConsumer Members

		#region Required Permissions

		/// <summary>
		/// The set of permissions a user needs on a resource target in order for the
		/// item to be applied to it.
		/// </summary>
		public virtual Brareza.Common.Collections.Generic.ISet<Guid> RequiredPermissions
		{
			get
			{
				if (m_requiredPermissions == null)
				{
					m_requiredPermissions = new Set<Guid>(
						new Guid[]{SecurityPermissionConstant.Read});
				}
				return m_requiredPermissions;
			}
		}

		#endregion Required Permissions
	}
}
