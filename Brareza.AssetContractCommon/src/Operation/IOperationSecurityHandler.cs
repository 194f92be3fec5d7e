using System;
using System.Collections.Generic;
using System.Xml;
using Brareza.DotNetLib.Collections;

namespace Brareza.AssetContractCommon.Operation
{
	/// <summary>
	/// Decides whether an operation may run, as described by its "Security" handler node.
	/// </summary>
	public interface IOperationSecurityHandler
	{
		XmlNode HandlerXML { get; set; }

		bool CheckSecurity(ParameterValueCollection inputParameters, IList<string> UserRoles);
	}
}
