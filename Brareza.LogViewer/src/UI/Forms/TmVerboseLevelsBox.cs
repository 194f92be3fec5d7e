/*
 * A modeless dialog that shows one VerboseLevelControl per task-management logging setting,
 * grouped on three tabs, where the user can load, bulk-set and store those levels. Only one
 * instance can be open at a time: Show creates it or raises it, and OnClosed releases it.
 * LoadSettings and Apply both use Collect to walk the control tree and call Read or Write on each
 * VerboseLevelControl found. The Apply button writes and then reloads. The track bar pushes one
 * value onto the controls of the selected tab.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using Brareza.LogViewer.Settings;
using Brareza.LogViewer.UI.Controls;
using Brareza.LogViewer.Utility;



namespace Brareza.LogViewer.UI.Forms {

	/// <summary>
	/// Window for viewing/changing TM extended settings (verbosity, etc...)
	/// </summary>
	public class TmVerboseLevelsBox : DialogBase {

		/// <summary>
		/// Holds the open dialog, or null when none is open; Show sets it and OnClosed clears it.
		/// </summary>
		static TmVerboseLevelsBox _instance;
		/// <summary>
		/// Caches SmpAPI.IsOrion; stays null until IsApplicable is first read, after which it is
		/// not queried again.
		/// </summary>
		static bool? _applicable;
	
		public TmVerboseLevelsBox() {
			
			InitializeComponent();
		}
		
		
		internal static bool IsShown {
			get { return _instance != null; }
		}
		//
		// Show or bring to top
		static internal void Show() {
			// A second call raises the existing window instead of opening another.
			if ( _instance != null ) {
				_instance.BringToFront();
				return;
			}
			_instance = new TmVerboseLevelsBox();
			// Shown modeless with the main form as owner, so the caller is not blocked.
			_instance.Show( MainForm.Instance );
		}

		protected override void OnClosed( System.EventArgs e ) {
			// Clearing the reference lets the next Show build a fresh dialog.
			_instance = null;
			base.OnClosed( e );
		}


		internal static bool IsApplicable {
			get {
				if ( !_applicable.HasValue ) {
					_applicable = SmpAPI.IsOrion;
				}
				return _applicable.Value;
			}
		}
				
		
		public override void LoadSettings( SettingsAccessHelper set, ELoadSaveMode mo ) {
			base.LoadSettings( set, mo );
			if ( mo.IsSettings() ) {

				// Collect returns null when no VerboseLevelControl exists, hence the check.
				var ch = Collect(tabCtl, null);
				if ( ch != null )
					foreach ( VerboseLevelControl c in ch) c.Read();
			}
		}

		
		void Apply() {
			
			var collect = Collect( tabCtl, null);
			if ( collect != null )
				foreach ( VerboseLevelControl col in collect ) col.Write();
		}

		public override void SaveSettings( SettingsAccessHelper set, ELoadSaveMode mo ) {
			// On save, values are written only if the dialog ended with OK; closing through the
			// Close button skips Apply.
			if ( mo.IsSettings() && DialogResult == System.Windows.Forms.DialogResult.OK ) {
				Apply();
			}
			base.SaveSettings( set, mo );
		}


		void btnOK_Click( object sender, System.EventArgs e ) {
			try {
				Apply();
				// Reloading after the write makes each control show what was stored.
				LoadSettings( ProjectSettings.Settings, ELoadSaveMode.Settings );
			}
			catch (System.Exception ex) {
				ShowException( ex );
			}
		}
		
		void btnCancel_Click( object sender, System.EventArgs e ) {
			try {
				DialogResult = System.Windows.Forms.DialogResult.Cancel;
				Close();
			}
			catch (System.Exception ex) {
				ShowException( ex );
			}
		}

		/// <summary>
		/// Searches depth first, creating the set only on the first match and passing it through
		/// the recursive calls. The result is therefore null when nothing is found. The children of
		/// a VerboseLevelControl are not searched. Example: tabCtl, then tabCommon, then layServer
		/// yields a set of four controls.
		/// </summary>
		static HashSet<VerboseLevelControl> Collect( Control parent, HashSet<VerboseLevelControl> container ) {
			foreach ( Control c in parent.Controls ) {
				var tm = c as VerboseLevelControl;
 
				if ( tm != null ) {
					if ( container == null ) container = new HashSet<VerboseLevelControl>();
					container.Add(tm);
				}
				else {
					container = Collect(c, container);
				}
			}
			return container;
		}

		/// <summary>
		/// Copies the track bar position (0 to 3, from Maximum 3 and the default Minimum) into the
		/// controls on the selected tab only; other tabs keep their values.
		/// </summary>
		void trackTab_ValueChanged( object sender, System.EventArgs e ) {
			try {
				var tp = tabCtl.SelectedTab;
				if ( tp == null ) return; 

				var setts = Collect( tp, null);
				if ( setts != null && setts.Count > 0 )
					foreach ( VerboseLevelControl set in setts ) {
						set.Value = trackTab.Value;
					}
			}
			catch (System.Exception ex) {
				ShowException( ex );
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing) {
			if(disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose( disposing );
		}
		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TmVerboseLevelsBox));
			this.btnCancel = new System.Windows.Forms.Button();
			this.btnOK = new System.Windows.Forms.Button();
			this.tabCtl = new System.Windows.Forms.TabControl();
			this.tabCommon = new System.Windows.Forms.TabPage();
			this.layServer = new System.Windows.Forms.TableLayoutPanel();
			this.levTmTaskStatusReporting = new Brareza.LogViewer.UI.Controls.VerboseLevelControl();
			this.levTmTaskExecution = new Brareza.LogViewer.UI.Controls.VerboseLevelControl();
			this.levTmServerSide = new Brareza.LogViewer.UI.Controls.VerboseLevelControl();
			this.tabClient = new System.Windows.Forms.TabPage();
			this.layClient = new System.Windows.Forms.TableLayoutPanel();
			this.levTmClientTaskServer = new Brareza.LogViewer.UI.Controls.VerboseLevelControl();
			this.levTmClientRegistration = new Brareza.LogViewer.UI.Controls.VerboseLevelControl();
			this.levTmBaseClientTaskReporting = new Brareza.LogViewer.UI.Controls.VerboseLevelControl();
			this.levTmRemoteClientTaskQueue = new Brareza.LogViewer.UI.Controls.VerboseLevelControl();
			this.levTmRemoteClientTaskManager = new Brareza.LogViewer.UI.Controls.VerboseLevelControl();
			this.tabUtility = new System.Windows.Forms.TabPage();
			this.layUtility = new System.Windows.Forms.TableLayoutPanel();
			this.levTmTokens = new Brareza.LogViewer.UI.Controls.VerboseLevelControl();
			this.levTmSocketWatch = new Brareza.LogViewer.UI.Controls.VerboseLevelControl();
			this.levTmCaching = new Brareza.LogViewer.UI.Controls.VerboseLevelControl();
			this.levTmThreading = new Brareza.LogViewer.UI.Controls.VerboseLevelControl();
			this.levTmGc = new Brareza.LogViewer.UI.Controls.VerboseLevelControl();
			this.levTmGeneral = new Brareza.LogViewer.UI.Controls.VerboseLevelControl();
			this.trackTab = new System.Windows.Forms.TrackBar();
			this.levTmStatistics = new Brareza.LogViewer.UI.Controls.VerboseLevelControl();
			this.tabCtl.SuspendLayout();
			this.tabCommon.SuspendLayout();
			this.layServer.SuspendLayout();
			this.tabClient.SuspendLayout();
			this.layClient.SuspendLayout();
			this.tabUtility.SuspendLayout();
			this.layUtility.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.trackTab)).BeginInit();
			this.SuspendLayout();
			// 
			// btnCancel
			// 
			this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(417, 377);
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
			this.btnOK.Location = new System.Drawing.Point(336, 377);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(75, 23);
			this.btnOK.TabIndex = 8;
			this.btnOK.Text = "Apply";
			this.btnOK.UseVisualStyleBackColor = true;
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// tabCtl
			// 
			this.tabCtl.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.tabCtl.Controls.Add(this.tabCommon);
			this.tabCtl.Controls.Add(this.tabClient);
			this.tabCtl.Controls.Add(this.tabUtility);
			this.tabCtl.Location = new System.Drawing.Point(0, 3);
			this.tabCtl.Name = "tabCtl";
			this.tabCtl.SelectedIndex = 0;
			this.tabCtl.Size = new System.Drawing.Size(503, 368);
			this.tabCtl.TabIndex = 0;
			// 
			// tabCommon
			// 
			this.tabCommon.AutoScroll = true;
			this.tabCommon.Controls.Add(this.layServer);
			this.tabCommon.Location = new System.Drawing.Point(4, 22);
			this.tabCommon.Name = "tabCommon";
			this.tabCommon.Size = new System.Drawing.Size(495, 342);
			this.tabCommon.TabIndex = 0;
			this.tabCommon.Text = "Common";
			this.tabCommon.UseVisualStyleBackColor = true;
			// 
			// layServer
			// 
			this.layServer.AutoSize = true;
			this.layServer.ColumnCount = 1;
			this.layServer.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.layServer.Controls.Add(this.levTmStatistics, 0, 3);
			this.layServer.Controls.Add(this.levTmTaskStatusReporting, 0, 2);
			this.layServer.Controls.Add(this.levTmTaskExecution, 0, 1);
			this.layServer.Controls.Add(this.levTmServerSide, 0, 0);
			this.layServer.Dock = System.Windows.Forms.DockStyle.Top;
			this.layServer.Location = new System.Drawing.Point(0, 0);
			this.layServer.Name = "layServer";
			this.layServer.RowCount = 4;
			this.layServer.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.layServer.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.layServer.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.layServer.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.layServer.Size = new System.Drawing.Size(495, 274);
			this.layServer.TabIndex = 3;
			// 
			// levTmTaskStatusReporting
			// 
			this.levTmTaskStatusReporting.Dock = System.Windows.Forms.DockStyle.Top;
			this.levTmTaskStatusReporting.Label = "Task Status Reporting";
			this.levTmTaskStatusReporting.Location = new System.Drawing.Point(3, 145);
			this.levTmTaskStatusReporting.MinimumSize = new System.Drawing.Size(260, 60);
			this.levTmTaskStatusReporting.Name = "levTmTaskStatusReporting";
			this.levTmTaskStatusReporting.RegistryRoot = @"SOFTWARE\Brareza\TaskManagement\Logging\";
			this.levTmTaskStatusReporting.Setting = "TaskStatusReporting";
			this.levTmTaskStatusReporting.Size = new System.Drawing.Size(489, 60);
			this.levTmTaskStatusReporting.TabIndex = 10;
			this.levTmTaskStatusReporting.ToolTip = "TM verbosity for extended logging.";
			// 
			// levTmTaskExecution
			// 
			this.levTmTaskExecution.Dock = System.Windows.Forms.DockStyle.Top;
			this.levTmTaskExecution.Label = "Task Execution";
			this.levTmTaskExecution.Location = new System.Drawing.Point(3, 79);
			this.levTmTaskExecution.MinimumSize = new System.Drawing.Size(260, 60);
			this.levTmTaskExecution.Name = "levTmTaskExecution";
			this.levTmTaskExecution.RegistryRoot = @"HKLM:SOFTWARE\Brareza\TaskManagement\Logging\";
			this.levTmTaskExecution.Setting = "TaskExecution";
			this.levTmTaskExecution.Size = new System.Drawing.Size(489, 60);
			this.levTmTaskExecution.TabIndex = 9;
			this.levTmTaskExecution.ToolTip = "TM verbosity for extended logging.";
			// 
			// levTmServerSide
			// 
			this.levTmServerSide.Dock = System.Windows.Forms.DockStyle.Top;
			this.levTmServerSide.Label = "Server Side";
			this.levTmServerSide.Location = new System.Drawing.Point(3, 3);
			this.levTmServerSide.MinimumSize = new System.Drawing.Size(260, 60);
			this.levTmServerSide.Name = "levTmServerSide";
			this.levTmServerSide.Setting = "ServerTaskVerboseLevel";
			this.levTmServerSide.Size = new System.Drawing.Size(489, 70);
			this.levTmServerSide.TabIndex = 6;
			this.levTmServerSide.ToolTip = "Task Management verbosity for server-side operations.";
			// 
			// tabClient
			// 
			this.tabClient.AutoScroll = true;
			this.tabClient.Controls.Add(this.layClient);
			this.tabClient.Location = new System.Drawing.Point(4, 22);
			this.tabClient.Name = "tabClient";
			this.tabClient.Size = new System.Drawing.Size(495, 342);
			this.tabClient.TabIndex = 6;
			this.tabClient.Text = "Client Engine";
			this.tabClient.UseVisualStyleBackColor = true;
			// 
			// layClient
			// 
			this.layClient.AutoSize = true;
			this.layClient.ColumnCount = 1;
			this.layClient.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.layClient.Controls.Add(this.levTmClientTaskServer, 0, 0);
			this.layClient.Controls.Add(this.levTmClientRegistration, 0, 1);
			this.layClient.Controls.Add(this.levTmBaseClientTaskReporting, 0, 2);
			this.layClient.Controls.Add(this.levTmRemoteClientTaskQueue, 0, 3);
			this.layClient.Controls.Add(this.levTmRemoteClientTaskManager, 0, 4);
			this.layClient.Dock = System.Windows.Forms.DockStyle.Top;
			this.layClient.Location = new System.Drawing.Point(0, 0);
			this.layClient.Name = "layClient";
			this.layClient.RowCount = 6;
			this.layClient.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.layClient.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.layClient.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.layClient.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.layClient.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.layClient.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.layClient.Size = new System.Drawing.Size(495, 330);
			this.layClient.TabIndex = 6;
			// 
			// levTmClientTaskServer
			// 
			this.levTmClientTaskServer.Dock = System.Windows.Forms.DockStyle.Top;
			this.levTmClientTaskServer.Label = "Client Task Server";
			this.levTmClientTaskServer.Location = new System.Drawing.Point(3, 3);
			this.levTmClientTaskServer.MinimumSize = new System.Drawing.Size(260, 60);
			this.levTmClientTaskServer.Name = "levTmClientTaskServer";
			this.levTmClientTaskServer.RegistryRoot = @"HKLM:SOFTWARE\Brareza\TaskManagement\Logging\";
			this.levTmClientTaskServer.Setting = "ClientTaskServer";
			this.levTmClientTaskServer.Size = new System.Drawing.Size(489, 60);
			this.levTmClientTaskServer.TabIndex = 9;
			this.levTmClientTaskServer.ToolTip = "TM verbosity for extended logging.";
			// 
			// levTmClientRegistration
			// 
			this.levTmClientRegistration.Dock = System.Windows.Forms.DockStyle.Top;
			this.levTmClientRegistration.Label = "Client Registration";
			this.levTmClientRegistration.Location = new System.Drawing.Point(3, 69);
			this.levTmClientRegistration.MinimumSize = new System.Drawing.Size(260, 60);
			this.levTmClientRegistration.Name = "levTmClientRegistration";
			this.levTmClientRegistration.RegistryRoot = @"HKLM:SOFTWARE\Brareza\TaskManagement\Logging\";
			this.levTmClientRegistration.Setting = "ClientRegistration";
			this.levTmClientRegistration.Size = new System.Drawing.Size(489, 60);
			this.levTmClientRegistration.TabIndex = 5;
			this.levTmClientRegistration.ToolTip = "TM verbosity for extended logging.";
			// 
			// levTmBaseClientTaskReporting
			// 
			this.levTmBaseClientTaskReporting.Dock = System.Windows.Forms.DockStyle.Top;
			this.levTmBaseClientTaskReporting.Label = "Base Client Task Reporting";
			this.levTmBaseClientTaskReporting.Location = new System.Drawing.Point(3, 135);
			this.levTmBaseClientTaskReporting.MinimumSize = new System.Drawing.Size(260, 60);
			this.levTmBaseClientTaskReporting.Name = "levTmBaseClientTaskReporting";
			this.levTmBaseClientTaskReporting.RegistryRoot = @"HKLM:SOFTWARE\Brareza\TaskManagement\Logging\";
			this.levTmBaseClientTaskReporting.Setting = "BaseClientTaskReporting";
			this.levTmBaseClientTaskReporting.Size = new System.Drawing.Size(489, 60);
			this.levTmBaseClientTaskReporting.TabIndex = 5;
			this.levTmBaseClientTaskReporting.ToolTip = "TM verbosity for extended logging.";
			// 
			// levTmRemoteClientTaskQueue
			// 
			this.levTmRemoteClientTaskQueue.Dock = System.Windows.Forms.DockStyle.Top;
			this.levTmRemoteClientTaskQueue.Label = "Remote Client Task Queue";
			this.levTmRemoteClientTaskQueue.Location = new System.Drawing.Point(3, 201);
			this.levTmRemoteClientTaskQueue.MinimumSize = new System.Drawing.Size(260, 60);
			this.levTmRemoteClientTaskQueue.Name = "levTmRemoteClientTaskQueue";
			this.levTmRemoteClientTaskQueue.RegistryRoot = @"HKLM:SOFTWARE\Brareza\TaskManagement\Logging\";
			this.levTmRemoteClientTaskQueue.Setting = "RemoteClientTaskQueue";
			this.levTmRemoteClientTaskQueue.Size = new System.Drawing.Size(489, 60);
			this.levTmRemoteClientTaskQueue.TabIndex = 5;
			this.levTmRemoteClientTaskQueue.ToolTip = "TM verbosity for extended logging.";
			// 
			// levTmRemoteClientTaskManager
			// 
			this.levTmRemoteClientTaskManager.Dock = System.Windows.Forms.DockStyle.Top;
			this.levTmRemoteClientTaskManager.Label = "Remote Client Task Manager";
			this.levTmRemoteClientTaskManager.Location = new System.Drawing.Point(3, 267);
			this.levTmRemoteClientTaskManager.MinimumSize = new System.Drawing.Size(260, 60);
			this.levTmRemoteClientTaskManager.Name = "levTmRemoteClientTaskManager";
			this.levTmRemoteClientTaskManager.RegistryRoot = @"HKLM:SOFTWARE\Brareza\TaskManagement\Logging\";
			this.levTmRemoteClientTaskManager.Setting = "RemoteClientTaskManager";
			this.levTmRemoteClientTaskManager.Size = new System.Drawing.Size(489, 60);
			this.levTmRemoteClientTaskManager.TabIndex = 10;
			this.levTmRemoteClientTaskManager.ToolTip = "TM verbosity for extended logging.";
			// 
			// tabUtility
			// 
			this.tabUtility.AutoScroll = true;
			this.tabUtility.Controls.Add(this.layUtility);
			this.tabUtility.Location = new System.Drawing.Point(4, 22);
			this.tabUtility.Name = "tabUtility";
			this.tabUtility.Size = new System.Drawing.Size(495, 342);
			this.tabUtility.TabIndex = 7;
			this.tabUtility.Text = "Utility";
			this.tabUtility.UseVisualStyleBackColor = true;
			// 
			// layUtility
			// 
			this.layUtility.AutoSize = true;
			this.layUtility.ColumnCount = 1;
			this.layUtility.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.layUtility.Controls.Add(this.levTmTokens, 0, 5);
			this.layUtility.Controls.Add(this.levTmSocketWatch, 0, 4);
			this.layUtility.Controls.Add(this.levTmCaching, 0, 3);
			this.layUtility.Controls.Add(this.levTmThreading, 0, 2);
			this.layUtility.Controls.Add(this.levTmGc, 0, 1);
			this.layUtility.Controls.Add(this.levTmGeneral, 0, 0);
			this.layUtility.Dock = System.Windows.Forms.DockStyle.Top;
			this.layUtility.Location = new System.Drawing.Point(0, 0);
			this.layUtility.Name = "layUtility";
			this.layUtility.RowCount = 6;
			this.layUtility.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.layUtility.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.layUtility.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.layUtility.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.layUtility.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.layUtility.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.layUtility.Size = new System.Drawing.Size(478, 396);
			this.layUtility.TabIndex = 7;
			// 
			// levTmTokens
			// 
			this.levTmTokens.Dock = System.Windows.Forms.DockStyle.Top;
			this.levTmTokens.Label = "Tokens";
			this.levTmTokens.Location = new System.Drawing.Point(3, 333);
			this.levTmTokens.MinimumSize = new System.Drawing.Size(260, 60);
			this.levTmTokens.Name = "levTmTokens";
			this.levTmTokens.RegistryRoot = @"HKLM:SOFTWARE\Brareza\TaskManagement\Logging\";
			this.levTmTokens.Setting = "Tokens";
			this.levTmTokens.Size = new System.Drawing.Size(472, 60);
			this.levTmTokens.TabIndex = 11;
			this.levTmTokens.ToolTip = "TM verbosity for extended logging.";
			// 
			// levTmSocketWatch
			// 
			this.levTmSocketWatch.Dock = System.Windows.Forms.DockStyle.Top;
			this.levTmSocketWatch.Label = "Socket Watch";
			this.levTmSocketWatch.Location = new System.Drawing.Point(3, 267);
			this.levTmSocketWatch.MinimumSize = new System.Drawing.Size(260, 60);
			this.levTmSocketWatch.Name = "levTmSocketWatch";
			this.levTmSocketWatch.RegistryRoot = @"HKLM:SOFTWARE\Brareza\TaskManagement\Logging\";
			this.levTmSocketWatch.Setting = "SocketWatchThread";
			this.levTmSocketWatch.Size = new System.Drawing.Size(472, 60);
			this.levTmSocketWatch.TabIndex = 6;
			this.levTmSocketWatch.ToolTip = "TM verbosity for extended logging.";
			// 
			// levTmCaching
			// 
			this.levTmCaching.Dock = System.Windows.Forms.DockStyle.Top;
			this.levTmCaching.Label = "Caching";
			this.levTmCaching.Location = new System.Drawing.Point(3, 201);
			this.levTmCaching.MinimumSize = new System.Drawing.Size(260, 60);
			this.levTmCaching.Name = "levTmCaching";
			this.levTmCaching.RegistryRoot = @"HKLM:SOFTWARE\Brareza\TaskManagement\Logging\";
			this.levTmCaching.Setting = "Caching";
			this.levTmCaching.Size = new System.Drawing.Size(472, 60);
			this.levTmCaching.TabIndex = 5;
			this.levTmCaching.ToolTip = "TM verbosity for extended logging.";
			// 
			// levTmThreading
			// 
			this.levTmThreading.Dock = System.Windows.Forms.DockStyle.Top;
			this.levTmThreading.Label = "Threading";
			this.levTmThreading.Location = new System.Drawing.Point(3, 135);
			this.levTmThreading.MinimumSize = new System.Drawing.Size(260, 60);
			this.levTmThreading.Name = "levTmThreading";
			this.levTmThreading.RegistryRoot = @"HKLM:SOFTWARE\Brareza\TaskManagement\Logging\";
			this.levTmThreading.Setting = "ThreadPooling";
			this.levTmThreading.Size = new System.Drawing.Size(472, 60);
			this.levTmThreading.TabIndex = 5;
			this.levTmThreading.ToolTip = "TM verbosity for extended logging.";
			// 
			// levTmGc
			// 
			this.levTmGc.Dock = System.Windows.Forms.DockStyle.Top;
			this.levTmGc.Label = "Garbage Collect";
			this.levTmGc.Location = new System.Drawing.Point(3, 69);
			this.levTmGc.MinimumSize = new System.Drawing.Size(260, 60);
			this.levTmGc.Name = "levTmGc";
			this.levTmGc.RegistryRoot = @"HKLM:SOFTWARE\Brareza\TaskManagement\Logging\";
			this.levTmGc.Setting = "GarbageCollect";
			this.levTmGc.Size = new System.Drawing.Size(472, 60);
			this.levTmGc.TabIndex = 10;
			this.levTmGc.ToolTip = "NB! this one affects GC working mode.";
			// 
			// levTmGeneral
			// 
			this.levTmGeneral.Dock = System.Windows.Forms.DockStyle.Top;
			this.levTmGeneral.Label = "General";
			this.levTmGeneral.Location = new System.Drawing.Point(3, 3);
			this.levTmGeneral.MinimumSize = new System.Drawing.Size(260, 60);
			this.levTmGeneral.Name = "levTmGeneral";
			this.levTmGeneral.RegistryRoot = @"HKLM:SOFTWARE\Brareza\TaskManagement\Logging\";
			this.levTmGeneral.Setting = "General";
			this.levTmGeneral.Size = new System.Drawing.Size(472, 60);
			this.levTmGeneral.TabIndex = 10;
			this.levTmGeneral.ToolTip = "General TM verbosity";
			// 
			// trackTab
			// 
			this.trackTab.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.trackTab.AutoSize = false;
			this.trackTab.LargeChange = 1;
			this.trackTab.Location = new System.Drawing.Point(7, 377);
			this.trackTab.Maximum = 3;
			this.trackTab.Name = "trackTab";
			this.trackTab.Size = new System.Drawing.Size(318, 20);
			this.trackTab.TabIndex = 10;
			this.trackTab.TickStyle = System.Windows.Forms.TickStyle.None;
			this.trackTab.ValueChanged += new System.EventHandler(this.trackTab_ValueChanged);
			// 
			// levTmStatistics
			// 
			this.levTmStatistics.Dock = System.Windows.Forms.DockStyle.Top;
			this.levTmStatistics.Label = "Statistics";
			this.levTmStatistics.Location = new System.Drawing.Point(3, 211);
			this.levTmStatistics.MinimumSize = new System.Drawing.Size(260, 60);
			this.levTmStatistics.Name = "levTmStatistics";
			this.levTmStatistics.RegistryRoot = @"HKLM:SOFTWARE\Brareza\TaskManagement\Logging\";
			this.levTmStatistics.Setting = "Statistics";
			this.levTmStatistics.Size = new System.Drawing.Size(489, 60);
			this.levTmStatistics.TabIndex = 11;
			this.levTmStatistics.ToolTip = "TM verbosity for extended logging.";
			// 
			// TmVerboseLevelsBox
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(504, 412);
			this.CloseOnEscape = true;
			this.Controls.Add(this.trackTab);
			this.Controls.Add(this.tabCtl);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.btnCancel);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.LastNormalPosition = new System.Drawing.Rectangle(15, 15, 520, 450);
			this.Location = new System.Drawing.Point(0, 0);
			this.MinimumSize = new System.Drawing.Size(400, 380);
			this.Name = "TmVerboseLevelsBox";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "TM Extended Settings";
			this.tabCtl.ResumeLayout(false);
			this.tabCommon.ResumeLayout(false);
			this.tabCommon.PerformLayout();
			this.layServer.ResumeLayout(false);
			this.tabClient.ResumeLayout(false);
			this.tabClient.PerformLayout();
			this.layClient.ResumeLayout(false);
			this.tabUtility.ResumeLayout(false);
			this.tabUtility.PerformLayout();
			this.layUtility.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.trackTab)).EndInit();
			this.ResumeLayout(false);

		}

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.TabControl tabCtl;
		private System.Windows.Forms.TabPage tabCommon;
		private System.Windows.Forms.TabPage tabClient;
		private Brareza.LogViewer.UI.Controls.VerboseLevelControl levTmClientRegistration;
		private Brareza.LogViewer.UI.Controls.VerboseLevelControl levTmRemoteClientTaskQueue;
		private Brareza.LogViewer.UI.Controls.VerboseLevelControl levTmBaseClientTaskReporting;
		private System.Windows.Forms.TableLayoutPanel layClient;
		private System.Windows.Forms.TableLayoutPanel layServer;
		private System.Windows.Forms.TrackBar trackTab;
		private Brareza.LogViewer.UI.Controls.VerboseLevelControl levTmServerSide;
		private System.Windows.Forms.TabPage tabUtility;
		private System.Windows.Forms.TableLayoutPanel layUtility;
		private Brareza.LogViewer.UI.Controls.VerboseLevelControl levTmCaching;
		private Brareza.LogViewer.UI.Controls.VerboseLevelControl levTmThreading;
		private Brareza.LogViewer.UI.Controls.VerboseLevelControl levTmTokens;
		private Brareza.LogViewer.UI.Controls.VerboseLevelControl levTmGc;
		private Brareza.LogViewer.UI.Controls.VerboseLevelControl levTmSocketWatch;
		private Brareza.LogViewer.UI.Controls.VerboseLevelControl levTmTaskExecution;
		private Brareza.LogViewer.UI.Controls.VerboseLevelControl levTmTaskStatusReporting;
		private Brareza.LogViewer.UI.Controls.VerboseLevelControl levTmClientTaskServer;
		private Brareza.LogViewer.UI.Controls.VerboseLevelControl levTmRemoteClientTaskManager;
		private Brareza.LogViewer.UI.Controls.VerboseLevelControl levTmGeneral;
		private Brareza.LogViewer.UI.Controls.VerboseLevelControl levTmStatistics;
		#endregion
		internal static readonly string RegistryRoot = @"Software\Brareza\eXpress\Notification Server\";

	}
}
