using System;
using System.Xml;
using System.Collections.Generic;
using Brareza.DotNetLib.Xml;

namespace Brareza.TaskManagement.Common.Jobs
{
    /// <summary>
    /// Group of job nodes
    /// </summary>
    public abstract class BaseJobNodeGroup : BaseJobNode, IBaseJobNodeContainer
    {
        /// <summary>
        /// The list of subnodes
        /// </summary>
        protected JobNodeCollection m_subNodes = new JobNodeCollection();

        /// <summary>
        /// Default constructor
        /// </summary>
        protected BaseJobNodeGroup()
        {
        }

        #region IBaseJobNodeContainer Members

        /// <summary>
        /// Accessor for subNodes
        /// </summary>
        public JobNodeCollection SubNodes
        {
            get
            {
                return m_subNodes;
            }
            set
            {
                m_subNodes = value;
            }
        }

        /// <summary>
        /// Zero relative subnode accessor
        /// </summary>
        public virtual IBaseJobNode this[int index]
        {
            get
            {
                // The index is zero based and is not checked here; an out-of-range index throws
                // from the inner list.
                return m_subNodes[index];
            }
            set
            {
                m_subNodes[index] = value;
            }
        }

        /// <summary>
        /// Support inserting 
        /// </summary>
        public virtual bool SupportsInsert
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Add node is always supported
        /// </summary>
        public bool SupportsAdd
        {
            get
            {
                return true;
            }
        }


        /// <summary>
        /// Support removing
        /// </summary>
        public virtual bool SupportsRemove
        {
            get
            {
                return true;
            }
        }


        /// <summary>
        /// Count of nodes
        /// </summary>
        public virtual int NodeCount
        {
            get
            {
                return m_subNodes.Count;
            }
        }

        /// <summary>
        /// Inserts a node into the subnode collection
        /// </summary>
        /// <param name="node"></param>
        public virtual void InsertNode( int index, IBaseJobNode node )
        {
            // Parent is set before the insert so the node already points at this container when it
            // joins the list.
            node.Parent = this;
            m_subNodes.Insert(index, node);
        }

        /// <summary>
        /// Remove Node
        /// </summary>
        /// <param name="nodeGuid"></param>
        public virtual void RemoveNode(JobNodeGuid nodeGuid)
        {
            bool found = false;
            int i = 0;

            // The do loop reads m_subNodes[0] before testing the count, so it relies on the
            // collection having at least one child.
            do
            {
                if (m_subNodes[i].JobNodeGuid == nodeGuid)
                {
                    m_subNodes.RemoveAt(i);
                    found = true;
                    break;
                }

                i++;
            }
            while (i < m_subNodes.Count);

            if (!found)
            {
                // The "B" format prints the guid inside braces, for example {xxxxxxxx-...}.
                throw new Exception(String.Format("Unable to find node with Guid {0} to remove", nodeGuid.ToString("B")));
            }
        }

        /// <summary>
        /// Places the node in the collection at position 0
        /// </summary>
        /// <param name="node"></param>
        public virtual void DropNode(IBaseJobNode node)
        {
            node.Parent = this;
            // Position 0 means a node dropped onto a container becomes its first child.
            m_subNodes.Insert(0, node);
        }

        /// <summary>
        /// Adds a node to the subnode collection
        /// </summary>
        /// <param name="node"></param>
        public virtual void AddNode(IBaseJobNode node)
        {
            node.Parent = this;
            m_subNodes.Add(node);
        }

        /// <summary>
        /// Finds a node that can be used as a last position, if thisi node supports insert then this is returned otherwise 
        /// the subnodes are queried
        /// </summary>
        /// <param name="parent"></param>
        /// <returns></returns>
        public virtual int FindLastInTree(out IBaseJobNodeContainer parent)
        {
            // This descends only through the last child; for example with three children where the
            // last is a container, the search continues inside that container rather than
            // returning 2.
            int count = m_subNodes.Count-1;
            if (count >= 0 && m_subNodes[count] is IBaseJobNodeContainer)
            {
                IBaseJobNodeContainer nodeSupport = (IBaseJobNodeContainer)m_subNodes[count];
                return nodeSupport.FindLastInTree(out parent);
            }

            parent = this;
            // Returns -1 with this as parent when there are no children.
            return m_subNodes.Count - 1;
        }

