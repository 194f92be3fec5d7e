/*
 * Values start at 1, so a zero default matches no member.
 */
namespace Brareza.NS.Licensing.DataAccessLayer
{
	internal enum LicensingStatus
	{
		Licensed = 1,
		NotLicensed = 2,
		Updated = 3
	}
}
