namespace Brareza.SoftwareManagement.SearchEngine
{
	public enum FieldType
	{
		String,
		Guid,
		Date,
		Association,
		Custom,
		SubQuery
	}
}
