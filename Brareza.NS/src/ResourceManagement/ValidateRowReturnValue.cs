namespace Brareza.NS.ResourceManagement
{
	/// <summary>
	/// Summary description for ValidateRowReturnValue.
	/// </summary>
	public enum ValidateRowReturnValue
	{
		/// <summary>
		/// NotCompatible is zero, so a default-initialized result reports incompatibility.
		/// </summary>
		NotCompatible = 0,
		CompatibleWithAllFields,
		CompatibleWithSomeFields
	}

}
