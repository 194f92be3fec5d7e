/*
 * User control that shows a named level setting as a track bar with a coloured level caption. It
 * loads its value from CoreSettings, passing the registry value as the second argument, and writes
 * it back to the registry. IsChanged is kept in the gradient header panel, so unsaved edits show
 * as a colour change there. It also paints a rounded border and provides the static
 * round-rectangle helpers and GDI import that LevelControlRoundTable uses for its clip region.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.Win32;
using Brareza.LogViewer.Constructs;
using Brareza.LogViewer.UI.Forms;
using Brareza.LogViewer.Utility;
using Brareza.Diagnostics.Utility;

namespace Brareza.LogViewer.UI.Controls
{
    /// <summary>
    /// Provides UI control over the monitoring level of the product.
    /// </summary>
    public class VerboseLevelControl : UserControl
    {
        /// <summary>
        /// Captions indexed by the track bar value. The designer range is 0 to 3, which matches the
        /// four entries.
        /// </summary>
        private static readonly string[] Tips = new string[] { "Low", "Medium", "High", "Ultra" };
        /// <summary>
        /// Root passed to StringOps.Choose together with RegistryRoot when RegistryPath is built.
        /// </summary>
        internal static readonly string DefaultRegistryRoot = @"SOFTWARE\Brareza\eXpress\Notification Server";

        private String _setting;
        private String _tooltip;
        private System.ComponentModel.IContainer components;
        private Label lblLevel;
        private Label lblName;
        private TrackBar tracker;
        private ToolTip ttip;
        private LevelControlRoundTable layMain;
        private LevelControlGradientTable layTop;

        /// <summary>
        /// Returns a GDI region handle that the caller must release with DeleteObject.
        /// </summary>
        [DllImport("Gdi32.dll")]
        public static extern IntPtr CreateRoundRectRgn(
            int nLeftRect,
            int nTopRect,
            int nRightRect,
            int nBottomRect,
            int nWidthEllipse,
            int nHeightEllipse
        );

        public VerboseLevelControl()
            : base()
        {
            this.InitializeComponent();
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        internal int Value
        {
            get { return (tracker.Value); }
            // Values outside the track bar's current range are ignored without error, as are
            // values equal to the current one.
            set { if (tracker.Value != value && tracker.Minimum <= value && tracker.Maximum >= value) tracker.Value = value; } 
        }

        [Category("Appearance"), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public String Label
        {
            get { return (lblName.Text); }
            set { lblName.Text = value; }
        }

        [Category("Appearance"), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public String ToolTip
        {
            get { return (_tooltip); }

            set 
            { 
                _tooltip = value;

                // The tip is set on the control and on both labels, so hovering over the text
                // shows it as well as hovering over the background.
                ttip.SetToolTip(this, value);
                ttip.SetToolTip(lblName, value);
                ttip.SetToolTip(lblLevel, value);
            }
        }

        private bool _fillWidth = true;

        [Category("Appearance"), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible), DefaultValue(true)]
        public bool FillWidth
        {
            get { return (_fillWidth); }
            set
            {
                if (_fillWidth != value)
                {
                    _fillWidth = value;
                    PerformLayout();
                }
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible), DefaultValue((String) null)]
        public String RegistryRoot { get; set; }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public String Setting
        {
            get { return (_setting); }

            set 
            {
                _setting = value;
                // Assigning the setting name loads its value immediately and leaves the control
                // unchanged (IsChanged false).
                Read();
            }
        }

        private String RegistryPath
        {
            get 
            {
                var v = StringOps.Choose(RegistryRoot, DefaultRegistryRoot);
                return VerboseLevelsBoxRegistry.GetFullRegistryKey(Path.Combine(v, Setting)); 
            }
        }

        private Color _borderColor = Color.LightGray;

        [Category("Appearance")]
        public Color BorderColor { get { return _borderColor; } set { _borderColor = value; } }
        private int _borderRadius = 4;

        [Category("Appearance")]
        public int BorderRadius { get { return _borderRadius; } set { _borderRadius = value; } }

        /// <summary>
        /// Values 0 to 3 show their caption, coloured by ColorOps.PctColor with position value + 1
        /// out of 4. Any other value shows the bare number in red. The caption is then pinned to
        /// the right edge, and any exception is ignored.
        /// </summary>
        private void UpdateTip()
        {
            try
            {
                Int32 int32 = tracker.Value;
                if (int32 >= 0 && int32 < Tips.Length)
                {
                    lblLevel.ForeColor = ColorOps.PctColor(int32 + 1, Tips.Length);
                    lblLevel.Text = Tips[int32];
                }
                else
                {
                    lblLevel.ForeColor = Color.Red;
                    lblLevel.Text = int32.ToString(CultureInfo.InvariantCulture);
                }

                Int32 Right = ClientRectangle.Width - lblLevel.Width;
                lblLevel.Left = Right;
                lblLevel.Visible = true;
            }
            catch
            {
            }
        }

        public void Read()
        {
            // The value starts at Minimum so the error message always has a number to show.
            Int32 value = tracker.Minimum;
            try
            {
                value = CoreSettings.GetValue<Int32>(Setting, RegistryOps.GetInt(RegistryPath, 0));
                // A stored value above the current maximum widens the range, and the value is then
                // clamped to 0 through 100. A stored 7 gives Maximum 7, Value 7 and a red "7". A
                // stored 150 gives Maximum 150 but Value 100.
                if(value > tracker.Maximum) // this is legal
                {
                    tracker.Maximum = value;
                }
                tracker.Value = Math.Min(100, Math.Max(0, value));
            }
            catch (Exception e)
            {
                MainForm.ShowBalloonError("Failed to set [" + Setting + "] value to " + value.ToString() + ":\n" + e.Message);
            }
            finally
            {
                // Assigning tracker.Value raises ValueChanged, which sets IsChanged. Resetting it
                // here keeps a plain load from showing as an unsaved edit.
                IsChanged = false;
                UpdateTip();
            }
        }

        public void Write()
        {
            // Nothing is written in the designer or when no setting name is assigned. The value is
            // stored unclamped, with the DWord value kind.
            if (!DesignMode && !String.IsNullOrEmpty(_setting))
            {
                RegistryOps.SetValue(RegistryPath, tracker.Value, RegistryValueKind.DWord);
                // Clearing the flag returns the header to its normal starting colour.
                IsChanged = false;
            }
        }

        public Int32 GetDefaultValue()
        {
            // Uses the same fallback argument as Read, but asks CoreSettings for the default
            // instead of the current value.
            return CoreSettings.GetDefault<Int32>(Setting, RegistryOps.GetInt(RegistryPath, 0));
        }

        private void tracker_ValueChanged(object sender, EventArgs e)
        {
            // Every value change marks the control as changed, whether it comes from the user or
            // from code.
            IsChanged = true;
            UpdateTip();
        }

        protected override void OnParentChanged(EventArgs e)
        {
            base.OnParentChanged(e);

            PerformLayout();
        }

        /// <summary>
        /// Builds a capsule whose shorter side is a full half-circle. For 10×40 it adds two arcs of
        /// diameter 10, at the top (180° to 360°) and the bottom. A square gives a circle.
        /// CloseFigure joins the arc ends with straight sides, and any exception falls back to an
        /// ellipse.
        /// </summary>
        public static GraphicsPath CreateCorner(RectangleF baseRect)
        {
            GraphicsPath path = new GraphicsPath();
            try
            {
                if (baseRect.Width < baseRect.Height)
                {
                    var diameter = baseRect.Width;
                    var arcRect = new RectangleF(baseRect.Location, new SizeF(diameter, diameter));

                    path.AddArc(arcRect, 180F, 180F);

                    arcRect.Y = baseRect.Bottom - diameter;
                    path.AddArc(arcRect, 0F, 180F);
                }
                else
                if (baseRect.Width > baseRect.Height)
                {
                    var diameter = baseRect.Height;
                    var arcRect = new RectangleF(baseRect.Location, new SizeF(diameter, diameter));

                    path.AddArc(arcRect, 90F, 180F);

                    arcRect.X = baseRect.Right - diameter;
                    path.AddArc(arcRect, 270F, 180F);
                }
                else
                {
                    path.AddEllipse(baseRect);
                }
            }
            catch
            {
                path.AddEllipse(baseRect);
            }
            finally
            {
                path.CloseFigure();
            }
            return (path);
        }

        /// <summary>
        /// A radius of zero or less gives a plain rectangle. A radius of at least half the shorter
        /// side gives a capsule from CreateCorner: for 100×20 with radius 12, 12 ≥ 10. Otherwise
        /// four quarter arcs are added clockwise, and GraphicsPath joins them with straight edges.
        /// </summary>
        public static GraphicsPath CreateRoundRect(RectangleF baseRect, float radius)
        {
            if(radius <= 0.0F)
            {
                var mPath = new GraphicsPath();
                mPath.AddRectangle(baseRect);
                mPath.CloseFigure();
                return (mPath);
            }

            if (radius >= (Math.Min(baseRect.Width, baseRect.Height)) / 2.0F)
                return CreateCorner(baseRect);

            var diameter = radius * 2.0F;
            var arcRect = new RectangleF(baseRect.Location, new SizeF(diameter, diameter));
            var path = new GraphicsPath();

            // top left arc  
            path.AddArc(arcRect, 180, 90);

            // top right arc  
            arcRect.X = baseRect.Right - diameter;
            path.AddArc(arcRect, 270, 90);

            // bottom right arc  
            arcRect.Y = baseRect.Bottom - diameter;
            path.AddArc(arcRect, 0, 90);

            // bottom left arc 
            arcRect.X = baseRect.Left;
            path.AddArc(arcRect, 90, 90);

            path.CloseFigure();
            return path;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            // The path is shrunk by half the radius, using integer division, so the border line
            // stays inside the client area. With radius 4 and size 205×56 the path is 203×54.
            var path = CreateRoundRect(new RectangleF(0, 0, Width - _borderRadius/2, Height - _borderRadius/2), _borderRadius);
            e.Graphics.DrawPath(new Pen(BorderColor), path);
        }

        public bool IsChanged
        {
            get { return (layTop.IsChanged); }
            // The flag is stored only in the header panel, and setting it repaints the header with
            // the matching colour.
            set { layTop.IsChanged = value; }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The track bar's range is 0 to 3, starting at 1, and LargeChange moves it one step.
        /// layMain stacks the header (name and level labels) above the track bar in a single
        /// column.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            lblLevel = new Label();
            lblName = new Label();
            tracker = new TrackBar();
            ttip = new ToolTip(components);
            layMain = new LevelControlRoundTable();
            layTop = new LevelControlGradientTable();
            ((System.ComponentModel.ISupportInitialize)(tracker)).BeginInit();
            layMain.SuspendLayout();
            layTop.SuspendLayout();
            SuspendLayout();
            // 
            // lblLevel
            // 
            lblLevel.Anchor = AnchorStyles.Right;
            lblLevel.AutoSize = true;
            lblLevel.Font = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Bold, GraphicsUnit.Point, (((byte)(204))));
            lblLevel.Location = new Point(179, 5);
            lblLevel.Name = "lblLevel";
            lblLevel.Size = new Size(20, 16);
            lblLevel.TabIndex = 4;
            lblLevel.Text = "...";
            // 
            // lblName
            // 
            lblName.Anchor = AnchorStyles.Left;
            lblName.AutoSize = true;
            lblName.Font = new Font("Microsoft Sans Serif", 12F, FontStyle.Bold, GraphicsUnit.Point, (((byte)(204))));
            lblName.Location = new Point(3, 3);
            lblName.Margin = new Padding(0);
            lblName.Name = "lblName";
            lblName.Size = new Size(75, 20);
            lblName.TabIndex = 3;
            lblName.Text = "<Name>";
            // 
            // tracker
            // 
            tracker.AutoSize = false;
            tracker.Dock = DockStyle.Top;
            tracker.LargeChange = 1;
            tracker.Location = new Point(0, 26);
            tracker.Margin = new Padding(0);
            tracker.Maximum = 3;
            tracker.Name = "tracker";
            tracker.Size = new Size(205, 30);
            tracker.TabIndex = 5;
            tracker.Value = 1;
            tracker.ValueChanged += tracker_ValueChanged;
            // 
            // layMain
            // 
            layMain.AutoSize = true;
            layMain.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            layMain.ColumnCount = 1;
            layMain.ColumnStyles.Add(new ColumnStyle());
            layMain.Controls.Add(layTop, 0, 0);
            layMain.Controls.Add(tracker, 0, 1);
            layMain.Dock = DockStyle.Fill;
            layMain.Location = new Point(1, 1);
            layMain.Margin = new Padding(0);
            layMain.Name = "layMain";
            layMain.RowCount = 2;
            layMain.RowStyles.Add(new RowStyle());
            layMain.RowStyles.Add(new RowStyle());
            layMain.Size = new Size(203, 54);
            layMain.TabIndex = 6;
            // 
            // layTop
            // 
            layTop.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            layTop.BackColor = Color.Transparent;
            layTop.ColumnCount = 2;
            layTop.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            layTop.ColumnStyles.Add(new ColumnStyle());
            layTop.Controls.Add(lblName, 0, 0);
            layTop.Controls.Add(lblLevel, 1, 0);
            layTop.Dock = DockStyle.Fill;
            layTop.Location = new Point(0, 0);
            layTop.Margin = new Padding(0);
            layTop.Name = "layTop";
            layTop.Padding = new Padding(3);
            layTop.RowCount = 1;
            layTop.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            layTop.Size = new Size(205, 26);
            layTop.TabIndex = 7;
            // 
            // VerboseLevelControl
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(layMain);
            Margin = new Padding(0, 3, 0, 3);
            MinimumSize = new Size(75, 56);
            Name = "VerboseLevelControl";
            Padding = new Padding(1);
            Size = new Size(205, 56);
            ((System.ComponentModel.ISupportInitialize)(tracker)).EndInit();
            layMain.ResumeLayout(false);
            layTop.ResumeLayout(false);
            layTop.PerformLayout();
            ResumeLayout(false);
            PerformLayout();

        }

    }

}
