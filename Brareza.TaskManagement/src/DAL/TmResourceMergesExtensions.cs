using System.Collections;
using System.Data;

namespace Brareza.TaskManagement.DAL
{
    public static class TmResourceMergesExtensions
    {
        /// <summary>
        /// Adds the merges, if any, as table "merge" and their highest Id as table "mergeId" (column maxId), as the task server reads them.
        /// </summary>
        public static void Add(TmResourceMerges merges, DataSet result)
        {
            if (merges.Count == 0)
                return;
            result.Add(merges.Merges, "merge", true);
            DataTable mergeId = new DataTable();
            mergeId.Columns.Add("maxId", typeof(long));
            mergeId.Rows.Add(merges.MaxId);
            result.Add(mergeId, "mergeId", true);
        }

        /// <summary>
        /// The same for a local task server: entries "merge" (the table) and "mergeId" (the highest Id).
        /// </summary>
        public static void Add(TmResourceMerges merges, Hashtable result)
        {
            if (merges.Count == 0)
                return;
            result["merge"] = merges.Merges;
            result["mergeId"] = merges.MaxId;
        }

        public static DataSet ToDataSet(TmResourceMerges merges)
        {
            DataSet result = new DataSet();
            Add(merges, result);
            return result;
        }
    }
}
