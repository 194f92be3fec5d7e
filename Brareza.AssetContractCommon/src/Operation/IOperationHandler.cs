using System;
using System.Xml;
using Brareza.DotNetLib.Collections;
using Brareza.TaskManagement.Common.Execution;

namespace Brareza.AssetContractCommon.Operation
{
	/// <summary>
	/// Runs an operation as described by its "handler" node.
	/// </summary>
	public interface IOperationHandler
	{
		XmlNode HandlerXML { get; set; }

		ExecutionResult Execute(ParameterValueCollection inputParams, ParameterValueCollection outputParams);
	}
}
