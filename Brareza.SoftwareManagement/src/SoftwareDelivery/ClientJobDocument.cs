/*
 * Builds a tree of job nodes in memory and writes it out as XML through an XmlTextWriter. Callers
 * create task, if/else, compliance status and task-based detection nodes and attach children with
 * AddNextNode or the branch methods. They then call Serialize on the root, which works through the
 * tree depth-first. Each node writes its optional comment, opens its element, writes its
 * attributes and lets the OnSerialize hook add content. It then writes its children and closes the
 * element. Nodes with an empty name open no element of their own.
 */
using System;
using System.Collections.Generic;
using Brareza.NS;
using Brareza.NS.AgentManagement;
using Brareza.NS.ItemManagement;
using Brareza.NS.StandardItems;
using Brareza.NS.StandardItems.Policies;
using Brareza.NS.StandardItems.SoftwareDelivery;
using Brareza.SoftwareManagement.Resources;
using Brareza.SoftwareManagement.SoftwareDelivery;
using Brareza.SoftwareManagement.Tasks;
using Brareza.SoftwareManagement.Utilities;
using System.Xml;

namespace Brareza.SoftwareManagement.SoftwareDelivery
{
    /// <summary>
    /// </summary>
    class ClientJobNode
    {
        #region Internal Members

        /// <summary>
        /// The element name written by Serialize. An empty name makes the node a container that
        /// emits only its comment and its children.
        /// </summary>
        internal string NodeName {get; set;}

        internal int SubNodesCount
        {
            get { return m_nodes.Count; }
        }

        internal string Comment { get; set; }

        #endregion

        #region Private Members

        /// <summary>
        /// Children in insertion order; they are written after the OnSerialize content.
        /// </summary>
        private readonly List<ClientJobNode> m_nodes = new List<ClientJobNode>(10);

        struct NodeAttribute
        {
            internal string name;
            internal string value;
        }

        /// <summary>
        /// Attributes in insertion order, written on this node's own element.
        /// </summary>
        private readonly List<NodeAttribute> m_attributes = new List<NodeAttribute>();

        #endregion

        #region Constructors

        internal ClientJobNode(String nodeName)
        {
            NodeName = nodeName;
        }

        #endregion

        #region Internal Methods

        internal void AddAttribute(string name, string value)
        {
            NodeAttribute attr;
            attr.name = name;
            attr.value = value;

            m_attributes.Add(attr);
        }

        internal void AddNextNode(ClientJobNode node)
        {
            // Null children are ignored.
            if (node != null)
            {
                m_nodes.Add(node);
            }
        }

        #endregion

        #region Internal Helpers

        internal void WriteComment(XmlTextWriter writer, bool verbose)
        {
            // A comment is written only in verbose output, and only when it is non-empty.
            if (!String.IsNullOrEmpty(Comment) & verbose)
            {
                writer.WriteComment(Comment);
            }
        }


        /// <summary>
        /// Opens an element and writes attributes given as name/value pairs; for example ("a", "1",
        /// "b", "2") gives a="1" b="2". The element is left open, so the caller must write the
        /// matching end element. An empty name or an odd number of strings throws ArgumentException
        /// before anything is written.
        /// </summary>
        internal static void OpenXmlNode(XmlTextWriter writer, string node, params string[] attributes)
        {
            if (String.IsNullOrEmpty(node))
            {
                throw new ArgumentException("node: please specify non empty node name");
            }

            if (attributes != null && attributes.Length % 2 != 0)
            {
                throw new ArgumentException("please specify even number of attributes. each attribute present by pair: name and value");
            }

            writer.WriteStartElement(node);

            if (attributes != null && attributes.Length > 0)
            {
                for (int i = 0; i < attributes.Length - 1; i += 2)
                {
                    writer.WriteAttributeString(attributes[i], attributes[i + 1]);
                }
            }
        }


