/*
 * Base for platform provider items, with a process-wide cache of every registered provider keyed
 * by item GUID. ProviderList builds the cache on first use from the stored procedure's list and
 * then keeps returning it; nothing here clears or refreshes it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Runtime.InteropServices;
using Brareza.NS.ContextManagement;
using Brareza.NS.ItemManagement;
using Brareza.TaskManagement.Common;
using Brareza.TaskManagement.Common.ClientTask.Platforms;

namespace Brareza.TaskManagement.ClientTask.Platforms
{
	[Guid("964ed3ae-9368-481b-a670-683f9bb62c6d")]
	public abstract class BasePlatformProviderInfo : ManagementItem, IPlatformProviderInfo
	{
		private static readonly object ProviderListLocker = new object();

		/// <summary>
		/// The field is volatile and is assigned only after the dictionary is fully filled, so the
		/// unlocked null check never sees a partial list.
		/// </summary>
		private static volatile Dictionary<Guid, BasePlatformProviderInfo> m_providerList = null;

		public static Dictionary<Guid, BasePlatformProviderInfo> ProviderList
		{
			get
			{
				if(m_providerList == null)
				{
					lock(ProviderListLocker)
					{
						// The field is checked again under the lock because another thread may
						// have built the list while this one waited.
						if (m_providerList != null)
						{
							return m_providerList;
						}
						
						Dictionary<Guid, BasePlatformProviderInfo> providerList = new Dictionary<Guid, BasePlatformProviderInfo>();
						List<NSItemGuid> providers = BasePlatformProviderInfo.GetRegisteredPlatformProviders();
						foreach(NSItemGuid itemGuid in providers)
						{
							// A repeated GUID makes Add throw, which leaves the cache null so the
							// next read tries again; an item that is not a provider is stored as a
							// null value.
							providerList.Add(itemGuid.Guid, Item.GetItem(itemGuid.Guid) as BasePlatformProviderInfo);
						}
						m_providerList = providerList;
					}
				}
				return m_providerList;
			}
		}
		/// <summary>
		/// Returns a list of all the platform providers registered
		/// </summary>
		/// <returns></returns>
		public static List<NSItemGuid> GetRegisteredPlatformProviders()
		{
			List<NSItemGuid> providers = new List<NSItemGuid>();
			using(DatabaseContext dbContext = DatabaseContext.GetContext())
			{
				using(SqlCommand cmd = (SqlCommand) dbContext.CreateCommand())
				{
					// Set the SQL String
					cmd.CommandText = "tmSelectPlatformProviders";
					cmd.CommandType = CommandType.StoredProcedure;
					
					// Execute the command and close the DataReader
					using (SqlDataReader reader = cmd.ExecuteReader())
					{
						while(reader.Read())
						{
							// Only the first column of each row is read, as a GUID, and the
							// database is queried on every call.
							providers.Add( new NSItemGuid(reader.GetGuid(0)) );
						}
					}					
				}
			}
			return providers;
		}
		public abstract string DisplayName { get; }

		public abstract PlatformType PlatformType { get; }

		public abstract NSClassGuid PlatformEditControlGuid { get; }
	}
}
