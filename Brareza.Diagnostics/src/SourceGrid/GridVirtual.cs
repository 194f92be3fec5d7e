using System;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using Brareza.Diagnostics.SourceGrid.Cells;

namespace Brareza.Diagnostics.SourceGrid
{
	/// <summary>
	/// A grid whose cells are not stored but served by GetCell for each position, so it can show
	/// any number of rows. The first FixedRows rows and FixedColumns columns stay in place while
	/// the rest scrolls.
	/// </summary>
	public class GridVirtual : UserControl
	{
		private readonly RowInfoCollection rows;
		private readonly ColumnInfoCollection columns;
		private readonly Selection selection;
		private readonly GridSubPanel scrollablePanel;
		private int fixedRows;
		private int fixedColumns;

		public GridVirtual()
		{
			this.rows = new RowInfoCollection(this);
			this.columns = new ColumnInfoCollection(this);
			this.selection = new Selection(this);
			this.scrollablePanel = new GridSubPanel(this);
			this.scrollablePanel.Dock = DockStyle.Fill;
			this.Controls.Add(this.scrollablePanel);
			this.rows.RowHeight = this.Font.Height + 4;
		}

		public RowInfoCollection Rows
		{
			get { return this.rows; }
		}

		public ColumnInfoCollection Columns
		{
			get { return this.columns; }
		}

		public Selection Selection
		{
			get { return this.selection; }
		}

		public GridSubPanel ScrollablePanel
		{
			get { return this.scrollablePanel; }
		}

		public int RowsCount
		{
			get { return this.rows.Count; }
			set { this.rows.Count = value; }
		}

		public int ColumnsCount
		{
			get { return this.columns.Count; }
			set { this.columns.Count = value; }
		}

		public int FixedRows
		{
			get { return this.fixedRows; }
			set { this.fixedRows = value; this.RefreshGridLayout(); }
		}

		public int FixedColumns
		{
			get { return this.fixedColumns; }
			set { this.fixedColumns = value; this.RefreshGridLayout(); }
		}

		/// <summary>The scroll offset, negative like ScrollableControl.AutoScrollPosition.</summary>
		public Point CustomScrollPosition
		{
			get { return this.scrollablePanel.AutoScrollPosition; }
		}

		public Range CompleteRange
		{
			get { return this.RowsCount > 0 && this.ColumnsCount > 0 ? new Range(0, 0, this.RowsCount - 1, this.ColumnsCount - 1) : Range.Empty; }
		}

		/// <summary>The cell that serves the position, or null when there is none.</summary>
		public virtual ICellVirtual GetCell(int row, int col)
		{
			return null;
		}

		/// <summary>Where the cell is drawn, in client coordinates.</summary>
		public Rectangle PositionToDisplayRect(Position position)
		{
			Point scroll = this.CustomScrollPosition;
			int x = this.columns.GetLeft(position.Column) + (position.Column >= this.fixedColumns ? scroll.X : 0);
			int y = this.rows.GetTop(position.Row) + (position.Row >= this.fixedRows ? scroll.Y : 0);
			int width = position.Column >= 0 && position.Column < this.ColumnsCount ? this.columns[position.Column].Width : 0;
			return new Rectangle(x, y, width, this.rows.RowHeight);
		}

		/// <summary>The visible part of the range, in client coordinates; empty when none of it shows.</summary>
		public Rectangle RangeToDisplayRect(Range range)
		{
			if (range.IsEmpty())
				return Rectangle.Empty;

			Rectangle rect = Rectangle.Union(this.PositionToDisplayRect(range.Start), this.PositionToDisplayRect(range.End));
			rect.Intersect(this.scrollablePanel.ClientRectangle);
			return rect;
		}

		public void InvalidateRange(Range range)
		{
			Rectangle rect = this.RangeToDisplayRect(range);
			if (!rect.IsEmpty)
				this.scrollablePanel.Invalidate(rect);
		}

