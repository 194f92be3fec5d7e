using System;
using System.Collections.Generic;
using Brareza.DotNetLib.Collections;

namespace Brareza.TaskManagement.Common.Data
{
	public interface IBaseTaskExecutionInstance
	{
		TaskInstanceGuid TaskInstanceGuid { get; }
		Guid ParentTaskInstanceGuid { get; }
		TaskVersionGuid TaskVersionGuid { get; }
		JobNodeGuid JobNodeGuid { get; }
		BrarezaResourceGuid ResourceGuid { get; }
		ParameterValueCollection InputParameterValues { get; }
		ParameterValueCollection OutputPropertyValues { get; }
		bool Success { get; }
		Dictionary<TaskInstanceGuid, IBaseTaskExecutionInstance> ChildInstances { get; }
		TaskInstanceStatus InstanceStatus { get; }
		string InstanceType { get; }
		int ReturnCode { get; }
	}
}
