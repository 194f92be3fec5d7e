/*
 * Provides the SoftwareComponentKnownAs data class; GetResourceTable creates a
 * SoftwareComponentKnownAsDataTable bound to this class and loads it for the given resource Guid.
 */
using System;
using System.Runtime.InteropServices;
using Brareza.Resource;

namespace Brareza.SoftwareManagement.DataClasses
{
	[Guid("37D030CE-C58F-4043-A421-8031A2846516")]
	public class SoftwareComponentKnownAsDataClass : ResourceDataClass
	{
		public override IResourceDataTable GetResourceTable(System.Guid resourceGuid)
		{
			SoftwareComponentKnownAsDataTable softwareComponentKnownAsTable = new SoftwareComponentKnownAsDataTable(this);
			softwareComponentKnownAsTable.Load(resourceGuid);
			return softwareComponentKnownAsTable;
		}
	}
}
