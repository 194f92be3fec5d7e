/*
 * Each GetResourceTable call builds a new ServicePackDataTable bound to this data class, loads the
 * given resource's rows into it and returns it.
 */
using System;
using Brareza.Resource;

namespace Brareza.SoftwareManagement.DataClasses
{
	[System.Runtime.InteropServices.GuidAttribute("dd48aa0a-76b5-43b5-9a3f-cbd16605d53e")]

	public class ServicePackDataClass : EditableResourceDataClass
	{
		#region IResouceDataClass

		public override IResourceDataTable GetResourceTable(System.Guid resourceGuid)
		{
			ServicePackDataTable aTable = new ServicePackDataTable(this);
			aTable.Load(resourceGuid);
			return aTable;
		}

		#endregion
	}
}
