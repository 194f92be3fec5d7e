using System;
using System.Collections.Generic;
using System.Xml;
using System.IO;

using Brareza.DotNetLib;
using Brareza.DotNetLib.Xml;
using Brareza.DotNetLib.Logging;
using Brareza.DotNetLib.Collections;
using Brareza.TaskManagement.Common.Jobs.Exceptions;
using Brareza.DotNetLib.Threading;

namespace Brareza.TaskManagement.Common.Jobs
{
    /// <summary>
    /// This is the base class for defining a task, and is serializable in and out of xml format.  The xml contains the "document"
    /// that describes the task.  Derived classes are expecte to override the GetTaskNodes() method which returns a mapping of the
    /// IBaseTaskJobNode derived children instances.
    /// </summary>
    public abstract class BaseJobRoot : BaseJobNodeGroup
    {
        /// <summary>
        /// Input parameter map, maps the input of a task node to its parameter values.  Input parameters can be defined as literal values
        /// that are always true at the time the job is run, or as a map to a variable defined as an output of a task.
        /// </summary>
        protected JobInputParameterMap m_inputParameterMap = new JobInputParameterMap();

        /// <summary>
        /// Condition entry list
        /// </summary>
        protected Dictionary<Guid, JobCondition> m_conditionEntryList = new Dictionary<Guid, JobCondition>();

        /// <summary>
        /// Default constructor
        /// </summary>
        public BaseJobRoot()
            : base()
        {
        }

        /// <summary>
        /// Conditions
        /// </summary>
        public Dictionary<Guid, JobCondition> Conditions
        {
            get
            {
                return m_conditionEntryList;
            }
        }

        /// <summary>
        /// Returns the task input parameter map, maps the task nodes to their input parameter values
        /// </summary>
        public JobInputParameterMap InputParameterMap
        {
            get
            {
                return m_inputParameterMap;
            }
            set
            {
                m_inputParameterMap = value;
            }
        }

        /// <summary>
        /// Clones this document using serialization
        /// </summary>
        /// <returns></returns>
        public BaseJobRoot Clone()
        {
            // The tree and the input map round trip through XML, but conditions are not in that
            // XML and are copied separately below.
            string xml = StringBuilderCache.ToXml(new Action<XmlTextWriter>(base.ToXml));

            using ( StringReader reader = new StringReader(xml) )
            using ( XmlTextReader xmlReader = new XmlTextReader(reader) )            
            {
                BaseJobRoot job = (BaseJobRoot)Load(xmlReader);

                // we also must copy over the conditions
                foreach (KeyValuePair<Guid, JobCondition> item in this.Conditions)
                {
                    // Each condition is cloned so that editing the copy cannot change this job's
                    // condition objects.
                    job.Conditions.Add(item.Key, item.Value.Clone());
                }

                return job;
            }
        }

        /// <summary>
        /// Adds a new node to the job tree at the position indicated. If the insert point is not specified then the child
        /// is dropped at the right most child position in the tree, If the insert point is not a container the child is
        /// inserted after it, or dropped into its parent when the parent doesn't support inserting
        /// </summary>
        /// <param name="newNode"></param>
        /// <param name="insertPoint"></param>
        /// <returns></returns>
        public void AddNodeToJob(IBaseJobNode newNode, JobNodeGuid insertPoint)
        {
            // An empty insert point means append to the root.
            if( insertPoint.IsNotEmpty() )
            {
                IBaseJobNode parentNodeTarget = FindNode(insertPoint);
                if (parentNodeTarget == null)
                {
                    // A stale target only logs a warning and falls back to appending at the root;
                    // DropNodeToJob throws in the same case.
                    SellarixLog.ReportWarning("Unable to find node " + insertPoint);

                    // try the default add
                    AddNode(newNode);

                    return;
                }

                if (parentNodeTarget is IBaseJobNodeContainer)
                {
                    ((IBaseJobNodeContainer)parentNodeTarget).DropNode(newNode);
                }
                else
                {
                    // the target node doesn't support container features, see if the target node container
                    // supports insertion, if so insert the node after the target node
                    if (parentNodeTarget.Parent.SupportsInsert)
                    {
                        // The new node goes right after the target, for example a target at index
                        // 2 gives an insert at 3.
                        int nodeIndex = parentNodeTarget.Parent.GetNodeIndex(insertPoint);
                        parentNodeTarget.Parent.InsertNode(nodeIndex + 1, newNode);
                    }
                    else
                    {
                        // if we get here then either insert is not supported on the parent, or the 
                        // target node is a member of a joins.sequence container
                        parentNodeTarget.Parent.DropNode(newNode);
                    }
                }
            }
            else
            {
                AddNode(newNode);
            }
        }

