/*
 * A server-run if/then/else job node. It owns a condition node and then/else groups, shows them as
 * two sibling display nodes, and runs them against jobState["@ExecutedNodes"]. That Hashtable is
 * keyed by job node Guid, and a missing or null entry means the node still has to run. Execute
 * runs the condition, reads its boolean outcome, drives the chosen group, and finally stores the
 * outcome under this node's Guid.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Web;
using Brareza.NS.Serialization;
using Brareza.NS.Utilities;
using Brareza.TaskManagement.Common;
using Brareza.TaskManagement.Common.Jobs;
using Brareza.TaskManagement.Data;

namespace Brareza.TaskManagement.Jobs.Conditions
{
    [Guid("51e4ac81-b5a9-4487-a842-fb43c2fd4bbe")]
    public class ServerIfThenElseJobNode : BaseIfThenElseJobNode, IServerJobExecution
    {
        private static readonly BrarezaResourceManager _rm = BrarezaResourceManager.GetResourceManager(typeof(ServerIfThenElseJobNode));

        /// <summary>
        /// Each child gets Parent set to this node. Derived constructors that replace the children
        /// must do the same.
        /// </summary>
        public ServerIfThenElseJobNode()
        {
            m_then = new ServerJobNodeGroup();
            m_then.Parent = this;

            m_else = new ServerJobNodeGroup();
            m_else.Parent = this;

            m_condition = new ServerTaskConditionNode();
            m_condition.Parent = this;
        }

        /// <summary>
        /// Context-sensitive guid of condition base class...
        /// </summary>
        protected virtual Guid ConditionBaseClassGuid
        {
            get { return typeof(BaseServerConditionTaskType).GUID; }
        }

        public override string ExecHandlerNodeType
        {
            // Returns the runtime type, so a derived class without an override reports its own
            // type name.
            get { return GetType().AssemblyQualifiedName; }
        }

        public override void AddDisplayNodes(JobDisplayNode node)
        {
            // Derived nodes override ConditionBaseClassGuid to open this dialog for a different
            // condition family. selectedNodeGuid identifies this node.
            string editUrl
                = "/Brareza/TaskManagement/EditConditionDialog.aspx?"
                 + "baseClassGuid=" + ConditionBaseClassGuid + "&"
                 + "createNew=false&"
                 + "selectedNodeGuid=" + JobNodeGuid;

            string editXmlWindow = "";


            {
                JobDisplayNode ifNode = new JobDisplayNode(
                    "/Brareza/TaskManagement/images/condition.gif",
                    m_condition.GetDescription(JobConditionDescriptionType.ShortAndMedium, Root),
                    _rm.GetString("iftip"),
                    JobNodeGuid,
                    Condition.JobNodeGuid,
                    DisplayNodeDragDrop.SourceAndDestination,
                    editUrl,
                    editXmlWindow);
                node.SubNodes.Add(ifNode);

                m_then.AddDisplayNodes(ifNode);
            }

            {
                JobDisplayNode elseNode = new JobDisplayNode(
                    "/Brareza/TaskManagement/images/condition.gif",
                    _rm.GetString("else"),
                    _rm.GetString("elsetip"),
                    ElseGroup.JobNodeGuid,
                    JobNodeGuid.EmptyNode,
                    DisplayNodeDragDrop.Destination,
                    string.Empty,
                    string.Empty);
                node.SubNodes.Add(elseNode);

                m_else.AddDisplayNodes(elseNode);
            }
        }

        /// <summary>
        /// Checks the condition.
        /// </summary>
        protected ServerJobExecStatus CheckCondition(Hashtable jobState, ITaskExecutionInstance instance, Hashtable executedNodes)
        {
            var status = ServerJobExecStatus.Continue;

            // Runs only while this node has no stored result. The entry is set to null to mark the
            // node as pending.
            if (!(executedNodes.Contains(JobNodeGuid) && executedNodes[JobNodeGuid] != null))
            {
                executedNodes[JobNodeGuid] = null;

                if (!executedNodes.Contains(Condition.JobNodeGuid) || executedNodes[Condition.JobNodeGuid] == null)
                {
                    // The condition runs only while its own entry is missing or null. If it
                    // already has a value, status stays Continue and the stored outcome is reused.
                    IServerJobExecution conditionNode = (IServerJobExecution)Condition;
                    status = conditionNode.Execute(jobState, instance);
                }
            }
            return status;
        }

        /// <summary>
        /// Executes the node.
        /// </summary>
        /// <param name="jobState">State for the current job execution</param>
        /// <param name="instance">The job instance that is being executed</param>
        /// <returns><see cref="ServerJobExecStatus"/></returns>
        public ServerJobExecStatus Execute(Hashtable jobState, ITaskExecutionInstance instance)
        {
            var status = ServerJobExecStatus.Continue;

            var executedNodes = (Hashtable)jobState["@ExecutedNodes"];

            status = CheckCondition(jobState, instance, executedNodes);

            if (status == ServerJobExecStatus.Continue)
            {
                // The condition's entry holds a TaskInstanceGuid, and that instance's Guid keys
                // the boolean outcome. Both entries are therefore expected to be set whenever
                // status is Continue.
                Guid condKey = ((TaskInstanceGuid)executedNodes[Condition.JobNodeGuid]).Guid;
                bool conditionResult = (bool)executedNodes[condKey];

                var node = (IServerJobExecution)(conditionResult ? ThenGroup : ElseGroup);

                // The chosen group runs repeatedly while it returns Continue, and Sleep or Done is
                // returned unchanged. A later Execute call then finds this node still null, skips
                // the condition and resumes the same branch.
                do
                {
                    if (!executedNodes.Contains(node.JobNodeGuid) || executedNodes[node.JobNodeGuid] == null)
                    {
                        status = node.Execute(jobState, instance);
                    }
                    else
                    {
                        // Once the group has a non-null entry, this node stores the condition
                        // result. Parents then skip it because its entry is non-null.
                        executedNodes[JobNodeGuid] = conditionResult;
                        status = ServerJobExecStatus.Continue;
                        break;
                    }
                }
                while (status == ServerJobExecStatus.Continue);
            }
            return status;
        }
    }
}
