using System;
using System.Data;
using System.Collections.Generic;
using System.Linq;

using Brareza.WebControls;

using Brareza.NS;
using Brareza.NS.Logging;

namespace Brareza.NS.UI.Helpers 
{
	/// <summary>
	/// Helper that simplifies building and reading grid data tables.
	/// </summary>
	public abstract class GridHelper 
	{
        /// <summary>
        /// This will create a DataTable from the input information.
        /// </summary>
        /// <param name="arColumns">The set of column names for a table</param>
        /// <returns>Returns a new datatable based on the inputs</returns>
        /// <exception cref="System.ArgumentNullException">Throws this if the input parameter is null</exception>
        public static DataTable CreateDataTable(GridColumn[] arColumns)
        {
            // Passes an empty table name, so the table gets the default name that DataTable
            // assigns when given an empty string.
            return CreateDataTable(string.Empty, arColumns);
        }

        /// <summary>
        /// This will create a DataTable from the input information.
        /// </summary>
        /// <param name="sTableName">A table name (so the DataGrid knows how to refer to it)</param>
        /// <param name="arColumns">The set of column names for a table</param>
        /// <returns>Returns a new datatable based on the inputs</returns>
        /// <exception cref="System.ArgumentNullException">Throws this if the input parameter is null</exception>
        public static DataTable CreateDataTable(string sTableName, GridColumn[] arColumns)
        {
            if (arColumns == null) { throw new ArgumentNullException("arColumns"); }

            DataTable oDataTable = new DataTable(sTableName);
            oDataTable.Locale = System.Globalization.CultureInfo.CurrentUICulture;

            ICollection<DataColumn> oUniqueColumns = null;
            DataColumn oPKColumn = null;
            DataColumn oPageColumn;
            foreach (GridColumn oField in arColumns)
            {
                // A null or duplicate column name, or a null type, makes the DataColumn
                // constructor or Columns.Add throw; nothing here catches it.
                oPageColumn = new DataColumn(oField.sColumnName, oField.sysType);

                oDataTable.Columns.Add(oPageColumn);

                // Only the first column flagged PrimaryKey becomes the key. A later PrimaryKey
                // column that also has bKey set joins the unique set instead, and one without bKey
                // gets no constraint.
                if (oField.PrimaryKey && oPKColumn == null) { oPKColumn = oPageColumn; }
                else if (oField.bKey)
                {
                    if (oUniqueColumns == null)
                    {
                        oUniqueColumns = new List<DataColumn>();
                    }

                    // All bKey columns go into a single composite constraint, so uniqueness
                    // applies to the combination of their values, not to each column on its own.
                    oUniqueColumns.Add(oPageColumn);
                }
            }

            // If we found a stated primary key, use it.
            if (oPKColumn != null)
            {
                // Setting PrimaryKey adds its own unique constraint and makes that column
                // non-nullable.
                oDataTable.PrimaryKey = new DataColumn[] { oPKColumn };
            }

            if (oUniqueColumns != null)
            {
                // If the unique set holds exactly the same columns as the primary key, adding this
                // constraint can fail as a duplicate. Because of the else-if above, the primary
                // key column itself never lands in this set.
                UniqueConstraint oUKConstraint = new UniqueConstraint(Enumerable.ToArray(oUniqueColumns));
                oDataTable.Constraints.Add(oUKConstraint);
            }
            return oDataTable;
        }

