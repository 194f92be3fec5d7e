using System;
using System.Data;

namespace Brareza.TaskManagement.DAL
{
    /// <summary>
    /// Resource merge requests, one row each (Id, Resource1Guid, Resource2Guid, MergeDate, ...).
    /// </summary>
    public class TmResourceMerges
    {
        public DataTable Merges;

        public int Count
        {
            get { return Merges == null ? 0 : Merges.Rows.Count; }
        }

        /// <summary>
        /// The highest merge Id, or -1 when there is none.
        /// </summary>
        public long MaxId
        {
            get
            {
                long max = -1;
                if (Merges != null)
                {
                    foreach (DataRow row in Merges.Rows)
                    {
                        if (row["Id"] != DBNull.Value)
                            max = Math.Max(max, Convert.ToInt64(row["Id"]));
                    }
                }
                return max;
            }
        }
    }
}
