using System.Web.UI;
using System.Web.UI.WebControls;

namespace Brareza.DotNetLib.UI.Web
{
    public static class TableHelper
    {
        /// <summary>
        /// Makes a layout table with the given id, columns and rows, added to the given controls.
        /// </summary>
        public static Table Create(string id, int columns, int rows, ControlCollection controls)
        {
            Table table = new Table();
            table.ID = id;
            controls.Add(table);
            SetupTable(table, columns, rows);
            return table;
        }

        /// <summary>
        /// Adds rows, each of the given number of cells, until the table has the given rows.
        /// </summary>
        public static void SetupTable(Table table, int columns, int rows)
        {
            while (table.Rows.Count < rows)
            {
                TableRow row = new TableRow();
                for (int i = 0; i < columns; ++i)
                {
                    row.Cells.Add(new TableCell());
                }
                table.Rows.Add(row);
            }
        }

        /// <summary>
        /// Appends a row of one cell that holds the control.
        /// </summary>
        public static TableRow AddRow(Table table, Control control)
        {
            TableRow row = new TableRow();
            TableCell cell = new TableCell();
            cell.Controls.Add(control);
            row.Cells.Add(cell);
            table.Rows.Add(row);
            return row;
        }
    }
}
