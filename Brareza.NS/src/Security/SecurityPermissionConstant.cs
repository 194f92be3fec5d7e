using System;

namespace Brareza.NS.Security
{
	/// <summary>
	/// Identifiers of the standard item permissions. The *Guid members give the same values as text.
	/// </summary>
	public static class SecurityPermissionConstant
	{
		public const string ReadGuid = "{117069e1-4e3d-4cd2-867b-775633fe42d8}";
		public const string WriteGuid = "{b30d23e5-9fa9-4e04-ac72-afe15391b6c2}";
		public const string DeleteGuid = "{e3473192-f835-4d7b-b503-4b2454ce13c1}";
		public const string CreateChildrenGuid = "{a4b14f5a-1705-438a-b5d1-fc2eb44a382f}";
		public const string ApplyToCollectionsGuid = "{d86d966e-ec5a-46b2-bb2f-dbc1b516203d}";
		public const string ApplySoftwareDeliveryTasksGuid = "{354ca572-a572-4cf1-806f-034c530d35ea}";
		public const string ReadPermissionsGuid = "{f967e65f-c613-42cb-9d48-bfab95e549bb}";
		public const string WritePermissionsGuid = "{b3e7557b-aeb3-4dc9-a1c3-836293136e68}";

		public static readonly Guid Read = new Guid( ReadGuid );
		public static readonly Guid Write = new Guid( WriteGuid );
		public static readonly Guid Delete = new Guid( DeleteGuid );
		public static readonly Guid CreateChildren = new Guid( CreateChildrenGuid );
		public static readonly Guid ReadPermissions = new Guid( ReadPermissionsGuid );
		public static readonly Guid WritePermissions = new Guid( WritePermissionsGuid );
		public static readonly Guid RunReport = new Guid( "562787c2-ad19-49a4-8fc3-0fb254cafc15" );
		public static readonly Guid RunReports = RunReport;
		public static readonly Guid SaveReports = new Guid( "ed5006a9-cd2d-40ac-aae1-4e56a7942dbb" );
		public static readonly Guid DataClassRead = new Guid( "2ee3b2d5-ad74-4abf-b710-41966912676e" );
		public static readonly Guid DataClassWrite = new Guid( "773df0fe-5a20-4e0f-8d3c-47384e578ad1" );
		public static readonly Guid ResourceAssociationRead = new Guid( "2478dd1b-53b9-4d47-87b7-f93d93297f95" );
		public static readonly Guid ResourceAssociationWrite = new Guid( "4f84cb24-5286-4b31-955f-3337aa96e188" );
		public static readonly Guid PolicyEnable = new Guid( "e0bf8c6c-78ac-4eb9-802f-9ad039bf4440" );
		public static readonly Guid ApplyToResourceTargets = new Guid( "eb9ce4cd-cda9-42f4-9906-7f381f3646bf" );
	}
}
