using System.Drawing;
using System.Windows.Forms;
using Brareza.Diagnostics.SourceGrid.Cells;

namespace Brareza.Diagnostics.SourceGrid.VisualModels
{
	/// <summary>
	/// Draws a cell as its value in text over a background, with a grid line at the right and
	/// bottom edges.
	/// </summary>
	public class Common
	{
		private Color foreColor = SystemColors.WindowText;
		private Color backColor = SystemColors.Window;
		private Color borderColor = SystemColors.Control;
		private readonly StringFormat stringFormat;

		public Common()
		{
			this.stringFormat = new StringFormat(StringFormatFlags.NoWrap);
			this.stringFormat.LineAlignment = StringAlignment.Center;
		}

		public Color ForeColor
		{
			get { return this.foreColor; }
			set { this.foreColor = value; }
		}

		public Color BackColor
		{
			get { return this.backColor; }
			set { this.backColor = value; }
		}

		public StringFormat StringFormat
		{
			get { return this.stringFormat; }
		}

		/// <summary>The font of the text; null means the font of the grid.</summary>
		public virtual Font GetCellFont()
		{
			return null;
		}

		public virtual void DrawCell(ICellVirtual cell, Position cellPosition, PaintEventArgs e, Rectangle clientRectangle)
		{
			using (Brush back = new SolidBrush(this.backColor))
			{
				e.Graphics.FillRectangle(back, clientRectangle);
			}
			using (Pen border = new Pen(this.borderColor))
			{
				e.Graphics.DrawLine(border, clientRectangle.Right - 1, clientRectangle.Top, clientRectangle.Right - 1, clientRectangle.Bottom - 1);
				e.Graphics.DrawLine(border, clientRectangle.Left, clientRectangle.Bottom - 1, clientRectangle.Right - 1, clientRectangle.Bottom - 1);
			}

			object value = cell.GetValue(cellPosition);
			if (value == null)
				return;

			Font font = this.GetCellFont();
			if (font == null)
				font = cell.Grid != null ? cell.Grid.Font : Control.DefaultFont;

			RectangleF textRectangle = new RectangleF(clientRectangle.X + 2, clientRectangle.Y, clientRectangle.Width - 4, clientRectangle.Height);
			using (Brush fore = new SolidBrush(this.foreColor))
			{
				e.Graphics.DrawString(value.ToString(), font, fore, textRectangle, this.stringFormat);
			}
		}

		/// <summary>
		/// Lays the second colour over the first by its alpha: an opaque colour replaces the first,
		/// a half transparent one mixes with it half and half.
		/// </summary>
		public static Color Combine(Color under, Color over)
		{
			int alpha = over.A;
			return Color.FromArgb(
				under.A + (255 - under.A) * alpha / 255,
				(over.R * alpha + under.R * (255 - alpha)) / 255,
				(over.G * alpha + under.G * (255 - alpha)) / 255,
				(over.B * alpha + under.B * (255 - alpha)) / 255);
		}
	}
}