		/// <summary>Scrolls so that the row of the position is in view.</summary>
		public void ShowCell(Position position)
		{
			if (position.Row < this.fixedRows)
				return;

			int offset = -this.CustomScrollPosition.Y;
			int top = this.rows.GetTop(position.Row) - this.rows.GetTop(this.fixedRows);
			int visibleHeight = this.scrollablePanel.ClientSize.Height - this.rows.GetTop(this.fixedRows);
			int newOffset = offset;

			if (top < offset)
				newOffset = top;
			else if (top + this.rows.RowHeight > offset + visibleHeight)
				newOffset = top + this.rows.RowHeight - visibleHeight;

			if (newOffset != offset)
			{
				this.scrollablePanel.AutoScrollPosition = new Point(-this.CustomScrollPosition.X, newOffset);
				this.PanelScrolled(true, -this.CustomScrollPosition.Y, offset);
			}
		}

		/// <summary>Recomputes the scroll area after the rows, columns or fixed cells changed.</summary>
		protected virtual void RefreshGridLayout()
		{
			if (this.scrollablePanel == null)
				return;

			this.scrollablePanel.AutoScrollMinSize = new Size(this.columns.TotalWidth, this.rows.GetTop(this.RowsCount));
			this.scrollablePanel.Invalidate();
		}

		internal void RowsChanged()
		{
			this.RefreshGridLayout();
		}

		internal void ColumnsChanged()
		{
			this.RefreshGridLayout();
		}

		protected override void OnFontChanged(EventArgs e)
		{
			base.OnFontChanged(e);
			this.rows.RowHeight = this.Font.Height + 4;
		}

		protected virtual void OnVScrollPositionChanged(ScrollPositionChangedEventArgs e)
		{
		}

		protected virtual void OnHScrollPositionChanged(ScrollPositionChangedEventArgs e)
		{
		}

		internal void PanelScrolled(bool vertical, int newValue, int oldValue)
		{
			// Fixed rows and columns do not move with the content, so the whole panel is redrawn.
			this.scrollablePanel.Invalidate();

			if (vertical)
				this.OnVScrollPositionChanged(new ScrollPositionChangedEventArgs(newValue, oldValue));
			else
				this.OnHScrollPositionChanged(new ScrollPositionChangedEventArgs(newValue, oldValue));
		}

		/// <summary>The cell under a point of the client area, or Position.Empty.</summary>
		public Position PositionAtPoint(Point point)
		{
			Point scroll = this.CustomScrollPosition;
			int row = point.Y < this.rows.GetTop(this.fixedRows) ? this.rows.RowAtPoint(point.Y) : this.rows.RowAtPoint(point.Y - scroll.Y);
			int col = point.X < this.columns.GetLeft(this.fixedColumns) ? this.columns.ColumnAtPoint(point.X) : this.columns.ColumnAtPoint(point.X - scroll.X);
			return row < 0 || col < 0 ? Position.Empty : new Position(row, col);
		}

		internal void PanelMouse(MouseEventArgs e, bool extend)
		{
			Position position = this.PositionAtPoint(e.Location);
			if (position.IsEmpty() || position.Row < this.fixedRows)
				return;

			// A right click inside the selection keeps it for the context menu.
			if (e.Button == MouseButtons.Right && this.selection.Contains(position))
				return;

			if (extend)
				this.selection.ExtendTo(position);
			else
				this.selection.Focus(position);
		}

		/// <summary>Up, Down, PageUp and PageDown move the focused row; with Shift they extend the selection.</summary>
		public virtual void OnGridKeyDown(KeyEventArgs e)
		{
			Position focus = this.selection.FocusPosition;
			Range range = this.selection.GetRange();
			if (focus.IsEmpty() || this.RowsCount <= this.fixedRows)
				return;

			int current = e.Shift ? (range.Start.Row < focus.Row ? range.Start.Row : range.End.Row) : focus.Row;
			int page = Math.Max(1, this.scrollablePanel.ClientSize.Height / this.rows.RowHeight - this.fixedRows - 1);
			int row;

			switch (e.KeyCode)
			{
				case Keys.Up: row = current - 1; break;
				case Keys.Down: row = current + 1; break;
				case Keys.PageUp: row = current - page; break;
				case Keys.PageDown: row = current + page; break;
				default: return;
			}

			row = Math.Max(this.fixedRows, Math.Min(this.RowsCount - 1, row));
			if (e.Shift)
				this.selection.ExtendTo(new Position(row, focus.Column));
			else
				this.selection.Focus(new Position(row, focus.Column));
			e.Handled = true;
		}

		/// <summary>Raises the grid's KeyUp for a key released in the grid.</summary>
		public virtual void OnGridKeyUp(KeyEventArgs e)
		{
			this.OnKeyUp(e);
		}

