/*
 * Rich text box that finds Guid strings in its text, shows a tooltip when the mouse is over one,
 * selects a whole Guid on double-click, and exposes the relevant Guids to menus and copy commands.
 * Mouse moves set the Guid under the cursor through UpdateTooltipImpl, and mouse down copies that
 * Guid into ClickGuid. Every selection change reparses the selected text into the selected Guid
 * list, while the full Guid list is parsed lazily. Setting Text resets all of this state.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Brareza.LogViewer.Utility;
using System.Text.RegularExpressions;
using Brareza.Diagnostics.Utility;

namespace Brareza.LogViewer.UI.Controls
{
    public class MenuedRichTextBox : RichTextBox
    {
        /// <summary>
        /// Refilled from the selected text on every selection change.
        /// </summary>
        private readonly List<Guid> _selectedGuids = new List<Guid>();
        private readonly ToolTip _tooltip = new ToolTip();
        private Point _lastMouseLocation = Point.Empty;
        /// <summary>
        /// Guid under the mouse as set by UpdateTooltipImpl; HoverGuid reads it, and it stays null
        /// when no Guid is under the cursor.
        /// </summary>
        private GuidLocation _cursorLocation;
        private string _selectedText = String.Empty;
        private Boolean _selectedTextEmpty = true;

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Guid HoverGuid
        {
            get
            {
                return (_cursorLocation == null)
                    ? Guid.Empty
                    : _cursorLocation.Guid;
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Guid ClickGuid
        {
            get;
            private set;
        }

        public Boolean InMenu
        {
            get;
            private set;
        }

        private readonly List<Guid> _guids = new List<Guid>();

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IList<Guid> AllGuidList
        {
            get
            {
                // Parsed on first read after a reset; text with no Guid is parsed again on every
                // read.
                if (_guids.Count == 0)
                {
                    String text = Text;
                    GuidOps.AllGuids(_guids, text);
                }
                return _guids;
            }
            set
            {
                _guids.Clear();
                if (value != null) { _guids.AddRange(value); }
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IList<Guid> GuidList
        {
            get
            {
                // With no selected Guids, the hovered Guid is returned as a one-item list;
                // otherwise the live selection list itself is returned.
                return (_selectedGuids.Count == 0 && HoverGuid != Guid.Empty)
                    ? new List<Guid> { HoverGuid }
                    : _selectedGuids;
            }
            set
            {
                _selectedGuids.Clear();
                if (value != null) { _selectedGuids.AddRange(value); }
            }
        }

        public override String Text
        {
            get
            {
                return base.Text;
            }
            set
            {
                // Clears the cached cursor, selection and Guid state before the new text arrives,
                // so no location refers to the old text.
                _lastMouseLocation = Point.Empty;
                _selectedGuids.Clear();
                _cursorLocation = null;
                _selectedTextEmpty = true;
                _guids.Clear();
                base.Text = value;
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public override String SelectedText
        {
            get
            {
                // An empty selection falls back to ItemGuid as a string, so copy commands still
                // get the Guid under the mouse.
                if (!_selectedTextEmpty) { return _selectedText; }
                Guid guid = ItemGuid;
                return (guid != Guid.Empty) ? guid.ToString() : String.Empty;
            }
            set
            {
                base.SelectedText = value;
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Object DataSource
        {
            get { return SelectedObject; }
            set { /*IGNORE*/ }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Object SelectedObject
        {
            get
            {
                // Gives the selected string, or else the boxed HoverGuid, which is Guid.Empty when
                // nothing is hovered.
                return _selectedTextEmpty
                    ? (Object)HoverGuid
                    : _selectedText;
            }
            set
            {
                /*IGNORE*/
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Guid ItemGuid
        {
            get
            {
                // Priority is the Guid captured at mouse down, then the one under the cursor, then
                // the first selected.
                return (ClickGuid != Guid.Empty)
                    ? ClickGuid
                    : (HoverGuid != Guid.Empty)
                    ? HoverGuid
                    : (_selectedGuids.Count > 0)
                    ? _selectedGuids[0]
                    : Guid.Empty;
            }
            set
            {
            }
        }

        public Boolean HaveSelection
        {
            get
            {
                // Reads base.SelectedText so the hovered-Guid fallback of the override does not
                // count as a selection.
                return !String.IsNullOrEmpty(base.SelectedText);
            }
        }

        public Boolean CanCopy
        {
            get
            {
                return HaveSelection;
            }
        }

        public Boolean CanPaste
        {
            get
            {
                return !ReadOnly;
            }
        }

        public int TotalCount
        {
            get
            {
                return SelectedCount;
            }
        }

        public int ViewedCount
        {
            get
            {
                return SelectedCount;
            }
        }

        public int SelectedCount
        {
            get
            {
                return _selectedGuids.Count;
            }
        }

        [Category("HIT.Appearance")]
        public String ContainerName
        {
            get;
            set;
        }

        public Control CurrentControl
        {
            get { return this; }
            set { /*nop*/ }
        }

        public static class NativeMethods
        {
            public const int EM_CHARFROMPOS = 0x00D7;

            public struct POINTL
            {
                public System.Int32 x;
                public System.Int32 y;
            }

            [DllImport("User32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
            public static extern System.IntPtr SendMessage(
                System.Runtime.InteropServices.HandleRef hWnd,
                System.Int32 msg,
                System.Int32 wParam,
                ref POINTL lParam
                );

            public static int LineFromPos(RichTextBox box, Point p)
            {
                POINTL point = new POINTL { x = p.X, y = p.Y };
                // For a rich edit control, EM_CHARFROMPOS with a POINTL pointer returns the
                // character index nearest the point, which the caller uses as an index into Text.
                return (int)SendMessage(new HandleRef(box, box.Handle), EM_CHARFROMPOS, 0, ref point);
            }
        }

        public GuidLocation GuidUnderCursorLocation(Point p)
        {
            int cidx =  NativeMethods.LineFromPos(this, p);
            // An index outside the text means there is nothing to search, so null is returned.
            if (cidx < 0 || cidx >= TextLength) { return null; }
            
            // locate the containing guid by extracting text around
            int offset = Math.Max(cidx - 37, 0);
            // The window spans 37 characters on each side of the index, clipped to the text: index
            // 50 in 200 characters gives offset 13 and length 74, and index 10 gives offset 0 and
            // length 47.
            int len = Math.Min(cidx - offset + 37 , TextLength - offset);
            String text = Text.Substring(offset, len);

            // can the hash be matched?
            foreach (Match match in GuidOps.GuidRegex.Matches(text))
            {
                // Keeps only a match whose span holds the index, start inclusive and end
                // exclusive; the first such match is returned.
                if (offset + match.Index > cidx || offset + match.Index + match.Length <= cidx) { continue; }

                return new GuidLocation
                {
                    Guid = GuidOps.Str2Guid(match.Value),
                    Offset = offset + match.Index,
                    Length = match.Length,
                };
            }
            return null;
        }

        public void HilightGuids( )
        {
            _guids.Clear( );
            foreach (Match match in GuidOps.GuidRegex.Matches(Text))
            {
                if (!match.Success) { continue; }
                // Colours each match by selecting it, which raises OnSelectionChanged every time;
                // Select(0, 0) at the end leaves an empty selection and so an empty selected-Guid
                // list.
                SelectionStart = match.Index;
                SelectionLength = match.Length;
                SelectionColor = Color.Brown;
                _guids.Add(GuidOps.Str2Guid(match.Value));
            }

            Select(0, 0);
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            _tooltip.Hide(this);
            // While a menu is open, the hovered Guid is kept so that menu commands can still use
            // it.
            if (!InMenu) { _cursorLocation = null; }
        }

        public int distanceFromLastPosition(Point p)
        {
            // Point.Empty marks an unset position, so the first move always counts as far; a real
            // position of (0,0) is treated the same way.
            if (_lastMouseLocation == Point.Empty) { return int.MaxValue; }
            int dx = _lastMouseLocation.X - p.X;
            int dy = _lastMouseLocation.Y - p.Y;
            // Euclidean distance truncated to int: a move of (3,4) gives 5.
            return (int)Math.Sqrt(dx * dx + dy * dy);
        }

        protected override void OnMouseDoubleClick(MouseEventArgs e)
        {
            GuidLocation gp = GuidUnderCursorLocation(e.Location);
            if (gp != null && gp.Guid != Guid.Empty)
            {
                // Selects the whole Guid instead of the default word selection, and the base
                // handler is not run.
                Select(gp.Offset, gp.Length);
                return;
            }

            base.OnMouseDoubleClick(e);
        }

        internal void UpdateTooltip(Boolean force)
        {
            // Clearing the location makes HoverGuid empty, so the comparison below differs and the
            // tooltip is shown again.
            if (force) { _cursorLocation = null; }
            Point pos = PointToClient(Cursor.Position);
            UpdateTooltipImpl(pos);
        }

        internal void UpdateTooltipImpl(Point pos)
        {
            GuidLocation gp = GuidUnderCursorLocation(pos);
            int distance = distanceFromLastPosition(pos);

            // HoverGuid still reflects the previous location here; the finally block stores gp on
            // both the return path and the fall-through path.
            try
            {
                if (gp != null)
                {
                    // NOTE:  since initial hints give the best info we can avoid updating it
                    // while the full info tip is displayed
                    if (HoverGuid != gp.Guid || distance > 10)
                    {
                        Cursor = Cursors.Hand;
                        _lastMouseLocation = pos;
                        String tip = GuidLocation.GetGuidDescription(gp.Guid, true);
                        // The tip appears 16 pixels below and right of the cursor for 10 seconds,
                        // and is refreshed only on a new Guid or a move of more than 10 pixels.
                        _tooltip.Show(tip, this, pos.X + 16, pos.Y + 16, 10000);
                    }
                    return;
                }
            }
            finally
            {
                _cursorLocation = gp;
            }

            // Nothing under the cursor: restores the cursor, forgets the location and hides the
            // tip.
            Cursor = DefaultCursor;
            _cursorLocation = null;
            _tooltip.Hide(this);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            // Mouse moves are ignored while a menu is open, so the hovered Guid stays as it was
            // when the menu opened.
            if (InMenu) { return; }
            UpdateTooltipImpl(e.Location);
        }

        protected override void OnSelectionChanged(EventArgs e)
        {
            base.OnSelectionChanged(e);
            // Caches the selection and reparses its Guids so that SelectedText, GuidList and
            // ItemGuid reflect it.
            _selectedText = base.SelectedText;
            _selectedTextEmpty = String.IsNullOrEmpty( _selectedText );
            _selectedGuids.Clear();
            GuidOps.AllGuids(_selectedGuids, _selectedText);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            // Captured before base handling, and kept until the next mouse down, so menus opened
            // by this click see the Guid that was under the cursor.
            ClickGuid = HoverGuid;
            base.OnMouseDown(e);
        }
    }
}