        /// <summary>
        /// Used to find the appropriate insert position in the tree
        /// </summary>
        /// <param name="parent"></param>
        /// <returns></returns>
        public virtual int FindLastInsertPositionInTree(out IBaseJobNodeContainer parent)
        {
            parent = this;
            // Returns the count, not count-1, so inserting at this index appends after the last
            // child.
            return m_subNodes.Count;
        }

        /// <summary>
        /// Returns the first place a node can go, preferring this container, else the first child
        /// container, searched depth first; it returns -1 with a null parent when nothing
        /// qualifies.
        /// </summary>
        public int FindFirstInsertPoint(out IBaseJobNodeContainer parent)
        {
            int result = -1;
            parent = null;

            if( SupportsInsert )
            {
                parent = this;
                result = 0;
            }
            else
            {
                for( int i=0; i < m_subNodes.Count; i++ )
                {
                    IBaseJobNode node = m_subNodes[i];

                    if( node is IBaseJobNodeContainer )
                    {
                        result = ((IBaseJobNodeContainer)node).FindFirstInsertPoint(out parent);
                        break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Gets the postion of the specified node
        /// </summary>
        /// <param name="nodeID"></param>
        /// <returns></returns>
        public int GetNodeIndex(JobNodeGuid nodeID)
        {
            // A guid that is not found gives 0, the same as the first child, so callers cannot
            // tell a miss from index 0.
            int result = 0;
            
            for (int i = 0; i < m_subNodes.Count; i++)
            {
                if (nodeID == m_subNodes[i].JobNodeGuid)
                {
                    result = i;
                    break;
                }
            }

            return result;
        }
        #endregion

        /// <summary>
        /// Write xml for this object
        /// </summary>
        /// <param name="wr"></param>
        protected override void OnToXml(System.Xml.XmlTextWriter wr)
        {
            base.OnToXml(wr);
            wr.WriteStartElement("subNodes");
            foreach (IBaseJobNode item in m_subNodes)
            {
                item.ToXml(wr);
            }

            wr.WriteEndElement();
        }

        /// <summary>
        /// Pull xml into this object
        /// </summary>
        /// <param name="r"></param>
        protected override void OnFromXml(XmlReader r)
        {
            base.OnFromXml(r);

            // The group's base content must be read before the subNodes element, matching the
            // order OnToXml writes them.
            XmlTextReaderHelper.MoveToExpectedNode(r, "subNodes");

            if (!r.IsEmptyElement)
            {
                XmlNodeSetReader reader = new XmlNodeSetReader(r);
                while (reader.Next())
                {
                    // Every child element, empty or not, is loaded as a node.
                    if (r.NodeType == XmlNodeType.Element)
                    {
                        // Load is called with this group's LoadTypeAttribute to build each child.
                        IBaseJobNode jobNode = Load(r, this.LoadTypeAttribute);
                        jobNode.Parent = this;
                        this.SubNodes.Add(jobNode);
                    }
                }
            }
        }

        /// <summary>
        /// AddDisplayNodes
        /// </summary>
        /// <param name="node"></param>
        public override void AddDisplayNodes(JobDisplayNode node)
        {
            foreach( IBaseJobNode item in m_subNodes)
            {
                item.AddDisplayNodes(node);
            }
        }

        /// <summary>
        /// FindNode()
        /// </summary>
        /// <param name="nodeID"></param>
        /// <returns></returns>
        public override IBaseJobNode FindNode(JobNodeGuid nodeID)
        {            
            IBaseJobNode result = null; 
            // The search is a preorder walk and stops at the first match, so a duplicate guid
            // deeper in the tree is never returned.
            if( nodeID == this.JobNodeGuid )
            {
                result = this;
            }
            else
            {
                foreach( IBaseJobNode node in m_subNodes )
                {
                    result = node.FindNode(nodeID);
                    if( result != null )
                        break;                                
                }
            }
            return result;
        }

        /// <summary>
        /// GetAllNodes()
        /// </summary>
        /// <param name="nodeList"></param>
        public override void GetAllNodes( System.Collections.Generic.List<IBaseJobNode> nodeList )
        {            
            // The group is added before its children, so the list is in preorder with the root
            // first.
            nodeList.Add(this);
            
            foreach( IBaseJobNode node in m_subNodes )
            {
                node.GetAllNodes(nodeList);                                
            }
        }
    }
}
