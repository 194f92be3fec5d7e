/*
 * Hosts dialogs that share three services: running callbacks on the UI thread, persisting window
 * and recent-file state, and reporting errors. AsyncInvoke puts a callback in a locked queue and
 * posts a registered window message. WndProc takes one queued item per message and dispatches it
 * by delegate type. OnLoad reads settings from ProjectSettings under per-dialog paths built by DSP
 * and RSP, and OnClosing writes them back. Subclasses extend the LoadSettings/SaveSettings
 * overloads that take a SettingsAccessHelper, and UpdateButtons. The file-dialog methods import,
 * export, load or save whole settings files.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Xml;

using Brareza.LogViewer.Constructs;
using Brareza.LogViewer.Framework;
using Brareza.LogViewer.Settings;
using Brareza.LogViewer.Utility;
using Brareza.Profiling.Threading;

using Action = System.Action;
using Brareza.Diagnostics.Utility;

namespace Brareza.LogViewer.UI.Forms
{
	public class DialogBase : Form
	{
		/// <summary>
		/// One queued callback and its arguments, created by AsyncInvoke and consumed by WndProc on
		/// the UI thread.
		/// </summary>
		private class AsyncInvokeMessage
		{
			public Delegate method;
			public object[] args;
		}

		private string _dataFolder = string.Empty;
		private string _dsp;
		private string _mName;

		/// <summary>
		/// Shared between posting threads and the UI thread, so every access locks on the queue
		/// itself; the capacity of 10 is only initial.
		/// </summary>
		private readonly Queue<AsyncInvokeMessage> _asyncQueue = new Queue<AsyncInvokeMessage>(10);
		/// <summary>
		/// Holds a value only while a window exists: set in OnHandleCreated or by HWnd, and cleared
		/// in OnHandleDestroyed; WindowCreated tests it.
		/// </summary>
		protected HandleRef? _hwnd;

		/// <summary>
		/// Message id that WndProc treats as the signal to run one queued callback.
		/// </summary>
		private readonly int _asyncCallbackMessage = Win32.RegisterWindowMessage("LV2_DialogBase_CallbackMessage");
		/// <summary>
		/// Mode passed by OnLoad when the dialog first reads its settings.
		/// </summary>
		internal ELoadSaveMode LoadMode = ELoadSaveMode.All;

		/// <summary>
		/// Updated by OnMove and OnResize only in the Normal window state, so it keeps the restored
		/// bounds while the form is minimized or maximized.
		/// </summary>
		public Rectangle LastNormalPosition { get; set; }

		#region Dialog Helper API

		public static bool IsControlDown
		{
			get { return (ModifierKeys & Keys.Control) != 0; }
		}

		public static bool IsShiftDown
		{
			get { return (ModifierKeys & Keys.Shift) != 0; }
		}

		public static bool IsAltDown
		{
			get { return (ModifierKeys & Keys.Alt) != 0; }
		}

		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public virtual string FileName { get; set; }

		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public virtual string RecentDirectory { get; set; }

		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public virtual string RecentExtension { get; set; }

		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public virtual int RecentFilter { get; set; }

		[DefaultValue(false), Category("HIT.Behavior")]
		public bool CloseOnEscape { get; set; }

		[Category("HIT.Behavior")]
		public string DialogName
		{
			get
			{
				// Defaults lazily to the runtime type name, so each subclass gets its own key;
				// assigning null brings the default back.
				if (_mName == null)
				{
					_mName = GetType().Name;
				}
				return _mName;
			}
			set { _mName = value; }
		}

		[Browsable(false)]
		public string DialogSettingsPath
		{
			// With no explicit path, a dialog named FeedsForm gets "/dialogs/FeedsForm".
			get { return _dsp ?? "/dialogs/" + DialogName; }
			set { _dsp = value; }
		}

		/// <summary>
		/// For example DSP("window") gives "/dialogs/FeedsForm/window"; DSP(string.Empty) gives the
		/// dialog's root path with a trailing slash.
		/// </summary>
		public string DSP(string s)
		{
			return DialogSettingsPath + "/" + s;
		}

		public string RSP(string s)
		{
			// Keyed on DialogName, not DialogSettingsPath, so overriding the settings path does
			// not move the recent-file entries.
			return "/recent/" + DialogName + "/" + s;
		}

		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public virtual string DataFolder
		{
			get { return StringOps.Choose(_dataFolder, ProjectSettings.StartupPath); }
			set { _dataFolder = value; }
		}

		public HandleRef HWnd
		{
			get
			{
				// Reading Handle creates the window if it does not exist yet, so HWnd can force
				// creation while WindowCreated never does.
				if (!_hwnd.HasValue)
				{
					_hwnd = new HandleRef(this, Handle);
				}
				return _hwnd.Value;
			}
		}

		public bool WindowCreated
		{
			get { return _hwnd.HasValue; }
		}

		protected override void OnHandleDestroyed(EventArgs e)
		{
			_hwnd = null;
			base.OnHandleDestroyed(e);
		}

		protected override void OnHandleCreated(EventArgs e)
		{
			_hwnd = new HandleRef(this, Handle);
			base.OnHandleCreated(e);
		}

		private static void InvokeMarshaledCallback(AsyncInvokeMessage tme)
		{
			// Known delegate types are called directly and anything else falls back to
			// DynamicInvoke. An EventHandler with no args gets its own Target as sender; with one
			// arg, that arg is the sender; with two, the second is cast to EventArgs. WaitCallback
			// needs at least one arg.
			if (tme.method is Action)
			{
				((Action)tme.method)();
			}
			else if (tme.method is EventHandler)
			{
				if (tme.args == null || tme.args.Length < 1)
				{
					((EventHandler)tme.method)(tme.method.Target, EventArgs.Empty);
				}
				else if (tme.args.Length < 2)
				{
					((EventHandler)tme.method).Invoke(tme.args[0], EventArgs.Empty);
				}
				else
				{
					((EventHandler)tme.method).Invoke(tme.args[0], (EventArgs)tme.args[1]);
				}
			}
			else if (tme.method is MethodInvoker)
			{
				((MethodInvoker)tme.method)();
			}
			else if (tme.method is WaitCallback)
			{
				((WaitCallback)tme.method)(tme.args[0]);
			}
			else
			{
				// DynamicInvoke wraps exceptions from the callback in TargetInvocationException,
				// and nothing here catches them, so they leave WndProc.
				tme.method.DynamicInvoke(tme.args);
			}
		}

		protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
		{
			// Escape closes the form with Cancel when it is modal or CloseOnEscape is set;
			// returning true consumes the key.
			if (keyData == Keys.Escape && (Modal || CloseOnEscape))
			{
				DialogResult = DialogResult.Cancel;
				Close();
				return true;
			}
			return base.ProcessCmdKey(ref msg, keyData);
		}

		protected override void WndProc(ref Message m)
		{
			if (m.Msg == _asyncCallbackMessage)
			{
				AsyncInvokeMessage tme;
				lock (_asyncQueue)
				{
					// Each AsyncInvoke enqueues one item and posts one message, so one dequeue per
					// message keeps them in step; an empty queue is tolerated.
					tme = _asyncQueue.Count > 0 ? _asyncQueue.Dequeue() : null;
				}
				if (tme != null)
				{
					InvokeMarshaledCallback(tme);
				}
			}
			// The message is still passed to the base handler after dispatch.
			base.WndProc(ref m);
		}

		public void AsyncInvoke(Delegate d, params object[] args)
		{
			// Calls made before the handle exists or after it is destroyed are dropped without
			// notice.
			if (!WindowCreated)
			{
				return;
			}
			lock (_asyncQueue)
			{
				var tme = new AsyncInvokeMessage { method = d, args = args };
				_asyncQueue.Enqueue(tme);
				// Posting inside the lock keeps the message order matching the queue order;
				// PostMessage returns at once and the callback runs later on the UI thread.
				Win32.PostMessage(HWnd, _asyncCallbackMessage, IntPtr.Zero, IntPtr.Zero);
			}
		}

		/// <summary>
		/// Hides Control.BeginInvoke and routes through the same queue, returning nothing to wait
		/// on.
		/// </summary>
		public void BeginInvoke(Delegate d, params object[] args)
		{
			AsyncInvoke(d, args);
		}

		public static DialogBase AsyncTarget(Control from)
		{
			// Walks up the parent chain, and for each form walks its owner chain, returning the
			// first DialogBase found. A null or unattached control falls back to
			// MainForm.Instance.
			for (Control ctl = from; ctl != null; ctl = ctl.Parent)
			{
				Form frm = ctl.FindForm();
				if (frm != null)
				{
					for (Form f = frm; f != null; f = f.Owner)
					{
						var dl = f as DialogBase;
						if (dl != null)
						{
							return dl;
						}
					}
				}
			}
			return MainForm.Instance;
		}

		public static void UiInvoke(Delegate d, params object[] args)
		{
			// Prefers the static ActiveBox if its window exists; otherwise the main form runs the
			// callback.
			DialogBase ab = ActiveBox;
			if (ab != null && ab.WindowCreated)
			{
				ab.AsyncInvoke(d, args);
				return;
			}
			MainForm.Instance.AsyncInvoke(d, args);
		}

		#endregion

		#region Form Related API

		public bool IsActive { get; set; }

		public static DialogBase ActiveBox { get; protected set; }

		protected override void OnActivated(EventArgs e)
		{
			IsActive = true;
			base.OnActivated(e);
		}

		protected override void OnDeactivate(EventArgs e)
		{
			IsActive = false;
			base.OnDeactivate(e);
		}

		public static Control GetFocusControl(Control ctl)
		{
			// Recurses through nested containers' ActiveControl to reach the innermost focused
			// control; a null at any level is returned as is.
			if (ctl != null && ctl is ContainerControl)
			{
				return GetFocusControl((ctl as ContainerControl).ActiveControl);
			}
			return ctl;
		}

		public Control FocusControl
		{
			get { return GetFocusControl(ActiveControl); }
		}

		#endregion

		#region Settings API

		public virtual string SettingsFileFilter
		{
			get { return "LogViewer Settings|*.lv2|All files|*.*"; }
		}

		/// <summary>
		/// Copies the dialog's whole subtree from the file into ProjectSettings and then loads from
		/// ProjectSettings, so the loaded values also stay in the project settings. Errors are
		/// shown, not thrown.
		/// </summary>
		public virtual void LoadSettings(string sFileName, ELoadSaveMode mo)
		{
			try
			{
				using (var set = new SettingsAccessHelper(sFileName))
				{
					XmlNode sp = ProjectSettings.ValueNode(DSP(string.Empty), true);
					XmlNode fp = set.ValueNode(DSP(string.Empty), true);
					sp.InnerXml = fp.InnerXml;
				}

				LoadSettings(ProjectSettings.Settings, mo);
			}
			catch (Exception ex)
			{
				ShowException(ex);
			}
		}

		/// <summary>
		/// Unlike the loading overload this has no catch, so failures reach the caller.
		/// </summary>
		public virtual void SaveSettings(string sFileName, ELoadSaveMode mo)
		{
			using (var set = new SettingsAccessHelper(sFileName))
			{
				SaveSettings(set, mo);
				set.SaveSettings();
			}
		}

		public void ImportApplicationSettings(bool restart)
		{
			try
			{
				using (var fd = new OpenFileDialog())
				{
					fd.Filter = SettingsFileFilter;
					fd.InitialDirectory = RecentDirectory;
					if (fd.ShowDialog(this) != DialogResult.OK)
					{
						return;
					}

					RecentDirectory = Path.GetDirectoryName(fd.FileName);
					RecentFilter = fd.FilterIndex;
					// The settings file is overwritten before the restart is attempted; if Clone
					// fails, the exception is shown and this process keeps running with the copied
					// file in place.
					File.Copy(fd.FileName, ProjectSettings.Settings.FileName, true);
					ProjectSettings.Settings.Unsaveable = true;

					MainForm.ShowBalloonTip("Settings imported, restart pending.");
					if (!EntryPoint.Clone(false))
					{
						throw new InvalidOperationException("Unable to restart LogViewer");
					}

					Application.Exit();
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

		public void LoadSettings()
		{
			try
			{
				using (var fd = new OpenFileDialog())
				{
					fd.Filter = SettingsFileFilter;
					fd.InitialDirectory = RecentDirectory;
					if (fd.ShowDialog(this) != DialogResult.OK)
					{
						return;
					}

					RecentDirectory = Path.GetDirectoryName(fd.FileName);
					RecentFilter = fd.FilterIndex;

					LoadSettings(fd.FileName, ELoadSaveMode.All);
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

		public void ExportApplicationSettings()
		{
			try
			{
				using (var fd = new SaveFileDialog())
				{
					fd.Filter = SettingsFileFilter;
					fd.InitialDirectory = RecentDirectory;
					if (fd.ShowDialog(this) != DialogResult.OK)
					{
						return;
					}

					RecentDirectory = Path.GetDirectoryName(fd.FileName);
					RecentFilter = fd.FilterIndex;

					// Every open DialogBase first writes its current state into ProjectSettings,
					// so the exported copy includes values not yet saved.
					foreach (Form f in Application.OpenForms)
					{
						var dlgb = f as DialogBase;
						dlgb?.SaveSettings(ProjectSettings.Settings, ELoadSaveMode.All);
					}

					ProjectSettings.Settings.SaveSettings();
					File.Copy(ProjectSettings.Settings.FileName, fd.FileName, true);
					MainForm.ShowBalloonTip("Settings exported.");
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

		public void SaveSettings()
		{
			try
			{
				using (var fd = new SaveFileDialog())
				{
					fd.Filter = SettingsFileFilter;
					fd.InitialDirectory = RecentDirectory;
					if (fd.ShowDialog(this) != DialogResult.OK)
					{
						return;
					}

					// The recent directory is updated only after a successful save; a throwing
					// save leaves it unchanged.
					SaveSettings(fd.FileName, ELoadSaveMode.All);
					RecentDirectory = Path.GetDirectoryName(fd.FileName);
					RecentFilter = fd.FilterIndex;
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

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			try
			{
				// Runs after base.OnLoad, so Load event handlers see the designer values before
				// the stored settings are applied.
				LoadSettings(ProjectSettings.Settings, LoadMode);
			}
			catch (Exception ex)
			{
				ShowException(ex);
			}
		}

		protected override void OnClosing(CancelEventArgs e)
		{
			try
			{
                // Top-level dialogs and dialogs closed with OK or Yes save everything; other
                // closes save only layout, so cancelled edits are not kept. Failures are swallowed
                // so closing is never blocked.
                ELoadSaveMode mode = ParentForm == null || DialogResult == DialogResult.OK || DialogResult == DialogResult.Yes ? ELoadSaveMode.All : ELoadSaveMode.LayoutOnly;
				SaveSettings(ProjectSettings.Settings, mode);
			}
			catch
			{
				/* Fail silently */
			}
			base.OnClosing(e);
		}

		protected override void OnMove(EventArgs e)
		{
			base.OnMove(e);
			if (WindowState == FormWindowState.Normal)
			{
				LastNormalPosition = new Rectangle(Location, Size);
			}
		}

		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			if (WindowState == FormWindowState.Normal)
			{
				LastNormalPosition = new Rectangle(Location, Size);
			}
		}

		public virtual void UpdateButtons()
		{
		}

		/// <summary>
		/// The mode flags pick which parts to read; a missing recent folder defaults to DataFolder.
		/// </summary>
		public virtual void LoadSettings(SettingsAccessHelper set, ELoadSaveMode mo)
		{
			if (mo.IsLayout())
			{
				set.GetPosition(DSP("window"), this);
			}
			if (mo.IsSettings())
			{
				RecentDirectory = set.GetValue(RSP("recentFolder"), DataFolder);
				RecentExtension = set.GetValue(RSP("recentExt"), RecentExtension);
				RecentFilter = set.GetInt(RSP("recentFilter"), RecentFilter);
			}

			UpdateButtons();
		}

		public virtual void SaveSettings(SettingsAccessHelper set, ELoadSaveMode mo)
		{
			if (mo.IsLayout())
			{
				set.SetPosition(DSP("window"), this);
			}
			// Export mode leaves the per-dialog recent-file entries out.
			if (mo.IsSettings() && !mo.IsExport())
			{
				set.SetValue(RSP("recentFolder"), (RecentDirectory ?? string.Empty).Trim());
				set.SetValue(RSP("recentExt"), (RecentExtension ?? string.Empty).Trim());
				set.SetValue(RSP("recentFilter"), RecentFilter);
			}

			// Every call writes the helper's contents, including layout-only saves.
			set.SaveSettings();
		}

		#endregion

		public static void ShowExternal(string message)
		{
			if (message != null)
			{
				// Trace lines carry the process id, so output from several instances can be told
				// apart.
				Trace.WriteLine("[LV2 " + ProfilingPerformance.ProcessId.ToString() + "]: " + message);
			}
		}

		public static void ShowExternal(string message, Exception ex)
		{
			Trace.TraceError(LogOps.BuildExceptionMessage("[LV2 E " + ProfilingPerformance.ProcessId.ToString() + "]: " + message, ex));
			// The balloon is skipped during shutdown or when the main form is gone, but the trace
			// entry is always written.
			if (!ProfilingPerformance.IsShuttingDown &&
				MainForm.Instance != null && !MainForm.Instance.IsDisposed)
			{
				MainForm.ShowBalloonError(message != null ? message + ex.Message : ex.Message);
			}
		}

		public static void ShowExternal(Exception ex)
		{
			ShowExternal(null, ex);
		}

		/// <summary>
		/// Virtual hook through which DialogBase's own error paths report exceptions.
		/// </summary>
		public virtual void ShowException(Exception ex)
		{
			ShowExternal(ex);
		}
	}
}
