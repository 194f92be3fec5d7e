/*
 * GetResourceTable creates a WindowsOperatingSystemDataTable for this editable data class, loads
 * the given resource's rows into it and returns the table.
 */
using System;
using System.Runtime.InteropServices;
using Brareza.Resource;

namespace Brareza.SoftwareManagement.DataClasses
{
	[Guid("d34d113b-d39a-47bc-931c-97aa85cdc29a")]
	public class WindowsOperatingSystemDataClass : EditableResourceDataClass
	{
		public override IResourceDataTable GetResourceTable( Guid resourceGuid )
		{
			WindowsOperatingSystemDataTable resourceTable = new WindowsOperatingSystemDataTable( this );

			resourceTable.Load( resourceGuid );

			return resourceTable;
		}
	}
}
