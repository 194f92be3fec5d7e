using System;
using System.Collections;

namespace Brareza.WebControls
{
	/// <summary>
	/// An OpenSaveItem Collation Class
	/// </summary>
	public class OpenSaveItemComparer : IComparer
	{
		/// <summary>
		/// Compare two OpenSaveItems by their Text properties.
		/// </summary>
		/// <param name="x">An IOpenSaveItem</param>
		/// <param name="y">Another IOpenSaveItem</param>
		/// <returns>Int indicating less than, equal to, or greater than.</returns>
		public int Compare(Object x, Object y)
		{
			// Ordinal-insensitive culture comparison via String.CompareTo. Throws if either
			// argument is not an IOpenSaveItem or if x's Text is null; a null Text on y sorts
			// first.
			return ((IOpenSaveItem)x).Text.CompareTo(((IOpenSaveItem)y).Text);
		}
	}
}
