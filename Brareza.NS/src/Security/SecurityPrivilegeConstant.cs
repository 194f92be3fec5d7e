using System;

namespace Brareza.NS.Security
{
	/// <summary>
	/// Identifiers of the standard console privileges.
	/// </summary>
	public static class SecurityPrivilegeConstant
	{
		public const string CreateCollectionsGuid = "{fcff96bb-ef11-45e6-8ca4-c9b277f6ce76}";

		public static readonly Guid ViewSecurity = new Guid( "d413adfd-64c7-4873-a257-6fd903d9133c" );
		public static readonly Guid ChangeSecurity = new Guid( "52b02e87-3c46-42f1-a89c-d3cad12fcd07" );
		public static readonly Guid ReplicateNow = new Guid( "a433ac3c-a7d9-4736-b9d0-55ebb5ff61c2" );
		public static readonly Guid ManageHierarchy = new Guid( "b5fae7b1-4c09-4d94-8ef6-d42d012e0d38" );
		public static readonly Guid ManageHierarchyReplication = new Guid( "ad851489-7cb4-4a38-bc71-1fb629bb5b67" );
		public static readonly Guid EditSqlDirectly = new Guid( "b5e453a8-1398-474f-9d5c-944994de5a4b" );
		public static readonly Guid CreateScopes = new Guid( "7dfc590c-a503-4752-8365-966b0aeaf634" );
		public static readonly Guid CreateFilters = new Guid( "b41091cf-9927-4dd9-8ff3-1106bc1c6bca" );
		public static readonly Guid CreateReports = new Guid( "457f08e5-db98-40de-af76-e678831d52aa" );
		public static readonly Guid AdministratorRight = new Guid( "be3b897b-0b4e-44d8-9fa9-036a8718d0ae" );
	}
}
