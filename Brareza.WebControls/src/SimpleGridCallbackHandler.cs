/*
 * Serves the grid's XML-over-HTTP callbacks. It reads a posted XML document holding grid options,
 * the control id, optional additional data and selected item keys, and answers with HTML markup
 * plus a buffer of client script. The session ties requests together: the provider is looked up
 * per options.SessionID, the data table is cached under "{SessionID}.DataTable", and the row
 * groups built during a full render are stored under "{SessionID}.Groups" so later page requests
 * can render one group by index. A full render sorts and filters rows, splits them into fixed-size
 * pages or groups by a column, writes the header and the first expanded group, and appends
 * JavaScript that registers each group and row on the client object named by the control id. The
 * selection queries rebuild the same groups without headers, so the group and item indices they
 * return match the rendered ones.
 */
using System;
using System.IO;
using System.Xml;
using System.Data;
using System.Web;
using System.Text;
using System.Text.RegularExpressions;
using System.Web.UI;
using System.Collections.Generic;
using System.Resources;

namespace Brareza.WebControls
{
	/// <summary>
	/// Requires session state because the request paths read or write HttpContext.Current.Session.
	/// Instance fields hold what is parsed from the request and what is filled while rendering, and
	/// later members read them.
	/// </summary>
	public class SimpleGridCallbackHandler: SimpleGridBaseHttpXmlHttpCallback, System.Web.SessionState.IRequiresSessionState
	{
        #region Private members
		/// <summary>
		/// Supplies the localized words "rows", "Page", "to", "empty" and "sessionTimeout" from
		/// resources keyed by this type.
		/// </summary>
		ResourceManager m_rm = new ResourceManager(typeof(SimpleGridCallbackHandler));
        /// <summary>
        /// Set from the session in WriteHtmlResponse before any data or key field lookup, and null
        /// until then.
        /// </summary>
        private ISimpleGridProvider _Provider = null;
        /// <summary>
        /// When true, GetData bypasses the session-cached table. Each request branch sets it; the
        /// render branch takes it from the provider's ForceRefresh.
        /// </summary>
        private bool _IgnoreDataCache;
        /// <summary>
        /// Data key field values posted in the selectedItems element. GetItemIndicesToUnselect
        /// reports the rows whose key is in this list.
        /// </summary>
        private List<string> m_selectedItemDataKeyFieldValues = new List<string>();
        #endregion

		#region Protected members
        /// <summary>
        /// Used when a column has no template. Formatting it with the data column name yields a
        /// token such as "{Name}", which BuildColumnTemplates later rewrites to an ordinal.
        /// </summary>
        protected virtual string DefaultColumnTemplate { get { return "<span class=\"AGridText\"><nobr>{{{0}}}</nobr></span>"; } }
        /// <summary>
        /// These pixel sizes drive horizontal layout. The icon slot plus one cell gap and one
        /// separator gives 11 + 2 + 4 = 17 px, the left offset of the first column in both header
        /// and data rows.
        /// </summary>
        protected virtual int HeaderGroupByIconSize { get { return 11; } }
        protected virtual int MaxGroupHeaderRangeCharacters { get { return 25; } }
        protected virtual int HeaderCellHorizontalSpace { get { return 2; } }
        protected virtual int DataCellHorizontalSpace { get { return 2; } }
        /// <summary>
        /// A header cell is the column Width minus the cell gap and separator space, so each
        /// visible column still advances the offset by exactly its Width.
        /// </summary>
        protected virtual int HeaderSeparatorHorizontalSpace { get { return 4; } }

        /// <summary>
        /// Client script accumulated while rendering groups and rows. Only WriteJavaScriptResponse
        /// emits it, so it must run after WriteHtmlResponse for the buffer to hold anything.
        /// </summary>
        private StringBuilder m_javascriptToRender = new StringBuilder();
        /// <summary>
        /// Prefix for every element id and the client object name in generated script. When read
        /// from the request it is limited to word characters and '$'.
        /// </summary>
        protected string m_controlID = string.Empty;
        private string m_additionalData = string.Empty;
        /// <summary>
        /// Returns the raw inner XML of the posted additionalData element, or empty when that
        /// element is absent. It is passed to the provider as the callback parameter and parsed for
        /// loaded groups when computing unselections.
        /// </summary>
        public string AdditionalCallbackData
        {
            get
            {
                return m_additionalData;
            }
        }
		#endregion

        #region Protected methods

        /// <summary>
        /// Returns the table for these options, using the session cache keyed by the options'
        /// session id. Every other data-dependent path goes through here.
        /// </summary>
        protected virtual DataTable GetData(SimpleGridControlOptions options)
        {
            DataTable data = null;
            // Reloads from the provider when the query has Refresh, when _IgnoreDataCache is set,
            // or when nothing is cached yet. The fresh table then replaces the cached one.
            if (Request.QueryString["Refresh"] != null || _IgnoreDataCache || HttpContext.Current.Session[string.Format("{0}.DataTable", options.SessionID)] == null)
            {
                data = _Provider.DataProvider.GetData(options);
                HttpContext.Current.Session[string.Format("{0}.DataTable", options.SessionID)] = data;
            }
            else
                data = (DataTable)HttpContext.Current.Session[string.Format("{0}.DataTable", options.SessionID)];

            return data;
        }

