/*
 * An empty class marked obsolete, which points callers to SqlClientInserter.
 */
using System;

namespace Brareza.NS.ResourceManagement.Database
{
    [Obsolete("Please use SqlClientInserter")]
    public class DataLoaderOledbInserter
    {
    }
}
