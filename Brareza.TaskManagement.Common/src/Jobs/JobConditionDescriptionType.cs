namespace Brareza.TaskManagement.Common.Jobs
{
	/// <summary>
	/// How much of a condition a description tells.
	/// </summary>
	public enum JobConditionDescriptionType
	{
		ShortAndMedium
	}
}
