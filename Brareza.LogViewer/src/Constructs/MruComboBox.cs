/*
 * Keeps most-recently-used file lists for a combo box and for tool strip drop-down buttons, and
 * saves and loads them through SettingsAccessHelper as one string with carriage returns between
 * entries. Adding a name removes any existing copy first, inserts it at the top, then trims the
 * list to MAX_MRU_RECORDS. The InAddMru flag is set while the control's items or text are being
 * rewritten, and OnSelectedIndexChanged skips its base handling while it is set, so those rewrites
 * raise no SelectedIndexChanged. Pressing Enter raises EnterPress instead of the normal key
 * handling when something subscribes to it.
 */
using System;
using System.IO;
using System.Windows.Forms;

using Brareza.LogViewer.UI.Forms;
using Settings = Brareza.LogViewer.Settings;
using System.ComponentModel;
using Brareza.Diagnostics.Utility;

namespace  Brareza.LogViewer.Constructs
{

    /// <summary>
    /// This is a custom combobox that provides a most recently used file list
    /// behavior. Files that are opened via this object will be added to the MRU
    /// filelist. All the other behaviors are exactly the same as a normal combobox
    /// control.
    /// </summary>
    [DefaultEvent("EnterPress")]
    public class MruComboBox : ComboBox
    {
        #region AddMRU

        /// <summary>
        /// Upper bound on entries in every list filled through AddMru; LoadMru adds whatever is
        /// stored without trimming.
        /// </summary>
        public const int MAX_MRU_RECORDS = 10;