		internal void PaintPanel(GridSubPanel panel, PaintEventArgs e)
		{
			if (this.RowsCount == 0 || this.ColumnsCount == 0)
				return;

			Point scroll = this.CustomScrollPosition;
			Size client = panel.ClientSize;
			int fixedRowCount = Math.Min(this.fixedRows, this.RowsCount);
			int fixedColumnCount = Math.Min(this.fixedColumns, this.ColumnsCount);

			int firstRow = Math.Max(fixedRowCount, this.rows.RowAtPoint(this.rows.GetTop(fixedRowCount) - scroll.Y));
			int lastRow = this.rows.RowAtPoint(client.Height - scroll.Y);
			if (lastRow < 0)
				lastRow = this.RowsCount - 1;
			int firstColumn = Math.Max(fixedColumnCount, this.columns.ColumnAtPoint(this.columns.GetLeft(fixedColumnCount) - scroll.X));
			int lastColumn = this.columns.ColumnAtPoint(client.Width - scroll.X);
			if (lastColumn < 0)
				lastColumn = this.ColumnsCount - 1;

			// Scrolling cells first, so the fixed ones are drawn over any that slid beneath them.
			this.PaintBlock(panel, e, firstRow, lastRow, firstColumn, lastColumn);
			this.PaintBlock(panel, e, firstRow, lastRow, 0, fixedColumnCount - 1);
			this.PaintBlock(panel, e, 0, fixedRowCount - 1, firstColumn, lastColumn);
			this.PaintBlock(panel, e, 0, fixedRowCount - 1, 0, fixedColumnCount - 1);
		}

		private void PaintBlock(GridSubPanel panel, PaintEventArgs e, int firstRow, int lastRow, int firstColumn, int lastColumn)
		{
			for (int row = firstRow; row <= lastRow; row++)
			{
				for (int col = firstColumn; col <= lastColumn; col++)
				{
					Position position = new Position(row, col);
					Rectangle rect = this.PositionToDisplayRect(position);
					if (!rect.IntersectsWith(e.ClipRectangle))
						continue;

					ICellVirtual cell = this.GetCell(row, col);
					if (cell != null)
						this.PaintCell(panel, e, cell, position, rect);
					else
						e.Graphics.FillRectangle(SystemBrushes.Control, rect);
				}
			}
		}

		protected virtual void PaintCell(GridSubPanel panel, PaintEventArgs e, ICellVirtual cell, Position cellPosition, Rectangle panelDrawRectangle)
		{
			cell.VisualModel.DrawCell(cell, cellPosition, e, panelDrawRectangle);

			if (this.selection.Contains(cellPosition))
			{
				using (Brush highlight = new SolidBrush(Color.FromArgb(96, SystemColors.Highlight)))
				{
					e.Graphics.FillRectangle(highlight, panelDrawRectangle);
				}
			}
		}

		/// <summary>Writes one cell as a td element, its colours in a style attribute when the mode asks for them.</summary>
		protected virtual void ExportHTMLCell(Position position, ICellVirtual cell, IHTMLExport export, XmlTextWriter html)
		{
			html.WriteStartElement("td");
			if (cell != null)
			{
				if ((export.Mode & ExportHTMLMode.InlineStyles) == ExportHTMLMode.InlineStyles)
				{
					StringBuilder style = new StringBuilder();
					if ((export.Mode & ExportHTMLMode.IncludeBackColor) == ExportHTMLMode.IncludeBackColor)
						style.Append("background-color:").Append(ToHtmlColor(cell.VisualModel.BackColor)).Append(';');
					if ((export.Mode & ExportHTMLMode.IncludeForeColor) == ExportHTMLMode.IncludeForeColor)
						style.Append("color:").Append(ToHtmlColor(cell.VisualModel.ForeColor)).Append(';');
					if (style.Length > 0)
						html.WriteAttributeString("style", style.ToString());
				}

				object value = cell.GetValue(position);
				if (value != null && (export.Mode & ExportHTMLMode.AllText) == ExportHTMLMode.AllText)
					html.WriteString(value.ToString());
			}
			html.WriteEndElement();
		}

		private static string ToHtmlColor(Color color)
		{
			return string.Format("#{0:X2}{1:X2}{2:X2}", color.R, color.G, color.B);
		}
	}
}