        /// <summary>
        /// Writes a complete element with its text, using the same name and pair checks as
        /// OpenXmlNode. When secure is set, the start, the text and the end all go through
        /// SecureXmlTextWriter and isCdata has no effect. Otherwise the text is written as CDATA or
        /// as escaped text.
        /// </summary>
        internal static void WriteXmlNode(XmlTextWriter writer, string node, string text, bool secure, bool isCdata, params string[] attributes)
        {
            if (String.IsNullOrEmpty(node))
            {
                throw new ArgumentException("node: please specify non empty node name");
            }

            if (attributes != null && attributes.Length % 2 != 0)
            {
                throw new ArgumentException("please specify even number of attributes. each attribute present by pair: name and value");
            }

            if (secure == true)
            {
                SecureXmlTextWriter.SecureWriteStartElement(writer, node);
            }
            else
            {
                writer.WriteStartElement(node);
            }

            if (attributes != null && attributes.Length > 0)
            {
                for (int i = 0; i < attributes.Length - 1; i += 2)
                {
                    writer.WriteAttributeString(attributes[i], attributes[i + 1]);
                }
            }

            if (secure == true)
            {
                SecureXmlTextWriter.SecureWriteString(writer, text);
                SecureXmlTextWriter.SecureWriteEndElement(writer);
            }
            else
            {
                if (isCdata)
                {
                    writer.WriteCData(text);
                }
                else
                {
                    writer.WriteString(text);
                }
                writer.WriteEndElement();
            }
        }

        #endregion

        #region Virtual Methods

        internal virtual void Serialize(XmlTextWriter writer, int version, bool verbose)
        {
            WriteComment(writer, verbose);

            // Comment and section nodes are nameless, so they open no element and their children
            // appear directly inside the parent's element.
            if (!String.IsNullOrEmpty(NodeName))
            {
                OpenXmlNode(writer, NodeName);
            }

            foreach (NodeAttribute attr in m_attributes)
            {
                writer.WriteAttributeString(attr.name, attr.value);
            }

            // Subclasses add content here, after the attributes. This order matters because the
            // writer accepts attributes only before any child content.
            OnSerialize(writer, version, verbose);
            
            foreach (ClientJobNode node in m_nodes)
            {
                node.Serialize(writer, version, verbose);
            }

            if (!String.IsNullOrEmpty(NodeName))
            {
                writer.WriteEndElement();
            }
        }

        internal virtual void OnSerialize(XmlTextWriter writer, int version, bool verbose)
        {
        }

        #endregion
    }

    /// <summary>
    /// A nameless node whose only output is its comment, and that only in verbose mode.
    /// </summary>
    class ClientJobComment : ClientJobNode
    {
        internal ClientJobComment(String comment) : 
            base(String.Empty)
        {
            Comment = comment;
        }
    }

    class ClientJobSection : ClientJobNode
    {
        private String SectionName { get; set; }

        internal ClientJobSection(String sectionName) : base(String.Empty)
        {
            SectionName = sectionName;
        }

        /// <summary>
        /// In verbose output the section's content is bracketed by started and finished comments.
        /// Without verbose, only the content is written.
        /// </summary>
        internal override void Serialize(XmlTextWriter writer, int version, bool verbose)
        {
            if (verbose)
            {
                writer.WriteComment(SectionName + " - started");
            }
            base.Serialize(writer, version, verbose);
            if (verbose)
            {
                writer.WriteComment(SectionName + " - finished");
            }
        }
    }

    class ClientJobTask : ClientJobNode
    {
        /// <summary>
        /// Without hiddenFirst, the triggerGuid attribute comes before hidden.
        /// </summary>
        internal ClientJobTask(Guid trigger, string name, bool hidden)
            : this(trigger, name, hidden, false)
        {
        }

        #region Private Members

        /// <summary>
        /// The name override produced by SoftwareManagementHelper.BuildItemNameString. When it is
        /// empty, no overrides element is written.
        /// </summary>
        private readonly string m_name;

        struct TaskParam
        {
            public Guid trigger;
            public string inputName;
            public string outputName;
            public string type;
            public string value;
            public bool secure;
        }

        /// <summary>
        /// Parameters in the order they were added. An entry with an empty trigger is written as a
        /// literal value; any other trigger makes it a reference to that trigger's output.
        /// </summary>
        private readonly List<TaskParam> m_arrParams = new List<TaskParam>();

        #endregion

        #region Constructors

        internal ClientJobTask(Guid trigger, string name, bool hidden, bool hiddenFirst)
            : base("task")
        {
            m_name = SoftwareManagementHelper.BuildItemNameString(name);

            // hiddenFirst changes only the order of the two attributes in the output.
            if (hiddenFirst)
            {
                AddAttribute("hidden", hidden ? "true" : "false");
                AddAttribute("triggerGuid", trigger.ToString());
            }
            else
            {
                AddAttribute("triggerGuid", trigger.ToString());
                AddAttribute("hidden", hidden ? "true" : "false");
            }
        }

        #endregion

        #region Internal Methods

