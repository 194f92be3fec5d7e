// Stand-in for Dundas.Charting.WebControl's Series, DataPoint and DataPointCollection.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;

namespace Dundas.Charting.WebControl
{
	public enum ChartValueTypes { Auto, Double, Single, Int32, Int64, String, DateTime }

	public enum SeriesChartType { Point, Line, Bar, Column, Area, Pie, Doughnut }

	public class Series
	{
		private readonly DataPointCollection m_points = new DataPointCollection();
		private readonly Dictionary<string, string> m_attributes = new Dictionary<string, string>();

		public string Name { get; set; }
		public string ChartArea { get; set; }
		public ChartValueTypes XValueType { get; set; }
		public ChartValueTypes YValueType { get; set; }
		public SeriesChartType Type { get; set; }
		public DataPointCollection Points { get { return m_points; } }

		/// Custom attributes such as "PieLabelStyle".
		public string this[string name]
		{
			get { string value; return m_attributes.TryGetValue( name, out value ) ? value : null; }
			set { m_attributes[name] = value; }
		}
	}

	public class DataPoint
	{
		public object XValue { get; set; }
		public double[] YValues { get; set; }
		public Color Color { get; set; }

		public string LegendText
		{
			get { return Convert.ToString( XValue, CultureInfo.CurrentCulture ); }
		}
	}

	public class DataPointCollection : List<DataPoint>
	{
		/// One point for each x value, its y values taken at the same position from each y list.
		public void DataBindXY( IEnumerable xValue, params IEnumerable[] yValues )
		{
			List<List<double>> ys = new List<List<double>>();
			foreach ( IEnumerable y in yValues )
			{
				List<double> list = new List<double>();
				foreach ( object value in y )
					list.Add( Convert.ToDouble( value, CultureInfo.InvariantCulture ) );
				ys.Add( list );
			}
			int index = 0;
			foreach ( object x in xValue )
			{
				double[] values = new double[ys.Count];
				for ( int i = 0; i < ys.Count; i++ )
					values[i] = index < ys[i].Count ? ys[i][index] : 0;
				Add( new DataPoint { XValue = x, YValues = values } );
				index++;
			}
		}
	}
}
