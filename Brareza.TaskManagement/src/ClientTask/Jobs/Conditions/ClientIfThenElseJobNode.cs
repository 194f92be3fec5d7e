/*
 * An if/then/else job node for client jobs that reuses the server node's display and execution
 * logic but uses client groups, a client condition node and a client condition base class.
 */
using System;
using System.Runtime.InteropServices;
using Brareza.TaskManagement.Data;
using Brareza.TaskManagement.Jobs;
using Brareza.TaskManagement.Jobs.Conditions;

namespace Brareza.TaskManagement.ClientTask.Jobs.Conditions
{
    [Guid("7ebaaf71-f2f5-43e6-b8b9-0823e6ffd567")]
    public class ClientIfThenElseJobNode : ServerIfThenElseJobNode
    {
        /// <see cref="ServerIfThenElseJobNode.ConditionBaseClassGuid"/>
        protected override Guid ConditionBaseClassGuid
        {
            // The base class passes this GUID to the condition edit dialog as baseClassGuid, which
            // ties this node to client conditions.
            get { return typeof(BaseClientConditionTaskType).GUID; }
        }

        /// <summary>
        /// The base constructor runs first and builds server children. This constructor replaces
        /// them with client counterparts, and each replacement needs its Parent set again.
        /// </summary>
        public ClientIfThenElseJobNode()
        {
            m_then = new ClientJobNodeGroup();
            m_then.Parent = this;

            m_else = new ClientJobNodeGroup();
            m_else.Parent = this;

            m_condition = new ClientTaskConditionNode();
            m_condition.Parent = this;
        }

        /// <summary>
        /// Class name of the ClientJobIfThenElsExecNode node
        /// </summary>
		public override string ExecHandlerNodeType
		{
			get { return "Brareza.ClientTask.Server.Jobs.ClientJobIfThenElseExecNode, Brareza.ClientTask.Server, Version=8.0.0.0, Culture=neutral, PublicKeyToken=99b1e4cc0d03f223"; }
		}
    }
}
