using System;
using System.Xml;
using Brareza.Common;
using Brareza.NS.DataAccessLayer;
using Brareza.NS.ItemManagement;
using Brareza.NS.StandardItems.Targeting.DataAccessLayer;
using Brareza.NS.Targeting;
using Brareza.NS.Scoping;
using Brareza.NS.StandardItems.Collection.Scoping;

namespace Brareza.NS.StandardItems.Targeting
{
    /// <summary>
    /// Implements the Scope Collection Target Filter
    /// </summary>
    [Serializable()]
    public class ScopeCollectionTargetFilter : TargetFilter
    {
        #region Private Variables
        /// <summary>
        /// Only one of m_scopeCollection and m_scopeSet is consulted at a time;
        /// m_scopeCollectionInUse selects which, and the other may still hold a stale earlier
        /// value.
        /// </summary>
        private DelayLoadIScopeCollection m_scopeCollection = null;
        private DelayLoadIScopeSet m_scopeSet = null;
        /// <summary>
        /// Starts true so that a filter with nothing assigned reports Guid.Empty from the scope
        /// collection branch and fails CheckRequirements on the collection check.
        /// </summary>
        private bool m_scopeCollectionInUse = true;

        #endregion

        #region Construction

        /// <summary>
        /// Constructor: Takes in the operation to create this filter with.
        /// </summary>
        /// <param name="operation"></param>
        public ScopeCollectionTargetFilter(ResourceTargetOperation operation)
            : base(operation)
        {
        }

        /// <summary>
        /// Constructor: Takes in the operation and the filter guid to create this filter with.
        /// </summary>
        /// <param name="operation"></param>
        /// <param name="filterGuid"></param>
        public ScopeCollectionTargetFilter(ResourceTargetOperation operation, Guid filterGuid)
            : base(operation, filterGuid)
        {
        }

        /// <summary>
        /// Constructor: Takes in the operation, the scope collection guid, and the filter guid to create this filter with.
        /// </summary>
        /// <param name="operation"></param>
        /// <param name="scopeCollectionGuid"></param>
        /// <param name="filterGuid"></param>
        public ScopeCollectionTargetFilter(ResourceTargetOperation operation, Guid scopeCollectionGuid, Guid filterGuid)
            : base(operation, filterGuid)
        {
            ScopeCollectionGuid = scopeCollectionGuid;
        }

        /// <summary>
        /// Constructor: Takes in the operation and the scope collection to create this filter with.
        /// </summary>
        /// <param name="operation"></param>
        /// <param name="scopeCollection"></param>
        public ScopeCollectionTargetFilter(ResourceTargetOperation operation, IScopeCollection scopeCollection)
            : base(operation)
        {
            ScopeCollectionGuid = scopeCollection.Guid;
        }

        /// <summary>
        /// Constructor: Takes in operation, scopeCollection, and the filter guid to create this filter with.
        /// </summary>
        /// <param name="operation"></param>
        /// <param name="scopeCollection"></param>
        /// <param name="filterGuid"></param>
        public ScopeCollectionTargetFilter(ResourceTargetOperation operation, IScopeCollection scopeCollection, Guid filterGuid)
            : base(operation, filterGuid)
        {
            ScopeCollectionGuid = scopeCollection.Guid;
        }

        #endregion

        #region Public Functions

        /// <summary>
        /// Gets the filter type
        /// </summary>
        public override TargetFilterType Type
        {
            get { return TargetFilterType.ScopeCollection; }
        }

        /// <summary>
        /// Gets or sets the scope collection guid. The guid may identify either a scope collection or a scope set.
        /// </summary>
        public Guid ScopeCollectionGuid
        {
            // Returns Guid.Empty when the active holder has never been set, so callers cannot tell
            // "unset" from an explicit empty value.
            get
            {
                if (m_scopeCollectionInUse)
                {
                    if (m_scopeCollection == null)
                    {
                        return Guid.Empty;
                    }
                    return m_scopeCollection.Guid;
                }
                else
                {
                    if (m_scopeSet == null)
                    {
                        return Guid.Empty;
                    }
                    return m_scopeSet.Guid;
                }
            }
            set
            {
                // Guid.Empty is silently ignored rather than clearing the filter, so a previously
                // assigned collection or set stays in place.
                if (value != Guid.Empty)
                {
                    // The item's base class guids decide whether the value names a scope
                    // collection or a scope set; an unknown guid or one of another class is
                    // rejected.
                    GuidCollection guids = ItemHelper.GetItemBaseClassGuids(value);
                    if (guids != null && guids.Count > 0)
                    {
                        // Scope collection is tested first, so a guid whose classes include both
                        // types is always treated as a collection.
                        if (guids.Contains(typeof(ScopeCollection).GUID))
                        {
                            // Assigning the scope in use again leaves Dirty and the loaded holder
                            // untouched; a different guid replaces the holder and marks the filter
                            // dirty.
                            if (!m_scopeCollectionInUse || m_scopeCollection == null || m_scopeCollection.Guid != value)
                            {
                                Dirty = true;
                                // Loading is delayed and shallow, so the item is not read here;
                                // only its guid is kept until something asks for more.
                                m_scopeCollection = new DelayLoadIScopeCollection(value, ItemLoadFlags.Shallow);
                                m_scopeCollectionInUse = true;
                            }
                        }
                        else if (guids.Contains(typeof(ScopeSet).GUID))
                        {
                            if (m_scopeCollectionInUse || m_scopeSet == null || m_scopeSet.Guid != value)
                            {
                                Dirty = true;
                                m_scopeSet = new DelayLoadIScopeSet(value, ItemLoadFlags.Shallow);
                                // Switching to a set keeps any old m_scopeCollection object, but
                                // the getter, Evaluate and CheckRequirements ignore it while this
                                // flag is false.
                                m_scopeCollectionInUse = false;
                            }
                        }
                        else
                        {
                            throw new InvalidResourceTargetException("The specified ScopeCollectionGuid is invalid");
                        }
                    }
                    else
                    {
                        throw new InvalidResourceTargetException("The specified ScopeCollectionGuid is invalid");
                    }
                }
            }
        }

