/*
 * A server task job node for client jobs. It keeps all base behaviour and only swaps the execution
 * handler for an assembly-qualified client-side type name.
 */
using System.Runtime.InteropServices;
using Brareza.TaskManagement.Jobs;

namespace Brareza.TaskManagement.ClientTask.Jobs
{
    [Guid("d2fecf46-705c-4bc0-8b9f-afd1d960aab6")]
    public class ClientTaskJobNode : ServerTaskJobNode
    {
        /// <see cref="Brareza.TaskManagement.Common.Jobs.BaseJobRoot.ExecuteUI"/>
		public override string ExecHandlerNodeType
		{
			get { return "Brareza.ClientTask.Server.Jobs.ClientJobExecTaskNode, Brareza.ClientTask.Server, Version=8.0.0.0, Culture=neutral, PublicKeyToken=99b1e4cc0d03f223"; }
		}

    }
}