        /// <summary>
        /// Renders one group on demand from the list stored in session by the last RenderGroups for
        /// this session id. nGroup indexes that list, and data is not read here. The content is
        /// written hidden (expanded false), and the script marks the group loaded and binds its
        /// content element.
        /// </summary>
        protected virtual void RenderPageRequest(SimpleGridControlOptions options, DataTable data, int nGroup, List<String> templates, HtmlTextWriter wr)
        {
            List<List<DataRow>> groups = (List<List<DataRow>>) HttpContext.Current.Session[String.Format("{0}.Groups", options.SessionID)];

            m_javascriptToRender.AppendFormat("{0}.groupData[{1}].isLoaded = true;\n", m_controlID, nGroup);
            m_javascriptToRender.AppendFormat("{0}.groupData[{1}].contentElement = document.getElementById('{0}Group{1}Content');\n", m_controlID, nGroup);
            RenderGroupContents(options, false, nGroup, groups[nGroup], templates, wr);
        }

        /// <summary>
        /// Writes the full grid: a hidden drag indicator, then a main container holding the header
        /// row and the scrolling data area. Mouse events on both route to the client object named
        /// by m_controlID.
        /// </summary>
        protected virtual void RenderHtml(SimpleGridControlOptions options, DataTable data, List<String> templates, HtmlTextWriter wr)
        {
            wr.Write("<div id=\"{0}Drag\" class=\"AGridHeaderColumnDrag\" style=\"display: none\" onmouseup=\"javascript:{0}.headerOnMouseUp(event);\"></div>", m_controlID);
            wr.Write("<div id=\"{0}Main\" onmousemove=\"javascript:{0}.headerOnMouseMove(event);\">", m_controlID);
            RenderGridHeader(options, wr);
            RenderGridContents(options, data, templates, wr);
            wr.Write("</div>");
        }

        /// <summary>
        /// Positions header cells absolutely with a running pixel offset. Example with one visible
        /// column of Width 100: the icon slot and gap bring the offset to 13, where the first
        /// separator sits. Adding 4 gives 17, so the cell is 94 px wide at left 17, the next
        /// separator sits at 113, and the offset ends at 117, which is 17 + 100.
        /// </summary>
        protected virtual void RenderGridHeader(SimpleGridControlOptions options, HtmlTextWriter wr)
        {
            wr.Write("<div id=\"{0}HeaderRow\" class=\"AGridHeader\" onmousemove=\"javascript:{0}.headerOnMouseMove(event);\" onmouseup=\"javascript:{0}.headerOnMouseUp(event);\" >", m_controlID);
            wr.Write("<div class=\"AGridHeaderRow\">");

            int currentHeaderOffset = 0;
            wr.Write("<div class=\"AGridHeaderColumn\" style=\"left: 0x; width: {0}px;\"></div> ", HeaderGroupByIconSize); //padding
            currentHeaderOffset += HeaderGroupByIconSize + HeaderCellHorizontalSpace;
            wr.Write("<div class=\"AGridHeaderColumnSeparator\" style=\"left: {0}px;\"><div style=\"display: block; position: relative;\"><div class=\"AGridHeaderColumnSeparatorLeft\"></div><div class=\"AGridHeaderColumnSeparatorRight\"></div></div></div>", currentHeaderOffset);
            currentHeaderOffset += HeaderSeparatorHorizontalSpace;
            
            for (int i = 0; i < options.Columns.Count; i++)
            {
                SimpleGridColumn column = options.Columns[i];
                if (column.Visible)
                {
                    int separatorOffset = currentHeaderOffset + 8;
                    int headerWidth = column.Width - ( HeaderCellHorizontalSpace + HeaderSeparatorHorizontalSpace );
                    wr.Write("<div id=\"{0}Header{1}\" class=\"AGridHeaderColumn\" style=\"left: {2}px; width: {3}px;\" onmousedown=\"{0}.headerOnMouseDown( event, {1} )\" onmouseup=\"{0}.headerOnMouseUp( event )\" onmousemove=\"{0}.headerOnMouseMove( event )\" >", m_controlID, i, currentHeaderOffset, headerWidth );
                    wr.Write( column.Title );
                    // Only the column whose data column matches SortBy, ignoring case, gets the
                    // ascending or descending icon.
                    if ( string.Compare( options.SortBy, column.DataColumn, true ) == 0 )
                    {
                        string url = "awc.axd?Directory=SimpleGridControl&Resource=";
                        if ( options.SortOrder == System.Web.UI.WebControls.SortDirection.Ascending )
                            url += "asc.gif";
                        else
                            url += "desc.gif";

                        wr.Write( "&nbsp;<img class=\"AGridSortIcon\" src=\"{0}\" />", url );
                    }

                    wr.Write("</div>");

                    currentHeaderOffset += headerWidth + HeaderCellHorizontalSpace;
                    wr.Write("<div class=\"AGridHeaderColumnSeparator\" style=\"left: {0}px;\" onmousedown=\"{1}.separatorOnMouseDown(event, this, {2}, {3});\" onmousemove=\"{1}.headerOnMouseMove(event);\" onmouseup=\"{1}.headerOnMouseUp(event);\"><div style=\"display: block; position: relative;\"><div class=\"AGridHeaderColumnSeparatorLeft\"></div><div class=\"AGridHeaderColumnSeparatorRight\"></div></div></div>", currentHeaderOffset, m_controlID, i, separatorOffset);
                    currentHeaderOffset += HeaderSeparatorHorizontalSpace;
                }
                else if (column.AvailableClientSide)
                {
                    // Hidden columns marked AvailableClientSide still get an element with the same
                    // id pattern, so header ids keep using the column index i. Columns that are
                    // neither visible nor available client-side get nothing.
                    wr.Write("<div id=\"{0}Header{1}\" class=\"AGridHeaderColumn\" style=\"display: none\"></div>", m_controlID, i);
                }
            }

            wr.Write("</div></div>");
        }

