using System;
using System.Drawing;
using System.Xml;
using System.Data;
using System.Collections.Specialized;

using Brareza.NS.Exceptions;
using Brareza.NS.Logging;
using Brareza.NS.Security;
using Brareza.NS.Utilities;
using Brareza.NS.Presentation;

namespace Brareza.NS.StandardItems.Query
{
	#region ChartView class
	/// <summary>
	/// View which groups columns into a specified level of group by's with the final level being the columns in each group by.
	/// </summary>
	[Serializable]
	[Obsolete("6.0 reporting will be removed at some future date.")]
	public class ChartView : ViewBase, IView, IViewXml
	{
		private string m_MainTitle			= "";
		private string m_BottomTitle		= "";
		private string m_LeftTitle			= "";
		private string m_RightTitle			= "";
		private int m_RowStagger			= 0;

		/// <summary>
		/// Boolean flags are stored as "1" or "0" in XML; on load, any text other than "0" reads as
		/// true.
		/// </summary>
		private bool	m_xSeries			= true;
		private bool	m_ShowRowLabels		= true;
		private bool	m_ShowColumnLabels	= true;

		private	ChartingTypes		m_ChartType				= ChartingTypes.ColumnChart;
		private ColumnCollection	m_IncludedColumns		= new ColumnCollection();
 
		private int						m_width				= 700;
		private int						m_height			= 600;

		private float					m_RotationX			= 164;
		private float					m_RotationY			= 12;
		private float					m_RotationZ			= 0;
		private float					m_Scale				= 65;

		private ChartColorStyle 		m_ColorStyle		= ChartColorStyle.LinearRange;
		/// <summary>
		/// Default start color is ARGB built from three hex bytes with full alpha; ToXml writes
		/// colors as "0x" plus eight hex digits.
		/// </summary>
		private Color					m_StartColor		= Color.FromArgb(Convert.ToInt32("ff",16),Convert.ToInt32("ff",16),Convert.ToInt32("99",16));
		private Color					m_EndColor			= Color.FromArgb(Convert.ToInt32("00",16),Convert.ToInt32("00",16),Convert.ToInt32("cc",16));
		/// <summary>
		/// Alpha values are bytes, so XML values outside 0 to 255 fail Convert.ToByte on load.
		/// </summary>
		private byte					m_AlphaLevel		= 150;
		private bool					m_GrayScale			= false;

		private byte					m_LegendAlphaLevel	= 150;
		private Color					m_LegendBackgroundColor = Color.White;
		private ChartLegendLocation		m_LegendLocation	= ChartLegendLocation.Right;
		private int						m_LegendSpanPercentage = 25;
		/// <summary>
		/// -1 means the row count is used as the label rather than a column.
		/// </summary>
		private int						m_LabelColumn		= -1;

		private int						m_XExtent			= 80;
		private int						m_YExtent			= 80;
		private int						m_ZExtent			= 80;

		private SwapLabelsOverride		m_ForceSwap			= SwapLabelsOverride.None;

		/// <summary>
		/// Constructor
		/// </summary>
		public ChartView()
		{
			// A new view includes the column -1, which ToCopyString treats as "all columns";
			// FromXml clears this and uses only the stored list.
			m_IncludedColumns.Add(-1);
		}
		/// <summary>
		/// Constructor
		/// </summary>
		public ChartView(XmlNode xml)
		{
			// This path skips the -1 default, so a view loaded from XML with no includedColumn
			// elements includes no columns.
			this.FromXml(xml);
		}

		public string MainTitle
		{
			get{return m_MainTitle;} 
			set{m_MainTitle=value;} 
		}

		public string BottomTitle
		{
			get{return m_BottomTitle;} 
			set{m_BottomTitle=value;} 
		}

		public string LeftTitle
		{
			get{return m_LeftTitle;} 
			set{m_LeftTitle=value;} 
		}

		public string RightTitle
		{
			get{return m_RightTitle;} 
			set{m_RightTitle=value;} 
		}

		public int RowStagger
		{
			get{return m_RowStagger;} 
			set{m_RowStagger=value;} 
		}

        public bool SeriesLabels_X
		{
			get{return m_xSeries;} 
			set{m_xSeries=value;} 
		}

		public bool ShowRowLabels
		{
			get{return m_ShowRowLabels;} 
			set{m_ShowRowLabels=value;} 
		}

