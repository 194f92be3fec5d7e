using System;

namespace Brareza.SV.Utilities
{
	/// <summary>
	/// This is a static class that provides some additional array 
	/// utility functions not available in the core platform.
	/// </summary>
	public class ArrayUtils
	{

		/// <summary>
		/// Simple constructor. Made this private to prevent 
		/// creating an instance of this object.
		/// </summary>
		private ArrayUtils(){}

		/// <summary>
		/// Finds if the value specified exists as an element in the array
		/// specified.
		/// </summary>
		/// <param name="arr">
		/// The array to find if Value exists in.
		/// </param>
		/// <param name="Value">
		/// The Object/value to find out if it exist in Arr
		/// </param>
		/// <returns>
		/// True is Value exists in Arr. False if Value doesnt exist in Arr.
		/// </returns>
		public static bool Contains(Array arr, object Value)
		{
			// Walks every element in order and stops at the first match. A null Value throws,
			// because Equals is called on Value itself rather than on the array element.
			for ( int i = 0; i < arr.Length; i++ )
			{
				// Value's own Equals decides the match. A boxed int 1 does not equal a long 1, so
				// the types have to agree for a hit.
				if ( Value.Equals( arr.GetValue(i) ) )
					return true;
			}
			return false;
		}
	}
}
