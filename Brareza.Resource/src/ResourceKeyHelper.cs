using System;
using System.Data.SqlClient;

using Brareza.NS.ContextManagement;
using Brareza.NS.DataAccessLayer;
using Brareza.NS.ResourceManagement.DataAccessLayer;

namespace Brareza.Resource
{
	/// <summary>
	/// Registers the keys by which resources of a type are merged (the same key value means the
	/// same resource) or promoted, by key name or by resource type key item.
	/// </summary>
	public static class ResourceKeyHelper
	{
		public static void AddMergingResourceTypeKey(Guid resourceTypeGuid, Guid resourceTypeKeyGuid)
		{
			DataAccessLayer<ResourceManagementDataAccessLayer>.Instance.spResourceTypeMergeKeyInsert3(resourceTypeGuid, null, resourceTypeKeyGuid);
		}

		public static void ClearMergingResourceTypeKey(Guid resourceTypeGuid, Guid resourceTypeKeyGuid)
		{
			Execute("delete ResourceTypeMergeKey where ResourceTypeGuid = @resourceTypeGuid and KeyGuid = @keyGuid",
				resourceTypeGuid, "@keyGuid", resourceTypeKeyGuid);
		}

		public static void AddPromotionResourceKey(Guid resourceTypeGuid, string keyName)
		{
			Execute(@"if not exists (select 1 from ResourceTypePromoteKey where ResourceTypeGuid = @resourceTypeGuid and KeyName = @keyName)
				insert into ResourceTypePromoteKey (ResourceTypeGuid, KeyName) values (@resourceTypeGuid, @keyName)",
				resourceTypeGuid, "@keyName", keyName);
		}

		public static void AddPromotionResourceTypeKey(Guid resourceTypeGuid, Guid resourceTypeKeyGuid)
		{
			Execute(@"if not exists (select 1 from ResourceTypePromoteKey where ResourceTypeGuid = @resourceTypeGuid and KeyGuid = @keyGuid)
				insert into ResourceTypePromoteKey (ResourceTypeGuid, KeyGuid) values (@resourceTypeGuid, @keyGuid)",
				resourceTypeGuid, "@keyGuid", resourceTypeKeyGuid);
		}

		private static void Execute(string sql, Guid resourceTypeGuid, string keyParameter, object key)
		{
			using (DatabaseContext dbContext = DatabaseContext.GetContext())
			{
				SqlCommand cmd = (SqlCommand)dbContext.CreateCommand(sql);
				cmd.Parameters.AddWithValue("@resourceTypeGuid", resourceTypeGuid);
				cmd.Parameters.AddWithValue(keyParameter, key);
				cmd.ExecuteNonQuery();
			}
		}
	}
}
