namespace Brareza.SoftwareManagement.SearchEngine
{
	public struct DBField
	{
		public string DisplayName;
		public string DatabaseFieldName;
		public FieldType FieldDataType;
	}
}
