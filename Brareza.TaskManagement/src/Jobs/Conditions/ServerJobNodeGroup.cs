using System;
using Brareza.TaskManagement.Common.Jobs;
using Brareza.TaskManagement.Data;
using Brareza.NS.Logging;
using System.Collections;

namespace Brareza.TaskManagement.Jobs.Conditions
{
    /// <summary>
    /// Sub job node class to support connecting two groups with a task.
    /// </summary>
    public class ServerJobNodeGroup : BaseJobNodeGroup, IServerJobExecution
    {
        /// <summary>
        /// Executes its sub nodes in order as one group and marks itself done when none is left to
        /// run.
        /// </summary>
        public ServerJobNodeGroup()
            : base()
        {
        }

        public override string ExecHandlerNodeType
        {
            get
            {
                // Uses the group class itself as the execution handler type.
                return this.GetType().AssemblyQualifiedName;
            }
        }

        public ServerJobExecStatus Execute(Hashtable jobState, ITaskExecutionInstance instance)
        {
            Hashtable executedNodes = (Hashtable)jobState["@ExecutedNodes"];
            ServerJobExecStatus statusCode = ServerJobExecStatus.Continue;

            // Made it here, then we are in a new path - must be a tree traversal that I haven't seen before
            executedNodes[this.JobNodeGuid] = null;

            // Repeats passes over the sub nodes until one returns Sleep or Done, or until no sub
            // node is left unfinished.
            while (ServerJobExecStatus.Continue == statusCode)
            {
                // We only need to execute the first node since the internal nodes
                // are chained together. 
                bool executedSubNode = false;
                for (int i = 0; i < this.SubNodes.Count; i++)
                {
                    IServerJobExecution subNode = (IServerJobExecution) this.SubNodes[i];
                    // A node runs if it was never seen or is still only marked as started (null),
                    // so a node that slept is resumed on the next call.
                    if (!executedNodes.Contains(subNode.JobNodeGuid) || null == executedNodes[subNode.JobNodeGuid])
                    {
                        statusCode = subNode.Execute(jobState, instance);
                        executedSubNode = true;
                        if (ServerJobExecStatus.Sleep == statusCode || ServerJobExecStatus.Done == statusCode)
                            break;
                    }
                }
                
                // When a pass runs nothing, every sub node is finished. The group is then marked
                // true and reports Continue so its parent moves on.
                if (false == executedSubNode)
                {
                    statusCode = ServerJobExecStatus.Continue;
                    executedNodes[this.JobNodeGuid] = true;
                    // We've processed all of the sub nodes, let's get out of here
                    break;
                }
            }

            return statusCode;
        }
    }
}