        /// <summary>
        /// Height comes from the Height query value, otherwise 200 px; a non-numeric value makes
        /// int.Parse throw. Rows are sorted and filtered once, then rendered either in fixed-size
        /// pages or grouped by the column at GroupByColumnIndex, where -1 means no grouping.
        /// </summary>
        protected virtual void RenderGridContents(SimpleGridControlOptions options, DataTable data, List<String> columnTemplates, HtmlTextWriter wr)
        {
            int height = 200;
            wr.Write("<div id=\"{0}Border\" class=\"AGridDataBorder\">", m_controlID);
            if (Request.QueryString["Height"] != null)
                height = int.Parse(Request.QueryString["Height"]);

            wr.Write("<div id=\"{0}Base\" class=\"AGridData\" style=\"height: {1}px;\" onkeydown=\"return {0}.onKeyPress(event)\" onfocus=\"return {0}.onSetFocus(event)\" onblur=\"return {0}.onBlur(event)\" tabindex=\"5000\">", m_controlID, height);

            List<DataRow> rows = FilterData(options, data);
            if (-1 == options.GroupByColumnIndex)
                RenderRowsNormal(options, rows, columnTemplates, wr);
            else
                RenderRowsGroupBy(options, rows, columnTemplates, wr);

            wr.Write("</div>");
            wr.Write("</div>");
        }

        /// <summary>
        /// Returns the rows of the table's default view in sort order, keeping only rows that match
        /// the filter text when one is given. An empty filter keeps every row.
        /// </summary>
        protected virtual List<DataRow> FilterData(SimpleGridControlOptions options, DataTable data)
        {
            List<DataRow> sortedRows = new List<DataRow>();

            // DefaultView belongs to the DataTable, which GetData may reuse from the session, so
            // the sort set here stays on the cached table. It is reassigned only when it differs,
            // ignoring case, from the requested sort.
            DataView dataView = data.DefaultView;
            if (string.Empty != options.SortBy)
            {
                // Columns is indexed by the SortBy name to find the data column, giving a sort
                // string such as "Price DESC".
                string sort = string.Format("{0} {1}", options.Columns[options.SortBy].DataColumn, (options.SortOrder == System.Web.UI.WebControls.SortDirection.Ascending ? "ASC" : "DESC"));
                if (string.Compare(dataView.Sort, sort, true) != 0)
                    dataView.Sort = sort;
            }

            if (string.Empty == options.Filter)
            {
                foreach (DataRowView rowView in dataView)
                    sortedRows.Add(rowView.Row);
            }
            else
            {
                // The filter is a case-insensitive substring match against the text of each
                // visible column. A row is added once, at its first matching column, so the result
                // keeps the sorted view's order.
                string filter = options.Filter.ToLower();
                foreach (DataRowView rowView in dataView)
                {
                    foreach (SimpleGridColumn column in options.Columns)
                    {
                        if(column.Visible && -1 != rowView.Row[column.DataColumn].ToString().ToLower().IndexOf(filter))
                        {
                            sortedRows.Add(rowView.Row);
                            break;
                        }
                    }
                }
            }

            return sortedRows;
        }

        /// <summary>
        /// Splits rows into pages of RowsPerGroup and renders them unsorted with the first page
        /// expanded. When all rows fit in one page, its header is hidden so the grid looks
        /// ungrouped.
        /// </summary>
        protected virtual void RenderRowsNormal(SimpleGridControlOptions options, List<DataRow> rows, List<String> templates, HtmlTextWriter wr)
        {
            Dictionary<Object, Pair> groups = BuildGroupsByMax(options, options.RowsPerGroup, rows);
            RenderGroups(options, true, false, 1 == groups.Count, groups, templates, wr);
        }

        /// <summary>
        /// Writes one row whose click, double-click and context-menu handlers pass the group and
        /// row index to the client. It appends script that creates the client row record with its
        /// JavaScript-encoded data key value and links it to the DOM node at position row in the
        /// group's content element. That link depends on rows being written as consecutive children
        /// of the content div.
        /// </summary>
        protected virtual void RenderRow(SimpleGridControlOptions options, DataRow nextRow, int row, int groupIndex, bool altRow, List<String> columnTemplates, HtmlTextWriter wr)
        {
            string rowClass = altRow ? "AGridRowAlt" : "AGridRow";
            wr.Write("<div class=\"{0}\" ondblclick=\"return {1}.dc(event,{2},{3});\" oncontextmenu=\"return {1}.cm(event,{2},{3});\" onclick=\"return {1}.ic(event,{2},{3});\">", rowClass, m_controlID, groupIndex, row);

            m_javascriptToRender.AppendFormat("var group_{1} = {0}.groupData[{1}];\n", m_controlID, groupIndex);
            m_javascriptToRender.AppendFormat("group_{0}.rows[{1}] = new AWC_SGC_RowData();\n", groupIndex, row);

            string dataKeyField = _Provider.DataProvider.GetDataKeyField();
            string dataKeyFieldValue = nextRow[dataKeyField].ToString();
            m_javascriptToRender.AppendFormat("group_{0}.rows[{1}].dkf = '{2}';\n", groupIndex, row, HttpUtility.JavaScriptStringEncode(dataKeyFieldValue));
            m_javascriptToRender.AppendFormat("group_{0}.dkfs.push('{1}');\n", groupIndex, HttpUtility.JavaScriptStringEncode(dataKeyFieldValue));
            m_javascriptToRender.AppendFormat("group_{0}.rows[{1}].contentElement = group_{0}.contentElement.childNodes[{1}];\n", groupIndex, row);         

            // String values in the array from ItemArray are HTML-encoded, so the templates, whose
            // tokens were rewritten to ordinals, substitute encoded text. Non-string values are
            // formatted as they are.
            object[] items = nextRow.ItemArray;
            for (int k = 0; k < items.Length; k++)
                if (items[k] is string) items[k] = HttpUtility.HtmlEncode((string)items[k]);

            // Cells start at the same 17 px offset as the headers and advance by the full column
            // Width, matching header placement. Hidden client-side columns are written with
            // display none and do not advance the offset.
            int nextWidth = HeaderGroupByIconSize + HeaderCellHorizontalSpace + HeaderSeparatorHorizontalSpace;
            for (int i = 0; i < options.Columns.Count; i++)
            {
                SimpleGridColumn column = options.Columns[i];
                if (column.Visible || column.AvailableClientSide)
                {
                    string display = column.Visible ? "block" : "none";
                    wr.Write("<div class=\"AGridCell\" style=\"left: {0}px; width: {1}px; display: {2}\">", nextWidth, column.Width - DataCellHorizontalSpace, display);
                    // columnTemplates[i] is a composite format string, so it must be the template
                    // built for options.Columns[i].
                    wr.Write(columnTemplates[i], items);
                    wr.Write("</div>");

                    if (column.Visible)
                        nextWidth += column.Width;
                }
            }

            wr.Write("</div>");
        }

