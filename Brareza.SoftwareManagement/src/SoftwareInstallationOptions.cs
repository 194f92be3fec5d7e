/*
 * Stores software installation options as a Hashtable keyed by option Guid, where each value is an
 * optional string or null. The Guid-list property and constructor decide which keys exist without
 * disturbing values already held, FromXml and ToXml turn the table into and out of option
 * elements, and Equals compares two tables entry by entry. Because ToXml writes values with
 * ToString and FromXml reads them back as text, a round trip turns every non-null value into a
 * string.
 */
using Brareza.Common;

using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Xml;
using Brareza.NS.Utilities;

namespace Brareza.SoftwareManagement
{
    [Serializable, Guid("fa0984e2-76ca-4b65-840d-d58b6f7b58cd")]
    public class SoftwareInstallationOptions : Hashtable, IPersistXml
    {
        #region Constructors

        public SoftwareInstallationOptions()
            : base()
        {
        }

        public SoftwareInstallationOptions(IDictionary dictionary) : base(dictionary)
        {
        }

        /// <summary>
        /// Starts with each given Guid as a key mapped to null.
        /// </summary>
        public SoftwareInstallationOptions(GuidCollection SoftwareInstallationOptions) : base()
        {
            SoftwareInstallationOptionGuids = SoftwareInstallationOptions;
        }

        // deserialization constructor, must implement because we're inheriting ISerializable
        protected SoftwareInstallationOptions(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        #endregion

        #region Properties

        /// <summary>
        /// Every key must be a Guid; the getter's cast throws InvalidCastException for any other
        /// key added through the Hashtable API.
        /// </summary>
        public GuidCollection SoftwareInstallationOptionGuids
        {
            get { GuidCollection res = new GuidCollection();
                  foreach (Guid guid in Keys)
                  {
                      res.Add(guid);
                  }
                  return res;
            }
            // Keys are copied into an ArrayList first because removing from a Hashtable while
            // enumerating its Keys throws. Example: keys {A,B} set to {B,C} removes A, keeps B
            // with its value and adds C with null.
            set { foreach (Guid key in new ArrayList(Keys))
                  {
                      if (!value.Contains(key))
                      {
                          Remove(key);
                      }
                  }
                  foreach (Guid key in value)
                  {
                      if (!ContainsKey(key))
                      {
                          Add(key,null);
                      }
                  }
            }
        }

        #endregion

        #region Methods

        #region IPersistXml Members

        public void FromXml(XmlNode node)
        {
            if (node == null)
                return;
            // Clearing first makes the node fully replace the current options; a null node leaves
            // them untouched.
            Clear();
            XmlNodeList optionNodes = node.SelectNodes("option");
            foreach (XmlNode optionNode in optionNodes)
            {
                Guid optionGuid = XmlUtils.GetXmlNodeGuid(optionNode, "@guid", Guid.Empty);
                object optionValue = null;
                // Options whose guid attribute yields Guid.Empty are skipped, a missing value
                // attribute stores null, and a repeated guid makes Hashtable.Add throw
                // ArgumentException.
                if (optionGuid != Guid.Empty)
                {
                    XmlNode valueNode = optionNode.SelectSingleNode("@value");
                    if (valueNode != null)
                    {
                        optionValue = valueNode.InnerText;
                    }
                    Add(optionGuid, optionValue);
                }
            }
        }

        public void ToXml(XmlTextWriter xmlBuilder, string nodeName)
        {
            if (xmlBuilder == null)
                return;
            xmlBuilder.WriteStartElement(nodeName);
            foreach (DictionaryEntry option in this)
            {
                xmlBuilder.WriteStartElement("option");
                xmlBuilder.WriteAttributeString("guid", option.Key.ToString());
                // Null values get no value attribute, which FromXml reads back as null.
                if (option.Value != null)
                {
                    xmlBuilder.WriteAttributeString("value", option.Value.ToString());
                }
                xmlBuilder.WriteEndElement();
            }
            xmlBuilder.WriteEndElement();
        }

        #endregion

        /// <summary>
        /// Two tables are equal when they hold the same keys and each key's values match under
        /// object.Equals; entry order plays no part.
        /// </summary>
        public override bool Equals(object obj)
        {
            SoftwareInstallationOptions sio = obj as SoftwareInstallationOptions;
            if (sio == null)
                return false;
            if (sio.Count != Count)
                return false;

            foreach (Guid key in Keys)
            {
                if (!sio.ContainsKey(key))
                    return false;
                // object.Equals compares values, so two equal strings held in separate instances
                // count as equal.
                if (!object.Equals(this[key], sio[key]))
                    return false;
            }
            return true;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Copies the entries into a new table; the values themselves are shared, not cloned.
        /// </summary>
        public override object Clone()
        {
            return new SoftwareInstallationOptions(this);
        }

        #endregion
    }
}
