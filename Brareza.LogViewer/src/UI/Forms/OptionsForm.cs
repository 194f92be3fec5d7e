/*
 * Runs the viewer's modal options dialog, which covers log severity settings, viewer limits,
 * preview colours, shell registration and a remote SQL database connection. ShowOptions fills the
 * form from MainForm and LogMonitor statics and shows it. On OK it writes viewer values back, sets
 * DBSupport.RemoteDB, and then applies the registry-side log settings, with an offer to restart as
 * administrator when not elevated. LoadSettings and SaveSettings persist the database fields, sync
 * mode and monitored overrides through SettingsAccessHelper. Login and password live in the shared
 * DBSupport.Credentials and are copied in and out by Ui2Credentials and Credentials2Ui. Each
 * colour change redraws a sample entry through Preview.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Brareza.LogViewer.Interfaces;
using Brareza.LogViewer.Utility;
using Brareza.LogViewer.Settings;
using Brareza.LogViewer.Monitoring;
using Brareza.LogViewer.UI.Controls;
using System.Runtime.InteropServices;
using System.Diagnostics;
using Microsoft.Win32;
using Brareza.LogViewer.Constructs;
using System.Data.SqlClient;
// ReSharper disable LocalizableElement

namespace Brareza.LogViewer.UI.Forms
{

	/// <include file="RefDocNew.xml" path="TypeParagraphs/T[@n='Brareza.LogViewer.LogOptionsForm']/*" />
	#pragma warning disable 612
	public class OptionsForm : DialogBase
	#pragma warning restore 612
	{
		#region Members

		/// <summary>
		/// Called once, at the end of buttonRegisterShell_Click, after all registry keys are
		/// written.
		/// </summary>
		[DllImport("Shell32.dll", EntryPoint = "SHChangeNotify")]
		static extern void SHChangeNotify(int wEventId, uint uFlags, IntPtr dwItem1, IntPtr dwItem2);
		
		/// <summary>
		/// Shell event meaning file associations changed. It is sent with no item pointers.
		/// </summary>
		const int ShcneAssocChanged = 0x8000000;
		/// <summary>
		/// Flags value passed with the two IntPtr.Zero item arguments of the association-changed
		/// event.
		/// </summary>
		const uint ShcnfIDList = 0;

		/// <summary>
		/// Dispose disposes this container only when it is non-null.
		/// </summary>
		private System.ComponentModel.IContainer components;
		/// <summary>
		/// The grid colour has no control here. It is only carried from MainForm and back.
		/// </summary>
		Color _gridColor = SystemColors.ControlLight;
		/// <summary>
		/// verboseCheck, traceCheck, errorsCheck, warningsCheck, informationalCheck and debugCheck
		/// together make up the PriorityFilter property.
		/// </summary>
		private System.Windows.Forms.CheckBox verboseCheck;
		private System.Windows.Forms.Button browseButton;
		private System.Windows.Forms.TextBox edLogFolder;
		private System.Windows.Forms.CheckBox traceCheck;
		private System.Windows.Forms.CheckBox errorsCheck;
		private System.Windows.Forms.CheckBox warningsCheck;
		private System.Windows.Forms.CheckBox informationalCheck;
		private System.Windows.Forms.Button okButton;
		private System.Windows.Forms.Button cancelButton;
		private System.Windows.Forms.FolderBrowserDialog browseDialog;
		private System.Windows.Forms.Button buttonRegisterShell;
		private System.Windows.Forms.TabControl tabCtl;
		private System.Windows.Forms.TabPage tabNS;
		private System.Windows.Forms.TabPage tabColors;
		private System.Windows.Forms.Label label4;
		private MenuedRichTextBox entryText;
		private TabPage tabDB;
		private TabPage tabSettings;
		private CheckBox chkRemoteDB;
		private GroupBox groupRemoteDB;
		private TextBox edServer;
		private Label label5;
		private Label label6;
		private TextBox edCatalog;
		private Label label8;
		private Label label7;
		private TextBox edPassword;
		private TextBox edLogin;
		private Button btnTryRemoteDB;
		private Label label3;
		/// <summary>
		/// Designer range is 10,000 to 500,000,000 in steps of 50,000. ShowOptions copies it to and
		/// from MainForm.MaxEntries.
		/// </summary>
		private NumericUpDown numMaxEntries;
		private Label label2;
		/// <summary>
		/// Range 1..8. ShowOptions clamps MainForm.MaxThreads into it before assigning.
		/// </summary>
		private NumericUpDown numParseThreads;
		private Label label9;
		private Label label10;
		private Button btnDiscoverDB;
		private CheckBox chkRemoveCedUrl;
		/// <summary>
		/// Shown in KB, while MainForm.PreviewLimit is in bytes. ShowOptions converts in both
		/// directions.
		/// </summary>
		private NumericUpDown numLimitEntryPreview;
		private Label label12;
		private Label label11;
		private Label label13;
		private CheckBox chkOverrideLogFolder;
		private GroupBox grpSeverityStreams;
		/// <summary>
		/// chkStreamError, chkStreamWarning, chkStreamInfo, chkStreamTrace and chkStreamVerbose
		/// make up SeverityStreams. There is no debug box in this group.
		/// </summary>
		private CheckBox chkStreamError;
		private CheckBox chkStreamWarning;
		private CheckBox chkStreamInfo;
		private CheckBox chkStreamTrace;
		private CheckBox chkStreamVerbose;
		private GroupBox grpLogSeverities;
		private TextBox edSeverytStreamsDetails;
		private RadioButton rbUserSql;
		private RadioButton rbUserWindows;
		private RadioButton rbUserCurrent;
		private CheckBox chkMonOver;
		/// <summary>
		/// Range 1..30. Together with chkRecentDays it forms one signed setting through Setting2Ui
		/// and Ui2Setting.
		/// </summary>
		private NumericUpDown numRecentDays;
		private Label label1;
		private Label label14;
		/// <summary>
		/// Minimum 1, with the default maximum. It pairs with chkRecentFiles the same way
		/// numRecentDays pairs with chkRecentDays.
		/// </summary>
		private NumericUpDown numRecentFiles;
		private Label label15;
		private CheckBox chkRecentDays;
		private Label label17;
		private CheckBox chkRecentFiles;
		private ComboBox cbxSeverity;
		private CheckBox debugCheck;
		private CheckBox chkCaptureOwnDebug;
		/// <summary>
		/// The three pickers are the only storage for BackgroundColor, MainColor and DetailsColor.
		/// Their Changed events call Preview.
		/// </summary>
		private ColorPicker backColor;
		private ColorPicker btnDescription;
		private ColorPicker btnDetails;

		// ReSharper disable once MemberCanBePrivate.Local
		#pragma warning disable 169
		private Font _previewFont;
		#pragma warning restore 169

		/// <summary>
		/// This is the shared DBSupport object. Ui2Credentials writes into it, so Try updates it
		/// before OK is pressed.
		/// </summary>
		protected AccessCredentials Credentials
		{
			get { return DBSupport.Credentials; }
		}

		#endregion Members

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="OptionsForm"/> class.
		/// </summary>
		public OptionsForm()
		{
			// Must come first, because Preview uses entryText and the colour pickers that this
			// creates.
			InitializeComponent();
			// Draws the sample with the designer colours. LoadSettings redraws it once real
			// colours are assigned.
			Preview();
		}

		#endregion Constructors

		#region Methods - Public

		/// <summary>
		/// Recomputes enabled states from the current check and radio states. Preview and most
		/// handlers call it from a finally block, so it runs even after an error.
		/// </summary>
		public override void UpdateButtons()
		{
			// Login and password apply only to impersonation and SQL credentials.
			edLogin.Enabled = edPassword.Enabled = !rbUserCurrent.Checked;
			// Each limit box is editable only while its checkbox is checked. The value is still
			// kept and saved with a negative sign when unchecked.
			numRecentFiles.Enabled = chkRecentFiles.Checked;
			numRecentDays.Enabled = chkRecentDays.Checked;
		}

		/// <summary>
		/// Manually updates positive/negative values into check box and column (not visible).<br/>
		/// NS allows 2 values (to differentiate disabled state) while our wish is to have single common UI.<br/>
		/// </summary>
		static void Setting2Ui(CheckBox chk, NumericUpDown num, int value)
		{
			chk.Checked = value > 0;
			// The sign carries the checkbox state and the magnitude is clamped into the control's
			// range. For numRecentDays (1..30), -15 gives unchecked with 15, 45 gives checked with
			// 30, and 0 gives unchecked with 1.
			num.Value = Math.Min((int)num.Maximum, Math.Max((int)num.Minimum, Math.Abs(value)));
		}

		/// <summary>
		/// Converts check box state and positive column value into a setting value.<br/>
		/// A positive value means the option is enabled, a negative one that it is off.
		/// </summary>
		static int Ui2Setting(CheckBox chk, NumericUpDown num)
		{
			// Setting2Ui treats value > 0 as checked, so the value produced here must keep that
			// sign convention for a load/save round trip.
			return MainForm.MonitoredSettings.Value(chk.Checked, (int)num.Value);
		}

		/// <inheritdoc />
		public override void LoadSettings(SettingsAccessHelper set, ELoadSaveMode mo)
		{
			// The base settings are loaded before this form's own fields.
			base.LoadSettings(set, mo);
			// Everything below loads only in settings mode. Other modes touch only the base
			// settings.
			if (mo.IsSettings())
			{
				// When the key is absent, the remote database option defaults to on.
				chkRemoteDB.Checked = set.GetBool(DSP("remdb"), true);
				edServer.Text = set.GetValue(DSP("server"));
				edCatalog.Text = set.GetValue(DSP("database"));
				edLogin.Text = set.GetSecureValue(DSP("login"), string.Empty);
				// The password is read only when a login exists. An empty login leaves it blank.
				edPassword.Text = string.IsNullOrEmpty(edLogin.Text) ? string.Empty : set.GetSecureValue(DSP("password"), string.Empty);
				// These limits come from MainForm.MonitoredSettings, not from the helper.
				// SaveSettings writes them back there.
				Setting2Ui(chkRecentFiles, numRecentFiles, MainForm.MonitoredSettings.RecentFileLimit);
				Setting2Ui(chkRecentDays, numRecentDays, MainForm.MonitoredSettings.RecentDaysLimit);
				try
				{
					// Setting SelectedIndex raises cbxSeverity_SelectedIndexChanged, which writes
					// LogMonitor.SyncSeverities and reloads the severity checkboxes from the
					// registry. The override filter below therefore has to be assigned after this
					// line. An out-of-range stored index throws, and the exception is swallowed so
					// the designer selection stays.
					cbxSeverity.SelectedIndex = set.GetInt(DSP("ssync"), (int)ESeveritySynchronization.Both);
				}
				// ReSharper disable once EmptyGeneralCatchClause
				catch
				{
				}
				// Without administrator rights, the override checkbox stays disabled and
				// unchecked, and the override filters and folder are not loaded.
				if (!EntryPoint.IsStartedAsAdministrator)
				{
					// Because the box stays unchecked, SaveSettings stores Override as off for
					// non-administrators.
					chkMonOver.Enabled = false;
				}
				else
				{
					chkMonOver.Checked = MainForm.MonitoredSettings.Override;
					if (chkMonOver.Checked)
					{
						// The Debug box follows MainForm.CaptureDebug here. The other boxes take
						// the monitored override filters.
						PriorityFilter = MainForm.MonitoredSettings.Filters.WithDebug(MainForm.CaptureDebug);
						string folder = MainForm.MonitoredSettings.LogFolder;
						if(!string.IsNullOrEmpty(folder))
						{
							// A stored non-empty folder turns the folder override on and fills the
							// box. An empty one leaves the override box as it was.
							chkOverrideLogFolder.Checked = true;
							edLogFolder.Text = folder;
						}
					}
				}

				// The colours go straight into the pickers. Preview below redraws with them.
				MainColor = MainForm.MainColor;
				DetailsColor = MainForm.DetailsColor;
				BackgroundColor = MainForm.BackgroundColor;
				_gridColor = MainForm.GridColor;
				chkCaptureOwnDebug.Checked = MainForm.CaptureOwnDebug;
				// This runs after the secure login/password reads above, so the shared credentials
				// overwrite those two boxes.
				Credentials2Ui();
				Preview();
			}
		}

		/// <inheritdoc />
		public override void SaveSettings(SettingsAccessHelper set, ELoadSaveMode mo)
		{
			// The keys written here are the ones LoadSettings reads back through DSP.
			set.SetValue(DSP("remdb"), chkRemoteDB.Checked);
			set.SetValue(DSP("server"), edServer.Text);
			set.SetValue(DSP("database"), edCatalog.Text);
			set.SetSecure(DSP("login"), edLogin.Text);
			set.SetSecure(DSP("password"), edPassword.Text);
			// Restored by LoadSettings inside its try, so an index it cannot select is dropped
			// there.
			set.SetValue(DSP("ssync"), cbxSeverity.SelectedIndex);
			// Override is stored as on only when running as administrator.
			MainForm.MonitoredSettings.Override = chkMonOver.Checked && EntryPoint.IsStartedAsAdministrator;
			// Unlike the NsLogOptions written in ShowOptions, this filter keeps the Debug bit.
			MainForm.MonitoredSettings.Filters = PriorityFilter;
			// An empty folder means no log-folder override.
			MainForm.MonitoredSettings.LogFolder = chkOverrideLogFolder.Checked ? edLogFolder.Text : string.Empty;
			MainForm.MonitoredSettings.RecentFileLimit = Ui2Setting(chkRecentFiles, numRecentFiles);
			MainForm.MonitoredSettings.RecentDaysLimit = Ui2Setting(chkRecentDays, numRecentDays);

			// The Debug box drives MainForm.CaptureDebug. ShowOptions later uses that flag to
			// start or stop the debug monitor.
			MainForm.CaptureDebug = debugCheck.Checked;
			MainForm.CaptureOwnDebug = chkCaptureOwnDebug.Checked;
			// Edits are copied into the shared credentials before they are saved.
			Ui2Credentials();
			// Credentials must be refreshed by Ui2Credentials first, otherwise the previous shared
			// values would be saved.
			Credentials.SaveSettings(set,mo);
			// The base settings are saved last, after all MonitoredSettings and credential writes.
			base.SaveSettings(set, mo);
		}
		/// <summary>
		/// Clamps and assigns a value. For numLimitEntryPreview (4..2048), 5000 becomes 2048 and 2
		/// becomes 4.
		/// </summary>
		public static void SetValue(NumericUpDown num, int value)
		{
			// NumericUpDown.Value throws outside Minimum..Maximum, so the value is clamped first.
			decimal newValue = Math.Max(num.Minimum, value);
			newValue = Math.Min(num.Maximum, newValue);
			num.Value = newValue;
		}
		/// <summary>
		/// Returns true when the dialog was accepted with OK, and false on cancel or when a restart
		/// as administrator is chosen.
		/// </summary>
		public static bool ShowOptions(IWin32Window parent)
		{
			// The using block disposes the form after its values have been read back.
			using (OptionsForm frm = new OptionsForm())
			{
				// The box shows the current directory even when the override is off. It is written
				// back only when the override is checked.
				frm.edLogFolder.Text = LogMonitor.NSLogDirectory;
				// The Debug box mirrors MainForm.CaptureDebug, because NsLogOptions is stored
				// without Debug.
				frm.PriorityFilter = LogMonitor.NsLogOptions.WithDebug(MainForm.CaptureDebug);
				frm.SeverityStreams = LogMonitor.SeverityStreams;
				// Assigned without clamping, unlike the two values that follow.
				frm.numMaxEntries.Value = MainForm.MaxEntries;
				// Clamped to 1..Maximum (8): a stored 0 shows as 1 and 16 shows as 8.
				frm.numParseThreads.Value = Math.Min(Math.Max(1,MainForm.MaxThreads),frm.numParseThreads.Maximum);
				// PreviewLimit is held in bytes and the control in KB (4..2048). 65536 shows as
				// 64. 70000 truncates to 68 and is saved back as 69632. 1024 becomes 1 and is
				// raised to the minimum 4.
				SetValue(frm.numLimitEntryPreview, MainForm.PreviewLimit /1024);
				frm.chkRemoveCedUrl.Checked = MainForm.RemoveHelpLinks;
				// Everything after this line runs only when the dialog returns OK.
				if (frm.ShowDialog(parent) != DialogResult.OK) return false;
				// Viewer-side values are written back first. They take effect even if the
				// administrator prompt below ends early.
				MainForm.MaxEntries = (int)frm.numMaxEntries.Value;
				MainForm.MaxThreads = (int)frm.numParseThreads.Value;
				// Converted back to bytes: 64 KB becomes 65536.
				MainForm.PreviewLimit = (int)frm.numLimitEntryPreview.Value * 1024;
				MainForm.MainColor = frm.MainColor;
				MainForm.DetailsColor = frm.DetailsColor;
				MainForm.BackgroundColor = frm.BackgroundColor;
				MainForm.GridColor = frm._gridColor;
				MainForm.RemoveHelpLinks = frm.chkRemoveCedUrl.Checked;
				// Runs after the colours, limit and help-link flag are all set, so the main form's
				// preview uses the new values.
				MainForm.Instance.PreviewSelection(true);
				// An empty string means no remote database. That happens when it is unchecked or
				// when the server or database box is blank.
				DBSupport.RemoteDB = frm.chkRemoteDB.Checked ? frm.BuildConnectionString(false, false) : string.Empty;
				SmpAPI.SetupDiagnosticsCredentials();
				// The viewer-side values above are already applied at this point. Yes restarts and
				// returns false. Cancel returns false without touching registry settings. No goes
				// on to try them anyway.
				if (!EntryPoint.IsStartedAsAdministrator)
				{
					DialogResult res = MessageBox.Show("You are not currently running with administrator rights." +
																						"\n\nRegistry based log settings change is not allowed." +
																						"\n\nDo you want to restart as administrator?",
																						"Warning",
																						MessageBoxButtons.YesNoCancel,
																						MessageBoxIcon.Warning);
					if(res == DialogResult.Yes)
					{
						// Returns false right away, so none of the registry settings below are
						// applied.
						MainForm.SaveAndRestart(true);
						return false;
					}

					if (res == DialogResult.Cancel) return false;
				}

				try
				{
					// The directory is changed only when override is checked and the path actually
					// differs.
					if (frm.chkOverrideLogFolder.Checked && LogMonitor.NSLogDirectory != frm.edLogFolder.Text) LogMonitor.NSLogDirectory = frm.edLogFolder.Text;
					// The cast relies on the combo item order (Both, SMP, Agent) matching the enum
					// values.
					LogMonitor.SyncSeverities = (ESeveritySynchronization)frm.cbxSeverity.SelectedIndex;
					// Debug is stripped here. Debug capture is driven by MainForm.CaptureDebug and
					// the debug monitor below.
					LogMonitor.NsLogOptions = frm.PriorityFilter.AllButDebug();
					LogMonitor.SeverityStreams = frm.SeverityStreams;
					// Apply runs only when the monitored settings are not already current.
					if(!MainForm.MonitoredSettings.IsCurrent) MainForm.MonitoredSettings.Apply();
					// The debug monitor runs only while log monitoring is active and debug capture
					// is on.
					DebugLog.DebugMonitor.Start(LogMonitor.IsActive && MainForm.CaptureDebug);
				}
				catch(Exception ex)
				{
					MessageBox.Show("Error changing registry settings:\n" + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
				// Returns true once the dialog was accepted, even when the registry step failed
				// and reported its error.
				return true;
			}
		}
		/// <include file="RefDocNew.xml" path="TypeMembers/M[@n='Brareza.LogViewer.OptionsForm.okButton_Click']/*" />
		private void okButton_Click(object sender, EventArgs e)
		{
			// Setting DialogResult before Close makes ShowDialog return OK to ShowOptions.
			DialogResult = DialogResult.OK;
			Close();
		}

		/// <include file="RefDocNew.xml" path="TypeMembers/M[@n='Brareza.LogViewer.OptionsForm.cancelButton_Click']/*" />
		private void cancelButton_Click(object sender, EventArgs e)
		{
			// ShowOptions returns false for any result other than OK.
			DialogResult = DialogResult.Cancel;
			Close();
		}

		/// <include file="RefDocNew.xml" path="TypeMembers/M[@n='Brareza.LogViewer.OptionsForm.browseButton_Click']/*" />
		private void browseButton_Click(object sender, EventArgs e)
		{
			// An invalid path makes this assignment throw. It is ignored so the dialog still opens
			// at its default.
			try{browseDialog.SelectedPath = edLogFolder.Text;}
			// ReSharper disable once EmptyGeneralCatchClause
			catch{}
			// The folder box changes only on OK. Cancel leaves the old text in place.
			if(browseDialog.ShowDialog() == DialogResult.OK)
			{
				edLogFolder.Text = browseDialog.SelectedPath;
			}
		}

		/// <include file="RefDocNew.xml" path="TypeMembers/M[@n='OptionsForm.Dispose']/*" />
		protected override void Dispose(bool disposing)
		{
			// The base class disposes the controls themselves.
			if(disposing && components != null) components.Dispose();
			base.Dispose(disposing);
		}

		/// <include file="RefDocNew.xml" path="TypeMembers/P[@n='MessagelogFormBase.PreviewMessageFont']/*" />
		[Category("Appearance"), 
			 DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public Font PreviewMessageFont
		{
			// Created lazily, one point larger than the form font.
			get { return _previewFont ?? (_previewFont = new Font(Font.FontFamily,Font.Size + 1)); }
			// Assigning null makes the next get create a fresh font one point larger than the form
			// font.
			set { _previewFont = value; }
		}
		#endregion Methods - Public

		#region Methods - Private
		/// <summary>
		/// Rebuilds the whole sample entry from the current colours and fonts. The constructor,
		/// LoadSettings and the three colour handlers call it.
		/// </summary>
		private void Preview()
		{
			try
			{
				// Clearing first keeps repeated calls from the colour handlers from accumulating
				// text.
				entryText.ResetText();
				// The message part always ends with a newline, so the details start on their own
				// line.
				entryText.AppendText("Starting collection membership update post-run processing for the collection 'eb3a1a12-e1c7-4431-b060-f0333e4e488c'.\n");
				// len marks where the message ends and the details begin. The message part gets
				// MainColor and the preview font, the details part DetailsColor and the form font.
				int len = entryText.TextLength;
				// Background colour applies to the whole box, not just a selection.
				entryText.BackColor = BackgroundColor;
				entryText.SelectionStart = 0;
				entryText.SelectionLength = len;
				entryText.SelectionFont = PreviewMessageFont ?? Font;
				entryText.SelectionColor = MainColor;
				// Writing back to the picker keeps its swatch matching the colour used in the
				// preview.
				btnDescription.Color = MainColor;
				// Collapsing the selection keeps the styled range from being shown as highlighted.
				entryText.Select(0, 0);
				// Runs before the details are appended, so only the message part is scanned.
				entryText.HilightGuids();
				// ReSharper disable LocalizableElement
				entryText.AppendText("-----------------------------------------------------------------------------------------------------\n"+
														 "Date: 4/20/2012 6:08:25 PM, Tick Count: 12601859, Host Name: host01.example\n"+
														 "Process: SellarixHost (4312), Thread ID: 17, Module: SellarixHost.exe\n"+
														 "Priority: 8, Source: Brareza.TaskManagement.ClientTask.Tickle.ClientTaskTickleHost.ProcessCheckSession\n"+
														 "File: C:\\ProgramData\\Alvovio\\SMP\\Logs\\a.log");
				// ReSharper restore LocalizableElement
				entryText.SelectionStart = len;
				// The details range runs from len to the new end of the text. For a message of 120
				// characters and 400 characters total, it is 120..399.
				entryText.SelectionLength = entryText.TextLength - len;
				entryText.SelectionFont = Font;
				entryText.SelectionColor = DetailsColor;
				btnDetails.Color = DetailsColor;
				entryText.Select(0, 0);
			}
			catch(Exception ex)
			{
				// Errors are shown and not rethrown. The finally block still refreshes the button
				// states.
				ShowException(ex);
			}
			finally{UpdateButtons();}
		}

		/// <summary>
		/// Writes a .log association and a folder context verb into HKEY_CLASSES_ROOT. Both launch
		/// this executable with -c and the chosen path.
		/// </summary>
		private void buttonRegisterShell_Click(object sender, EventArgs e)
		{
			try
			{
				// The running executable's path goes into the icon and both commands. It is quoted
				// so paths with spaces work. The shell substitutes %1 with the file or folder.
				string exeName = Process.GetCurrentProcess().MainModule.FileName;
				// Writing under HKEY_CLASSES_ROOT usually needs administrator rights. Any failure
				// falls to the catch, and keys already written stay.
				using(RegistryKey key = Registry.ClassesRoot.CreateSubKey(".log"))
				{
					// The .log key's default value names the class key whose icon and verbs are
					// written next.
					key.SetValue(string.Empty, "LogViewer.LogFile");
					key.Flush();
				}
				using(RegistryKey key = Registry.ClassesRoot.CreateSubKey(@"LogViewer.LogFile\DefaultIcon"))
				{
					// ",0" selects the first icon resource in the executable.
					key.SetValue(string.Empty, exeName + ",0");
					key.Flush();
				}
				using (RegistryKey key = Registry.ClassesRoot.CreateSubKey(@"LogViewer.LogFile\Shell\Open"))
				{
					// The "&" marks the access key in the shell menu text.
					key.SetValue(string.Empty, "Open with Brareza &Log Viewer...");
					key.Flush();
				}
				using(RegistryKey key = Registry.ClassesRoot.CreateSubKey(@"LogViewer.LogFile\Shell\Open\Command"))
				{
					key.SetValue(string.Empty, "\"" + exeName + "\" -c \"%1\"");
					key.Flush();
				}
				// This verb is added for all folders, separate from the .log file class.
				using (RegistryKey key = Registry.ClassesRoot.CreateSubKey(@"Folder\Shell\OpenWithLogViewer"))
				{
					key.SetValue(string.Empty, "Monitor with Brareza &Log Viewer...");
					key.Flush();
				}
				using(RegistryKey key = Registry.ClassesRoot.CreateSubKey(@"Folder\Shell\OpenWithLogViewer\Command"))
				{
					key.SetValue(string.Empty, "\"" + exeName + "\" -c \"%1\"");
					key.Flush();
				}
				// Sent after all keys are written so Explorer refreshes its cached associations
				// and verbs.
				SHChangeNotify(ShcneAssocChanged,ShcnfIDList,IntPtr.Zero,IntPtr.Zero);
			}
			catch
			{
				MessageBox.Show(this, "Failed to register shell extensions.", "Register Shell Extensions", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		/// <include file="RefDocNew.xml" path="TypeParagraphs/P[@n='Brareza.LogViewer.LogOptionsForm.InitializeComponent']/*" />
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof (OptionsForm));
			verboseCheck = new System.Windows.Forms.CheckBox();
			browseButton = new System.Windows.Forms.Button();
			edLogFolder = new System.Windows.Forms.TextBox();
			traceCheck = new System.Windows.Forms.CheckBox();
			errorsCheck = new System.Windows.Forms.CheckBox();
			warningsCheck = new System.Windows.Forms.CheckBox();
			informationalCheck = new System.Windows.Forms.CheckBox();
			okButton = new System.Windows.Forms.Button();
			cancelButton = new System.Windows.Forms.Button();
			browseDialog = new System.Windows.Forms.FolderBrowserDialog();
			buttonRegisterShell = new System.Windows.Forms.Button();
			tabCtl = new System.Windows.Forms.TabControl();
			tabNS = new System.Windows.Forms.TabPage();
			chkMonOver = new System.Windows.Forms.CheckBox();
			grpSeverityStreams = new System.Windows.Forms.GroupBox();
			edSeverytStreamsDetails = new System.Windows.Forms.TextBox();
			chkStreamError = new System.Windows.Forms.CheckBox();
			chkStreamWarning = new System.Windows.Forms.CheckBox();
			chkStreamInfo = new System.Windows.Forms.CheckBox();
			chkStreamTrace = new System.Windows.Forms.CheckBox();
			chkStreamVerbose = new System.Windows.Forms.CheckBox();
			grpLogSeverities = new System.Windows.Forms.GroupBox();
			cbxSeverity = new System.Windows.Forms.ComboBox();
			debugCheck = new System.Windows.Forms.CheckBox();
			chkOverrideLogFolder = new System.Windows.Forms.CheckBox();
			tabColors = new System.Windows.Forms.TabPage();
			chkRemoveCedUrl = new System.Windows.Forms.CheckBox();
			entryText = new MenuedRichTextBox();
			backColor = new ColorPicker();
			btnDetails = new ColorPicker();
			btnDescription = new ColorPicker();
			label4 = new System.Windows.Forms.Label();
			tabSettings = new System.Windows.Forms.TabPage();
			chkRecentFiles = new System.Windows.Forms.CheckBox();
			chkCaptureOwnDebug = new System.Windows.Forms.CheckBox();
			chkRecentDays = new System.Windows.Forms.CheckBox();
			numRecentFiles = new System.Windows.Forms.NumericUpDown();
			numRecentDays = new System.Windows.Forms.NumericUpDown();
			numLimitEntryPreview = new System.Windows.Forms.NumericUpDown();
			numParseThreads = new System.Windows.Forms.NumericUpDown();
			label15 = new System.Windows.Forms.Label();
			label14 = new System.Windows.Forms.Label();
			label12 = new System.Windows.Forms.Label();
			label9 = new System.Windows.Forms.Label();
			label3 = new System.Windows.Forms.Label();
			numMaxEntries = new System.Windows.Forms.NumericUpDown();
			label17 = new System.Windows.Forms.Label();
			label1 = new System.Windows.Forms.Label();
			label13 = new System.Windows.Forms.Label();
			label11 = new System.Windows.Forms.Label();
			label10 = new System.Windows.Forms.Label();
			label2 = new System.Windows.Forms.Label();
			tabDB = new System.Windows.Forms.TabPage();
			groupRemoteDB = new System.Windows.Forms.GroupBox();
			rbUserSql = new System.Windows.Forms.RadioButton();
			rbUserWindows = new System.Windows.Forms.RadioButton();
			rbUserCurrent = new System.Windows.Forms.RadioButton();
			label8 = new System.Windows.Forms.Label();
			label7 = new System.Windows.Forms.Label();
			label6 = new System.Windows.Forms.Label();
			edPassword = new System.Windows.Forms.TextBox();
			edLogin = new System.Windows.Forms.TextBox();
			edCatalog = new System.Windows.Forms.TextBox();
			edServer = new System.Windows.Forms.TextBox();
			label5 = new System.Windows.Forms.Label();
			chkRemoteDB = new System.Windows.Forms.CheckBox();
			btnDiscoverDB = new System.Windows.Forms.Button();
			btnTryRemoteDB = new System.Windows.Forms.Button();
			tabCtl.SuspendLayout();
			tabNS.SuspendLayout();
			grpSeverityStreams.SuspendLayout();
			grpLogSeverities.SuspendLayout();
			tabColors.SuspendLayout();
			tabSettings.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(numRecentFiles)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(numRecentDays)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(numLimitEntryPreview)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(numParseThreads)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(numMaxEntries)).BeginInit();
			tabDB.SuspendLayout();
			groupRemoteDB.SuspendLayout();
			SuspendLayout();
			//
			// verboseCheck
			//
			verboseCheck.AutoSize = true;
			verboseCheck.Location = new System.Drawing.Point(7, 139);
			verboseCheck.Name = "verboseCheck";
			verboseCheck.Size = new System.Drawing.Size(65, 17);
			verboseCheck.TabIndex = 5;
			verboseCheck.Text = "Verbose";
			//
			// browseButton
			//
			browseButton.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
			browseButton.Location = new System.Drawing.Point(525, 33);
			browseButton.Name = "browseButton";
			browseButton.Size = new System.Drawing.Size(72, 24);
			browseButton.TabIndex = 3;
			browseButton.Text = "&Browse";
			browseButton.Click += new System.EventHandler(browseButton_Click);
			//
			// edLogFolder
			//
			edLogFolder.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			edLogFolder.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.Suggest;
			edLogFolder.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.FileSystemDirectories;
			edLogFolder.Location = new System.Drawing.Point(141, 36);
			edLogFolder.Name = "edLogFolder";
			edLogFolder.ReadOnly = true;
			edLogFolder.Size = new System.Drawing.Size(378, 21);
			edLogFolder.TabIndex = 2;
			//
			// traceCheck
			//
			traceCheck.AutoSize = true;
			traceCheck.Location = new System.Drawing.Point(7, 116);
			traceCheck.Name = "traceCheck";
			traceCheck.Size = new System.Drawing.Size(53, 17);
			traceCheck.TabIndex = 4;
			traceCheck.Text = "Trace";
			//
			// errorsCheck
			//
			errorsCheck.AutoSize = true;
			errorsCheck.Location = new System.Drawing.Point(7, 47);
			errorsCheck.Name = "errorsCheck";
			errorsCheck.Size = new System.Drawing.Size(55, 17);
			errorsCheck.TabIndex = 1;
			errorsCheck.Text = "Errors";
			//
			// warningsCheck
			//
			warningsCheck.AutoSize = true;
			warningsCheck.Location = new System.Drawing.Point(7, 70);
			warningsCheck.Name = "warningsCheck";
			warningsCheck.Size = new System.Drawing.Size(71, 17);
			warningsCheck.TabIndex = 2;
			warningsCheck.Text = "Warnings";
			//
			// informationalCheck
			//
			informationalCheck.AutoSize = true;
			informationalCheck.Location = new System.Drawing.Point(7, 93);
			informationalCheck.Name = "informationalCheck";
			informationalCheck.Size = new System.Drawing.Size(90, 17);
			informationalCheck.TabIndex = 3;
			informationalCheck.Text = "Informational";
			//
			// okButton
			//
			okButton.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
			okButton.Location = new System.Drawing.Point(464, 353);
			okButton.Name = "okButton";
			okButton.Size = new System.Drawing.Size(72, 24);
			okButton.TabIndex = 2;
			okButton.Text = "&OK";
			okButton.Click += new System.EventHandler(okButton_Click);
			//
			// cancelButton
			//
			cancelButton.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
			cancelButton.Location = new System.Drawing.Point(544, 353);
			cancelButton.Name = "cancelButton";
			cancelButton.Size = new System.Drawing.Size(72, 24);
			cancelButton.TabIndex = 3;
			cancelButton.Text = "&Cancel";
			cancelButton.Click += new System.EventHandler(cancelButton_Click);
			//
			// browseDialog
			//
			browseDialog.Description = "Select Log Folder";
			//
			// buttonRegisterShell
			//
			buttonRegisterShell.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
			buttonRegisterShell.Location = new System.Drawing.Point(8, 351);
			buttonRegisterShell.Name = "buttonRegisterShell";
			buttonRegisterShell.Size = new System.Drawing.Size(144, 23);
			buttonRegisterShell.TabIndex = 1;
			buttonRegisterShell.Text = "Register Shell Extensions";
			buttonRegisterShell.Click += new System.EventHandler(buttonRegisterShell_Click);
			//
			// tabCtl
			//
			tabCtl.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			tabCtl.Controls.Add(tabNS);
			tabCtl.Controls.Add(tabColors);
			tabCtl.Controls.Add(tabSettings);
			tabCtl.Controls.Add(tabDB);
			tabCtl.Location = new System.Drawing.Point(4, 12);
			tabCtl.Name = "tabCtl";
			tabCtl.SelectedIndex = 0;
			tabCtl.Size = new System.Drawing.Size(608, 335);
			tabCtl.TabIndex = 0;
			//
			// tabNS
			//
			tabNS.Controls.Add(chkMonOver);
			tabNS.Controls.Add(grpSeverityStreams);
			tabNS.Controls.Add(grpLogSeverities);
			tabNS.Controls.Add(chkOverrideLogFolder);
			tabNS.Controls.Add(edLogFolder);
			tabNS.Controls.Add(browseButton);
			tabNS.Location = new System.Drawing.Point(4, 22);
			tabNS.Name = "tabNS";
			tabNS.Padding = new System.Windows.Forms.Padding(3);
			tabNS.Size = new System.Drawing.Size(600, 309);
			tabNS.TabIndex = 0;
			tabNS.Text = "NS Settings";
			tabNS.UseVisualStyleBackColor = true;
			//
			// chkMonOver
			//
			chkMonOver.AutoSize = true;
			chkMonOver.Location = new System.Drawing.Point(10, 15);
			chkMonOver.Name = "chkMonOver";
			chkMonOver.Size = new System.Drawing.Size(313, 17);
			chkMonOver.TabIndex = 0;
			chkMonOver.Text = "Monitor registry and force our settings if changes detected.";
			chkMonOver.UseVisualStyleBackColor = true;
			//
			// grpSeverityStreams
			//
			grpSeverityStreams.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			grpSeverityStreams.Controls.Add(edSeverytStreamsDetails);
			grpSeverityStreams.Controls.Add(chkStreamError);
			grpSeverityStreams.Controls.Add(chkStreamWarning);
			grpSeverityStreams.Controls.Add(chkStreamInfo);
			grpSeverityStreams.Controls.Add(chkStreamTrace);
			grpSeverityStreams.Controls.Add(chkStreamVerbose);
			grpSeverityStreams.Location = new System.Drawing.Point(148, 63);
			grpSeverityStreams.Name = "grpSeverityStreams";
			grpSeverityStreams.Size = new System.Drawing.Size(446, 240);
			grpSeverityStreams.TabIndex = 5;
			grpSeverityStreams.TabStop = false;
			grpSeverityStreams.Text = "Severity Streams";
			//
			// edSeverytStreamsDetails
			//
			edSeverytStreamsDetails.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
			edSeverytStreamsDetails.BorderStyle = System.Windows.Forms.BorderStyle.None;
			edSeverytStreamsDetails.Location = new System.Drawing.Point(102, 20);
			edSeverytStreamsDetails.Multiline = true;
			edSeverytStreamsDetails.Name = "edSeverytStreamsDetails";
			edSeverytStreamsDetails.ReadOnly = true;
			edSeverytStreamsDetails.Size = new System.Drawing.Size(338, 212);
			edSeverytStreamsDetails.TabIndex = 10;
			edSeverytStreamsDetails.Text = resources.GetString("edSeverytStreamsDetails.Text");
			//
			// chkStreamError
			//
			chkStreamError.AutoSize = true;
			chkStreamError.Location = new System.Drawing.Point(6, 20);
			chkStreamError.Name = "chkStreamError";
			chkStreamError.Size = new System.Drawing.Size(55, 17);
			chkStreamError.TabIndex = 0;
			chkStreamError.Text = "Errors";
			//
			// chkStreamWarning
			//
			chkStreamWarning.AutoSize = true;
			chkStreamWarning.Location = new System.Drawing.Point(6, 43);
			chkStreamWarning.Name = "chkStreamWarning";
			chkStreamWarning.Size = new System.Drawing.Size(71, 17);
			chkStreamWarning.TabIndex = 1;
			chkStreamWarning.Text = "Warnings";
			//
			// chkStreamInfo
			//
			chkStreamInfo.AutoSize = true;
			chkStreamInfo.Location = new System.Drawing.Point(6, 66);
			chkStreamInfo.Name = "chkStreamInfo";
			chkStreamInfo.Size = new System.Drawing.Size(90, 17);
			chkStreamInfo.TabIndex = 2;
			chkStreamInfo.Text = "Informational";
			//
			// chkStreamTrace
			//
			chkStreamTrace.AutoSize = true;
			chkStreamTrace.Location = new System.Drawing.Point(6, 89);
			chkStreamTrace.Name = "chkStreamTrace";
			chkStreamTrace.Size = new System.Drawing.Size(53, 17);
			chkStreamTrace.TabIndex = 3;
			chkStreamTrace.Text = "Trace";
			//
			// chkStreamVerbose
			//
			chkStreamVerbose.AutoSize = true;
			chkStreamVerbose.Location = new System.Drawing.Point(6, 112);
			chkStreamVerbose.Name = "chkStreamVerbose";
			chkStreamVerbose.Size = new System.Drawing.Size(65, 17);
			chkStreamVerbose.TabIndex = 4;
			chkStreamVerbose.Text = "Verbose";
			//
			// grpLogSeverities
			//
			grpLogSeverities.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
			grpLogSeverities.Controls.Add(cbxSeverity);
			grpLogSeverities.Controls.Add(errorsCheck);
			grpLogSeverities.Controls.Add(warningsCheck);
			grpLogSeverities.Controls.Add(informationalCheck);
			grpLogSeverities.Controls.Add(traceCheck);
			grpLogSeverities.Controls.Add(debugCheck);
			grpLogSeverities.Controls.Add(verboseCheck);
			grpLogSeverities.Location = new System.Drawing.Point(4, 63);
			grpLogSeverities.Name = "grpLogSeverities";
			grpLogSeverities.Size = new System.Drawing.Size(138, 240);
			grpLogSeverities.TabIndex = 4;
			grpLogSeverities.TabStop = false;
			grpLogSeverities.Text = "Loggable Severities";
			//
			// cbxSeverity
			//
			cbxSeverity.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			cbxSeverity.FormattingEnabled = true;
			cbxSeverity.Items.AddRange(new object[] {
																								"Both",
																								"SMP",
																								"Agent"});
			cbxSeverity.Location = new System.Drawing.Point(7, 20);
			cbxSeverity.Name = "cbxSeverity";
			cbxSeverity.Size = new System.Drawing.Size(121, 21);
			cbxSeverity.TabIndex = 0;
			cbxSeverity.SelectedIndexChanged += new System.EventHandler(cbxSeverity_SelectedIndexChanged);
			//
			// debugCheck
			//
			debugCheck.AutoSize = true;
			debugCheck.Location = new System.Drawing.Point(6, 162);
			debugCheck.Name = "debugCheck";
			debugCheck.Size = new System.Drawing.Size(57, 17);
			debugCheck.TabIndex = 5;
			debugCheck.Text = "Debug";
			//
			// chkOverrideLogFolder
			//
			chkOverrideLogFolder.AutoSize = true;
			chkOverrideLogFolder.Location = new System.Drawing.Point(10, 38);
			chkOverrideLogFolder.Name = "chkOverrideLogFolder";
			chkOverrideLogFolder.Size = new System.Drawing.Size(125, 17);
			chkOverrideLogFolder.TabIndex = 1;
			chkOverrideLogFolder.Text = "Override Log &Folder:";
			chkOverrideLogFolder.UseVisualStyleBackColor = true;
			chkOverrideLogFolder.CheckStateChanged += new System.EventHandler(chkOverrideLogFolder_CheckStateChanged);
			//
			// tabColors
			//
			tabColors.Controls.Add(chkRemoveCedUrl);
			tabColors.Controls.Add(entryText);
			tabColors.Controls.Add(backColor);
			tabColors.Controls.Add(btnDetails);
			tabColors.Controls.Add(btnDescription);
			tabColors.Controls.Add(label4);
			tabColors.Location = new System.Drawing.Point(4, 22);
			tabColors.Name = "tabColors";
			tabColors.Padding = new System.Windows.Forms.Padding(3);
			tabColors.Size = new System.Drawing.Size(600, 309);
			tabColors.TabIndex = 1;
			tabColors.Text = "Viewer UI";
			tabColors.UseVisualStyleBackColor = true;
			//
			// chkRemoveCedUrl
			//
			chkRemoveCedUrl.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
			chkRemoveCedUrl.AutoSize = true;
			chkRemoveCedUrl.Location = new System.Drawing.Point(6, 279);
			chkRemoveCedUrl.Name = "chkRemoveCedUrl";
			chkRemoveCedUrl.Size = new System.Drawing.Size(131, 17);
			chkRemoveCedUrl.TabIndex = 2;
			chkRemoveCedUrl.Text = "Autoremove help links";
			chkRemoveCedUrl.UseVisualStyleBackColor = true;
			//
			// entryText
			//
			entryText.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			entryText.ContainerName = null;
			entryText.CurrentControl = entryText;
			entryText.Location = new System.Drawing.Point(6, 29);
			entryText.Name = "entryText";
			entryText.Size = new System.Drawing.Size(588, 239);
			entryText.TabIndex = 1;
			entryText.Text = "";
			//
			// backColor
			//
			backColor.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
			backColor.AutoSize = true;
			backColor.Color = System.Drawing.SystemColors.Control;
			backColor.Location = new System.Drawing.Point(307, 274);
			backColor.Name = "backColor";
			backColor.Size = new System.Drawing.Size(97, 27);
			backColor.TabIndex = 5;
			backColor.Text = "Background";
			backColor.Changed += new System.Action<System.Drawing.Color>(backColor_Changed);
			//
			// btnDetails
			//
			btnDetails.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
			btnDetails.AutoSize = true;
			btnDetails.Color = System.Drawing.SystemColors.Control;
			btnDetails.Location = new System.Drawing.Point(230, 274);
			btnDetails.Name = "btnDetails";
			btnDetails.Size = new System.Drawing.Size(71, 27);
			btnDetails.TabIndex = 4;
			btnDetails.Text = "Details";
			btnDetails.Changed += new System.Action<System.Drawing.Color>(btnDetails_Changed);
			//
			// btnDescription
			//
			btnDescription.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
			btnDescription.AutoSize = true;
			btnDescription.Color = System.Drawing.SystemColors.Control;
			btnDescription.Location = new System.Drawing.Point(143, 274);
			btnDescription.Name = "btnDescription";
			btnDescription.Size = new System.Drawing.Size(82, 27);
			btnDescription.TabIndex = 3;
			btnDescription.Text = "Message";
			btnDescription.Changed += new System.Action<System.Drawing.Color>(btnDescription_Changed);
			//
			// label4
			//
			label4.AutoSize = true;
			label4.Location = new System.Drawing.Point(6, 13);
			label4.Name = "label4";
			label4.Size = new System.Drawing.Size(101, 13);
			label4.TabIndex = 0;
			label4.Text = "Customize Preview:";
			//
			// tabSettings
			//
			tabSettings.Controls.Add(chkRecentFiles);
			tabSettings.Controls.Add(chkCaptureOwnDebug);
			tabSettings.Controls.Add(chkRecentDays);
			tabSettings.Controls.Add(numRecentFiles);
			tabSettings.Controls.Add(numRecentDays);
			tabSettings.Controls.Add(numLimitEntryPreview);
			tabSettings.Controls.Add(numParseThreads);
			tabSettings.Controls.Add(label15);
			tabSettings.Controls.Add(label14);
			tabSettings.Controls.Add(label12);
			tabSettings.Controls.Add(label9);
			tabSettings.Controls.Add(label3);
			tabSettings.Controls.Add(numMaxEntries);
			tabSettings.Controls.Add(label17);
			tabSettings.Controls.Add(label1);
			tabSettings.Controls.Add(label13);
			tabSettings.Controls.Add(label11);
			tabSettings.Controls.Add(label10);
			tabSettings.Controls.Add(label2);
			tabSettings.Location = new System.Drawing.Point(4, 22);
			tabSettings.Name = "tabSettings";
			tabSettings.Size = new System.Drawing.Size(600, 309);
			tabSettings.TabIndex = 3;
			tabSettings.Text = "Viewer Settings";
			tabSettings.UseVisualStyleBackColor = true;
			//
			// chkRecentFiles
			//
			chkRecentFiles.AutoSize = true;
			chkRecentFiles.Checked = true;
			chkRecentFiles.CheckState = System.Windows.Forms.CheckState.Checked;
			chkRecentFiles.Location = new System.Drawing.Point(7, 173);
			chkRecentFiles.Name = "chkRecentFiles";
			chkRecentFiles.Size = new System.Drawing.Size(100, 17);
			chkRecentFiles.TabIndex = 13;
			chkRecentFiles.Text = "Limit recent by:";
			chkRecentFiles.UseVisualStyleBackColor = true;
			chkRecentFiles.CheckedChanged += new System.EventHandler(chkRecentFiles_CheckedChanged);
			//
			// chkCaptureOwnDebug
			//
			chkCaptureOwnDebug.AutoSize = true;
			chkCaptureOwnDebug.Location = new System.Drawing.Point(7, 269);
			chkCaptureOwnDebug.Name = "chkCaptureOwnDebug";
			chkCaptureOwnDebug.Size = new System.Drawing.Size(171, 17);
			chkCaptureOwnDebug.TabIndex = 13;
			chkCaptureOwnDebug.Text = "Capture own debug messages";
			chkCaptureOwnDebug.UseVisualStyleBackColor = true;
			chkCaptureOwnDebug.CheckedChanged += new System.EventHandler(chkRecentDays_CheckedChanged);
			//
			// chkRecentDays
			//
			chkRecentDays.AutoSize = true;
			chkRecentDays.Location = new System.Drawing.Point(7, 224);
			chkRecentDays.Name = "chkRecentDays";
			chkRecentDays.Size = new System.Drawing.Size(100, 17);
			chkRecentDays.TabIndex = 13;
			chkRecentDays.Text = "Limit recent by:";
			chkRecentDays.UseVisualStyleBackColor = true;
			chkRecentDays.CheckedChanged += new System.EventHandler(chkRecentDays_CheckedChanged);
			//
			// numRecentFiles
			//
			numRecentFiles.Location = new System.Drawing.Point(129, 172);
			numRecentFiles.Minimum = new decimal(new int[] {
																												1,
																												0,
																												0,
																												0});
			numRecentFiles.Name = "numRecentFiles";
			numRecentFiles.Size = new System.Drawing.Size(92, 21);
			numRecentFiles.TabIndex = 11;
			numRecentFiles.Value = new decimal(new int[] {
																							10,
																							0,
																							0,
																							0});
			//
			// numRecentDays
			//
			numRecentDays.Location = new System.Drawing.Point(129, 220);
			numRecentDays.Maximum = new decimal(new int[] {
																										30,
																										0,
																										0,
																										0});
			numRecentDays.Minimum = new decimal(new int[] {
																											1,
																											0,
																											0,
																											0});
			numRecentDays.Name = "numRecentDays";
			numRecentDays.Size = new System.Drawing.Size(92, 21);
			numRecentDays.TabIndex = 14;
			numRecentDays.Value = new decimal(new int[] {
																							1,
																							0,
																							0,
																							0});
			//
			// numLimitEntryPreview
			//
			numLimitEntryPreview.Location = new System.Drawing.Point(129, 120);
			numLimitEntryPreview.Maximum = new decimal(new int[] {
																													2048,
																													0,
																													0,
																													0});
			numLimitEntryPreview.Minimum = new decimal(new int[] {
																														4,
																														0,
																														0,
																														0});
			numLimitEntryPreview.Name = "numLimitEntryPreview";
			numLimitEntryPreview.Size = new System.Drawing.Size(92, 21);
			numLimitEntryPreview.TabIndex = 7;
			numLimitEntryPreview.ThousandsSeparator = true;
			numLimitEntryPreview.Value = new decimal(new int[] {
																											 64,
																											 0,
																											 0,
																											 0});
			//
			// numParseThreads
			//
			numParseThreads.Location = new System.Drawing.Point(129, 65);
			numParseThreads.Maximum = new decimal(new int[] {
																											8,
																											0,
																											0,
																											0});
			numParseThreads.Minimum = new decimal(new int[] {
																											 1,
																											 0,
																											 0,
																											 0});
			numParseThreads.Name = "numParseThreads";
			numParseThreads.Size = new System.Drawing.Size(92, 21);
			numParseThreads.TabIndex = 4;
			numParseThreads.Value = new decimal(new int[] {
																										2,
																										0,
																										0,
																										0});
			//
			// label15
			//
			label15.AutoSize = true;
			label15.Location = new System.Drawing.Point(126, 196);
			label15.Name = "label15";
			label15.Size = new System.Drawing.Size(175, 13);
			label15.TabIndex = 12;
			label15.Text = "(only that much files will be loaded)";
			//
			// label14
			//
			label14.AutoSize = true;
			label14.Location = new System.Drawing.Point(126, 244);
			label14.Name = "label14";
			label14.Size = new System.Drawing.Size(274, 13);
			label14.TabIndex = 16;
			label14.Text = "(only log files under this change time limit will be loaded)";
			//
			// label12
			//
			label12.AutoSize = true;
			label12.Location = new System.Drawing.Point(126, 144);
			label12.Name = "label12";
			label12.Size = new System.Drawing.Size(306, 13);
			label12.TabIndex = 9;
			label12.Text = "(minimize processing impact when huge log entries discovered)";
			//
			// label9
			//
			label9.AutoSize = true;
			label9.Location = new System.Drawing.Point(126, 89);
			label9.Name = "label9";
			label9.Size = new System.Drawing.Size(236, 13);
			label9.TabIndex = 5;
			label9.Text = "(improves inital log parsing but takes more CPU)";
			//
			// label3
			//
			label3.AutoSize = true;
			label3.Location = new System.Drawing.Point(126, 40);
			label3.Name = "label3";
			label3.Size = new System.Drawing.Size(236, 13);
			label3.TabIndex = 2;
			label3.Text = "(it's only Log Viewer maximum, NS not affected)";
			//
			// numMaxEntries
			//
			numMaxEntries.Increment = new decimal(new int[] {
																												50000,
																												0,
																												0,
																												0});
			numMaxEntries.Location = new System.Drawing.Point(129, 16);
			numMaxEntries.Maximum = new decimal(new int[] {
																											 500000000,
																											 0,
																											 0,
																											 0});
			numMaxEntries.Minimum = new decimal(new int[] {
																												10000,
																												0,
																												0,
																												0});
			numMaxEntries.Name = "numMaxEntries";
			numMaxEntries.Size = new System.Drawing.Size(92, 21);
			numMaxEntries.TabIndex = 1;
			numMaxEntries.ThousandsSeparator = true;
			numMaxEntries.Value = new decimal(new int[] {
																									 10000000,
																									 0,
																									 0,
																									 0});
			//
			// label17
			//
			label17.AutoSize = true;
			label17.Location = new System.Drawing.Point(227, 174);
			label17.Name = "label17";
			label17.Size = new System.Drawing.Size(26, 13);
			label17.TabIndex = 15;
			label17.Text = "files";
			//
			// label1
			//
			label1.AutoSize = true;
			label1.Location = new System.Drawing.Point(227, 222);
			label1.Name = "label1";
			label1.Size = new System.Drawing.Size(30, 13);
			label1.TabIndex = 15;
			label1.Text = "days";
			//
			// label13
			//
			label13.AutoSize = true;
			label13.Location = new System.Drawing.Point(227, 122);
			label13.Name = "label13";
			label13.Size = new System.Drawing.Size(19, 13);
			label13.TabIndex = 8;
			label13.Text = "KB";
			//
			// label11
			//
			label11.AutoSize = true;
			label11.Location = new System.Drawing.Point(4, 122);
			label11.Name = "label11";
			label11.Size = new System.Drawing.Size(86, 13);
			label11.TabIndex = 6;
			label11.Text = "Limit Preview to:";
			//
			// label10
			//
			label10.AutoSize = true;
			label10.Location = new System.Drawing.Point(4, 67);
			label10.Name = "label10";
			label10.Size = new System.Drawing.Size(106, 13);
			label10.TabIndex = 3;
			label10.Text = "Log parsing threads:";
			//
			// label2
			//
			label2.AutoSize = true;
			label2.Location = new System.Drawing.Point(4, 18);
			label2.Name = "label2";
			label2.Size = new System.Drawing.Size(119, 13);
			label2.TabIndex = 0;
			label2.Text = "Maximum rows to view:";
			//
			// tabDB
			//
			tabDB.Controls.Add(groupRemoteDB);
			tabDB.Controls.Add(chkRemoteDB);
			tabDB.Controls.Add(btnDiscoverDB);
			tabDB.Controls.Add(btnTryRemoteDB);
			tabDB.Location = new System.Drawing.Point(4, 22);
			tabDB.Name = "tabDB";
			tabDB.Size = new System.Drawing.Size(600, 309);
			tabDB.TabIndex = 2;
			tabDB.Text = "Remote DB";
			tabDB.UseVisualStyleBackColor = true;
			//
			// groupRemoteDB
			//
			groupRemoteDB.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			groupRemoteDB.Controls.Add(rbUserSql);
			groupRemoteDB.Controls.Add(rbUserWindows);
			groupRemoteDB.Controls.Add(rbUserCurrent);
			groupRemoteDB.Controls.Add(label8);
			groupRemoteDB.Controls.Add(label7);
			groupRemoteDB.Controls.Add(label6);
			groupRemoteDB.Controls.Add(edPassword);
			groupRemoteDB.Controls.Add(edLogin);
			groupRemoteDB.Controls.Add(edCatalog);
			groupRemoteDB.Controls.Add(edServer);
			groupRemoteDB.Controls.Add(label5);
			groupRemoteDB.Enabled = false;
			groupRemoteDB.Location = new System.Drawing.Point(5, 51);
			groupRemoteDB.Name = "groupRemoteDB";
			groupRemoteDB.Size = new System.Drawing.Size(558, 154);
			groupRemoteDB.TabIndex = 1;
			groupRemoteDB.TabStop = false;
			groupRemoteDB.Text = "Remote DB";
			//
			// rbUserSql
			//
			rbUserSql.AutoSize = true;
			rbUserSql.Location = new System.Drawing.Point(9, 124);
			rbUserSql.Name = "rbUserSql";
			rbUserSql.Size = new System.Drawing.Size(99, 17);
			rbUserSql.TabIndex = 10;
			rbUserSql.Text = "SQL credentials";
			rbUserSql.UseVisualStyleBackColor = true;
			rbUserSql.CheckedChanged += new System.EventHandler(rbUserCurrent_CheckedChanged);
			//
			// rbUserWindows
			//
			rbUserWindows.AutoSize = true;
			rbUserWindows.Location = new System.Drawing.Point(9, 101);
			rbUserWindows.Name = "rbUserWindows";
			rbUserWindows.Size = new System.Drawing.Size(100, 17);
			rbUserWindows.TabIndex = 9;
			rbUserWindows.Text = "Impersonate as";
			rbUserWindows.UseVisualStyleBackColor = true;
			rbUserWindows.CheckedChanged += new System.EventHandler(rbUserCurrent_CheckedChanged);
			//
			// rbUserCurrent
			//
			rbUserCurrent.AutoSize = true;
			rbUserCurrent.Checked = true;
			rbUserCurrent.Location = new System.Drawing.Point(9, 78);
			rbUserCurrent.Name = "rbUserCurrent";
			rbUserCurrent.Size = new System.Drawing.Size(86, 17);
			rbUserCurrent.TabIndex = 8;
			rbUserCurrent.TabStop = true;
			rbUserCurrent.Text = "Current user";
			rbUserCurrent.UseVisualStyleBackColor = true;
			rbUserCurrent.CheckedChanged += new System.EventHandler(rbUserCurrent_CheckedChanged);
			//
			// label8
			//
			label8.AutoSize = true;
			label8.Location = new System.Drawing.Point(140, 108);
			label8.Name = "label8";
			label8.Size = new System.Drawing.Size(57, 13);
			label8.TabIndex = 6;
			label8.Text = "Password:";
			//
			// label7
			//
			label7.AutoSize = true;
			label7.Location = new System.Drawing.Point(140, 81);
			label7.Name = "label7";
			label7.Size = new System.Drawing.Size(36, 13);
			label7.TabIndex = 4;
			label7.Text = "Login:";
			//
			// label6
			//
			label6.AutoSize = true;
			label6.Location = new System.Drawing.Point(6, 54);
			label6.Name = "label6";
			label6.Size = new System.Drawing.Size(57, 13);
			label6.TabIndex = 2;
			label6.Text = "Database:";
			//
			// edPassword
			//
			edPassword.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			edPassword.Location = new System.Drawing.Point(204, 105);
			edPassword.Name = "edPassword";
			edPassword.Size = new System.Drawing.Size(347, 21);
			edPassword.TabIndex = 7;
			edPassword.UseSystemPasswordChar = true;
			//
			// edLogin
			//
			edLogin.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			edLogin.Location = new System.Drawing.Point(204, 78);
			edLogin.Name = "edLogin";
			edLogin.Size = new System.Drawing.Size(347, 21);
			edLogin.TabIndex = 5;
			//
			// edCatalog
			//
			edCatalog.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			edCatalog.Location = new System.Drawing.Point(69, 51);
			edCatalog.Name = "edCatalog";
			edCatalog.Size = new System.Drawing.Size(482, 21);
			edCatalog.TabIndex = 3;
			//
			// edServer
			//
			edServer.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			edServer.Location = new System.Drawing.Point(70, 24);
			edServer.Name = "edServer";
			edServer.Size = new System.Drawing.Size(482, 21);
			edServer.TabIndex = 1;
			//
			// label5
			//
			label5.AutoSize = true;
			label5.Location = new System.Drawing.Point(6, 27);
			label5.Name = "label5";
			label5.Size = new System.Drawing.Size(43, 13);
			label5.TabIndex = 0;
			label5.Text = "Server:";
			//
			// chkRemoteDB
			//
			chkRemoteDB.AutoSize = true;
			chkRemoteDB.Location = new System.Drawing.Point(5, 15);
			chkRemoteDB.Name = "chkRemoteDB";
			chkRemoteDB.Size = new System.Drawing.Size(468, 30);
			chkRemoteDB.TabIndex = 0;
			chkRemoteDB.Text = "Provide DB connection parameters: with this option,\nNS assemblies will not be lo" +
"aded, improving performance and lowering memory consumption.";
			chkRemoteDB.UseVisualStyleBackColor = true;
			chkRemoteDB.CheckedChanged += new System.EventHandler(chkRemoteDB_CheckedChanged);
			//
			// btnDiscoverDB
			//
			btnDiscoverDB.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
			btnDiscoverDB.Location = new System.Drawing.Point(413, 211);
			btnDiscoverDB.Name = "btnDiscoverDB";
			btnDiscoverDB.Size = new System.Drawing.Size(72, 24);
			btnDiscoverDB.TabIndex = 2;
			btnDiscoverDB.Text = "Discover";
			btnDiscoverDB.Click += new System.EventHandler(btnDiscoverDB_Click);
			//
			// btnTryRemoteDB
			//
			btnTryRemoteDB.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
			btnTryRemoteDB.Location = new System.Drawing.Point(491, 211);
			btnTryRemoteDB.Name = "btnTryRemoteDB";
			btnTryRemoteDB.Size = new System.Drawing.Size(72, 24);
			btnTryRemoteDB.TabIndex = 2;
			btnTryRemoteDB.Text = "Try";
			btnTryRemoteDB.Click += new System.EventHandler(btnTryRemoteDB_Click);
			//
			// OptionsForm
			//
			AutoScaleBaseSize = new System.Drawing.Size(5, 14);
			ClientSize = new System.Drawing.Size(624, 382);
			Controls.Add(tabCtl);
			Controls.Add(cancelButton);
			Controls.Add(okButton);
			Controls.Add(buttonRegisterShell);
			Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			Icon = (System.Drawing.Icon)resources.GetObject("$this.Icon");
			LastNormalPosition = new System.Drawing.Rectangle(15, 15, 640, 420);
			Location = new System.Drawing.Point(0, 0);
			MinimumSize = new System.Drawing.Size(640, 420);
			Name = "OptionsForm";
			ShowInTaskbar = false;
			StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			Text = "Log Options";
			tabCtl.ResumeLayout(false);
			tabNS.ResumeLayout(false);
			tabNS.PerformLayout();
			grpSeverityStreams.ResumeLayout(false);
			grpSeverityStreams.PerformLayout();
			grpLogSeverities.ResumeLayout(false);
			grpLogSeverities.PerformLayout();
			tabColors.ResumeLayout(false);
			tabColors.PerformLayout();
			tabSettings.ResumeLayout(false);
			tabSettings.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(numRecentFiles)).EndInit();
			((System.ComponentModel.ISupportInitialize)(numRecentDays)).EndInit();
			((System.ComponentModel.ISupportInitialize)(numLimitEntryPreview)).EndInit();
			((System.ComponentModel.ISupportInitialize)(numParseThreads)).EndInit();
			((System.ComponentModel.ISupportInitialize)(numMaxEntries)).EndInit();
			tabDB.ResumeLayout(false);
			tabDB.PerformLayout();
			groupRemoteDB.ResumeLayout(false);
			groupRemoteDB.PerformLayout();
			ResumeLayout(false);
		}

		#endregion Methods - Private

		#region Properties - Public

		/// <summary>
		/// The getter ORs one flag per checked box. The setter checks each box whose flag is
		/// present and clears the others. For Errors|Warnings, only those two boxes end up checked.
		/// </summary>
		public PriorityFilter PriorityFilter
		{
			get
			{
				// Includes Debug. SeverityStreams below has no Debug bit.
				return (errorsCheck.Checked ? PriorityFilter.Errors : PriorityFilter.None) |
							 (warningsCheck.Checked ? PriorityFilter.Warnings : PriorityFilter.None) |
							 (informationalCheck.Checked ? PriorityFilter.Informational : PriorityFilter.None) |
							 (traceCheck.Checked ? PriorityFilter.Trace : PriorityFilter.None)|
							 (verboseCheck.Checked ? PriorityFilter.Verbose : PriorityFilter.None)|
               (debugCheck.Checked ? PriorityFilter.Debug : PriorityFilter.None);
			}
			set
			{
				errorsCheck.Checked = (value & PriorityFilter.Errors) != 0;
				warningsCheck.Checked = (value & PriorityFilter.Warnings) != 0;
				informationalCheck.Checked = (value & PriorityFilter.Informational) != 0;
				traceCheck.Checked = (value & PriorityFilter.Trace) != 0;
				verboseCheck.Checked = (value & PriorityFilter.Verbose) != 0;
        debugCheck.Checked = (value & PriorityFilter.Debug) != 0;
      }
		}

		/// <summary>
		/// Same mapping as PriorityFilter but over the stream boxes. A Debug bit passed to the
		/// setter is ignored, and the getter never sets it.
		/// </summary>
		public PriorityFilter SeverityStreams
		{
			get
			{
				return (chkStreamError.Checked ? PriorityFilter.Errors : PriorityFilter.None) |
							 (chkStreamWarning.Checked ? PriorityFilter.Warnings : PriorityFilter.None) |
							 (chkStreamInfo.Checked ? PriorityFilter.Informational : PriorityFilter.None) |
							 (chkStreamTrace.Checked ? PriorityFilter.Trace : PriorityFilter.None)|
							 (chkStreamVerbose.Checked ? PriorityFilter.Verbose : PriorityFilter.None);
			}
			set
			{
				chkStreamError.Checked = (value & PriorityFilter.Errors) != 0;
				chkStreamWarning.Checked = (value & PriorityFilter.Warnings) != 0;
				chkStreamInfo.Checked = (value & PriorityFilter.Informational) != 0;
				chkStreamTrace.Checked = (value & PriorityFilter.Trace) != 0;
				chkStreamVerbose.Checked = (value & PriorityFilter.Verbose) != 0;
			}
		}

		#endregion Properties - Public

		#region Properties - Private

		/// <summary>
		/// These properties read and write the pickers directly. Setting one does not redraw the
		/// preview by itself.
		/// </summary>
		private Color MainColor
		{
			get { return btnDescription.Color; }
			set { btnDescription.Color = value; }
		}

		private Color DetailsColor
		{
			get { return btnDetails.Color; }
			set { btnDetails.Color = value; }
		}

		private Color BackgroundColor
		{
			get { return backColor.Color; }
			set { backColor.Color = value; }
		}
		/// <summary>
		/// The connection fields are editable only while the remote database option is checked. The
		/// designer starts the group disabled.
		/// </summary>
		private void chkRemoteDB_CheckedChanged(object sender, EventArgs e)
		{
			groupRemoteDB.Enabled = chkRemoteDB.Checked;
		}

		/// <summary>
		/// The setter checks exactly one radio for each of the three known types.
		/// </summary>
		EAccessCredentialsType CredentialsType
		{
			get
			{
				// CurrentUser takes precedence. When neither the current-user nor the Windows
				// option is checked, the type is SQL.
				if (rbUserCurrent.Checked) return EAccessCredentialsType.CurrentUser;
				return rbUserWindows.Checked ? EAccessCredentialsType.ImpersonateAs : EAccessCredentialsType.SQL;
			}
			set
			{
				rbUserCurrent.Checked = value == EAccessCredentialsType.CurrentUser;
				rbUserWindows.Checked = value == EAccessCredentialsType.ImpersonateAs;
				rbUserSql.Checked = value == EAccessCredentialsType.SQL;
			}
		}
		/// <summary>
		/// Writes into the shared DBSupport.Credentials. SaveSettings and BuildConnectionString
		/// both call this before reading the credentials.
		/// </summary>
		void Ui2Credentials()
		{
			// Login and password are stored trimmed.
			Credentials.Set(CredentialsType, edLogin.Text.Trim(), edPassword.Text.Trim());
		}
		/// <summary>
		/// Reverse of Ui2Credentials. The login box gets FullName rather than User.
		/// </summary>
		void Credentials2Ui()
		{
			CredentialsType = Credentials.Type;
			edLogin.Text = Credentials.FullName;
			edPassword.Text = Credentials.Password;
		}
		/// <summary>
		/// Builds a SQL Server connection string from the boxes and the shared credentials.
		/// ShowOptions calls it with (false, false) and returns empty on a blank field. The Try
		/// button calls it with (true, true), which throws on a blank field and opens a real
		/// connection.
		/// </summary>
		string BuildConnectionString(bool tryConnect, bool doThrow)
		{
			string dataSource = edServer.Text.Trim();
			if (string.IsNullOrEmpty(dataSource))
			{
				if(doThrow) throw new InvalidOperationException("Server field is empty");
				return string.Empty;
			}
			string catalog = edCatalog.Text.Trim();
			if(string.IsNullOrEmpty(catalog))
			{
				if(doThrow) throw new InvalidOperationException("Database field is empty");
				return string.Empty;
			}
			// Credentials are refreshed from the boxes only after both required fields pass. An
			// empty server or database returns an empty string, or throws when doThrow is set.
			Ui2Credentials();
			SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder();
			builder.DataSource = dataSource;
			builder.InitialCatalog = catalog;
			// This application name also appears in the string built by
			// DiscoverDatabaseConnectionString.
			builder.ApplicationName = "LogViewer2";
			// SQL authentication is used only for the SQL type with a non-empty user. Every other
			// case uses integrated security, and the account comes from the impersonation applied
			// when connecting.
			if (Credentials.Type == EAccessCredentialsType.SQL && !string.IsNullOrEmpty(Credentials.User))
			{
				builder.IntegratedSecurity = false;
				builder.UserID = Credentials.FullName;
				builder.Password = Credentials.Password;
			}
			else
			{
				builder.IntegratedSecurity = true;
			}
			// Without tryConnect this string is returned unchanged at the end.
			string str = builder.ConnectionString;
			if (tryConnect)
			{
				// Impersonation wraps Open so integrated security runs as the chosen Windows
				// account.
				using(Credentials.Impersonate())
				{
					using(SqlConnection connection = new SqlConnection(str))
					{
						connection.Open();
						// After Open, SqlConnection.ConnectionString drops the password unless
						// Persist Security Info is set, so this can differ from the builder
						// string.
						return connection.ConnectionString;
					}
				}
			}
			return (str);
		}

		/// <summary>
		/// Any failure, including the blank-field messages from BuildConnectionString and
		/// connection errors, is shown with its message text.
		/// </summary>
		private void btnTryRemoteDB_Click(object sender, EventArgs e)
		{
			try
			{
				BuildConnectionString(true, true);
				// The success message uses the untrimmed server box text.
				MessageBox.Show(this, "Conection to " + edServer.Text + " succeeded.", "Info", MessageBoxButtons.OK, MessageBoxIcon.Information);
			}
			catch (Exception ex)
			{
				MessageBox.Show(this, ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			finally
			{
				UpdateButtons();
			}
		}

		/// <summary>
		/// Discovers database parameters form registry ns
		/// </summary>
		/// <param name="catalog">catalog value</param>
		/// <returns>Server name value</returns>
		internal static string DiscoverDatabaseParameters(out string catalog)
		{
			// The DSN is split on ';' and then '='. Parts without '=' are skipped, keys match
			// case-insensitively, and a later duplicate key wins. "Server=h;Database=d" yields
			// server "h" and catalog "d". A missing value yields two empty strings.
			string[] parameters = RegistryOps.GetString(@"SOFTWARE\Brareza\eXpress\Notification Server\DBDsn", string.Empty).Split(';');
			string server = string.Empty;
			catalog = string.Empty;
			foreach (string parameter in parameters)
			{
				string[] pair = parameter.Split('=');
				// Only the first two parts are used, so "Server=a=b" yields server "a".
				if (pair.Length > 1)
				{
					string name = pair[0].Trim();
					string value = pair[1].Trim();
					switch (name.ToUpper())
					{
						case "SERVER":
							server = value;
							break;

						case "DATABASE":
							catalog = value;
							break;
					}
				}
			}
			return server;
		}
		
		/// <summary>
		/// Returns an integrated-security string with the same application name as
		/// BuildConnectionString. It does not use the credentials or the form's boxes.
		/// </summary>
		internal static string DiscoverDatabaseConnectionString()
		{
			try
			{
				string database;
				string server = DiscoverDatabaseParameters(out database);
				if (!string.IsNullOrEmpty(server) && !string.IsNullOrEmpty(database))
				{
					// Both values are required. A missing value or any exception gives an empty
					// string.
					return "Data Source=" + server + ";Initial Catalog="+database+";Integrated Security=True;Application Name=LogViewer2";
				}
			}
			// ReSharper disable once EmptyGeneralCatchClause
			catch
			{
			}
			return string.Empty;
		}
		/// <summary>
		/// Offers the registry values to the user. Only after Yes are the server and database boxes
		/// filled. Login, password and credential type are left untouched.
		/// </summary>
		private void btnDiscoverDB_Click(object sender, EventArgs e)
		{
			try
			{
				string database;
				string server = DiscoverDatabaseParameters(out database);
				if (string.IsNullOrEmpty(server) || string.IsNullOrEmpty(database))
				{
					MessageBox.Show(this, "Unable to find NS DB registry values", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
					return;
				}
				if(MessageBox.Show(this, "Server: "+server+"\nDatabase: "+database+"\n\nDo you want to use these values?", "Warning", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes)return;	
				edServer.Text = server;
				edCatalog.Text = database;
				// Focus goes to the login box because login and password are the remaining inputs
				// before Try.
				edLogin.Focus();
				MainForm.ShowBalloonTip("Provide login and password"+
																"\nand try connection.");
			}
			catch (Exception ex)
			{
				MessageBox.Show(this, ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			finally
			{
				UpdateButtons();
			}
		}
		#endregion Properties - Private

		private void chkOverrideLogFolder_CheckStateChanged(object sender, EventArgs e)
		{
			// The folder box is editable only while override is checked.
			edLogFolder.Enabled = chkOverrideLogFolder.Checked;
			// The box starts read-only from the designer. This keeps ReadOnly as the inverse of
			// Enabled.
			edLogFolder.ReadOnly = !edLogFolder.Enabled;
		}

		/// <summary>
		/// All three credential radios share this handler, so any change refreshes the login and
		/// password enabled state.
		/// </summary>
		private void rbUserCurrent_CheckedChanged(object sender, EventArgs e)
		{
			UpdateButtons();
		}

		/// <summary>
		/// Re-checking the other box raises its own handler, which finds one box checked and does
		/// nothing more.
		/// </summary>
		private void chkRecentFiles_CheckedChanged(object sender, EventArgs e)
		{
			try
			{
				// At least one recent-file limit stays enabled. Unchecking the last one re-checks
				// the other.
				if(!chkRecentDays.Checked && !chkRecentFiles.Checked)chkRecentDays.Checked = true;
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

		private void chkRecentDays_CheckedChanged(object sender, EventArgs e)
		{
			try
			{
				// Mirror of the files handler: unchecking the last limit re-checks the files
				// limit.
				if(!chkRecentDays.Checked && !chkRecentFiles.Checked)chkRecentFiles.Checked = true;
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
		/// Raised by user selection and also by LoadSettings when it assigns SelectedIndex.
		/// </summary>
		private void cbxSeverity_SelectedIndexChanged(object sender, EventArgs e)
		{
			try
			{
				// Changing the sync mode writes LogMonitor.SyncSeverities immediately, before OK
				// or Cancel.
				LogMonitor.SyncSeverities = (ESeveritySynchronization)cbxSeverity.SelectedIndex;
				// The severity boxes are reloaded from the newly selected source, which replaces
				// any unsaved ticks.
				PriorityFilter = RegistrySeverities.WithDebug(MainForm.CaptureDebug);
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
		/// Reads the severities for the current sync mode. Both uses the in-memory NsLogOptions
		/// with Debug set from CaptureDebug. Server and Agent read a registry number. Any other
		/// mode gives None.
		/// </summary>
		static PriorityFilter RegistrySeverities
		{
			get
			{
				PriorityFilter res = PriorityFilter.None;
				switch(LogMonitor.SyncSeverities)
				{
						case ESeveritySynchronization.Both:
						// NsLogOptions is stored without Debug, so WithDebug adds Debug back
						// according to CaptureDebug.
						res = LogMonitor.NsLogOptions.WithDebug(MainForm.CaptureDebug);
						break;
					case ESeveritySynchronization.Server:
						// The raw registry number is cast straight to PriorityFilter, so its bits
						// must match the enum's flags.
						res = (PriorityFilter)RegistryOps.GetValue(@"SOFTWARE\Brareza\eXpress\Event Logging\LogFile\Severity", 0, 5);
						break;
					case ESeveritySynchronization.Agent:
						res = (PriorityFilter)RegistryOps.GetValue(@"SOFTWARE\Brareza\Brareza Agent\Event Logging\LogFile\Severity", 0, 5);
						break;
				}
				return res;
			}
		}

		/// <summary>
		/// Each colour handler stores the picked colour and then redraws the whole sample through
		/// Preview.
		/// </summary>
		private void btnDescription_Changed(Color color)
		{
			try
			{
				MainColor = color;
				Preview();
			}
			catch (Exception ex)
			{
				ShowException(ex);
			}
		}

		private void btnDetails_Changed(Color color)
		{
			try
			{
				// Only the details range of the sample changes colour. The message range keeps
				// MainColor.
				DetailsColor = color;
				Preview();
			}
			catch (Exception ex)
			{
				ShowException(ex);
			}
		}

		private void backColor_Changed(Color color)
		{
			try
			{
				// The background applies to the whole preview box on the next Preview.
				BackgroundColor = color;
				Preview();
			}
			catch (Exception ex)
			{
				ShowException(ex);
			}
		}
	}
}
