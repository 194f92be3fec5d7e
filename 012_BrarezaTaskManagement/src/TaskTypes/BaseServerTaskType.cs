using System;
using Brareza.TaskManagement.Data;
using Brareza.TaskManagement.UI.ParamControls;
using Brareza.TaskManagement.UI.Attributes;
using Brareza.TaskManagement.Common;
using Brareza.TaskManagement.DAL;
using Brareza.NS.ItemManagement;
using Brareza.DotNetLib.Xml;
using Brareza.NS.Security;
using Brareza.TaskManagement.ServerTasks;
using System.Runtime.InteropServices;

namespace Brareza.TaskManagement.TaskTypes
{
	/// <summary>
	/// Base for task types whose jobs run on the server; derived types supply the task and its
	/// icons.
	/// </summary>
	[Guid("6B9A4D47-E577-4568-9583-49BD82EE89D8")]
	public abstract class BaseServerTaskType : BrarezaTaskType, IBaseServerTaskType 
	{
		public BaseServerTaskType() : base()
		{}

		public override string JobNodeType
		{
			get
			{
				// Assembly-qualified type name resolved at run time; the version and public key
				// token must match the deployed assembly exactly or the job node type cannot be
				// loaded.
				return "Brareza.TaskManagement.Jobs.ServerTaskJobNode, Brareza.TaskManagement, Version=7.0.1000.0, Culture=neutral, PublicKeyToken=99b1e4cc0d03f223";
			}
		}
	}
}
