using System.Drawing;
using System.Windows.Forms;
using Brareza.LogViewer.UI.Controls;

namespace Brareza.LogViewer.UI.Forms
{
    partial class VerboseLevelsBox
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null)) components.Dispose();
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(VerboseLevelsBox));
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnOK = new System.Windows.Forms.Button();
            this.tabCtl = new System.Windows.Forms.TabControl();
            this.tabView = new System.Windows.Forms.TabPage();
            this.flowPanel = new System.Windows.Forms.FlowLayoutPanel();
            this.layCommon = new System.Windows.Forms.TableLayoutPanel();
            this.tabToggles = new System.Windows.Forms.TabPage();
            this.label10 = new System.Windows.Forms.Label();
            this.numDataLoader = new System.Windows.Forms.NumericUpDown();
            this.label9 = new System.Windows.Forms.Label();
            this.chkLogDataSourceSql = new System.Windows.Forms.CheckBox();
            this.chkClientLogging = new System.Windows.Forms.CheckBox();
            this.chkCacheStats = new System.Windows.Forms.CheckBox();
            this.trackTab = new System.Windows.Forms.TrackBar();
            this.splitView = new Brareza.LogViewer.UI.Controls.PaintedSplitContainer();
            this.treeView = new System.Windows.Forms.TreeView();
            this.splitSubView = new Brareza.LogViewer.UI.Controls.PaintedSplitContainer();
            this.tabCtl.SuspendLayout();
            this.tabView.SuspendLayout();
            this.tabToggles.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numDataLoader)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackTab)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.splitView)).BeginInit();
            this.splitView.Panel1.SuspendLayout();
            this.splitView.Panel2.SuspendLayout();
            this.splitView.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitSubView)).BeginInit();
            this.splitSubView.Panel1.SuspendLayout();
            this.splitSubView.Panel2.SuspendLayout();
            this.splitSubView.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(647, 477);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 9;
            this.btnCancel.Text = "Close";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // btnOK
            // 
            this.btnOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOK.Location = new System.Drawing.Point(566, 477);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 23);
            this.btnOK.TabIndex = 8;
            this.btnOK.Text = "Apply";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // tabCtl
            // 
            this.tabCtl.Controls.Add(this.tabView);
            this.tabCtl.Controls.Add(this.tabToggles);
            this.tabCtl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabCtl.Location = new System.Drawing.Point(0, 3);
            this.tabCtl.Name = "tabCtl";
            this.tabCtl.SelectedIndex = 0;
            this.tabCtl.Size = new System.Drawing.Size(577, 431);
            this.tabCtl.TabIndex = 0;
            // 
            // tabView
            // 
            this.tabView.Controls.Add(this.flowPanel);
            this.tabView.Controls.Add(this.layCommon);
            this.tabView.Location = new System.Drawing.Point(4, 22);
            this.tabView.Name = "tabView";
            this.tabView.Size = new System.Drawing.Size(569, 405);
            this.tabView.TabIndex = 0;
            this.tabView.Text = "Settings";
            this.tabView.UseVisualStyleBackColor = true;
            // 
            // flowPanel
            // 
            this.flowPanel.AutoScroll = true;
            this.flowPanel.BackColor = System.Drawing.Color.Transparent;
            this.flowPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.flowPanel.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
            this.flowPanel.Location = new System.Drawing.Point(0, 0);
            this.flowPanel.Margin = new System.Windows.Forms.Padding(0);
            this.flowPanel.Name = "flowPanel";
            this.flowPanel.Size = new System.Drawing.Size(569, 405);
            this.flowPanel.TabIndex = 4;
            this.flowPanel.WrapContents = false;
            this.flowPanel.ClientSizeChanged += new System.EventHandler(this.flowPanel_ClientSizeChanged);
            this.flowPanel.SizeChanged += new System.EventHandler(this.flowPanel_SizeChanged);
            this.flowPanel.Resize += new System.EventHandler(this.flowPanel_Resize);
            // 
            // layCommon
            // 
            this.layCommon.AutoSize = true;
            this.layCommon.ColumnCount = 1;
            this.layCommon.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.layCommon.Dock = System.Windows.Forms.DockStyle.Top;
            this.layCommon.Location = new System.Drawing.Point(0, 0);
            this.layCommon.Name = "layCommon";
            this.layCommon.RowCount = 5;
            this.layCommon.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.layCommon.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.layCommon.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.layCommon.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.layCommon.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.layCommon.Size = new System.Drawing.Size(569, 0);
            this.layCommon.TabIndex = 3;
            // 
            // tabToggles
            // 
            this.tabToggles.Controls.Add(this.label10);
            this.tabToggles.Controls.Add(this.numDataLoader);
            this.tabToggles.Controls.Add(this.label9);
            this.tabToggles.Controls.Add(this.chkLogDataSourceSql);
            this.tabToggles.Controls.Add(this.chkClientLogging);
            this.tabToggles.Controls.Add(this.chkCacheStats);
            this.tabToggles.Location = new System.Drawing.Point(4, 22);
            this.tabToggles.Name = "tabToggles";
            this.tabToggles.Size = new System.Drawing.Size(419, 305);
            this.tabToggles.TabIndex = 2;
            this.tabToggles.Text = "Toggles";
            this.tabToggles.UseVisualStyleBackColor = true;
            // 
            // label10
            // 
            this.label10.AutoSize = true;
            this.label10.Location = new System.Drawing.Point(201, 91);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(35, 13);
            this.label10.TabIndex = 5;
            this.label10.Text = "(rows)";
            // 
            // numDataLoader
            // 
            this.numDataLoader.Location = new System.Drawing.Point(125, 89);
            this.numDataLoader.Maximum = new decimal(new int[] {
            10000,
            0,
            0,
            0});
            this.numDataLoader.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numDataLoader.Name = "numDataLoader";
            this.numDataLoader.Size = new System.Drawing.Size(70, 20);
            this.numDataLoader.TabIndex = 4;
            this.numDataLoader.Value = new decimal(new int[] {
            10,
            0,
            0,
            0});
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Location = new System.Drawing.Point(8, 91);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(111, 13);
            this.label9.TabIndex = 3;
            this.label9.Text = "Data loader thrashold:";
            // 
            // chkLogDataSourceSql
            // 
            this.chkLogDataSourceSql.AutoSize = true;
            this.chkLogDataSourceSql.Location = new System.Drawing.Point(8, 58);
            this.chkLogDataSourceSql.Name = "chkLogDataSourceSql";
            this.chkLogDataSourceSql.Size = new System.Drawing.Size(198, 17);
            this.chkLogDataSourceSql.TabIndex = 2;
            this.chkLogDataSourceSql.Text = "Log data source SQL (reports, filters)";
            this.chkLogDataSourceSql.UseVisualStyleBackColor = true;
            // 
            // chkClientLogging
            // 
            this.chkClientLogging.AutoSize = true;
            this.chkClientLogging.Location = new System.Drawing.Point(8, 12);
            this.chkClientLogging.Name = "chkClientLogging";
            this.chkClientLogging.Size = new System.Drawing.Size(250, 17);
            this.chkClientLogging.TabIndex = 0;
            this.chkClientLogging.Text = "Client Logging - related to client/policy activities";
            this.chkClientLogging.UseVisualStyleBackColor = true;
            // 
            // chkCacheStats
            // 
            this.chkCacheStats.AutoSize = true;
            this.chkCacheStats.Location = new System.Drawing.Point(8, 35);
            this.chkCacheStats.Name = "chkCacheStats";
            this.chkCacheStats.Size = new System.Drawing.Size(207, 17);
            this.chkCacheStats.TabIndex = 1;
            this.chkCacheStats.Text = "Log cache stats (can be very flooding)";
            this.chkCacheStats.UseVisualStyleBackColor = true;
            // 
            // trackTab
            // 
            this.trackTab.AutoSize = false;
            this.trackTab.Dock = System.Windows.Forms.DockStyle.Fill;
            this.trackTab.LargeChange = 1;
            this.trackTab.Location = new System.Drawing.Point(0, 0);
            this.trackTab.Maximum = 3;
            this.trackTab.Name = "trackTab";
            this.trackTab.Size = new System.Drawing.Size(577, 31);
            this.trackTab.TabIndex = 10;
            this.trackTab.TickStyle = System.Windows.Forms.TickStyle.None;
            this.trackTab.ValueChanged += new System.EventHandler(this.trackTab_ValueChanged);
            // 
            // splitView
            // 
            this.splitView.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.splitView.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
            this.splitView.Location = new System.Drawing.Point(0, 0);
            this.splitView.Name = "splitView";
            // 
            // splitView.Panel1
            // 
            this.splitView.Panel1.Controls.Add(this.treeView);
            // 
            // splitView.Panel2
            // 
            this.splitView.Panel2.Controls.Add(this.splitSubView);
            this.splitView.Size = new System.Drawing.Size(730, 469);
            this.splitView.SplitterDistance = 149;
            this.splitView.TabIndex = 11;
            // 
            // treeView
            // 
            this.treeView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.treeView.HideSelection = false;
            this.treeView.Location = new System.Drawing.Point(0, 0);
            this.treeView.Name = "treeView";
            this.treeView.ShowNodeToolTips = true;
            this.treeView.Size = new System.Drawing.Size(149, 469);
            this.treeView.TabIndex = 0;
            this.treeView.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.treeView_AfterSelect);
            // 
            // splitSubView
            // 
            this.splitSubView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitSubView.FixedPanel = System.Windows.Forms.FixedPanel.Panel2;
            this.splitSubView.IsSplitterFixed = true;
            this.splitSubView.Location = new System.Drawing.Point(0, 0);
            this.splitSubView.Name = "splitSubView";
            this.splitSubView.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitSubView.Panel1
            // 
            this.splitSubView.Panel1.Controls.Add(this.tabCtl);
            this.splitSubView.Panel1.Padding = new System.Windows.Forms.Padding(0, 3, 0, 0);
            // 
            // splitSubView.Panel2
            // 
            this.splitSubView.Panel2.Controls.Add(this.trackTab);
            this.splitSubView.Size = new System.Drawing.Size(577, 469);
            this.splitSubView.SplitterDistance = 434;
            this.splitSubView.TabIndex = 1;
            // 
            // VerboseLevelsBox
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(734, 512);
            this.CloseOnEscape = true;
            this.Controls.Add(this.splitView);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.LastNormalPosition = new System.Drawing.Rectangle(15, 15, 750, 550);
            this.Location = new System.Drawing.Point(0, 0);
            this.MinimumSize = new System.Drawing.Size(600, 450);
            this.Name = "VerboseLevelsBox";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Extended Verbosities";
            this.tabCtl.ResumeLayout(false);
            this.tabView.ResumeLayout(false);
            this.tabView.PerformLayout();
            this.tabToggles.ResumeLayout(false);
            this.tabToggles.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numDataLoader)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackTab)).EndInit();
            this.splitView.Panel1.ResumeLayout(false);
            this.splitView.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitView)).EndInit();
            this.splitView.ResumeLayout(false);
            this.splitSubView.Panel1.ResumeLayout(false);
            this.splitSubView.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitSubView)).EndInit();
            this.splitSubView.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        internal static readonly string RegistryRoot = @"SOFTWARE\Brareza\eXpress\Notification Server\";

        #endregion

        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.TabControl tabCtl;
        private System.Windows.Forms.TabPage tabView;
        private System.Windows.Forms.TabPage tabToggles;
        private System.Windows.Forms.CheckBox chkLogDataSourceSql;
        private System.Windows.Forms.CheckBox chkCacheStats;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.NumericUpDown numDataLoader;
        private System.Windows.Forms.Label label9;
        private CheckBox chkClientLogging;
        private TableLayoutPanel layCommon;
        private TrackBar trackTab;
        private PaintedSplitContainer splitView;
        private PaintedSplitContainer splitSubView;
        private TreeView treeView;
        private FlowLayoutPanel flowPanel;
    }
}
