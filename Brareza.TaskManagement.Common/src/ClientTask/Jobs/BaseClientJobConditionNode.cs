#region Using directives

using System;
using System.Runtime.InteropServices;

using Brareza.TaskManagement.Common.Jobs;

#endregion

namespace Brareza.TaskManagement.Common.ClientTask.Jobs
{
	/// <summary>
	/// This class extends BaseJobConditionNode and defines the ExecHandlerNodeType
	/// </summary>
	[Guid( "8cdb9aff-d962-480c-8c69-fddd52f49b7c" )]
	public abstract class BaseClientJobConditionNode : BaseJobConditionNode
	{
		#region Properties

		/// <summary>
		/// This read-only override property gets the type of exec handler node that has been assigned
		/// </summary>
		public override string ExecHandlerNodeType
		{
			// This is a fully qualified type name including version and key, so it must follow the
			// server assembly when that changes.
			get { return "Brareza.ClientTask.Server.Jobs.ClientJobExecConditionTaskNode, Brareza.ClientTask.Server, Version=8.0.0.0, Culture=neutral, PublicKeyToken=99b1e4cc0d03f223"; }
		}

		#endregion

		public BaseClientJobConditionNode()
		{
		}
	}
}
