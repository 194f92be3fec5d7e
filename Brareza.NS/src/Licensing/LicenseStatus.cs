/*
 * Unknown is zero, which is the value of an unassigned field.
 */
namespace Brareza.NS.Licensing
{
	public enum LicenseStatus
	{
		Unknown = 0,
		Ok = 1,
		Invalid = 2
	}
}
