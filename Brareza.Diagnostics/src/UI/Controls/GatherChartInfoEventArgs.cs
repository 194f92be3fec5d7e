/*
 * Carries one sample between the graph and a GatherChartInfo handler. The graph sizes both arrays
 * to its source count and fills in its current range, and the handler writes one value and one
 * colour per source.
 */
using System.Drawing;

namespace Brareza.Diagnostics.UI.Controls
{
	public class GatherChartInfoEventArgs
	{
		int[] value;
		Color[] graphColor;
		int maxValue;
		int minValue;

		public GatherChartInfoEventArgs()
		{
		}

		public int[] Value
		{
			get { return this.value; }
			set { this.value = value; }
		}

		public Color[] GraphColor
		{
			get { return this.graphColor; }
			set { this.graphColor = value; }
		}

		public int MaxValue
		{
			get { return this.maxValue; }
			set { this.maxValue = value; }
		}

		public int MinValue
		{
			get { return this.minValue; }
			set { this.minValue = value; }
		}
	}
}
