namespace Brareza.SoftwareManagement.SoftwareDelivery
{
	/// <summary>
	/// Priority of an advertisement, as stored in its short Priority.
	/// </summary>
	public enum PriorityFlags : short
	{
		Low = 1,
		Normal = 2,
		High = 3,
		Expedite = 4
	}
}
