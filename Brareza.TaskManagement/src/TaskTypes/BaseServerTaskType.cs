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
				// Type and assembly name resolved at run time; the assembly must be the one the
				// job node type is built into or it cannot be loaded.
				return "Brareza.TaskManagement.Jobs.ServerTaskJobNode, Brareza";
			}
		}
	}
}
