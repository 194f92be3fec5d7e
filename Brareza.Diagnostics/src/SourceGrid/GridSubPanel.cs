using System.Drawing;
using System.Windows.Forms;

namespace Brareza.Diagnostics.SourceGrid
{
	/// <summary>
	/// The scrolling surface of a grid: it paints the grid's cells and hands mouse, key and
	/// scroll input to the grid.
	/// </summary>
	public class GridSubPanel : UserControl
	{
		private readonly GridVirtual grid;

		public GridSubPanel(GridVirtual grid)
		{
			this.grid = grid;
			this.SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.Selectable, true);
			this.AutoScroll = true;
			this.TabStop = true;
		}

		public GridVirtual Grid
		{
			get { return this.grid; }
		}

		/// <summary>Without a menu of its own the panel shows the grid's.</summary>
		public override ContextMenu ContextMenu
		{
			get { return base.ContextMenu != null ? base.ContextMenu : this.grid.ContextMenu; }
			set { base.ContextMenu = value; }
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			this.grid.PaintPanel(this, e);
		}

		protected override void OnScroll(ScrollEventArgs se)
		{
			base.OnScroll(se);
			this.grid.PanelScrolled(se.ScrollOrientation == ScrollOrientation.VerticalScroll, se.NewValue, se.OldValue);
		}

		protected override void OnMouseWheel(MouseEventArgs e)
		{
			int old = -this.AutoScrollPosition.Y;
			base.OnMouseWheel(e);
			if (-this.AutoScrollPosition.Y != old)
				this.grid.PanelScrolled(true, -this.AutoScrollPosition.Y, old);
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);
			this.Focus();
			this.grid.PanelMouse(e, (Control.ModifierKeys & Keys.Shift) != 0);
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
			if (e.Button == MouseButtons.Left)
				this.grid.PanelMouse(e, true);
		}

		protected override bool IsInputKey(Keys keyData)
		{
			switch (keyData & Keys.KeyCode)
			{
				case Keys.Up:
				case Keys.Down:
				case Keys.PageUp:
				case Keys.PageDown:
					return true;
			}
			return base.IsInputKey(keyData);
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			base.OnKeyDown(e);
			this.grid.OnGridKeyDown(e);
		}

		protected override void OnKeyUp(KeyEventArgs e)
		{
			base.OnKeyUp(e);
			this.grid.OnGridKeyUp(e);
		}
	}
}
