/*
 * Displays a borderless, top-most About dialog with the application name and version, optional
 * extra credit lines, and a list of standard assemblies. The static Show methods build a private
 * instance, fill in the placeholders, grow the layout when credits are given, and show it modally.
 * Each time the form becomes visible, SetVisibleCore copies the main window's icon once and queues
 * EnumerateAssemblies on the thread pool. EnumerateAssemblies loads each listed name in a
 * temporary AppDomain. It reports rows through ClearAssemblies and AddAssembly, which marshal back
 * to the UI thread with BeginInvoke.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Printing;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Brareza.Diagnostics;
using Microsoft.Win32;

namespace Brareza.Diagnostics.UI.Forms
{
    /// <summary>
    /// Displays information about the application and the standard assemblies
    /// </summary>
    [Guid("CA387A96-D20B-41ef-BD14-000825DD1815")]
    public sealed class AboutBox : Form
    {
        private System.Windows.Forms.FolderBrowserDialog browseDialog;
        private System.Windows.Forms.PictureBox topBar;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.TextBox warningText;
        private System.Windows.Forms.Button okButton;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.ListView assemblyList;
        private System.Windows.Forms.ColumnHeader columnName;
        private System.Windows.Forms.ColumnHeader columnVersion;
        private System.Windows.Forms.ColumnHeader columnLocation;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox detailsText;
        private System.Windows.Forms.TextBox additionalCreditsText;
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Guards AcquireIcon so the main window's icon is copied only on the first showing; it is
        /// set before the attempt, so a failed copy is not retried.
        /// </summary>
        private bool iconAcquired = false;

        /// <summary>
        /// Full display names loaded one by one in the temporary domain; names that fail to load
        /// are skipped silently, so only those that resolve appear in the list, and a name listed
        /// under two versions can appear twice.
        /// </summary>
        private string[] standardAssemblyList = new string[] { 
            "Brareza.Diagnostics,Culture=\"\",PublicKeyToken=d516cb311cfb6e4f,Version=6.1.0.0",
            "Brareza.Profiling,Culture=\"\",PublicKeyToken=d516cb311cfb6e4f,Version=6.1.0.0",
            "Brareza.Common,Culture=\"\",PublicKeyToken=d516cb311cfb6e4f,Version=6.1.0.0",
            "Brareza.Common.UI,Culture=\"\",PublicKeyToken=d516cb311cfb6e4f,Version=6.1.0.0",
            "Brareza.NS,Culture=\"\",PublicKeyToken=d516cb311cfb6e4f,Version=6.1.0.0",
            "Brareza.NS.5xInterop,Culture=\"\",PublicKeyToken=d516cb311cfb6e4f,Version=6.1.0.0",
            "Brareza.NS.StandardItems,Culture=\"\",PublicKeyToken=d516cb311cfb6e4f,Version=6.1.0.0",
            "Brareza.NS.UI,Culture=\"\",PublicKeyToken=d516cb311cfb6e4f,Version=6.1.0.0",
            "Brareza.Resource,Culture=\"\",PublicKeyToken=d516cb311cfb6e4f,Version=6.1.0.0",
            "Brareza.Resource.UI,Culture=\"\",PublicKeyToken=d516cb311cfb6e4f,Version=6.1.0.0",
            "Brareza.Resource.Web,Culture=\"\",PublicKeyToken=d516cb311cfb6e4f,Version=6.1.0.0",
            "Brareza.Web.NS,Culture=\"\",PublicKeyToken=d516cb311cfb6e4f,Version=6.1.0.0",
            "Brareza.Web.NS.Agent,Culture=\"\",PublicKeyToken=d516cb311cfb6e4f,Version=6.1.0.0",
            "Brareza.Common,Culture=\"\",PublicKeyToken=d516cb311cfb6e4f,Version=6.0.0.0",
            "Brareza.Common.UI,Culture=\"\",PublicKeyToken=d516cb311cfb6e4f,Version=6.0.0.0",
            "Brareza.NS,Culture=\"\",PublicKeyToken=d516cb311cfb6e4f,Version=6.0.0.0",
            "Brareza.NS.5xInterop,Culture=\"\",PublicKeyToken=d516cb311cfb6e4f,Version=6.0.0.0",
            "Brareza.NS.StandardItems,Culture=\"\",PublicKeyToken=d516cb311cfb6e4f,Version=6.0.0.0",
            "Brareza.NS.UI,Culture=\"\",PublicKeyToken=d516cb311cfb6e4f,Version=6.0.0.0",
            "Brareza.Resource,Culture=\"\",PublicKeyToken=d516cb311cfb6e4f,Version=6.0.0.0",
            "Brareza.Resource.UI,Culture=\"\",PublicKeyToken=d516cb311cfb6e4f,Version=6.0.0.0",
            "Brareza.Resource.Web,Culture=\"\",PublicKeyToken=d516cb311cfb6e4f,Version=6.0.0.0",
            "Brareza.Web.NS,Culture=\"\",PublicKeyToken=d516cb311cfb6e4f,Version=6.0.0.0",
            "Brareza.Web.NS.Agent,Culture=\"\",PublicKeyToken=d516cb311cfb6e4f,Version=6.0.0.0",
        };

        /// <summary>
        /// Delegate signatures match ClearAssemblies and AddAssembly so each method can pass itself
        /// to BeginInvoke when called off the UI thread.
        /// </summary>
        delegate void ClearAssembliesDelegate();
        delegate void AddAssemblyDelegate(string name, string version, string location);

        /// <summary>
        /// Construct the AboutBox object
        /// </summary>
        private AboutBox()
        {
            // The constructor is private, so instances are only created by the static Show
            // overloads.
            InitializeComponent();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose( bool disposing )
        {
            // Managed components are released only when disposing is true; the base call runs in
            // both cases.
            if( disposing )
            {
                if( components != null )
                    components.Dispose();
            }
            base.Dispose( disposing );
        }

        #region Windows Forms Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AboutBox));
            this.browseDialog = new System.Windows.Forms.FolderBrowserDialog();
            this.topBar = new System.Windows.Forms.PictureBox();
            this.panel1 = new System.Windows.Forms.Panel();
            this.detailsText = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.assemblyList = new System.Windows.Forms.ListView();
            this.columnName = new System.Windows.Forms.ColumnHeader();
            this.columnVersion = new System.Windows.Forms.ColumnHeader();
            this.columnLocation = new System.Windows.Forms.ColumnHeader();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.okButton = new System.Windows.Forms.Button();
            this.warningText = new System.Windows.Forms.TextBox();
            this.additionalCreditsText = new System.Windows.Forms.TextBox();
            ((System.ComponentModel.ISupportInitialize)(this.topBar)).BeginInit();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // browseDialog
            // 
            this.browseDialog.Description = "Select Log Folder";
            // 
            // topBar
            // 
            this.topBar.Image = ((System.Drawing.Image)(resources.GetObject("topBar.Image")));
            this.topBar.Location = new System.Drawing.Point(0, 0);
            this.topBar.Name = "topBar";
            this.topBar.Size = new System.Drawing.Size(500, 55);
            this.topBar.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.topBar.TabIndex = 0;
            this.topBar.TabStop = false;
            // 
            // panel1
            // 
            this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel1.Controls.Add(this.detailsText);
            this.panel1.Controls.Add(this.label1);
            this.panel1.Controls.Add(this.assemblyList);
            this.panel1.Controls.Add(this.groupBox1);
            this.panel1.Controls.Add(this.okButton);
            this.panel1.Controls.Add(this.warningText);
            this.panel1.Controls.Add(this.topBar);
            this.panel1.Controls.Add(this.additionalCreditsText);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(502, 368);
            this.panel1.TabIndex = 1;
            // 
            // detailsText
            // 
            this.detailsText.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.detailsText.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.detailsText.Location = new System.Drawing.Point(8, 72);
            this.detailsText.Multiline = true;
            this.detailsText.Name = "detailsText";
            this.detailsText.ReadOnly = true;
            this.detailsText.Size = new System.Drawing.Size(484, 64);
            this.detailsText.TabIndex = 6;
            this.detailsText.Text = "{APPNAME} (part of the Brareza Diagnostics Suite)\r\nVersion: {APPVERSION}\r\n\r\nCopyr" +
                "ight (C) 2005 Brareza, Inc. All rights reserved.";
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(8, 144);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(112, 16);
            this.label1.TabIndex = 5;
            this.label1.Text = "Standard Assemblies:";
            // 
            // assemblyList
            // 
            this.assemblyList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnName,
            this.columnVersion,
            this.columnLocation});
            this.assemblyList.FullRowSelect = true;
            this.assemblyList.Location = new System.Drawing.Point(8, 160);
            this.assemblyList.Name = "assemblyList";
            this.assemblyList.Size = new System.Drawing.Size(484, 112);
            this.assemblyList.TabIndex = 4;
            this.assemblyList.UseCompatibleStateImageBehavior = false;
            this.assemblyList.View = System.Windows.Forms.View.Details;
            // 
            // columnName
            // 
            this.columnName.Text = "Assembly Name";
            this.columnName.Width = 87;
            // 
            // columnVersion
            // 
            this.columnVersion.Text = "Version";
            this.columnVersion.Width = 82;
            // 
            // columnLocation
            // 
            this.columnLocation.Text = "Location";
            this.columnLocation.Width = 311;
            // 
            // groupBox1
            // 
            this.groupBox1.Location = new System.Drawing.Point(8, 288);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(484, 2);
            this.groupBox1.TabIndex = 3;
            this.groupBox1.TabStop = false;
            // 
            // okButton
            // 
            this.okButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.okButton.Location = new System.Drawing.Point(412, 304);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(80, 24);
            this.okButton.TabIndex = 2;
            this.okButton.Text = "&Ok";
            this.okButton.Click += new System.EventHandler(this.okButton_Click);
            // 
            // warningText
            // 
            this.warningText.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.warningText.Location = new System.Drawing.Point(8, 304);
            this.warningText.Multiline = true;
            this.warningText.Name = "warningText";
            this.warningText.ReadOnly = true;
            this.warningText.Size = new System.Drawing.Size(392, 56);
            this.warningText.TabIndex = 1;
            this.warningText.TabStop = false;
            this.warningText.Text = resources.GetString("warningText.Text");
            // 
            // additionalCreditsText
            // 
            this.additionalCreditsText.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.additionalCreditsText.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.additionalCreditsText.ForeColor = System.Drawing.SystemColors.WindowText;
            this.additionalCreditsText.Location = new System.Drawing.Point(8, 136);
            this.additionalCreditsText.Multiline = true;
            this.additionalCreditsText.Name = "additionalCreditsText";
            this.additionalCreditsText.ReadOnly = true;
            this.additionalCreditsText.Size = new System.Drawing.Size(484, 51);
            this.additionalCreditsText.TabIndex = 7;
            this.additionalCreditsText.Visible = false;
            // 
            // AboutBox
            // 
            this.AcceptButton = this.okButton;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 14);
            this.CancelButton = this.okButton;
            this.ClientSize = new System.Drawing.Size(502, 368);
            this.Controls.Add(this.panel1);
            this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AboutBox";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Brareza Diagnostics";
            this.TopMost = true;
            ((System.ComponentModel.ISupportInitialize)(this.topBar)).EndInit();
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);

        }
        #endregion

        /// <summary>
        /// Show the AboutBox 
        /// </summary>
        /// <param name="applicationName">the name of the application to display on the title bar.</param>
        /// <param name="applicationVersion">the version of the application to display</param>
        public static void Show(string applicationName, string applicationVersion)
        {
            // Passing null credits leaves the credits box hidden and the layout at its designer
            // size.
            Show(applicationName, applicationVersion, null);
        }

        /// <summary>
        /// Show the AboutBox
        /// </summary>
        /// <param name="applicationName">the name of the application to display on the title bar.</param>
        /// <param name="applicationVersion">the version of the application to display</param>
        /// <param name="additionalCredits">additional lines to appear in the text box prior to the listing of assemblies</param>
        public static void Show(string applicationName, string applicationVersion, string additionalCredits)
        {
            // A new box is built on every call and disposed of by nobody here; Show returns only
            // after the modal dialog closes.
            AboutBox box = new AboutBox();
            
            // have to adjust the text in all the lines
            string[] lines = box.detailsText.Lines;
            // Replaces the designer placeholders line by line, e.g. "Version: {APPVERSION}" with
            // "1.2" becomes "Version: 1.2"; a null argument makes string.Replace remove the
            // placeholder.
            for (int i = 0; i < lines.Length; ++i)
                lines[i] = lines[i].Replace("{APPNAME}", applicationName).Replace("{APPVERSION}", applicationVersion);
            // TextBox.Lines returns a copy, so the edited array must be assigned back for the text
            // to change.
            box.detailsText.Lines = lines;

            // if additionalCredits - measure the width of those as well
            if (!string.IsNullOrEmpty(additionalCredits))
            {
                // CRLF is folded to LF before splitting so every line breaks exactly once and no
                // stray carriage return is left on a line.
                string[] sourceLines = additionalCredits.Replace("\r\n", "\n").Split('\n');
                // Starts with 4 pixels of padding, to which each measured line height is added.
                int formIncrement = 4;
                using (Graphics g = box.additionalCreditsText.CreateGraphics())
                {
                    foreach (string line in sourceLines)
                    {
                        // MeasureString with the box width gives the wrapped height of a line,
                        // rounded up; e.g. two lines of height 13.6 give 4 + 14 + 14 = 32.
                        formIncrement += (int)Math.Ceiling(g.MeasureString(line, box.Font, box.additionalCreditsText.Width).Height);
                    }
                }

                // adjust size + positions where required
                box.additionalCreditsText.Height = formIncrement;

                // The credits box sits at y=136, overlapping label1 at 144, so every control below
                // it is shifted down by the same increment; with 32, label1 moves to 176, just
                // under the credits ending at 168.
                box.Height += formIncrement;
                box.label1.Top += formIncrement;
                box.assemblyList.Top += formIncrement;
                box.groupBox1.Top += formIncrement;
                box.warningText.Top += formIncrement;
                box.okButton.Top += formIncrement;

                // add additional lines
                box.additionalCreditsText.Lines = sourceLines;
                // This is the only place the credits box becomes visible; otherwise it stays
                // hidden as set in the designer.
                box.additionalCreditsText.Visible = true;
            }

            // show the about box, blocking until its done!
            box.ShowDialog();
        }

        /// <summary>
        /// If this dialog is made visible, ensure that a thread in the thread pool
        /// is used to enumerate the appdomain and populate the list view
        /// </summary>
        /// <param name="value"></param>
        protected override void SetVisibleCore(bool value)
        {
            // The icon is set before the base call so the window appears with it.
            if (value)
                AcquireIcon();

            base.SetVisibleCore(value);

            // Queued after the base call, so enumeration starts once the window is visible and
            // repeats on every showing.
            if (value)
                ThreadPool.QueueUserWorkItem(new WaitCallback(EnumerateAssemblies), null);
        }

        /// <summary>
        /// Copy the icon of the process's main window, if it is a form.
        /// </summary>
        private void AcquireIcon()
        {
            // Returns immediately on later showings.
            if (iconAcquired)
                return;

            iconAcquired = true;
            try
            {
                // FromHandle yields a control only when the main window belongs to this process;
                // the cast to Form gives null otherwise, and any exception is swallowed, keeping
                // the designer icon.
                Form mainForm = Control.FromHandle(Process.GetCurrentProcess().MainWindowHandle) as Form;
                if (mainForm != null)
                    Icon = (Icon)mainForm.Icon.Clone();
            }
            catch { }
        }

        /// <summary>
        /// Close down the form.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void okButton_Click(object sender, System.EventArgs e)
        {
            // The button is also the Accept and Cancel button with DialogResult Cancel, so Enter
            // and Escape close the dialog too.
            this.Close();
        }

        /// <summary>
        /// Method to clear all of the assemblies and force UI update if necessary
        /// to make INVOKE call.
        /// </summary>
        private void ClearAssemblies()
        {
            // need INVOKE to make sure the existing threadpool thread pushes
            // method calls from the background thread onto the UI thread
            if (InvokeRequired)
            {
                // BeginInvoke queues the call and returns without waiting; the UI thread reruns
                // this method with InvokeRequired false. Because AddAssembly also posts from the
                // same thread, the clear runs before the adds.
                BeginInvoke(new ClearAssembliesDelegate(ClearAssemblies));
                return;
            }

            assemblyList.Items.Clear();
        }

        /// <summary>
        /// method to add an assembly and output it's details.  Called from 
        /// a thread - need to use invoke to make a UI thread call.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="version"></param>
        /// <param name="location"></param>
        private void AddAssembly(string name, string version, string location)
        {
            // need INVOKE to make sure the existing threadpool thread pushes
            // the following method calls from the background thread onto the UI thread
            if (InvokeRequired)
            {
                // Arguments are boxed into an array in the delegate's parameter order.
                BeginInvoke(new AddAssemblyDelegate(AddAssembly),
                    new object[] { name, version, location });
                return;
            }

            // Setting Width to -2 sizes each column to fit both header and content, recomputed
            // after every row.
            assemblyList.Items.Add(new ListViewItem(new string[] { name, version, location }));
            foreach (ColumnHeader column in assemblyList.Columns)
                column.Width = -2;
        }

        /// <summary>
        /// method to enumerate assemblies in a new appdomain
        /// </summary>
        /// <param name="state"></param>
        private void EnumerateAssemblies(object state)
        {
            // Clearing first keeps a second showing from duplicating rows.
            ClearAssemblies();

            AppDomain ad = null;
            try
            {
                // Loads happen in a separate, named domain that the finally block unloads.
                ad = AppDomain.CreateDomain("AboutBoxDomain");
                foreach (string assemblyName in standardAssemblyList)
                {
                    try
                    {
                        // A failure on any one name is swallowed so the remaining names are still
                        // tried.
                        Assembly a = ad.Load(assemblyName);
                        if (a != null)
                        {
                            AssemblyName name = a.GetName();
                            AddAssembly(name.Name, name.Version.ToString(), a.Location);
                        }
                    }
                    catch { }
                }
            }
            finally
            {
                // ad stays null if CreateDomain threw, so unloading is attempted only for a domain
                // that exists, even when the loop fails.
                if (ad != null)
                    AppDomain.Unload(ad);
            }
        }
    }
}
