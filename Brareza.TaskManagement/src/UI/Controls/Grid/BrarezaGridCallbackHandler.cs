/*
 * Serves XML-over-HTTP callbacks for a grid control. It reads grid options and a control id from
 * the posted XML body, loads or reuses a DataTable kept per grid session GUID, and writes the grid
 * as absolutely positioned HTML divs that call a client object named g_<control id>.
 * WriteHtmlResponse drives each request: GetData fills or reads the cached table, and
 * BuildColumnTemplates turns column templates into ordinal format strings. Then either RenderHtml
 * draws the header and body, or RenderPageRequest draws one previously stored group. Rendering
 * splits rows into pages of MaxRows or into GroupBy values and saves each group's row list in
 * session under '<guid>.Groups', so a PageRequest call relies on an earlier full render in the
 * same session. Session timeouts and other failures are answered with a short HTML message instead
 * of propagating.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.Text;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Xml;
using System.Resources;

using Brareza.TaskManagement.Common.XmlHttp;
using Brareza.TaskManagement.UI.Controls.Grid;
using Brareza.TaskManagement.UI.Exceptions;

using Brareza.DotNetLib.Xml;
using Brareza.DotNetLib.Collections;
using Brareza.NS.Utilities;

using AdmLogging = Brareza.Diagnostics.Logging;

namespace Brareza.TaskManagement.UI.Controls.Grid
{
	/// <summary>
	/// Needs session state because both the data provider and the rendered group lists are kept in
	/// the ASP.NET session.
	/// </summary>
	[Guid("ce333934-95b8-4a07-abce-86405bea03c3")]
	public class BrarezaGridCallbackHandler : BaseHttpXmlHttpCallback, IRequiresSessionState
	{
		#region Protected Members
		/// <summary>
		/// Every rendered element id and the g_ script object name are built from this value.
		/// WriteHtmlResponse sets it from the posted control element before any grid rendering
		/// starts.
		/// </summary>
		protected string m_controlID = string.Empty;
		/// <summary>
		/// Supplies the localized format strings for group headers (groupByFormat, pageText), the
		/// empty-page text and the two message responses.
		/// </summary>
		private static readonly BrarezaResourceManager _rm =
			BrarezaResourceManager.GetResourceManager( typeof( BrarezaGridCallbackHandler ) );
		#endregion

		#region Constructor
		public BrarezaGridCallbackHandler()
		{}
		#endregion

		#region Properties
		protected virtual System.Guid SessionGuid {
			// Parsed on every access. A missing or malformed SessionGuid value makes the Guid
			// constructor throw, and WriteHtmlResponse reports that as a general error.
			get { return new System.Guid(Request.QueryString["SessionGuid"]); }
		}

		protected virtual string SessionDataTableName {
			// Keys are namespaced by the grid's GUID, for example '<guid>.DataTable', so several
			// grids in one session keep separate data and providers.
			get { return string.Format("{0}.DataTable", this.SessionGuid); }
		}

		protected virtual string SessionDataProviderName {
			get { return string.Format("{0}.DataProvider", this.SessionGuid); }
		}

		protected virtual IGridDataTableProvider SessionGridDataTableProvider {
			// The provider is stored under this key by other code. A null here, meaning the entry
			// is absent or of another type, is what GetData treats as a session timeout.
			get	 { return HttpContext.Current.Session[ this.SessionDataProviderName ] as IGridDataTableProvider; }
			set { HttpContext.Current.Session[ this.SessionDataProviderName ] = value; }
		}

		protected virtual DataTable SessionGridDataTable {
			// The table goes through BrarezaGridCallbackDataCache rather than directly into the
			// session like the provider.
			get  { return BrarezaGridCallbackDataCache.Retrieve( this.SessionDataTableName ) as DataTable; }
			set  { BrarezaGridCallbackDataCache.Save( this.SessionDataTableName, value ); }
		}

		protected virtual string DefaultColumnTemplate {
			// The doubled braces make a format string whose output is itself a template. For
			// DataColumn 'Title' it yields ...{Title}..., which BuildColumnTemplates then rewrites
			// to an ordinal such as {2}.
			get { return "<span class=\"AGridText\"><nobr>{{{0}}}</nobr></span>"; }
		}

		protected virtual string DefaultGroupByTemplate {
			get { return "{{{0}}}"; }
		}

		protected virtual int HeaderGroupByIconSize {
			// Pixel sizes shared by header, row and group rendering. Rows and group text start at
			// 11 + 2 + 4 = 17px, the same offset the header loop reaches before its first column,
			// so cells line up under their headers.
			get { return 11; }
		}

		protected virtual int MaxGroupHeaderRangeCharacters {
			// Range values in page headers longer than this are cut to their first 15 characters
			// plus '...' in GetFirstAndLastItem.
			get { return 25; }
		}

		protected virtual int HeaderCellHorizontalSpace {
			get { return 2; }
		}

		protected virtual int DataCellHorizontalSpace {
			get { return 2; }
		}

		protected virtual int HeaderSeparatorHorizontalSpace {
			get { return 4; }
		}
		#endregion

		#region IHttpHandler Members

		public override bool IsReusable
		{
			get { return true; }
		}

		#endregion

		#region Protected Helper Methods

		protected virtual DataTable GetData( BrarezaGridControlOptions options )
		{
			DataTable data;

			// Reloads when the query string has a Refresh key with any value, or when nothing is
			// cached. Otherwise it reuses the cached table, so re-sorting, filtering and paging
			// run against the same rows without calling the provider.
			if( null != Request.QueryString[ "Refresh" ] || null == this.SessionGridDataTable )
			{
				IGridDataTableProvider gridDataProvider = this.SessionGridDataTableProvider;
				if (gridDataProvider == null)
				{
					// A missing provider means the session no longer holds this grid's state.
					// WriteHtmlResponse turns this exception into the timeout message.
					throw new SessionTimeoutException();
				}
				data = gridDataProvider.LoadData( options, this.Request );
				// Encoding happens before caching. The cache therefore holds encoded text, and a
				// reused table is not encoded a second time.
				EscapeHtmlInDataTable( data );
				this.SessionGridDataTable = data;
			}
			else
			{
				data = this.SessionGridDataTable;
			}

			return data;
		}

		/// <summary>
		/// Only columns typed as string are rewritten; numbers, dates and other types stay raw
		/// until a template formats them. A DBNull string cell becomes an empty string because
		/// DBNull.ToString returns empty.
		/// </summary>
		protected virtual void EscapeHtmlInDataTable( DataTable dt )
		{
			foreach( DataColumn col in dt.Columns )
			{
				if( typeof( string ) == col.DataType )
				{
					foreach( DataRow row in dt.Rows )
					{
						row[ col ] = HttpUtility.HtmlEncode( row[ col ].ToString() );
					}
				}
			}
		}

		protected virtual void RenderPageRequest( BrarezaGridControlOptions options,
												 DataTable data,
												 int nGroup,
												 List<string> templates,
												 HtmlTextWriter wr )
		{
			// Draws group nGroup from the lists saved by the previous RenderGroups call, not from
			// data. The index therefore refers to the grouping and order of that earlier render. A
			// missing list or an out-of-range index throws and ends in the general error response.
			List<List<DataRow>> groups = (List<List<DataRow>>)
											HttpContext.Current.Session[ string.Format( "{0}.Groups", this.SessionGuid ) ];

			// Passing expanded as false writes the content div with display: none.
			RenderGroupContents( options, false, nGroup, groups[ nGroup ], templates, wr );
		}

		protected virtual void RenderHtml( BrarezaGridControlOptions options,
										  DataTable data,
										  List<string> templates,
										  HtmlTextWriter wr )
		{
			// The hidden Drag div and the Main wrapper forward mouse-up and mouse-move events over
			// the whole grid to the client header handlers.
			wr.Write( "<div id=\"{0}Drag\" class=\"AGridHeaderColumnDrag\" style=\"display: none\" onmouseup=\"javascript:g_{0}.headerOnMouseUp(event);\"></div>", this.m_controlID );
			wr.Write( "<div id=\"{0}Main\" onmousemove=\"javascript:g_{0}.headerOnMouseMove(event);\">", this.m_controlID );

			this.RenderGridHeader( options, wr );

			this.RenderGridContents( options, data, templates, wr );

			wr.Write( "</div>" );
		}

		/// <summary>
		/// Lays out header cells left to right with absolute pixel offsets: a group-icon cell, a
		/// leading separator, then a header cell and a separator for each visible column. Example:
		/// starting at 17px, a column of Width 100 gets a cell width of 100 - (2 + 4) = 94. Its
		/// separator sits at 17 + 94 + 2 = 113, and the next column starts at 113 + 4 = 117,
		/// exactly Width pixels later, which matches how RenderRow advances.
		/// </summary>
		protected virtual void RenderGridHeader( BrarezaGridControlOptions options,
												HtmlTextWriter wr )
		{
			wr.Write( "<div id=\"{0}HeaderRow\" class=\"AGridHeader\" onmousemove=\"javascript:g_{0}.headerOnMouseMove(event);\" onmouseup=\"javascript:g_{0}.headerOnMouseUp(event);\" >", this.m_controlID );

			wr.Write( "<div class=\"AGridHeaderRow\">" );

			int leftOffset = 0;

			// render the grouping column cell
			wr.Write( "<div class=\"AGridHeaderColumn\" style=\"left: 0x; width: {0}px;\"></div> ",
													this.HeaderGroupByIconSize  );

			leftOffset += this.HeaderGroupByIconSize + this.HeaderCellHorizontalSpace;

			// render the first header separator on the left of the 1st column
			wr.Write( "<div class=\"AGridHeaderColumnSeparator\" style=\"left: {0}px;\"><div style=\"display: block; position: relative;\"><div class=\"AGridHeaderColumnSeparatorLeft\"></div><div class=\"AGridHeaderColumnSeparatorRight\"></div></div></div>", leftOffset );

			leftOffset += this.HeaderSeparatorHorizontalSpace;

			// Header ids use the column's index in options.Columns, not its visible position, so
			// they match the cell indices RenderRow and the client handlers use even when columns
			// are hidden.
			for( int headerIndex = 0; headerIndex < options.Columns.Count; ++headerIndex )
			{
				// get the column context
				BrarezaGridColumn column = options.Columns[ headerIndex ];
				if( column.Visible )
				{
					// move the left offset past the column and header separator
					int separatorOffset = leftOffset + 8;
					int columnWidth = column.Width - (this.HeaderCellHorizontalSpace + this.HeaderSeparatorHorizontalSpace);

					// output the header cell and title
					wr.Write( "<div id=\"{0}Header{1}\" class=\"AGridHeaderColumn\" style=\"left: {2}px; width: {3}px;\" onmousedown=\"g_{0}.headerOnMouseDown( event, {1} )\" onmouseup=\"g_{0}.headerOnMouseUp( event )\" onmousemove=\"g_{0}.headerOnMouseMove( event )\" >",
							  this.m_controlID, headerIndex,
							  leftOffset, columnWidth );
					// The title is encoded because it is written as raw text into the markup.
					wr.Write( "<nobr>{0}</nobr>", HttpUtility.HtmlEncode( column.Name ) );

					// output the sort icons
					if( string.Compare( options.SortColumn, column.DataColumn, StringComparison.OrdinalIgnoreCase ) == 0 )
					{
						string iconUrl = "/Brareza/TaskManagement/images/asc.gif";
						if( !options.SortAscending )
						{
							iconUrl = "/Brareza/TaskManagement/images/desc.gif";
						}
						wr.Write( "&nbsp;<img class=\"AGridSortIcon\" src=\"{0}\" />", iconUrl );
					}

					wr.Write( "</div>" );

					// next header starts after
					leftOffset += columnWidth + HeaderCellHorizontalSpace;

					// write the separator seperator
					wr.Write( "<div class=\"AGridHeaderColumnSeparator\" style=\"left: {0}px;\" onmousedown=\"g_{1}.separatorOnMouseDown(event, this, {2}, {3});\" onmousemove=\"g_{1}.headerOnMouseMove(event);\" onmouseup=\"g_{1}.headerOnMouseUp(event);\"><div style=\"display: block; position: relative;\"><div class=\"AGridHeaderColumnSeparatorLeft\"></div><div class=\"AGridHeaderColumnSeparatorRight\"></div></div></div>",
										leftOffset,
										this.m_controlID,
										headerIndex,
										separatorOffset
										);

					leftOffset += this.HeaderSeparatorHorizontalSpace;
				}
				else if( column.RenderClientSide )
				{
					// hidden, but rendered client side
					wr.Write( "<div id=\"{0}Header{1}\" class=\"AGridHeaderColumn\" style=\"display: none\"></div>",
							  this.m_controlID, headerIndex );
				}
			}

			wr.Write( "</div></div>" );
		}

		protected virtual void RenderGridContents( BrarezaGridControlOptions options,
													  DataTable data,
													  List<string> columnTemplates,
													  HtmlTextWriter wr )
		{
			int height = 200; // default height
			wr.Write( "<div id=\"{0}Border\" class=\"AGridDataBorder\">", this.m_controlID );

			// Height defaults to 200px and is raised to at least 100. A non-numeric Height value
			// makes int.Parse throw, and the request ends in the error response.
			if( null != Request.QueryString[ "Height" ] )
			{
				height = int.Parse( Request.QueryString[ "Height" ] );
				if( height < 100 )
				{
					height = 100;
				}
			}

			wr.Write( "<div id=\"{0}Base\" class=\"AGridData\" style=\"height: {1}px;\" oncontextmenu=\"return g_{0}.highlightContextMenu(event);\" onkeydown=\"return g_{0}.onKeyPress(event)\" onfocus=\"return g_{0}.onSetFocus(event)\" onblur=\"return g_{0}.onBlur(event)\" tabindex=\"5000\">", this.m_controlID, height );

			List<DataRow> rows = this.FilterData( options, data );

			// A GroupBy of -1 means no value grouping, so rows are paged by MaxRows. Any other
			// value groups by the column at that index.
			if( -1 == options.GroupBy )
			{
				this.RenderRowsNormal( options, rows, columnTemplates, wr );
			}
			else
			{
				this.RenderRowsGroupBy( options, rows, columnTemplates, wr );
			}

			wr.Write( "</div>" );
			wr.Write( "</div>" );
		}

		/// <summary>
		/// Returns rows in DataView order. With a filter, a row is kept when the text of any
		/// visible column, HTML-decoded and lower-cased, contains the lower-cased filter. The break
		/// adds each row at most once. Example: filter 'R&amp;D' matches a cell stored as
		/// 'R&amp;amp;D Team', because decoding restores 'r&amp;d team'.
		/// </summary>
		protected virtual List<DataRow> FilterData( BrarezaGridControlOptions options, DataTable data )
		{
			List<DataRow> rows = new List<DataRow>();
			DataView dataView = data.DefaultView;
			string sortString;

			// SortColumn is used as a key into options.Columns, and that column's DataColumn names
			// the DataView sort field.
			if( string.Empty != options.SortColumn )
			{
				sortString = string.Format( "{0} {1}",
						                    options.Columns[ options.SortColumn ].DataColumn ,
											options.SortAscending ? "ASC" : "DESC" );

				// Sort is assigned on the cached table's DefaultView, so it persists in the cache
				// between requests. It is only set when it differs, ignoring case, which avoids
				// re-sorting the view on every call.
				if( 0 != string.Compare( dataView.Sort, sortString, StringComparison.OrdinalIgnoreCase ) )
				{
					dataView.Sort = sortString;
				}
			}

			if( string.Empty == options.Filter )
			{
				foreach( DataRowView rowView in dataView )
				{
					rows.Add( rowView.Row );
				}
			}
			else
			{
				string filterString = options.Filter.ToLower();
				foreach( DataRowView rowView in dataView )
				{
					foreach( BrarezaGridColumn column in options.Columns )
					{
						if( column.Visible )
						{
							// just compare the string representation of the field with the filter string
							int index = HttpUtility.HtmlDecode( rowView.Row[ column.DataColumn ].ToString() ).ToLower().IndexOf( filterString );

							if( 0 <= index )
							{
								rows.Add( rowView.Row );
								break;
							}
						}
					}
				}
			}

			return rows;
		}

		protected virtual void RenderRowsNormal( BrarezaGridControlOptions options,
												 List<DataRow> rows,
												 List<string> templates,
												 HtmlTextWriter wr )
		{
			// Splits rows into pages of MaxRows, or a single page of everything when MaxRows is 0
			// or less. The first page is expanded, and page headers are hidden when there is only
			// one page. With no rows there are no groups, nothing is written, and an empty list is
			// saved in session.
			Dictionary<object,Pair<string,List<DataRow>>> groups = this.BuildGroupsByMax( options, options.MaxRows, rows );

			this.RenderGroups( options, true, false, 1 == groups.Count, groups, templates, wr );
		}

		protected virtual void RenderRow( BrarezaGridControlOptions options,
										  DataRow nextRow, int row, int groupIndex, bool altRow,
										  List<string> columnTemplates,
										  HtmlTextWriter wr )
		{
			try
			{
				string rowClass = altRow ? "AGridRowAlt" : "AGridRow";
				// The group index and the row position within the group identify the row to the
				// client dc, cm and ic handlers.
				wr.Write( "<div class=\"{0}\" ondblclick=\"return g_{1}.dc(event,{2},{3});\" oncontextmenu=\"return g_{1}.cm(event,{2},{3});\" onclick=\"return g_{1}.ic(event,{2},{3});\">", rowClass, this.m_controlID, groupIndex, row );

				// Visible cells advance by the full column Width, matching the header spacing.
				// Client-side-only cells are written with display:none at the current offset and
				// take no space.
				int leftOffset = this.HeaderGroupByIconSize + this.HeaderCellHorizontalSpace + this.HeaderSeparatorHorizontalSpace;

				for( int cellIndex = 0; cellIndex < options.Columns.Count; cellIndex++ )
				{
					BrarezaGridColumn column = options.Columns[ cellIndex ];
					if( column.Visible || column.RenderClientSide )
					{
						string displayStyle = column.Visible ? "block" : "none";
						wr.Write( "<div class=\"AGridCell\" style=\"left: {0}px; width: {1}px; display: {2}\">",
								  leftOffset, column.Width - this.DataCellHorizontalSpace, displayStyle );

						// Template ordinals were fixed by BuildColumnTemplates, so {n} is the
						// value of table column n. A placeholder left as a name because no table
						// column has it, or an ordinal past ItemArray, makes string.Format throw
						// FormatException, which is rethrown with the message below.
						wr.Write( columnTemplates[ cellIndex ], nextRow.ItemArray );
						wr.Write( "</div>" );

						// next cell after this one...
						if( column.Visible )
						{
							leftOffset += column.Width;
						}
					}
				}
				wr.Write( "</div>" );
			}
			catch( FormatException fe )
			{
				throw new Exception( "Error formatting row - this usually means the DataTable doesn't have a column specified by the grid column definitions", fe );
			}
		}

		protected virtual void RenderGroupContents( BrarezaGridControlOptions options,
													  bool expanded, int nGroup,
													  List<DataRow> rows,
													  List<string> columnTemplates,
													  HtmlTextWriter wr )
		{
			// Dump out group contents
			string displayStyle = expanded ? "block" : "none";

			wr.Write( "<div id=\"{0}Group{1}Content\" class=\"AGridGroupContents\" style=\"display: {2}\">", this.m_controlID , nGroup, displayStyle );
			// Rows alternate AGridRow and AGridRowAlt, starting with the plain class.
			bool altRow = false;
			int row = 0;
			foreach( DataRow nextRow in rows )
			{
				RenderRow( options, nextRow, row, nGroup, altRow, columnTemplates, wr );
				altRow = !altRow;
				row++;
				// When MaxRows is above 0, only the first MaxRows rows of a group are written.
				// This also applies to value groups built by BuildGroups, which are not split into
				// pages.
				if( 0 < options.MaxRows && row >= options.MaxRows )
				{
					break;
				}
			}
			wr.Write( "</div>" );
		}

		[SuppressMessage( "Microsoft.Design", "CA1006:DoNotNestGenericTypesInMemberSignatures" )]
		protected virtual void RenderGroups( BrarezaGridControlOptions options,
											 bool expandFirst, bool sortKeys, bool hideHeaders,
											 Dictionary<object,Pair<string,List<DataRow>>> groups,
											 List<string> columnTemplates,
											 HtmlTextWriter wr )
		{
			// Writes one header and one content area per group, in key order: sorted when sortKeys
			// is set, otherwise as enumerated. The row lists are saved in that same order, so
			// group indices sent back in a PageRequest match.
			string groupByFormat = _rm.GetString( "groupByFormat" );

			// if only one group, expand it
			if( 1 == groups.Count )
			{
				expandFirst = true;
			}
			List<object> keys = new List<object>();
			keys.AddRange( groups.Keys );

			try
			{
				// List.Sort uses the default comparer. Mixed or non-comparable key types throw,
				// the exception is swallowed, and rendering continues with the list as it stands.
				if( sortKeys )
				{
					keys.Sort();
				}
			}
			catch( Exception )
			{
				// ok, just don't sort
			}
			List<List<DataRow>> allGroups = new List<List<DataRow>>();
			string displayStyle = hideHeaders ? "none" : "block";

			int groupIndex = 0;
			foreach( object key in keys )
			{
				// Get this group's header, data
				Pair<string,List<DataRow>> group = groups[ key ];
				List<DataRow> rows = group.Second;
				allGroups.Add( rows );

				// The localized groupByFormat receives the header text as {0} and the row count as
				// {1}.
				string header = string.Format( groupByFormat, group.First, rows.Count );

				string iconUrl;
				// Expand first group, and all's not unwieldy...
				bool contentExpanded = ( true == expandFirst && 0 == groupIndex ) ||
								( 5 > groups.Count && 6 > rows.Count );

				if( contentExpanded )
				{
					iconUrl = "/Brareza/TaskManagement/images/dashminus.gif";
				}
				else
				{
					iconUrl = "/Brareza/TaskManagement/images/dashplus.gif";
				}

				wr.Write( "<div style=\"display: {3}\" class=\"AGridGroupBase\"><img id=\"{0}Icon{1}\" class=\"AGridGroupIcon\" src=\"{2}\" onclick=\"javascript: g_{0}.onGroupClicked(event,this,{1})\" />", this.m_controlID, groupIndex, iconUrl, displayStyle );

				// Calculate left offset of group text
				int leftOffset = this.HeaderGroupByIconSize + this.HeaderCellHorizontalSpace + this.HeaderSeparatorHorizontalSpace;
				wr.Write( "<div id=\"{0}Group{1}\" class=\"AGridGroup\" style=\"left: {3}px\" onclick=\"javascript: g_{0}.onGroupClicked(event,this,{1})\">{2}</div>", this.m_controlID, groupIndex, header, leftOffset );
				wr.Write( "</div>" );

				if( contentExpanded )
				{
					RenderGroupContents( options, contentExpanded, groupIndex, rows, columnTemplates, wr );
				}
				else
				{
					// A collapsed group gets only an empty Container placeholder. Its rows stay
					// reachable through the session list saved below, which RenderPageRequest
					// reads by this same index.
					wr.Write( "<div id=\"{0}Container{1}\"></div>",
							  this.m_controlID, groupIndex );
				}
				groupIndex++;
			}
			// Replaces any list saved by an earlier render of this grid.
			HttpContext.Current.Session[ string.Format( "{0}.Groups", this.SessionGuid ) ] = allGroups;
		}

		protected virtual void RenderRowsGroupBy( BrarezaGridControlOptions options,
													 List<DataRow> rows,
													 List<string> columnTemplates,
													 HtmlTextWriter wr )
		{
			// We're using the data table as view - build the necessary group collection of tables
			Dictionary<object,Pair<string,List<DataRow>>> groups = this.BuildGroups( options, columnTemplates, rows );
			// Value groups have their keys sorted, keep headers visible and open only when the
			// size rule in RenderGroups allows it.
			this.RenderGroups( options, false, true, false, groups, columnTemplates, wr );
		}

		[SuppressMessage( "Microsoft.Design", "CA1006:DoNotNestGenericTypesInMemberSignatures" )]
		protected virtual Dictionary<object,Pair<string,List<DataRow>>> BuildGroups( BrarezaGridControlOptions options, List<string> columnTemplates, List<DataRow> rows )
		{
			// Setup return value
			Dictionary<object,Pair<string,List<DataRow>>> groups = new Dictionary<object,Pair<string,List<DataRow>>>();

			// Get grouping column datacolumn
			string columnName = "";

			int index = 0;
			foreach( BrarezaGridColumn column in options.Columns )
			{
				if( index == options.GroupBy )
				{
					columnName = column.DataColumn;
					break;
				}
				index++;
			}

			// Reached when no column sits at index GroupBy or the matching column's DataColumn is
			// empty. The direct index lookup is then the last attempt.
			if( string.IsNullOrEmpty( columnName ) )
			{
				columnName = options.Columns[ options.GroupBy ].DataColumn;
			}

			// Iterate rows
			foreach( DataRow row in rows )
			{
				// Get group key
				object key = row[ columnName ];

				// Does group exist yet?
				if( !groups.ContainsKey( key ) )
				{
					string groupText = key.ToString();
					groups.Add( key, new Pair<string, List<DataRow>>( groupText, new List<DataRow>() ) );
				}

				// Drop the current row into the correct group
				groups[ key ].Second.Add( row );
			}

			return groups;
		}


		protected virtual void GetFirstAndLastItem( BrarezaGridControlOptions options,
													List<DataRow> rows,
													out string first,
													out string last )
		{
			// With no rows, both values are the localized emptyPage text.
			first = last = _rm.GetString( "emptyPage" );
			if( 0 < rows.Count )
			{
				// The template comes from the sort column if there is one, otherwise the first
				// visible column. Column 0 is used only when no column is visible.
				string dataColumn = options.Columns[ 0 ].DataColumn;

				if( string.Empty != options.SortColumn )
				{
					dataColumn = options.Columns[ options.SortColumn ].DataColumn;
				}
				else
				{
					foreach( BrarezaGridColumn column in options.Columns )
					{
						if( column.Visible )
						{
							dataColumn = column.DataColumn;
							break;
						}
					}
				}

				// Get grouping/sorting column context; the template's own text is encoded like the cells
				string template = HttpUtility.HtmlEncode( options.Columns[ dataColumn ].GroupByTemplate );
				// An empty GroupByTemplate falls back to '{name}', which shows the raw cell value.
				if( String.IsNullOrEmpty( template ) )
				{
					template = string.Format( this.DefaultGroupByTemplate, dataColumn );
				}

				for( int columnIndex = 0; columnIndex < rows[ 0 ].Table.Columns.Count; columnIndex++ )
				{
					// Names become ordinals as in BuildColumnTemplates. For example, {Due} becomes
					// {3} when Due is the fourth table column, so string.Format can read
					// ItemArray.
					template = template.Replace( string.Format( "{{{0}}}", rows[ 0 ].Table.Columns[ columnIndex ].ColumnName ) , string.Format( "{{{0}}}", columnIndex ) );
				}

				first = string.Format( template, rows[ 0 ].ItemArray );
				last = string.Format( template, rows[ rows.Count - 1 ].ItemArray );

				// Example: a 30-character value exceeds 25 and becomes its first 15 characters
				// plus '...', 18 characters in all. Values of 25 characters or fewer stay whole.
				if( this.MaxGroupHeaderRangeCharacters < first.Length )
				{
					first = string.Format( "{0}...", first.Substring( 0, 15 ) );
				}

				if( this.MaxGroupHeaderRangeCharacters < last.Length )
				{
					last = string.Format( "{0}...", last.Substring( 0, 15 ) );
				}
			}
		}

		[SuppressMessage( "Microsoft.Design", "CA1006:DoNotNestGenericTypesInMemberSignatures" )]
		protected virtual Dictionary<object,Pair<string,List<DataRow>>> BuildGroupsByMax( BrarezaGridControlOptions options, int maxRows, List<DataRow> rows )
		{
			// Setup return value
			Dictionary<object,Pair<string,List<DataRow>>> groups = new Dictionary<object,Pair<string,List<DataRow>>>();

			// Iterate rows
			int rowNumber = 0;
			int groupNumber = 0;
			while( rowNumber < rows.Count )
			{
				List<DataRow> thisPage = new List<DataRow>();

				// Copy rows for this page
				for( int index = 0; ( 0 >= maxRows || index < maxRows ) && rowNumber < rows.Count; index++ )
				{
					thisPage.Add( rows[ rowNumber++ ] );
				}

				// Get first and last item on this page
				string first, last;
				this.GetFirstAndLastItem( options, thisPage, out first, out last );

				// Create group header
				string groupByHeader = string.Format( _rm.GetString( "pageText" ), groupNumber + 1, first, last );

				// Add in the new group
				groups.Add( groupByHeader, new Pair<string, List<DataRow>>( groupByHeader, thisPage ) );
				groupNumber++;
			}
			return groups;
		}

		protected virtual List<string> BuildColumnTemplates( BrarezaGridControlOptions options,
													 DataTable data )
		{
			// Produces one format string per grid column, in options.Columns order, so RenderRow
			// can index it by cell position. Every {ColumnName} placeholder naming a table column
			// is replaced by its ordinal, for example {Title} becomes {1}.
			List<string> columnTemplates = new List<string>();

			// Create parsed column templates w/column ordinals
			for( int nextRow = 0; nextRow < options.Columns.Count; nextRow++ )
			{
				BrarezaGridColumn gridColumn = options.Columns[ nextRow ];
				string columnTemplate = gridColumn.Template;

				if( string.Empty == columnTemplate )
				{
					columnTemplate = string.Format( this.DefaultColumnTemplate, gridColumn.DataColumn );
				}

				// Replace all fields in the column with ordinals - this pre-processing saves a lot of parsing
				foreach( DataColumn column in data.Columns )
				{
					columnTemplate = columnTemplate.Replace( string.Format( "{{{0}}}", column.ColumnName ), string.Format( "{{{0}}}", column.Ordinal ) );
				}

				columnTemplates.Add( columnTemplate );
			}
			return columnTemplates;
		}

		protected override void WriteHtmlResponse( HtmlTextWriter wr )
		{
			try
			{
				string xmlData;
				// The body is UTF-8 XML: a gridOptions element read by options.FromXml, then a
				// control element whose id attribute becomes m_controlID.
				using ( StreamReader r = new StreamReader( this.Request.InputStream, Encoding.UTF8 ) )
					xmlData = r.ReadToEnd();

				BrarezaGridControlOptions options = new BrarezaGridControlOptions();

				// This needs to be in a using block so the XmlTextReader
				// and StringReader both get disposed.
				using( StringReader sr = new StringReader( xmlData ) )
				using( XmlTextReader reader = new XmlTextReader( sr ) )
				{
					// The parser processes no DTDs and, with no resolver, resolves no external
					// resources.
					reader.DtdProcessing = DtdProcessing.Prohibit;
					reader.XmlResolver = null;
					XmlTextReaderHelper.MoveToExpectedNode( reader, "gridOptions" );
					options.FromXml( reader );
					XmlTextReaderHelper.MoveToExpectedNode( reader, "control" );
					// A missing id attribute leaves m_controlID null.
					m_controlID = ToClientIdentifier( reader.GetAttribute( "id" ) );
				}

				DataTable data = this.GetData( options );

				List<string> columnTemplates = this.BuildColumnTemplates( options, data );

				// A PageRequest query value renders only that group's rows. Without it, the whole
				// grid is drawn.
				if( null == this.Request.QueryString[ "PageRequest" ] )
				{
					this.RenderHtml( options, data, columnTemplates, wr );
				}
				else
				{
					// PageRequest must be an integer group index; a parse failure falls to the
					// general error handler.
					this.RenderPageRequest( options, data, int.Parse( this.Request.QueryString[ "PageRequest" ] ), columnTemplates, wr );
				}
			}
			catch( SessionTimeoutException )
			{
				RenderSessionTimeoutResponse(wr);
			}
			catch( Exception exception )
			{
				// Any other failure is logged with the method name and answered with the localized
				// customError text.
				AdmLogging.EventLog.ReportException("BrarezaGridCallbackHandler.WriteHtmlResponse()", exception);
				RenderErrorResponse(wr);
			}
		}

		// The control id names element ids and the client-side g_<id> object, so only identifier characters are kept.
		private static string ToClientIdentifier( string id )
		{
			if( null == id )
			{
				return null;
			}
			StringBuilder sb = new StringBuilder( id.Length );
			foreach( char c in id )
			{
				if( char.IsLetterOrDigit( c ) || '_' == c )
				{
					sb.Append( c );
				}
			}
			return sb.ToString();
		}

		protected virtual void RenderSessionTimeoutResponse( HtmlTextWriter wr )
		{
			wr.WriteLine( "<div id=\"{0}Main\" style=\"padding: 4px;\"><span style=\"font-weight: bold\">{1}</span></div>", this.m_controlID, _rm.GetString( "sessionTimeout" ) );
		}

		protected virtual void RenderErrorResponse( HtmlTextWriter wr )
		{
			wr.WriteLine( "<div id=\"{0}Main\" style=\"padding: 4px;\"><span style=\"font-weight: bold\">{1}</span></div>", this.m_controlID, _rm.GetString( "customError" ) );
		}

		#endregion
	}
}
