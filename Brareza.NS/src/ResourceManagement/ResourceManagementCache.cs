namespace Brareza.NS.ResourceManagement {
	using System;
	using System.Collections.Generic;
	using System.Data;
	using System.Data.SqlClient;
	using System.Resources;
	using System.Threading;
	using System.Web;
	using System.Web.Services;
	using System.Web.Services.Protocols;
	using Brareza.Common.Singletons;
	using Brareza.Database;
	using Brareza.NS.Configuration;
	using Brareza.NS.Configuration.Constructs;
	using Brareza.NS.ContextManagement;
	using Brareza.NS.DataAccessLayer;
	using Brareza.NS.GroupCommunications;
	using Brareza.NS.ResourceManagement.Database.DataAccessLayer;
	using Brareza.Resource;

	public static class ResourceManagementCache {

		/// <summary>
		/// The default of 1 keeps caching of default column values on. Any value of 0 or below
		/// turns it off.
		/// </summary>
		public static readonly IntConfigurationSetting DefaultColumnValues = new IntConfigurationSetting("RMC.DefaultColumnValues", 1);

		// use the same size for both types of caches
		private const int TypeCacheSize = 5000;
		private const string TypeCacheName = "RM_TYPE_CACHE";
		private const int TableCacheSize = 5000;
		private const string TableCacheName = "RM_TABLE_CACHE";

		/// <summary>
		/// Locked by <see cref="ResourceTypeCache">ResourceTypeCache's</see> <see cref="ICache.InternalSyncObject">InternalSyncObject</see>.
		/// </summary>
		/// <remarks>
		/// <para>
		/// The <see cref="DataClasses"/> should be reasonably small to avoid RAM waste, estimated at about 30E+3 bytes per ResourceType.
		/// </para>
		/// </remarks>
		private class ResourceTypeCacheEntry {
			public readonly Guid ResourceTypeGuid;
			/// <summary>
			/// Approx. 15E+3 bytes per ResourceType.
			/// </summary>
			public DataTable DataClasses;
			/// <summary>
			/// Approx. 15E+3 bytes per ResourceType.
			/// </summary>
			public readonly ResourceAssociationsForResourceType Associations = new ResourceAssociationsForResourceType();

			public ResourceTypeCacheEntry(Guid guid) {
				this.ResourceTypeGuid = guid;
			}
		}

		/// <summary>
		/// Locked by <see cref="TableCache">TableCache's</see> <see cref="ICache.InternalSyncObject">InternalSyncObject</see>.
		/// </summary>
		private class TableCacheEntry {
			public readonly string TableName;
			public IList<DefaultColumnValue> Defaults;
			/// <summary>
			/// Approx. 5E+3 bytes per ResourceType.
			/// </summary>
			public DataTable Schema;
			/// <summary>
			/// Approx. 1E+3 bytes per ResourceType.
			/// </summary>
			public IList<ColumnType> Types;

			public TableCacheEntry(string tableName) {
				this.TableName = tableName;
			}
		}

		/// <summary>
		/// Unified container for 2 different association types ("To" and "From")
		/// </summary>
		private class ResourceAssociationsForResourceType {
			public AssociationTuple Child;
			public AssociationTuple Parent;
		}

		/// <summary>
		/// Actual container for 2 different association's "Guid" and "Direct" types
		/// </summary>
		private class AssociationTuple {
			public readonly ICollection<Guid> All;
			public readonly ICollection<Guid> Direct;

			public AssociationTuple(Tuple<List<Guid>, List<Guid>> t) {
				// The lists are exposed as read-only wrappers, so callers cannot change the
				// collections stored in the cache.
				this.All = t.Item1.AsReadOnly();
				this.Direct = t.Item2.AsReadOnly();
			}
		}

		/// <summary>
		/// Loads the cache entry info for a given resource type
		/// </summary>
		private static DataTable GetEntryDataClasses(ResourceTypeCacheEntry e) {
			// A null DataClasses means not loaded yet. If the load itself returns null, the next
			// call queries the database again.
			return e.DataClasses ?? (e.DataClasses = DataAccessLayer<DatabaseHelper>.Instance.spGetResourceDataClasses(Guid.Empty, e.ResourceTypeGuid));
		}

		/// <summary>
		/// Tries to retrieve a ResourceTypeCacheEntry object from the ResourceTypeCache
		/// by checking for the presence of a key <paramref name="resourceTypeGuid"/>.
		/// If that fails, it creates a new entry, puts it into the cache (thus replacing whatever
		/// was already there), and returns it.
		/// In any case, it passes that entry as
		/// an argument to a getting function and returns its return value.
		/// </summary>
		private static T EnsureTypeEntry<T>(Guid resourceTypeGuid, Func<ResourceTypeCacheEntry, T> getter) {
			// lockTaken tells the finally block whether Monitor.Enter really took the lock, so
			// Exit is never called on a lock this thread does not hold.
			bool lockTaken = false;
			object syncObject = null;
			ResourceTypeCacheEntry entry;
			try {
				// The lock covers only the lookup and the insert. The getter runs after it is
				// released, so a slow database load never holds up other lookups in the type
				// cache.
				Monitor.Enter(syncObject = ResourceTypeCache.Value.InternalSyncObject, ref lockTaken);
				if (!ResourceTypeCache.Value.TryGetValue(resourceTypeGuid, out entry)) {
					entry = new ResourceTypeCacheEntry(resourceTypeGuid);
					// The key is always the same guid the entry holds, so ResourceTypeGuid stays
					// in line with its slot in the cache.
					ResourceTypeCache.Value[resourceTypeGuid] = entry;
				}
			} finally {
				if (lockTaken) {
					Monitor.Exit(syncObject);
				}
			}
			return getter(entry);
		}

		/// <summary>
		/// Loads the cache entry info for a given ResourceType
		/// </summary>
		private static AssociationTuple LoadAssociationsTypes(Guid resourceTypeGuid, bool asParent) {
			// the script accepts both "To" and "From", ie, it returns "Direct" or "All"
			string q = "exec spGetResourceAssociationTypes 0x0,'" + resourceTypeGuid + "'," + (asParent ? 1 : 0);
			// Each list starts with a capacity of 5. The lists grow as needed when more rows come
			// back.
			var result = DatabaseAbilities.ExecuteContainer(q, new Tuple<List<Guid>, List<Guid>>(new List<Guid>(5), new List<Guid>(5)), (SqlDataReader reader, Tuple<List<Guid>, List<Guid>> tuple) => {
				// column 0 == the guid; column 1 == "inheritedProperties" 0/1 flag - if zero, then it's "direct" type
				var guid = reader.GetGuid(0);
				// A flag of 0 marks a direct type. Every row, direct or not, is also added to All,
				// so Direct is always a subset of All.
				if(reader.GetInt32(1) == 0) {
					tuple.Item2.Add(guid);
				}
				tuple.Item1.Add(guid);
			});
			return new AssociationTuple(result);
		}

		/// <summary>
		/// Loads the cache entry info for a given ResourceType
		/// </summary>
		private static ICollection<Guid> GetEntryAssociations(ResourceTypeCacheEntry e, bool asParent, bool includeInheritedAssociationTypes) {
			if(asParent) {
				// Parent and Child load separately, each on its first request. One fetch fills
				// both the All and the Direct lists for that direction.
				if(e.Associations.Parent == null) {
					e.Associations.Parent = LoadAssociationsTypes(e.ResourceTypeGuid, true);
				}
				// With inherited types included, All is returned. Without them, Direct is
				// returned.
				return (includeInheritedAssociationTypes ? e.Associations.Parent.All : e.Associations.Parent.Direct);
			} else {
				if(e.Associations.Child == null) {
					e.Associations.Child = LoadAssociationsTypes(e.ResourceTypeGuid, false);
				}
				return (includeInheritedAssociationTypes ? e.Associations.Child.All : e.Associations.Child.Direct);
			}
		}

		/// <summary>
		/// Tries to retrieve a ResourceTypeCacheEntry object from the ResourceTypeCache
		/// by checking for the presence of a key <paramref name="resourceTypeGuid"/>.
		/// If that fails, it creates a new entry, puts it into the cache (thus replacing whatever
		/// was already there), and returns it.
		/// In any case, it returns the entry's associations.
		/// </summary>
		private static ICollection<Guid> EnsureTypeEntry(
			Guid resourceTypeGuid,
			bool asParent,
			bool includeInheritedAssociationTypes)
		{
			bool lockTaken = false;
			object syncObject = null;
			ResourceTypeCacheEntry entry;
			try {
				Monitor.Enter(syncObject = ResourceTypeCache.Value.InternalSyncObject, ref lockTaken);
				if (!ResourceTypeCache.Value.TryGetValue(resourceTypeGuid, out entry)) {
					entry = new ResourceTypeCacheEntry(resourceTypeGuid);
					ResourceTypeCache.Value[resourceTypeGuid] = entry;
				}
			} finally {
				if (lockTaken) {
					Monitor.Exit(syncObject);
				}
			}
			return GetEntryAssociations(entry, asParent, includeInheritedAssociationTypes);
		}

		private static IList<DefaultColumnValue> GetEntryDefaults(TableCacheEntry e) {
			// The defaults list is stored as a read-only wrapper, so every caller shares one list
			// that none of them can change.
			return e.Defaults ?? (e.Defaults = DataAccessLayer<DatabaseHelper>.Instance.spGetDefaultColumnValuesForTable(e.TableName).AsReadOnly());
		}

		private static IList<ColumnType> GetEntryColumnTypes(TableCacheEntry e) {
			return e.Types ?? (e.Types = GetColumnTypesRetried(e.TableName).AsReadOnly());
		}

		private static DataTable GetTableEntrySchema(TableCacheEntry e) {
			return e.Schema ?? (e.Schema = GetSchemaFromDatabase(e.TableName));
		}

		/// <summary>
		/// Gets or creates the TableCache entry for <paramref name="tableName"/>
		/// and returns the value of the getting function for it.
		/// </summary>
		private static T EnsureTableEntry<T>(string tableName, Func<TableCacheEntry, T> getter) {
			bool lockTaken = false;
			object syncObject = null;
			TableCacheEntry entry;
			try {
				Monitor.Enter(syncObject = TableCache.Value.InternalSyncObject, ref lockTaken);
				if (!TableCache.Value.TryGetValue(tableName, out entry)) {
					entry = new TableCacheEntry(tableName);
					TableCache.Value[tableName] = entry;
				}
			} finally {
				if (lockTaken) {
					Monitor.Exit(syncObject);
				}
			}
			return getter(entry);
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
		public static DataTable GetResourceTypeDataClasses(Guid resourceTypeGuid) {
			return EnsureTypeEntry(resourceTypeGuid, GetEntryDataClasses);
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
		public static ICollection<Guid> GetResourceTypeAssociations(Guid resourceTypeGuid, bool asParent) {
			// This overload includes inherited association types by default.
			return GetResourceTypeAssociations(resourceTypeGuid, asParent, true);
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
		public static ICollection<Guid> GetResourceTypeAssociations(Guid resourceTypeGuid, bool asParent, bool includeInheritedAssociationTypes) {
			return EnsureTypeEntry(resourceTypeGuid, asParent, includeInheritedAssociationTypes);
		}

		public static DataTable GetSchema(string tableName) {
			if(string.IsNullOrEmpty(tableName)) throw new ArgumentException("tableName");
			if (IsTempTableName(tableName)) return GetSchemaFromDatabase(tableName);

			// Unifying the name lets different spellings of the same table share one cache entry.
			var dt = EnsureTableEntry(UnifyTableName(tableName), GetTableEntrySchema);
			// Clone copies the structure only, never the rows. Callers get their own table and
			// cannot change the cached schema.
			return (dt != null ? dt.Clone() : null);
		}

		public static DataTable GetSchemaFromDatabase(string tableName) {
			using (var ctx = DatabaseContext<AdminDatabaseContext>.GetContext()) {
				// "top 0" and "where 1=0" return no rows. FillSchema then reads only the column
				// metadata.
				using (var da = (SqlDataAdapter) ctx.CreateDataAdapter("select top 0 * from " + tableName + " with(nolock) where 1=0")) {
					var dt = new DataTable();
					// SchemaType.Mapped applies the adapter's table mappings to the schema it
					// fills in.
					da.FillSchema(dt, SchemaType.Mapped);
					return dt;
				}
			}
		}

		/// <summary>
		/// Unifies table name to [db . schema], where db and schema can be missing sometimes;
		/// square brackets match the case when query(?) receives such identifier;
		/// </summary>
		internal static string UnifyTableName(string tableName) {
			int dot = tableName.IndexOf('.');
			// A leading dot gives an index of 0, not greater than 0, so such names fall through to
			// the "[dbo]." branch below.
			if(dot > 0) {
				// Names that already start with "[dbo].[" have their first dot at index 5 and are
				// returned as they are, with no further work.
				if(dot == 5 && tableName.StartsWith("[dbo].[")) return tableName;	// most often case

				// The split is at the first dot only. "x.Item" becomes "[x].[Item]", and in
				// "a.b.c" the part "b.c" is wrapped whole, as "[b.c]".
				var db = tableName.Substring(0, dot);
				// A name part not yet in brackets has each ']' doubled and is then wrapped. For
				// example, "a]b" becomes "[a]]b]".
				if(db[0] != '[') db = '[' + db.Replace("]", "]]") + ']';
				tableName = tableName.Substring(dot + 1);

				if(tableName[0] != '[') tableName = '[' + tableName.Replace("]", "]]") + ']';
				return db + '.' + tableName;
			}

			// rare case
			return "[dbo]." + (tableName[0] != '[' ? '[' + tableName.Replace("]", "]]") + ']' : tableName);
		}

		public static IList<ColumnType> GetColumnTypes(string tableName) {
			if(string.IsNullOrEmpty(tableName)) throw new ArgumentException("tableName");

			// tst tables
			if(IsTempTableName(tableName)) return GetColumnTypesRetried(tableName);

			// set table case
			return EnsureTableEntry(UnifyTableName(tableName), GetEntryColumnTypes);
		}

		private static List<ColumnType> GetColumnTypesRetried(string tableName) {
			// The column-type query is retried on deadlock. Temp tables and cache misses both come
			// through here.
			return AdminDatabaseContext.PerformWithDeadlockRetry(ctx => DataAccessLayer<DatabaseHelper>.Instance.spColumnTypesGet(tableName), "Get table column types", "ResourceManagementCache");
		}

		/// <summary>
		/// The whole table entry is removed, so the cached schema and defaults are dropped together
		/// with the column types.
		/// </summary>
		internal static void InvalidateTableColumnTypes(string tableName) {
			// tst tables
			if(IsTempTableName(tableName)) return;

			// if null then nothing cached
			if(TableCache.IsValueCreated) TableCache.Value.Remove(UnifyTableName(tableName));
		}

		public static void InvalidateTableColumnTypes() {
			// This overload empties the whole table cache, not only the column types.
			if(TableCache.IsValueCreated) TableCache.Value.Clear();
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
		internal static bool IsTempTableName(string tableName) {
			// Names containing '#' or '@' never go into the table cache. Every public getter
			// checks this first and goes to the database directly.
			return tableName.IndexOf('#') >= 0 || tableName.IndexOf('@') >= 0;
		}

		/// <summary>
		/// RMC.DefaultColumnValues=0: then skip caching and return whatever the script returns;
		/// </summary>
		private static bool CacheDefaultColumnValues {
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
			get {return DefaultColumnValues.Value > 0;}
		}

		public static IList<DefaultColumnValue> GetDefaultColumnValuesForTable(string tableName) {
			if(string.IsNullOrEmpty(tableName)) throw new ArgumentException("tableName");

			// When caching is off, or the name is a temp name, every call goes to the database and
			// nothing is stored.
			if (IsTempTableName(tableName) || !CacheDefaultColumnValues) return DataAccessLayer<DatabaseHelper>.Instance.spGetDefaultColumnValuesForTable(tableName);

			return EnsureTableEntry(UnifyTableName(tableName), GetEntryDefaults);
		}

		internal static void Clear() {
			if(TableCache.IsValueCreated) TableCache.Value.Clear();
			if(ResourceTypeCache.IsValueCreated) ResourceTypeCache.Value.Clear();
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
		internal static void InvalidateAssociationType(Guid rat) {
			// this is not a specific item - it drops entire cache
			ResourceTypeCache.Value.Clear();
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
		internal static void InvalidateAssociationType(ResourceAssociationType rat) {
			InvalidateAssociationType(rat.Guid);
		}

		internal static void InvalidateResourceType(Guid rt) {
			// clear these, because incoming changes can make all these cache entries stale
			ResourceTypeAttributesCache.Clear();
			ResourceTypeCache.Value.Clear();
			TableCache.Value.Clear();
		}

		/// <summary>
		/// Both caches are created lazily on first use, each with room for 5000 entries under its
		/// own shared name.
		/// </summary>
		private static readonly Singleton<NSSharedCache<Guid, ResourceTypeCacheEntry>> ResourceTypeCache = new Singleton<NSSharedCache<Guid, ResourceTypeCacheEntry>>(() => new NSSharedCache<Guid, ResourceTypeCacheEntry>(TypeCacheSize, TypeCacheName));
		private static readonly Singleton<NSSharedCache<string, TableCacheEntry>> TableCache = new Singleton<NSSharedCache<string, TableCacheEntry>>(() => new NSSharedCache<string, TableCacheEntry>(TableCacheSize, TableCacheName));
	}

}
