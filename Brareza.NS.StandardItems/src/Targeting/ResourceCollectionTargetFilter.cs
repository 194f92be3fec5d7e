using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Xml;
using Brareza.NS;
using Brareza.NS.DataAccessLayer;
using Brareza.NS.ItemManagement;
using Brareza.NS.ItemManagement.DelayLoad;
using Brareza.NS.Targeting;
using Brareza.Common;
using Brareza.NS.ResourceManagement;
using Brareza.NS.ContextManagement;
using Brareza.NS.Scoping;
using Brareza.NS.StandardItems.Collection.DataAccessLayer;
using Brareza.NS.StandardItems.Collection.Scoping;
using Brareza.NS.StandardItems.Collection;
using Brareza.NS.StandardItems.Targeting.DataAccessLayer;

namespace Brareza.NS.StandardItems.Targeting
{
	using Resource = Brareza.NS.ResourceManagement.Resource;
	/// <summary>
	/// Class used to hold any non-internal resource filters to be used in a target.
	/// </summary>
	[Serializable]
	public class ResourceCollectionTargetFilter : TargetFilter
	{
		/// <summary>
		/// Guid.Empty means no collection has been set; CheckRequirements rejects it.
		/// </summary>
		private Guid m_resourceCollectionGuid = Guid.Empty;

		#region Constructors

		/// <summary>
		/// Default constructor
		/// </summary>
		public ResourceCollectionTargetFilter(ResourceTargetOperation operation) : base(operation)
		{ }

		/// <summary>
		/// Secondary constructor, taking in a filter guid
		/// </summary>
		public ResourceCollectionTargetFilter(ResourceTargetOperation operation, Guid filterGuid) : base(operation, filterGuid)
		{ }

		/// <summary>
		/// Tertiary constructor, taking in a resource collection guid
		/// </summary>
		public ResourceCollectionTargetFilter(ResourceTargetOperation operation, Guid resourceCollectionGuid, Guid filterGuid) : base(operation, filterGuid)
		{
			m_resourceCollectionGuid = resourceCollectionGuid;
		}


		/// <summary>
		/// Quarternary constructor, taking in an IResourceCollection object
		/// </summary>
		/// <param name="operation">Operator - either include or exclude</param>
		/// <param name="resourceCollection">Resource collection</param>
		/// <param name="filterGuid">Filter guid</param>
		public ResourceCollectionTargetFilter(ResourceTargetOperation operation, IResourceCollection resourceCollection, Guid filterGuid) : base(operation, filterGuid)
		{
			// A null collection leaves the guid empty, so the filter fails CheckRequirements and
			// is not saved with a blank collection.
			if(resourceCollection != null)
			{
				m_resourceCollectionGuid = resourceCollection.Guid;
			}
		}

		/// <summary>
		/// Quarternary constructor, taking in an INSResourceCollection object
		/// </summary>
		/// <param name="operation">Operator - either include or exclude</param>
		/// <param name="resourceCollection">Resource collection</param>
		/// <param name="filterGuid">Filter guid</param>
		public ResourceCollectionTargetFilter(ResourceTargetOperation operation, INSResourceCollection resourceCollection, Guid filterGuid) : base(operation, filterGuid)
		{
			if (resourceCollection != null)
			{
				m_resourceCollectionGuid = resourceCollection.Guid;
			}
		}

		#endregion

		#region Properties

		/// <summary>
		/// The guid of the resource collection that is used in filtering
		/// </summary>
		public Guid ResourceCollectionGuid
		{
			get
			{
				return m_resourceCollectionGuid;
			}
			set
			{
				m_resourceCollectionGuid = value;
			}
		}

		/// <summary>
		/// Returns the filter type
		/// </summary>
		public override Brareza.NS.Targeting.TargetFilterType Type
		{
			get
			{
				return TargetFilterType.ResourceCollection;
			}
		}

		#endregion

		#region Methods

