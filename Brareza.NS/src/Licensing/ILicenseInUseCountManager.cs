using System;

namespace Brareza.NS.Licensing
{
	/// <summary>
	/// The ILicenseInUseCountManager interface is used by License objects to check the number
	/// of copies of the product that are in use across the entire NS framework.
	/// The purpose is for the License object to execlude the addition of instances to the
	/// license that would push the license out of compliance with the current in-use
	/// count of the product.
	/// </summary>
	/// <remarks>
	/// The implementation of this interface will vary between license classes.  For
	/// example, 'base' licenses might do a database lookup to the UniqueComputerLicenseAssociations
	/// table to get the number of computers running the specified product.  An 'additive'
	/// license could do a database lookup to determine the InUse count of another product.
	/// 
	/// This interface will likely remain internal to the framework since the intended
	/// users of this interface are only the License objects.  Product usage counts are not
	/// provided globally via an API.
	/// In additional, we don't want to expose the entire product usage database in the format
	/// required by these ILicenseInUseCountManager implementations.  Just a Product usage
	/// count is all that is needed for internal use.
	/// </remarks>
	public interface ILicenseInUseCountManager
	{
		/// <summary>
		/// Returns the number of instances for a product that are currently in
		/// use across the entire NS framework.
		/// </summary>
		/// <param name="licenseGuid">
		/// A unique identifier representing the license
		/// </param>
		/// <returns>
		/// The number of comupters in the framework that are using the specified product.
		/// </returns>
		int GetLicenseInUseCount( Guid licenseGuid );
	}
}
