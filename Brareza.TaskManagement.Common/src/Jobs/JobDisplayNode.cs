using System;
using System.Collections.Generic;
using System.Xml;
using Brareza.DotNetLib;
using Brareza.DotNetLib.Xml;
using System.Runtime;
using System.Runtime.CompilerServices;
using Brareza.DotNetLib.Threading;

namespace Brareza.TaskManagement.Common.Jobs
{
	/// <summary>
	/// The description of this job node
	/// </summary>
	public class JobDisplayNode
	{
        /// <summary>
        /// Holds an XML fragment that WriteValueXml emits with WriteRaw, so it is written into the
        /// value XML as markup, not as escaped text.
        /// </summary>
        protected string            m_editWindowXml;
        protected string            m_editUrl;

        /// <summary>
        /// The node id of the node
        /// </summary>
        protected JobNodeGuid       m_nodeID;

        /// <summary>
        /// The node id of a a secondary node, typically this is a previous node in the job tree
        /// </summary>
        protected JobNodeGuid       m_secondaryNodeID;

        /// <summary>
        /// Mouse over text for this node
        /// </summary>
        protected string            m_toolTip;

        /// <summary>
        /// Text to display
        /// </summary>
        protected string            m_text;

        /// <summary>
        /// Image to show
        /// </summary>
        protected string            m_iconUrl;

        /// <summary>
        /// Indicates how the primary node has been dropped onto the secondary node
        /// </summary>
        protected DisplayNodeDragDrop   m_drop;

		/// <summary>
		/// List of all subnode items
		/// </summary>
		protected JobDisplayNodeCollection	m_subNodes = new JobDisplayNodeCollection();

        /// <summary>
        /// If not empty, this indicates that this display node is for a task
        /// </summary>
        protected TaskVersionGuid m_taskVersionGuid;

        /// <summary>
        /// Accesssor for the xml
        /// </summary>
        public string ValueXml
        {
            get
            {
                // The string is rebuilt on every read, so the result reflects the current NodeID,
                // EditUrl and EditWindowXml rather than a cached copy.
                return StringBuilderCache.ToXml(WriteValueXml);
            }
        }

        /// <summary>
        /// Pulls the node guid from the value xml, pass this the string returned from the ValueXml accessor
        /// in writing the xml, a node element is written with an attribute named guid where the node guid
        /// is stored as an attribute
        /// </summary>
        /// <param name="valueXml"></param>
        /// <returns></returns>
        public static JobNodeGuid GetNodeGuidFromValueXml( string valueXml )
        {
            // Only the first node is read, so this relies on the root "node" element written by
            // WriteValueXml carrying the guid attribute; nested content is never examined.
            XmlTextReader   r = new XmlTextReader( new System.IO.StringReader(valueXml) );
            // A null resolver stops the reader from resolving external entities or DTDs named in
            // the incoming string.
            r.XmlResolver = null;
            if( !r.Read() )
            {
                // Read returns false only on empty input, so a null or empty string ends up here
                // with the raw text in the message.
                throw new Exception("The value node xml \"" + valueXml + "\" is not valid");
            }
            
            // If the first node has no guid attribute, GetAttribute returns null and that null
            // reaches the JobNodeGuid constructor.
            return new JobNodeGuid( r.GetAttribute("guid") );
        }

        /// <summary>
        /// The url to use when editing this job
        /// </summary>
        public string EditUrl
        {
            get
            {
                return m_editUrl;
            }
            set
            {
                m_editUrl = value;
            }
        }

        public string EditWindowXml
        {
            get
            {
                return m_editWindowXml;
            }
            set
            {
                m_editWindowXml = value;
            }
        }

        /// <summary>
		/// The url to the icon to display
		/// </summary>
        public string IconUrl
        {
            get
            {
                return m_iconUrl;
            }
            set
            {
                m_iconUrl = value;
            }
        }

        /// <summary>
        /// The text to display
        /// </summary>
        public string Text
        {
            get
            {
                return m_text;
            }
            set
            {
                m_text = value;
            }
        }

        /// <summary>
        /// The mouse over tool tip
        /// </summary>
        public string ToolTip
        {
            get
            {
                return m_toolTip;
            }
            set
            {
                m_toolTip = value;
            }
        }

        /// <summary>
        /// Id of the node that created this node, this is the id of the job node
        /// </summary>
        public JobNodeGuid NodeID
        {
            get
            {
                return m_nodeID;
            }
            set
            {
                m_nodeID = value;
            }
        }

        /// <summary>
        /// If the primary node has just been dropped onto this node the primary node
        /// id will be set here
        /// </summary>
        public JobNodeGuid SecondaryNodeID
        {
            get
            {
                return m_secondaryNodeID;
            }
            set
            {
                m_secondaryNodeID = value;
            }
        }

