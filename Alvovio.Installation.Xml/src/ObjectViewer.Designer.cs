namespace Alvovio.Installation.Xml
{
	partial class ObjectViewer
	{
		/// <summary>
		/// Designer variable used to keep track of non-visual components.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.TreeView treeView1;
		private System.Windows.Forms.Button buttonRefresh;
		private System.Windows.Forms.Button buttonSearch;
		private System.Windows.Forms.TextBox textBoxSearchText;
		private System.Windows.Forms.Button buttonNext;
		private System.Windows.Forms.Button buttonPrev;
		private System.Windows.Forms.Label labelCurrentSearch;
		private System.Windows.Forms.Button buttonStart;
		private System.Windows.Forms.Button buttonEnd;
		private System.Windows.Forms.CheckBox checkBoxRecursiveSearch;
		private System.Windows.Forms.ContextMenuStrip contextMenuNodeClick;
		private System.Windows.Forms.ToolStripMenuItem toolStripCopyText;
		private System.Windows.Forms.ToolStripMenuItem toolStripLoadChildNodes;
		private System.Windows.Forms.ToolStripMenuItem toolStripLoadAllChildNodes;
		
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}
		
		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.treeView1 = new System.Windows.Forms.TreeView();
			this.buttonRefresh = new System.Windows.Forms.Button();
			this.buttonSearch = new System.Windows.Forms.Button();
			this.textBoxSearchText = new System.Windows.Forms.TextBox();
			this.buttonNext = new System.Windows.Forms.Button();
			this.buttonPrev = new System.Windows.Forms.Button();
			this.labelCurrentSearch = new System.Windows.Forms.Label();
			this.buttonStart = new System.Windows.Forms.Button();
			this.buttonEnd = new System.Windows.Forms.Button();
			this.checkBoxRecursiveSearch = new System.Windows.Forms.CheckBox();
			this.contextMenuNodeClick = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.toolStripCopyText = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripLoadChildNodes = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripLoadAllChildNodes = new System.Windows.Forms.ToolStripMenuItem();
			this.contextMenuNodeClick.SuspendLayout();
			this.SuspendLayout();
			// 
			// treeView1
			// 
			this.treeView1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
						| System.Windows.Forms.AnchorStyles.Left) 
						| System.Windows.Forms.AnchorStyles.Right)));
			this.treeView1.Location = new System.Drawing.Point(-3, 75);
			this.treeView1.Name = "treeView1";
			this.treeView1.Size = new System.Drawing.Size(796, 529);
			this.treeView1.TabIndex = 0;
			this.treeView1.NodeMouseDoubleClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.treeView1_NodeMouseDoubleClick);
			this.treeView1.NodeMouseClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.treeView1_NodeMouseClick);
			// 
			// buttonRefresh
			// 
			this.buttonRefresh.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonRefresh.Location = new System.Drawing.Point(705, 14);
			this.buttonRefresh.Name = "buttonRefresh";
			this.buttonRefresh.Size = new System.Drawing.Size(75, 23);
			this.buttonRefresh.TabIndex = 1;
			this.buttonRefresh.Text = "Refresh";
			this.buttonRefresh.UseVisualStyleBackColor = true;
			this.buttonRefresh.Click += new System.EventHandler(this.buttonRefresh_Click);
			// 
			// buttonSearch
			// 
			this.buttonSearch.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonSearch.Location = new System.Drawing.Point(624, 14);
			this.buttonSearch.Name = "buttonSearch";
			this.buttonSearch.Size = new System.Drawing.Size(75, 23);
			this.buttonSearch.TabIndex = 2;
			this.buttonSearch.Text = "Search";
			this.buttonSearch.UseVisualStyleBackColor = true;
			this.buttonSearch.Click += new System.EventHandler(this.buttonSearch_Click);
			// 
			// textBoxSearchText
			// 
			this.textBoxSearchText.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
						| System.Windows.Forms.AnchorStyles.Right)));
			this.textBoxSearchText.Location = new System.Drawing.Point(12, 15);
			this.textBoxSearchText.Name = "textBoxSearchText";
			this.textBoxSearchText.Size = new System.Drawing.Size(606, 20);
			this.textBoxSearchText.TabIndex = 3;
			// 
			// buttonNext
			// 
			this.buttonNext.Enabled = false;
			this.buttonNext.Location = new System.Drawing.Point(137, 46);
			this.buttonNext.Name = "buttonNext";
			this.buttonNext.Size = new System.Drawing.Size(75, 23);
			this.buttonNext.TabIndex = 4;
			this.buttonNext.Text = "Next >";
			this.buttonNext.UseVisualStyleBackColor = true;
			this.buttonNext.Click += new System.EventHandler(this.buttonNext_Click);
			// 
			// buttonPrev
			// 
			this.buttonPrev.Enabled = false;
			this.buttonPrev.Location = new System.Drawing.Point(56, 46);
			this.buttonPrev.Name = "buttonPrev";
			this.buttonPrev.Size = new System.Drawing.Size(75, 23);
			this.buttonPrev.TabIndex = 5;
			this.buttonPrev.Text = "< Prev";
			this.buttonPrev.UseVisualStyleBackColor = true;
			this.buttonPrev.Click += new System.EventHandler(this.buttonPrev_Click);
			// 
			// labelCurrentSearch
			// 
			this.labelCurrentSearch.AutoSize = true;
			this.labelCurrentSearch.Location = new System.Drawing.Point(271, 51);
			this.labelCurrentSearch.Name = "labelCurrentSearch";
			this.labelCurrentSearch.Size = new System.Drawing.Size(0, 13);
			this.labelCurrentSearch.TabIndex = 6;
			// 
			// buttonStart
			// 
			this.buttonStart.Enabled = false;
			this.buttonStart.Location = new System.Drawing.Point(12, 46);
			this.buttonStart.Name = "buttonStart";
			this.buttonStart.Size = new System.Drawing.Size(38, 23);
			this.buttonStart.TabIndex = 7;
			this.buttonStart.Text = "<<";
			this.buttonStart.UseVisualStyleBackColor = true;
			this.buttonStart.Click += new System.EventHandler(this.buttonStart_Click);
			// 
			// buttonEnd
			// 
			this.buttonEnd.Enabled = false;
			this.buttonEnd.Location = new System.Drawing.Point(218, 46);
			this.buttonEnd.Name = "buttonEnd";
			this.buttonEnd.Size = new System.Drawing.Size(38, 23);
			this.buttonEnd.TabIndex = 8;
			this.buttonEnd.Text = ">>";
			this.buttonEnd.UseVisualStyleBackColor = true;
			this.buttonEnd.Click += new System.EventHandler(this.buttonEnd_Click);
			// 
			// checkBoxRecursiveSearch
			// 
			this.checkBoxRecursiveSearch.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.checkBoxRecursiveSearch.AutoSize = true;
			this.checkBoxRecursiveSearch.Checked = true;
			this.checkBoxRecursiveSearch.CheckState = System.Windows.Forms.CheckState.Checked;
			this.checkBoxRecursiveSearch.Location = new System.Drawing.Point(623, 46);
			this.checkBoxRecursiveSearch.Name = "checkBoxRecursiveSearch";
			this.checkBoxRecursiveSearch.Size = new System.Drawing.Size(148, 17);
			this.checkBoxRecursiveSearch.TabIndex = 9;
			this.checkBoxRecursiveSearch.Text = "Recursively search nodes";
			this.checkBoxRecursiveSearch.UseVisualStyleBackColor = true;
			// 
			// contextMenuNodeClick
			// 
			this.contextMenuNodeClick.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
									this.toolStripCopyText,
									this.toolStripLoadChildNodes,
									this.toolStripLoadAllChildNodes});
			this.contextMenuNodeClick.Name = "contextMenuNodeClick";
			this.contextMenuNodeClick.Size = new System.Drawing.Size(282, 92);
			// 
			// toolStripCopyText
			// 
			this.toolStripCopyText.Name = "toolStripCopyText";
			this.toolStripCopyText.Size = new System.Drawing.Size(275, 22);
			this.toolStripCopyText.Text = "Copy text  (Ctrl+C)";
			this.toolStripCopyText.Click += new System.EventHandler(this.toolStripCopyText_Click);
			// 
			// toolStripLoadChildNodes
			// 
			this.toolStripLoadChildNodes.Name = "toolStripLoadChildNodes";
			this.toolStripLoadChildNodes.Size = new System.Drawing.Size(281, 22);
			this.toolStripLoadChildNodes.Text = "Load immediate child objects  (Double Click)";
			this.toolStripLoadChildNodes.Click += new System.EventHandler(this.toolStripLoadChildNodes_Click);
			// 
			// toolStripLoadAllChildNodes
			// 
			this.toolStripLoadAllChildNodes.Name = "toolStripLoadAllChildNodes";
			this.toolStripLoadAllChildNodes.Size = new System.Drawing.Size(281, 22);
			this.toolStripLoadAllChildNodes.Text = "Load all child objects   (Ctrl+A)";
			this.toolStripLoadAllChildNodes.Click += new System.EventHandler(this.toolStripLoadAllChildNodes_Click);
			// 
			// ObjectViewer
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(792, 602);
			this.Controls.Add(this.checkBoxRecursiveSearch);
			this.Controls.Add(this.buttonEnd);
			this.Controls.Add(this.buttonStart);
			this.Controls.Add(this.labelCurrentSearch);
			this.Controls.Add(this.buttonPrev);
			this.Controls.Add(this.buttonNext);
			this.Controls.Add(this.textBoxSearchText);
			this.Controls.Add(this.buttonSearch);
			this.Controls.Add(this.buttonRefresh);
			this.Controls.Add(this.treeView1);
			this.MinimumSize = new System.Drawing.Size(800, 600);
			this.Name = "ObjectViewer";
			this.Text = "Object State Viewer";
			this.Shown += new System.EventHandler(this.PlViewer_Shown);
			this.contextMenuNodeClick.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		
	}
}