        /// <summary>
        /// Wraps a group's rows in a content div, alternating row classes and starting with the
        /// plain class.
        /// </summary>
        protected virtual void RenderGroupContents(SimpleGridControlOptions options, bool expanded, int nGroup, List<DataRow> rows, List<String> columnTemplates, HtmlTextWriter wr)
        {
            string display = expanded ? "block" : "none";

            wr.Write("<div id=\"{0}Group{1}Content\" class=\"AGridGroupContents\" style=\"display: {2}\">", m_controlID, nGroup, display);
            bool altRow = false;

            int row = 0;
            foreach (DataRow nextRow in rows)
            {
                RenderRow(options, nextRow, row, nGroup, altRow, columnTemplates, wr);
                altRow = !altRow;
                row++;
                // Without a grouping column, output stops after RowsPerGroup rows when that limit
                // is positive. Grouped rendering writes every row of the group.
                if (-1 == options.GroupByColumnIndex && 0 < options.RowsPerGroup && row >= options.RowsPerGroup)
                    break;
            }

            wr.Write("</div>");
        }		
		
        /// <summary>
        /// Writes a header and a container per group and rebuilds the client groupData array from
        /// scratch. The first group is rendered inline only when expandFirst is set or there is a
        /// single group; other containers stay empty for later PageRequest calls. Row lists are
        /// saved to session in the same order as the indices used in ids and script, which
        /// RenderPageRequest relies on.
        /// </summary>
        protected virtual void RenderGroups(SimpleGridControlOptions options, bool expandFirst, bool sortKeys, bool hideHeaders, Dictionary<Object, Pair> groups, List<String> columnTemplates, HtmlTextWriter wr)
        {
            // Header text is the group's label, a dash, its row count and the localized rows word.
            string groupHeader = "{0} - {1} " + m_rm.GetString("rows");

            if (1 == groups.Count)
                expandFirst = true;

            List<object> sortedKeys = new List<object>();
            sortedKeys.AddRange(groups.Keys);
            // Column groups ask for sorted keys. Paged groups use the order in which the
            // dictionary enumerates its keys.
            if (sortKeys)
                sortedKeys.Sort();

            List<List<DataRow>> groupDataRowsList = new List<List<DataRow>>();
            string headerDisplay = hideHeaders ? "none" : "block";

            // Deleting and recreating groupData discards client data from any earlier render
            // before the new entries are added.
            m_javascriptToRender.AppendFormat("delete({0}.groupData);\n", m_controlID);
            m_javascriptToRender.AppendFormat("{0}.groupData = new Array();\n", m_controlID);

            int index = 0;
            foreach (Object key in sortedKeys)
            {
                Pair pair = groups[key];
                List<DataRow> rows = (List<DataRow>)pair.Second;
                groupDataRowsList.Add(rows);
                
                m_javascriptToRender.AppendFormat("{0}.groupData[{1}] = new AWC_SGC_GroupData();\n", m_controlID, index);
                m_javascriptToRender.AppendFormat("{0}.groupData[{1}].dkfs = new Array();\n", m_controlID, index);
                m_javascriptToRender.AppendFormat("{0}.groupData[{1}].rows = new Array();\n", m_controlID, index);
                m_javascriptToRender.AppendFormat("{0}.groupData[{1}].headerRowElement = document.getElementById('{0}Group{1}_Header');\n", m_controlID, index);

                string headerString = string.Format(groupHeader, HttpUtility.HtmlEncode(Convert.ToString(pair.First)), rows.Count);
                // Only index 0 can be expanded, and it gets the minus image; the others show the
                // plus image.
                bool expand = expandFirst && 0 == index;

                string iconSource = expand ? "awc.axd?Directory=SimpleGridControl&Resource=dashminus.gif" : "awc.axd?Directory=SimpleGridControl&Resource=dashplus.gif";
                wr.Write("<div id=\"{0}Group{1}_Header\" style=\"display: {3}\" class=\"AGridGroupBase\"><img id=\"{0}Icon{1}\" class=\"AGridGroupIcon\" src=\"{2}\" onclick=\"javascript: {0}.onGroupClicked(event,this,{1})\" />", m_controlID, index, iconSource, headerDisplay);
                int headerOffset = HeaderGroupByIconSize + HeaderCellHorizontalSpace + HeaderSeparatorHorizontalSpace;
                wr.Write("<div id=\"{0}Group{1}\" class=\"AGridGroup\" style=\"left: {3}px\" onclick=\"javascript: {0}.onGroupClicked(event,this,{1})\">{2}</div>", m_controlID, index, headerString, headerOffset);
                wr.Write("</div>");

                if (expand)
                {
                    m_javascriptToRender.AppendFormat("{0}.groupData[{1}].isLoaded = true;\n", m_controlID, index);
                    m_javascriptToRender.AppendFormat("{0}.groupData[{1}].contentElement = document.getElementById('{0}Group{1}Content');\n", m_controlID, index);

                    wr.Write("<div id=\"{0}Container{1}\">", m_controlID, index);
                    RenderGroupContents(options, expand, index, rows, columnTemplates, wr);
                    wr.Write("</div>");
                }
                else
                    wr.Write("<div id=\"{0}Container{1}\"></div>", m_controlID, index);

                ++index;
            }
            
            // Stored after every group is added, replacing the lists from any earlier render for
            // this session id.
            HttpContext.Current.Session[string.Format("{0}.Groups", options.SessionID)] = groupDataRowsList;
        }