        /// <summary>
        /// Remove a filename from the current list of MRU files.
        /// </summary>
        public static void RemoveMru(ComboBox btn, string sFileName)
        {
            // Matches item text case-insensitively and removes only the first match, so a list
            // holding duplicates keeps the rest.
            for (var i = 0; i < btn.Items.Count; i++)
            {
                var text = StringOps.ToString(btn.Items[i]);
                if (string.Compare(sFileName, text, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    btn.Items.RemoveAt(i);
                    return;
                }
            }
        }

        public static void RemoveMru(ToolStripDropDownButton btn, string sFileName)
        {
            for (var i = 0; i < btn.DropDown.Items.Count; i++)
            {
                var o = btn.DropDown.Items[i];
                // Drop-down items are matched by their Tag, which CreateMru sets to the full path;
                // items without a string Tag are skipped.
                if (o.Tag is string)
                {
                    if (string.Compare(sFileName, o.Tag as string, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        btn.DropDown.Items.RemoveAt(i);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Add a new filename to the current list of MRU files.
        /// </summary>
        public static void AddMru(MruComboBox box, string v, bool changeText, bool overrideText)
        {
            // Skips the work when an add is already in progress or there is no name to add.
            if (!box.InAddMru && !string.IsNullOrEmpty(v))
            {
                try
                {
                    box.InAddMru = true;

                    var selStart = box.SelectionStart;
                    // Only changeText and overrideText both true puts v into the text box; any
                    // other combination keeps the current text.
                    var text = changeText ? overrideText ? v : box.Text : box.Text;

                    // Removing before inserting moves an existing entry to the top instead of
                    // duplicating it.
                    RemoveMru(box, v);
                    box.Items.Insert(0, v);
                    // Example: with 10 entries, inserting a new one gives 11, and the loop removes
                    // index 10, the oldest.
                    while (box.Items.Count > MAX_MRU_RECORDS)
                    {
                        box.Items.RemoveAt(MAX_MRU_RECORDS);
                    }

                    // The text and caret position captured before the item edits are written back,
                    // so the edits leave what the user typed where it was.
                    box.Text = text;
                    box.Select(selStart, 0);
                }
                finally
                {
                    // Cleared in finally so an exception during the edit does not leave later
                    // AddMru calls and selection events suppressed.
                    box.InAddMru = false;
                }
            }
        }

        /// <summary>
        /// Add a new filename to the current list of MRU files.
        /// </summary>
        public static void AddMru(MruComboBox box)
        {
            AddMru(box, box.Text, false, false);
        }

        public static void AddMru(ToolStripDropDownButton btn, string sFileName)
        {
            RemoveMru(btn, sFileName);

            var tssi = CreateMru(sFileName);

            btn.DropDown.Items.Insert(0, tssi);

            while (btn.DropDown.Items.Count > MAX_MRU_RECORDS)
            {
                btn.DropDown.Items.RemoveAt(MAX_MRU_RECORDS);
            }
        }


        public static ToolStripItem CreateMru(string sFileName)
        {
            // The button shows only the file name, while Tag and tooltip carry the full path that
            // RemoveMru and SaveMru use.
            var tssi = new ToolStripButton
            {
                DisplayStyle = ToolStripItemDisplayStyle.Text,
                Alignment = ToolStripItemAlignment.Left,
                TextAlign = System.Drawing.ContentAlignment.MiddleLeft,
                Text = Path.GetFileName(sFileName)
            };
            tssi.Tag = tssi.ToolTipText = sFileName;
            // An initial width is estimated as character count times font size, for example 12
            // characters at size 9 gives 108, before AutoSize is switched on.
            tssi.Width = tssi.Text.Length * (int)tssi.Font.Size;
            tssi.AutoSize = true;
            return tssi;
        }


        public static void LoadMru(Settings.SettingsAccessHelper set, DialogBase dlg, ComboBox btn, string sXmlSection)
        {
            // Clears first, so loading replaces the list rather than appending to it.
            btn.Items.Clear();

            var s = set.GetValue(dlg.DSP(sXmlSection), string.Empty);
            // Empty pieces from the split are skipped, so an empty or missing setting gives an
            // empty list.
            var files = s.Split('\r');
            foreach (var f in files)
            {
                if (!string.IsNullOrEmpty(f))
                {
                    btn.Items.Add(f);
                }
            }

        }

        public void LoadMru(Settings.SettingsAccessHelper set, DialogBase dlg, string sXmlSection)
        {
            LoadMru(set, dlg, this, sXmlSection);
        }

        public void LoadMru(Settings.SettingsAccessHelper set, DialogBase dlg)
        {
            // The settings key defaults to the control's Name.
            LoadMru(set, dlg, this, Name);
        }

        public void LoadSettings(Settings.SettingsAccessHelper set, DialogBase dlg, bool noclip, bool notext)
        {
            try
            {
                // The flag is held while items and text are loaded so no SelectedIndexChanged
                // handling runs for them.
                InAddMru = true;
                LoadMru(set, dlg);
                if (!notext)
                {
                    // Text is stored under the control's Name followed by "Text", the same key
                    // SaveSettings writes.
                    Text = set.GetValue(dlg.DSP(Name + "Text"), string.Empty);
                }
            }
            finally
            {
                InAddMru = false;
            }
        }

        public void LoadSettings(Settings.SettingsAccessHelper set, DialogBase box)
        {
            // Passes notext as true, so this overload restores the list but not the saved text.
            LoadSettings(set, box, false, true);
        }

        public void SaveSettings(Settings.SettingsAccessHelper set, DialogBase dlg)
        {
            SaveMru(set, dlg);

            set.SetValue(dlg.DSP(Name + "Text"), Text);

        }

        public static void LoadMru(Settings.SettingsAccessHelper set, DialogBase dlg, ComboBox btn)
        {
            // Static overloads without a section name use the fixed key "mru".
            LoadMru(set, dlg, btn, "mru");
        }

        public static void LoadMru(Settings.SettingsAccessHelper set, DialogBase dlg, ToolStripDropDownButton btn, string sXmlSection)
        {
            btn.DropDown.Items.Clear();

            var s = set.GetValue(dlg.DSP(sXmlSection), string.Empty);
            var files = s.Split('\r');
            foreach (var f in files)
            {
                if (!string.IsNullOrEmpty(f))
                {
                    btn.DropDown.Items.Add(CreateMru(f));
                }
            }

        }

        public static void LoadMru(Settings.SettingsAccessHelper set, DialogBase dlg, ToolStripDropDownButton btn)
        {
            LoadMru(set, dlg, btn, "mru");
        }

        public static void SaveMru(Settings.SettingsAccessHelper set, DialogBase dlg, ToolStripDropDownButton btn, string sXmlSection)
        {
            var s = string.Empty;
            for (var i = 0; i < btn.DropDown.Items.Count; i++)
            {
                var tssi = btn.DropDown.Items[i];

                // Only items with a string Tag are saved, and the separator goes between entries
                // only, so LoadMru can split the result back apart.
                if (tssi.Tag != null && tssi.Tag is string)
                {
                    if (s != string.Empty) s += '\r';
                    s += tssi.Tag as string;
                }
            }

            set.SetValue(dlg.DSP(sXmlSection), s);

        }
        public static void SaveMru(Settings.SettingsAccessHelper set, DialogBase dlg, ComboBox btn, string sXmlSection)
        {
            var s = string.Empty;

            for (var i = 0; i < btn.Items.Count; i++)
            {
                // Every item is saved as its text in list order, which is newest first when the
                // list was filled by AddMru.
                var o = StringOps.ToString(btn.Items[i]);

                if (s != string.Empty) s += '\r';
                s += o;
            }

            set.SetValue(dlg.DSP(sXmlSection), s);
        }


        public void SaveMru(Settings.SettingsAccessHelper set, DialogBase dlg, string sXmlSection)
        {
            SaveMru(set, dlg, this, sXmlSection);
        }

        public void SaveMru(Settings.SettingsAccessHelper set, DialogBase dlg)
        {
            SaveMru(set, dlg, this, Name);
        }

        public static void SaveMru(Settings.SettingsAccessHelper set, DialogBase dlg, ComboBox btn)
        {
            SaveMru(set, dlg, btn, "mru");
        }

        public static void SaveMru(Settings.SettingsAccessHelper set, DialogBase dlg, ToolStripDropDownButton btn)
        {
            SaveMru(set, dlg, btn, "mru");
        }

        public void AddMru()
        {
            AddMru(this, Text, false, false);
        }

        [Category("HIT.Behavior")]
        public event EventHandler EnterPress;

        #endregion

        /// <summary>
        /// Hidden from the property grid and from designer serialization.
        /// </summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool InAddMru { get; set; }

        protected override void OnSelectedIndexChanged(EventArgs e)
        {
            if (InAddMru)
            {
                return;
            }
            try
            {
                // The flag is also set while the base raises SelectedIndexChanged, so handlers
                // that call AddMru do nothing until it returns.
                InAddMru = true;

                base.OnSelectedIndexChanged(e);
            }
            finally
            {
                InAddMru = false;
            }
        }

        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            // Enter is consumed only when EnterPress has subscribers; otherwise it goes through
            // the normal key handling.
            if (e.KeyChar == '\r' && EnterPress != null)
            {
                EnterPress(this, e);
                e.Handled = true; // This causes the sending control to swallow this event... 
            }
            else
            {
                base.OnKeyPress(e);
            }
        }
    }
}
