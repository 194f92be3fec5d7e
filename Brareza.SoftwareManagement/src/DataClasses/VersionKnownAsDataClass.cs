/*
 * GetResourceTable builds a VersionKnownAsDataTable bound to this data class, has it Load the rows
 * of the given resource GUID, and returns the loaded table.
 */
using System;
using System.Runtime.InteropServices;
using Brareza.Resource;

namespace Brareza.SoftwareManagement.DataClasses
{
    [Guid("7AA27AA6-68B6-4100-A3F3-C284E81B543B")]
    public class VersionKnownAsDataClass : ResourceDataClass
    {
        public override IResourceDataTable GetResourceTable(Guid resourceGuid)
        {
            VersionKnownAsDataTable resourceTable = new VersionKnownAsDataTable( this );

            resourceTable.Load( resourceGuid );

            return resourceTable;
        }
    }
}