        /// <summary>
        /// Groups rows by the grouping column with sorted keys. No group is expanded unless there
        /// is only one.
        /// </summary>
        protected virtual void RenderRowsGroupBy(SimpleGridControlOptions options, List<DataRow> rows, List<String> columnTemplates, HtmlTextWriter wr)
        {
            Dictionary<Object, Pair> groups = BuildGroups(options, rows);
            RenderGroups(options, false, true, false, groups, columnTemplates, wr);
        }

        /// <summary>
        /// Labels a page by the first and last rows' values. It uses the sort column, or the first
        /// visible column when unsorted, falling back to column 0 when none is visible. Empty input
        /// gives the localized empty word in parentheses for both values. Values longer than 25
        /// characters are cut to their first 15 plus "...", so a 30 character value shows 15
        /// characters and the ellipsis.
        /// </summary>
        protected virtual void GetFirstAndLastItem(SimpleGridControlOptions options, List<DataRow> rows, out string first, out string last)
        {
            first = last = "(" + m_rm.GetString("empty") + ")";
            if (rows.Count > 0)
            {
                string column = options.Columns[0].DataColumn;
                if (options.SortBy != string.Empty)
                    column = options.Columns[options.SortBy].DataColumn;
                else
                {
                    foreach (SimpleGridColumn col in options.Columns)
                    {
                        if (col.Visible)
                        {
                            column = col.DataColumn;
                            break;
                        }
                    }
                }

                first = rows[0][column].ToString();
                last = rows[rows.Count - 1][column].ToString();

                if (MaxGroupHeaderRangeCharacters < first.Length)
                    first = string.Format("{0}...", first.Substring(0, 15));

                if (MaxGroupHeaderRangeCharacters < last.Length)
                    last = string.Format("{0}...", last.Substring(0, 15));
            }
        }

        /// <summary>
        /// Buckets rows by the grouping column's value and splits each value into pages of at most
        /// RowsPerGroup rows. The key is the value text plus an 8-digit page counter, such as
        /// "Red00000000" then "Red00000001", so a later string sort keeps each value's pages
        /// together and in order. The Pair holds a label with the quoted value and a page number
        /// counting from 1, plus the row list.
        /// </summary>
        protected virtual Dictionary<Object, Pair> BuildGroups(SimpleGridControlOptions options, List<DataRow> rows)
        {
            Dictionary<Object, Pair> dict = new Dictionary<object, Pair>();
            
            foreach ( DataRow row in rows)
            {
                Object column = row[options.Columns[options.GroupByColumnIndex].DataColumn];
                int counter = 0;
                // Skips past pages of this value that are already full. Rows keep their filtered
                // order within each page.
                while(dict.ContainsKey(column.ToString() + counter.ToString("D8")) && ((List<DataRow>)dict[column.ToString() + counter.ToString("D8")].Second).Count >= options.RowsPerGroup)
                    counter++;

                string key = string.Format("\"{0}\" {1} {2} ", column.ToString(), m_rm.GetString("Page"), counter + 1);
                if ( !dict.ContainsKey( column.ToString() + counter.ToString("D8") ) )
                    dict.Add( column.ToString() + counter.ToString("D8"), new Pair( key, new List<DataRow>() ) );

                ((List<DataRow>)dict[column.ToString() + counter.ToString("D8")].Second).Add( row );
            }

            return dict;
        }

        /// <summary>
        /// Cuts rows into consecutive pages of maxRows, or one page of all rows when maxRows is
        /// zero or less; no rows means no pages. Each key is the display label with the page number
        /// from 1 and the first and last values, and it also serves as the Pair's label.
        /// </summary>
        protected virtual Dictionary<Object, Pair> BuildGroupsByMax(SimpleGridControlOptions options, int maxRows, List<DataRow> rows)
        {
            Dictionary<Object, Pair> dict = new Dictionary<object, Pair>();

            int i = 0, ipage = 0;
            while (i < rows.Count)
            {
                List<DataRow> pageRows = new List<DataRow>();
                for (int n = 0; (maxRows <= 0 || n < maxRows) && i < rows.Count; n++)
                    pageRows.Add(rows[i++]);
                
                string first, last;
                GetFirstAndLastItem(options, pageRows, out first, out last);
                string key = string.Format("{0} {1} \"{2}\" {3} \"{4}\"", m_rm.GetString("Page"), ipage + 1, first, m_rm.GetString("to"), last);
                dict.Add(key, new Pair(key, pageRows));
                ipage++;
            }

            return dict;
        }

