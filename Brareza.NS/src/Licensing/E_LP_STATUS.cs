namespace Brareza.NS.Licensing
{
	/// <summary>
	/// The licensing policy status under its older names, joined to LicensePolicyStatus.
	/// </summary>
	public static class E_LP_STATUS
	{
		public const LicensePolicyStatus VALID = LicensePolicyStatus.Ok;
	}
}
