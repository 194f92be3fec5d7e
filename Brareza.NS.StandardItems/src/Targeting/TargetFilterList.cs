using System;
using System.Collections.Generic;

using Brareza.NS.Targeting;

namespace Brareza.NS.StandardItems.Targeting
{
    #region TargetFilterList

    /// <summary>
    /// Summary description for TargetFilterList.
    /// </summary>
    [Serializable()]
    public class TargetFilterList : ITargetFilterList
    {
        #region Events

        /// <summary>
        /// Event that is triggered when the list has changed.
        /// </summary>
        public event TargetFilterListChangeDelegate Changed;

        #endregion


        #region Private Members

        /// <summary>
        /// All list access goes through m_lockObject, except Count, the enumerators and the bounds
        /// checks in the int indexer, which read m_filters without the lock.
        /// </summary>
        private List<ITargetFilter> m_filters = new List<ITargetFilter>();
        private ResourceTarget m_resourceTarget = null;
        private object m_lockObject = new object();

        #endregion


        #region Public Methods

        /// <summary>
        /// Default constructor
        /// </summary>
        public TargetFilterList()
        {
        }

        /// <summary>
        /// Constructor with resource target argument.
        /// </summary>
        /// <param name="target"></param>
        public TargetFilterList(ResourceTarget target)
            : this()
        {
            // Given to every TargetFilter added later, so that its OwningTargetTrustees resolve
            // against this target.
            m_resourceTarget = target;
        }

        #endregion


        #region Private Methods

        /// <summary>
        /// Marks the list as dirty.
        /// </summary>
        private bool Dirty
        {
            // Setting false does nothing; setting true raises Changed. The event is raised outside
            // the lock, except from the int indexer setter.
            set
            {
                if (value)
                {
                    if (Changed != null)
                    {
                        // mark the computer target filter as dirty
                        Changed();
                    }
                }
            }
        }

        #endregion


        #region ITargetFilterList Members

        /// <summary>
        /// Adds a target filter to the list and sets up event handlers
        /// in the process.
        /// </summary>
        /// <param name="filter"></param>
        public void Add(ITargetFilter filter)
        {
            if (filter == null)
            {
                throw new ArgumentNullException("filter", "Invalid argument passed in");
            }

            lock (m_lockObject)
            {
                m_filters.Add(filter);
            }

            // The handler is attached on every Add, so adding the same filter twice raises Changed
            // twice per filter change. Remove, RemoveAt and Clear never detach it.
            filter.Changed += new Brareza.NS.Targeting.ResourceTargetFilterChangeDelegate(Filter_Changed);

            if (filter is TargetFilter)
            {
                TargetFilter targetFilter = filter as TargetFilter;
                targetFilter.OwningTarget = m_resourceTarget;
            }

            // Raised after the filter is already in the list, so handlers see the new count.
            Dirty = true;
        }

        /// <summary>
        /// Called when the collection filter has changed.  We set the computer
        /// target to dirty as a result of the change.
        /// </summary>
        private void Filter_Changed()
        {
            Dirty = true;
        }

        /// <summary>
        /// Determines whether the specified filter is in the collection
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public bool Contains(ITargetFilter item)
        {
            bool ret;

            lock (m_lockObject)
            {
                ret = m_filters.Contains(item);
            }

            return ret;
        }

        /// <summary>
        /// Copies the filters in this list to the specified array.
        /// </summary>
        /// <param name="array">Destination array</param>
        /// <param name="arrayIndex">Start index of the destination array</param>
        public void CopyTo(ITargetFilter[] array, int arrayIndex)
        {
            lock (m_lockObject)
            {
                m_filters.CopyTo(array, arrayIndex);
            }
        }

        /// <summary>
        /// Determines the index of the specified filter.
        /// </summary>
        /// <param name="item">Filter to return the index of</param>
        /// <returns></returns>
        public int IndexOf(ITargetFilter item)
        {
            // Returns -1 when the filter is absent.
            int ret = 0;

            lock (m_lockObject)
            {
                ret = m_filters.IndexOf(item);
            }

            return ret;
        }

        /// <summary>
        /// Removes the target filter
        /// </summary>
        /// <param name="item">filter to remove</param>
        /// <returns></returns>
        public bool Remove(ITargetFilter item)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }

            bool ret = false;

            lock (m_lockObject)
            {
                ret = m_filters.Remove(item);
            }

            // Changed is raised even when nothing was removed.
            Dirty = true;

