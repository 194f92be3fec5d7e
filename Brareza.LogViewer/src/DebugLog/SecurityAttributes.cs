/*
 * Plain structs whose fields follow the Win32 SECURITY_ATTRIBUTES and SECURITY_DESCRIPTOR layouts;
 * bInheritHandle is an int to match the four-byte Win32 BOOL.
 */
using System;

namespace Brareza.LogViewer.DebugLog
{
    public struct SecurityAttributes
    {
	    public int nLength;
	    public IntPtr lpSecurityDescriptor;
	    public int bInheritHandle;
    }

    public struct SecurityDescriptor
    {
	    public byte revision;
	    public byte size;
	    public short control;
	    public IntPtr owner;
	    public IntPtr group;
	    public IntPtr sacl;
	    public IntPtr dacl;
    }  
}