        /// <summary>
        /// This differs from the AddNodeToJob method in how it handles an insert point that cannot be found, Add does an AddNode
        /// to the JobRoot, drop will throw an exception 
        /// </summary>
        /// <param name="insertPoint"></param>
        /// <returns></returns>
        public void DropNodeToJob(IBaseJobNode newNode, JobNodeGuid insertPoint)
        {
            if (insertPoint.IsNotEmpty())
            {
                // find the node to insert a new node onto
                IBaseJobNode target = FindNode(insertPoint);
                if (target == null)
                {
                    throw new Exception("Cannot find the node to insert the job item");
                }

                // if we are dropping a new item directly onto another item it must be a supported container
                if (target is IBaseJobNodeContainer && ((IBaseJobNodeContainer)target).SupportsAdd)
                {
                    ((IBaseJobNodeContainer)target).DropNode(newNode);
                }
                else if (target.Parent.SupportsInsert)
                {
                    // insert the node after the target node
                    int nodeIndex = target.Parent.GetNodeIndex(target.JobNodeGuid) + 1;
                    target.Parent.InsertNode(nodeIndex, newNode);
                }
                else
                {
                    target.Parent.DropNode(newNode);
                }
            }
            else
            {
                AddNode(newNode);
            }
        }


        /// <summary>
        /// Moves a node from one position to another in the tree, known as a cut and paste job
        /// </summary>
        /// <param name="nodeId"></param>
        /// <param name="targetId"></param>
        public void DragDropNode(JobNodeGuid nodeId, JobNodeGuid targetId)
        {
            // find the node that is getting moved
            IBaseJobNode node = FindNode(nodeId);
            if (node == null)
            {
                throw new Exception("Unable to find the node with ID " + nodeId.ToString("B"));
            }

            // now find the parent node
            IBaseJobNodeContainer nodeParent = node.Parent;

            // if the parent is null, we cannot remove ourselves
            if (node.Parent == null || !nodeParent.SupportsRemove)
            {
                throw new Exception(String.Format("The node '{0}' cannot be removed from this container", node.JobNodeGuid));
            }
            
            // if targetId isEmpty the node is being dropped into the root container 
            if (targetId.IsEmpty())
            {
                // Here the node is removed with no restore, so if AddNode fails it is left
                // detached.
                nodeParent.RemoveNode(nodeId);
                this.AddNode(node);
            }
            else
            {
                IBaseJobNode target = FindNode(targetId);
                if (target == null)
                {
                    throw new Exception("Unable to find the target node with ID " + targetId.ToString("B"));
                }

                // The overload puts the node back in its old parent if the drop fails.
                DragDropNode(node, target, nodeParent);
            }
        }

        /// <summary>
        /// Deletes a node from the job tree, a node that is referenced by an input parameter cannot be deleted
        /// </summary>
        /// <param name="nodeGuid"></param>
        public void DeleteNode( JobNodeGuid nodeGuid )
        {
            // An empty guid is silently ignored, not treated as an error.
            if( nodeGuid.IsEmpty() )
            {
                return;
            }

            IBaseJobNode node = FindNode(nodeGuid);
            if (node == null)
            {
                throw new Exception("Unable to find the node with guid " + nodeGuid.ToString("B"));
            }

            // indicated if references exist for this guid in the variable space
            if (this.InputParameterMap.IsJobNodeReferenced(nodeGuid))
            {
                throw new JobNodeReferenceException();
            }

            IBaseJobNodeContainer parent = node.Parent;
            // Only the root lacks a parent, and the root cannot be deleted.
            if( parent == null )
            {
                throw new Exception("Unable to remove node " + nodeGuid.ToString("B") + " it is a root node");
            }

            if (!parent.SupportsRemove)
            {
                throw new Exception(String.Format("Cannot remove node {0} from container {1}, the container doesn't support removing", 
                    node.JobNodeGuid, 
                    parent.JobNodeGuid));
            }

            parent.RemoveNode(nodeGuid);
        }

