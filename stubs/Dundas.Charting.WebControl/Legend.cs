// Stand-in for Dundas.Charting.WebControl's ChartArea, Legend and their settings.
using System.Collections.Generic;
using System.Drawing;

namespace Dundas.Charting.WebControl
{
	public enum ChartDashStyle { NotSet, Dash, DashDot, DashDotDot, Dot, Solid }

	public enum LegendCellColumnType { Text, SeriesSymbol }

	public class ElementPosition
	{
		public ElementPosition( float x, float y, float width, float height )
		{
			X = x; Y = y; Width = width; Height = height;
		}

		public float X { get; set; }
		public float Y { get; set; }
		public float Width { get; set; }
		public float Height { get; set; }
	}

	public class ChartArea3DStyle
	{
		public bool Enable3D { get; set; }
		public int PointGapDepth { get; set; }
		public int YAngle { get; set; }
		public int WallWidth { get; set; }
	}

	public class ChartArea
	{
		private readonly ChartArea3DStyle m_area3DStyle = new ChartArea3DStyle();

		public string Name { get; set; }
		public ElementPosition Position { get; set; }
		public ChartArea3DStyle Area3DStyle { get { return m_area3DStyle; } }
	}

	public class LegendCellColumn
	{
		public LegendCellColumnType ColumnType { get; set; }
		public string Text { get; set; }
		public ContentAlignment Alignment { get; set; }
	}

	public class Legend
	{
		private readonly List<LegendCellColumn> m_cellColumns = new List<LegendCellColumn>();

		public bool Enabled { get; set; }
		public ChartDashStyle BorderStyle { get; set; }
		public Color BorderColor { get; set; }
		public int BorderWidth { get; set; }
		public Color BackColor { get; set; }
		public Color ShadowColor { get; set; }
		public int MaxAutoSize { get; set; }
		public List<LegendCellColumn> CellColumns { get { return m_cellColumns; } }
	}
}
