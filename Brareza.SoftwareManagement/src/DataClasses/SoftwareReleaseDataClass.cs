/*
 * Provides the SoftwareRelease data class; GetResourceTable creates a SoftwareReleaseDataTable
 * bound to this class and loads it for the requested resource Guid.
 */
using System;
using System.Runtime.InteropServices;
using Brareza.Resource;

namespace Brareza.SoftwareManagement.DataClasses
{
	[Guid("8387b453-0f97-425a-8ab1-3334851b4270")]
	public class SoftwareReleaseDataClass : ResourceDataClass
	{
		public override IResourceDataTable GetResourceTable(System.Guid resourceGuid)
		{
			SoftwareReleaseDataTable softwareReleaseTable = new SoftwareReleaseDataTable(this);
			softwareReleaseTable.Load(resourceGuid);
			return softwareReleaseTable;
		}
	}
}
