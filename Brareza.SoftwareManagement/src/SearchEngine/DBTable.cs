namespace Brareza.SoftwareManagement.SearchEngine
{
	public struct DBTable
	{
		public string DatabaseTableName;
		public string AliasName;
		public string JoinType;
		public string JoinCondition;
	}
}
