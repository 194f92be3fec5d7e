// Stand-in for Microsoft.Win32.Security.SecurityAttributesMarshaler: marshals SecurityAttributes to a native SECURITY_ATTRIBUTES.
using System;
using System.Runtime.InteropServices;

namespace Microsoft.Win32.Security
{
	public class SecurityAttributesMarshaler : ICustomMarshaler
	{
		[StructLayout( LayoutKind.Sequential )]
		private struct NativeSecurityAttributes
		{
			public int nLength;
			public IntPtr lpSecurityDescriptor;
			public int bInheritHandle;
		}

		private static readonly SecurityAttributesMarshaler instance = new SecurityAttributesMarshaler();

		public static ICustomMarshaler GetInstance ( string cookie )
		{
			return instance;
		}

		public IntPtr MarshalManagedToNative ( object managedObj )
		{
			SecurityAttributes attributes = managedObj as SecurityAttributes;
			if ( attributes == null )
				return IntPtr.Zero;

			NativeSecurityAttributes native = new NativeSecurityAttributes();
			native.nLength = Marshal.SizeOf( typeof( NativeSecurityAttributes ) );
			if ( attributes.SecurityDescriptor != null )
			{
				byte[] descriptor = attributes.SecurityDescriptor.GetBinaryForm();
				native.lpSecurityDescriptor = Marshal.AllocHGlobal( descriptor.Length );
				Marshal.Copy( descriptor, 0, native.lpSecurityDescriptor, descriptor.Length );
			}
			IntPtr result = Marshal.AllocHGlobal( native.nLength );
			Marshal.StructureToPtr( native, result, false );
			return result;
		}

		public void CleanUpNativeData ( IntPtr pNativeData )
		{
			if ( pNativeData == IntPtr.Zero )
				return;
			NativeSecurityAttributes native = (NativeSecurityAttributes) Marshal.PtrToStructure( pNativeData, typeof( NativeSecurityAttributes ) );
			if ( native.lpSecurityDescriptor != IntPtr.Zero )
				Marshal.FreeHGlobal( native.lpSecurityDescriptor );
			Marshal.FreeHGlobal( pNativeData );
		}

		public object MarshalNativeToManaged ( IntPtr pNativeData )
		{
			throw new NotSupportedException();
		}

		public void CleanUpManagedData ( object managedObj )
		{
		}

		public int GetNativeDataSize ()
		{
			return -1;
		}
	}
}
