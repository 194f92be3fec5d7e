using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using Microsoft.Win32.Security;

namespace Brareza.Profiling.IO
{
	/// <summary>
	/// Win32 file mapping calls used by <see cref="InterprocessStream"/>.
	/// </summary>
	public sealed class MemoryMappedFileHelper
	{
		private const uint FileMapWrite = 0x0002;
		private const uint FileMapRead = 0x0004;
		private static readonly IntPtr InvalidHandleValue = new IntPtr( -1 );

		private MemoryMappedFileHelper ()
		{
		}

		/// <summary>
		/// Gets the view access that matches a page protection.
		/// </summary>
		public static uint GetWin32FileMapAccess ( MemoryProtection protection )
		{
			if ( protection == MemoryProtection.PageReadOnly )
				return FileMapRead;
			return FileMapRead | FileMapWrite;
		}

		/// <summary>
		/// Creates a named mapping; a zero file handle maps the paging file.
		/// </summary>
		public static IntPtr CreateFileMapping ( IntPtr file, SecurityAttributes securityAttributes, MemoryProtection protection, uint maximumSizeHigh, uint maximumSizeLow, string name )
		{
			return NativeCreateFileMapping( file == IntPtr.Zero ? InvalidHandleValue : file, securityAttributes, (uint) protection, maximumSizeHigh, maximumSizeLow, name );
		}

		public static IntPtr MapViewOfFile ( IntPtr fileMapping, uint desiredAccess, uint fileOffsetHigh, uint fileOffsetLow, uint numberOfBytesToMap )
		{
			return NativeMapViewOfFile( fileMapping, desiredAccess, fileOffsetHigh, fileOffsetLow, new UIntPtr( numberOfBytesToMap ) );
		}

		public static bool FlushViewOfFile ( IntPtr baseAddress, uint numberOfBytesToFlush )
		{
			return NativeFlushViewOfFile( baseAddress, new UIntPtr( numberOfBytesToFlush ) );
		}

		public static int GetLastError ()
		{
			return Marshal.GetLastWin32Error();
		}

		public static string GetWin32ErrorMessage ( int error )
		{
			return new Win32Exception( error ).Message;
		}

		[DllImport( "Kernel32.dll", EntryPoint = "CreateFileMappingW", CharSet = CharSet.Unicode, SetLastError = true )]
		private static extern IntPtr NativeCreateFileMapping ( IntPtr file,
			[MarshalAs( UnmanagedType.CustomMarshaler, MarshalType = "Microsoft.Win32.Security.SecurityAttributesMarshaler" )] SecurityAttributes securityAttributes,
			uint protection, uint maximumSizeHigh, uint maximumSizeLow, string name );

		[DllImport( "Kernel32.dll", EntryPoint = "OpenFileMappingW", CharSet = CharSet.Unicode, SetLastError = true )]
		public static extern IntPtr OpenFileMapping ( uint desiredAccess, bool inheritHandle, string name );

		[DllImport( "Kernel32.dll", EntryPoint = "MapViewOfFile", SetLastError = true )]
		private static extern IntPtr NativeMapViewOfFile ( IntPtr fileMapping, uint desiredAccess, uint fileOffsetHigh, uint fileOffsetLow, UIntPtr numberOfBytesToMap );

		[DllImport( "Kernel32.dll", SetLastError = true )]
		public static extern bool UnmapViewOfFile ( IntPtr baseAddress );

		[DllImport( "Kernel32.dll", EntryPoint = "FlushViewOfFile", SetLastError = true )]
		private static extern bool NativeFlushViewOfFile ( IntPtr baseAddress, UIntPtr numberOfBytesToFlush );

		[DllImport( "Kernel32.dll", SetLastError = true )]
		public static extern bool CloseHandle ( IntPtr handle );
	}
}
