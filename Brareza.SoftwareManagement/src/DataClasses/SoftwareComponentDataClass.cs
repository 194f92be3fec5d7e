/*
 * Provides the SoftwareComponent data class, whose GetResourceTable builds a
 * SoftwareComponentDataTable bound to it and loads the rows for one resource Guid.
 */
using System;
using System.Runtime.InteropServices;
using Brareza.Resource;

namespace Brareza.SoftwareManagement.DataClasses
{
	[Guid("67B5890B-5319-4e5e-9CD4-D2C3951C62F3")]
	public class SoftwareComponentDataClass : EditableResourceDataClass
	{
		public override IResourceDataTable GetResourceTable(System.Guid resourceGuid)
		{
			SoftwareComponentDataTable softwareComponentTable = new SoftwareComponentDataTable(this);
			softwareComponentTable.Load(resourceGuid);
			return softwareComponentTable;
		}
	}
}
