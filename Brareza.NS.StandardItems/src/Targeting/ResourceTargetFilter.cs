using System;
using System.Collections.Generic;
using System.Text;
using Brareza.Common;
using Brareza.NS.DataAccessLayer;
using Brareza.NS.Exceptions;
using Brareza.NS.ItemManagement;
using Brareza.NS.ItemManagement.DelayLoad;
using Brareza.NS.Logging;
using Brareza.NS.ResourceManagement;
using Brareza.NS.Scoping;
using Brareza.NS.StandardItems.Collection.Scoping;
using Brareza.NS.StandardItems.Targeting.DataAccessLayer;
using Brareza.NS.Targeting;
using Brareza.Reporting.DataSource;
using System.Xml;

namespace Brareza.NS.StandardItems.Targeting
{
	using Resource = Brareza.NS.ResourceManagement.Resource;
	/// <summary>
	/// A target filter that selects an explicit list of resources.
	/// </summary>
	[Serializable]
    public class ResourceTargetFilter : TargetFilter,IResourceTargetFilter
	{
		private GuidCollectionEvents m_resourceGuids = new GuidCollectionEvents();
        private object m_syncObject = new object();

        #region Constructors

        /// <summary>
        /// All public constructors end here. The initial guids are added before the handlers are
        /// attached, so building the filter does not mark it Dirty.
        /// </summary>
        private ResourceTargetFilter ( ResourceTargetOperation operation, Guid filterGuid, GuidCollection resourceGuids ) : base(operation, filterGuid)
        {
            if ( resourceGuids != null )
            {
                lock ( m_syncObject )
                {
                    this.ResourceGuids.AddRange ( resourceGuids );
                }
            }

            this.m_resourceGuids.ClearCompleteEvent += new GuidCollectionHandler ( this.ResourceGuids_MembershipChangedEvent );
            this.m_resourceGuids.InsertCompleteEvent += new GuidCollectionItemHandler ( this.ResourceGuids_InsertCompleteEvent );
            this.m_resourceGuids.SetCompleteEvent += new GuidCollectionItemSetHandler ( this.ResourceGuids_SetCompleteEvent );
            this.m_resourceGuids.RemoveEvent += new GuidCollectionItemHandler ( this.ResourceGuids_RemoveEvent );
        }

        /// <summary>
        /// Create an instance of the <see cref="ResourceTargetFilter"/> object.
        /// </summary>
        /// <param name="operation">The initial <see cref="ResourceTargetOperation">target operation</see>.</param>
        public ResourceTargetFilter ( ResourceTargetOperation operation ) : this(operation, Guid.NewGuid(), null)
        {
        }

        /// <summary>
        /// Creates an instance of the <see cref="ResourceTargetFilter"/> object.
        /// </summary>
        /// <param name="operation">The initial <see cref="ResourceTargetOperation">target operation</see>.</param>
        /// <param name="filterGuid">The <see cref="Guid"/> to use for the target filter.</param>
        public ResourceTargetFilter ( ResourceTargetOperation operation, Guid filterGuid ) : this(operation, filterGuid, null)
        {
        }

        /// <summary>
        /// Create an instance of the <see cref="ResourceTargetFilter"/> object.
        /// </summary>
        /// <param name="operation">The initial <see cref="ResourceTargetOperation">target operation</see>.</param>
        /// <param name="resourceGuids">A <see cref="GuidCollection"/> of the initial resource guids.</param>
        public ResourceTargetFilter ( ResourceTargetOperation operation, GuidCollection resourceGuids ) : this(operation, Guid.NewGuid(), resourceGuids)
        {
        }

        /// <summary>
        /// Create an instance of the <see cref="ResourceTargetFilter"/> object.
        /// </summary>
        /// <param name="operation">The initial <see cref="ResourceTargetOperation">target operation</see>.</param>
        /// <param name="resourceGuids">A <see cref="GuidCollection"/> of the initial resource guids.</param>
        /// <param name="filterGuid">The <see cref="Guid"/> to use for the target filter.</param>
        public ResourceTargetFilter ( ResourceTargetOperation operation, GuidCollection resourceGuids, Guid filterGuid ) : this(operation, filterGuid, resourceGuids)
        {
        }
        #endregion

        #region Events    
        /// <summary>
        /// Each membership change below sets Dirty, so any edit to the guid list needs saving.
        /// </summary>
        private void ResourceGuids_MembershipChangedEvent ( GuidCollection sender )
        {
            this.Dirty = true;
        }
        private void ResourceGuids_InsertCompleteEvent ( GuidCollection sender, int Index, Guid value )
        {
            this.Dirty = true;
        }
        private void ResourceGuids_SetCompleteEvent ( GuidCollection sender, int Index, Guid previousValue, Guid newValue )
        {
            this.Dirty = true;
        }
        private void ResourceGuids_RemoveEvent ( GuidCollection sender, int Index, Guid value )
        {
            this.Dirty = true;
        }
        #endregion