        /// <summary>
        /// Finds the node before this node in the tree
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        public IBaseJobNode FindNextUpPosition( IBaseJobNode node, out bool movedContainers )
        {
            movedContainers = false;

            // the parent node cannot be null
            IBaseJobNode nodeBefore = null;
            if (node.Parent != null)
            {
                // A node at index 0 goes "up" to its own container, and movedContainers tells the
                // caller it left its level.
                int nodeIndex = node.Parent.GetNodeIndex(node.JobNodeGuid);
                if (nodeIndex > 0)
                {
                    nodeBefore = node.Parent[nodeIndex - 1];
                }
                else
                {
                    nodeBefore = node.Parent;
                    movedContainers = true;
                }
            }

            return nodeBefore;
        }

        /// <summary>
        /// Moves a node in the tree
        /// </summary>
        public void MoveNodeUp(IBaseJobNode node)
        {
            if (node.Parent == null)
            {
                throw new Exception("The node to be moved has a null parent");
            }

            if (!node.Parent.SupportsRemove)
            {
                throw new Exception("The parent of the node to be moved doesn't support removing the node");
            }

            IBaseJobNodeContainer nodeParent = node.Parent;            
            IBaseJobNode beforeNode = node;
            bool found = false;

            // Each pass steps one more position up, skipping positions whose containers refuse
            // inserts, until the node is placed or the root is passed.
            do
            {
                bool movedContainers;
                beforeNode = FindNextUpPosition(beforeNode, out movedContainers);

                // if its null we cannot move it up anymore so return
                if (beforeNode == null)
                {
                    return;
                }
                // there is a node before this node, if its a container we need to drop this node into the tree at the end
                else if (!movedContainers && beforeNode is IBaseJobNodeContainer)
                {
                    IBaseJobNodeContainer nodeBeforeParent;
                    int lastPositionInTree = ((IBaseJobNodeContainer)beforeNode).FindLastInsertPositionInTree(out nodeBeforeParent);
                    // The node is removed before the insert because the insert index is computed
                    // in the target container, not the old one.
                    nodeParent.RemoveNode(node.JobNodeGuid);
                    nodeBeforeParent.InsertNode(lastPositionInTree, node);
                    found = true;
                }
                else if (beforeNode.Parent != null && beforeNode.Parent.SupportsInsert)
                {
                    nodeParent.RemoveNode(node.JobNodeGuid);
                    // Inserting at the index of beforeNode puts the node just in front of it.
                    beforeNode.Parent.InsertNode(beforeNode.Parent.GetNodeIndex(beforeNode.JobNodeGuid), node);
                    found = true;
                }
                else
                {
                    // at this point the item to move is before a node that does not support inserting, so we continue
                    // up in the tree until we find a valid node the current node can be moved to
                }
            }
            while (!found);
        }

        /// <summary>
        /// Finds the node below this node in the tree
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        public IBaseJobNode FindNextDownPosition(IBaseJobNode node, out bool movedContainers)
        {
            movedContainers = false;

            // parent cannot be null
            IBaseJobNode nodeAfter = null;
            if (node.Parent != null)
            {
                int nodeIndex = node.Parent.GetNodeIndex(node.JobNodeGuid);
                // The last child moves "down" out to its container; movedContainers marks that the
                // walk left the level.
                if (nodeIndex == node.Parent.NodeCount - 1)
                {
                    nodeAfter = node.Parent;
                    movedContainers = true;
                }
                else
                {
                    nodeAfter = node.Parent[nodeIndex + 1];
                }
            }

            return nodeAfter;
        }

