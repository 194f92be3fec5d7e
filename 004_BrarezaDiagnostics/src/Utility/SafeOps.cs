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
