// Stand-in for Dundas.Charting.WebControl.Chart: a pie/series chart shown as an HTML table of its points, laid out by its legend columns.
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Dundas.Charting.WebControl
{
	public class Chart : System.Web.UI.WebControls.WebControl
	{
		private readonly SeriesCollection m_series = new SeriesCollection();
		private readonly ChartAreaCollection m_chartAreas = new ChartAreaCollection();
		private readonly Legend m_legend = new Legend();

		public SeriesCollection Series { get { return m_series; } }
		public ChartAreaCollection ChartAreas { get { return m_chartAreas; } }
		public Legend Legend { get { return m_legend; } }

		public Chart() : base( HtmlTextWriterTag.Table ) { }

		protected override void RenderContents( HtmlTextWriter writer )
		{
			foreach ( Series series in m_series )
			{
				foreach ( DataPoint point in series.Points )
				{
					writer.RenderBeginTag( HtmlTextWriterTag.Tr );
					if ( m_legend.CellColumns.Count == 0 )
					{
						RenderCell( writer, point, new LegendCellColumn { Text = "#LEGENDTEXT" } );
						RenderCell( writer, point, new LegendCellColumn { Text = "#VAL" } );
					}
					foreach ( LegendCellColumn column in m_legend.CellColumns )
						RenderCell( writer, point, column );
					writer.RenderEndTag();
				}
			}
		}

		private static void RenderCell( HtmlTextWriter writer, DataPoint point, LegendCellColumn column )
		{
			if ( column.ColumnType == LegendCellColumnType.SeriesSymbol )
			{
				writer.AddStyleAttribute( HtmlTextWriterStyle.BackgroundColor, ColorTranslator.ToHtml( point.Color ) );
				writer.RenderBeginTag( HtmlTextWriterTag.Td );
				writer.Write( "&nbsp;&nbsp;" );
			}
			else
			{
				writer.RenderBeginTag( HtmlTextWriterTag.Td );
				writer.WriteEncodedText( FormatKeywords( column.Text ?? string.Empty, point ) );
			}
			writer.RenderEndTag();
		}

		/// Replaces #LEGENDTEXT with the point's label and #VAL or #VAL{format} with its value.
		private static string FormatKeywords( string text, DataPoint point )
		{
			text = text.Replace( "#LEGENDTEXT", point.LegendText );
			int at = text.IndexOf( "#VAL" );
			if ( at < 0 )
				return text;
			string format = null;
			int end = at + 4;
			if ( end < text.Length && text[end] == '{' && text.IndexOf( '}', end ) > end )
			{
				format = text.Substring( end + 1, text.IndexOf( '}', end ) - end - 1 );
				end = text.IndexOf( '}', end ) + 1;
			}
			string value = point.YValues.Length == 0 ? string.Empty : point.YValues[0].ToString( format, CultureInfo.CurrentCulture );
			return text.Substring( 0, at ) + value + text.Substring( end );
		}
	}

	public class SeriesCollection : List<Series>
	{
		public Series Add( string name )
		{
			Series series = new Series { Name = name };
			Add( series );
			return series;
		}

		public Series this[string name] { get { return Find( s => s.Name == name ); } }
	}

	public class ChartAreaCollection : List<ChartArea>
	{
		public ChartArea Add( string name )
		{
			ChartArea area = new ChartArea { Name = name };
			Add( area );
			return area;
		}

		public ChartArea this[string name] { get { return Find( a => a.Name == name ); } }
	}
}