        /// <summary>
        /// Builds one composite format string per column, in options.Columns order. A hidden div
        /// holding the column's own value is prepended, then each {ColumnName} token becomes
        /// {Ordinal}. Example: with Name at ordinal 1 and no custom template, the result is the
        /// hidden div with {1} followed by the default span with {1}, ready for string.Format
        /// against the row's values.
        /// </summary>
        protected virtual List<string> BuildColumnTemplates(SimpleGridControlOptions options, DataTable data)
        {
            List<string> columnTemplates = new List<string>();
            for (int i = 0; i < options.Columns.Count; i++)
            {
                SimpleGridColumn column = options.Columns[i];
                string template = column.Template;
                if (string.Empty == template)
                    template = string.Format(DefaultColumnTemplate, column.DataColumn);

                template = string.Format("<div class=\"AGridHiddenData\">{{{0}}}</div>", column.DataColumn) + template;
                foreach (DataColumn col in data.Columns)
                    template = template.Replace(string.Format("{{{0}}}", col.ColumnName), string.Format("{{{0}}}", col.Ordinal));

                columnTemplates.Add(template);
            }

            return columnTemplates;
        }

        /// <summary>
        /// Cuts pages the same way as BuildGroupsByMax, without labels, so list positions match the
        /// rendered paged groups.
        /// </summary>
        protected virtual List<List<DataRow>> BuildGroupsByMaxWithoutGroupHeaders(SimpleGridControlOptions options, int maxRows, List<DataRow> rows)
        {
            List<List<DataRow>> rowGroups = new List<List<DataRow>>();

            int i = 0, ipage = 0;
            while (i < rows.Count)
            {
                List<DataRow> pageRows = new List<DataRow>();
                for (int n = 0; (maxRows <= 0 || n < maxRows) && i < rows.Count; n++)
                    pageRows.Add(rows[i++]);

                rowGroups.Add(pageRows);
                ipage++;
            }

            return rowGroups;
        }

		/// <summary>
		/// Uses BuildGroups and the same key sort as RenderGroups for grouped output, so each
		/// returned list index equals the rendered group index.
		/// </summary>
		protected virtual List<List<DataRow>> BuildGroupsWithoutGroupHeaders(SimpleGridControlOptions options, List<DataRow> rows)
		{
			Dictionary<Object, Pair> dict = BuildGroups(options, rows);

			List<Object> sortedKeys = new List<object>();
			sortedKeys.AddRange(dict.Keys);
			sortedKeys.Sort();
            
			List<List<DataRow>> groupDataRowsList = new List<List<DataRow>>();
			foreach (Object key in sortedKeys)
			{
				Pair pair = dict[key];
				List<DataRow> rows2 = (List<DataRow>)pair.Second;
				groupDataRowsList.Add(rows2);
			}

			return groupDataRowsList;
		}

        /// <summary>
        /// Rebuilds the current groups and returns, for each group from startGroup to endGroup, a
        /// &lt;g&gt; element listing index~|~key pairs joined by ~+~. The first group starts at
        /// startItem, the last ends at endItem clamped to its last row, and groups in between end
        /// at RowsPerGroup - 1 or their last row. Example with RowsPerGroup 10: start 1/3 and end
        /// 2/1 give items 3 to 9 of group 1 and 0 to 1 of group 2.
        /// </summary>
        private string GetDataKeyFieldValuesForRange ( int startGroup, int startItem, int endGroup, int endItem, DataTable data, SimpleGridControlOptions options )
        {
            List<DataRow> rows = FilterData(options, data);

            List<List<DataRow>> groups = null;
            if (options.GroupByColumnIndex < 0)	// GroupBy off
            {
                groups = BuildGroupsByMaxWithoutGroupHeaders(options, options.RowsPerGroup, rows);
            }
            else
            {
                groups = BuildGroupsWithoutGroupHeaders(options, rows);
            }

            StringBuilder stringBuilder = new StringBuilder();
            string dataKeyField = this._Provider.DataProvider.GetDataKeyField();

            stringBuilder.Append("<nonDestructive><selectDataKeyFieldValues>");
            for (int i = startGroup; i <= endGroup; i++)
            {                
                stringBuilder.AppendFormat("<g id=\"{0}\">", i);
                List<DataRow> rows2 = groups[i];
                int itemRangeStart = startGroup == i ? startItem : 0;
                int itemRangeEnd;
                
                if (i == endGroup)
                    itemRangeEnd = (endItem < rows2.Count ? endItem : rows2.Count - 1);
                else
                    itemRangeEnd = (rows2.Count < options.RowsPerGroup ? rows2.Count - 1 : options.RowsPerGroup - 1);

                List<string> itemsToJoin = new List<string>();
                for (int j = itemRangeStart; j <= itemRangeEnd; j++)
                {
                    DataRow row = rows2[j];
                    string dataKeyFieldValue = row[dataKeyField].ToString();
                    itemsToJoin.Add(String.Format("{0}~|~{1}", j, dataKeyFieldValue));
                }
                stringBuilder.Append(String.Join("~+~", itemsToJoin.ToArray()));
                stringBuilder.Append("</g>");
            }

            stringBuilder.Append("</selectDataKeyFieldValues></nonDestructive>");

            return stringBuilder.ToString();
        }

