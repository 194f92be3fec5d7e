using System;
using System.Collections.Generic;
using System.Xml;
using Brareza.DotNetLib.Xml;
using System.Runtime.InteropServices;

namespace Brareza.TaskManagement.Common.Jobs
{
	/// <summary>
	/// The fixed COM Guid keeps the type identity stable for COM callers across builds.
	/// </summary>
	[Guid("f9710670-7b10-4169-bd9c-860995ee9f3d")]
	public abstract class BaseIfThenElseJobNode : BaseJobNode, IBaseIfThenElseJobNode
	{
        /// <summary>
        /// After loading, the tree holds exactly three children in this order: condition, then
        /// group, else group.
        /// </summary>
        protected IBaseJobConditionNode m_condition;
        protected IBaseJobNodeContainer m_then;
        protected IBaseJobNodeContainer m_else;

		public virtual IBaseJobNodeContainer ThenGroup
		{
            get { return m_then; }
            set { m_then = value; }
		}

		public virtual IBaseJobNodeContainer ElseGroup
		{
            get { return m_else; }
            set { m_else = value; }
		}

		public virtual IBaseJobConditionNode Condition
		{
            get { return m_condition; }
            set { m_condition = value; }
		}

		public BaseIfThenElseJobNode()
		{
		}

        public override IBaseJobNode FindNode(JobNodeGuid nodeID)
        {
            IBaseJobNode found = null;

            // Searches itself, then the condition, then the then group, then the else group, and
            // returns the first match; all three children must be set or this throws.
            if (nodeID == JobNodeGuid)
            {
                found = this;
            }
            else
            {
                found = m_condition.FindNode(nodeID);
                if (found == null)
                {
                    found = ThenGroup.FindNode(nodeID);
                    if (found == null)
                    {
                        found = ElseGroup.FindNode(nodeID);
                    }
                }
            }
            return found;
        }

		/// <summary>
		/// Adds nodes depth first with this node ahead of its children, in the same order as
		/// FindNode searches.
		/// </summary>
		public override void GetAllNodes(List<IBaseJobNode> nodeList)
		{
			nodeList.Add(this);
			Condition.GetAllNodes(nodeList);
			ThenGroup.GetAllNodes(nodeList);
			ElseGroup.GetAllNodes(nodeList);
		}
        protected override void OnFromXml(XmlReader r)
        {
            base.OnFromXml(r);

			// deserialize the condition node here
			XmlTextReaderHelper.MoveToExpectedNode(r, "ifSubNodes");

			// An empty ifSubNodes element leaves the condition and both groups unset, which later
			// calls that use them do not allow.
			if (false == r.IsEmptyElement)
			{
				XmlNodeSetReader setReader = new XmlNodeSetReader(r);
				if (false == setReader.Next())
				{
					throw new Exception("Unable to find first sub-node for the condition");
				}

				// The three children must appear in this exact order; a fourth child is rejected,
				// so reading mirrors OnToXml.
				m_condition = (IBaseJobConditionNode)Load(r, LoadTypeAttribute);
				m_condition.Parent = this;

				if (false == setReader.Next())
				{
					throw new Exception("Unable to find second sub-node for the 'then' items");
				}

				ThenGroup = (IBaseJobNodeContainer)Load(r, LoadTypeAttribute);
				ThenGroup.Parent = this;

				if (false == setReader.Next())
				{
					throw new Exception("Unable to find third sub-node for the 'else' items");
				}

				ElseGroup = (IBaseJobNodeContainer)Load(r, LoadTypeAttribute);
				ElseGroup.Parent = this;

				if (setReader.Next())
					throw new Exception("Unexpected additional node after 'else' node");
			}
		}

		/// <summary>
		/// Serializes this object to the specified XML stream.
		/// </summary>
		/// <param name="wr">The XML stream to write to.</param>
        protected override void OnToXml(XmlTextWriter wr)
        {
			// write start tag first
			base.OnToXml(wr);

			// The write order must match what OnFromXml reads back: condition, then group, else
			// group.
			wr.WriteStartElement("ifSubNodes");
			m_condition.ToXml(wr);
			ThenGroup.ToXml(wr);
			ElseGroup.ToXml(wr);
			wr.WriteEndElement();
		}
		#region IBaseJobNodeContainer Members