		public bool ShowColumnLabels
		{
			get{return m_ShowColumnLabels;} 
			set{m_ShowColumnLabels=value;} 
		}

		/// <summary>
		/// The type of chart to be rendered
		/// </summary>
        public ChartingTypes ChartType
		{
			get{return m_ChartType;} 
			set{m_ChartType=value;} 
		}

		/// <summary>
		/// Records which columns are included in this view
		/// </summary>
		public ColumnCollection IncludedColumns
		{
			get{return m_IncludedColumns;}
		}

		public int Width
		{
			get{return m_width;} 
			set{m_width=value;} 
		}

		public int Height
		{
			get{return m_height;} 
			set{m_height=value;} 
		}

		/// <summary>
		/// Rotation of the view on the x-axis
		/// </summary>
		public float RotationX
		{
			get{return m_RotationX;}
			set{m_RotationX = value;}
		}

		/// <summary>
		/// Rotation of the view on the y-axis
		/// </summary>
		public float RotationY
		{
			get{return m_RotationY;}
			set{m_RotationY = value;}
		}

		/// <summary>
		/// Rotation of the view on the z-axis
		/// </summary>
		public float RotationZ
		{
			get{return m_RotationZ;}
			set{m_RotationZ = value;}
		}

		/// <summary>
		/// Scale of the graphing legend
		/// </summary>
		public float Scale
		{
			get{return m_Scale;}
			set{m_Scale = value;}
		}

		/// <summary>
		/// Color style of the chart
		/// </summary>
		public ChartColorStyle ColorStyle
		{
			get{return m_ColorStyle;}
			set{m_ColorStyle=value;}
		}
		/// <summary>
		/// Starting color to use for color range
		/// </summary>
		public Color StartColor
		{
			get{return m_StartColor;}
			set{m_StartColor=value;}
		}
		/// <summary>
		/// Ending color to use for color range
		/// </summary>
		public Color EndColor
		{
			get{return m_EndColor;}
			set{m_EndColor=value;}
		}
		/// <summary>
		/// Transparency value of the color of the view
		/// </summary>
		public byte AlphaLevel
		{
			get{return m_AlphaLevel;}
			set{m_AlphaLevel=value;}
		}
		/// <summary>
		/// Renders the graph as gray scale
		/// </summary>
		public bool GrayScale
		{
			get{return m_GrayScale;}
			set{m_GrayScale=value;}
		}
		/// <summary>
		/// Transparency value of the background color of the legend
		/// </summary>
		public byte LegendAlphaLevel
		{
			get{return m_LegendAlphaLevel;}
			set{m_LegendAlphaLevel=value;}
		}
		/// <summary>
		/// Background color of the legend
		/// </summary>
		public Color LegendBackgroundColor
		{
			get{return m_LegendBackgroundColor;}
			set{m_LegendBackgroundColor=value;}
		}
		/// <summary>
		/// Location of the legend in relation to the view
		/// </summary>
		public ChartLegendLocation LegendLocation
		{
			get{return m_LegendLocation;}
			set{m_LegendLocation=value;}
		}
		/// <summary>
		/// Percentage of area within the view the legend may occupy, 
		/// always resulting in centering the chart view within the view area after subtracting the legend.
		/// </summary>
		public int LegendSpanPercentage
		{
			get{return m_LegendSpanPercentage;}
			set
			{
				// The range is checked inclusive, so 0 and 100 are both accepted; a bad stored
				// value makes FromXml fail.
				if(value < 0 || value > 100)
					throw new ArgumentOutOfRangeException("LegendSpanPercentage",value,"The value must be between 0 and 100");
				m_LegendSpanPercentage=value;
			}
		}
		/// <summary>
		/// The column in the record set to use as the label for the chart bars,
		/// -1 for row count.
		/// </summary>
		public int LabelColumn
		{
			get{return m_LabelColumn;}
			set{m_LabelColumn=value;}
		}

		/// <summary>
		/// The extent of the chart in the "X" coordinate plane
		/// </summary>
		public int ExtentX
		{
			get{return m_XExtent;}
			set{m_XExtent=value;}
		}

		/// <summary>
		/// The extent of the chart in the "Y" coordinate plane
		/// </summary>
		public int ExtentY
		{
			get{return m_YExtent;}
			set{m_YExtent=value;}
		}

