/*
 * Narrows a set of tree node ids by item class. The entity ids of the non-folder nodes go to the
 * data access layer with the configured class guids, and the guid set that comes back decides
 * which nodes are returned. The class guids, the include-inherited-classes flag and the
 * inheritable flag come from a constructor or from FromXml. ToXml writes them back in the same
 * element layout that FromXml reads, dropping the assembly version while serialization is hashing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Brareza.Common.Collections.Generic;
using Brareza.Diagnostics.Utility;
using Brareza.NS.DataAccessLayer;
using Brareza.NS.ItemManagement.DataAccessLayer;
using Brareza.NS.Serialization;

namespace Brareza.NS.Tree.Filters
{
    /// <summary>
    /// Filters tree nodes based on item classes 
    /// </summary>
    public class ItemClassesTreeFilter : ITreeFilter
    {
        /// <summary>
        /// Stays null after the parameterless constructor until FromXml loads it; while null,
        /// Filter returns an empty set.
        /// </summary>
        private Set<Guid> _itemClasses;
        /// <summary>
        /// True unless a constructor or FromXml sets it; FromXml also falls back to true when the
        /// attribute is absent.
        /// </summary>
        private bool _includeInheritedClasses = true;
        private bool _inheritable;

        public ItemClassesTreeFilter() { }
        public ItemClassesTreeFilter(IEnumerable<Guid> itemClasses) : this()
        {
            _itemClasses = new Set<Guid>(itemClasses);
        }
        public ItemClassesTreeFilter(IEnumerable<Guid> itemClasses, bool includeInheritedClasses) : this(itemClasses)
        {
            _includeInheritedClasses = includeInheritedClasses;
        }
        /// <summary>
        /// Does not chain to the other constructors, so _inheritable stays false; an ICollection
        /// argument resolves to this overload rather than the IEnumerable one.
        /// </summary>
        public ItemClassesTreeFilter(ICollection<Guid> itemClasses, bool includeInheritedClasses)
        {
            _itemClasses = new Set<Guid>(itemClasses);
            _includeInheritedClasses = includeInheritedClasses;
        }
        public ItemClassesTreeFilter(IEnumerable<Guid> itemClasses, bool includeInheritedClasses, bool inheritable) : this(itemClasses, includeInheritedClasses)
        {
            _inheritable = inheritable;
        }

        public Brareza.Common.Collections.Generic.ISet<TreeNodeId> Filter(Brareza.Common.Collections.Generic.ISet<TreeNodeId> nodes, TreeFragment tree)
        {
            // A missing or empty class list gives an empty result, not the input unchanged.
            if(nodes == null || _itemClasses == null || _itemClasses.Count == 0)
            {
                return new Set<TreeNodeId>();
            }
            
            // Folder nodes are left out of the query; tree.NodeLookup must hold an entry for every
            // id in nodes, here and in the loop below.
            Set<Guid> matches = DataAccessLayer<ItemHelperDal>.Instance.spFilterNonResourceItemGuidsByClassGuidsIEnumerable(nodes.Where(n => ! tree.NodeLookup[n].IsFolder).Select(n => n.EntityId), _itemClasses, _includeInheritedClasses);
            
            // Initial capacity is capped at 128 however large the input is.
            Set<TreeNodeId> nodesFiltered = new Set<TreeNodeId>(Math.Min(128, nodes.Count));
            foreach(TreeNodeId nodeId in nodes)
            {
                // A node is kept only when it is not a folder and its entity id is absent from
                // matches; e.g. nodes {A folder, B, C} with matches {B} gives {C}.
                if(! tree.NodeLookup[nodeId].IsFolder && !matches.Contains(nodeId.EntityId))
                {
                    nodesFiltered.Add(nodeId);
                }
            }

            return nodesFiltered;
        }

        public bool Inheritable
        {
            get
            {
                return _inheritable;
            }
        }


        public void FromXml(XmlNode node)
        {
            // Read before the itemClasses check, so it is set even when that check returns early.
            _inheritable = XmlHelper.GetAttrBool(node, "inheritable", false);

            XmlNode classesNode = node.SelectSingleNode("itemClasses");
            if (classesNode == null)
            {
                // Without an itemClasses element, the existing class list and include flag are
                // kept as they were.
                return;
            }

            _includeInheritedClasses = XmlHelper.GetAttrBool(classesNode, "includeInheritedClasses", true);

            XmlNodeList classNodes = classesNode.SelectNodes("itemClass");
            if (classNodes == null) return;

            // Replaces any earlier list; with no itemClass children the list is empty and Filter
            // returns nothing.
            _itemClasses = new Set<Guid>(classNodes.Count);
            foreach (XmlNode classNode in classNodes)
            {
                Guid guid = XmlHelper.GetAttrGuid(classNode, "guid");
                // Entries with an empty guid are skipped.
                if (guid != Guid.Empty)
                {
                    _itemClasses.Add(guid);
                }
            }
        }

        public void ToXml(XmlWriter xmlBuilder, string nodeName)
        {
            // <nodeName type_name="Brareza.NS.Tree.Filters.ItemClassesTreeFilter" type_assembly="...">
            xmlBuilder.WriteStartElement(nodeName);
            xmlBuilder.WriteAttributeString("type_name", GetType().FullName);
            xmlBuilder.WriteAttributeString("type_assembly", GetAssemblyName(GetType().Assembly.GetName().FullName, SerializationContext.IsHashing()));
            xmlBuilder.WriteAttributeString("inheritable", Inheritable.ToString());

            // <itemClasses includeInheritedClasses="True">
            xmlBuilder.WriteStartElement("itemClasses");
            xmlBuilder.WriteAttributeString("includeInheritedClasses", _includeInheritedClasses.ToString());

            // A null class list still writes an itemClasses element, only with no children.
            foreach (Guid guid in _itemClasses ?? Enumerable.Empty<Guid>())
            {
                // <itemClass guid="{...}>
                xmlBuilder.WriteStartElement("itemClass");
                // Format "B" wraps the guid in braces.
                xmlBuilder.WriteAttributeString("guid", guid.ToString("B"));
                xmlBuilder.WriteEndElement();
            }
             
            xmlBuilder.WriteEndElement();
            xmlBuilder.WriteEndElement();
        }

        private static string GetAssemblyName(string assemblyType, bool hashing)
        {
            try
            {
                // Outside hashing the full name is returned unchanged.
                if (string.IsNullOrEmpty(assemblyType) || !hashing)
                {
                    return assemblyType;
                }

                List<string> assemblyComponents = new List<string>(assemblyType.Split(new[] {", "}, StringSplitOptions.RemoveEmptyEntries));
                // Only a four-part name (name, version, culture, public key token) is handled;
                // index 1, the version, is removed below, so "Lib, Version=…, Culture=neutral,
                // PublicKeyToken=null" becomes "Lib, Culture=neutral, PublicKeyToken=null".
                if (assemblyComponents.Count != 4)
                {
                    return assemblyType;
                }

                // remove the version
                assemblyComponents.RemoveAt(1); 

                // Create and return the Assembly Name
                return string.Join(", ", assemblyComponents.ToArray());
            }
            catch
            {
                // Any exception also returns the input unchanged.
                return assemblyType;
            }
        }
    }
}
