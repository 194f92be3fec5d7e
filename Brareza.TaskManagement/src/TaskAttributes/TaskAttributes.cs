/*
 * Two marker attributes with no members. TaskAccess.GetTaskInfo passes
 * IrrelevantStandaloneAttribute when it filters input parameters.
 */
using System;


namespace Brareza.TaskManagement.TaskAttributes
{
	[Serializable]
	public class DontAllowParamMappingAttribute : Attribute
	{
		public DontAllowParamMappingAttribute () : base() {}
	}

	[Serializable]
	public class IrrelevantStandaloneAttribute : Attribute
	{
		public IrrelevantStandaloneAttribute () : base() {}
	}
}