		/// <summary>
		/// The extent of the chart in the "Z" coordinate plane
		/// </summary>
		public int ExtentZ
		{
			get{return m_ZExtent;}
			set{m_ZExtent=value;}
		}

		/// <summary>
		/// Override the system chosen label direction.  None will default to the system defaults.
		/// </summary>
		public SwapLabelsOverride ForceSwap
		{
			get{return m_ForceSwap;}
			set{m_ForceSwap = value;}
		}

		/// <summary>
		/// Return the view as an xml field that can be inserted into an existing document.
		/// </summary>
		public override void ToXml(XmlWriter xw)
		{
			xw.WriteStartElement("view");
			xw.WriteAttributeString("type","chart");
			this.ToXmlContent(xw);
			xw.WriteEndElement();
		}

		/// <summary>
		/// Loads the view from its xml representation.
		/// </summary>
		public override void FromXml(XmlNode xmlNode)
		{
			base.FromXml(xmlNode);
			try
			{
				XmlNode xn = null;
				XmlNodeList xnList = null;
				ColorConverter cc = new ColorConverter();

				xn = xmlNode.SelectSingleNode("graph/titles/mainTitle");
				if (xn != null)
					this.MainTitle = xn.InnerText;
				xn = xmlNode.SelectSingleNode("graph/titles/bottomTitle");
				if (xn != null)
					this.BottomTitle = xn.InnerText;
				xn = xmlNode.SelectSingleNode("graph/titles/leftTitle");
				if (xn != null)
					this.LeftTitle = xn.InnerText;
				xn = xmlNode.SelectSingleNode("graph/titles/rightTitle");
				if (xn != null)
					this.RightTitle = xn.InnerText;
				xn = xmlNode.SelectSingleNode("graph/titles/rowStagger");
				// A bad row stagger is the one value that is silently reset to 0 instead of
				// failing the whole load.
				try
				{
					if (xn != null)
						this.RowStagger = int.Parse(xn.InnerText);
				}
				catch
				{
					this.RowStagger = 0;
				}
				
				xn = xmlNode.SelectSingleNode("graph/titles/xSeries");
				if (xn != null)
					this.SeriesLabels_X = (xn.InnerText=="0" ? false : true);
				xn = xmlNode.SelectSingleNode("graph/titles/showRowLabels");
				if (xn != null)
					this.ShowRowLabels = (xn.InnerText=="0" ? false : true);
				xn = xmlNode.SelectSingleNode("graph/titles/showColumnLabels");
				if (xn != null)
					this.ShowColumnLabels = (xn.InnerText=="0" ? false : true);

				xn = xmlNode.SelectSingleNode("graph/chart/type");
				if (xn != null)
					ChartType = (ChartingTypes)Convert.ToInt32(xn.InnerText);

				// The list is cleared before reading, so XML with no columns yields an empty list,
				// not the constructor's -1.
				this.IncludedColumns.Clear();
				xnList = xmlNode.SelectNodes("graph/chart/includedColumns/includedColumn");
				if (xnList != null)
				{
					foreach(XmlNode includedColumn in xnList)
					{
						this.IncludedColumns.Add(Convert.ToInt32(includedColumn.InnerText));
					}
				}
		
				xn = xmlNode.SelectSingleNode("graph/chart/size/width");
				if (xn != null)
					this.Width = Convert.ToInt32(xn.InnerText);
				xn = xmlNode.SelectSingleNode("graph/chart/size/height");
				if (xn != null)
					this.Height = Convert.ToInt32(xn.InnerText);

				xn = xmlNode.SelectSingleNode("graph/chart/orientation/rotation_X");
				// Rotations and scale are read as floats, matching how they are stored.
				if (xn != null)
					this.RotationX = Convert.ToSingle(xn.InnerText);
				xn = xmlNode.SelectSingleNode("graph/chart/orientation/rotation_Y");
				if (xn != null)
					this.RotationY = Convert.ToSingle(xn.InnerText);
				xn = xmlNode.SelectSingleNode("graph/chart/orientation/rotation_Z");
				if (xn != null)
					this.RotationZ = Convert.ToSingle(xn.InnerText);
				xn = xmlNode.SelectSingleNode("graph/chart/orientation/scale");
				if (xn != null)
					this.Scale = Convert.ToSingle(xn.InnerText);

				xn = xmlNode.SelectSingleNode("graph/chart/color/colorStyle");
				if (xn != null)
					ColorStyle = (ChartColorStyle)Convert.ToInt32(xn.InnerText);
				xn = xmlNode.SelectSingleNode("graph/chart/color/startColor");
				// ColorConverter parses the "0x..." hex text written by ToXmlContent back into the
				// full ARGB color.
				if (xn != null)
					StartColor = (Color)cc.ConvertFromString(xn.InnerText);
				xn = xmlNode.SelectSingleNode("graph/chart/color/endColor");
				if (xn != null)
					EndColor = (Color)cc.ConvertFromString(xn.InnerText);
				xn = xmlNode.SelectSingleNode("graph/chart/color/alphaLevel");
				if (xn != null)
					AlphaLevel = Convert.ToByte(xn.InnerText);
				xn = xmlNode.SelectSingleNode("graph/chart/color/grayScale");
				if (xn != null)
					this.GrayScale=(Convert.ToInt32(xn.InnerText)==0?false:true);

				xn = xmlNode.SelectSingleNode("graph/legend/alphaLevel");
				if (xn != null)
					LegendAlphaLevel = Convert.ToByte(xn.InnerText);
				xn = xmlNode.SelectSingleNode("graph/legend/backgroundColor");
				if (xn != null)
					LegendBackgroundColor = (Color)cc.ConvertFromString(xn.InnerText);
				xn = xmlNode.SelectSingleNode("graph/legend/location");
				if (xn != null)
					LegendLocation = (ChartLegendLocation)Convert.ToInt32(xn.InnerText);
				xn = xmlNode.SelectSingleNode("graph/legend/spanPercentage");
				if (xn != null)
					LegendSpanPercentage = Convert.ToInt32(xn.InnerText);
				xn = xmlNode.SelectSingleNode("graph/legend/labelColumn");
				if (xn != null)
					LabelColumn = Convert.ToInt32(xn.InnerText);
				xn = xmlNode.SelectSingleNode("graph/legend/forceSwap");
				if (xn != null)
					ForceSwap = (SwapLabelsOverride)Enum.Parse(typeof(SwapLabelsOverride),xn.InnerText,true);

				xn = xmlNode.SelectSingleNode("graph/chart/extent/x");
				if (xn != null)
					ExtentX = Convert.ToInt32(xn.InnerText);
				xn = xmlNode.SelectSingleNode("graph/chart/extent/y");
				if (xn != null)
					ExtentY = Convert.ToInt32(xn.InnerText);
				xn = xmlNode.SelectSingleNode("graph/chart/extent/z");
				if (xn != null)
					ExtentZ = Convert.ToInt32(xn.InnerText);
			}
			catch(Exception e)
			{
				// Any parse failure, including the range check on LegendSpanPercentage, is wrapped
				// so callers see one exception type.
				throw new BrireRenException("Failed to create ChartView based on the xml received",e);
			}
		}
		/// <summary>
		/// Writes the xml elements needed to contain the content of this view.  No namespaces are used.
		/// </summary>
		protected override void ToXmlContent(XmlWriter xw)
		{
			base.ToXmlContent(xw);
			xw.WriteStartElement("graph");
			xw.WriteStartElement("titles");
			xw.WriteStartElement("mainTitle");
			// Titles go into CDATA so markup characters in them need no escaping.
			xw.WriteCData(MainTitle);
			xw.WriteEndElement();
			xw.WriteStartElement("bottomTitle");
			xw.WriteCData(BottomTitle);
			xw.WriteEndElement();
			xw.WriteStartElement("leftTitle");
			xw.WriteCData(LeftTitle);
			xw.WriteEndElement();
			xw.WriteStartElement("rightTitle");
			xw.WriteCData(RightTitle);
			xw.WriteEndElement();
			xw.WriteElementString("rowStagger",this.RowStagger.ToString());
			if (this.SeriesLabels_X)
				xw.WriteElementString("xSeries","1");
			else
				xw.WriteElementString("xSeries","0");
			if (this.ShowRowLabels)
				xw.WriteElementString("showRowLabels","1");
			else
				xw.WriteElementString("showRowLabels","0");
			if (this.ShowColumnLabels)
				xw.WriteElementString("showColumnLabels","1");
			else
				xw.WriteElementString("showColumnLabels","0");
			xw.WriteEndElement();

			xw.WriteStartElement("chart");
			xw.WriteElementString("type",Convert.ToString((int)ChartType));
			xw.WriteStartElement("includedColumns");
			foreach(int includedColumn in this.IncludedColumns)
			{
				xw.WriteElementString("includedColumn",includedColumn.ToString());
			}
			xw.WriteEndElement();
			xw.WriteStartElement("size");
			xw.WriteElementString("width",this.Width.ToString());
			xw.WriteElementString("height",this.Height.ToString());
			xw.WriteEndElement();
			xw.WriteStartElement("orientation");
			// Floats are written with the current culture, so a decimal comma can appear.
			xw.WriteElementString("rotation_X",this.RotationX.ToString());
			xw.WriteElementString("rotation_Y",this.RotationY.ToString());
			xw.WriteElementString("rotation_Z",this.RotationZ.ToString());
			xw.WriteElementString("scale",this.Scale.ToString());
			xw.WriteEndElement();
			xw.WriteStartElement("color");
			xw.WriteElementString("colorStyle",Convert.ToString((int)ColorStyle));
			xw.WriteElementString("startColor",Convert.ToString(string.Format("0x{0:X8}",this.StartColor.ToArgb())));
			xw.WriteElementString("endColor",Convert.ToString(string.Format("0x{0:X8}",this.EndColor.ToArgb())));
			xw.WriteElementString("alphaLevel",Convert.ToString(AlphaLevel));
			xw.WriteElementString("grayScale",Convert.ToString((GrayScale?1:0)));
			xw.WriteEndElement();
			xw.WriteStartElement("extent");
			xw.WriteElementString("x",Convert.ToString(this.ExtentX));
			xw.WriteElementString("y",Convert.ToString(this.ExtentY));
			xw.WriteElementString("z",Convert.ToString(this.ExtentZ));
			xw.WriteEndElement();
			// Extent is written under chart, matching the graph/chart/extent paths read in
			// FromXml.
			xw.WriteEndElement();

			xw.WriteStartElement("legend");
			xw.WriteElementString("alphaLevel",this.LegendAlphaLevel.ToString());
			xw.WriteElementString("backgroundColor",string.Format("0x{0:X8}",this.LegendBackgroundColor.ToArgb()));
			xw.WriteElementString("location",Convert.ToString((int)LegendLocation));
			xw.WriteElementString("spanPercentage",this.LegendSpanPercentage.ToString());
			xw.WriteElementString("labelColumn",this.LabelColumn.ToString());
			xw.WriteElementString("forceSwap",this.ForceSwap.ToString());
			xw.WriteEndElement();

			xw.WriteEndElement();
		}

