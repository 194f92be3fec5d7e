using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;

namespace Brareza.Diagnostics.UI.Controls
{
	/// <summary>
	/// Summary description for HandleSplitter.
	/// </summary>
	public class HandleSplitter : System.Windows.Forms.Splitter
	{
		// Parent related
		private Control lastParent = null;
		private EventHandler parentSizeChangedHandler = null;

		// Internal members
		private Size lastMetricsSize = Size.Empty;
		private bool graphicsObjectsCreated = false;
		private bool paintHandle = true;
		private int handleLength = 80;
		private Rectangle handleRegion = Rectangle.Empty;
		/// <summary>
		/// A negative value means no ratio is stored, so parent resizes leave SplitPosition alone.
		/// </summary>
		private double splitPercent = -1;

		// Graphics objects
		private Brush backBrush = null;
		private Pen lightPen = null;
		private Pen darkPen = null;

		private HandleSplitterMode mode = HandleSplitterMode.ViewPreserve;

		/// <summary>
		/// Create and initialize a new splitter.
		/// </summary>
		public HandleSplitter()
		{
			SetStyle(
					 ControlStyles.UserPaint |
					 ControlStyles.ResizeRedraw |
					 ControlStyles.AllPaintingInWmPaint, true);
			UpdateStyles();
		}

		/// <summary>
		/// Dispose of graphics resources.
		/// </summary>
		/// <param name="disposing">True if called from Dispose()</param>
		protected override void Dispose(bool disposing)
		{
			if(disposing)
			{
				DestroyGraphicsObjects();
			}

			base.Dispose(disposing);
		}

		/// <summary>
		/// Calculate drawing metrics and paint characteristics.
		/// </summary>
		private void CalculateMetrics()
		{
			// Don't do any work if size is the same
			if(Size == lastMetricsSize)
			{
				return;
			}

			// Store away for next time
			lastMetricsSize = Size;

			switch(Dock)
			{
					// If we're docked top or bottom ...
				case DockStyle.Top:
				case DockStyle.Bottom:
				{
					// Painting handle only makes sense if we're tall enough
					paintHandle = (Height >= 5);

					if(!paintHandle)
					{
						return;
					}

					// Length should be at most 80, but no longer than width-8
					handleLength = Width > 88 ? 80 : Width - 8;
					// Centred handle, 80 pixels at most; for example, Width 60 gives length 52
					// starting at x 4, with one pixel of inset top and bottom.
					handleRegion = new Rectangle(Width / 2 - handleLength / 2, 1, handleLength, Height - 2);
					break;
				}

					// Otherwise ...
				case DockStyle.Left:
				case DockStyle.Right:
				default:
				{
					// Painting handle only makes sense if we're wide enough
					paintHandle = (Width >= 5);

					if(!paintHandle)
					{
						return;
					}

					// Length should be at most 80, but no longer than height-8
					handleLength = Height > 88 ? 80 : Height - 8;
					handleRegion = new Rectangle(1, Height / 2 - handleLength / 2, Width - 2, handleLength);
					break;
				}

			}
		}

		/// <summary>
		/// Paint the handle.
		/// </summary>
		/// <param name="e">A PaintEventArgs object.</param>
		protected override void OnPaint(PaintEventArgs e)
		{
			// Calculate so we know if we should handle painting
			CalculateMetrics();

			// If no custom painting necessary ...
			if(!paintHandle)
			{
				// Do base paint
				base.OnPaint(e);

				// Done
				return;
			}

			// Create anything we need to paint
			CreateGraphicsObjects();

			// Convenience
			Graphics g = e.Graphics;

			// If we're horizontal ... draw a horizontal handle.
			if(handleRegion.Width > handleRegion.Height)
			{
				// Draw the dents that make up the handle.
				for (int dx = 0; dx <= handleRegion.Width - 3; dx += 5)
				{
					// Dents are 3 pixels wide on a 5-pixel pitch, so an 80-pixel handle draws 16
					// dents.
					DrawDent(g, new Rectangle(handleRegion.Left + dx, handleRegion.Top + (handleRegion.Height / 2) - 1, 3, 3));
				}
			}
			else
			{
				// Draw the dents that make up the handle.
				for (int dy = 0; dy <= handleRegion.Height - 3; dy += 5)
				{
					DrawDent(g, new Rectangle(handleRegion.Left + (handleRegion.Width / 2) - 1, handleRegion.Top + dy, 3, 3));
				}
			}
		}

