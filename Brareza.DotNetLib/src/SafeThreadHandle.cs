using System;
using Microsoft.Win32.SafeHandles;

namespace Brareza.DotNetLib
{
	/// <summary>
	/// A thread handle, closed with CloseHandle.
	/// </summary>
	internal sealed class SafeThreadHandle : SafeHandleZeroOrMinusOneIsInvalid
	{
		internal SafeThreadHandle(IntPtr handle) : base(true)
		{
			SetHandle(handle);
		}

		protected override bool ReleaseHandle()
		{
			return NativeMethods.CloseHandle(handle);
		}
	}
}