		/// <summary>
		/// Gets/sets the node at the specified index
		/// </summary>
        public virtual IBaseJobNode this[int index]
		{
			get
			{
				// Index 0 is the then group and any other index, negative ones included, falls
				// through to the else group.
				if (index == 0)
                    return ThenGroup;
                else
                    return ElseGroup;
			}
			set
			{
                // The setter replaces the then group at index 0 and the else group at any other
                // index.
                if (index == 0)
                    ThenGroup = (IBaseJobNodeContainer)value;
				else
                    ElseGroup = (IBaseJobNodeContainer)value;
			}
		}

		/// <summary>
		/// Indicates if this node container supports the insertion of nodes.
		/// </summary>
		public bool SupportsInsert
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// Indicates if this node container supports the appending of nodes.
		/// </summary>
		public bool SupportsAdd
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// Indicates if this node container supports the deletion of nodes.
		/// </summary>
		public bool SupportsRemove
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// Gets the count of nodes in this node container.
		/// </summary>
		public int NodeCount
		{
			get
			{
				// Counts only the then and else groups; the condition is not reachable through the
				// indexer.
				return 2;
			}
		}

        /// <summary>
        /// Unsupported operation. Throws exception if called.
        /// </summary>
		public void InsertNode(int index, IBaseJobNode node)
		{
			throw new Exception("Insert node is not supported by an If..Then..Else node");
		}

        /// <summary>
        /// Unsupported operation. Throws exception if called.
        /// </summary>
        public void RemoveNode(JobNodeGuid nodeGuid)
		{
			throw new Exception("Remove node is not supported by an If..Then..Else node");
		}

		/// <summary>
		/// Drops the specified node onto this one.
		/// </summary>
		/// <param name="node">The node to drop.</param>
		public void DropNode(IBaseJobNode node)
		{
			// Dropping and adding always go to the then group; the else group is only filled from
			// XML or directly.
			ThenGroup.DropNode(node);
		}

		/// <summary>
		/// Appends a node onto this node container.
		/// </summary>
		/// <param name="node">The node to append.</param>
		public void AddNode(IBaseJobNode node)
		{
			ThenGroup.AddNode(node);
		}

		/// <summary>
		/// Attempts to find the last node in this node container.
		/// </summary>
		/// <param name="parent">The containing node found</param>
		/// <returns>The index of the item found.</returns>
		public int FindLastInTree(out IBaseJobNodeContainer parent)
		{
			// The last position in the tree lies in the else group, since it comes after the then
			// group in order.
			return ElseGroup.FindLastInTree(out parent);
		}

		/// <summary>
		/// Attempts to find the position to insert a node into the tree
		/// </summary>
		/// <param name="parent">The node container to insert into.</param>
		/// <returns>The index of the position to insert the node at.</returns>
		public virtual int FindLastInsertPositionInTree(out IBaseJobNodeContainer parent)
		{
			return ElseGroup.FindLastInsertPositionInTree(out parent);
		}

		/// <summary>
		/// Attempts to find the position to insert a node into the tree
		/// </summary>
		/// <param name="parent">The node container to insert into.</param>
		/// <returns>The index of the position to insert the node at.</returns>
        public int FindFirstInsertPoint(out IBaseJobNodeContainer parent)
		{
            parent = ThenGroup;
			return 0;
		}

		/// <summary>
		/// Returns the position of the specified node within this container.
		/// </summary>
		/// <param name="nodeID">The node ID to find.</param>
		/// <returns>The index position of the node.</returns>
		public int GetNodeIndex(JobNodeGuid nodeID)
		{
            // Any id that is not the then group's id, even one not in this node, yields 1.
            if (nodeID == ThenGroup.JobNodeGuid)
                return 0;
            else
                return 1;
		}
		#endregion
	}
}
