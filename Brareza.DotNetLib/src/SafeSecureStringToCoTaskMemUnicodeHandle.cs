using System;
using System.Runtime.InteropServices;
using System.Security;
using Microsoft.Win32.SafeHandles;

namespace Brareza.DotNetLib
{
	/// <summary>
	/// An unmanaged copy of a SecureString, zeroed and freed on release.
	/// </summary>
	internal sealed class SafeSecureStringToCoTaskMemUnicodeHandle : SafeHandleZeroOrMinusOneIsInvalid
	{
		private SafeSecureStringToCoTaskMemUnicodeHandle(IntPtr memory) : base(true)
		{
			SetHandle(memory);
		}

		public static SafeSecureStringToCoTaskMemUnicodeHandle SecureStringToCoTaskMemUnicode(SecureString value)
		{
			return new SafeSecureStringToCoTaskMemUnicodeHandle(value == null ? IntPtr.Zero : Marshal.SecureStringToCoTaskMemUnicode(value));
		}

		protected override bool ReleaseHandle()
		{
			Marshal.ZeroFreeCoTaskMemUnicode(handle);
			return true;
		}
	}
}