        internal void AddParameter(string inputName, string type, string value, bool secure)
        {
            TaskParam param;
            param.trigger = Guid.Empty;
            param.inputName = inputName;
            param.outputName = String.Empty;
            param.type = type;
            param.value = value;
            param.secure = secure;

            m_arrParams.Add(param);
        }

        /// <summary>
        /// If trigger is Guid.Empty, OnSerialize writes this entry as a literal parameter with an
        /// empty type and value, not as a trigger reference.
        /// </summary>
        internal void AddParameterFromTrigger(Guid trigger, string outputName, string inputName)
        {
            TaskParam param;
            param.trigger = trigger;
            param.inputName = inputName;
            param.outputName = outputName;
            param.type = String.Empty;
            param.value = String.Empty;
            param.secure = false;

            m_arrParams.Add(param);
        }

        /// <summary>
        /// Does nothing for a null item. The execution context is always added. The user, domain
        /// and password are added, as secure parameters, only for SpecifiedAccount.
        /// </summary>
        internal void AddExecutionContext(SoftwareDeliveryItem item)
        {
            if (item == null)
            {
                return;
            }
            // The generation context is disposed at the end of this block; it supplies the agent
            // FIPS capability checked below.
            using (SWDTaskBasedPolicy.ClientConfigGenerationContext clientConfigGenerationContext = SWDTaskBasedPolicy.ClientConfigGenerationContext.GetContext())
            {
                AddParameter("@executionContext", "System.String", item.ExecutionContext.ToString(), false);
                if (item.ExecutionContext == ExecutionContext.SpecifiedAccount)
                {
                    AddParameter("@userdomain", "System.String", item.UserDomain, true);
                    AddParameter("@username", "System.String", item.UserName, true);
                    // Non-FIPS encryption is used only when FIPS mode is off and the agent also
                    // lacks FIPS support. If either one holds, StrongAgentEncrypt is used instead.
                    if (!Brareza.NS.Configuration.Core.FIPSModeEnabled && !clientConfigGenerationContext.AgentSupportsFips)
                    {
                        AddParameter("@userpassword", "System.String", Helpers.StrongAgentEncrypt_NonFIPS(item.UserPassword), true);
                    }
                    else
                    {
                        AddParameter("@userpassword", "System.String", Helpers.StrongAgentEncrypt(item.UserPassword), true);
                    }
                }
            }
        }

        #endregion

        #region Private Methods

        internal override void OnSerialize(XmlTextWriter writer, int version, bool verbose)
        {
            // Writes an overrides element wrapping a name element, with the name as non-secure
            // CDATA.
            if (!String.IsNullOrEmpty(m_name))
            {
                writer.WriteStartElement("overrides");
                WriteXmlNode(writer, "name", m_name,false,true);
                writer.WriteEndElement();
            }

            if (m_arrParams.Count > 0)
            {
                writer.WriteStartElement("inputParams");
                foreach (TaskParam param in m_arrParams)
                {
                    if (param.trigger == Guid.Empty)
                    {
                        // A literal parameter: inputName and type attributes with the value as
                        // text, written through the secure writer when the entry is flagged
                        // secure.
                        WriteXmlNode(writer, "inputParam", param.value, param.secure, false, "inputName", param.inputName, "type", param.type);
                    }
                    else
                    {
                        // A trigger reference: empty text, with fromTrigger, outputName and
                        // inputName attributes.
                        WriteXmlNode(writer, "inputParam", "", param.secure, false, "fromTrigger", param.trigger.ToString(), "outputName", param.outputName, "inputName", param.inputName);
                    }
                }
                writer.WriteEndElement();
            }
        }

        #endregion
    }


    class ClientJobSetComplianceStatus : ClientJobNode
    {
        internal ClientJobSetComplianceStatus(SWDTaskBasedPolicy.ComplianceStatus status, bool bContinueJob)
            : base("SetComplianceStatus")
        {
            // The status is written as the enum's integer value, not as its name.
            AddAttribute("status", ((int) status).ToString());
            AddAttribute("continueJob", bContinueJob ? "true" : "false");
        }
    }


    class ClientJobSetComplianceStatusNotApplicable : ClientJobSetComplianceStatus
    {
        /// <summary>
        /// A not-applicable status that stops the job, since continueJob is false.
        /// </summary>
        internal ClientJobSetComplianceStatusNotApplicable()
            : base(SWDTaskBasedPolicy.ComplianceStatus.NotApplicable, false)
        {
        }
    }


