/*
 * Tree filters here pick out leaf (non-folder) nodes of a TreeFragment by their entity Guid and
 * return the picked TreeNodeIds as a set. QueryTreeFilter loads its include and exclude Guid sets
 * from SQL on its first Filter call and caches them. Its static Filter does the matching, and
 * QueryTreeFilterOnly reuses it with sets it is handed. DelayedQueryTreeFilter instead passes the
 * leaf Guids to a DelayedQueryFilter delegate and maps the Guids that come back to their nodes.
 * Only QueryTreeFilter reads and writes XML; the other two throw NotSupportedException.
 */
using System;
using Brareza.Common.Collections.Generic;
using Brareza.Diagnostics.Utility;
using Brareza.NS.DataAccessLayer;

namespace Brareza.NS.Tree.Filters
{
    /// <summary>
    /// Holds sets already computed by the caller, so no SQL runs here; a null set puts no condition
    /// on that side.
    /// </summary>
    internal sealed class QueryTreeFilterOnly : ITreeFilter
    {
        private readonly Set<Guid> _includes;
        private readonly Set<Guid> _excludes;

        public QueryTreeFilterOnly(Set<Guid> includes, Set<Guid> excludes)
        {
            _includes = includes;
            _excludes = excludes;
        }

        public QueryTreeFilterOnly(Set<Guid> includes)
            : this(includes, null) {}

        #region ITreeFilter Members

        ISet<TreeNodeId> ITreeFilter.Filter(ISet<TreeNodeId> nodes, TreeFragment tree)
        {
            return QueryTreeFilter.Filter(_includes, _excludes, nodes, tree);
        }

        /// <summary>
        /// Always inheritable; the other two classes take this flag from the constructor or from
        /// XML.
        /// </summary>
        bool ITreeFilter.Inheritable { get { return true; } }

        void ITreeFilter.FromXml(System.Xml.XmlNode node) { ThrowPersistenceNotSupported(); }
        void ITreeFilter.ToXml(System.Xml.XmlWriter xmlBuilder, string nodeName) { ThrowPersistenceNotSupported(); }

        private static void ThrowPersistenceNotSupported()
        {
            throw new NotSupportedException("Persisting query tree filters (only) is not supported.");
        }

        #endregion
    }

    public class DelayedQueryTreeFilter : ITreeFilter
    {
        private readonly DelayedQueryFilter _filter;
        private readonly bool _inheritable;

        public DelayedQueryTreeFilter() { }
        public DelayedQueryTreeFilter(DelayedQueryFilter filter, bool inheritable)
        {
            _filter = filter;
            _inheritable = inheritable;
        }

        /// <summary>
        /// Folders are skipped, so only leaf entity ids reach the delegate. lookup maps each id
        /// back to its node; if two nodes share an entity id, itemIds holds it twice while lookup
        /// keeps the later node.
        /// </summary>
        public ISet<TreeNodeId> Filter(ISet<TreeNodeId> nodes, TreeFragment tree)
        {
            System.Collections.Generic.Dictionary<Guid, TreeNodeId> lookup = new System.Collections.Generic.Dictionary<Guid, TreeNodeId>();
            System.Collections.Generic.List<Guid> itemIds = new System.Collections.Generic.List<Guid>();
            foreach (TreeNodeId id in nodes)
            {
                if(!tree.NodeLookup[id].IsFolder)
                {
                    itemIds.Add(id.EntityId);
                    lookup[id.EntityId] = id;
                }
            }
            Set<TreeNodeId> filteredIds = new Set<TreeNodeId>();
            // Each Guid the delegate returns must be one it was given, since the Dictionary
            // indexer throws KeyNotFoundException for any other.
            foreach(Guid itemId in _filter(itemIds))
            {
                filteredIds.Add(lookup[itemId]);
            }
            return filteredIds;
        }

        public bool Inheritable { get { return _inheritable; } }

        public void FromXml(System.Xml.XmlNode node) { throw new NotSupportedException("Persisting delayed query tree filters is not (currently) supported."); }
        public void ToXml(System.Xml.XmlWriter xmlBuilder, string nodeName) { throw new NotSupportedException("Persisting delayed query tree filters is not (currently) supported."); }
    }

    public class QueryTreeFilter : ITreeFilter
    {
        /// <summary>
        /// The SQL text is kept apart from the Guid sets it yields, so a query runs only when
        /// Filter first needs it.
        /// </summary>
        private string _includeSql;
        private string _excludeSql;
        private Set<Guid> _includes;
        private Set<Guid> _excludes;
        private bool _inheritable;

        public QueryTreeFilter()
        {
        }

