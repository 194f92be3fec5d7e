/*
 * Runs a job group's child nodes in list order against shared job state and returns a status
 * telling the caller whether to continue, sleep or stop. Each pass scans SubNodes for one not yet
 * in the "@ExecutedNodes" table, or present with a null value, and executes it. A pass stops early
 * when a child returns Sleep or Done. Passes repeat while the status stays Continue.
 */
using System;
using System.Collections;
using Brareza.NS.Logging;

namespace Brareza.TaskManagement.Jobs
{
	/// <summary>
	/// Handles execution of for group and sub node information
	/// </summary>
	public class ServerJobNodeGroup : TaskManagement.Common.Jobs.BaseJobNodeGroup, IServerJobExecution
	{
		#region constructors and destructors
		public ServerJobNodeGroup() : base() {}
		#endregion

		#region exec node type override
		public override string ExecHandlerNodeType { get { return typeof(ServerJobNodeGroup).AssemblyQualifiedName; } }
		#endregion

        #region IServerJobExecution members
        public ServerJobExecStatus Execute( Hashtable jobState, TaskManagement.Data.ITaskExecutionInstance instance )
		{
            Hashtable executedNodes = (Hashtable)jobState["@ExecutedNodes"];
            ServerJobExecStatus execStatus = ServerJobExecStatus.Continue;

            do
            {
                bool foundMissingNode = false;
                for ( int i = 0; i < SubNodes.Count; i++ )
                {
                    IServerJobExecution nodeExec = (IServerJobExecution)SubNodes[i];
                    // A null entry means the node has been started but its result has not been
                    // recorded yet, so the node runs again to poll it.
                    if ( !executedNodes.Contains( nodeExec.JobNodeGuid ) || executedNodes[nodeExec.JobNodeGuid] == null )
                    {
                        execStatus = nodeExec.Execute( jobState, instance );
                        foundMissingNode = true;
                        if ( ServerJobExecStatus.Sleep == execStatus || ServerJobExecStatus.Done == execStatus )
                            break;
                    }
                }

                // If a whole pass found nothing pending, every child has a recorded result, so the
                // group reports Continue to let its parent move on.
                if ( !foundMissingNode )
                {
                    execStatus = ServerJobExecStatus.Continue;
                    break;
                }
            } while ( ServerJobExecStatus.Continue == execStatus );
			return execStatus;
		}
		#endregion
	}
}
