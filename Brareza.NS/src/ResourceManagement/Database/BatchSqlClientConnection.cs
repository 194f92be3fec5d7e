/*
 * Defines a connection that names itself "Batch" to its base class and creates SqlClientInserter
 * objects for loading rows into a named table.
 */
using System.Runtime;
using System.Runtime.CompilerServices;
using Brareza.NS.ResourceManagement.Interfaces;

namespace Brareza.NS.ResourceManagement.Database
{
    public class BatchSqlClientConnection : SqlClientConnectionBase
    {
        [TargetedPatchingOptOut("Performance critical")]
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public BatchSqlClientConnection() : base("Batch")
        { }

        [TargetedPatchingOptOut("Performance critical")]
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal BatchSqlClientConnection(bool ignoreMissingColumns) : base("Batch", ignoreMissingColumns)
        { }

        public override IDataLoaderInserter2 CreateInserter(string dataTableName, bool isEventTable, int estimatedRowCount)
        {
            // Each call builds a new inserter and passes on the IgnoreMissingColumns flag that the
            // internal constructor may have set.
            return new SqlClientInserter(dataTableName, isEventTable, estimatedRowCount, IgnoreMissingColumns);
        }
    }
}