		/// <summary>
		/// Draw a "dent".
		/// </summary>
		/// <param name="g">Graphics object to draw on.</param>
		/// <param name="region">Bounds of the cell.</param>
		private void DrawDent(Graphics g, Rectangle region)
		{
			g.FillRectangle(backBrush, region);
			g.DrawLine(darkPen, region.Left, region.Top, region.Right - 1, region.Top);
			g.DrawLine(darkPen, region.Left, region.Top, region.Left, region.Bottom - 1);
			g.DrawLine(lightPen, region.Right - 1, region.Top, region.Right - 1, region.Bottom - 1);
			g.DrawLine(lightPen, region.Left, region.Bottom - 1, region.Right - 1, region.Bottom - 1);
		}

		/// <summary>
		/// Change events for the parent control.
		/// </summary>
		/// <param name="e">An EventArgs object.</param>
		protected override void OnParentChanged(EventArgs e)
		{
			// Do base
			base.OnParentChanged (e);

			// If we don't have an event handler, create one
			if(parentSizeChangedHandler == null)
			{
				// The handler is created once so the same delegate instance can later be removed
				// from the old parent.
				parentSizeChangedHandler = new EventHandler(ParentSizeChangedHandler);
			}
			// If we have a last parent
			else if(lastParent != null)
			{
				// Detach from it
				lastParent.SizeChanged -= parentSizeChangedHandler;
			}

			// Convenience
			Control myParent = Parent;

			// If we have a parent
			if(myParent != null)
			{
				// Remember
				lastParent = myParent;

				// Attach
				myParent.SizeChanged += parentSizeChangedHandler;
			}

			// Update
			UpdateSplit();
		}

		/// <summary>
		/// Update split percentage on parent size changed.
		/// </summary>
		/// <param name="sender">Who is calling us?</param>
		/// <param name="e">An EventArgs object.</param>
		private void ParentSizeChangedHandler(object sender, EventArgs e)
		{
			// If not in view-preserve mode, don't do any work
			if(splitPercent < 0 || mode != HandleSplitterMode.ViewPreserve)
			{
				// No ratio is stored at minimum position or outside ViewPreserve, so a resize does
				// not move the splitter.
				return;
			}

			// Convenience
			Form parentForm = FindForm();

			// If control has no form yet, skip
			if(parentForm != null)
			{
				// If form is minimized, skip
				if(parentForm.WindowState == FormWindowState.Minimized)
				{
					// Minimizing shrinks the client area; reapplying the ratio then would lose the
					// position restored afterwards.
					return;
				}
			}

			// Convenience
			Control c = (Control)sender;

			// Convenience
			DockStyle dock = Dock;

			// If we're docked top or bottom ...
			if(dock == DockStyle.Top || dock == DockStyle.Bottom)
			{
				// Respect preserve percent setting
				SplitPosition = (int) ((double)splitPercent * (c.Height - Height));

				// Respect minimums
				if(MinSize > SplitPosition) SplitPosition = MinSize;
				// When the parent is smaller than MinExtra permits, the splitter goes to the far
				// end of the available space.
				if(MinExtra > c.Height - Height) SplitPosition = c.Height - Height;
			}
			else
			{
				// Respect preserve percent setting
				SplitPosition = (int) ((double)splitPercent * (c.Width - Width));

				// Respect minimums
				if(MinSize > SplitPosition) SplitPosition = MinSize;
				if(MinExtra > c.Width - Width) SplitPosition = c.Width - Width;
			}
		}

		/// <summary>
		/// Handle moved event.
		/// </summary>
		/// <param name="e">An EventArgs object.</param>
		protected override void OnLocationChanged(EventArgs e)
		{
			// Do base.
			base.OnLocationChanged (e);
		}