        #region Properties

        /// <summary>
		/// The collection of resource guids affected by this target filder.
		/// </summary>
		public GuidCollection ResourceGuids
		{
			get
			{
				return m_resourceGuids;
			}
			set
			{
			    lock(m_syncObject)
			    {
			        // Null clears the current collection and keeps its handlers.
			        if ( value == null )
			        {
			            this.m_resourceGuids.Clear ();
			        }
			        else
			        {
			            // A new wrapper instance gets no handlers of its own, so they are attached
			            // again here.
			            m_resourceGuids = new GuidCollectionEvents ( value );

			            this.m_resourceGuids.ClearCompleteEvent += new GuidCollectionHandler ( this.ResourceGuids_MembershipChangedEvent );
			            this.m_resourceGuids.InsertCompleteEvent += new GuidCollectionItemHandler ( this.ResourceGuids_InsertCompleteEvent );
			            this.m_resourceGuids.SetCompleteEvent += new GuidCollectionItemSetHandler ( this.ResourceGuids_SetCompleteEvent );
			            this.m_resourceGuids.RemoveEvent += new GuidCollectionItemHandler ( this.ResourceGuids_RemoveEvent );
			        }
			        
			        this.Dirty = true;
			    }
			}
		}
		#endregion

		#region TargetFilter Overrides
		public override TargetFilterType Type
		{
			get
			{
				return TargetFilterType.Resource;
			}
		}

		public override IResourceList Evaluate()
		{
			DelayLoadCollection<Resource> resources = new DelayLoadCollection<Resource>();
			lock(m_syncObject)
			{
				// The guids are enumerated under the same lock used by the setter, Save and the
				// XML methods.
				foreach ( Guid guid in this.m_resourceGuids )
				{
					resources.Add ( guid );
				}
			}

			return new ResourceList(resources);
		}

		internal override void CheckRequirements()
		{
			if(this.m_resourceGuids == null)
				throw new System.NullReferenceException("The ResourceTargetFilter's resource GUID collection has not been specified.");
		}

		internal override void Save(Guid resourceTargetGuid, int offset)
		{
			// The filter row is saved before its resource list.
			DataAccessLayer<TargetingDataAccessLayer>.Instance.spSaveResourceTarget(resourceTargetGuid, FilterGuid, (int)Type, (int)Operation, offset);
			// Guids are joined with commas in the default Guid format without braces, e.g. "a,b".
			// An empty list saves an empty string.
			StringBuilder guids = new StringBuilder();
			bool first = true;
			lock(m_syncObject)
			{
				foreach(Guid guid in this.ResourceGuids)
				{
					if(false == first)
					{
						guids.AppendFormat(",{0}",guid.ToString());
					}else{
						guids.Append(guid.ToString());
						first = false;
					}
				}
			}
			DataAccessLayer<TargetingDataAccessLayer>.Instance.spSaveTargetFilterResource(FilterGuid,guids.ToString());
		}

		internal override void Load(ResourceTargetOperation operation, Guid resourceGuid)
		{
			// Appends one guid per call, so loading several rows builds up the list. The handlers
			// are already attached, so each call sets Dirty.
			this.m_operation = operation;
			this.m_resourceGuids.Add(resourceGuid);
		}

		#endregion

		/// <summary>
        /// Method to construct a new target definition from XML.
        /// </summary>
        /// <remarks>Every derived class needs to handle the 'OnFromXml' with the appropriate/specific data.</remarks>
        /// <param name="filterNode">The resource target XML node</param>
        protected override void OnFromXml(XmlNode filterNode)
        {
            base.OnFromXml(filterNode);

            // A missing resources element gives an empty list, and nothing is added.
            XmlNodeList resNodes = filterNode.SelectNodes("resources/resource");

            lock(m_syncObject)
            {
                foreach ( XmlNode resourceNode in resNodes )
                {
                    // Guid parsing throws FormatException on malformed text, and guids read before
                    // it stay added.
                    Guid guid = new Guid ( resourceNode.InnerText );
                    ResourceGuids.Add ( guid );
                }
            }
        }

        /// <summary>
        /// Prepare the target definition node as XML.
        /// This node is stored in the DB. </summary>
        /// <param name="xmlBuilder">The current XML builder.</param>
        protected override void OnToXml(XmlTextWriter xmlBuilder)
        {
            base.OnToXml(xmlBuilder);

            xmlBuilder.WriteStartElement("resources");
            lock(m_syncObject)
            {
                foreach ( Guid guid in this.ResourceGuids )
                {
                    // The "B" format writes braces, which the Guid constructor in OnFromXml
                    // accepts on load.
                    xmlBuilder.WriteElementString ( "resource", guid.ToString("B") );
                }
            }
            xmlBuilder.WriteEndElement();
        }
	}
}