        /// <summary>
        /// Evaluates the scope collection filter to return a list of resources.
        /// </summary>
        /// <returns></returns>
        public override IResourceList Evaluate()
        {
            // Assumes CheckRequirements has passed; if the active holder is null this throws a
            // NullReferenceException.
            Guid id;
            if (m_scopeCollectionInUse)
            {
                id = m_scopeCollection.Guid;
            }
            else
            {
                id = m_scopeSet.Guid;
            }
            // Membership is inherited through the scope hierarchy and limited by the trustees of
            // the owning target, so the same filter can yield different resources for different
            // targets.
            return ScopeHelper.GetInheritedMembership(id, this.OwningTargetTrustees);
        }

        /// <summary>
        /// Checks to make sure that the prerequisite member variables have been initialized.
        /// </summary>
        internal override void CheckRequirements()
        {
            if (m_scopeCollectionInUse)
            {
                if (m_scopeCollection == null)
                    throw new NullReferenceException("The ScopeCollectionTargetFilter's scope collection has not been specified");

                if (m_scopeCollection.Guid == Guid.Empty)
                    throw new NullReferenceException("The ScopeCollectionTargetFilter's scope collection guid has not been specified");
            }
            else
            {
                if (m_scopeSet == null)
                    throw new NullReferenceException("The ScopeCollectionTargetFilter's scope collection has not been specified");

                if (m_scopeSet.Guid == Guid.Empty)
                    throw new NullReferenceException("The ScopeCollectionTargetFilter's scope collection guid has not been specified");
            }
        }

        /// <summary>
        /// Saves this member to the database.
        /// </summary>
        /// <param name="resourceTargetGuid"></param>
        /// <param name="offset"></param>
        internal override void Save(Guid resourceTargetGuid, int offset)
        {
            // The filter row is written first with its type, operation and position within the
            // target, then its scope guid is stored against the filter guid.
            DataAccessLayer<TargetingDataAccessLayer>.Instance.spSaveResourceTarget(resourceTargetGuid, this.FilterGuid,
                                                                 (int)this.Type, (int)this.Operation, offset);
            DataAccessLayer<TargetingDataAccessLayer>.Instance.spSaveTargetFilterCollection(this.FilterGuid,
                                                         this.ScopeCollectionGuid);
        }

        #endregion

        #region Public/Private/Protected Functions

        /// <summary>
        /// Loads a new filter instance from the database.
        /// </summary>
        internal override void Load(ResourceTargetOperation operation, Guid scopeCollectionGuid)
        {
            this.m_operation = operation;
            // Goes through the property setter, so a stored guid that no longer resolves to a
            // scope collection or scope set throws InvalidResourceTargetException during load.
            ScopeCollectionGuid = scopeCollectionGuid;
        }

        /// <summary>
        /// Copies data from the XML representation to the filter object.
        /// </summary>
        protected override void OnFromXml(XmlNode filterNode)
        {
            base.OnFromXml(filterNode);


            XmlNode node = null;

            // A missing element leaves the current selection unchanged; malformed text makes the
            // Guid constructor throw.
            node = filterNode.SelectSingleNode("scopeCollectionGuid");
            if (node != null)
                ScopeCollectionGuid = new Guid(node.InnerText);
        }

        /// <summary>
        /// Copies data from the filter object to the XML representation.
        /// </summary>
        protected override void OnToXml(XmlTextWriter xmlBuilder)
        {
            base.OnToXml(xmlBuilder);

            // Written in braced "B" format; an unset filter writes the empty guid, which OnFromXml
            // then ignores.
            xmlBuilder.WriteElementString("scopeCollectionGuid", this.ScopeCollectionGuid.ToString("B"));
        }

        #endregion
    }
}
