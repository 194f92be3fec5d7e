/*
 * Builds a modeless, single-instance dialog for editing logging verbosity levels kept in the
 * registry. On load, a settings tree is read and turned into tree nodes for folders and one
 * VerboseLevelControl per setting, all held in _levels. Selecting a node moves that folder's
 * controls into the flow panel, and the slider sets every shown control at once. LoadSettings
 * reads registry values into the controls, and Apply writes them back, optionally resetting to
 * defaults first. The selected node's path is saved between sessions and restored after the tree
 * is built.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using Brareza.LogViewer.Constructs;
using Brareza.LogViewer.Properties;
using Brareza.LogViewer.Settings;
using Brareza.LogViewer.UI.Controls;
using Brareza.LogViewer.Utility;
using Microsoft.Win32;
using Brareza.Diagnostics.Utility;

namespace Brareza.LogViewer.UI.Forms
{
    /// <summary>
    /// VerboseLevelsBox form
    /// </summary>
    public partial class VerboseLevelsBox : DialogBase
    {
        /// <summary>
        /// Loaded in OnLoad; each setting object keeps a link to its control through its Control
        /// property.
        /// </summary>
        private VerboseLevelsBoxRegistry.SettingsTree _settings;
        /// <summary>
        /// Holds the one open dialog; Show reuses it, and OnClosed clears it so a later Show
        /// creates a new one.
        /// </summary>
        private static VerboseLevelsBox _instance;
        /// <summary>
        /// Saved node path from LoadSettings; null or unmatched paths make SelectNode fall back to
        /// the first root node.
        /// </summary>
        private string _selpath;
        /// <summary>
        /// Null until IsApplicable is first read, then caches that result for the rest of the
        /// process.
        /// </summary>
        private static bool? _applicable;

        internal static bool IsShown
        {
            get { return _instance != null; }
        }

        internal static void Show()
        {
            if (_instance != null)
            {
                _instance.BringToFront();
                return;
            }

            _instance = new VerboseLevelsBox();
            _instance.Show(MainForm.Instance);
        }

        protected override void OnClosed(System.EventArgs e)
        {
            _instance = null;
            base.OnClosed(e);
        }

        internal static bool IsApplicable
        {
            get
            {
                if (_applicable == null)
                    _applicable = SmpAPI.IsOrion;

                return _applicable.Value;
            }
        }



        /// <summary>
        /// One control per setting across every folder, filled by PopulateTree, so Read, Write and
        /// reset reach all settings and not only the ones on screen.
        /// </summary>
        private readonly List<VerboseLevelControl> _levels = new List<VerboseLevelControl>(30);

        /// <summary>
        /// ctor
        /// </summary>
        public VerboseLevelsBox()
        {
            InitializeComponent();

            // Folder nodes use image 0; image 1 is not assigned to any node.
            var img = new ImageList();
            img.Images.Add(Resources.SubfolderMonitoring_16);
            img.Images.Add(Resources.tape);
            treeView.Sorted = true;
            treeView.ImageList = img;
        }

        protected override void OnLoad(System.EventArgs e)
        {
            base.OnLoad(e);
            try
            {
                _settings = VerboseLevelsBoxRegistry.SettingsTree.Load();
                try
                {
                    treeView.SuspendLayout();
                    PopulateTree(_settings, treeView.Nodes);
                }
                finally
                {
                    treeView.ExpandAll();
                    treeView.ResumeLayout(true);

                    // Runs in finally so the tree is expanded and a node selected even if
                    // populating fails partway; the exception still reaches the outer catch.
                    SelectNode(_selpath);
                }
            }
            catch (System.Exception ex)
            {
                ShowException(ex);
            }
        }

        /// <summary>
        /// Recurses depth first: each folder becomes a node keyed by its Key, which SelectNode and
        /// GetSelectedNodePath depend on, then its settings become controls. Controls are created
        /// here but only placed on screen by BuildView.
        /// </summary>
        private void PopulateTree(VerboseLevelsBoxRegistry.SettingFolder setting, TreeNodeCollection nodes)
        {
            foreach (var nn in setting.Folders.Values)
            {
                var nd = nodes.Add(nn.Key, StringOps.Choose(nn.Name, nn.Key));
                nd.ToolTipText = nn.Description ?? string.Empty;
                nd.ImageIndex = 0;
                nd.Tag = nn;
                PopulateTree(nn, nd.Nodes);
            }

            foreach (var kv in setting.Settings.Values)
            {
                var vc = new VerboseLevelControl
                {
                    Label = kv.Name,
                    ToolTip = kv.Description,
                    RegistryRoot = kv.ValueRegistryRoot,
                    Setting = kv.Key,
                    Height = 50,
                    FillWidth = true,
                };

                _levels.Add(vc);
                kv.Control = vc;
            }
        }

        /// <summary>
        /// syncs gui with the stored settings
        /// </summary>
        public override void LoadSettings(SettingsAccessHelper set, ELoadSaveMode mo)
        {
            base.LoadSettings(set, mo);
            if (mo.IsSettings())
            {
                foreach (var rr in _levels)
                    rr.Read();

                chkClientLogging.Checked = RegistryOps.GetBool(RegistryRoot + "ClientLogging", false);
                // The registry stores suppress flags, so the box is checked only when the stored
                // value is 0; a missing value defaults to 1, leaving it unchecked.
                chkCacheStats.Checked = (RegistryOps.GetInt(RegistryRoot + "SuppressCacheStats", 1) == 0);
                chkLogDataSourceSql.Checked = (RegistryOps.GetInt(RegistryRoot + "SuppressDataSourceSqlTrace", 1) == 0);
                // The spinner accepts only 1 to 10000, so the stored value must fall in that range
                // for this assignment to succeed.
                numDataLoader.Value = RegistryOps.GetInt(RegistryRoot + "DataLoaderActivityRowThrashold", 10);

                _selpath = (set.GetValue(DSP("sel")));
            }
        }

        /// <summary>
        /// Walks from the selected node up to the root, putting each name in front. For example a
        /// node Cache under Core gives Combine("Cache", "") = "Cache", then Combine("Core",
        /// "Cache") = "Core\Cache". Returns an empty string when nothing is selected.
        /// </summary>
        private string GetSelectedNodePath()
        {
            string rslt = string.Empty;
            for (var nd = treeView.SelectedNode; nd != null; nd = nd.Parent)
                rslt = System.IO.Path.Combine(nd.Name, rslt);

            return rslt;
        }

        private void SelectNode(string path)
        {
            TreeNode lastNode = null;
            if (!string.IsNullOrEmpty(path))
            {
                var nodes = treeView.Nodes;
                // Accepts either separator and descends one level per segment, stopping at the
                // first name with no match and keeping the deepest node found, so "Core\Missing\X"
                // selects Core.
                foreach (var nn in path.Split(new[] { '\\', '/' }))
                {
                    var nd = nodes[nn];
                    if (nd == null)
                        break;

                    lastNode = nd;
                    nodes = lastNode.Nodes;
                }
            }

            if (lastNode == null)
                lastNode = (treeView.Nodes.Count > 0 ? treeView.Nodes[0] : null);

            if (lastNode != null)
                treeView.SelectedNode = lastNode;
        }

        /// <summary>
        /// With reset, every control and toggle is first set to its default, then all values are
        /// written. Controls are written even when they are not on screen.
        /// </summary>
        private void Apply(bool reset = false)
        {
            foreach (var rr in _levels)
            {
                if (reset)
                    rr.Value = rr.GetDefaultValue();

                rr.Write();
            }

            if (reset)
            {
                chkClientLogging.Checked = CoreSettings.GetDefault<int>("ClientLogging", 0) != 0;
                chkCacheStats.Checked = (CoreSettings.GetDefault<int>("SuppressCacheStats", 1) == 0);
                chkLogDataSourceSql.Checked = (CoreSettings.GetDefault<int>("SuppressDataSourceSqlTrace", 1) == 0);
                numDataLoader.Value = CoreSettings.GetDefault<int>("DataLoaderActivityRowThrashold", 10);
            }

            RegistryOps.SetValue(RegistryRoot + "ClientLogging", chkClientLogging.Checked ? 1 : 0);
            // Inverts the checkbox back into the suppress flag: checked writes 0 and unchecked
            // writes 1.
            RegistryOps.SetValue(RegistryRoot + "SuppressCacheStats", chkCacheStats.Checked ? 0 : 1);
            RegistryOps.SetValue(RegistryRoot + "SuppressDataSourceSqlTrace", chkLogDataSourceSql.Checked ? 0 : 1);
            RegistryOps.SetValue(RegistryRoot + "DataLoaderActivityRowThrashold", numDataLoader.Value);
        }

        /// <summary>
        /// saves the dialog settings and applies them when confirmed
        /// </summary>
        public override void SaveSettings(SettingsAccessHelper set, ELoadSaveMode mo)
        {
            if (mo.IsSettings())
            {
                set.SetValue(DSP("sel"), GetSelectedNodePath());

                // Clicking Apply sets the form's DialogResult to OK through the button's
                // DialogResult property, so closing after Apply writes the values again; Close
                // sets Cancel, which skips this.
                if (DialogResult == DialogResult.OK)
                    Apply(false);
            }
            base.SaveSettings(set, mo);
        }


        private void btnOK_Click(object sender, System.EventArgs e)
        {
            try
            {
                // Holding Ctrl while clicking resets everything to defaults. LoadSettings then
                // reads the registry back so the controls show what was stored.
                Apply(IsControlDown);
                LoadSettings(ProjectSettings.Settings, ELoadSaveMode.Settings);
            }
            catch (System.Exception ex)
            {
                ShowException(ex);
            }
        }

        private void btnCancel_Click(object sender, System.EventArgs e)
        {
            try
            {
                DialogResult = DialogResult.Cancel;
                Close();
            }
            catch (System.Exception ex)
            {
                ShowException(ex);
            }
        }

        #region Var 2


        /// <summary>
        /// Sets only the controls now in the flow panel, meaning the selected folder's settings, to
        /// the slider value of 0 to 3.
        /// </summary>
        private void trackTab_ValueChanged(object sender, System.EventArgs e)
        {
            try
            {
                foreach (var lvl in flowPanel.Controls)
                {
                    var vc = lvl as VerboseLevelControl;
                    if (vc != null)
                        vc.Value = trackTab.Value;
                }
            }
            catch (System.Exception ex)
            {
                ShowException(ex);
            }
        }

        private void treeView_AfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e)
        {
            try
            {
                var st = e.Node.Tag as VerboseLevelsBoxRegistry.SettingFolder;
                if (st != null)
                {
                    BuildView(st);
                    // The Toggles tab is shown only while the selected folder is the core root.
                    ShowTab(tabToggles, st.IsCoreRoot());
                }
            }
            catch (System.Exception ex)
            {
                ShowException(ex);
            }
        }

        /// <summary>
        /// Checks Parent so the page is never added twice and never removed when it is absent.
        /// </summary>
        private void ShowTab(TabPage tabPage, bool show)
        {
            if (show)
            {
                if (tabPage.Parent == null)
                    tabCtl.Controls.Add(tabPage);
            }
            else
            {
                if (tabPage.Parent != null)
                    tabCtl.Controls.Remove(tabPage);
            }
        }

        private void BuildView(VerboseLevelsBoxRegistry.SettingFolder settings)
        {
            flowPanel.SuspendLayout();
            try
            {
                flowPanel.Controls.Clear();


                int pos = 0;
                var clsz = flowPanel.ClientSize;
                // Controls.Clear above does not dispose the controls, so the same instances come
                // back each time a folder is selected. Each one is detached from any earlier
                // parent before being added here.
                foreach (var set in settings.GetSettings(true))
                {
                    var vc = set.Control;

                    if (vc.Parent != null)
                        vc.Parent.Controls.Remove(set.Control);

                    if (pos == 0)
                        pos = vc.Margin.Top;

                    vc.Top = pos;
                    vc.Left = 0;
                    // Fits the control to the panel's inner width. For example a client width of
                    // 569 with margins of 3 on each side gives 569 - 8 = 561.
                    set.Control.Width = clsz.Width - (vc.Margin.Left + vc.Margin.Right + 2);
                    flowPanel.Controls.Add(vc);

                    pos += vc.Height;
                }
            }
            finally
            {
                flowPanel.ResumeLayout(true);
                // Sizes all controls again after layout resumes, since the added controls can
                // change the client width, for example by showing a scrollbar.
                flowPanel_Resize(this, System.EventArgs.Empty);
            }
        }

        #endregion

        /// <summary>
        /// ClientSizeChanged and SizeChanged both lead to the same width pass in flowPanel_Resize,
        /// so every kind of size change re-fits the controls.
        /// </summary>
        private void flowPanel_ClientSizeChanged(object sender, System.EventArgs e)
        {
            flowPanel_SizeChanged(sender, e);
        }

        private void flowPanel_SizeChanged(object sender, System.EventArgs e)
        {
            flowPanel_Resize(sender, e);
        }

        /// <summary>
        /// Applies the same width rule as BuildView to every child, so all rows keep the panel's
        /// inner width as it changes.
        /// </summary>
        private void flowPanel_Resize(object sender, System.EventArgs e)
        {
            var clsz = flowPanel.ClientSize;
            foreach (var ctrl in flowPanel.Controls.OfType<Control>())
            {
                ctrl.Width = clsz.Width - (ctrl.Margin.Left + ctrl.Margin.Right + 2);
            }
        }
    }
}
