/*
 * Holds a named, ordered list of field entries, each a data class or an association with a guid
 * and a name, and converts it to and from XML. A filter is an editFilter element with name and
 * resourcetypeguid attributes and entry children holding guid, type and name. Lists of filters are
 * read from the editFilter children of a node and written by joining each filter's XML. Entries
 * also have a pipe-delimited string form. When parsing, a malformed entry is either thrown or
 * logged and skipped, depending on the caller's flag.
 */
using System;
using System.Text;
using System.Xml;
using System.Collections.Generic;
using System.Collections;
using System.Security.Cryptography;
using System.IO;
using Brareza.NS.Exceptions;
using Brareza.NS.Logging;

namespace Brareza.AssetContractCommon.EditFilters
{
    /// <summary>
    /// EditFilter contains a pre-defined list of data fields for a display screen or report. 
    /// </summary>
    public class EditFilter: List<EditFilter.Entry>
    {

        private string m_name = string.Empty;

        public string Name
        {
            get { return m_name; }
            set { m_name = value; }
        }

        public override string ToString()
        {
            return Name;
        }

        private Guid appliedResourceTypeGuid = Guid.Empty;
        public Guid AppliedResourceTypeGuid
        {
            get { return appliedResourceTypeGuid; }
            set { appliedResourceTypeGuid = value; }
        }

        public EditFilter()
        {
        }

        /// <summary>
        /// The document's first child is read as the filter, so the fragment's top node must be the
        /// editFilter element. With XmlResolver null, external resources named in the XML are not
        /// fetched.
        /// </summary>
        public EditFilter(string xmlFragement, bool ignoreBadEntries)
        {
            XmlDocument xml = new XmlDocument();
            xml.XmlResolver = null;
            xml.LoadXml(xmlFragement);
            FromXml(xml.FirstChild, ignoreBadEntries);
        }

        public EditFilter(XmlNode node, bool ignoreBadEntries)
        {
            FromXml(node, ignoreBadEntries);
        }

        /// <summary>
        /// Only direct children named editFilter are read; with none, the result is an empty list.
        /// </summary>
        public static List<EditFilter> ListFromXml(XmlNode node, bool ignoreBadEntries)
        {
            XmlNodeList nodes = node.SelectNodes("editFilter");

            List<EditFilter> rv = new List<EditFilter>();
            foreach (XmlNode child in nodes)
            {
                rv.Add(new EditFilter(child, ignoreBadEntries));
            }
            return rv;
        }

        public static List<EditFilter> ListFromXmlString(string xmlString, bool ignoreBadEntries)
        {
            XmlDocument xml = new XmlDocument();
            xml.XmlResolver = null;
            xml.LoadXml(xmlString);
            // The first child is the wrapper whose editFilter children are read.
            return ListFromXml(xml.FirstChild, ignoreBadEntries);
        }

        /// <summary>
        /// The output is the filters' XML joined with no enclosing element, so reading it back
        /// through ListFromXmlString needs a wrapper element added.
        /// </summary>
        public static string ListToXmlString(List<EditFilter> filters)
        {
            StringBuilder sb = new StringBuilder();
            foreach (EditFilter filter in filters)
            {
                sb.Append(filter.ToXmlString());
            }
            return sb.ToString();
        }

        protected void FromXml(XmlNode node, bool ignoreBadEntries)
        {

            // Clearing first makes a reload replace the entries instead of adding to them.
            Clear();
            // The name attribute is required: without it, the indexer returns null and this line
            // throws NullReferenceException.
            m_name = node.Attributes["name"].Value;

            // This attribute is optional; when it is absent, the previous value (Guid.Empty on a
            // new filter) stays.
            if (node.Attributes["resourcetypeguid"] != null)
            {
                appliedResourceTypeGuid = new Guid(node.Attributes["resourcetypeguid"].Value);
            }

            XmlNodeList nodes = node.SelectNodes("entry");
            Capacity = nodes.Count;
            foreach (XmlNode child in nodes)
            {
                try
                {
                    Add(Entry.FromXml(child));
                }
                catch (Entry.BadXmlDefinition ex)
                {
                    // Only BadXmlDefinition is handled here. In ignore mode the entry is logged
                    // and skipped; otherwise the bare throw passes the exception on with its stack
                    // trace.
                    if (ignoreBadEntries)
                    {
                        EventLog.ReportException("Invalid Xml in editFilterEntry. Ignoring.", ex);
                    }
                    else
                    {
                        throw;
                    }
                }
            }

        }