       /// <summary>
       /// For each loaded group named in the additional data, lists the positions of rows whose key
       /// value is among the posted selected items. The result is &lt;g&gt; elements with positions
       /// joined by ~+~. Nothing is written when the table has no column named by the provider's
       /// key field.
       /// </summary>
       private string GetItemIndicesToUnselect(DataTable data, SimpleGridControlOptions options)
        {
            List<DataRow> rows = FilterData(options, data);

            List<List<DataRow>> groups = null;
            if (options.GroupByColumnIndex < 0)	// GroupBy off
            {
                groups = BuildGroupsByMaxWithoutGroupHeaders(options, options.RowsPerGroup, rows);
            }
            else
            {
                groups = BuildGroupsWithoutGroupHeaders(options, rows);
            }

            StringBuilder stringBuilder = new StringBuilder();
            // The group list sits between "LoadedGroups:" and the next "LoadedGroups", minus the
            // one character before that marker. For example, "LoadedGroups:0~2;LoadedGroups"
            // yields "0~2", which is split on ~ into groups 0 and 2. Missing markers or
            // non-numeric entries make this parsing throw.
            string dataKeyFieldName = m_additionalData;
            string groupListString = dataKeyFieldName.Substring(dataKeyFieldName.IndexOf("LoadedGroups:") + "LoadedGroups:".Length);
            groupListString = groupListString.Substring(0, groupListString.IndexOf("LoadedGroups") - 1);

            string[] groupListStringArray = groupListString.Split(new string[] { "~" }, StringSplitOptions.None);
            List<int> groupList = new List<int>();

            foreach (string groupNbr in groupListStringArray)
                groupList.Add(Int32.Parse(groupNbr));

            //find dataKeyField col index
            int dataKeyFieldIndex = -1;
            
            // Finds the key field's position by an exact, case-sensitive column name match.
            for (int j = 0; j < data.Columns.Count; j++)
            {
                DataColumn col = data.Columns[j];
                if (_Provider.DataProvider.GetDataKeyField().Equals(col.ColumnName))
                {
                    dataKeyFieldIndex = j;
                    break;
                }
            }

            //create List for row numbers to sort before adding to stringBuilder
            List<string> rowNumbers = new List<string>();

            //if dataKeyField is in layout
            if (dataKeyFieldIndex >= 0)
            {            
                foreach (int aGroup in groupList)
                {
                    stringBuilder.Append(String.Format("<g id=\"{0}\">", aGroup));

                    List<DataRow> groupRows = groups[aGroup];
                    for (int k = 0; k < groupRows.Count; k++)
                    {
                        DataRow row = groupRows[k];
                        if (m_selectedItemDataKeyFieldValues.Contains(row[dataKeyFieldIndex].ToString()))
                        {
                            rowNumbers.Add(k.ToString());
                        }
                    }

                    stringBuilder.Append(String.Join("~+~", rowNumbers.ToArray()));
                    stringBuilder.Append("</g>");
                    // Cleared per group so each <g> lists only its own positions.
                    rowNumbers.Clear();
                }
            }
            return stringBuilder.ToString();
        }

		#endregion

        #region SimpleGridBaseHttpXmlHttpCallback overridden methods

        /// <summary>
        /// Parses the request body and dispatches on the query string. SessionKeepAlive,
        /// GetItemIndexesToUnselect and GetDataKeyFieldValuesForRange return small nonDestructive
        /// XML answers; otherwise the whole grid or, with PageRequest, one group is rendered. Only
        /// the session timeout exception is handled here, by writing the timeout message instead.
        /// </summary>
        protected override void WriteHtmlResponse(HtmlTextWriter wr)
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                // External resources are not resolved while loading the DOM; the reader below also
                // prohibits DTDs.
                doc.XmlResolver = null;
                string postData = string.Empty;

                // The body is read once into a string so it can be parsed twice: as a DOM for
                // additionalData and selectedItems, and by a forward reader for gridOptions and
                // control.
                using (StreamReader sr = new StreamReader(Request.InputStream, Encoding.UTF8))
                    postData = sr.ReadToEnd();

                doc.LoadXml(postData);
                XmlElement rootNode = doc.DocumentElement;
                XmlNode additionalDataNode = rootNode.SelectSingleNode("additionalData");
                if ( null != additionalDataNode )
                    m_additionalData = additionalDataNode.InnerXml;

                SimpleGridControlOptions options = new SimpleGridControlOptions();

                using (StringReader sw = new StringReader(postData))
                {
                    using (XmlTextReader reader = new XmlTextReader(sw))
                    {
                        reader.DtdProcessing = DtdProcessing.Prohibit;
                        reader.XmlResolver = null;
                        // XmlTextReader only reads forward, so gridOptions is consumed before the
                        // control element is sought.
                        SimpleGridXmlTextReaderHelper.MoveToExpectedNode(reader, "gridOptions");
                        options.FromXml(reader);

                        SimpleGridXmlTextReaderHelper.MoveToExpectedNode(reader, "control");
                        string controlID = reader.GetAttribute("id");
                        // The id is written unquoted into element ids and script identifiers, so
                        // only word characters and '$' are accepted. A missing or empty id passes
                        // and leaves m_controlID null or empty.
                        if (!string.IsNullOrEmpty(controlID) && !Regex.IsMatch(controlID, @"^[\w$]+\z"))
                            throw new HttpException(400, "Invalid control id.");
                        m_controlID = controlID;
                    }
                }

                // Read selected rows from request
                XmlNode selectedItems = rootNode.SelectSingleNode("selectedItems");
                // Each child element's text is one selected row's key value; duplicates are kept.
                if (selectedItems != null)
                    foreach (XmlNode selectedItem in selectedItems.ChildNodes)
                       m_selectedItemDataKeyFieldValues.Add(selectedItem.InnerText);

