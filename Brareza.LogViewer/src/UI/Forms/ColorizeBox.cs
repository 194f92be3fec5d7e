/*
 * Edits colorization entries as a top-down list of entry controls in flowEntries. LoadSettings
 * fills the list from stored "value" nodes, or from the main form's current colorization when none
 * are stored. SaveSettings writes each entry back as a "value" child under the dialog's path and,
 * on normal saves, under the extra path too. Enter and Leave handlers on each entry keep
 * _activeEntry current, and UpdateButtons uses it and the entry count to enable Delete and Clear
 * after every change. Apply saves with all modes and then notifies the main form.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;

using Brareza.LogViewer.Settings;
using Brareza.LogViewer.Utility;
using Brareza.LogViewer.UI.Controls;
using Brareza.Diagnostics.Utility;


namespace Brareza.LogViewer.UI.Forms
{
	/// <summary>
	/// Dialog for editing line colorization entries.
	/// </summary>
	public class ColorizeBox : DialogBase
	{
    /// <summary>
    /// Second settings path that also receives the entries on non-export saves. Null or empty means
    /// no second copy is written.
    /// </summary>
    private readonly string _extraDsp;
    /// <summary>
    /// Entry control that last received focus through ctl_Enter, or null. Only Delete's enabled
    /// state depends on it. Deletion itself finds its target from FocusControl.
    /// </summary>
    private object _activeEntry;
    internal static ColorizeBox Instance;

    private System.ComponentModel.IContainer components;
    private ToolStrip toolStrip1;
    private ToolStripButton btnNewEntry;
    private ToolStripButton btnDelete;
    private FlowLayoutPanel flowEntries;
    private Button btnCancel;
    private Button bntOK;
    private ToolStripButton btnLoad;
    private ToolStripButton btnSave;
    private ToolStripButton btnClear;

		public ColorizeBox( string extraDsp )
		{
      // Only the most recently constructed box is tracked. Closing it clears the reference.
      Instance = this;
      _extraDsp = extraDsp;
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

    /// <summary>
    /// The reference is cleared after the base close handling has run.
    /// </summary>
    protected override void OnClosed( EventArgs e )
    {
      base.OnClosed( e );
      Instance = null;
    }

    /// <summary>File filter for colorize settings files</summary>
    public override string SettingsFileFilter
    {
      get { return "Colorize Settings|*.clrs|All files|*.*"; }
    }

    /// <summary>
    /// Call after any change to the entry list or the focus so the toolbar matches the current
    /// state.
    /// </summary>
    public override void UpdateButtons()
		{
			btnClear.Enabled = flowEntries.Controls.Count > 0;
      btnDelete.Enabled = _activeEntry != null;
		}

    /// <summary>Saves colorization entries under specified settings path</summary>
    public void SaveSettings( SettingsAccessHelper set, string dsp )
    {
      // A null or empty path saves nothing.
      if ( string.IsNullOrEmpty(dsp) ) return;
      // "a" and "a/" both resolve to "a/values".
      XmlNode values = set.ValueNode ( dsp.TrimEnd('/') + "/values", true );
      // Old children are removed, so the saved list replaces the stored one instead of being
      // appended to it.
      values.RemoveAll ();
      // Entries are written in control order, so the stored "value" elements keep the on-screen
      // order and load back the same way.
      foreach ( Control oCtrl in flowEntries.Controls ) {
        XmlNode valueNode = XmlHelper.AppendChild ( values.OwnerDocument, values, "value", string.Empty );
        // Every child of flowEntries must be a ColorizeEntryCtl, or the cast throws.
        ColorizeEntryCtl item = (ColorizeEntryCtl) oCtrl;
        // Each entry produces a settings object, which writes itself into the new empty "value"
        // element.
        item.SaveSettings().SaveSettings ( valueNode );
      }
    }

    /// <summary>Initalizes child controls that need to load from settings</summary>
    public override void LoadSettings( SettingsAccessHelper set, ELoadSaveMode mo )
    {
      // The base settings are loaded before the entries are rebuilt.
      base.LoadSettings ( set, mo );
      if (mo.IsSettings())
      {
        XmlNode values = set.ValueNode ( DSP( "values" ), true);
        // Existing controls are dropped first, so a load replaces the list instead of merging into
        // it.
        flowEntries.Controls.Clear ();

        // scroll client and adjust sizes
        int nWidth = 
          flowEntries.ClientRectangle.Width - ( 
            flowEntries.Padding.Left + flowEntries.Padding.Right + 8 );

        // A null values node is handled the same way as a node with no "value" children.
        XmlNodeList oNodeList = values ?.SelectNodes ( "value" );
        if ( oNodeList != null && oNodeList.Count > 0 )
        {
          foreach ( XmlNode oNode in oNodeList ) {
            ColorizeEntryCtl ci = new ColorizeEntryCtl ();
            // Every entry is wired to the focus handlers, or selecting it would not enable Delete.
            ci.Enter += new EventHandler ( ctl_Enter );
            ci.Leave += new EventHandler ( ctl_Leave );
            ci.LoadSettings ( ColorizeEntry.LoadSettings ( oNode ) );
            // The width leaves room for both paddings and 8 pixels, so a client width of 480 with
            // 3-pixel padding gives 480 - (3 + 3 + 8) = 466.
            ci.Width = nWidth;
            flowEntries.Controls.Add ( ci );
          }
        }
        else
        {
          // With no saved entries, the list is seeded from the main form's current colorization,
          // if there is any.
          ColorizeList clist = MainForm.Instance?.Colorization;
          if (clist != null && clist.Count > 0)
          {
            foreach (ColorizeEntry ce in clist)
            {
              ColorizeEntryCtl ci = new ColorizeEntryCtl();
              ci.Enter += new EventHandler(ctl_Enter);
              ci.Leave += new EventHandler(ctl_Leave);
              ci.LoadSettings ( ce );
              ci.Width = nWidth;
              flowEntries.Controls.Add(ci);
            }
          }

        }
      }
      // Runs on every load mode, including ones that leave the list unchanged.
      UpdateButtons ();
    }

    private void ctl_Leave(object sender, EventArgs eventArgs)
    {
      // Focus only leaves the tracked entry, so a Leave from any other control does not clear the
      // selection.
      if (_activeEntry != null && _activeEntry == sender)
      {
        _activeEntry = null;
        UpdateButtons();
      }
    }

    private void ctl_Enter(object sender, EventArgs e)
    {
      // The sender replaces any earlier entry even without a matching Leave, so the last entered
      // entry always wins.
      _activeEntry = sender;
      UpdateButtons();
    }

    /// <summary>Saves colorization entries to settings</summary>
    public override void SaveSettings( SettingsAccessHelper set, ELoadSaveMode mo )
    {
      if (mo.IsSettings())
      {
        // An empty sub-path writes to the dialog's own settings location.
        SaveSettings ( set, DSP(string.Empty) );
        // The extra path is written on normal saves but not on export, so an export holds only the
        // dialog's own entries.
        if (!mo.IsExport() && !string.IsNullOrEmpty(_extraDsp))
          SaveSettings ( set, _extraDsp );
      }
      // Base settings are saved after the entries.
      base.SaveSettings(set, mo);
    }

    private void btnNewEntry_Click( object sender, EventArgs e )
		{
      try {
        ColorizeEntryCtl ci = new ColorizeEntryCtl();
        ci.Enter += new EventHandler ( ctl_Enter );
        ci.Leave += new EventHandler ( ctl_Leave );
        ci.UpdateColors ();
        // This margin is 4 pixels, not 8, so a new entry is 4 pixels wider than the others until
        // the next client size change resizes every entry.
        int nWidth = flowEntries.ClientRectangle.Width - ( flowEntries.Padding.Left + flowEntries.Padding.Right + 4 );
        ci.Width = nWidth;        
        flowEntries.Controls.Add(ci);
      } catch (Exception ex) {
        ShowException(ex);
      } finally {
        UpdateButtons();
      }
		}

    private void btnDelete_Click(object sender, EventArgs e)
    {
      try
      {
        // Focus usually sits on a child control inside an entry, so the parent chain is walked to
        // find the entry itself.
        for (Control ctl = FocusControl; ctl != null; ctl = ctl.Parent)
        {
          if (ctl is ColorizeEntryCtl)
          {
            // The position is read before removal, so it is also where renumbering starts.
            int nIndex = flowEntries.Controls.IndexOf(ctl);
            // The index is shown 1-based to match the entry numbering.
            if (MessageBox.Show(this, "Are you sure to delete entry #" + (nIndex + 1) +"?", "Warning",
                                MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
            {
              flowEntries.Controls.Remove(ctl);
            }
            // Entries from the removed position onward are renumbered.
            for (int i = nIndex; i < flowEntries.Controls.Count; i++)
            {
              // The "as" cast with "?." skips any control that is not an entry instead of
              // throwing.
              ColorizeEntryCtl ci = flowEntries.Controls[i] as ColorizeEntryCtl;
              ci?.UpdateIndex();
            }
            // Only the innermost entry in the focus chain is handled.
            break ;
          }
        }
      }
      catch (Exception ex)
      {
        ShowException(ex);
      }
      finally
      {
        UpdateButtons();
      }
    }

    /// <summary>
    /// The panel fires this on scrollbar changes as well as on dialog resizes, so all entries stay
    /// the same width.
    /// </summary>
    private void flowEntries_ClientSizeChanged(object sender, EventArgs e)
    {
      // Existing entries are resized to the new client width using the same margin that
      // LoadSettings uses.
      int nWidth = flowEntries.ClientRectangle.Width - ( flowEntries.Padding.Left + flowEntries.Padding.Right + 8 );
      foreach ( Control ctl in flowEntries.Controls ) {
        ctl.Width = nWidth;
      }
    }

    private void btnSave_Click( object sender, EventArgs e )
    {
      SaveSettings ();
    }

    private void btnLoad_Click( object sender, EventArgs e )
    {
      LoadSettings ();
    }

    private void btnClear_Click( object sender, EventArgs e )
    {
      try {
        if ( MessageBox.Show ( this, "Are you sure to delete all entries?", "Warning",
                              MessageBoxButtons.YesNo, MessageBoxIcon.Warning ) == DialogResult.Yes ) {
          // Clearing removes the controls without asking each entry, and UpdateButtons in the
          // finally block then disables Clear.
          flowEntries.Controls.Clear ();
        }
      }
      catch ( Exception ex ) {
        ShowException ( ex );
      }
      finally {
        UpdateButtons ();
      }
    }

    private void bntOK_Click( object sender, EventArgs e )
    {
      try {
        // All modes are used, so the extra path is written as well before the main form reapplies
        // colors.
        SaveSettings ( ProjectSettings.Settings, ELoadSaveMode.All );
        // The notification follows the save, so the main form is told only after the entries have
        // been written.
        MainForm.Instance.OnColorizationChanged ();
      }
      catch ( Exception ex ) {
        ShowException ( ex );
      }
      finally {
        UpdateButtons ();
      }

    }

    private void btnCancel_Click( object sender, EventArgs e )
    {
      // Close discards unsaved edits. Only Apply writes the settings.
      DialogResult = DialogResult.Cancel;
      Close ();
    }

    protected override void Dispose( bool disposing )
    {
      // Designer components are released only on explicit disposal, not on finalization.
      if ( disposing && components != null ) {
        components.Dispose ();
      }
      base.Dispose ( disposing );
    }

    private void InitializeComponent()
    {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager( typeof( ColorizeBox ) );
      this.toolStrip1 = new ToolStrip();
      this.btnNewEntry = new ToolStripButton();
      this.btnDelete = new ToolStripButton();
      this.btnLoad = new ToolStripButton();
      this.btnSave = new ToolStripButton();
      this.btnClear = new ToolStripButton();
      this.flowEntries = new FlowLayoutPanel();
      this.btnCancel = new Button();
      this.bntOK = new Button();
      this.toolStrip1.SuspendLayout();
      this.SuspendLayout();
      // 
      // toolStrip1
      // 
      this.toolStrip1.Items.AddRange( new ToolStripItem[] {
        this.btnNewEntry,
        this.btnDelete,
        this.btnLoad,
        this.btnSave,
        this.btnClear } );
      this.toolStrip1.Location = new Point( 0, 0 );
      this.toolStrip1.Name = "toolStrip1";
      this.toolStrip1.Size = new Size( 484, 25 );
      this.toolStrip1.TabIndex = 1;
      this.toolStrip1.Text = "toolStrip1";
      // 
      // btnNewEntry
      // 
      this.btnNewEntry.Image = Brareza.LogViewer.Properties.Resources.red_cross;
      this.btnNewEntry.ImageTransparentColor = Color.Magenta;
      this.btnNewEntry.Name = "btnNewEntry";
      this.btnNewEntry.Size = new Size( 49, 22 );
      this.btnNewEntry.Text = "Add";
      this.btnNewEntry.ToolTipText = "Add colorization entry";
      this.btnNewEntry.Click += new EventHandler( this.btnNewEntry_Click );
      // 
      // btnDelete
      // 
      this.btnDelete.Image = Brareza.LogViewer.Properties.Resources.red_minus;
      this.btnDelete.ImageTransparentColor = Color.Magenta;
      this.btnDelete.Name = "btnDelete";
      this.btnDelete.Size = new Size( 60, 22 );
      this.btnDelete.Text = "Delete";
      this.btnDelete.ToolTipText = "Remove selected entry";
      this.btnDelete.Click += new EventHandler( this.btnDelete_Click );
      // 
      // btnLoad
      // 
      this.btnLoad.Alignment = ToolStripItemAlignment.Right;
      this.btnLoad.Image = Brareza.LogViewer.Properties.Resources.open;
      this.btnLoad.ImageTransparentColor = Color.Magenta;
      this.btnLoad.Name = "btnLoad";
      this.btnLoad.Size = new Size( 53, 22 );
      this.btnLoad.Text = "Load";
      this.btnLoad.ToolTipText = "Load filter settings";
      this.btnLoad.Click += new EventHandler( this.btnLoad_Click );
      // 
      // btnSave
      // 
      this.btnSave.Alignment = ToolStripItemAlignment.Right;
      this.btnSave.Image = Brareza.LogViewer.Properties.Resources.save;
      this.btnSave.ImageTransparentColor = Color.Magenta;
      this.btnSave.Name = "btnSave";
      this.btnSave.Size = new Size( 51, 22 );
      this.btnSave.Text = "Save";
      this.btnSave.ToolTipText = "Save filter settings";
      this.btnSave.Click += new EventHandler( this.btnSave_Click );
      // 
      // btnClear
      // 
      this.btnClear.Alignment = ToolStripItemAlignment.Right;
      this.btnClear.Image = Brareza.LogViewer.Properties.Resources.clear;
      this.btnClear.ImageTransparentColor = Color.Magenta;
      this.btnClear.Name = "btnClear";
      this.btnClear.Size = new Size( 54, 22 );
      this.btnClear.Text = "Clear";
      this.btnClear.ToolTipText = "Clear all entries";
      this.btnClear.Click += new EventHandler( this.btnClear_Click );
      // 
      // flowEntries
      // 
      this.flowEntries.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
      this.flowEntries.AutoScroll = true;
      this.flowEntries.BorderStyle = BorderStyle.Fixed3D;
      this.flowEntries.FlowDirection = FlowDirection.TopDown;
      this.flowEntries.Location = new Point( 0, 28 );
      this.flowEntries.Name = "flowEntries";
      this.flowEntries.Size = new Size( 484, 293 );
      this.flowEntries.TabIndex = 0;
      this.flowEntries.WrapContents = false;
      this.flowEntries.ClientSizeChanged += new EventHandler( this.flowEntries_ClientSizeChanged );
      // 
      // btnCancel
      // 
      this.btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
      this.btnCancel.DialogResult = DialogResult.Cancel;
      this.btnCancel.Location = new Point( 397, 327 );
      this.btnCancel.Name = "btnCancel";
      this.btnCancel.Size = new Size( 75, 23 );
      this.btnCancel.TabIndex = 2;
      this.btnCancel.Text = "Close";
      this.btnCancel.UseVisualStyleBackColor = true;
      this.btnCancel.Click += new EventHandler( this.btnCancel_Click );
      // 
      // bntOK
      // 
      this.bntOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
      this.bntOK.Location = new Point( 316, 327 );
      this.bntOK.Name = "bntOK";
      this.bntOK.Size = new Size( 75, 23 );
      this.bntOK.TabIndex = 1;
      this.bntOK.Text = "Apply";
      this.bntOK.UseVisualStyleBackColor = true;
      this.bntOK.Click += new EventHandler( this.bntOK_Click );
      // 
      // ColorizeBox
      // 
      this.AutoScaleDimensions = new SizeF( 6F, 13F );
      this.AutoScaleMode = AutoScaleMode.Font;
      this.ClientSize = new Size( 484, 362 );
      this.CloseOnEscape = true;
      this.Controls.Add( this.btnCancel );
      this.Controls.Add( this.bntOK );
      this.Controls.Add( this.flowEntries );
      this.Controls.Add( this.toolStrip1 );
      this.DialogName = "ColorizeBox";
      this.DialogSettingsPath = "/dialogs/ColorizeBox";
      this.Icon = ( (Icon) ( resources.GetObject( "$this.Icon" ) ) );
      this.LastNormalPosition = new Rectangle( 15, 15, 500, 400 );
      this.Location = new Point( 0, 0 );
      this.MinimumSize = new Size( 320, 200 );
      this.Name = "ColorizeBox";
      this.StartPosition = FormStartPosition.CenterParent;
      this.Text = "Colorize Lines";
      this.toolStrip1.ResumeLayout( false );
      this.toolStrip1.PerformLayout();
      this.ResumeLayout( false );
      this.PerformLayout();
    }
	}
}
