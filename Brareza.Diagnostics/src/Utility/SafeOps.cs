using System;
using System.Linq.Expressions;
using System.Diagnostics.CodeAnalysis;

namespace Brareza.Diagnostics.Utility
{
	// "Safe" dispose methods. Important features of SafeXXX methods are:
	// a) They can be called multiple times, second and following calls won't
	//    do anything. This means that all SafeDispose calls to the same 
	//    object except for the first one are redundant.
	// b) They can accept NULL argument. This means that SafeDispose(null)
	//    cannot be used as a part of null condition check.

	public static class SafeOps
	{
		/// <summary>
		/// Closes a wait handle (if any) and sets the variable to null.
		/// </summary>
		public static void Close<T>( ref T handle )
			where T : System.Threading.WaitHandle
		{
			T h = handle;
			handle = null;
			if ( h != null )
				h.Close();
		}

		/// <summary>
		/// Closes a wait handle (if any) and returns null, for fields that cannot be passed by ref.
		/// </summary>
		public static T Close<T>( T handle )
			where T : System.Threading.WaitHandle
		{
			if ( handle != null )
				handle.Close();
			return null;
		}

		/// <summary>
		/// Safely disposes an object. Also assignes null to the variable.
		/// </summary>
		public static void SafeDispose<T>( ref T value )
			where T : class, IDisposable
		{
			if ( !Object.ReferenceEquals( value, null ) )
			{
				try
				{
					value.Dispose();
				}
				finally
				{
					value = null;
				}
			}
		}
	}
}
