/*
 * Static helpers for report parameters and HTML table building. ReportHelper copies name/value
 * pairs onto a report's query parameters and then attaches the current request's server variables.
 * HtmlTableHelper creates HtmlTable, row and cell objects with optional IDs, spans, alignment and
 * width. It also adds WebControls header and data cells, or appends the same cells as raw markup
 * to a string, always with 20px right padding.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Brareza.Database;


namespace Brareza.AssetContractCommon.Utilities
{
    public class ReportHelper
    {

        /// <summary>
        /// Only keys already known to ActiveParameters are processed. Each one is resolved to a
        /// global common parameter or an active-query parameter, and its value is written unless it
        /// is a ConstParameter. If that lookup finds nothing, a substituted NVarChar TextParameter
        /// with the key is added to the active query.
        /// </summary>
        public static void SetOrAddReportParameter(System.Collections.Specialized.NameValueCollection paramCol, NS.StandardItems.Query.Report rpt)
        {
            string strKey;
            string strValue;
            NS.StandardItems.Query.Parameter queryParam;
            for (int i = 0; i < paramCol.Count; i++)
            {
                strKey = paramCol.GetKey(i);
                strValue = paramCol.Get(i);
                // Keys absent from ActiveParameters are skipped entirely: they are neither set nor
                // added.
                if (rpt.Queries.ActiveParameters[strKey] != null)
                {
                    // get param if exist
                    if (strKey.StartsWith(NS.StandardItems.Query.Parameter.QueryGlobalPrefix))
                    {
                        // Get global parameter if such param
                        string strTemp = strKey.Substring(NS.StandardItems.Query.Parameter.QueryGlobalPrefix.Length);
                        // Common parameters are looked up without the global prefix, so a key made
                        // of the prefix plus Dept is resolved as Dept.
                        queryParam = ((global::Brareza.NS.StandardItems.Query.QueryArray)rpt.Queries).CommonParameters[strTemp];
                    }
                    else
                    {
                        queryParam = rpt.Queries.ActiveQuery.Parameters[strKey];
                    }

                    if (queryParam != null)
                    {
                        // Set the param to its previous value if the param is not ConstParameter (constant parameter cannot be changed)
                        if (!(queryParam is NS.StandardItems.Query.ConstParameter))
                        {
                            // Constant parameters keep their stored value and the incoming value
                            // is discarded.
                            queryParam.Value = strValue;
                        }
                    }
                    else
                    {
                        // there is no such parameter, so add it
                        NS.StandardItems.Query.TextParameter parameter;

                        // The new parameter is named with the full incoming key, and it is marked
                        // so it is not prompted for and is substituted into the query text as
                        // NVarChar.
                        parameter = new global::Brareza.NS.StandardItems.Query.TextParameter(strKey, "", strValue);
                        parameter.Prompt = false;
                        parameter.IsSubstituted = true;
                        parameter.ValueType = System.Data.SqlDbType.NVarChar;
                        rpt.Queries.ActiveQuery.Parameters.Add(parameter);
                    }
                }
            }
            // Reads HttpContext.Current, so this method must run inside an HTTP request.
            rpt.Queries.ActiveParameters.SetServerVariables( HttpContext.Current.Request.ServerVariables);

        }
    }

    public sealed class HtmlTableHelper
    {
        #region CreateTable
        /// <summary>Create a new System.Web.UI.HtmlControl.HtmlTable.</summary>
        public static HtmlTable CreateTable(string sControlId, int nCellPadding, int nCellSpacing, Unit oWidth, params HtmlTableRow[] aRowList)
        {
            HtmlTable oControl = new HtmlTable();

            // set table's id
            if (!string.IsNullOrEmpty(sControlId))
            {
                oControl.ID = sControlId;
            }

            oControl.CellPadding = nCellPadding;
            oControl.CellSpacing = nCellSpacing;
            if (!oWidth.IsEmpty)
            {
                oControl.Width = oWidth.ToString();
            }

            // add rows
            if (aRowList != null && aRowList.Length > 0)
            {
                foreach (HtmlTableRow row in aRowList)
                {
                    if (row != null)
                    {
                        oControl.Rows.Add(row);
                    }
                }
            }

            return oControl;
        }//CreateTable
        #endregion

        #region CreateTableRow
        /// <summary>Create a new System.Web.UI.HtmlControls.HtmlTableRow.</summary>
        public static HtmlTableRow CreateTableRow(string sControlId, params HtmlTableCell[] aColList)
        {
            HtmlTableRow oControl = new HtmlTableRow();

            // set row's id
            if (sControlId != null && sControlId != string.Empty)
            {
                oControl.ID = sControlId;
            }

            // add cells
            if (aColList != null && aColList.Length > 0)
            {
                foreach (HtmlTableCell cell in aColList)
                {
                    if (cell != null)
                    {
                        oControl.Cells.Add(cell);
                    }
                    else
                    {
                        // if there is no cell passed in, add an empty cell
                        oControl.Controls.Add(new HtmlTableCell());
                    }
                }
            }

            return oControl;
        }//CreateTableRow
        #endregion

        #region CreateTableCol
        /// <summary>
        /// Spans are set only when greater than 1. NotSet alignments default to Left and Top. Each
        /// non-null item is added in order, either as a control or, if it is not a control, as a
        /// Label holding its ToString text; for example (5, button) yields a label "5" and then the
        /// button.
        /// </summary>
        public static HtmlTableCell CreateTableCol(string sControlId, int nColSpan, int nRowSpan, HorizontalAlign eHorzAlign, VerticalAlign eVertAlign, Unit oWidth, params object[] aObjList)
        {
            HtmlTableCell oControl = new HtmlTableCell();

            // add id
            if (!string.IsNullOrEmpty(sControlId))
            {
                oControl.ID = sControlId;
            }

            // add col span
            if (nColSpan > 1)
            {
                oControl.ColSpan = nColSpan;
            }
            // add row span
            if (nRowSpan > 1)
            {
                oControl.RowSpan = nRowSpan;
            }

            // add horizontal alignment
            if (eHorzAlign != HorizontalAlign.NotSet)
            {
                // The enum name is used as the align attribute, so HorizontalAlign.Center becomes
                // "Center".
                oControl.Align = eHorzAlign.ToString();
            }
            else
            {
                oControl.Align = HorizontalAlign.Left.ToString();
            }

            // add vertical alignment
            if (eVertAlign != VerticalAlign.NotSet)
            {
                oControl.VAlign = eVertAlign.ToString();
            }
            else
            {
                oControl.VAlign = VerticalAlign.Top.ToString();
            }
            // add width
            if (!oWidth.IsEmpty)
            {
                oControl.Width = oWidth.ToString();
            }

            // add items in the cell
            if (aObjList != null && aObjList.Length > 0)
            {
                Control oInnerControl;
                Label oLabel;
                foreach (object obj in aObjList)
                {
                    if (obj != null)
                    {
                        oInnerControl = obj as Control;
                        if (oInnerControl != null)
                        {
                            oControl.Controls.Add(oInnerControl);
                        }
                        else
                        {
                            oLabel = new Label();
                            oLabel.Text = obj.ToString();
                            oControl.Controls.Add(oLabel);
                        }
                    }
                }//foreach
            }//if (aObjList != null && aObjList.Length > 0)

            return oControl;
        }//CreateTableCol
        #endregion

        /// <summary>
        /// The cell is added to the row before its properties are set, and Text is emitted as raw
        /// HTML.
        /// </summary>
        public static TableHeaderCell AddTextHeaderCell(string InsideText, TableRow CurrentRow)
        {
            TableHeaderCell currentCell = new TableHeaderCell();
            CurrentRow.Cells.Add(currentCell);
            currentCell.HorizontalAlign = HorizontalAlign.Left;
            currentCell.Style.Add("padding-right", "20px");
            currentCell.Text = InsideText;
            return currentCell;

        }
        /// <summary>
        /// Appends raw markup with cellValue unencoded. For example, "Name" adds &lt;th
        /// style="padding-right:20px" align=left&gt;Name&lt;/th&gt; to the string.
        /// </summary>
        public static void AddTextHeaderCell(ref string controlInjectorFromatString, string cellValue)
        {
            controlInjectorFromatString += String.Format("<th style=\"padding-right:20px\" align=left>{0}</th>", cellValue);
        }

        /// <summary>
        /// Same as AddTextHeaderCell, except that the content is right-aligned for numeric columns.
        /// </summary>
        public static TableHeaderCell AddNumberHeaderCell(string InsideText, TableRow CurrentRow)
        {
            TableHeaderCell currentCell = new TableHeaderCell();
            CurrentRow.Cells.Add(currentCell);
            currentCell.HorizontalAlign = HorizontalAlign.Right;
            currentCell.Style.Add("padding-right", "20px");
            currentCell.Text = InsideText;
            return currentCell;
        }
        /// <summary>
        /// String-building counterpart of the right-aligned header cell; it appends a th element.
        /// </summary>
        public static void AddNumberHeaderCell(ref string controlInjectorFormatString,string cellValue)
        {
            controlInjectorFormatString += String.Format("<th style=\"padding-right:20px\" align=right>{0}</th>", cellValue);
        }

        /// <summary>
        /// Adds a left-aligned data cell, the non-header counterpart of AddTextHeaderCell.
        /// </summary>
        public static TableCell AddTextCell(string InsideText, TableRow CurrentRow)
        {
            TableCell currentCell = new TableCell();
            CurrentRow.Cells.Add(currentCell);
            currentCell.HorizontalAlign = HorizontalAlign.Left;
            currentCell.Style.Add("padding-right", "20px");
            currentCell.Text = InsideText;
            return currentCell;
        }
        /// <summary>
        /// Appends a left-aligned td element with the same 20px right padding.
        /// </summary>
        public static void AddTextCell(ref string controlInjectorFormatString, string cellValue)
        {
            controlInjectorFormatString += String.Format("<td style=\"padding-right:20px\" align=left>{0}</td>", cellValue);
        }

        /// <summary>
        /// Adds a right-aligned data cell for numeric values.
        /// </summary>
        public static TableCell AddNumberCell(string InsideText, TableRow CurrentRow)
        {
            TableCell currentCell = new TableCell();
            CurrentRow.Cells.Add(currentCell);
            currentCell.HorizontalAlign = HorizontalAlign.Right;
            currentCell.Style.Add("padding-right", "20px");
            currentCell.Text = InsideText;
            return currentCell;
        }
        /// <summary>
        /// Appends a right-aligned td element; cellValue is inserted unencoded, as in the other
        /// string overloads.
        /// </summary>
        public static void AddNumberCell(ref string controlInjectorFormatString, string cellValue)
        {
            controlInjectorFormatString += String.Format("<td style=\"padding-right:20px\" align=right>{0}</td>", cellValue);
        }
    }

}
