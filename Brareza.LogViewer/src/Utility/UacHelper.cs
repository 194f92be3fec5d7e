using System;
using System.Runtime.InteropServices;
using System.Security.Principal;
using Microsoft.Win32;

namespace Brareza.LogViewer.Utility
{
	/// <summary>User Account Control state (Windows only: elsewhere UAC counts as off).</summary>
	internal static class UacHelper
	{
		private const string UacKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Policies\System";
		private const int TokenElevationType = 18;
		private const int TokenElevationTypeFull = 2;

		[DllImport("advapi32.dll", SetLastError = true)]
		private static extern bool GetTokenInformation(IntPtr token, int infoClass, IntPtr info, int length, out int returned);

		public static bool IsUacEnabled
		{
			get
			{
				using (RegistryKey key = Registry.LocalMachine.OpenSubKey(UacKey, false))
					return key != null && Convert.ToInt32(key.GetValue("EnableLUA", 0)) != 0;
			}
		}

		/// <summary>True when the process token is the full (elevated) one.</summary>
		public static bool IsProcessElevated
		{
			get
			{
				using (WindowsIdentity identity = WindowsIdentity.GetCurrent())
				{
					IntPtr info = Marshal.AllocHGlobal(sizeof(int));
					try
					{
						int returned;
						if (!GetTokenInformation(identity.Token, TokenElevationType, info, sizeof(int), out returned))
							return false;
						return Marshal.ReadInt32(info) == TokenElevationTypeFull;
					}
					finally
					{
						Marshal.FreeHGlobal(info);
					}
				}
			}
		}
	}
}
