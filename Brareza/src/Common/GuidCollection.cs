using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Xml;

namespace Brareza.Common
{
    /// <summary>
    /// An ordered list of GUIDs.
    /// </summary>
    [Serializable]
    public class GuidCollection : Collection<Guid>, ICloneable
    {
        public GuidCollection()
            : base(new List<Guid>())
        {
        }

        public GuidCollection(int capacity)
            : base(new List<Guid>(capacity))
        {
        }

        public GuidCollection(Guid guid)
            : this(1)
        {
            Add(guid);
        }

        public GuidCollection(IEnumerable<Guid> guids)
            : this()
        {
            AddRange(guids);
        }

        private List<Guid> List
        {
            get { return (List<Guid>)Items; }
        }

        public void AddRange(IEnumerable<Guid> guids)
        {
            if (guids == null)
            {
                return;
            }
            foreach (Guid guid in guids)
            {
                Add(guid);
            }
        }

        public Guid[] ToArray()
        {
            return List.ToArray();
        }

        /// <summary>
        /// Drops every repeat of a GUID, keeping its first place, and returns this collection.
        /// </summary>
        public GuidCollection RemoveDuplicates()
        {
            HashSet<Guid> seen = new HashSet<Guid>();
            List.RemoveAll(guid => !seen.Add(guid));
            return this;
        }

        public GuidCollection Copy()
        {
            return new GuidCollection(this);
        }

        public object Clone()
        {
            return Copy();
        }

        /// <summary>
        /// Writes &lt;elementName&gt;&lt;guid&gt;...&lt;/guid&gt;...&lt;/elementName&gt;.
        /// </summary>
        public void ToXml(XmlWriter writer, string elementName)
        {
            writer.WriteStartElement(elementName);
            foreach (Guid guid in this)
            {
                writer.WriteElementString("guid", guid.ToString());
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// Replaces the contents with the GUIDs of the node's child elements, as ToXml writes them.
        /// A null node leaves the collection empty.
        /// </summary>
        public void FromXml(XmlNode node)
        {
            Clear();
            if (node == null)
            {
                return;
            }
            foreach (XmlNode child in node.ChildNodes)
            {
                if (child.NodeType == XmlNodeType.Element)
                {
                    Add(new Guid(child.InnerText.Trim()));
                }
            }
        }

        public static GuidCollection FromArray(Guid[] guids)
        {
            return new GuidCollection(guids);
        }

        public static GuidCollection FromArray(Guid[] guids, bool unique)
        {
            return unique ? new GuidCollectionUnique(guids) : new GuidCollection(guids);
        }
    }
}
