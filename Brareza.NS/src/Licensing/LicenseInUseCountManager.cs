using System;
using Brareza.NS.DataAccessLayer;

namespace Brareza.NS.Licensing
{
	/// <summary>
	/// Counts the resources holding a licence, over every policy that uses it (the LicenseInUse rows).
	/// </summary>
	public class LicenseInUseCountManager : ILicenseInUseCountManager
	{
		public static readonly LicenseInUseCountManager Instance = new LicenseInUseCountManager();

		public int GetLicenseInUseCount(Guid licenseGuid)
		{
			return DatabaseAbilities.ExecuteScalarInt(
				"select count(distinct u.ResourceGuid) from LicenseInUse u join LicenseStatus s on s.LicensingPolicyGuid = u.LicensingPolicyGuid where s.LicenseGuidInUse = @license",
				0, "@license", licenseGuid);
		}
	}
}
