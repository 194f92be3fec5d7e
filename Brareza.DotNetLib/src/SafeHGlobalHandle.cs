using System;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace Brareza.DotNetLib
{
	/// <summary>
	/// Memory from the global heap, freed with Marshal.FreeHGlobal.
	/// </summary>
	internal sealed class SafeHGlobalHandle : SafeHandleZeroOrMinusOneIsInvalid
	{
		private SafeHGlobalHandle() : base(true)
		{
		}

		private SafeHGlobalHandle(IntPtr memory) : base(true)
		{
			SetHandle(memory);
		}

		public static SafeHGlobalHandle AllocHGlobal(int size)
		{
			return new SafeHGlobalHandle(Marshal.AllocHGlobal(size));
		}

		public static SafeHGlobalHandle StringToHGlobalUni(string value)
		{
			return new SafeHGlobalHandle(Marshal.StringToHGlobalUni(value));
		}

		protected override bool ReleaseHandle()
		{
			Marshal.FreeHGlobal(handle);
			return true;
		}
	}
}
