using System;
using System.Runtime.InteropServices;

using Brareza.NS.Exceptions;
using Brareza.NS.ItemManagement;

namespace Brareza.NS.StandardItems.Product
{
	/// <summary>
	/// NonLicensedSolution class implements the NonLicensedSolution logic.
	/// </summary>
	[Guid("297D8FF3-C8A0-4802-AE80-A4B216DDAAF8")]
	public class NonLicensedSolution : Solution
	{
		/// <summary>
		/// Public dafault constructor.
		/// </summary>
		public NonLicensedSolution() : base()
		{
		}
    }
}