        /// <summary>
        /// Helper that retrieves the grid's datasource as a DataTable (caller uses Rows.Count
        /// to see number of rows read).
        /// </summary>
        /// <param name="oGrid">The grid control to analyze</param>
        /// <returns>the DataTable that is the grid's datasource</returns>
        public static DataTable GetDataTable(GridControl oGrid)
        {

            // A null grid is a caller error and throws. An unsupported or empty data source
            // returns null instead.
            if (oGrid == null) { throw new ArgumentNullException("oGrid"); }

            try
            {
                object oDataObj = oGrid.DataSource;
                DataTable oDataTable = oDataObj as DataTable;
                if (oDataTable != null) { return oDataTable; }
                DataSet oDataSet = oDataObj as DataSet;
                // For a DataSet, only the first table is used. A DataSet with no tables gives
                // null.
                if (oDataSet != null && oDataSet.Tables.Count > 0) { return oDataSet.Tables[0]; }
                return null;
            }
            catch (Exception ex)
            {
                // Read failures are logged as warnings and swallowed, so callers must handle a
                // null result.
                EventLog.ReportException(
                    EventLog.SEVERITY_WARNING,
                    "Unable to retrieve grid data.",
                    ex);
            }
            return null;
        }

        /// <summary>
        /// This will add the given  data to the given data table
        /// </summary>
        /// <param name="oDataTable">The datatable to add the row to</param>
        /// <param name="oRow">The new row data</param>
        /// <returns>true - data successfully added                      
        /// false - data not loaded </returns>
        public static bool AddRow(DataTable oDataTable, DataRow oRow)
        {
            if (oDataTable == null) { throw new ArgumentNullException("oDataTable"); }
            bool bAdded = false;
            try
            {
                // Rows.Add throws if the row belongs to another table or breaks a primary or
                // unique constraint.
                oDataTable.Rows.Add(oRow);

                // Accepting commits every pending change in the table, not just this row, so
                // earlier edits lose their changed state.
                oDataTable.AcceptChanges();
                bAdded = true;
            }
            catch (ConstraintException cex)
            {
                // This error results when a DataRow already exists for one of the primary or alternate keys
                EventLog.ReportWarning(cex.Message, "GridHelper.AddRow()");
                // RejectChanges rolls back every uncommitted change in the table, not only the
                // failed add.
                oDataTable.RejectChanges();
            }
            catch (Exception ex)
            {
                // Other failures, such as a null row, are logged without rolling back and return
                // false.
                EventLog.ReportWarning(ex.Message, "GridHelper.AddRow()");
            }

            return bAdded;
        }

        /// <summary>
        /// Escapes a single string value
        /// </summary>
        public static string EscapeForSelect(string sText)
        {
            // Null passes through unchanged so callers can tell a missing value from an empty one.
            if (sText == null) { return null; }
            // Doubling single quotes makes the value usable inside a quoted DataTable.Select or
            // RowFilter literal. For example, O'Brien becomes O''Brien.
            return sText.Replace("'", "''");
        }

        /// <summary>
        /// Constructor--hidden because class is static.
        /// </summary>
		protected GridHelper()
		{
		}

        /// <summary>
        /// This is used in situations where we would like an array of column names.
        /// </summary>
        public struct GridColumn
        {
            /// <summary>
            /// Name of the column in DataTable
            /// </summary>
            public string sColumnName;
            /// <summary>
            /// Underlying data type of column
            /// </summary>
            public Type sysType;
            /// <summary>
            /// Is this part of a unique key for a table
            /// </summary>
            public bool bKey;
            /// <summary>
            /// Is this the Primary Key of a table
            /// </summary>
            public bool PrimaryKey;
            /// <summary>
            /// The basic constructor
            /// </summary>
            /// <param name="sCol">Column Name</param>
            /// <param name="type">The column type (DateTime, etc.)</param>
            /// <param name="key"><b>true</b> if this column is part of a table's unique key</param>
            /// <param name="pkey"><b>true</b> if this column is the table's primary key</param>
            public GridColumn(string sCol, Type type, bool key, bool pkey)
            {
                sColumnName = sCol;
                sysType = type;
                bKey = key;
                PrimaryKey = pkey;
            }

            /// <summary>
            /// Assumes no Primary Key, passes to larger constructor.
            /// </summary>
            public GridColumn(string sCol, Type type, bool key) : this(sCol, type, key, false) { }
        }

	}
}