        public QueryTreeFilter(string includeSql, string excludeSql, bool inheritable)
        {
            _includeSql = includeSql;
            _excludeSql = excludeSql;
            _inheritable = inheritable;
        }

        private void Init()
        {
            InitSet(_includeSql, ref _includes);
            InitSet(_excludeSql, ref _excludes);
        }

        /// <summary>
        /// A set that is already loaded is kept, so each query runs at most once per instance. Null
        /// or empty SQL leaves the set null, which Filter treats as no condition on that side.
        /// </summary>
        private static void InitSet(string sql, ref Set<Guid> set)
        {
            if (string.IsNullOrEmpty(sql) || set != null)
            {
                return;
            }

            set = DatabaseAbilities.ExecuteGuidSet(sql,16);
        }

        public ISet<TreeNodeId> Filter(ISet<TreeNodeId> nodes, TreeFragment tree)
        {
            Init();
            return Filter(_includes, _excludes, nodes, tree);
        }

        public bool Inheritable
        {
            get { return _inheritable; }
        }

        public void FromXml(System.Xml.XmlNode node)
        {
            _includeSql = XmlHelper.GetAttr(node, "includeSql");
            _excludeSql = XmlHelper.GetAttr(node, "excludeSql");
            // Only the SQL text and the flag are read; sets already loaded by an earlier Filter
            // call are not cleared here.
            _inheritable = XmlHelper.GetAttrBool(node, "inheritable", false);
        }

        public void ToXml(System.Xml.XmlWriter xmlBuilder, string nodeName)
        {
            // <nodeName type_name="Brareza.NS.Tree.Filters.QueryTreeFilter" type_assembly="...">
            xmlBuilder.WriteStartElement(nodeName);
            xmlBuilder.WriteAttributeString("type_name", GetType().FullName);
            // When SerializationContext reports hashing, the assembly name is written without its
            // version part (see GetAssemblyName).
            xmlBuilder.WriteAttributeString("type_assembly", GetAssemblyName(GetType().Assembly.GetName().FullName, Brareza.NS.Serialization.SerializationContext.IsHashing()));
            xmlBuilder.WriteAttributeString("includeSql", _includeSql);
            xmlBuilder.WriteAttributeString("excludeSql", _excludeSql);
            xmlBuilder.WriteAttributeString("inheritable", _inheritable.ToString());

            xmlBuilder.WriteEndElement();
        }

        /// <summary>
        /// Splits the full name on ", " and rewrites only a four-part name, dropping the second
        /// part: "Name, Version=..., Culture=..., PublicKeyToken=..." becomes "Name, Culture=...,
        /// PublicKeyToken=...". It returns the input unchanged for any other part count, a null or
        /// empty name, no hashing, or any exception.
        /// </summary>
        private static string GetAssemblyName(string assemblyType, bool hashing)
        {
            try
            {
                if (string.IsNullOrEmpty(assemblyType) || !hashing)
                {
                    return assemblyType;
                }

                System.Collections.Generic.List<String> assemblyComponents = new System.Collections.Generic.List<string>(assemblyType.Split(new[] { ", " }, StringSplitOptions.RemoveEmptyEntries));
                if (assemblyComponents.Count != 4)
                {
                    return assemblyType;
                }

                // remove the version
                assemblyComponents.RemoveAt(1);

                // Create and return the Assembly name
                return string.Join(", ", assemblyComponents.ToArray());
            }
            catch
            {
                return assemblyType;
            }
        }

        /// <summary>
        /// Only leaf nodes can be picked. A leaf is picked when includes is non-null and lacks its
        /// entity id, or excludes is non-null and holds it; if both tests hit, the set still stores
        /// the node once. With includes {A} and excludes {B}, leaves for A, B and C give {B, C}.
        /// With both sets null the result is empty.
        /// </summary>
        public static ISet<TreeNodeId> Filter(Set<Guid> includes, Set<Guid> excludes, ISet<TreeNodeId> nodes, TreeFragment tree)
        {
            Set<TreeNodeId> filtered = new Set<TreeNodeId>();
            foreach (TreeNodeId nodeId in nodes)
            {
                if (!tree.NodeLookup[nodeId].IsFolder)
                {
                    if (includes != null && !includes[nodeId.EntityId])
                    {
                        filtered[nodeId] = true;
                    }

                    if (excludes != null && excludes[nodeId.EntityId])
                    {
                        filtered[nodeId] = true;
                    }
                }
            }
            return filtered;
        }

        /// <summary>
        /// Include-only overload: picks the leaves whose entity id is absent from includes.
        /// </summary>
        public static ISet<TreeNodeId> Filter(Set<Guid> includes, ISet<TreeNodeId> nodes, TreeFragment tree)
        {
            return Filter(includes, null, nodes, tree);
        }
    }
}
