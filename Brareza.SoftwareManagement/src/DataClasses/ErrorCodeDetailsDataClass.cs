/*
 * Gives out a new ErrorCodeDetailsDataTable for each request, bound to this data class and loaded
 * for the requested resource.
 */
using System;
using Brareza.Resource;

namespace Brareza.SoftwareManagement.DataClasses
{
	[System.Runtime.InteropServices.GuidAttribute("AE110B86-B357-4b29-B377-E8E728F847E5")]
	public class ErrorCodeDetailsDataClass : ResourceDataClass
	{
		public override IResourceDataTable GetResourceTable(Guid resourceGuid)
		{
			ErrorCodeDetailsDataTable table = new ErrorCodeDetailsDataTable(this);
			table.Load(resourceGuid);
			return table;
		}

	}
}
