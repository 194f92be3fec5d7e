/*
 * Reads and writes the data tables of a ResourceItem by table name, treating the first row not
 * marked deleted as the table's single row. Deleted rows are skipped because ADO.NET throws when a
 * deleted row's values are read. Setters reuse that row or append one, while AddTableRow always
 * appends. The resource-level methods throw InvalidOperationException when the resource is null
 * or, for writes, when the table is absent.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Brareza.Resource;

namespace Brareza.SoftwareManagement.Utilities
{
    public static class DataclassHelper
    {
        #region Helpers

        /// <summary>
        /// Returns null when the table is absent, has no rows, or holds only deleted rows.
        /// </summary>
        private static DataRow GetSingleDataRow(ResourceItem res, string tableName)
        {

            ResourceDataTable table = res.Data.Tables[tableName];
            if (table != null && (table.Rows.Count > 0))
                return table.Rows.Cast<DataRow>().Where(dr => dr.RowState != DataRowState.Deleted).FirstOrDefault();

            return null;
        }

        #endregion

        public static void SetTableColumn(ResourceItem res, string tableName, string columnName, object value)
        {
            if (res == null)
                throw new InvalidOperationException("Resource is null.");

            ResourceDataTable table = res.Data.Tables[tableName];
            if (table == null)
                throw new InvalidOperationException("Resource " + res + " doesn't have " + tableName + " data class assigned.");

            SetTableColumn(table, columnName, value);
        }

        public static bool DataExists(ResourceItem res, string tableName)
        {
            if (res == null)
                throw new InvalidOperationException("Resource is null.");

            ResourceDataTable table = res.Data.Tables[tableName];

            // Rows marked deleted are not counted, so a table holding only deleted rows reports false.
            return (table != null) && table.Rows.Cast<DataRow>().Any(dr => dr.RowState != DataRowState.Deleted);
        }


        /// <summary>
        /// For example, with rows [deleted, live] the live row is updated. With only a deleted row,
        /// a new row is appended and receives the value.
        /// </summary>
        private static void SetTableColumn(ResourceDataTable table, string columnName, object value)
        {
            DataRow row = null;
            if (table.Rows.Count > 0)
                row = table.Rows.Cast<DataRow>().Where(dr => dr.RowState != DataRowState.Deleted).FirstOrDefault();

            if (row == null)
            {
                row = table.NewRow();
                table.Rows.Add(row);
            }

            row[columnName] = value;
        }

        /// <summary>
        /// Adds a row entitled by tableName to data tables for resource res with values from Dictionary tr
        /// </summary>
        public static void AddTableRow(ResourceItem res, string tableName, Dictionary<string, object> tr)
        {
            if (res == null)
                throw new InvalidOperationException("Resource is null.");
            if (tr == null)
                throw new InvalidOperationException("Table row is null.");

            ResourceDataTable table = res.Data.Tables[tableName];
            if (table == null)
                throw new InvalidOperationException("Resource " + res + " doesn't have " + tableName + " data class assigned.");

            // Each dictionary key must be a column name of the table. The row is added only after
            // every value is set, so an unknown key throws before anything is added.
            DataRow row = table.NewRow();
            foreach (string key in tr.Keys)
                row[key] = tr[key];
            table.Rows.Add(row);
        }

        /// <summary>
        /// Clears all the data in the table
        /// </summary>
        public static void ClearData(ResourceItem res, string tableName)
        {
            if (res == null)
                throw new InvalidOperationException("Parameter is invalid.");

            ResourceDataTable table = res.Data.Tables[tableName];
            // An absent table is left alone rather than raising an error.
            if (table != null)
                table.Delete();
        }

        public static string GetStringColumn(ResourceItem res, string tableName, string columnName)
        {
            DataRow row = GetSingleDataRow(res, tableName);
            // A DBNull value and a missing row both map to null, so callers can tell them apart
            // from an empty string. Other values come back through ToString.
            if( row == null || DBNull.Value.Equals( row[columnName]) )
            {
                return null;
            }
            return row[columnName].ToString( );
        }
    }
}
