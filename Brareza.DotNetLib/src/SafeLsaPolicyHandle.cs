using Microsoft.Win32.SafeHandles;

namespace Brareza.DotNetLib
{
	/// <summary>
	/// An LSA policy handle, closed with LsaClose.
	/// </summary>
	internal sealed class SafeLsaPolicyHandle : SafeHandleZeroOrMinusOneIsInvalid
	{
		public SafeLsaPolicyHandle() : base(true)
		{
		}

		protected override bool ReleaseHandle()
		{
			return NativeMethods.LsaClose(handle);
		}
	}
}
