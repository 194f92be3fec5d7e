/*
 * Unknown is zero, which is the default for an unassigned field.
 */
namespace Brareza.NS.Licensing
{
	public enum LicenseType
	{
		Unknown = 0,
		Trial = 1,
		ExtendedTrial = 2,
		Full = 3,
		Unlimited = 4
	}
}
