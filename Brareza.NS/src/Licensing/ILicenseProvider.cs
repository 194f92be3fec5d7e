using System;

namespace Brareza.NS.Licensing
{
	/// <summary>
	/// The ILicenseProvider interface is used by various classes in the NS framework
	/// 'common' code to either get information about a particular product or to access
	/// the set of available ILicense objects.
	/// </summary>
	public interface ILicenseProvider
	{
		/// <summary>
		/// The GetLicense method returns an ILicense object describing a specific license.
		/// <para>NOTE: returns null on not-found</para>
		/// </summary>
		/// <param name="licenseGuid">
		/// The GUID used to uniquely identify the product
		/// </param>
		/// <returns>
		/// An ILicense object
		/// </returns>
		ILicense GetLicense (Guid licenseGuid);
	}

}
