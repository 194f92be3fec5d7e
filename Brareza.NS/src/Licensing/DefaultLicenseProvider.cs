/*
 * Builds a new License from the given GUID on each request, without any lookup.
 */
using System;

namespace Brareza.NS.Licensing
{
	public class DefaultLicenseProvider : ILicenseProvider
	{
        public ILicense GetLicense(Guid licenseGuid)
        {
        	return new License(licenseGuid);
        }
	}
}
