/*
 * Owns a native handle and closes it with CloseHandle when released; zero and -1 both count as
 * invalid.
 */
using System;
using System.Runtime.CompilerServices;
using Microsoft.Win32.SafeHandles;
using System.Security.Permissions;

namespace Brareza.DotNetLib.Threading
{
	internal sealed class ProcessAsUserSafeHandle : SafeHandleZeroOrMinusOneIsInvalid
	{
		public ProcessAsUserSafeHandle() : base(true)
		{
		}

		internal ProcessAsUserSafeHandle(IntPtr handle) : base(true)
		{
			SetHandle(handle);
		}

		protected override bool ReleaseHandle()
		{
			// An invalid handle has nothing to close, so the release reports success.
			if (IsInvalid)
			{
				return true;
			}

			if (!NativeMethods.CloseHandle(handle))
			{
				// Returning false tells the runtime that the release failed.
				return false;
			}

			SetHandle(IntPtr.Zero);
			return true;
		}
	}
}