        public string ToXmlString() 
        {
            StringWriter stringWriter = new StringWriter();
            XmlWriter xtw = new XmlTextWriter(stringWriter);
            AppendXml(xtw);
            return stringWriter.ToString();
        }

        public void AppendXml(XmlWriter writer)
        {

            writer.WriteStartElement("editFilter");
            writer.WriteAttributeString("name", m_name);
            // The attribute is always written, even as Guid.Empty, so reading the XML back through
            // FromXml gives the same value.
            writer.WriteAttributeString("resourcetypeguid", appliedResourceTypeGuid.ToString());
            foreach (Entry entry in this)
            {
                entry.AppendXml(writer);
            }
            writer.WriteEndElement();

        }

        public class Entry
        {
            public enum DataType
            {
                DataClass,
                ForwardAssociation,
                ReverseAssociation
            }

            public void AppendXml(XmlWriter writer)
            {
                writer.WriteStartElement("entry");
                writer.WriteElementString("guid", ItemGuid.ToString());
                // The type is written as its enum name, for example "ForwardAssociation", which
                // Enum.Parse in FromXml reads back.
                writer.WriteElementString("type", Type.ToString());
                writer.WriteElementString("name", Name);
                writer.WriteEndElement();
            }

            public Guid ItemGuid;
            public string Name;
            public DataType Type;

            public Entry()
            {
            }

            public Entry(Guid guid, string name, DataType type)
            {
                this.ItemGuid = guid; this.Name = name; this.Type = type;
            }

            /// <summary>
            /// A missing child (null reference), a malformed guid and an unknown type name all
            /// become BadXmlDefinition, which is the one exception type FromXml's ignore mode
            /// catches.
            /// </summary>
            public static Entry FromXml(XmlNode node)
            {
                Entry rv = new Entry();
                try
                {
                    rv.ItemGuid = new Guid(node.SelectSingleNode("guid").InnerText);
                    rv.Type = (DataType)Enum.Parse(typeof(DataType), node.SelectSingleNode("type").InnerText);
                    rv.Name = node.SelectSingleNode("name").InnerText;
                }
                catch (Exception ex)
                {
                    // The caller sees this generic message, with the cause kept as the inner exception.
                    throw new BadXmlDefinition("bad in FromXml", ex);
                }
                return rv;
            }

            public static Entry FromXmlString(string xml)
            {
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.LoadXml(xml);
                // The root element must be named entry; otherwise null reaches FromXml and comes
                // back as BadXmlDefinition.
                return Entry.FromXml(doc.SelectSingleNode("entry"));
            }

            public string ToXmlString()
            {
                StringWriter stringWriter = new StringWriter();
                XmlWriter xtw = new XmlTextWriter(stringWriter);
                AppendXml(xtw);
                return stringWriter.ToString();
            }

            public override string ToString()
            {
                // Pipes in the name are escaped so the three-part split in Parse holds, for
                // example name "A|B" gives "A%bar%B|guid|DataClass".
                string safeName = Name.Replace("|", "%bar%");
                return string.Format("{0}|{1}|{2}", safeName, ItemGuid.ToString(), Type.ToString());
            }

            public static Entry Parse(string s)
            {
                // Any count of parts other than three throws ArgumentException. A bad guid throws
                // FormatException, and an unknown type name throws ArgumentException from
                // Enum.Parse.
                string[] parts = s.Split('|');
                if (parts.Length != 3)
                {
                    throw new ArgumentException("Missing entry in parsed string.");
                }
                string name = parts[0].Replace("%bar%", "|");
                Guid guid = new Guid(parts[1]);
                DataType type = (DataType)Enum.Parse(typeof(DataType), parts[2]);
                return new Entry(guid, name, type);
            }

            public class BadXmlDefinition : Exception
            {
                public BadXmlDefinition(string error, Exception innerException)
                    : base(error, innerException)
                { }
            }
        }

        /// <summary>
        /// Two entries are equal only when name (ordinal string comparison), guid and type all
        /// match.
        /// </summary>
        public class EntryEqualityComparer : IEqualityComparer<Entry>
        {
            public bool Equals(Entry entry1, Entry entry2)
            {
                // If the names, guids, and types are the same, they are equal
                if ((entry1.Name == entry2.Name) &&
                    (entry1.ItemGuid == entry2.ItemGuid) &&
                    (entry1.Type == entry2.Type))
                {
                    return true;
                }
                
                return false;
            }

            public int GetHashCode(Entry entry)
            {
                return base.GetHashCode();
            }
        }
    }
}
