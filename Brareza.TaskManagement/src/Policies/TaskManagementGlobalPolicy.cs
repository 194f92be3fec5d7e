/*
 * Keeps a dictionary of named policy values on an Item and round-trips it through XML as one
 * Base64 binary-formatted element. Reading restores the dictionary only when that element exists,
 * through a binder that limits which types the stream may name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Xml;
using Brareza.DotNetLib.Runtime.Serialization;
using Brareza.NS.ItemManagement;

namespace Brareza.TaskManagement.Policies
{
    [Guid("8545ba1f-fd74-4b3c-8872-1f2c9d68941a")]
    public class TaskManagementGlobalPolicy : Item
    {
        /// <summary>
        /// Starts empty, so an item read from XML without a policyValues element still has an empty
        /// dictionary rather than null.
        /// </summary>
        protected Dictionary<string, object> m_policyValues = new Dictionary<string, object>();

        protected Dictionary<string, object> PolicyValues
        {
            get { return m_policyValues; }
        }

        public TaskManagementGlobalPolicy()
            : base()
        {
        }

        protected override void OnToXml(XmlTextWriter wr)
        {
            base.OnToXml(wr);
            // The whole dictionary becomes one Base64 string, so every stored value must be
            // binary-serializable.
            wr.WriteElementString("policyValues", BinaryFormatterHelper.SerializeBase64(m_policyValues));
        }

        protected override void OnFromXml(XmlNode itemNode)
        {
            base.OnFromXml(itemNode);
            XmlNode policyValuesNode = itemNode.SelectSingleNode("policyValues");
            // A missing element leaves the current values untouched.
            if (policyValuesNode != null)
                m_policyValues =
                    (Dictionary<string, object>) BinaryFormatterHelper.Deserialize(policyValuesNode.InnerText, new PolicyValuesBinder());
        }

        /// <summary>
        /// Admits only the types of the stored policy values dictionary; strings and primitive values
        /// are read without a binder.
        /// </summary>
        private sealed class PolicyValuesBinder : SerializationBinder
        {
            /// <summary>
            /// The comparer entry is the runtime type of the default string comparer, because a
            /// serialized dictionary records its comparer.
            /// </summary>
            private static readonly Type[] StoredTypes =
            {
                typeof(Dictionary<string, object>), EqualityComparer<string>.Default.GetType(), typeof(KeyValuePair<string, object>)
            };

            public override Type BindToType(string assemblyName, string typeName)
            {
                // Matching uses the full type name only and ignores the assembly name.
                Type type = StoredTypes.FirstOrDefault(t => t.FullName == typeName);
                if (type == null)
                    throw new SerializationException("Type '" + typeName + "' is not a policy value type.");
                return type;
            }
        }
    }
}
