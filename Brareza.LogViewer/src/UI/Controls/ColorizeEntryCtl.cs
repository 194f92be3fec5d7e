/*
 * Provides the editor row for a single colourisation rule. It has an Active box, a column
 * drop-down, a match text box, foreground and background toggles, and two colour buttons. The
 * rule's colours are stored in the text box's own ForeColor and BackColor, so the text box also
 * previews how matching rows will look. SaveSettings copies the current control values into a new
 * ColorizeEntry, and LoadSettings pushes one back and then resyncs the enabled state of the colour
 * buttons. The toggle boxes' CheckedChanged events call UpdateColors. Focus changes and parent
 * changes refresh a large label with the row's 1-based position, which is red while the row has
 * focus.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

using Ass = System.Reflection.Assembly;
using CDsp = System.ComponentModel.DesignerSerializationVisibility;
using Did = System.Runtime.InteropServices.DispIdAttribute;
using Drw = System.Drawing;
using Exp = System.Runtime.InteropServices.ComVisibleAttribute;
using Gr = System.Runtime.InteropServices.GuidAttribute;
using IO = System.IO;
using IRef = System.Runtime.InteropServices.InterfaceTypeAttribute;
using ITyp = System.Runtime.InteropServices.ComInterfaceType;
using Nfy = System.ComponentModel.INotifyPropertyChanged;
using Prp = System.ComponentModel.PropertyChangedEventArgs;
using Prs = System.ComponentModel.PropertyChangedEventHandler;
using Rnd = System.Random;
using Cat = System.ComponentModel.CategoryAttribute;
using Brareza.Diagnostics.Utility;


namespace Brareza.LogViewer.UI.Controls
{
    /// <summary>
    /// One editable colourisation rule. It is converted to and from a ColorizeEntry by SaveSettings
    /// and LoadSettings.
    /// </summary>
    public class ColorizeEntryCtl : UserControl
    {
        private IContainer components;

        public ColorizeEntryCtl()
        {
            this.InitializeComponent();
            // Must follow InitializeComponent, which fills cbxData; setting SelectedIndex on an
            // empty combo throws. Index 1 is "Description", because 0 is "*".
            this.Column = 1;
            // Each new row starts with a random background, so new rules are easy to tell apart.
            this.TextBack = ColorOps.RandomHighSaturationColor();
        }

        #region text properties
        /// <summary>
        /// Reads and writes edText.ForeColor directly, so the control keeps no separate copy of the
        /// foreground colour.
        /// </summary>
        [Cat("Appearance")]
        public Drw.Color TextFore
        {
            get { return edText.ForeColor; }
            set { edText.ForeColor = value; }
        }

        /// <summary>
        /// The constructor and a Ctrl-click on the B button both land here with a random colour.
        /// </summary>
        [Cat("Appearance")]
        public Drw.Color TextBack
        {
            get { return edText.BackColor; }
            set { edText.BackColor = value; }
        }

        /// <summary>
        /// Maps to the Active box, which InitializeComponent leaves unchecked.
        /// </summary>
        [Cat("Data"), DefaultValue(false)]
        public bool Checked
        {
            get { return chkActive.Checked; }
            set { chkActive.Checked = value; }

        }

        /// <summary>
        /// Indexes cbxData's items in designer order: 0 "*", 1 Description, 2 Source, 3 Module, 4
        /// Process, 5 Host.
        /// </summary>
        [Cat("Data"), DefaultValue(false)]
        public int Column
        {
            // SelectedIndex is -1 when nothing is selected, so Column can read -1.
            get { return  cbxData.SelectedIndex; }
            set { cbxData.SelectedIndex = value; }
        }


        /// <summary>
        /// Overrides the control's own Text, so setting Text on a row changes the match text in
        /// edText, not a caption.
        /// </summary>
        [Cat("Appearance")]
        public override string Text
        {
            get { return edText.Text; }
            set { edText.Text = value; }
        }
        #endregion

        //// HANDLERS
        public void UpdateColors()
        {
            // Only the buttons are disabled; the stored colours are kept and still saved.
            btnFG.Enabled = chkDoFore.Checked;
            btnBG.Enabled = chkDoBack.Checked;
        }


        /// <summary>
        /// The dialog starts on the current foreground. Cancelling or closing it leaves TextFore
        /// unchanged, and the using block disposes the dialog on either path.
        /// </summary>
        private void btnFG_Click(object sender, EventArgs e)
        {
            using (ColorDialog clr = new ColorDialog())
            {
                clr.Color = TextFore;
                if (clr.ShowDialog(this) != DialogResult.OK)
                    return;
                TextFore = clr.Color;
            }
        }

        /// <summary>
        /// Uses the same dialog flow as btnFG_Click, but a Ctrl-click returns before any dialog is
        /// created.
        /// </summary>
        private void btnBG_Click(object sender, EventArgs e)
        {
            // A Ctrl-click picks a new random background without opening the dialog.
            if (Forms.DialogBase.IsControlDown)
            {
                TextBack = ColorOps.RandomHighSaturationColor();
                return;
            }
            using (ColorDialog clr = new ColorDialog())
            {
                clr.Color = TextBack;
                if (clr.ShowDialog(this) != DialogResult.OK)
                    return;
                TextBack = clr.Color;
            }
        }

        /// <summary>
        /// DoFore and DoBack are read straight from the check boxes because the control exposes no
        /// properties for them.
        /// </summary>
        public ColorizeEntry SaveSettings()
        {
            // Returns a new instance on every call; the control keeps no reference to it.
            ColorizeEntry ce = new ColorizeEntry
            {
                Checked = Checked,
                Column = Column,
                Text = Text,
                DoFore = chkDoFore.Checked,
                Fore = TextFore,
                DoBack = chkDoBack.Checked,
                Back = TextBack
            };
            return ce;
        }

        /// <summary>
        /// co must not be null, because the first access to co.Text would throw.
        /// </summary>
        public void LoadSettings(ColorizeEntry co)
        {
            Text = co.Text;
            Checked = co.Checked;
            // Throws ArgumentOutOfRangeException unless co.Column is -1 or a valid index into the
            // six cbxData items (0 to 5).
            Column = co.Column;
            // Assigning a value that differs from the current one raises CheckedChanged, so
            // UpdateColors may already run here before the explicit call below.
            chkDoFore.Checked = co.DoFore;
            TextFore = co.Fore;
            chkDoBack.Checked = co.DoBack;
            TextBack = co.Back;
            // CheckedChanged fires only when the value actually changes, so the button states are
            // synced here explicitly.
            UpdateColors();
        }

        private void chkDoFore_CheckedChanged(object sender, EventArgs e)
        {
            UpdateColors();
        }

        private void chkDoBack_CheckedChanged(object sender, EventArgs e)
        {
            UpdateColors();
        }

        /// <summary>
        /// OnEnter and OnLeave run when focus moves into or out of any child of this row, not only
        /// the row itself.
        /// </summary>
        protected override void OnEnter(EventArgs e)
        {
            // IsActive is set before UpdateIndex, so the label colour reflects focus.
            IsActive = true;
            UpdateIndex();
            base.OnEnter(e);
        }

        /// <summary>
        /// Mirrors OnEnter: clearing IsActive returns the label to navy.
        /// </summary>
        protected override void OnLeave(EventArgs e)
        {
            IsActive = false;
            UpdateIndex();
            base.OnLeave(e);
        }

        //// control support

        [Browsable(false), DesignerSerializationVisibility(CDsp.Hidden)]
        protected bool IsActive { get; private set; }

        public void UpdateIndex()
        {
            // Shows the 1-based position among the parent's controls, or 0 with no parent. Only
            // this row's label is refreshed; siblings keep their numbers until they update
            // themselves.
            lblIndex.Text = ((Parent != null) ? Parent.Controls.IndexOf(this) + 1 : 0).ToString();
            // Navy is also the label's colour from InitializeComponent, so an unfocused row looks
            // the same before and after its first UpdateIndex.
            lblIndex.ForeColor = (IsActive ? Drw.Color.Red : Drw.Color.Navy);
        }

        /// <summary>
        /// The base handler runs first, so Parent already refers to the new container when the
        /// index is computed.
        /// </summary>
        protected override void OnParentChanged(EventArgs e)
        {
            base.OnParentChanged(e);
            // The position can change when the row is moved to another parent, so the index is
            // recomputed.
            UpdateIndex();
        }

        #region Control Initialization

        private CheckBox chkActive;
        private ComboBox cbxData;
        private TextBox edText;
        private Button btnFG;
        private GroupBox groupBox;
        private Button btnBG;
        private CheckBox chkDoBack;
        private CheckBox chkDoFore;
        private TableLayoutPanel lay;
        /// <summary>
        /// The label sits in the left column of lay, which auto-sizes. The group box fills the
        /// remaining percent-sized column.
        /// </summary>
        private Label lblIndex;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // Only components is disposed here. The child controls are disposed through the base
            // Dispose along with the Controls collection.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.chkActive = new System.Windows.Forms.CheckBox();
            this.cbxData = new System.Windows.Forms.ComboBox();
            this.edText = new System.Windows.Forms.TextBox();
            this.btnFG = new System.Windows.Forms.Button();
            this.groupBox = new System.Windows.Forms.GroupBox();
            this.chkDoBack = new System.Windows.Forms.CheckBox();
            this.chkDoFore = new System.Windows.Forms.CheckBox();
            this.btnBG = new System.Windows.Forms.Button();
            this.lay = new System.Windows.Forms.TableLayoutPanel();
            this.lblIndex = new System.Windows.Forms.Label();
            this.groupBox.SuspendLayout();
            this.lay.SuspendLayout();
            this.SuspendLayout();
            // 
            // chkActive
            // 
            this.chkActive.AutoSize = true;
            this.chkActive.Location = new System.Drawing.Point(6, 0);
            this.chkActive.Name = "chkActive";
            this.chkActive.Size = new System.Drawing.Size(56, 17);
            this.chkActive.TabIndex = 0;
            this.chkActive.Text = "Active";
            this.chkActive.UseVisualStyleBackColor = true;
            // 
            // cbxData
            // 
            this.cbxData.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbxData.FormattingEnabled = true;
            this.cbxData.Items.AddRange(new object[] {
            "*",
            "Description",
            "Source",
            "Module",
            "Process",
            "Host"});
            this.cbxData.Location = new System.Drawing.Point(6, 23);
            this.cbxData.Name = "cbxData";
            this.cbxData.Size = new System.Drawing.Size(116, 21);
            this.cbxData.TabIndex = 1;
            // 
            // edText
            // 
            this.edText.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.edText.Location = new System.Drawing.Point(128, 23);
            this.edText.Name = "edText";
            this.edText.Size = new System.Drawing.Size(309, 20);
            this.edText.TabIndex = 2;
            // 
            // btnFG
            // 
            this.btnFG.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnFG.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnFG.Location = new System.Drawing.Point(443, 21);
            this.btnFG.Name = "btnFG";
            this.btnFG.Size = new System.Drawing.Size(24, 23);
            this.btnFG.TabIndex = 3;
            this.btnFG.Text = "F";
            this.btnFG.UseVisualStyleBackColor = true;
            this.btnFG.Click += new System.EventHandler(this.btnFG_Click);
            // 
            // groupBox
            // 
            this.groupBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBox.Controls.Add(this.chkDoBack);
            this.groupBox.Controls.Add(this.chkDoFore);
            this.groupBox.Controls.Add(this.chkActive);
            this.groupBox.Controls.Add(this.btnBG);
            this.groupBox.Controls.Add(this.btnFG);
            this.groupBox.Controls.Add(this.cbxData);
            this.groupBox.Controls.Add(this.edText);
            this.groupBox.Location = new System.Drawing.Point(29, 2);
            this.groupBox.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
            this.groupBox.Name = "groupBox";
            this.groupBox.Size = new System.Drawing.Size(508, 50);
            this.groupBox.TabIndex = 4;
            this.groupBox.TabStop = false;
            // 
            // chkDoBack
            // 
            this.chkDoBack.AutoSize = true;
            this.chkDoBack.Checked = true;
            this.chkDoBack.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkDoBack.Location = new System.Drawing.Point(154, 0);
            this.chkDoBack.Name = "chkDoBack";
            this.chkDoBack.Size = new System.Drawing.Size(84, 17);
            this.chkDoBack.TabIndex = 0;
            this.chkDoBack.Text = "Background";
            this.chkDoBack.UseVisualStyleBackColor = true;
            this.chkDoBack.CheckedChanged += new System.EventHandler(this.chkDoBack_CheckedChanged);
            // 
            // chkDoFore
            // 
            this.chkDoFore.AutoSize = true;
            this.chkDoFore.Location = new System.Drawing.Point(68, 0);
            this.chkDoFore.Name = "chkDoFore";
            this.chkDoFore.Size = new System.Drawing.Size(80, 17);
            this.chkDoFore.TabIndex = 0;
            this.chkDoFore.Text = "Foreground";
            this.chkDoFore.UseVisualStyleBackColor = true;
            this.chkDoFore.CheckedChanged += new System.EventHandler(this.chkDoFore_CheckedChanged);
            // 
            // btnBG
            // 
            this.btnBG.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnBG.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnBG.Location = new System.Drawing.Point(473, 21);
            this.btnBG.Name = "btnBG";
            this.btnBG.Size = new System.Drawing.Size(24, 23);
            this.btnBG.TabIndex = 3;
            this.btnBG.Text = "B";
            this.btnBG.UseVisualStyleBackColor = true;
            this.btnBG.Click += new System.EventHandler(this.btnBG_Click);
            // 
            // lay
            // 
            this.lay.ColumnCount = 2;
            this.lay.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.lay.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.lay.Controls.Add(this.lblIndex, 0, 0);
            this.lay.Controls.Add(this.groupBox, 1, 0);
            this.lay.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lay.Location = new System.Drawing.Point(0, 0);
            this.lay.Name = "lay";
            this.lay.RowCount = 1;
            this.lay.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.lay.Size = new System.Drawing.Size(539, 54);
            this.lay.TabIndex = 5;
            // 
            // lblIndex
            // 
            this.lblIndex.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.lblIndex.AutoSize = true;
            this.lblIndex.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.lblIndex.ForeColor = System.Drawing.Color.Navy;
            this.lblIndex.Location = new System.Drawing.Point(3, 15);
            this.lblIndex.Name = "lblIndex";
            this.lblIndex.Size = new System.Drawing.Size(21, 24);
            this.lblIndex.TabIndex = 0;
            this.lblIndex.Text = "1";
            // 
            // ColorizeEntryCtl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.lay);
            this.Name = "ColorizeEntryCtl";
            this.Size = new System.Drawing.Size(539, 54);
            this.groupBox.ResumeLayout(false);
            this.groupBox.PerformLayout();
            this.lay.ResumeLayout(false);
            this.lay.PerformLayout();
            this.ResumeLayout(false);
        }
        #endregion
    }
}
