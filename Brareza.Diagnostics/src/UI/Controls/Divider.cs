/*
 * Draws an etched separator line as a Windows Forms control. On each paint it fills the control
 * with its back colour, then draws a dark line with a light line beside it, running along the
 * longer side. The brush and pens are built lazily on first paint and rebuilt whenever the back
 * colour changes.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace Brareza.Diagnostics.UI.Controls
{
	public class Divider : System.Windows.Forms.Control
	{
		private System.ComponentModel.Container components = null;
		private System.Drawing.Brush backBrush;
		private System.Drawing.Pen lightPen;
		private System.Drawing.Pen darkPen;

		public Divider()
		{
			// ResizeRedraw repaints the whole control on every resize, so the line stays centred.
			SetStyle(ControlStyles.ResizeRedraw | ControlStyles.SupportsTransparentBackColor | ControlStyles.AllPaintingInWmPaint, true);
			// Not selectable, so the divider never takes focus or a tab stop.
			SetStyle(ControlStyles.Selectable, false);
			UpdateStyles();

			InitializeComponent();
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
				if (this.backBrush != null)
					this.backBrush.Dispose();

				if (this.lightPen != null)
					this.lightPen.Dispose();

				if (this.darkPen != null)
					this.darkPen.Dispose();
			}
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
		}

		protected override void OnBackColorChanged(EventArgs e)
		{
			base.OnBackColorChanged (e);
			// Passing true disposes the old brush and pens before making new ones, so the fill
			// picks up the new colour.
			this.CreateGraphicObjects(true);
		}

		/// <summary>
		/// With forceRecreate false it only creates objects that are still null; with true it
		/// replaces all three. The pens come from system colours, not from BackColor.
		/// </summary>
		private void CreateGraphicObjects(bool forceRecreate)
		{
			if (this.backBrush != null && forceRecreate)
				this.backBrush.Dispose();

			if (this.backBrush == null || forceRecreate)
				this.backBrush = new SolidBrush(this.BackColor);

			if (this.lightPen != null && forceRecreate)
				this.lightPen.Dispose();

			if (this.lightPen == null || forceRecreate)
				this.lightPen = new Pen(SystemColors.ControlLightLight);

			if (this.darkPen != null && forceRecreate)
				this.darkPen.Dispose();

			if (this.darkPen == null || forceRecreate)
				this.darkPen = new Pen(SystemColors.ControlDark);
		}

		protected override void OnPaint(PaintEventArgs pe)
		{
			// Builds the brush and pens on first paint; after that, this call does nothing until
			// the back colour changes.
			this.CreateGraphicObjects(false);

			Rectangle rect = new Rectangle(0, 0, this.Width, this.Height);

			pe.Graphics.FillRectangle(this.backBrush, rect);

			// A control that is as wide as it is tall, or wider, gets a horizontal line; a taller
			// one gets a vertical line.
			if (rect.Width >= rect.Height)
			{
				// For a height of 10, top is 5, so the dark line is drawn at y 4 and the light
				// line at y 5.
				int top = rect.Height / 2;

				pe.Graphics.DrawLine(this.darkPen, 0, top - 1, this.Width - 1, top - 1);
				pe.Graphics.DrawLine(this.lightPen, 0, top, this.Width - 1, top);
			}
			else
			{
				int left = rect.Width / 2;

				pe.Graphics.DrawLine(this.darkPen, left - 1, 0, left - 1, this.Height - 1);
				pe.Graphics.DrawLine(this.lightPen, left, 0, left, this.Height - 1);
			}
		}

		/// <summary>
		/// OnPaint fills the whole client area itself, so no separate background pass is needed.
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs pevent)
		{
			// ignore it all
		}
	}
}
