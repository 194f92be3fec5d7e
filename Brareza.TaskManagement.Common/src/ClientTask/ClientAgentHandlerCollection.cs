/*
 * Maps platform names to agent ids as a serializable dictionary and round-trips it through XML.
 * ToXml writes one agent element per entry under the given node, with platform and agentId
 * attributes. FromXml reads that same shape back and adds the entries to whatever the dictionary
 * already holds.
 */
using Brareza.DotNetLib.Threading;
using Brareza.DotNetLib.Xml;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml;

namespace Brareza.TaskManagement.Common.ClientTask
{
    [Serializable]
    public class ClientAgentHandlerCollection : Dictionary<string,string>
    {
        public static string DefaultTaskServerTaskHandlerPlatform => ".NETCLR Client Task Server";

        public static string DefaultWindowsTaskHandlerPlatform => "Win32";

        public ClientAgentHandlerCollection()
            : base()
        {
        }

        protected ClientAgentHandlerCollection(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        public ClientAgentHandlerCollection(XmlTextReader r, string nodeName)
            : base()
        {
            FromXml(r, nodeName);
        }

        public bool Contains(string platform)
        {
            return ContainsKey(platform);
        }

        public void ToXml(XmlTextWriter wr, string nodeName)
        {
            wr.WriteStartElement(nodeName);
            foreach (var handler in this)
            {
                wr.WriteStartElement("agent");
                wr.WriteAttributeString("platform", handler.Key);
                wr.WriteAttributeString("agentId", handler.Value);
                wr.WriteEndElement();
            }
            wr.WriteEndElement();
        }

        /// <summary>
        /// Moves the reader to nodeName and walks its children; an empty element leaves the
        /// dictionary unchanged. Children without a platform attribute are skipped. A platform
        /// repeated within the XML makes Add throw, because Dictionary keys must be unique.
        /// </summary>
        public void FromXml(XmlTextReader r, string nodeName)
        {
            XmlTextReaderHelper.MoveToExpectedNode(r, nodeName);
            if (r.IsEmptyElement) return;

            var nsr = new XmlNodeSetReader(r);
            while (nsr.Next())
            {
                string platform = r.GetAttribute("platform");
                if (!String.IsNullOrEmpty(platform))
                {
                    string agentId = r.GetAttribute("agentId");
                    if (!String.IsNullOrEmpty(platform))
                        Add(platform, agentId);
                }
            }
        }

        /// <summary>
        /// Produces one "platform: agentId;" line per entry, for example "Win32: a1;" followed by a
        /// newline, in dictionary enumeration order.
        /// </summary>
        public override string ToString()
        {
            using (var builder = StringBuilderCache.Get())
            {
                foreach (var kvPair in this)
                {
                    builder.AppendLine(kvPair.Key + ": " + kvPair.Value + ";");
                }

                return builder.ToString();
            }
        }
    }
}
