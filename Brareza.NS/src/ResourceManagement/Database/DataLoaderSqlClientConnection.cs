/*
 * Supplies a "Dataloader" connection that hands out DataLoaderSqlClientInserter objects, plus
 * extension methods that load one resource's rows from a flat list of name/value arguments. Merge
 * and Delete both call Load with partial update switched on. Load groups the pairs into
 * DataClassRow objects and passes them, together with the connection, to
 * DataClassRowCollection.LoadData.
 */
using System;
using System.Runtime;
using System.Runtime.CompilerServices;
using Brareza.NS.ResourceManagement.Interfaces;

namespace Brareza.NS.ResourceManagement.Database
{
    public class DataLoaderSqlClientConnection : SqlClientConnectionBase
    {
        [TargetedPatchingOptOut("Performance critical")]
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public DataLoaderSqlClientConnection() : base("Dataloader")
        { }

        [TargetedPatchingOptOut("Performance critical")]
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal DataLoaderSqlClientConnection(bool ignoreMissingColumns) : base("Dataloader", ignoreMissingColumns)
        { }

        public override IDataLoaderInserter2 CreateInserter(string dataTableName, bool isEventTable, int estimatedRowCount)
        {
            return new DataLoaderSqlClientInserter(dataTableName, isEventTable, estimatedRowCount, IgnoreMissingColumns);
        }
    }

    internal static class DataLoaderSqlClientConnectionExtensions
    {
        public static void Merge(this IDataLoaderConnection connection, DataClass dataClass, System.Guid guidResource, params object[] pairs)
        {
            Load(connection, dataClass, guidResource, DataClassRow.Action.Merge, true, pairs);
        }

        public static void Delete(this IDataLoaderConnection connection, DataClass dataClass, System.Guid guidResource, params object[] pairs)
        {
            Load(connection, dataClass, guidResource, DataClassRow.Action.Delete, true, pairs);
        }

        public static void Load(this IDataLoaderConnection connection, DataClass dataClass, System.Guid guidResource, DataClassRow.Action action, bool partialUpdate, params object[] pairs)
        {
            DataClassRows dcs = new DataClassRows(4);
            DataClassRow dc = null;
            // Pairs are read two at a time, and an odd trailing element is ignored: for example,
            // five arguments give two pairs.
            for (var i = 0; i < pairs.Length / 2; i++)
            {
                string fieldName = (string)pairs[i * 2];
                // A null name acts as a row separator and its value is skipped, so consecutive
                // separators never add an empty row.
                if (fieldName == null)
                {
                    //start a new row
                    if (dc != null)
                    {
                        dcs.Add(dc);
                    }

                    dc = null;
                }
                else
                {
                    if (dc == null)
                    {
                        dc = new DataClassRow();
                        dc.ResourceGuid = guidResource;
                        dc.RowAction = action;
                    }
                    // Each value is stored as its ToString text, so a null value throws here.
                    dc.SetColumn(fieldName, pairs[i * 2 + 1].ToString());
                }
            }
            //add the last one
            if (dc != null)
            {
                dcs.Add(dc);
            }

            // Rows reach the loader only here, in a single call, and every row carries the same
            // resource guid and action.
            DataClassRowCollection.LoadData(dataClass, dcs, partialUpdate, connection);
        }
    }
}
