/*
 * Column model for the grid: each column has a name, a width and a hidden flag, and the list keeps
 * a TotalWidth figure that its own Clear resets.
 */
using System.Collections.Generic;

namespace Brareza.LogViewer.UI.Controls
{
    public class LogGridColumn
    {
        public bool Hidden;
        public string Name;
        public double Width;
    } // LogGridColumn

    public class LogGridColumnList : List<LogGridColumn>
    {
        public double TotalWidth;

        public LogGridColumnList() : base(6) { }

        public new void Clear()
        {
            TotalWidth = 0d;
            base.Clear();
        } // Clear

        public double GetWidth(int i)
        {
            // Any out-of-range index, including -1, gets the default width 40.
            return i < 0 || i >= Count ? 40d : this[i].Width;
        } // GetWidth
    } // LogGridColumnList
} // Brareza.LogViewer.UI.Controls