        /// <summary>
        /// Moves the node down when walking thru the tree
        /// </summary>
        /// <param name="node"></param>
        public void MoveNodeDown(IBaseJobNode node)
        {
            if (node.Parent == null)
            {
                throw new Exception("The node to be moved has a null parent");
            }

            if (!node.Parent.SupportsRemove)
            {
                throw new Exception("The parent of the node to be moved doesn't support removing the node");
            }

            IBaseJobNodeContainer nodeParent = node.Parent;
            IBaseJobNode nextNode = node;
            bool found = false;

            do
            {
                bool movedContainers;
                nextNode = FindNextDownPosition(nextNode, out movedContainers);

                // if its null we cannot move it down anymore so return
                if (nextNode == null)
                {
                    return;
                }
                // there is a node after this node, if its a container we need to drop this node into the tree at the start
                else if (!movedContainers && nextNode is IBaseJobNodeContainer)
                {
                    IBaseJobNodeContainer nextNodeParent;
                    // This is the first insert point, so a container below takes the node as its
                    // first child.
                    int lastPositionInTree = ((IBaseJobNodeContainer)nextNode).FindFirstInsertPoint(out nextNodeParent);
                    // Removing shifts indices in the old parent; when nextNodeParent is that same
                    // parent, the index from FindFirstInsertPoint was taken before the removal.
                    nodeParent.RemoveNode(node.JobNodeGuid);
                    nextNodeParent.InsertNode(lastPositionInTree, node);
                    found = true;
                }
                else if (nextNode.Parent != null && nextNode.Parent.SupportsInsert)
                {
                    nodeParent.RemoveNode(node.JobNodeGuid);
                    // The +1 puts the node just after nextNode, where the index is read after the
                    // node has been removed.
                    nextNode.Parent.InsertNode(nextNode.Parent.GetNodeIndex(nextNode.JobNodeGuid) + 1, node);
                    found = true;
                }
                else
                {
                    // at this point the item to move is after a node that does not support inserting, so we continue
                    // down in the tree until we find a valid node the current node can be moved to
                }
            }
            while (!found);
        }

        /// <summary>
        /// Moves a node down when walking thru the tree
        /// </summary>
        /// <param name="nodeGuid"></param>
        public void MoveNodeDown(JobNodeGuid nodeGuid)
        {
            IBaseJobNode node = FindNode(nodeGuid);
            if (node == null)
            {
                throw new Exception("Unable to find the node with guid " + nodeGuid.ToString("B"));
            }

            MoveNodeDown(node);
        }

        /// <summary>
        /// Moves a node up when walking thru the tree
        /// </summary>
        /// <param name="nodeGuid"></param>
        public void MoveNodeUp(JobNodeGuid nodeGuid)
        {
            // find the node id
            IBaseJobNode node = FindNode(nodeGuid);
            if (node == null)
            {
                throw new Exception("Unable to find the node with guid " + nodeGuid.ToString("B"));
            }

            MoveNodeUp(node);
        }

        /// <summary>
        /// This will walk the job document starting at the root and return a list of all nodes starting with the root. Each group found
        /// along the way will also have its subnodes walked and added to the list.
        /// </summary>
        /// <returns></returns>
        public virtual List<IBaseJobNode> GetAllNodes()
        {
            List<IBaseJobNode> nodes = new List<IBaseJobNode>();
            GetAllNodes(nodes);
            return nodes;
        }

		/// <summary>
		/// Recursively searches the node tree and returns all task nodes found along the way
		/// </summary>
		/// <returns>Returns a dictionary keyed by the job node's guid and mapped to a IBaseTaskJobNode reference</returns>
		public virtual Dictionary<JobNodeGuid, IBaseTaskJobNode> GetTaskNodes()
        {
            // The parameterless form leaves out tasks whose UseAvailableOutput is false; pass
            // false to get every task.
            return GetTaskNodes(true);
        }

		/// <summary>
		/// This method is designed to allow all task nodes whether they have any outputs defined or not, typically this will be used by the ui
		/// component so it can get a full list of all task nodes so it can update them all with the default mappings
		/// </summary>
		/// <returns></returns>
		public virtual Dictionary<JobNodeGuid,IBaseTaskJobNode> GetTaskNodes(bool ignoreTasksWithNoAvailableOutput)
		{
			Dictionary<JobNodeGuid,IBaseTaskJobNode> nodeList = new Dictionary<JobNodeGuid, IBaseTaskJobNode>();
			List<IBaseJobNode> allNodes = GetAllNodes();

			foreach(IBaseJobNode node in allNodes)
			{
				if( node is IBaseTaskJobNode)
				{
					IBaseTaskJobNode taskNode = node as IBaseTaskJobNode;
					if( taskNode.UseAvailableOutput || !ignoreTasksWithNoAvailableOutput )
					{
						// Dictionary.Add throws if two task nodes share a guid.
						nodeList.Add(taskNode.JobNodeGuid, taskNode);
					}
				}
			}
			return nodeList;
		}