		/// <summary>
		/// Returns a list of resources that are kept in a collection when the filter operator is
		/// ResourceTargetOperator.Include and a list of resources that are thrown out of a collection when
		/// the filter operator is ResourceTargetOperator.Exclude
		/// </summary>
		/// <returns>Returns a ResourceList object, which contains the resources that pass the filter</returns>
		public override IResourceList Evaluate()
		{
			// Filled with resource guids only; the Resource objects are loaded later, on demand.
			DelayLoadCollection<Resource> resources = new DelayLoadCollection<Resource>();
			// Any data access failure is passed on to the caller rather than yielding an empty list.
			try
			{
				List<CollectionMembershipRow> collectionMembership
					= DataAccessLayer<NSResourceCollectionDAL>.Instance.spCollectionMembershipGet(this.m_resourceCollectionGuid);

				// A null or empty membership result produces an empty ResourceList.
				if (collectionMembership != null && collectionMembership.Count > 0)
				{
					foreach (CollectionMembershipRow row in collectionMembership)
					{
						resources.Add(row.ResourceGuid);
					}
				}
			}
			catch
			{
				throw;
			}
			return new ResourceList(resources);
		}

		/// <summary>
		/// Checks requirements for a valid filter object
		/// </summary>
		internal override void CheckRequirements()
		{
			if (this.m_resourceCollectionGuid == Guid.Empty)
			{
				// Raised when the guid is still Guid.Empty, which covers both the unset case and a
				// null collection passed to a constructor.
				throw new System.NullReferenceException("The ResourceCollectionTargetFilter's resource collection guid has not been specified");
			}
		}

		/// <summary>
		/// Saves the filter to the database
		/// </summary>
		/// <param name="resourceTargetGuid">Guid of the resource target</param>
		/// <param name="offset">Order the filter is in under the resource target</param>
		internal override void Save(Guid resourceTargetGuid, int offset)
		{
			// The target row is written first, then the filter-to-collection link keyed by the
			// same FilterGuid.
			DataAccessLayer<TargetingDataAccessLayer>.Instance.spSaveResourceTarget(resourceTargetGuid, FilterGuid, (int)this.Type, (int)Operation, offset);
			DataAccessLayer<TargetingDataAccessLayer>.Instance.spSaveTargetFilterCollection(FilterGuid, ResourceCollectionGuid);
		}

		/// <summary>
		/// Loads settings for the resource collection filter
		/// </summary>
		/// <param name="operation">Operator - either include or exclude</param>
		/// <param name="resourceCollectionGuid">Guid of the resource collection</param>
		internal override void Load(ResourceTargetOperation operation, Guid resourceCollectionGuid)
		{
			// The second argument is taken as the collection guid for this filter type.
			this.m_operation = operation;
			this.m_resourceCollectionGuid = resourceCollectionGuid;
		}

		/// <summary>
		/// Load from XML node
		/// </summary>
		protected override void OnFromXml(XmlNode filterNode)
		{
			base.OnFromXml(filterNode);

			XmlNode resourceCollectionGuidNode = null;

			// The element is optional; if it is absent the current guid is kept.
			resourceCollectionGuidNode = filterNode.SelectSingleNode("resourceCollectionGuid");
			if (resourceCollectionGuidNode != null)
			{
				// The Guid constructor throws on text it cannot parse, so a malformed value aborts
				// the XML load.
				this.ResourceCollectionGuid = new Guid(resourceCollectionGuidNode.InnerText);
			}
		}

		/// <summary>
		/// Write to XML
		/// </summary>
		protected override void OnToXml(XmlTextWriter xmlBuilder)
		{
			base.OnToXml(xmlBuilder);
			// Written in "B" format, with braces, which the Guid constructor in OnFromXml accepts
			// again.
			xmlBuilder.WriteElementString("resourceCollectionGuid", this.ResourceCollectionGuid.ToString("B"));
		}

		#endregion
	}
}
