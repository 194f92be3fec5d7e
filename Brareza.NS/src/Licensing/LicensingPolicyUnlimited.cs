using System;

namespace Brareza.NS.Licensing
{
	/// <summary>
	/// The policy of a product that needs no licence ("unlicensed" style): it uses the unlimited licence.
	/// </summary>
	public class LicensingPolicyUnlimited : LicensingPolicy
	{
		public LicensingPolicyUnlimited(Guid licensingPolicyGuid)
			: base(licensingPolicyGuid, licensingPolicyGuid, License.unlimitedLicenseGuid)
		{
		}
	}
}