        /// <summary>
        /// Accessor for collection of subnode items
        /// </summary>
		public JobDisplayNodeCollection SubNodes
		{
			get
			{
				return m_subNodes;
			}
        }

        /// <summary>
        /// Accessor for the drag drop item
        /// </summary>
        public DisplayNodeDragDrop Drop
        {
            get
            {
                return m_drop;
            }
            set
            {
                m_drop = value;
            }
        }

        /// <summary>
        /// Lets you know if this node is a task type node, which is a job node created from a task
        /// </summary>
        /// <param name="taskVersionGuid"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [TargetedPatchingOptOut("Performance critical")]
        public bool IsTaskTypeNode( out TaskVersionGuid taskVersionGuid )
        {
            // The out value is cleared first so callers never see a stale value when the method
            // returns false.
            taskVersionGuid = null;
            if(m_taskVersionGuid.IsNullOrEmpty())
                return false;

            taskVersionGuid = m_taskVersionGuid;
            return true;
        }

        /// <summary>
        /// Default constructor
        /// </summary>
		public JobDisplayNode() : this(String.Empty,String.Empty, String.Empty, new JobNodeGuid(Guid.NewGuid()), JobNodeGuid.EmptyNode, DisplayNodeDragDrop.None, String.Empty, String.Empty)
		{
        }

        /// <summary>
        /// Normal constructor
        /// </summary>
        /// <param name="iconUrl"></param>
        /// <param name="text"></param>
        /// <param name="toolTip"></param>
        /// <param name="nodeID"></param>
        /// <param name="secondaryNodeID"></param>
        /// <param name="dragDrop"></param>
        /// <param name="editUrl"></param>
        /// <param name="editWindowXml"></param>
        public JobDisplayNode(string iconUrl, string text, string toolTip, JobNodeGuid nodeID, JobNodeGuid secondaryNodeID, DisplayNodeDragDrop dragDrop, string editUrl, string editWindowXml)
            : this(iconUrl, text, toolTip, nodeID, secondaryNodeID, dragDrop, editUrl, editWindowXml, TaskVersionGuid.EmptyTask)
        {
        }

        /// <summary>
        /// Normal constructor, used for nodes representing a sub job
        /// </summary>
        /// <param name="iconUrl"></param>
        /// <param name="text"></param>
        /// <param name="toolTip"></param>
        /// <param name="nodeID"></param>
        /// <param name="secondaryNodeID"></param>
        /// <param name="dragDrop"></param>
        /// <param name="editUrl"></param>
        /// <param name="editWindowXml"></param>
        /// <param name="taskVersionGuid"></param>
        public JobDisplayNode(string iconUrl, string text, string toolTip, JobNodeGuid nodeID, JobNodeGuid secondaryNodeID, DisplayNodeDragDrop dragDrop, string editUrl, string editWindowXml, TaskVersionGuid taskVersionGuid )
        {
            m_iconUrl = iconUrl;
            m_text = text;
            m_toolTip = toolTip;
            m_nodeID = nodeID;
            m_secondaryNodeID = secondaryNodeID;
            m_drop = dragDrop;
            m_editUrl = editUrl;
            m_editWindowXml = editWindowXml;
            m_taskVersionGuid = taskVersionGuid;
        }

        /// <summary>
        /// The value xml
        /// </summary>
        /// <param name="wr"></param>
        public void WriteValueXml( XmlTextWriter wr )
        {
            // The editUrl attribute must be written before the child element opens, because
            // XmlTextWriter rejects attributes once content has started.
            using( new ElementWriter(wr, "node"))
            {
                wr.WriteAttributeString( "guid",   NodeID.ToString() );
                wr.WriteAttributeString( "editUrl", EditUrl );
                using( new ElementWriter(wr, "editWindowXml"))
                {
                    // Written raw so the stored window XML stays markup; a null or malformed
                    // fragment passes straight through into the output.
                    wr.WriteRaw(EditWindowXml);
                }
            }
        }


        /// <summary>
        /// Writes the xml for this object
        /// </summary>
        /// <param name="wr"></param>
        public void ToXml( XmlTextWriter wr )
        {
			using( new ElementWriter(wr,"node") )
			{
                wr.WriteAttributeString("iconUrl", m_iconUrl );
				wr.WriteAttributeString("text", m_text );
				wr.WriteAttributeString("toolTip", m_toolTip );
				wr.WriteAttributeString("dragDrop", m_drop.ToString() );

                // The value element wraps the same XML that ValueXml returns, so
                // GetNodeGuidFromValueXml can also parse this inner node.
                using (new ElementWriter(wr, "value"))
                {
                    WriteValueXml(wr);
                }
				using( new ElementWriter(wr,"subNodes") )
				{
					// Children are written depth first in list order, which is the order they
					// display in.
					for( int i = 0; i < m_subNodes.Count; i++ )
					{
						m_subNodes[i].ToXml(wr);
					}
				}
			}
		}
    }
}