		/// <summary>
		/// Handle split event.
		/// </summary>
		/// <param name="sevent">An SplitterEventArgs object.</param>
		protected override void OnSplitterMoved(SplitterEventArgs sevent)
		{
			// Do base
			base.OnSplitterMoved(sevent);

			// Convenience
			Form myForm = FindForm();

			// If control has no form yet, skip
			if(myForm != null)
			{
				// If form is minimized, skip
				if(myForm.WindowState == FormWindowState.Minimized)
				{
					return;
				}
			}

			// Update split percentage
			UpdateSplit();
		}

		/// <summary>
		/// Handle moving event when in view-preserve mode.
		/// </summary>
		/// <param name="sevent">An EventArgs object.</param>
		protected override void OnSplitterMoving(SplitterEventArgs sevent)
		{
			// If in view-preserve mode, base class eligible to paint
			if(mode == HandleSplitterMode.ViewPreserve)
			{
				// Outside ViewPreserve the base moving handler is skipped, so SplitterMoving
				// subscribers are not raised.
				base.OnSplitterMoving (sevent);
			}
		}

		/// <summary>
		/// Maintain view preserve percent.
		/// </summary>
		private void UpdateSplit()
		{
			// Convenience
			Control c = Parent;

			// If eligible to set split percent
			if(c == null || mode != HandleSplitterMode.ViewPreserve || SplitPosition == MinSize)
			{
				// Start fresh
				splitPercent = -1;
				return;
			}

			// Convenience
			DockStyle dock = Dock;

			// If we're docked top or bottom ...
			// ReSharper disable RedundantJumpStatement
			if(dock == DockStyle.Top || dock == DockStyle.Bottom)
			{
				// If nothing to do ...
				if(c.Height <= Height)
				{
					// Avoid divide by zero
					splitPercent = -1;

					// Done
					return;
				}

				// Remember - note: don't use Width for height calc!
				splitPercent = (double)SplitPosition / (c.Height - Height);
			}
			else
			{
				// If nothing to do ...
				if(c.Width <= Width)
				{
					// Avoid divide by zero
					splitPercent = -1;

					// Done
					return;
				}

				// Remember
				splitPercent = (double)SplitPosition / (c.Width - Width);
			}
			// ReSharper restore RedundantJumpStatement
		}

		/// <summary>
		/// Create graphics objects.
		/// </summary>
		private void CreateGraphicsObjects()
		{
			// Don't create more than once
			if(graphicsObjectsCreated)
			{
				return;
			}

			// The flag is set first, so one failed pen or brush allocation is not retried on every
			// paint.
			graphicsObjectsCreated = true;

			backBrush = new SolidBrush(ControlPaint.Dark(BackColor));
			lightPen = new Pen(ControlPaint.LightLight(BackColor));
			darkPen = new Pen(ControlPaint.DarkDark(BackColor));
		}

		/// <summary>
		/// Dispose of graphics objects.
		/// </summary>
		private void DestroyGraphicsObjects()
		{
			// Only if created
			if(!graphicsObjectsCreated)
			{
				return;
			}

			graphicsObjectsCreated = false;

			backBrush.Dispose();
			lightPen.Dispose();
			darkPen.Dispose();
		}

		/// <summary>
		/// Handle back color change.
		/// </summary>
		/// <param name="e">An EventArgs object.</param>
		protected override void OnBackColorChanged(EventArgs e)
		{
			// Do base
			base.OnBackColorChanged (e);

			// Recreate as necessary
			DestroyGraphicsObjects();
		}

		/// <summary>
		/// Get/set the HandleSplitterMode.
		/// </summary>
		[Browsable(true), DefaultValue(typeof(HandleSplitterMode), "ViewPreserve"), Description("Controls behavior of splitter when parent is resized.")]
		public HandleSplitterMode Mode
		{
			get
			{
				// Just return saved internal
				return mode;
			}
			set
			{
				// If no change, skip
				if(mode == value) return;

				// Remember
				mode = value;

				// Notify
				OnModeChanged();
			}
		}

		/// <summary>
		/// Handle mode change.
		/// </summary>
		protected virtual void OnModeChanged()
		{
		}
	}
}
