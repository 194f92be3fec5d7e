/*
 * Shows a colour swatch next to a clickable link and lets the user pick a new colour from the
 * standard colour dialog. The chosen colour has no field of its own: it lives in the swatch text
 * box's BackColor, and the link's text doubles as the control's Text. A click on the link or the
 * swatch runs Pick, which seeds the dialog with the current colour. After OK it stores the result
 * and raises Changed. Setting Color from code updates the swatch but never raises Changed.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using Brareza.LogViewer.UI.Forms;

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

namespace Brareza.LogViewer.UI.Controls
{
    [Gr("391C44EC-D9BC-4068-AEF8-18152963E3E2")]
    public sealed class ColorPicker : UserControl
    {
        private IContainer components;
        private TableLayoutPanel lay;
        private TextBox view;
        private LinkLabel link;

        public ColorPicker()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Raised by Pick only after the user confirms the dialog, with the newly stored colour;
        /// assigning Color directly does not raise it.
        /// </summary>
        [Browsable(true), Category("Behavior")]
        public event Action<Drw.Color> Changed;

        #region public properties

        [Browsable(true), Category("Data"), DesignerSerializationVisibility(CDsp.Visible)]
        public Drw.Color Color
        {
            // The swatch's background is the colour's only storage, so reading Color always
            // reflects what is on screen.
            get { return view.BackColor; }
            set
            {
                // Assigning the colour already shown skips the layout pass entirely.
                if (view.BackColor != value)
                {
                    view.BackColor = value;
                    // fire off layout changed in case this affects size
                    PerformLayout();
                }
                    
            }
        }

        [Browsable(true), Category("Appearance"), DesignerSerializationVisibility(CDsp.Visible)]
        public override string Text
        {
            get { return link.Text; }
            set
            {
                // Returning early on an unchanged caption avoids a needless layout pass.
                if (link.Text == value)
                    return;
                link.Text = value;
                PerformLayout();
            }
        }
        #endregion

        private void Pick()
        {
            try
            {
                using (ColorDialog cd = new ColorDialog())
                {
                    cd.Color = Color;
                    // Cancelling the dialog leaves the colour untouched and raises no event.
                    if (cd.ShowDialog(this) != DialogResult.OK)
                        return;
                    Color = cd.Color;
                    OnChanged(Color);
                }
            }
            catch (Exception e)
            {
                // Any failure while showing the dialog is reported to the user rather than
                // propagated to the click handler.
                DialogBase.ShowExternal(e);
            }
        }

        private void link_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            Pick();
        }

        private void OnChanged(Drw.Color color)
        {
            // Copying the delegate first means a handler removed between the null check and the
            // call cannot cause a null invocation.
            Action<Drw.Color> ch = Changed;
            ch?.Invoke(color);
        }

        private void view_Click(object sender, EventArgs e)
        {
            Pick();
        }

        #region Control Initialization

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // The components container is only disposed on an explicit Dispose, not from a
            // finalizer.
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
            this.lay = new System.Windows.Forms.TableLayoutPanel();
            this.view = new System.Windows.Forms.TextBox();
            this.link = new System.Windows.Forms.LinkLabel();
            this.lay.SuspendLayout();
            this.SuspendLayout();
            // 
            // lay
            // 
            this.lay.AutoSize = true;
            this.lay.ColumnCount = 2;
            this.lay.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.lay.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.lay.Controls.Add(this.view, 0, 0);
            this.lay.Controls.Add(this.link, 1, 0);
            this.lay.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lay.Location = new System.Drawing.Point(0, 0);
            this.lay.Name = "lay";
            this.lay.RowCount = 1;
            this.lay.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.lay.Size = new System.Drawing.Size(136, 26);
            this.lay.TabIndex = 0;
            // 
            // view
            // 
            this.view.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.view.Enabled = false;
            this.view.Location = new System.Drawing.Point(3, 3);
            this.view.Name = "view";
            this.view.ReadOnly = true;
            this.view.Size = new System.Drawing.Size(20, 20);
            this.view.TabIndex = 0;
            this.view.Click += new System.EventHandler(this.view_Click);
            // 
            // link
            // 
            this.link.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.link.AutoSize = true;
            this.link.Location = new System.Drawing.Point(29, 6);
            this.link.Name = "link";
            this.link.Size = new System.Drawing.Size(91, 13);
            this.link.TabIndex = 1;
            this.link.TabStop = true;
            this.link.Text = "<click to choose>";
            this.link.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.link_LinkClicked);
            // 
            // ColorPicker
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.Controls.Add(this.lay);
            this.Name = "ColorPicker";
            this.Size = new System.Drawing.Size(136, 26);
            this.lay.ResumeLayout(false);
            this.lay.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion

    }
}
