/*
 * A job-tree node group for client jobs. Its only change from the base group is naming, by
 * assembly-qualified type name, the client-side type that executes it.
 */
using System;
using Brareza.TaskManagement.Common.Jobs;

namespace Brareza.TaskManagement.ClientTask.Jobs
{
    public class ClientJobNodeGroup : BaseJobNodeGroup
    {
        public ClientJobNodeGroup()
        {
        }

        /// <summary>
        /// Class name of the ClientJobExecNodeGroup node
        /// </summary>
		public override string ExecHandlerNodeType
		{
			get { return "Brareza.ClientTask.Server.Jobs.ClientJobExecNodeGroup, Brareza.ClientTask.Server, Version=8.0.0.0, Culture=neutral, PublicKeyToken=99b1e4cc0d03f223"; }
		}
    }
}
