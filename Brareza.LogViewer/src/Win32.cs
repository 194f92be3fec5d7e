using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Brareza.LogViewer
{
	/// <summary>
	/// User32/kernel32 calls. Where they are missing (Mono), messages go through the WinForms
	/// driver and the rest degrades to no redraw suspension and unknown memory size.
	/// </summary>
	public static class Win32
	{
		private const int WM_SETREDRAW = 0x000B;
		private static readonly Dictionary<string, int> Messages = new Dictionary<string, int>();

		[DllImport("user32.dll", EntryPoint = "RegisterWindowMessage", CharSet = CharSet.Unicode)]
		private static extern int NativeRegisterWindowMessage(string name);

		[DllImport("user32.dll", EntryPoint = "PostMessage")]
		private static extern bool NativePostMessage(HandleRef hwnd, int msg, IntPtr wParam, IntPtr lParam);

		[DllImport("user32.dll")]
		private static extern IntPtr SendMessage(HandleRef hwnd, int msg, IntPtr wParam, IntPtr lParam);

		[DllImport("kernel32.dll")]
		private static extern bool GetPhysicallyInstalledSystemMemory(out ulong kiloBytes);

		private static bool IsWindows
		{
			get { return Environment.OSVersion.Platform == PlatformID.Win32NT; }
		}

		public static int RegisterWindowMessage(string name)
		{
			if (IsWindows)
				return NativeRegisterWindowMessage(name);
			lock (Messages)
			{
				int id;
				if (!Messages.TryGetValue(name, out id))
					Messages[name] = id = 0xC000 + Messages.Count;
				return id;
			}
		}

		public static bool PostMessage(HandleRef hwnd, int msg, IntPtr wParam, IntPtr lParam)
		{
			if (IsWindows)
				return NativePostMessage(hwnd, msg, wParam, lParam);
			// Mono: the WinForms driver queues the message for the window's WndProc.
			Type xplat = typeof(Control).Assembly.GetType("System.Windows.Forms.XplatUI");
			Type msgType = typeof(Control).Assembly.GetType("System.Windows.Forms.Msg");
			MethodInfo post = xplat?.GetMethod("PostMessage", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic,
				null, new[] { typeof(IntPtr), msgType, typeof(IntPtr), typeof(IntPtr) }, null);
			if (post == null)
				return false;
			return (bool) post.Invoke(null, new object[] { hwnd.Handle, Enum.ToObject(msgType, msg), wParam, lParam });
		}

		public static void BeginUpdate(Control c)
		{
			if (IsWindows && c.IsHandleCreated)
				SendMessage(new HandleRef(c, c.Handle), WM_SETREDRAW, IntPtr.Zero, IntPtr.Zero);
		}

		public static void EndUpdate(Control c)
		{
			EndUpdate(c, true);
		}

		public static void EndUpdate(Control c, bool invalidate)
		{
			if (IsWindows && c.IsHandleCreated)
				SendMessage(new HandleRef(c, c.Handle), WM_SETREDRAW, new IntPtr(1), IntPtr.Zero);
			if (invalidate)
				c.Invalidate(true);
		}

		/// <summary>Installed memory in bytes; 0 when unknown.</summary>
		public static ulong GetInstalledMemory()
		{
			try
			{
				ulong kb;
				if (IsWindows && GetPhysicallyInstalledSystemMemory(out kb))
					return kb * 1024UL;
			}
			catch (Exception)
			{
			}
			return 0UL;
		}
	}
}
