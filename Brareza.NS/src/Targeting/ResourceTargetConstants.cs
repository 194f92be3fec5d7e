/*
 * Keeps fixed filter GUIDs in read-only static fields and gathers them in one collection, so
 * callers can check whether a GUID belongs to the reserved set.
 */
namespace Brareza.NS.Targeting
{
    using System;
    using System.Collections.Generic;

    internal static class ResourceTargetConstants
    {
        public static class ReservedFilters
        {
            public static readonly Guid AllUsersFilterGuid = new Guid("25BB095F-9C12-460f-AC6D-C34E33EBB344");
            public static readonly Guid AllComputersCollectionFilterGuid = new Guid("EDB9C0CF-1EE9-4ba2-BC47-5BDF23AD5B05");
            public static readonly Guid ComputerScopeCollectionFilterGuid = new Guid("5529E89C-A28D-4b81-92F4-096A4907FD68");

            /// <summary>
            /// Declared after the three fields so their values are already set when it is built;
            /// being an array, it throws on Add and Remove.
            /// </summary>
            public static readonly ICollection<Guid> AllReservedFilterGuids
                = new[]
                  {
                      AllUsersFilterGuid,
                      AllComputersCollectionFilterGuid,
                      ComputerScopeCollectionFilterGuid
                  };
        }
    }
}
