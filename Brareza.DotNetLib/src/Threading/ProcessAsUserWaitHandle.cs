using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Win32.SafeHandles;

namespace Brareza.DotNetLib.Threading
{
	/// <summary>
	/// Signalled when the process exits; waits on its own duplicate of the process handle.
	/// </summary>
	internal sealed class ProcessAsUserWaitHandle : WaitHandle
	{
		internal ProcessAsUserWaitHandle(ProcessAsUserSafeHandle processHandle)
		{
			SafeWaitHandle waitHandle;
			var proc = NativeMethods.GetCurrentProcess();
			if (!NativeMethods.DuplicateHandle(new HandleRef(this, proc), processHandle, new HandleRef(this, proc), out waitHandle,
				0, false, NativeMethods.DuplicateOptions.DuplicateSameAccess))
			{
				throw new Win32Exception();
			}
			SafeWaitHandle = waitHandle;
		}
	}
}
