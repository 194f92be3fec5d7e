/*
 * Database table names for bulk installation, kept as constants so callers share one spelling.
 */
namespace Brareza.NS.Installation.Bulk
{
	public static class Constants
	{
		public static class TableNames
		{
			public const string FolderBaseFolder				= "FolderBaseFolder";
			public const string Item							= "Item";
			public const string ItemFolder						= "ItemFolder";
			public const string ItemPresentation				= "ItemPresentation";
			public const string ItemReference					= "ItemReference";
			public const string ItemResource_NonPartitioned		= "ItemResource_NonPartitioned";
			public const string ResourceType					= "ResourceType";
			public const string ResourceTypeAttribute			= "ResourceTypeAttribute";
			public const string ResourceTypeHierarchy			= "ResourceTypeHierarchy";
			/// <summary>
			/// Unlike the other entries, this constant's name differs from the table name it holds,
			/// so search by value when tracing where the table is used.
			/// </summary>
			public const string SecurityEntity					= "sec_Entity";
		}
	}
}