            return ret;
        }

        /// <summary>
        /// Removes the target filter at the specified index.
        /// </summary>
        /// <param name="index">index to remove</param>
        public void RemoveAt(int index)
        {
            lock (m_lockObject)
            {
                m_filters.RemoveAt(index);
            }

            Dirty = true;
        }

        /// <summary>
        /// Inserts the filter at a specific place in the list.  Sets up an event handler
        /// and marks the list as dirty.
        /// </summary>
        /// <param name="index">Index to insert the filter into</param>
        /// <param name="item">The filter to insert</param>
        public void Insert(int index, ITargetFilter item)
        {
            if (item == null)
            {
                throw new ArgumentNullException("filter", "Invalid argument passed in");
            }

            lock (m_lockObject)
            {
                m_filters.Insert(index, item);
            }

            item.Changed += new Brareza.NS.Targeting.ResourceTargetFilterChangeDelegate(Filter_Changed);

            if (item is TargetFilter)
            {
                TargetFilter targetFilter = item as TargetFilter;
                targetFilter.OwningTarget = m_resourceTarget;
            }

            Dirty = true;
        }

        /// <summary>
        /// Removes all the target filters in the list.
        /// </summary>
        public void Clear()
        {
            lock (m_lockObject)
            {
                m_filters.Clear();
            }

            Dirty = true;
        }

        /// <summary>
        /// Gets or sets a target filter in the collection.
        /// </summary>
        /// <param name="index">Index to access</param>
        /// <returns></returns>
        public ITargetFilter this[int index]
        {
            get
            {
                // Bounds are checked outside the lock, so a concurrent removal can still cause
                // List to throw.
                if (index < 0 || index >= m_filters.Count)
                {
                    throw new ArgumentOutOfRangeException("index", "The specified index is out of range.  Must be non-negative and less than the size of the collection.");
                }

                return m_filters[index];
            }
            set
            {
                if (index < 0 || index >= m_filters.Count)
                {
                    throw new ArgumentOutOfRangeException("index", "The specified index is out of range.  Must be non-negative and less than the size of the collection.");
                }

                bool setDirty = false;

                lock (m_lockObject)
                {
                    // Reference comparison only. Assigning the same instance raises no event and
                    // adds no extra handler.
                    if (m_filters[index] != value)
                    {
                        setDirty = true;
                    }

                    m_filters[index] = value;

                    if (setDirty)
                    {
                        // The handler on the replaced filter stays attached, so it can still mark
                        // this list dirty.
                        value.Changed += new ResourceTargetFilterChangeDelegate(Filter_Changed);

                        if (value is TargetFilter)
                        {
                            TargetFilter targetFilter = value as TargetFilter;
                            targetFilter.OwningTarget = m_resourceTarget;
                        }

                        Dirty = true;
                    }
                }
            }
        }

        /// <summary>
        /// Indexes into the list by GUID.
        /// </summary>
        /// <param name="filterGuid">GUID of the filter to search for.</param>
        /// <returns>The filter if found or null if not found.</returns>
        public ITargetFilter this[Guid filterGuid]
        {
            get
            {
                lock (m_lockObject)
                {
                    // Returns the first match. Guids are expected to be unique, but nothing here
                    // enforces it.
                    foreach (ITargetFilter filter in m_filters)
                    {
                        if (filter.FilterGuid == filterGuid)
                        {
                            return filter;
                        }
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Retrieves a count of the number of filters in the collection.
        /// </summary>
        public int Count
        {
            get
            {
                return m_filters.Count;
            }
        }

        #endregion

        #region IEnumerable Members

        /// <summary>
        /// Returns the enumerator for the target filters in the collection.
        /// </summary>
        /// <returns>The enumerator</returns>
        public IEnumerator<ITargetFilter> GetEnumerator()
        {
            // Enumerates the live list without the lock. Modifying the list during enumeration
            // makes List throw.
            return m_filters.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return m_filters.GetEnumerator();
        }

        #endregion

        #region ICollection Members

        /// <summary>
        /// Returns false since the collection can be modified.
        /// </summary>
        public bool IsReadOnly
        {
            get
            {
                return false;
            }
        }
        #endregion

    }

    #endregion


    #region TargetFilter

    /// <summary>
    /// Abstract base class for implementing a target filter.
    /// </summary>
    [Serializable]
    public abstract class TargetFilter : ITargetFilter
    {
        #region Events

        public event ResourceTargetFilterChangeDelegate Changed;

        #endregion


        #region Private Members

        private Guid m_filterGuid = Guid.Empty;

        #endregion


        #region Protected Members

        /// <summary>
        /// Type of operation to perform when evaluating the filter.
        /// </summary>
        protected ResourceTargetOperation m_operation = ResourceTargetOperation.Union;

        /// <summary>
        /// Filter owner
        /// </summary>
        protected ResourceTarget m_target = null;

        #endregion


        #region Constructor

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="operation">Type of operation this filter represents.</param>
        public TargetFilter(ResourceTargetOperation operation)
        {
            // Each new filter gets a fresh guid. The internal constructor keeps a given guid for
            // Load and Import.
            m_filterGuid = Guid.NewGuid();
            m_operation = operation;
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="filterGuid">The GUID to assign to the filter</param>
        /// <param name="operation">Type of operation this filter represents.</param>
        internal TargetFilter(ResourceTargetOperation operation, Guid filterGuid)
        {
            m_filterGuid = filterGuid;
            m_operation = operation;
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Whether the filter has been changed and needs to be saved.
        /// </summary>
        protected bool Dirty
        {
            set
            {
                if (value)
                {
                    // mark the filter as dirty
                    if (this.Changed != null)
                    {
                        Changed();
                    }
                }
            }
        }

        #endregion

        #region ITargetFilter Members

        /// <summary>
        /// Exposes the filter's type
        /// </summary>
        public abstract TargetFilterType Type { get; }

        /// <summary>
        /// GUID of the filter.
        /// </summary>
        public Guid FilterGuid
        {
            get { return m_filterGuid; }
        }

        /// <summary>
        /// How to combine this filter with the other filters.
        /// </summary>
        public ResourceTargetOperation Operation
        {
            get { return m_operation; }
            set
            {
                m_operation = value;
                // Raises Changed even if the value is unchanged. OnFromXml goes through this
                // setter, so an import marks the filter dirty.
                Dirty = true;
            }
        }
        
        public abstract Brareza.NS.Scoping.IResourceList Evaluate();

        /// <summary>
        /// Gets or sets the owning target for the filter.
        /// </summary>
        public ResourceTarget OwningTarget
        {
            get { return m_target; }
            set { m_target = value; }
        }

        /// <summary>
        /// Gets the target trustees.
        /// </summary>
        protected string OwningTargetTrustees
        {
            get
            {
                // Without an owning target the trustee string is empty.
                if (m_target == null)
                {
                    return string.Empty;
                }
                else
                {
                    return m_target.TrusteeMembershipsWithOwnerSid;
                }
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Creates a target filter of the specified type.
        /// </summary>
        /// <param name="type">Type of filter</param>
        /// <returns>The target filter</returns>
        public static ITargetFilter Create(TargetFilterType type)
        {
            return Create(type, Guid.NewGuid());
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Checks for the target filter's requirements.
        /// </summary>
        internal abstract void CheckRequirements();

        #endregion

        #region Private Methods

        /// <summary>
        /// Creates a filter of the specified type and GUID
        /// </summary>
        /// <param name="type">Type of filter</param>
        /// <param name="filterGuid">GUID of the filter to create</param>
        /// <returns>The filter created</returns>
        public static ITargetFilter Create(TargetFilterType type, Guid filterGuid)
        {
            switch (type)
            {
                case TargetFilterType.Scope:
                    return new ScopeCollectionTargetFilter(ResourceTargetOperation.Union, filterGuid);

                case TargetFilterType.ResourceCollection:
                    return new ResourceCollectionTargetFilter(ResourceTargetOperation.Union, filterGuid);

                case TargetFilterType.DynamicQuery:
                    return new ResourceTargetFilter(ResourceTargetOperation.Union, filterGuid);
            }
            // Types not listed above return null, so callers must check the result.
            return null;
        }

        #endregion

        /// <summary>
        /// Imports the target filter xml
        /// </summary>
        /// <param name="filterNode">Filter node</param>
        /// <param name="offset">Out argument representing the offset for this filter</param>
        /// <returns>The imported target filter or null if problems occur</returns>
        internal static ITargetFilter Import(System.Xml.XmlNode filterNode, out int offset)
        {
            if (filterNode == null)
            {
                throw new ArgumentNullException("The specified filter node is null");
            }

            // type
            System.Xml.XmlAttribute typeAttribute = filterNode.Attributes["type"];
            string typeString = string.Empty;
            if (typeAttribute != null)
            {
                typeString = typeAttribute.Value;
            }

            // type, assembly, offset, guid and operation are all required. A missing attribute
            // throws ArgumentException, and malformed offset, guid or operation text throws from
            // its parser.
            if (typeAttribute == null ||
                string.IsNullOrEmpty(typeString))
            {
                throw new ArgumentException("The filter node xml is invalid");
            }

            // assembly
            string assemblyString = string.Empty;
            typeAttribute = filterNode.Attributes["assembly"];
            if (typeAttribute != null)
            {
                assemblyString = typeAttribute.Value;
            }

            if (typeAttribute == null ||
                string.IsNullOrEmpty(assemblyString))
            {
                throw new ArgumentException("The filter node xml is invalid");
            }

            // offset
            offset = 0;
            typeAttribute = filterNode.Attributes["offset"];
            if (typeAttribute != null)
            {
                offset = int.Parse(typeAttribute.Value);
            }

            if (typeAttribute == null)
            {
                throw new ArgumentException("The filter node xml is invalid");
            }

            // guid
            Guid filterGuid = Guid.Empty;
            typeAttribute = filterNode.Attributes["guid"];
            if (typeAttribute != null)
            {
                filterGuid = new Guid(typeAttribute.Value);
            }

            if (typeAttribute == null)
            {
                throw new ArgumentException("The filter node xml is invalid");
            }

            // operation
            ResourceTargetOperation operation = ResourceTargetOperation.Intersect;
            System.Xml.XmlNode operationNode = filterNode.SelectSingleNode("operation");
            if (operationNode != null)
            {
                operation = (ResourceTargetOperation)Enum.Parse(typeof(ResourceTargetOperation), operationNode.InnerText);
            }

            if (operationNode == null)
            {
                throw new ArgumentException("The filter node xml is invalid");
            }

            // now create the object that represents the filter
            object[] constructorArgs = new object[] { operation, filterGuid };
            TargetFilter filter = null;

            Type filterType = null;

            try
            {
                // The full assembly name is tried first. Failure is swallowed and the partial-name
                // load below is used instead. The type lookup ignores case.
                filterType = System.Reflection.Assembly.Load(assemblyString).GetType(typeString, false, true);
            }
            catch
            {
                filterType = null;
            }

            if (filterType == null)
            {
                System.Reflection.Assembly filterAssembly = System.Reflection.Assembly.LoadWithPartialName(assemblyString);
                if (filterAssembly != null)
                {
                    filterType = filterAssembly.GetType(typeString, false, true);
                }
            }

            // Only concrete TargetFilter subclasses are created. They need a public (operation,
            // Guid) constructor; a missing constructor throws here.
            if (filterType != null &&
                !filterType.IsAbstract &&
                typeof(TargetFilter).IsAssignableFrom(filterType))
            {
                filter = (TargetFilter)Activator.CreateInstance(
                                    filterType,
                                    System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public,
                                    null,
                                    constructorArgs,
                                    null);
            }

            if (filter != null)
            {
                // now extract the filter information from the XML
                filter.OnFromXml(filterNode);
                return filter;
            }
            // Null is returned when the type cannot be resolved or is not a usable TargetFilter.
            return null;
        }

        /// <summary>
        /// Exports the target filter xml
        /// </summary>
        /// <param name="xmlBuilder">Xml builder</param>
        /// <param name="offset">Offset of the filter</param>
        internal void Export(System.Xml.XmlTextWriter xmlBuilder, int offset)
        {
            if (xmlBuilder == null)
            {
                throw new ArgumentNullException("xmlBuilder", "The specified argument cannot be null");
            }

            // create the xml for this filter
            xmlBuilder.WriteStartElement("targetFilter");

            // add the basic filter attributes
            xmlBuilder.WriteAttributeString("guid", this.FilterGuid.ToString("B"));
            // type, assembly, offset and guid are exactly the attributes Import requires, and
            // OnToXml writes the operation element it needs.
            xmlBuilder.WriteAttributeString("type", this.GetType().FullName);
            xmlBuilder.WriteAttributeString("assembly", this.GetType().Assembly.GetName().Name);
            xmlBuilder.WriteAttributeString("offset", offset.ToString());

            // let the target add it's own nodes
            this.OnToXml(xmlBuilder);

            // close the target filter node
            xmlBuilder.WriteEndElement();
        }

        /// <summary>
        /// Adds target filter specific xml information for this filter.
        /// </summary>
        /// <param name="xmlBuilder">Xml builder</param>
        protected virtual void OnToXml(System.Xml.XmlTextWriter xmlBuilder)
        {
            xmlBuilder.WriteElementString("operation", this.Operation.ToString());
        }

        /// <summary>
        /// Extracts the target filter specific information from the xml node representing this
        /// target filter.
        /// </summary>
        /// <param name="filterNode">Filter node</param>
        protected virtual void OnFromXml(System.Xml.XmlNode filterNode)
        {
            if (filterNode == null)
            {
                throw new ArgumentNullException("filterNode", "The specified filter node cannot be null");
            }

            System.Xml.XmlNode element = null;

            element = filterNode.SelectSingleNode("operation");
            if (element != null)
            {
                this.Operation = (ResourceTargetOperation)Enum.Parse(typeof(ResourceTargetOperation), element.InnerText);
            }
        }

        /// <summary>
        /// Saves this filter.
        /// </summary>
        /// <param name="resourceTargetGuid">GUID of the parent target to this filter.</param>
        /// <param name="offset">Order of this filter to other filters for a resource target.</param>
        internal abstract void Save(Guid resourceTargetGuid, int offset);

        /// <summary>
        /// Loads this filter
        /// </summary>
        /// <param name="operation">Filter operation</param>
        /// <param name="guid">GUID of the filter to load</param>
        internal abstract void Load(ResourceTargetOperation operation, Guid guid);
    }

    #endregion
}