        /// <summary>
        /// This will walk the job tree and remove mapping entries that are no longer needed and add new entries that should be
        /// in the map, this is typically used in updating the map in memory and is the hook for building the initial map
        /// </summary>
        public virtual void UpdateInputParameterMap()
        {
            Dictionary<JobNodeGuid, IBaseTaskJobNode> nodeList = GetTaskNodes(false);

            // go thru the variable map, make sure all nodes in the variable map
            // are still in the list of nodes, remove any that are not
            List<JobNodeGuid> nodeToRemove = new List<JobNodeGuid>(m_inputParameterMap.Keys);

            foreach (JobNodeGuid nodeGuid in nodeToRemove)
            {
                // remove any nodes no longer in the list
                if (!nodeList.ContainsKey(nodeGuid))
                {                
                    m_inputParameterMap.Remove(nodeGuid);
                }
            }

            // add any missing entries
            foreach (JobNodeGuid nodeGuid in nodeList.Keys)
            {
                // add any nodes not yet in the map
                if (!m_inputParameterMap.ContainsKey(nodeGuid))
                {
                    // Each new task gets an empty parameter collection, so every task node in the
                    // tree has a map entry afterwards.
                    m_inputParameterMap.Add(nodeGuid, new ParameterValueCollection());
                }
            }
        }

        /// <summary>
		/// This will walk the job tree and remove mapping entries that are no longer needed and add new entries that should be
		/// in the map, this is typically used in updating the map in memory and is the hook for building the initial map
		/// </summary>
		public virtual void UpdateInputParameterMap( JobInputParameterMap mergeMap )
		{
            UpdateInputParameterMap();

			// walk the merge map, all entries should be in the mege map since we just finished updating it
			foreach( JobNodeGuid nodeGuid in mergeMap.Keys )
			{
				// Merged entries replace existing values wholesale, and keys not in the tree are
				// added back, bypassing the clean-up just done.
				m_inputParameterMap[nodeGuid] = mergeMap[nodeGuid];
			}
		}

        /// <summary>
        /// Handles the drag/drop of a node onto the other position in the job.  This method will restore the node to its original position
        /// if an exception is thrown while perforing the node move and if the container supports adding.  If the container doesn't support
        /// add we leave the node out and just forward the exception.
        /// </summary>
        /// <param name="node"></param>
        /// <param name="target"></param>
        /// <param name="parent"></param>
        protected void DragDropNode(IBaseJobNode node, IBaseJobNode target, IBaseJobNodeContainer parent)
        {
            try
            {
                // The removal has to happen before the drop; otherwise the node would be in two
                // places and FindNode could return the old copy.
                parent.RemoveNode(node.JobNodeGuid);
                DropNodeToJob(node, target.JobNodeGuid);
            }
            catch (Exception ex)
            {
                // if we get an exception, we need to restore the node
                if (!parent.SupportsAdd)
                {
                    throw new Exception("An exception occurred while moving a node, and the parent doesn't support re-adding the node", ex);
                }

                // The restored node is appended at the end of the parent, not put back at its old
                // index.
                parent.AddNode(node);

                // A bare throw keeps the original exception and stack trace for the caller.
                throw;
            }

        }

        /// <summary>
        /// Write xml items, derived classes should override this but should also call the base class, the
        /// derived class should expect to be positioned inside a node (with any desired node attributes) 
        /// before the call to this method
        /// </summary>
        /// <param name="wr"></param>
        protected override void OnToXml(XmlTextWriter wr)
        {
            base.OnToXml(wr);

            // The input map comes after the subNodes element, and OnFromXml reads it back in the
            // same order.
            m_inputParameterMap.ToXml(wr);
        }

        /// <summary>
        /// Reads xml items that were written by the OnToXml call
        /// </summary>
        /// <param name="r"></param>
        protected override void OnFromXml(XmlReader r)
        {
            base.OnFromXml(r);            
            m_inputParameterMap = JobInputParameterMap.FromXml(r);
        }
    }
}