    class ClientJobIfElse : ClientJobNode
    {
        /// <summary>
        /// Writes an if element that compares the trigger's output property with compareValue. True
        /// nodes become direct children, and else nodes go inside a nested else element. Null
        /// branch nodes are skipped, so the shorter constructors leave empty branches to be filled
        /// later.
        /// </summary>
        internal ClientJobIfElse(Guid triggerGuid, string property, string value, ClientJobNode trueNode, ClientJobNode elseNode)
            : base("if")
        {
            AddAttribute("triggerGuid", triggerGuid.ToString());
            AddAttribute("outputProp", property);
            AddAttribute("compareValue", value);

            AddTrueSubNode(trueNode);
            AddFalseSubNode(elseNode);
        }

        internal ClientJobIfElse(Guid triggerGuid, string property, string value, ClientJobNode trueNode)
            : this(triggerGuid, property, value, trueNode, null)
        {
        }

        internal ClientJobIfElse(Guid triggerGuid, string property, string value)
            : this(triggerGuid, property, value, null, null)
        {
        }

        #region Private Members

        readonly List<ClientJobNode> m_trueNodes = new List<ClientJobNode>();
        readonly List<ClientJobNode> m_elseNodes = new List<ClientJobNode>();

        #endregion


        #region Internal Methods

        internal void AddTrueSubNode(ClientJobNode node)
        {
            if (node != null)
            {
                m_trueNodes.Add(node);
            }
        }

        internal void AddFalseSubNode(ClientJobNode node)
        {
            if (node != null)
            {
                m_elseNodes.Add(node);
            }
        }

        /// <summary>
        /// Replaces any earlier else content with this single node.
        /// </summary>
        internal ClientJobIfElse FalseSubNode
        {
            set
            {
                m_elseNodes.Clear();
                m_elseNodes.Add(value);
            }
        }

        /// <summary>
        /// Replaces any earlier true-branch content with this single node.
        /// </summary>
        internal ClientJobIfElse TrueSubNode
        {
            set
            {
                m_trueNodes.Clear();
                m_trueNodes.Add(value);
            }
        }
        #endregion

        #region Private Methods

        internal override void OnSerialize(XmlTextWriter writer, int version, bool verbose)
        {
            foreach (ClientJobNode trueNode in m_trueNodes)
            {
                trueNode.Serialize(writer, version, verbose);
            }

            // The else element is written only when the false branch has content. Nodes added
            // through AddNextNode are written by the base class afterwards, so they follow the
            // else element.
            if (m_elseNodes.Count > 0)
            {
                OpenXmlNode(writer, "else");
                foreach (ClientJobNode elseNode in m_elseNodes)
                {
                    elseNode.Serialize(writer, version, verbose);
                }
                writer.WriteEndElement();
            }
        }

        #endregion
    }

    class ClientJobTaskBasedDetectionNode : ClientJobNode
    {
        public ClientJobTaskBasedDetectionNode(InventoryRuleCheck dt, TaskBasedInventoryRule ir, bool bDetection)
            : base("taskBasedDetection")
        {
            // With no rule, or with detection requested but no check given, the node stays an
            // empty taskBasedDetection element with no attributes and no children.
            if (ir == null || ( bDetection && dt == null))
            {
                return;
            }

            // bool.ToString gives True or False, and the B format wraps the rule GUID in braces.
            AddAttribute("detection", bDetection.ToString());
            AddAttribute("trueCode", ir.TrueDetectionReturnCode.ToString());
            AddAttribute("falseCode", ir.FalseDetectionReturnCode.ToString());
            AddAttribute("ruleGuid", ir.Guid.ToString("B"));

            if (bDetection)
            {
                // One key child per component key; for example, keys k1 and k2 give a
                // componentKeys element holding two key elements.
                ClientJobNode xn = new ClientJobNode("componentKeys");
                foreach (string key in dt.ComponentKeys)
                {
                    ClientJobNode subNode = new ClientJobNode("key");
                    subNode.AddAttribute("value", key);
                    xn.AddNextNode(subNode);
                }
				AddNextNode(xn);
            }
        }
    }

    /// <summary>
    /// </summary>
    [Serializable]
    [System.Runtime.InteropServices.Guid("C9E179F5-F5A3-44C8-8F6E-09D1A3BE9EC3")]
    public sealed class NseCaptureItem : ClientConfigMessagingHandlerPolicy
    {
        #region Constructors

        /// <summary>
        /// Adds no members of its own; all behavior comes from ClientConfigMessagingHandlerPolicy.
        /// </summary>
        public NseCaptureItem()
        {
        }

        #endregion
    }
}
