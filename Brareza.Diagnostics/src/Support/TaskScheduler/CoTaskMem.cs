using System;

namespace Brareza.Diagnostics.Support.TaskScheduler
{
	/// <summary>
	/// Wrapper class for COM Task memory structure.
	/// </summary>
    internal class CoTaskMem {
		
		/// <summary>
		/// Converts a LPWSTR to a string and frees the LPWSTR memory.
		/// </summary>
		/// <param name="lpwstr">Native pointer to string.</param>
        static public string LPWStrToString(IntPtr lpwstr) {
			// The pointer must come from CoTaskMemAlloc. It is freed here, so callers must not use
			// it afterwards.
			string s = System.Runtime.InteropServices.Marshal.PtrToStringUni(lpwstr);
			System.Runtime.InteropServices.Marshal.FreeCoTaskMem(lpwstr);
			return s;
		}
	}
}
