/*
 * Provides read-only resource lists over delay-loaded collections, plus a system scope collection
 * whose membership is refreshed for one resource type. ResourceTypeSystemScopeCollection stores
 * that type as a single item reference under a fixed hint and caches the Guid in a field. Setting
 * the type also makes it the base Guid from which Name and Description are localized. OnLoad reads
 * the stored BaseGuid back from ItemPresentation. OnSchedule calls a stored procedure that adds
 * and removes members for the type, and logs the counts only when something changed.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Runtime.InteropServices;

using Brareza.NS;
using Brareza.NS.Logging;
using Brareza.NS.Exceptions;
using Brareza.NS.Utilities;
using Brareza.NS.Security;
using Brareza.NS.DataAccessLayer;
using Brareza.NS.ItemManagement;
using Brareza.NS.Scoping;
using Brareza.NS.ResourceManagement;
using Brareza.NS.StandardItems.Collection.Scoping.DataAccessLayer;
using Brareza.NS.StandardItems.Query;
using System.Data.Common;
using Brareza.NS.ContextManagement;
using Brareza.Profiling.CodeProfiling;
using Brareza.Database.DataAccessLayer;
using Brareza.Database;
using Brareza.NS.ItemManagement.DataAccessLayer;
using Brareza.Parameters;

namespace Brareza.NS.StandardItems.Collection.Scoping
{
    using Resource = Brareza.NS.ResourceManagement.Resource;
    #region ResourceList<T> Class

    /// <summary>
    /// Only hands the list to the read-only base and adds no members of its own.
    /// </summary>
    [Serializable]
    public class ResourceList<T> : Brareza.NS.ItemManagement.DelayLoad.ReadOnlyDelayLoadCollection<T>,
                                   IResourceList<T> where T : Resource
    {
        public ResourceList(Brareza.NS.ItemManagement.DelayLoad.DelayLoadCollection<T> list)
            : base( list )
        {
        }
    }

    /// <summary>
    /// Non-generic form, fixed to Resource, for code that works with IResourceList.
    /// </summary>
    [Serializable]
    public class ResourceList : ResourceList<Resource>, IResourceList
    {
        public ResourceList(Brareza.NS.ItemManagement.DelayLoad.DelayLoadCollection<Resource> list)
            : base(list)
        {
        }
    }

    #endregion

	#region ResourceTypeSystemScopeCollection

	[Serializable]
	[Guid("A2198EBD-40E3-4108-9F51-9CEC689A19E9")]
    public class ResourceTypeSystemScopeCollection : SystemScopeCollection
    {
        /// <summary>
        /// Empty means not yet read. The getter then looks up the reference, so an item with no
        /// reference checks again on every read.
        /// </summary>
        private Guid _resourceTypeGuid = Guid.Empty;

        /// <summary>
        /// Hint under which the single resource type reference is stored and found.
        /// </summary>
        private readonly string ScopeCollectionResourceTypeHint = "scopecollectionresourcetype";

        /// <summary>
        /// InheritableType is OR-ed in, so any other attributes already set are kept.
        /// </summary>
        public ResourceTypeSystemScopeCollection()
        {
            // turn on explicit instance specification
            ItemAttributes |= ItemAttributes.InheritableType;
		}

        public ResourceTypeSystemScopeCollection(Guid scopeSetGuid)
            : base(scopeSetGuid)
        {
            // turn on explicit instance specification
            ItemAttributes |= ItemAttributes.InheritableType;
        }

		public override string Name
		{
			get
			{
                // Returns localized text keyed by m_baseGuid. The setter writes to the base
                // property, which this getter does not read.
                return Brareza.NS.Utilities.StringManager2.GetString(m_baseGuid, "item.name");
			}
			set
			{
				base.Name = value;
			}
		}

		public override string Description
		{
			get
			{
                // Like Name, this reads localized text keyed by m_baseGuid, while the setter
                // writes to the base property.
                return Brareza.NS.Utilities.StringManager2.GetString(m_baseGuid, "item.description");
			}
			set
			{
				base.Description = value;
			}
		}

        protected override void OnLoad()
        {
            // Base load runs first so Guid is set before the query uses it.
            base.OnLoad();
            using (DatabaseContext databaseContext = DatabaseContext.GetContext())
            {
                IDbCommand baseGuidCommand =
                    databaseContext.CreateCommand("SELECT BaseGuid FROM ItemPresentation WHERE Guid = @Guid");
                databaseContext.AddParameter(baseGuidCommand, "@Guid", DbType.Guid).Value = Guid;
                object result = baseGuidCommand.ExecuteScalar();
                // A missing ItemPresentation row gives null, and a NULL BaseGuid gives DBNull.
                // Neither is a Guid, so m_baseGuid keeps its earlier value in both cases.
                if (result != null && result is Guid)
                {
                    m_baseGuid = (Guid) result;
                }
            }
        }

		public override void OnSchedule(string identifier)
		{
            using (CodeProfiler profiler = CodeProfiler.StartProfiling("ResourceTypeSystemScopeCollection", "OnSchedule"))
			{
                // StartProfiling can return null, so the Name parameter is attached only when a
                // profiler exists.
                if (profiler != null)
                {
                    CodeProfiler.AttachFunctionParameter(profiler, "Name", Name);
                }

                int added = 0, removed = 0;
                // The procedure takes this collection's Guid and the resource type, and reports
                // how many members were added and removed through out parameters.
                DataAccessLayer<ScopingDataAccessLayer>.Instance.spResourceTypeSystemScopeCollectionUpdate(Guid,
                                                                                                           ResourceTypeGuid,
                                                                                                           out added,
                                                                                                           out removed);
                // Logs only on change: 3 added and 0 removed writes one entry, while 0 and 0
                // writes nothing.
                if (added > 0 || removed > 0)
                {
                    EventLog.ReportInfo(
                        string.Format("System Scope Collection '{0}' updated. {1} resource(s) added, {2} resource(s) removed",
                                      Guid.ToString("B"),
                                      added.ToString(),
                                      removed.ToString()));
                }
			}
		}

        public virtual Guid ResourceTypeGuid
        {
            get
            {
                if (_resourceTypeGuid == Guid.Empty)
                {
                    ItemReferenceCollection references = References[ScopeCollectionResourceTypeHint];
                    if (references.Count > 0)
                    {
                        // Only the first matching reference is used, and its child item Guid
                        // becomes the cached type.
                        _resourceTypeGuid = references.GetFirst(ScopeCollectionResourceTypeHint).ChildItemGuid;
                    }
                }

                return _resourceTypeGuid;
            }
            set
            {
                // this item never has more than a single instance of the reference
                References.ClearReferences(ScopeCollectionResourceTypeHint);

                // Stored as a RelatedChild reference so the getter can read the type back through
                // ChildItemGuid.
                ItemReference reference = new ItemReference(value,
                                                            ScopeCollectionResourceTypeHint,
                                                            ItemReferenceType.RelatedChild);
                References.Add(reference);

                _resourceTypeGuid = value;
                // The type also becomes the base Guid, so Name and Description then return that
                // type's localized strings.
                m_baseGuid = value;
            }
        }
    }
    #endregion
}
