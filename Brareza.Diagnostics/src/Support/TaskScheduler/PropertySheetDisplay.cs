/*
 * Gives managed code a P/Invoke entry point to the common controls PropertySheet function, passing
 * the header by reference.
 */
namespace Brareza.Diagnostics.Support.TaskScheduler
{
	internal class PropertySheetDisplay
	{
        [System.Runtime.InteropServices.DllImport("comctl32.dll", SetLastError=false)]
		public static extern int PropertySheet([System.Runtime.InteropServices.In, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)]ref PropSheetHeader psh);
	}
}
