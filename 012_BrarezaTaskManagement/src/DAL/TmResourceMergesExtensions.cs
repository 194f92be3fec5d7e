using System.Data;

namespace Brareza.TaskManagement.DAL
{
    public static class TmResourceMergesExtensions
    {
        /// <summary>
        /// Adds the merges as table "merge" and their highest Id as table "mergeId" (column maxId), as the task server reads them.
        /// </summary>
        public static void Add(TmResourceMerges merges, DataSet result)
        {
            result.Add(merges.Merges, "merge", true);
            DataTable mergeId = new DataTable();
            mergeId.Columns.Add("maxId", typeof(long));
            mergeId.Rows.Add(merges.MaxId);
            result.Add(mergeId, "mergeId", true);
        }

        public static DataSet ToDataSet(TmResourceMerges merges)
        {
            DataSet result = new DataSet();
            Add(merges, result);
            return result;
        }
    }
}