		/// <summary>
		/// Renders the view as a copy-friendly string
		/// </summary>
		/// <param name="view">Data to render</param>
		/// <returns>Copy-friendly string</returns>
		public override string ToCopyString(DataView view)
		{
			StringCollection strArray = new StringCollection();

			// -1 anywhere in the list means every table column, in table order, and other entries
			// are ignored.
			if (this.IncludedColumns.Contains(-1))
			{
				foreach(DataColumn dc in view.Table.Columns)
				{
					strArray.Add(dc.ColumnName);
				}
			}
			else
			{
				foreach(int i in this.IncludedColumns)
				{
					// Stored column numbers are 1-based; number 3 maps to column index 2, and
					// out-of-range numbers are logged and skipped.
					int index = i-1;
					if (index >=0 && index < view.Table.Columns.Count)
					{
						strArray.Add(view.Table.Columns[index].ColumnName);
					}
					else
					{
						EventLog.ReportInfo("Column number '"+i.ToString()+"' (real index '"+index.ToString()+"') does not exist in the view, ignoring.","ChartView/ToCopyString");
					}
				}
			}

			return this.ToCopyString(view, strArray);
		}


		
		/// <summary>
		/// The name of the assembly holding the control that renders this view.
		/// </summary>
		protected override string RenderingControlAssembly
		{
			get
			{
				return "Brareza";
			}
		}
		/// <summary>
		/// The name of the control to instanciate to do the rendering of this view.
		/// </summary>
		protected override string RenderingControlName
		{
			get
			{
				return "Brareza.NS.UI.Controls.ViewControls.ChartViewCtrl";
			}
		}

	}
	#endregion
}
