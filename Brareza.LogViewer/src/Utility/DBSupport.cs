/*
 * Opens forms from the Diagnostics assembly, obtained through SmpAPI.Diagnostics.Load() and
 * reached only by reflection. It also locates the newest installed copy of an assembly in the
 * GAC_MSIL folder. Each form helper returns false when SmpAPI.IsNs7 or SmpAPI.Diagnostics.Exist is
 * false, or when the form type is missing. The item browser and debug console are cached in static
 * properties and reused while alive, and the console clears its cache when it closes. Bitness and
 * ProductName are computed once, and ProductName is passed to the update wizard.
 */
using Brareza.Diagnostics.Utility;
namespace Brareza.LogViewer.Utility {
	using System;
	using System.IO;
	using System.Data.SqlClient;
	using System.Reflection;
	using System.Windows.Forms;
	using System.Runtime.InteropServices;

	using Constructs;
	using UI.Forms;

	internal static class DBSupport {
		
		public static string RemoteDB=String.Empty;
		
		#region Search installed AutoUpdates from GacFolder
        public static Version InGacFolder(string name, Version min, out string fileName)
        {
            fileName = null;
            string dirName = Environment.ExpandEnvironmentVariables(@"%WINDIR%\Microsoft.NET\assembly\GAC_MSIL\" + name);
            if (!Directory.Exists(dirName))
                return null;
            var max = new Version(0, 0, 0, 0);
            foreach (var s in Directory.GetDirectories(dirName)) {
                var n = Path.GetFileName(s);
                var args = n.Split('_');
                if (args.Length < 2)
                    continue;
                if (!Version.TryParse(args[1], out var v))
                    continue;
                if (v <= max)
                    continue;
                fileName = s;
                max = v;
            }
            if (max >= min) {
                foreach (var f in Directory.GetFiles(fileName, name + "*.dll")) {
                    fileName = f;
                    return max;
                }
            }
            return null;
        }
        #endregion
		#region ItemBrowser
		public static Form ItemBrowser { get; private set; } = null;
		public static bool ShowItemBrowser(string item) {
			if (!SmpAPI.IsNs7 || !SmpAPI.Diagnostics.Exist)
				return false;
			if (!EntryPoint.IsStartedAsAdministrator) {
				MainForm.ShowNonAdminWarning("Item Browser");
				return false;
			}
			// Only a missing or disposed form leads to a new one, built with item as its
			// constructor argument. A live browser is reused by calling its FetchItem method with
			// the new item, and that call throws if no matching FetchItem exists.
			if (ItemBrowser == null || ItemBrowser.IsDisposed) {
				var t = SmpAPI.Diagnostics.Load().GetType("Brareza.Diagnostics.UI.Forms.ItemBrowser", false);
				if (t == null)
					return false;
				ItemBrowser = (Form) Activator.CreateInstance(t, new object[] { item });
				if (ItemBrowser == null)
					return false;
				ItemBrowser.Show();
				return true;
			}
			Invocator.InvokeObjectMethod(ItemBrowser, "FetchItem", item);
			return true;
		}
		#endregion
		#region AboutBox
		public static bool AboutBox(string header, string ver) {
			if (!SmpAPI.IsNs7 || !SmpAPI.Diagnostics.Exist)
				return false;
			var t = SmpAPI.Diagnostics.Load().GetType("Brareza.Diagnostics.UI.Forms.AboutBox", false);
			if (t == null)
				return false;
			// Calls a static Show(header, ver) on the AboutBox type, so no instance is created
			// here.
			Invocator.InvokeTypeMethod(t, null, false, "Show", header, ver);
			return true;
		}
		#endregion
		#region AutoUpdateWizardForm
		public static bool AutoUpdateWizardForm(Form parent) {
			if (!SmpAPI.IsNs7 || !SmpAPI.Diagnostics.Exist)
				return false;
			var t = SmpAPI.Diagnostics.Load().GetType("Brareza.Diagnostics.UI.Forms.AutoUpdateWizardForm", false);
			if (t == null)
				return false;
			// Builds the wizard with ProductName and this assembly's version, then shows it
			// modally over parent through reflection. The ShowDialog result is converted with
			// BoolOps.Obj2Bool, and the form is disposed when the using block ends.
			using (var form = (Form) Activator.CreateInstance(t, new object[] { ProductName, Assembly.GetExecutingAssembly().GetName().Version })) {
				var result = t.InvokeMember("ShowDialog", BindingFlags.InvokeMethod, null, form, new object[] { parent });
				return BoolOps.Obj2Bool(result);
			}
		}
		#endregion
		#region OpenDebugConsole
		public static Form DebugConsole	{ get; private set; } = null;
		/// <summary>
		/// One delegate instance is reused for every BeginInvoke call.
		/// </summary>
		private static readonly Action<bool> _sdci = ShowDebugConsoleImpl;
		public static bool OpenDebugConsole(bool show) {
			try {
				if (!SmpAPI.IsNs7 || !SmpAPI.Diagnostics.Exist)
					return false;
				if (DebugConsole == null || DebugConsole.IsDisposed) {
					var t = SmpAPI.Diagnostics.Load().GetType("Brareza.Diagnostics.UI.Forms.DebugConsole", false);
					if (t == null)
						return false;
					// CreateAsync is found by name and argument count, and the null argument
					// matches any parameter type. Anything other than a Form counts as failure.
					DebugConsole = Invocator.InvokeTypeMethod(t, null, false, "CreateAsync", null, true) as Form;
					if (DebugConsole == null)
						return false;
					// The Closed handler clears the cache, so the next call creates a fresh
					// console.
					DebugConsole.Closed += DebugConsole_Closed;
				}
				// BeginInvoke posts the show or hide to the thread that owns the form's handle and
				// returns without waiting.
				if (DebugConsole != null)
					DebugConsole.BeginInvoke(_sdci, show);
				return true;
			} catch (Exception ex) {
				// Any failure is shown through DialogBase.ShowExternal and turned into false.
				DialogBase.ShowExternal(ex);
			}
			return false;
		}
		static void ShowDebugConsoleImpl(bool show) {
			if (DebugConsole==null) return;
			if(show) DebugConsole.Show();
			else DebugConsole.Hide();
			MainForm.Instance.ScheduleUpdateButtons();
		}
		static void DebugConsole_Closed(object sender, EventArgs e) {
			DebugConsole = null;
			MainForm.Instance.ScheduleUpdateButtons();
		}
		#endregion
		#region Distribution build and version
		#region int Bitness
		static int _bitness = 0;
		public static int Bitness {
			get {
				if (_bitness == 0)
					_bitness = Marshal.SizeOf(typeof(IntPtr)) * 8;
				return _bitness;
			}
		}
		#endregion
		#region string ProductName
		static string _productName = null;
		public static string ProductName {
			get {
				if(string.IsNullOrEmpty(_productName)) 
					_productName=Bitness==64 ? "Diagnostics64" : "Diagnostics";
				return _productName;
			}
		}
		#endregion
		#endregion
		
		public static readonly AccessCredentials Credentials = new AccessCredentials();


	}
}
