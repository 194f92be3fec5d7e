using System;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Brareza.DotNetLib.UI.WebControls
{
    /// <summary>
    /// Two panes side by side filling the control: the left one SplitterPosition pixels wide, a bar of
    /// SplitterWidth pixels, and the right one taking the rest.
    /// </summary>
    public class SimpleVerticalSplitter : WebControl, INamingContainer
    {
        private readonly Panel _left = new Panel();
        private readonly Panel _bar = new Panel();
        private readonly Panel _right = new Panel();

        public SimpleVerticalSplitter() : base(HtmlTextWriterTag.Div)
        {
            SplitterPosition = 200;
            SplitterWidth = 4;
        }

        public Panel LeftSection
        {
            get { return _left; }
        }

        public Panel RightSection
        {
            get { return _right; }
        }

        public int SplitterPosition
        {
            get { return (int)ViewState["SplitterPosition"]; }
            set { ViewState["SplitterPosition"] = value; }
        }

        public int SplitterWidth
        {
            get { return (int)ViewState["SplitterWidth"]; }
            set { ViewState["SplitterWidth"] = value; }
        }

        protected override void CreateChildControls()
        {
            _left.ID = "left";
            _bar.ID = "bar";
            _right.ID = "right";
            Controls.Add(_left);
            Controls.Add(_bar);
            Controls.Add(_right);
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            EnsureChildControls();
            Style["position"] = "relative";
            if (Width.IsEmpty)
                Width = Unit.Percentage(100);
            if (Height.IsEmpty)
                Height = Unit.Percentage(100);
            Place(_left, 0, SplitterPosition + "px", null);
            Place(_bar, SplitterPosition, SplitterWidth + "px", null);
            Place(_right, SplitterPosition + SplitterWidth, null, "0px");
            _bar.Style["cursor"] = "col-resize";
        }

        private static void Place(Panel panel, int left, string width, string right)
        {
            panel.Style["position"] = "absolute";
            panel.Style["top"] = "0px";
            panel.Style["bottom"] = "0px";
            panel.Style["left"] = left + "px";
            if (width != null)
                panel.Style["width"] = width;
            if (right != null)
                panel.Style["right"] = right;
        }
    }
}
