/*
 * Draws the visible rows of the log grid and exports log entries as an RTF table, optionally with
 * a quoted comma-separated text copy. Paint works out which page slots fall inside the clip
 * rectangle. For each slot it picks the row's colors through GetColors and draws each visible
 * column's text from GetCell. Export builds an RtfColorTable and writes its header before any row,
 * because rows refer to colors by index. It then writes a header row and a block for each entry.
 * Brushes made for colorized backgrounds are cached in a shared static map and reused on later
 * paints.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Drawing;
using Brareza.LogViewer.Constructs;
using Brareza.LogViewer.Interfaces;
using Brareza.LogViewer.Properties;
using Brareza.LogViewer.Transform;
using Brareza.LogViewer.Utility;

namespace Brareza.LogViewer.UI.Controls
{
    public class LogGridViewPaint
    {
        /// <summary>
        /// Cache of solid brushes keyed by color, filled lazily by GetBrush; nothing here removes
        /// or disposes entries, so it grows by one brush per distinct colorization background.
        /// </summary>
        public static readonly NullableDictionary<Color, Brush>
            _brushes = new NullableDictionary<Color, Brush>(10);

        #region ----------- Paint -----------
        public static Brush GetBrush(Color co)
        {
            // A color not yet cached comes back as null, and a new brush is then made and stored
            // for later calls.
            Brush brush = _brushes[co];
            if (brush == null)
            {
                brush = new SolidBrush(co);
                _brushes[co] = brush;
            }
            return brush;
        }

        /// <summary>
        /// Maps the entry's priority value to its text color. Priorities 8 and 16 share the same
        /// light shade, and any other unlisted value gets BlueViolet.
        /// </summary>
        public static Color GetColor(LogData data)
        {
            switch (data.Priority)
            {
                case 1: return Color.Red;
                case 2: return Color.Blue;
                case 4: return SystemColors.ControlText;
                case 8: return ControlPaint.LightLight(SystemColors.ControlText);
                case 16: return ControlPaint.LightLight(SystemColors.ControlText);
                case 32: return Color.Green;
                default: return Color.BlueViolet;
            }
        }

        /// <summary>
        /// Chooses a row's colors in a fixed precedence: selection first (dark khaki if the row
        /// also matches the search, otherwise silver), then a search match (yellow), then
        /// colorization rules, then white. Selected and matching rows always keep the priority
        /// foreground.
        /// </summary>
        public static void GetColors(LogGridViewData view, int row, LogData data,
            ref bool sel, ref Brush backBrush, ref Color foreColor)
        {
            foreColor = GetColor(data);
            bool search = view.AppliesToSearch(data);

            sel = view.Selected(row);
            if (sel)
            {
                backBrush = search ? Brushes.DarkKhaki : Brushes.Silver;
                return;
            }

            if (search)
            {
                backBrush = Brushes.Yellow;
                return;
            }

            backBrush = Brushes.White;
            if (LogGridViewData.Colorize && view.Colorization.IsColorized)
            {
                // Colorize starts from a white background; only when it reports a match does its
                // background become a cached brush from GetBrush.
                Color bg = Color.White;
                if (view.Colorization.Colorize(data, ref foreColor, ref bg))
                {
                    backBrush = GetBrush(bg);
                }
            }
        }

        /// <summary>
        /// Built once from the current culture when the type loads: the seconds of the long time
        /// pattern gain seven fractional digits, e.g. "h:mm:ss tt" becomes "h:mm:ss.fffffff tt".
        /// </summary>
        public static readonly string DateTimePreciseFormat =
            DateTimeFormatInfo.CurrentInfo.ShortDatePattern + " " +
                DateTimeFormatInfo.CurrentInfo.LongTimePattern.Replace("ss", "ss.fffffff");

        /// <summary>
        /// Text for a grid column by its index; the RTF export reuses indices 0, 2 and 3. Any index
        /// outside 0 to 5 yields an empty string.
        /// </summary>
        public static string GetCell(LogData data, int cell)
        {
            switch (cell)
            {
                case 0:
                    return LogGridViewData.PreciseTime
                        ? data.Date.ToString(DateTimePreciseFormat)
                        : data.Date.ToString(FormatOps.DateFormatProvider);
                case 1:
                    // Only the first 256 characters are shown, and line feeds become spaces so the
                    // cell stays on one line; carriage returns are left as they are.
                    var desc = (data.Description.Length > 256)
                        ? data.Description.Substring(0, 256)
                        : data.Description;
                    return desc.Replace('\n', ' ');
                case 2:
                    return data.Source;
                case 3:
                    return LogGridViewData.ShowProcess ? data.ProcessName : data.Module;
                case 4:
                    // Column 4 shows the process id, or the thread id when ShowPID is off, in
                    // which case it repeats column 5.
                    return (LogGridViewData.ShowPID
                        ? data.ProcessId
                        : data.ThreadId).ToString(FormatOps.NumberFormatProvider);
                case 5:
                    return data.ThreadId.ToString(FormatOps.NumberFormatProvider);
            }
            return string.Empty;
        }

        /// <summary>
        /// Repaints only the rows that intersect clipRectangle. pageStart is the first page slot to
        /// draw, counted from the client top, and row is that slot's absolute index after adding
        /// VScroll.
        /// </summary>
        public static void Paint(LogGridViewData view, Graphics g,
            Font font, Rectangle clientRectangle, Rectangle clipRectangle)
        {
            if (view == null || view.TotalRows == 0)
            {
                g.FillRectangle(Brushes.White, clientRectangle);
                return;
            }

            int height = view.RowHeight;
            int row = view.VScroll;
            // Example: height 16, client top 0, clip top 40, clip bottom 100, VScroll 50 give
            // pageStart 2, row 52, yPosition 32 and length (100 - 32 + 15) / 16 = 5, before the
            // cap below.
            int pageStart = (clipRectangle.Top - clientRectangle.Top) / height;
            row += pageStart;

            int yPosition = pageStart * height;
            int length = (clipRectangle.Bottom - yPosition + (height - 1)) / height;
            // Capping by the rows left after row keeps drawing inside the data; a zero or negative
            // length skips row drawing and leaves only the white fill.
            length = Math.Min(length, view.TotalRows - row);

            // xx is the left edge of the first column after the horizontal scroll shifts
            // everything left.
            int xx = clientRectangle.X - view.HScroll;
            if (length > 0)
            {
                Brush backBrush = Brushes.White;
                Color foreColor = Color.Black;
                bool sel = false;
                bool bookmarked = view.Bookmarks.Count > 0;

                for (int ii = 0; ii < length; ii++, row++)
                {
                    int xi = pageStart + ii;

                    // PageItems is indexed by page slot, not by absolute row. A null slot ends
                    // drawing, and the area from that slot down is filled white afterwards.
                    LogData data = view.PageItems[xi];
                    if (data == null)
                    {
                        break;
                    }

                    view.PaintedItems[xi] = data;
                    GetColors(view, row, data, ref sel, ref backBrush, ref foreColor);

                    // The fill stops one pixel short of the row height; that last pixel is where
                    // the row separator line is drawn.
                    g.FillRectangle(backBrush, xx, yPosition, clientRectangle.Width - xx, height - 1);

                    // Starts as a zero-width rectangle at the left edge; each visible column sets
                    // its width and then moves right by it, so hidden columns take no space.
                    Rectangle column = Rectangle.FromLTRB(xx, yPosition, xx, yPosition + height);
                    for (int i = 0; i < view.Columns.Count; i++)
                    {
                        LogGridColumn def = view.Columns[i];
                        if (def == null || def.Hidden)
                            continue;

                        // The bookmark icon goes over the left edge of the first column, and only
                        // when that column is visible and the entry's hash is bookmarked.
                        if (i == 0 & bookmarked && view.Bookmarks.ContainsKey(data.DataHash))
                        {
                            g.DrawImage(Resources.bookmark, column.X + 1, column.Y + 1);
                        }

                        column.Width = (int)def.Width;
                        // The column's position in Columns selects the cell text, so Columns has
                        // to follow GetCell's index order.
                        var cell = GetCell(data, i);
                        TextRenderer.DrawText(g,
                            cell,
                            font, column, foreColor, TextFormatFlags.EndEllipsis |
                                                     TextFormatFlags.NoPrefix |
                                                     TextFormatFlags.SingleLine |
                                                     TextFormatFlags.VerticalCenter);

                        column.Offset(column.Width, 0);

                        // The separator sits one pixel left of the next column, on the last pixel
                        // of the column just drawn.
                        g.DrawLine(SystemPens.ControlLight, column.X - 1, column.Y, column.X - 1, column.Bottom);
                    }

                    // Only the row at SelectionStart gets a focus rectangle, spanning from the
                    // client's left edge to the right edge of the last visible column.
                    if (sel && row == view.SelectionStart)
                    {
                        ControlPaint.DrawFocusRectangle(g,
                            new Rectangle(clientRectangle.Left, yPosition,
                                column.Left - clientRectangle.Left, height - 1));
                    }

                    g.DrawLine(SystemPens.ControlLight, xx, column.Bottom - 1,
                        clientRectangle.Right - 1, column.Bottom - 1);

                    yPosition += height;
                }

                // While the view is stuck or a sort runs, an hourglass is drawn near the top
                // right, kept clear of the vertical scroll bar.
                if (LogDataStoreTransform.StuckView || view.Transform.InSort)
                {
                    g.DrawIcon(Resources.hourglass32, clientRectangle.Right - (48 + SystemInformation.VerticalScrollBarWidth), clientRectangle.Top + 16);
                }
            }

            // Clears everything below the last drawn row, including the space after a null page
            // slot.
            if (yPosition < clientRectangle.Bottom)
            {
                g.FillRectangle(Brushes.White, clientRectangle.X, yPosition, clientRectangle.Width, clientRectangle.Bottom - yPosition);
            }

            // Counts this paint toward the paint speed measure, stamped with the current UTC
            // ticks.
            LogGridViewData.PaintSpeed.Next(1, DateTime.UtcNow.Ticks);
        }
        #endregion

        #region ----------- Export -----------
        /// <summary>
        /// Builds the RTF color table. Colors get 1-based indices in order of first use, because
        /// entry 0 is the empty default entry written first in colortbl.
        /// </summary>
        public class RtfColorTable
        {
            private readonly List<Color> _map = new List<Color>(16);

            /// <summary>
            /// Registers the priority and grid colors, then the foreground and background of each
            /// colorization rule. RenderHeader writes only the colors registered up to that call,
            /// so registration has to come first.
            /// </summary>
            public RtfColorTable(LogGridViewData view)
            {
                Get(Color.Red);
                Get(Color.BlueViolet);
                Get(Color.Blue);
                Get(Color.White);
                Get(SystemColors.ControlText);
                Get(ControlPaint.LightLight(SystemColors.ControlText));
                Get(SystemColors.ControlLight);
                Get(Color.Green);

                foreach (ColorizeEntry col in view.Colorization)
                {
                    Get(col.Fore);
                    Get(col.Back);
                }
            }

            public void RenderHeader(TextWriter writer)
            {
                // Opens the document and the color table; the lone semicolon is the empty entry 0
                // that shifts every Get result up by one.
                writer.WriteLine(@"{\rtf1\ansi\deff0");
                writer.WriteLine("{\\colortbl\n;");
                for (int i = 0; i < _map.Count; i++)
                {
                    writer.WriteLine(@"\red{0}\green{1}\blue{2};", _map[i].R, _map[i].G, _map[i].B);
                }
                // Closes the color table and opens the paragraph group that LogFooter later closes
                // along with the document.
                writer.WriteLine("}\n{\\pard");
            }

            /// <summary>
            /// A linear search suits the small palette. A found color returns its position plus
            /// one; a new color is appended and gets the new count, e.g. a fourth distinct color
            /// gets 4. Color equality also compares whether a color is named, so a named and an
            /// ARGB-built white get separate entries.
            /// </summary>
            private int Get(Color co)
            {
                for (int i = 0; i < _map.Count; i++)
                {
                    if (_map[i] == co)
                        return i + 1;
                }

                _map.Add(co);

                return _map.Count;
            }

            /// <summary>
            /// The background is registered first and returned through bg; the return value is the
            /// foreground index.
            /// </summary>
            public int Get(Color fore, Color back, out int bg)
            {
                bg = Get(back);
                return Get(fore);
            }

            /// <summary>
            /// Uses the same priority color and colorization as painting, but no selection or
            /// search highlighting. The result of Colorize is not checked, so whatever colors it
            /// leaves in fore and back are used.
            /// </summary>
            public int Get(LogGridViewData view, LogData data, out int bg)
            {
                Color fore = GetColor(data);
                Color back = Color.White;

                if (LogGridViewData.Colorize && view.Colorization.IsColorized)
                {
                    view.Colorization.Colorize(data, ref fore, ref back);
                }

                return Get(fore, back, out bg);
            }
        }

        /// <summary>
        /// RTF fragments for one exported entry: a five-cell row (date, source, module, PID, TID)
        /// followed by a one-cell row holding the message. Each {0} takes the background color
        /// index for cell shading.
        /// </summary>
        private static class RtfConstants
        {
            public const string LogFooter = @"\par}}";

            /// <summary>
            /// Cell right edges at 2000, 12000, 13400, 14000 and 14600 twips size the five cells;
            /// the message row ends at the same 14600 so both rows line up.
            /// </summary>
            public const string DateCellStart =
                @"\trowd\trgaph40\trrh160
\clbrdrt\brdrs\clbrdrr\brdrs\clbrdrb\brdrdot\clbrdrl\brdrs\clcbpat{0}\cellx2000
\clbrdrt\brdrs\clbrdrr\brdrs\clbrdrb\brdrdot\clbrdrl\brdrdot\clcbpat{0}\cellx12000
\clbrdrt\brdrs\clbrdrr\brdrs\clbrdrb\brdrdot\clbrdrl\brdrdot\clcbpat{0}\trautofit1\cellx13400
\clbrdrt\brdrs\clbrdrr\brdrs\clbrdrb\brdrdot\clbrdrl\brdrdot\clcbpat{0}\cellx14000
\clbrdrt\brdrs\clbrdrr\brdrs\clbrdrb\brdrdot\clbrdrl\brdrdot\clcbpat{0}\cellx14600
\pard\intbl\fs16";

            public const string SourceCellStart = @"\cell\pard\intbl\fs16";
            public const string ModuleCellStart = @"\cell\pard\intbl\fs16";
            public const string PidCellStart = @"\cell\pard\intbl\qc\fs16";
            public const string TidCellStart = @"\cell\pard\intbl\qc\fs16";
            /// <summary>
            /// Ends the five-cell row and starts a full-width row for the message, in font size 20
            /// half-points (10 pt) against 16 (8 pt) in the upper cells.
            /// </summary>
            public const string MessageCellStart1 =
                @"\cell\row\trowd\trgaph40
\clbrdrt\brdrs\clbrdrr\brdrs\clbrdrb\brdrs\clbrdrl\brdrs\clcbpat{0}\cellx14600
\pard\intbl\sb0\sa80\li80\ri0\fi0\fs20";
            public const string MessageCellStart2 = "";
            public const string MessageCellEnd = @"\cell\row\pard";
        }

        public static string EscapeRtf(string str)
        {
            // One and a half times the input length leaves room for some escapes before the
            // builder has to grow.
            var sb = new StringBuilder(str.Length*3/2);
            foreach (char c in str)
            {
                int ic = c;
                switch (c)
                {
                    case '\r': break;
                    case '\n': sb.AppendLine(@"\line"); break;
                    case '\t': sb.Append(@"\tab "); break;
                    case '\\':
                    case '{':
                    case '}':
                        sb.Append(@"\'" + ic.ToString("x2"));
                        break;
                    default:
                        if (ic <= 0xff )
                        {
                            if (0x00 <= ic && ic < 0x20)
                            {
                                sb.Append(@"\'" + ic.ToString("x2"));
                            }
                            else if (0x20 <= ic && ic < 0x80)
                            {
                                sb.Append(c);
                            }
                            else
                            {
                                sb.Append(@"\'" + ic.ToString("x2"));
                            }
                        }
                        else if (0xff < ic && ic <= 0x8000)
                        {
                            sb.Append(@"\uc1\u" + ic + "*");
                        }
                        else if (0x8000 < ic && ic <= 0xffff)
                        {
                            sb.Append(@"\uc1\u" + (ic - 0x10000) + "*");
                        }
                        else
                        {
                            sb.Append(@"\uc1\u9633*");
                        }
                        break;
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Writes the RTF into a new builder and, when sbText is given, appends the comma-separated
        /// text to it. Capacity is estimated at 1024 RTF and 512 text characters per entry, plus
        /// one for the header row.
        /// </summary>
        public static StringBuilder RenderRtf(
            LogGridViewData view, IList<LogData> li, StringBuilder sbText)
        {
            var sbRtf = new StringBuilder((li.Count + 1) * 1024);
            if (sbText != null)
            {
                sbText.EnsureCapacity((li.Count + 1) * 512);
            }

            using (var writer = new StringWriter(sbRtf))
            {
                // A null text writer makes the row writers skip the comma-separated output; using
                // accepts a null resource.
                using (var textWriter = sbText != null ? new StringWriter(sbText) : null)
                {
                    RenderRtf(view, li, writer, textWriter); 
                }
            }
            return sbRtf;
        }

        /// <summary>
        /// The color table is written first so the row indices refer to it. Then come the header
        /// row, one block per entry, and the footer that closes the document.
        /// </summary>
        public static void RenderRtf(LogGridViewData view, IList<LogData> li, TextWriter writer, TextWriter sbText)
        {
            RtfColorTable co = new RtfColorTable(view);
            co.RenderHeader(writer);
            RenderHeader(view, co, writer, sbText);

            foreach (LogData data in li)
            {
                RenderRtf(view, co, data, writer, sbText);
            }

            writer.WriteLine(RtfConstants.LogFooter);
            writer.Flush();
        }

        /// <summary>
        /// Writes the column titles in the data-row layout, in control text on the light control
        /// background. Unlike data rows, the header ends after the TID cell with no message row.
        /// </summary>
        private static void RenderHeader(LogGridViewData view, RtfColorTable co,
            TextWriter sbRtf, TextWriter sbText)
        {
            int bg;
            int bC = co.Get(SystemColors.ControlText, SystemColors.ControlLight, out bg);
            string c1 = @"\cf" + bC;

            if (sbRtf != null)
            {
                sbRtf.Write(RtfConstants.DateCellStart, bg);
                sbRtf.WriteLine(c1);
            }

            var textC1 = @"Date";
            if (sbRtf != null)
            {
                sbRtf.WriteLine(EscapeRtf(textC1));
            }
            if (sbRtf != null)
            {
                sbRtf.Write(RtfConstants.SourceCellStart);
                sbRtf.WriteLine(c1);
            }

            var textC2 = @"Source";
            if (sbRtf != null)
            {
                sbRtf.WriteLine(EscapeRtf(textC2));
            }
            if (sbRtf != null)
            {
                sbRtf.Write(RtfConstants.ModuleCellStart);
                sbRtf.WriteLine(c1);
            }

            var textC3 = LogGridViewData.ShowProcess ? "Process" : "Module";
            if (sbRtf != null)
            {
                sbRtf.WriteLine(EscapeRtf(textC3));
            }
            if (sbRtf != null)
            {
                sbRtf.Write(RtfConstants.PidCellStart);
                sbRtf.WriteLine(c1);
            }

            var textC4 = @"PID";
            if (sbRtf != null)
            {
                sbRtf.WriteLine(textC4);
            }

            if (sbRtf != null)
            {
                sbRtf.Write(RtfConstants.TidCellStart);
                sbRtf.WriteLine(c1);
            }
            var textC5 = @"TID";
            if (sbRtf != null)
            {
                sbRtf.WriteLine(textC5);
                sbRtf.WriteLine(RtfConstants.MessageCellEnd);
            }

            if (sbText != null)
            {
                // Placeholder 6 comes first, so the text line reads Priority, Date, Description,
                // Source, Process or Module, PID, TID.
                sbText.WriteLine(@"""{6}"",""{0}"",""{1}"",""{2}"",""{3}"",""{4}"",""{5}""",
                    textC1, "Description", textC2, textC3, textC4, textC5, "Priority");
            }
        }

        /// <summary>
        /// Writes one entry as two RTF table rows and, if sbText is set, one comma-separated line.
        /// Either writer may be null and its output is then skipped; the cell texts are computed in
        /// both cases.
        /// </summary>
        public static void RenderRtf(LogGridViewData view, RtfColorTable co, LogData data, TextWriter sbRtf, TextWriter sbText)
        {
            int bg;
            int bC = co.Get(view, data, out bg);
            string c1 = @"\cf" + bC;

            if (sbRtf != null)
            {
                sbRtf.Write(RtfConstants.DateCellStart, bg);
                sbRtf.WriteLine(c1);
            }

            var textC1 = GetCell(data, 0);
            if (sbRtf != null)
            {
                sbRtf.WriteLine(EscapeRtf(textC1));
            }
            if (sbRtf != null)
            {
                sbRtf.Write(RtfConstants.SourceCellStart);
                sbRtf.WriteLine(c1);
            }

            var textC2 = GetCell(data, 2);
            if (sbRtf != null)
            {
                sbRtf.WriteLine(EscapeRtf(textC2));
            }
            if (sbRtf != null)
            {
                sbRtf.Write(RtfConstants.ModuleCellStart);
                sbRtf.WriteLine(c1);
            }

            var textC3 = GetCell(data, 3);
            if (sbRtf != null)
            {
                sbRtf.WriteLine(EscapeRtf(textC3));
            }
            if (sbRtf != null)
            {
                sbRtf.Write(RtfConstants.PidCellStart);
                sbRtf.WriteLine(c1);
            }

            // PID and TID are both written whatever ShowPID says, unlike grid column 4; plain
            // numbers need no RTF escaping.
            var textC4 = data.ProcessId.ToString(FormatOps.NumberFormatProvider);
            if (sbRtf != null)
            {
                sbRtf.WriteLine(textC4);
            }

            if (sbRtf != null)
            {
                sbRtf.Write(RtfConstants.TidCellStart);
                sbRtf.WriteLine(c1);
            }
            var textC5 = data.ThreadId.ToString(FormatOps.NumberFormatProvider);
            if (sbRtf != null)
            {
                sbRtf.WriteLine(textC5);
                sbRtf.Write(RtfConstants.MessageCellStart1, bg);
                sbRtf.WriteLine(RtfConstants.MessageCellStart2 + c1 ?? "");
            }
            // The full description is exported, without the grid's 256-character cut and newline
            // flattening; EscapeRtf turns its line feeds into \line.
            var textC6 = data.Description;
            if (sbRtf != null)
            {
                sbRtf.WriteLine(EscapeRtf(textC6));
                sbRtf.WriteLine(RtfConstants.MessageCellEnd);
            }

            if (sbText != null)
            {
                // Quotes inside the description are doubled, as a quoted field requires. The
                // priority is cast to PriorityFilter, so its enum name is written when one is
                // defined.
                sbText.WriteLine(@"""{6}"",""{0}"",""{1}"",""{2}"",""{3}"",""{4}"",""{5}""",
                    textC1, textC6.Replace("\"", "\"\""), textC2, textC3, textC4, textC5, (PriorityFilter)data.Priority);
            }
        }
        #endregion
    }
}
