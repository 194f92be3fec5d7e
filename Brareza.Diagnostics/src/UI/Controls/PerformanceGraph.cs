/*
 * Shows a scrolling line chart of one or more sampled values. A UI timer triggers a thread pool
 * job that raises GatherChartInfo to collect a sample. The sample is then marshalled back with
 * BeginInvoke to AddPoint, which stores it, widens the value range and invalidates the control.
 * OnPaint takes the same lock on the point array as AddPoint and draws the grid and one line per
 * source.
 */
using System;
using System.Threading;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace Brareza.Diagnostics.UI.Controls
{
	public class PerformanceGraph : System.Windows.Forms.Control
	{
		/// <summary>
		/// Up to this many samples are kept; once full, the oldest is dropped for each new one.
		/// </summary>
		private const int MaxDataPoints = 400;

		private System.ComponentModel.Container components = null;
		private System.Windows.Forms.Timer timer;

		/// <summary>
		/// Set once the brush and pens exist, so CreateGraphicsObjects builds them only once and
		/// DestroyGraphicsObjects disposes them only once.
		/// </summary>
		private bool graphicsObjectsCreated = false;
		/// <summary>
		/// One cached pen per source, used only for samples that carry their own colour.
		/// </summary>
		private System.Drawing.Pen[] pointPens = null;
		private System.Drawing.Brush backBrush;
		private System.Drawing.Pen graphPen;
		private System.Drawing.Pen unitPen;

		private System.Drawing.Color graphColor = Color.Green;
		private System.Drawing.Color unitColor = Color.FromArgb(64, 64, 64);

		public PerformanceGraph()
		{
			SetStyle(ControlStyles.UserPaint|ControlStyles.ResizeRedraw|ControlStyles.AllPaintingInWmPaint|ControlStyles.DoubleBuffer, true);
			UpdateStyles();

			// Made once and reused for every BeginInvoke from the worker thread.
			this.addPointDelegate = new AddPointDelegate(this.AddPoint);

			this.BackColor = Color.Black;

			// Sampling begins at construction, every 250 ms by default; Interval changes this.
			this.timer = new System.Windows.Forms.Timer();
			this.timer.Interval = 250;
			this.timer.Tick += new EventHandler(this.timer_Tick);
			this.timer.Enabled = true;

			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}

				if (this.timer != null)
					this.timer.Dispose();

				// Disposes the brush, the pens and every cached per-source pen, if they have been
				// created.
				DestroyGraphicsObjects();
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
		}
		#endregion

		#region Interval
		public int Interval
		{
			get { return this.timer.Interval; }
			set { this.timer.Interval = value; }
		}
		#endregion

		private void CreateGraphicsObjects()
		{
			if (this.graphicsObjectsCreated)
				return;

			this.graphicsObjectsCreated = true;

			this.backBrush = new System.Drawing.SolidBrush(this.BackColor);
			this.graphPen = new System.Drawing.Pen(this.GraphColor);
			this.unitPen = new System.Drawing.Pen(this.UnitColor);
		}

		/// <summary>
		/// Only disposes and clears the objects; the next OnPaint builds them again from the
		/// current colours.
		/// </summary>
		private void DestroyGraphicsObjects()
		{
			if (!this.graphicsObjectsCreated)
				return;

			this.graphicsObjectsCreated = false;

			this.backBrush.Dispose();
			this.graphPen.Dispose();
			this.unitPen.Dispose();

			if (this.pointPens != null)
			{
				foreach (Pen pen in this.pointPens)
					if (pen != null)
						pen.Dispose();

				this.pointPens = null;
			}
		}

		protected override void OnBackColorChanged(EventArgs e)
		{
			base.OnBackColorChanged (e);

			this.DestroyGraphicsObjects();
		}

		public System.Drawing.Color GraphColor
		{
			get { return this.graphColor; }
			set
			{
				if (this.graphColor == value)
					return;

				this.graphColor = value;

				this.DestroyGraphicsObjects();
			}
		}

		public System.Drawing.Color UnitColor
		{
			get { return this.unitColor; }
			set
			{
				if (this.unitColor == value)
					return;

				this.unitColor = value;

				this.DestroyGraphicsObjects();
			}
		}

		protected override void OnPaint(PaintEventArgs pe)
		{
			base.OnPaint (pe);

			this.CreateGraphicsObjects();

			Graphics g = pe.Graphics;
			Rectangle rc = this.ClientRectangle;
			g.FillRectangle(this.backBrush, rc);

			// Horizontal grid lines every 8 pixels, starting at the bottom row.
			for (int y = this.Height - 1; y >= 0; y -= 8)
				g.DrawLine(this.unitPen, 0, y, rc.Width, y);

			// Each sample is 2 pixels wide. For a width of 300, up to 151 samples fit; if 400 are
			// stored, drawing starts at index 249.
			int maxPointDraw = ((rc.Width / 2) + 1);
			// Pixels per unit of value. For a height of 100 with a range of 0 to 100 this is 1.0.
			double scaleRange = (double)rc.Height / (double)(this.MaxValue - this.MinValue);

			int srcIdx;
			int copyCount;
			int x;
			DataPoint[] myDataPoints;
			// Locks the array object and keeps the reference so that Exit releases the same
			// object.
			System.Threading.Monitor.Enter(myDataPoints = this.dataPoints);
			try
			{
				// While every sample fits, the vertical grid is fixed every 8 pixels. Once samples
				// overflow, it is tied to sample indexes so it scrolls with the data.
				if (this.validDataPoints <= maxPointDraw)
				{
					srcIdx = 0;
					copyCount = this.validDataPoints;

					for (x = 0; x < this.Width; x += 8)
						g.DrawLine(this.unitPen, x, 0, x, rc.Height);
				}
				else
				{
					srcIdx = this.validDataPoints - maxPointDraw;
					copyCount = maxPointDraw;

					x = 0;
					for (int idx = 0 ; idx < copyCount; idx++)
					{
						// A vertical line every 4 samples, or 8 pixels. The slide offset moves the
						// phase by one for each sample dropped, so the grid scrolls with the data.
						if ((idx + srcIdx + this.slideOffset)%4 == 0)
							g.DrawLine(this.unitPen, x, 0, x, rc.Height);
						x += 2;
					}

					// Continues the 8 pixel vertical grid past the last sample to the right edge.
					while (x < this.Width - 8)
					{
						x += 8;
						g.DrawLine(this.unitPen, x, 0, x, rc.Height);
					}
				}

				// X position of the current sample; it grows by 2 per sample.
				int squarePoint = 0;
				int[] lastX = null;
				double[] lastY = null;

				for (int idx = 0; idx < copyCount; idx++)
				{
					DataPoint dp = this.dataPoints[idx + srcIdx];
					int sources = dp.Value.Length;

					if (lastX == null || lastX.Length < sources)
					{
						lastX = new int[sources];
						lastY = new double[sources];
					}

					for (int src = 0; src < sources; src++)
					{
						int val = dp.Value[src];
						// Higher values map to smaller y. With a height of 100 and a range of 0 to
						// 100, the value 25 gives y = 75.
						double y = rc.Height - ((val - this.MinValue) * scaleRange);

						// The first sample only records its position; a segment is drawn from the
						// previous sample to this one for every later sample.
						if (squarePoint > 0)
						{
							Color c = dp.GraphColor[src];
							// A source with no colour of its own is drawn with the shared
							// GraphColor pen.
							if (c == Color.Empty)
								g.DrawLine(this.graphPen, lastX[src], (int)lastY[src], squarePoint, (int)y);
							else
							{
								// The pen cache grows to the source count, keeping the pens it
								// already holds.
								if (this.pointPens == null)
									this.pointPens = new Pen[sources];
								else if (this.pointPens.Length < sources)
								{
									Pen[] ppens = new Pen[sources];
									Array.Copy(this.pointPens, 0, ppens, 0, this.pointPens.Length);
									this.pointPens = ppens;
								}

								System.Drawing.Pen pen = this.pointPens[src];
								// A cached pen whose colour no longer matches is disposed and
								// replaced.
								if (pen != null && pen.Color != c)
								{
									pen.Dispose();
									pen = null;
								}

								if (pen == null)
								{
									pen = new Pen(c);
									this.pointPens[src] = pen;
								}

								g.DrawLine(pen, lastX[src], (int)lastY[src], squarePoint, (int)y);
							}
						}

						lastX[src] = squarePoint;
						lastY[src] = y;
					}

					squarePoint += 2;
				}
			}
			finally
			{
				System.Threading.Monitor.Exit(myDataPoints);
			}
			

		}
		/// <summary>
		/// Raised on a thread pool thread, not the UI thread.
		/// </summary>
		public event GatherChartInfoEventHandler GatherChartInfo;

		protected virtual void OnGatherChartInfo(GatherChartInfoEventArgs e)
		{
			GatherChartInfoEventHandler l = this.GatherChartInfo;
			
			if (l != null)
				l(this, e);
		}

		private struct DataPoint
		{
			public System.Int32[] Value;
			public System.Drawing.Color[] GraphColor;
		}

		#region NextDataPoint
		/// <summary>
		/// Moves the sampling work off the UI thread, so a slow handler does not block the timer.
		/// </summary>
		private void NextDataPoint()
		{
			ThreadPool.QueueUserWorkItem(new WaitCallback(this.NextDataPointAsync));
		}

		private void NextDataPointAsync(object state)
		{
			GatherChartInfoEventArgs e = new GatherChartInfoEventArgs();
			// Arrays are sized to Sources, and the current range is passed in so the handler can
			// change it.
			e.Value = new int[this.sources];
			e.GraphColor = new Color[this.sources];
			e.MaxValue = this.maxValue;
			e.MinValue = this.minValue;
			this.OnGatherChartInfo(e);

			AddPointDelegate apd = this.addPointDelegate;
			// Skips the sample when the control has no window or is disposed, because BeginInvoke
			// needs a window handle.
			if (!this.IsHandleCreated || this.IsDisposed)
				return;
			try
			{
				this.BeginInvoke(apd, new object[] { e.Value, e.GraphColor, e.MinValue, e.MaxValue });
			}
			catch (InvalidOperationException)
			{
				// The handle was destroyed after the check above; the point is dropped.
			}

		}
		#endregion

		private delegate void AddPointDelegate(int[] value, Color[] graphColor, int minValue, int maxValue);

		/// <summary>
		/// Runs on the UI thread through BeginInvoke. Under the lock it widens the stored range to
		/// include the new values, then appends the sample; if the array is full, it shifts every
		/// sample left by one and writes the new one last.
		/// </summary>
		protected virtual void AddPoint(int[] value, Color[] graphColor, int minValue, int maxValue)
		{
			DataPoint[] myDataPoints;
			System.Threading.Monitor.Enter(myDataPoints = this.dataPoints);
			try
			{
				// The passed range grows to fit the values. For min 0, max 100 and a value of 130,
				// max becomes 130.
				for (int src = 0; src < value.Length; src++)
				{
					int sv = value[src];
					if (sv > maxValue) maxValue = sv;
					if (sv < minValue) minValue = sv;
				}

				// The stored range only ever widens, never narrows.
				this.maxValue = Math.Max(this.maxValue, maxValue);
				this.minValue = Math.Min(this.minValue, minValue);

				DataPoint dp;
				dp.Value = value;
				dp.GraphColor = graphColor;

				if (this.validDataPoints < this.dataPoints.Length)
					this.dataPoints[this.validDataPoints++] = dp;
				else
				{
					this.validDataPoints = this.dataPoints.Length;

					for (int idx = 1; idx < this.validDataPoints; idx++)
						this.dataPoints[idx - 1] = this.dataPoints[idx];

					this.dataPoints[this.validDataPoints-1] = dp;

					// Counts dropped samples modulo 4 to keep the vertical grid aligned with the
					// data.
					this.slideOffset = (this.slideOffset + 1) % 4;
				}
			}
			finally
			{
				System.Threading.Monitor.Exit(myDataPoints);
			}

			// Called after the lock is released; the repaint takes the lock again.
			this.Invalidate();
		}

		private int minValue = 0;
		protected int MinValue
		{
			get { return this.minValue; }
			set { this.minValue = value; }
		}

		private int maxValue = 100;
		protected int MaxValue
		{
			get { return this.maxValue; }
			set { this.maxValue = value; }
		}

		private int sources = 1;
		public int Sources
		{
			get { return this.sources; }
			set
			{
				// Values below 1 are ignored, so there is always at least one source.
				if (value < 1)
					return;

				this.sources = value;
			}
		}


		private DataPoint[] dataPoints = new DataPoint[PerformanceGraph.MaxDataPoints];
		private int validDataPoints = 0;
		private int slideOffset = 0;

		private DataPoint[] DataPoints
		{
			get { return this.dataPoints; }
		}

		private int ValidDataPoints
		{
			get { return this.validDataPoints; }
			set { this.validDataPoints = value; }
		}

		AddPointDelegate addPointDelegate;

		#region timer_Tick
		/// <summary>
		/// A Windows Forms timer, so this runs on the UI thread.
		/// </summary>
		private void timer_Tick(object sender, EventArgs e)
		{
			this.NextDataPoint();
		}
		#endregion
	}

}
