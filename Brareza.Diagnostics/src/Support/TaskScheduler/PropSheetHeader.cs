using System;
using System.Runtime.InteropServices;

namespace Brareza.Diagnostics.Support.TaskScheduler
{
	/// <summary>
	/// PROPSHEETHEADER of comctl32, in native field order.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
	internal struct PropSheetHeader
	{
		public uint Size;
		public uint Flags;
		public IntPtr Parent;
		public IntPtr Instance;
		public IntPtr Icon;
		public string Caption;
		public uint Pages;
		public uint StartPage;
		public IntPtr PageHandles;
		public IntPtr Callback;
	}
}
