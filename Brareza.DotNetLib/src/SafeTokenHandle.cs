using Microsoft.Win32.SafeHandles;

namespace Brareza.DotNetLib
{
	/// <summary>
	/// An access token handle, closed with CloseHandle.
	/// </summary>
	internal sealed class SafeTokenHandle : SafeHandleZeroOrMinusOneIsInvalid
	{
		public SafeTokenHandle() : base(true)
		{
		}

		protected override bool ReleaseHandle()
		{
			return NativeMethods.CloseHandle(handle);
		}
	}
}
