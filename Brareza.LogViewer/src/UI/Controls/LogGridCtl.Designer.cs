using System.ComponentModel;
using System.Windows.Forms;

namespace Brareza.LogViewer.UI.Controls
{
    partial class LogGridCtl
    {
        private IContainer components;

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.lblStats = new System.Windows.Forms.Label();
            this.headerCtl = new Brareza.LogViewer.UI.Controls.ColumnHeadersCtl();
            this.gridView = new Brareza.LogViewer.UI.Controls.LogGridViewPanel();
            this.delayRedrawTimer = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // lblStats
            // 
            this.lblStats.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Left)));
            this.lblStats.AutoSize = true;
            this.lblStats.Location = new System.Drawing.Point(7, 308);
            this.lblStats.Name = "lblStats";
            this.lblStats.Size = new System.Drawing.Size(35, 13);
            this.lblStats.TabIndex = 4;
            this.lblStats.Text = "label1";
            // 
            // headerCtl
            // 
            this.headerCtl.Dock = System.Windows.Forms.DockStyle.Top;
            this.headerCtl.Location = new System.Drawing.Point(0, 0);
            this.headerCtl.MainColumn = 0;
            this.headerCtl.MainColumnPct = 0D;
            this.headerCtl.Margin = new System.Windows.Forms.Padding(0);
            this.headerCtl.Name = "headerCtl";
            this.headerCtl.Size = new System.Drawing.Size(893, 20);
            this.headerCtl.SortColumn = 0;
            this.headerCtl.SortOrder = System.Windows.Forms.SortOrder.Descending;
            this.headerCtl.TabIndex = 5;
            this.headerCtl.TabStop = false;
            this.headerCtl.View = null;
            this.headerCtl.ColumnResized += new System.Action<int>(this.headerCtl_ColumnResized);
            this.headerCtl.SortChanged += new System.Action(this.FireSortChanged);
            this.headerCtl.ColumnResizeAdvice += new System.Action<int>(this.headerCtl_ColumnResizeAdvice);
            // 
            // gridView
            // 
            this.gridView.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom)
                        | AnchorStyles.Left)
                        | AnchorStyles.Right)));
            this.gridView.Location = new System.Drawing.Point(0, 20);
            this.gridView.Margin = new System.Windows.Forms.Padding(0);
            this.gridView.Name = "gridView";
            this.gridView.Size = new System.Drawing.Size(893, 282);
            this.gridView.TabIndex = 0;
            this.gridView.KeyboardNavigation += new System.Action<System.Windows.Forms.Keys, bool, int>(this.gridView_KeyboardNavigation);
            this.gridView.SelectionChanged += new System.Action(this.FireSelectionChanged);
            this.gridView.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.gridView_MouseDoubleClick);
            this.gridView.ScrollChanged += new System.Action(this.gridView_ScrollChanged);
            this.gridView.Zoom += new System.Action<int>(this.gridView_Zoom);
            // 
            // delayRedrawTimer
            // 
            this.delayRedrawTimer.Interval = 500;
            this.delayRedrawTimer.Tick += new System.EventHandler(this.delayRedrawTimer_Tick);
            // 
            // LogGridCtl
            // 
            this.BackColor = System.Drawing.SystemColors.Control;
            this.Controls.Add(this.headerCtl);
            this.Controls.Add(this.gridView);
            this.Controls.Add(this.lblStats);
            this.Size = new System.Drawing.Size(893, 326);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private Label lblStats;
        private LogGridViewPanel gridView;
        private ColumnHeadersCtl headerCtl;
        private Timer delayRedrawTimer;

    } // LogGridCtl
}