                // The provider must already be in session under the options' session id. If it is
                // not, the request is handled as a session timeout.
                object provider = HttpContext.Current.Session[string.Format("{0}.Provider", options.SessionID)];
                if ( null == provider )
                    throw new SimpleGridSessionTimeoutException();
                else
                    _Provider = (ISimpleGridProvider)provider;

                // Counts keep-alive calls in the session and echoes the count back; no grid data
                // is read.
                if (Request.QueryString["SessionKeepAlive"] != null)
                {
                    // this is here just to let us know that we were succesfully able to create a new session for this same browser session on the server
                    // the session will only be kept alive for some time and then the session will end
                    int count = 1;
                    if (HttpContext.Current.Session["SessionKeepAliveCounter"] != null)
                    {
                        count = (int)HttpContext.Current.Session["SessionKeepAliveCounter"];
                        count++;
                    }
                    HttpContext.Current.Session["SessionKeepAliveCounter"] = count;

                    //send the counter back to the client
                    wr.Write("<nonDestructive><sessionKeepAliveCounter>" + count.ToString() + "</sessionKeepAliveCounter></nonDestructive>");
                }
                else if (Request.QueryString["GetItemIndexesToUnselect"] != null)
                {
                    //get item indexes to unselect because the dataKeyFields are no longer shown in the ui for these items
                    _IgnoreDataCache = false;
                    // Clearing _IgnoreDataCache lets this query reuse the cached table unless
                    // Refresh is in the query.
                    DataTable data = GetData(options);
                    string DataKeyFieldIndicesToUnselect = GetItemIndicesToUnselect(data, options);
                    wr.Write(string.Format("<nonDestructive><unselectItemsByIndices>{0}</unselectItemsByIndices></nonDestructive>", DataKeyFieldIndicesToUnselect));                   
                }
                else if (Request.QueryString["GetDataKeyFieldValuesForRange"] != null)
                {
                    // -1 marks a bound that was not supplied; non-numeric values make
                    // Convert.ToInt32 throw.
                    int startGroup = -1;
                    int startItem = -1;
                    int endGroup = -1;
                    int endItem = -1;

                    if (Request.QueryString["StartGroup"] != null)
                        startGroup = System.Convert.ToInt32(Request.QueryString["StartGroup"]);
                    if (Request.QueryString["StartItem"] != null)
                        startItem = System.Convert.ToInt32(Request.QueryString["StartItem"]);
                    if (Request.QueryString["EndGroup"] != null)
                        endGroup = System.Convert.ToInt32(Request.QueryString["EndGroup"]);
                    if (Request.QueryString["EndItem"] != null)
                        endItem = System.Convert.ToInt32(Request.QueryString["EndItem"]);

                    // All four bounds are needed; otherwise an empty selectDataKeyFieldValues
                    // element is returned.
                    if ((startGroup != -1) && (startItem != -1) && (endGroup != -1) && (endItem != -1))
                    {
                        _IgnoreDataCache = false;
                        DataTable data = GetData(options);
                        string DataKeyFields = GetDataKeyFieldValuesForRange(startGroup, startItem, endGroup, endItem, data, options);
                        wr.Write(DataKeyFields);
                    }
                    else
                    {
                        //return empty result because parameters were invalid
                        wr.Write("<nonDestructive><selectDataKeyFieldValues></selectDataKeyFieldValues></nonDestructive>");
                    }
                }                
                else
                {
                    // The provider sees the additional data first and may ask for a fresh load
                    // through ForceRefresh, which GetData then honors.
                    SimpleGridCallbackEventArgs eventArgs = new SimpleGridCallbackEventArgs();
                    eventArgs.CallbackParameter = this.AdditionalCallbackData;
                    _Provider.OnBeforeGetData(options, eventArgs);

                    _IgnoreDataCache = eventArgs.ForceRefresh;
                    DataTable data = GetData(options);
                    // Templates are built after the data is loaded so column names can be mapped
                    // to that table's ordinals.
                    List<string> templates = BuildColumnTemplates(options, data);

                    // Without PageRequest the whole grid is written; with it, only the group at
                    // that index from the session list, and a non-numeric index makes int.Parse
                    // throw.
                    if (Request.QueryString["PageRequest"] == null)
                        RenderHtml(options, data, templates, wr);
                    else
                        RenderPageRequest(options, data, int.Parse(Request.QueryString["PageRequest"]), templates, wr);
                }

            }
            catch (SimpleGridSessionTimeoutException)
            {
                RenderSessionTimeoutResponse(wr);
            }
        }

        /// <summary>
        /// Emits the script appended while WriteHtmlResponse rendered groups and rows. The
        /// keep-alive and selection branches append none, so nothing is written for them.
        /// </summary>
        protected override void WriteJavaScriptResponse(StringWriter sw)
        {
            if (m_javascriptToRender.Length > 0)
            {
                sw.WriteLine(m_javascriptToRender.ToString());
            }
        }

        /// <summary>
        /// Writes the localized timeout message inside an element with the grid's Main id in place
        /// of the grid.
        /// </summary>
        protected virtual void RenderSessionTimeoutResponse(HtmlTextWriter wr)
        {
            wr.WriteLine("<div id=\"{0}Main\" style=\"padding: 4px;\"><span style=\"font-weight: bold\">{1}</span></div>", m_controlID, m_rm.GetString("sessionTimeout"));
        }

        #endregion
    }
}
