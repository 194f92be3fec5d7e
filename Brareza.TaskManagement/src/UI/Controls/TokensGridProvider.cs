/*
 * Builds the DataTable behind TokenGrid from every token that BaseToken.GetTokensByName returns,
 * inside a profiling scope and a timed log operation. Each SimpleToken becomes one row with its
 * Guid, a display name that prefers the localized string-table entry, its creation date, and
 * search text holding its SQL statement. When the token has a description, a comment with that
 * description is put in front of the SQL. Tokens of other types are left out of the grid.
 */
using System;
using System.Data;
using System.Web;
using Brareza.DotNetLib.Logging;
using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;
using Brareza.NS.Utilities;
using Brareza.Profiling.CodeProfiling;
using Brareza.TaskManagement.Tokens;
using Brareza.TaskManagement.UI.Controls.Grid;

namespace Brareza.TaskManagement.UI.Controls
{
    public class TokensGridProvider : IGridDataTableProvider
    {
        public virtual DataTable LoadData(BrarezaGridControlOptions options, HttpRequest request)
        {
            using (var profiler = CodeProfiler.StartProfiling("TokensGridProvider", "LoadData"))
            {
                // The lambda decides whether the measurement is logged, which happens only when
                // LogHelper.General is above 1.
                using (var mo = EventLog.MeasureOperation(
                    EventLog.SEVERITY_PROFILE,
                    () => LogHelper.General > 1,
                    "Loading tokens UI data",
                    "TokensGridProvider",
                    "LoadData"))
                {
                    // retrieve tokens directly from the subsystem
                    var tokenGuids = BaseToken.GetTokensByName();

                    // Create table
                    var table = new DataTable();
                    // These column names must match the keys TokenGrid passes to
                    // Options.AddColumn.
                    table.Columns.Add("Guid", typeof(Guid));
                    table.Columns.Add("Name", typeof(String));
                    table.Columns.Add("CreatedDate", typeof(DateTime));

                    // columns supporting search
                    table.Columns.Add("TokenText", typeof(String));
                    table.Columns.Add("NameText", typeof(String));

                    // Populate table
                    table.BeginLoadData();
                    // The finally makes EndLoadData run even if a row fails, so the table leaves
                    // load mode before the exception propagates.
                    try
                    {
                        // Populate table
                        foreach (var baseToken in tokenGuids.Values)
                        {
                            // Entries that are not SimpleToken give null here and are skipped.
                            var token = baseToken as SimpleToken;
                            if (token != null)
                            {
                                // typecast into SimpleToken
                                var simpleToken = token;
                                // Create new row
                                var dataRow = table.NewRow();

                                dataRow["Guid"] = token.Guid;
                                dataRow["Name"] = token.Name;
                                dataRow["NameText"] = token.Name;

                                dataRow["TokenText"] = simpleToken.SqlStatement;

                                // Name and NameText start as the token's own name and are replaced
                                // when the string table has a non-empty entry for its name
                                // reference.
                                var stringFromStringTable = StringManager2.GetString(token.Guid, Item.NAMEREF);
                                if (!String.IsNullOrEmpty(stringFromStringTable))
                                {
                                    dataRow["Name"] = stringFromStringTable;
                                    dataRow["NameText"] = stringFromStringTable;
                                }

                                if (!String.IsNullOrEmpty(token.Description))
                                {
                                    var translatedDescription = StringManager2.GetString(token.Guid, Item.DESCRIPTIONREF);
                                    dataRow["TokenText"] =
                                        string.Format(
                                            "/*** {0} ***/ {1}",
                                            String.IsNullOrEmpty(translatedDescription) ? token.Description : translatedDescription,
                                            simpleToken.SqlStatement);
                                }

                                // display date
                                dataRow["CreatedDate"] = token.CreatedDate;

                                // Add row to table
                                table.Rows.Add(dataRow);
                            }
                        }
                    }
                    finally
                    {
                        table.EndLoadData();
                    }

                    // Rows come in dictionary order; TokenGrid sorts them by CreatedDate
                    // descending.
                    return table;
                }
            }
        }
    }
}
