using System;
using System.Collections.Generic;
using System.Text;
using System.Globalization;
using System.Linq;
using System.Security;

using Brareza.NS.DataAccessLayer;
using Brareza.NS.ItemManagement;
using Brareza.NS.ItemManagement.DelayLoad;
using Brareza.NS.ResourceManagement;
using Brareza.NS.Scoping;
using Brareza.NS.Security;
using Brareza.Profiling.CodeProfiling;

using Brareza.NS.StandardItems.Collection.Scoping.DataAccessLayer;
using Brareza.Common;
using Brareza.Common.Collections.Generic;



namespace Brareza.NS.StandardItems.Collection.Scoping
{
	using Resource = Brareza.NS.ResourceManagement.Resource;
	/// <summary>
	/// Helper function / methods helping the user deal with Scoping objects and related tasks.
	/// </summary>
	public static class ScopeHelper
	{
		/// <summary>
		/// Guid of the Built-in "All" scope set
		/// </summary>
		public static Guid AllScopeSetGuid { get { return _allScopeSetGuid; } }
		private static readonly Guid _allScopeSetGuid = new Guid("D8C07867-F25B-41AF-9C6A-82C1086B2179");

		/// <summary>
		/// Guid of the Built-in "All" scope collection
		/// </summary>
		public static Guid AllScopeCollectionGuid { get { return m_allScopeCollectionGuid; } }
		private static readonly Guid m_allScopeCollectionGuid = new Guid("CAFC430C-6705-4A21-8E39-7AA0DA861A87");

		/// <summary>
		/// Guid of the Built-in "Computer" scope collection
		/// </summary>
		public static Guid ComputerScopeCollectionGuid { get { return m_computerScopeCollectionGuid; } }
		private static readonly Guid m_computerScopeCollectionGuid = new Guid("91c68fcb-1822-e793-b59c-2684e99a64cd");

        /// <summary>
        /// Guid of the Built-in "User" scope collection
        /// </summary>
        public static Guid UserScopeCollectionGuid { get { return m_userScopeCollectionGuid; } }
        private static readonly Guid m_userScopeCollectionGuid = new Guid("bd77070c-d826-64a7-1e7b-0d65b4ab8ea6");
		
        /// <summary>
		/// Guid of the Built-in "Resource Views"(resource type organized) folder.
		/// </summary>
		public static Guid ResourceViewsFolderGuid { get { return m_resourceViewsFolderGuid; } }
		private static readonly Guid m_resourceViewsFolderGuid = new Guid("42441BEE-BC0F-469c-8A66-06288CB1B8AF");
		
		/// <summary>
		/// Guid of the Built-in "Unassigned Resources" scope collection
		/// </summary>
		[Obsolete("The 'AllUnassignedScopeCollection' Resource Group has been removed. Please use the 'AllScopeCollectionGuid' property instead", false)]
		public static Guid AllUnassignedScopeCollectionGuid { get { return m_allScopeCollectionGuid; } }

        /// <summary>
        /// Gets the ResourceList of Resources in a given ScopeCollection, accounting for inherited membership
        /// </summary>
        /// <param name="scopeCollectionGuid">The scope collection Guid.</param>
        /// <returns></returns>
        public static IResourceList GetInheritedMembership(Guid scopeCollectionGuid)
        {
            // Membership is the current user's trustee Guids joined with commas. An empty list
            // joins to "", and the overload below returns an empty result for that.
            return GetInheritedMembership(scopeCollectionGuid, string.Join(",",SecurityTrusteeManager.GetCurrentUserMemberships()));
        }
		
		/// <summary>
		/// Gets the ResourceList of Resources in a given ScopeCollection, accounting for inherited membership
		/// </summary>
		/// <param name="scopeCollectionGuid">Guid of the Scope Collections to be used.</param>
		/// <param name="trusteeMembership">Is the membership of the trustee.  This determines which permissions
		/// will be used for filtering scoped content.</param>
		/// <returns></returns>
		public static IResourceList GetInheritedMembership(Guid scopeCollectionGuid, string trusteeMembership)
		{
			using (CodeProfiler profiler = CodeProfiler.StartProfiling("ScopeHelper", "GetInheritedMembership"))
			{
				CodeProfiler.AttachFunctionParameter(profiler, "scopeCollectionGuid", scopeCollectionGuid);
				
				// create the resource delay load collection to be used for results
				DelayLoadCollection<Resource> resources = new DelayLoadCollection<Resource>();
				
				// If scope collection guid is empty, there is no scope and then
				// we return an empty result since there can be no properly
				// scoped content.
				if (scopeCollectionGuid == Guid.Empty
					|| string.IsNullOrEmpty(trusteeMembership))
				{
					// return an empty resource list
					return new ResourceList(resources);
				}
				
				// get the instance of the dal
				ScopingDataAccessLayer dal = (ScopingDataAccessLayer)DataAccessLayer<ScopingDataAccessLayer>.Instance;
				
				// Get the list of Guids from our DataAccessLayer
				List<Guid> resourceGuids = dal.spGetTrusteeScopeCollectionMembers(scopeCollectionGuid, trusteeMembership);
				// if there is any value to the list from our DAL, add it to our results collection
				if (resourceGuids != null)
				{
					// add the found resources to the delay load collection
					resources.AddRange(resourceGuids);
				}

				// return a resource list from our results
				return new ResourceList(resources);
			}
		}

		/// <summary>
		/// Gets the ResourceList of Resources in a given ScopeCollection, accounting for inherited membership
		/// </summary>
		/// <param name="scopeCollectionGuid">The scope collection Guid.</param>
		/// <param name="resourceTypeGuid">The resource type Guid.</param>
		/// <returns></returns>
		public static IResourceList GetInheritedMembershipByResourceType(Guid scopeCollectionGuid, Guid resourceTypeGuid)
		{
			// This overload passes true to GetCurrentUserMemberships. The no-type overload above
			// uses the parameterless call, and the delay-load overloads pass false.
			return GetInheritedMembershipByResourceType(scopeCollectionGuid, resourceTypeGuid, string.Join(",",SecurityTrusteeManager.GetCurrentUserMemberships(true)));
		}

		/// <summary>
		/// Gets the ResourceList of resources of a specific ResourceType from a given ScopeCollection 
		/// (with respect to inherited membership).
		/// </summary>
		/// <remarks>If no resource type is specified, an empty list is returned.</remarks>
		/// <param name="scopeCollectionGuid">Guid of the Scope Collections to be used.</param>
		/// <param name="resourceTypeGuid">Guid of the Resource Type to be filtered with.</param>
		/// <param name="trusteeMembership">Comma delimited string of Trustee Guids representing the
		/// membership of the user.</param>
		/// <returns></returns>
		public static IResourceList GetInheritedMembershipByResourceType(Guid scopeCollectionGuid, Guid resourceTypeGuid, string trusteeMembership)
		{
			using (CodeProfiler profiler = CodeProfiler.StartProfiling("ScopeHelper", "GetInheritedMembershipByResourceType"))
			{
				CodeProfiler.AttachFunctionParameter(profiler, "scopeCollectionGuid", scopeCollectionGuid);
				CodeProfiler.AttachFunctionParameter(profiler, "resourceTypeGuid", resourceTypeGuid);
				CodeProfiler.AttachFunctionParameter(profiler, "trusteeMembership", trusteeMembership);
				
				// Guard to ensure no parameter is empty.
				if (string.IsNullOrEmpty(trusteeMembership)
					|| resourceTypeGuid == Guid.Empty
					|| scopeCollectionGuid == Guid.Empty)
				{
					return new ResourceList(new DelayLoadCollection<Resource>());
				}
				
				// Here is the actual dal call where database work is done to get the list of 
				// resources using the dbo.spGetTrusteeScopeCollectionMembersByResourceTypeGuid()
				// sproc.
				List<Guid> resourceGuids =
					DataAccessLayer<ScopingDataAccessLayer>
					.Instance
					.spGetTrusteeScopeCollectionMembersByResourceTypeGuid(scopeCollectionGuid, trusteeMembership, resourceTypeGuid);
				
				DelayLoadCollection<Resource> resources = null;
				
				// If empty create a dummy result to avoid exceptions
				if (resourceGuids == null || resourceGuids.Count == 0)
				{
					resources = new DelayLoadCollection<Resource>();
				}
				else
				{
					resources = new DelayLoadCollection<Resource>(resourceGuids);
				}
				
				return new ResourceList(resources);
			}
		}

		/// <summary>
		/// Retrieves a list of Guids of all the available Scope Sets in the current repository.
		/// </summary>
		/// <returns>A List of guids representing the resulting Scope Sets</returns>
		public static IScopeSetList GetScopeSets()
		{
			using (CodeProfiler profiler = CodeProfiler.StartProfiling("ScopeHelper", "GetScopeSets"))
			{
				// Get the instance of the dal
				ScopingDataAccessLayer dal = (ScopingDataAccessLayer)DataAccessLayer<ScopingDataAccessLayer>.Instance;
				
				// Get the list of Guids from our DataAccessLayer
				List<Guid> scopeSetGuids = dal.spGetScopeSets();
				
				// Guard to ensure we actually got some scope sets
				DelayLoadCollection<IScopeSet> scopeSets = null;
				
				// If there were no results create an empty list to avoid exceptions
				if (scopeSetGuids == null || scopeSetGuids.Count == 0)
				{
					scopeSets = new DelayLoadCollection<IScopeSet>();
				}
				else
				{
					// Obviously if we have some we add them
					scopeSets = new DelayLoadCollection<IScopeSet>(scopeSetGuids);
				}
				
				// return a scope set list from our results
				return new ScopeSetList(scopeSets);
			}
		}
		
		/// <summary>
		/// Retrieves a list of Guids of all the available Scope Collections in the given scope set
		/// </summary>
		/// <param name="scopeSetGuid">Guid that represents the Scope Set you wish to retrieve 
		/// available scope collections for</param>
		/// <returns>A List of guids representing the resulting Scope Collections</returns>
		public static IScopeCollectionList GetScopeSetCollections(Guid scopeSetGuid)
		{
			using (CodeProfiler profiler = CodeProfiler.StartProfiling("ScopeHelper", "GetScopeSetCollections"))
			{
				CodeProfiler.AttachFunctionParameter(profiler, "scopeSetGuid", scopeSetGuid);
				
				// Const guard to ensure the Scope Set Guid passed in is not empty
				if (scopeSetGuid == Guid.Empty)
				{
					return new ScopeCollectionList(new DelayLoadCollection<IScopeCollection>());
				}
				
				// Get the instance of the dal
				ScopingDataAccessLayer dal = (ScopingDataAccessLayer)DataAccessLayer<ScopingDataAccessLayer>.Instance;
				
				// Get the list of Guids from our DataAccessLayer
				List<Guid> scopeCollectionGuids = dal.spGetScopeSetCollections(scopeSetGuid);
				
				// Guard to ensure we actually got some scope collections
				DelayLoadCollection<IScopeCollection> scopeCollections = null;
				
				// If there were no results create an empty list to avoid exceptions
				if (scopeCollectionGuids == null || scopeCollectionGuids.Count == 0)
				{
					scopeCollections = new DelayLoadCollection<IScopeCollection>();
				}
				else
				{
					// Obviously if we have some we add them
					scopeCollections = new DelayLoadCollection<IScopeCollection>(scopeCollectionGuids);
				}
				
				// return a scope collection list from our results
				return new ScopeCollectionList(scopeCollections);
			}
		}
		
		/// <summary>
		/// Retrieves a list of available scope collections for the parameterized core scope set taking trustee
		/// membership into account
		/// </summary>
		/// <param name="scopeSetGuid">The scope set guid.</param>
		/// <param name="trusteeMembership">The trustee membership.</param>
		/// <returns></returns>
		public static IScopeCollectionList GetScopeSetCollections(Guid scopeSetGuid, string trusteeMembership)
		{
			using (CodeProfiler profiler = CodeProfiler.StartProfiling("ScopeHelper", "GetScopeSetCollections"))
			{
				CodeProfiler.AttachFunctionParameter(profiler, "scopeSetGuid", scopeSetGuid);
				CodeProfiler.AttachFunctionParameter(profiler, "trusteeMembership", trusteeMembership);
				
				// Const guard to ensure the Scope Set Guid passed in is not empty
				if (scopeSetGuid == Guid.Empty || string.IsNullOrEmpty(trusteeMembership))
				{
					return new ScopeCollectionList(new DelayLoadCollection<IScopeCollection>());
				}

				List<Guid> scopeCollections = DataAccessLayer<ScopingDataAccessLayer>.Instance.spGetTrusteeScopeSetScopeCollections(scopeSetGuid, trusteeMembership);
				DelayLoadCollection<IScopeCollection> delayScopeCollections;
				
				if (scopeCollections == null || scopeCollections.Count == 0)
				{
					delayScopeCollections = new DelayLoadCollection<IScopeCollection>();
				}
				else
				{
					delayScopeCollections = new DelayLoadCollection<IScopeCollection>(scopeCollections);
				}

				return new ScopeCollectionList(delayScopeCollections);
			}
		}
		
		/// <summary>
		/// Retrieves a list of available system-build scope collections for the parameterized core scope set
		/// <para>System build collections are scope collections designated as items that may not be modified 
		/// (think ResourceView folder, user based views).</para>
		/// </summary>
		/// <param name="scopeSetGuid">Scope Set Guid</param>
		/// <returns>A List of guids representing the resulting Scope Collections</returns>
		public static IScopeCollectionList GetScopeSetSystemCollections(Guid scopeSetGuid)
		{
			// The profiler label is shared with GetScopeSetCollections, so timings for both
			// methods are recorded under the same name.
			using (CodeProfiler profiler = CodeProfiler.StartProfiling("ScopeHelper", "GetScopeSetCollections"))
			{
				CodeProfiler.AttachFunctionParameter(profiler, "scopeSetGuid", scopeSetGuid);
				
				// Const guard to ensure the Scope Set Guid passed in is not empty
				if (scopeSetGuid == Guid.Empty)
				{
					return new ScopeCollectionList(new DelayLoadCollection<IScopeCollection>());
				}
				
				// Get the instance of the dal
				ScopingDataAccessLayer dal = (ScopingDataAccessLayer)DataAccessLayer<ScopingDataAccessLayer>.Instance;
				
				// Get the list of Guids from our DataAccessLayer
				List<Guid> scopeCollectionGuids = dal.spGetScopeSetSystemCollections(scopeSetGuid);
				
				// Guard to ensure we actually got some scope collections
				DelayLoadCollection<IScopeCollection> scopeCollections = null;
				
				// If there were no results create an empty list to avoid exceptions
				if (scopeCollectionGuids == null || scopeCollectionGuids.Count == 0)
				{
					scopeCollections = new DelayLoadCollection<IScopeCollection>();
				}
				else
				{
					// Obviously if we have some we add them
					scopeCollections = new DelayLoadCollection<IScopeCollection>(scopeCollectionGuids);
				}
				
				// return a scope collection list from our results
				return new ScopeCollectionList(scopeCollections);
			}
		}
		
		/// <summary>
		/// Gets the scope collection guid
		/// </summary>
		/// <param name="path">The path.</param>
		/// <returns>The scope collection guid</returns>
		public static Guid GetScopeCollectionGuidFromPath(string path)
		{
			// Get a reference to the dal that will look up the scope collection guid
			ScopingDataAccessLayer dal = ((ScopingDataAccessLayer)DataAccessLayer<ScopingDataAccessLayer>.Instance);
			
			// Have the dal look up the scope collection guid
			return dal.spGetScopeCollectionGuidFromPath(path, CultureInfo.CurrentCulture.Name);
		}

		/// <summary>
		/// Gets the resources the trustee (ie who is logged in) is authorized to see
		/// </summary>
		/// <returns></returns>
		/// <remarks> This is an overload of ScopeHelper.GetTrusteeResources(string trusteeMembership)
		/// using the Trustee that is currently logged in</remarks>
		public static IResourceList GetTrusteeResources()
		{
			using (CodeProfiler.StartProfiling("ScopeHelper", "GetTrusteeResources"))
			{
				
				return GetTrusteeResources(string.Join(",", SecurityTrusteeManager.GetCurrentUserMemberships()));
			}
		}

		/// <summary>
		/// Gets the resources the trustee with the given membership is authorized to see
		/// </summary>
		/// <param name="trusteeMembership">The trustee membership (comma delimited string of Guids).</param>
		/// <returns></returns>
		public static IResourceList GetTrusteeResources(string trusteeMembership)
		{
			using (CodeProfiler profiler = CodeProfiler.StartProfiling("ScopeHelper", "GetTrusteeResources"))
			{
				CodeProfiler.AttachFunctionParameter(profiler, "trusteeMembership", trusteeMembership);
				
				if (string.IsNullOrEmpty(trusteeMembership))
				{
					return new ResourceList(new DelayLoadCollection<Resource>());
				}

                // hard coding Built-in Scope Collection as its immutable and default
                List<Guid> resourceGuids = DataAccessLayer<ScopingDataAccessLayer>.Instance.spGetTrusteeScopeCollectionMembers(new Guid("42441bee-bc0f-469c-8a66-06288cb1b8af"), trusteeMembership);

				DelayLoadCollection<Resource> resources = null;
				if (resourceGuids == null || resourceGuids.Count == 0)
				{
					resources = new DelayLoadCollection<Resource>();
				}
				else
				{
					resources = new DelayLoadCollection<Resource>(resourceGuids);
				}

				return new ResourceList(resources);
			}
		}

		/// <summary>
		/// Gets the resources of a particular type that the trustee (ie who is logged in) is authorized to see
		/// </summary>
		/// <param name="resourceTypeGuid">The Guid of the resource type to filter by.</param>
		/// <returns>ResourceList list of resources the trustee is authorized to see filtered by resourceType</returns>
		public static IResourceList GetTrusteeResourcesByResourceType(Guid resourceTypeGuid)
		{
			using (CodeProfiler.StartProfiling("ScopeHelper", "GetTrusteeResourcesByResourceType"))
			{
				return GetTrusteeResourcesByResourceType(string.Join(",", SecurityTrusteeManager.GetCurrentUserMemberships()), resourceTypeGuid);
			}
		}

		/// <summary>
		/// Gets the resources of a particular type that the trustee with the given membership is authorized to see
		/// </summary>
		/// <param name="trusteeMembership">The trustee membership (comma delimited string of Guids).</param>
		/// <param name="resourceTypeGuid">The Guid of the resource type to filter by.</param>
		/// <returns>ResourceList list of resources the trustee is authorized to see filtered by resourceType</returns>
		public static IResourceList GetTrusteeResourcesByResourceType(string trusteeMembership, Guid resourceTypeGuid)
		{
			using (CodeProfiler profiler = CodeProfiler.StartProfiling("ScopeHelper", "GetTrusteeResourcesByResourceType"))
			{
				CodeProfiler.AttachFunctionParameter(profiler, "trusteeMembership", trusteeMembership);
				
				// An empty type Guid returns empty here, not all types.
				if (string.IsNullOrEmpty(trusteeMembership) || resourceTypeGuid == Guid.Empty)
				{
					return new ResourceList(new DelayLoadCollection<Resource>());
				}

				// hard coding Built-in Scope Collection as its immutable and default
				List<Guid> resourceGuids = DataAccessLayer<ScopingDataAccessLayer>.Instance.spGetTrusteeScopeCollectionMembersByResourceTypeGuid(new Guid("42441bee-bc0f-469c-8a66-06288cb1b8af"), trusteeMembership, resourceTypeGuid);

				DelayLoadCollection<Resource> resources = null;
				if (resourceGuids == null || resourceGuids.Count == 0)
				{
					resources = new DelayLoadCollection<Resource>();
				}
				else
				{
					resources = new DelayLoadCollection<Resource>(resourceGuids);
				}

				return new ResourceList(resources);
			}
		}

		/// <summary>
		/// Gets the inherited resource membership without any security filtering 
		/// and ignoring references only found in scope collection results
		/// </summary>
		/// <param name="scopeCollectionGuid">Guid of the scope collection.</param>
		/// <returns></returns>
		public static IList<Guid> GetInheritedMembershipUnscoped(Guid scopeCollectionGuid)
		{
			using (CodeProfiler profiler = CodeProfiler.StartProfiling("ScopeHelper", "GetInheritedMembershipUnscoped"))
			{
				CodeProfiler.AttachFunctionParameter(profiler, "scopeCollectionGuid", scopeCollectionGuid);
				// This does no trustee filtering. Callers must apply security themselves before
				// showing the results.
				if (scopeCollectionGuid == Guid.Empty)
				{
					return new List<Guid>();
				}

				List<Guid> scopeCollMem = DataAccessLayer<ScopingDataAccessLayer>.Instance.spGetScopeCollectionMembers(scopeCollectionGuid);
				if (scopeCollMem != null)
				{
					// The database list is returned directly, not copied, so a caller that changes
					// it changes that instance.
					return scopeCollMem;
				}
				
				return new List<Guid>();
			}
		}
		
		/// <summary>
		/// Gets the delay load inherited membership unscoped.
		/// </summary>
		/// <param name="scopeCollectionGuid">Guid of the scope collection.</param>
		/// <returns></returns>
		public static IReadOnlyList<DelayLoadIItem<Resource>> GetDelayLoadInheritedMembershipUnscoped(Guid scopeCollectionGuid)
		{
			using (CodeProfiler profiler = CodeProfiler.StartProfiling("ScopeHelper", "GetDelayLoadInheritedMembershipUnscoped"))
			{
				CodeProfiler.AttachFunctionParameter(profiler, "scopeCollectionGuid", scopeCollectionGuid);

				if (scopeCollectionGuid == Guid.Empty)
				{
					return new ReadOnlyList<DelayLoadIItem<Resource>>(new List<DelayLoadIItem<Resource>>(), true);
				}

				IList<Guid> filteredResources = GetInheritedMembershipUnscoped(scopeCollectionGuid);
				if (filteredResources != null)
				{
					return new ReadOnlyList<DelayLoadIItem<Resource>>(DelayLoadItemHelper.GetDelayLoadIItemsByGuid<Resource>(filteredResources, true, ItemLoadFlags.Default, true, true));
				}

				return new ReadOnlyList<DelayLoadIItem<Resource>>(new List<DelayLoadIItem<Resource>>(), true);
			}
		}

        /// <summary>
        /// Gets the delay load inherited membership.
        /// </summary>
        /// <param name="scopeCollectionGuid">Guid of the scope collection.</param>
        /// <returns></returns>
        public static IReadOnlyList<DelayLoadIItem<Resource>> GetDelayLoadInheritedMembership(Guid scopeCollectionGuid)
        {
            return GetDelayLoadInheritedMembership(scopeCollectionGuid, string.Join(",", SecurityTrusteeManager.GetCurrentUserMemberships(false)));
        }
		
		/// <summary>
		/// Gets the inherited membership of a given ScopeCollection and filters according to the current users rights
		/// and Trustee Memebership.
		/// </summary>
		/// <param name="scopeCollectionGuid">Guid of the scope collection.</param>
		/// <param name="trusteeMembership">The trustee membership (comma delimited string of Guids).</param>
		/// <returns></returns>
		public static IReadOnlyList<DelayLoadIItem<Resource>> GetDelayLoadInheritedMembership(Guid scopeCollectionGuid, string trusteeMembership)
		{
			using (CodeProfiler profiler = CodeProfiler.StartProfiling("ScopeHelper", "GetDelayLoadInheritedMembership"))
			{
				CodeProfiler.AttachFunctionParameter(profiler, "scopeCollectionGuid", scopeCollectionGuid);
				CodeProfiler.AttachFunctionParameter(profiler, "trusteeMembership", trusteeMembership);
				// Unlike the generic overload, an empty membership string is not checked here and
				// is passed to the database.
				if (scopeCollectionGuid == Guid.Empty)
				{
					return new ReadOnlyList<DelayLoadIItem<Resource>>(new List<DelayLoadIItem<Resource>>(), true);
				}
				
				List<Guid> filteredResources = DataAccessLayer<ScopingDataAccessLayer>.Instance.spGetTrusteeScopeCollectionMembers(scopeCollectionGuid, trusteeMembership);
				if (filteredResources != null)
				{
					return new ReadOnlyList<DelayLoadIItem<Resource>>(DelayLoadItemHelper.GetDelayLoadIItemsByGuid<Resource>(filteredResources, true, ItemLoadFlags.Default, true, true));
				}

				return new ReadOnlyList<DelayLoadIItem<Resource>>(new List<DelayLoadIItem<Resource>>(), true);
			}
		}
		
		/// <summary>
		/// Gets the delay load inherited membership for a specific scope collection.
		/// </summary>
		/// <param name="scopeCollectionGuid">Guid of the scope collection.</param>
		/// <typeparam name="T">Type of Resource.</typeparam>
		/// <returns></returns>
		public static IReadOnlyList<DelayLoadIItem<T>> GetDelayLoadInheritedMembership<T>(Guid scopeCollectionGuid) where T:Resource
		{
			return GetDelayLoadInheritedMembership<T>(scopeCollectionGuid, string.Join(",", SecurityTrusteeManager.GetCurrentUserMemberships(false)));
		}

		
		/// <summary>
		/// Gets the inherited membership of a given ScopeCollection and filters according to the current users rights
		/// and Trustee Memebership.
		/// </summary>
		/// <param name="scopeCollectionGuid">Guid of the scope collection.</param>
		/// <param name="trusteeMembership">The trustee membership (comma delimited string of Guids).</param>
		public static IReadOnlyList<DelayLoadIItem<T>> GetDelayLoadInheritedMembership<T>(Guid scopeCollectionGuid, string trusteeMembership) where T:Resource
		{
			using (CodeProfiler profiler = CodeProfiler.StartProfiling("ScopeHelper", "GetDelayLoadInheritedMembership"))
			{
				CodeProfiler.AttachFunctionParameter(profiler, "scopeCollectionGuid", scopeCollectionGuid);
				CodeProfiler.AttachFunctionParameter(profiler, "trusteeMembership", trusteeMembership);

				// Both a collection and a membership are required, or the result is empty.
				if (scopeCollectionGuid == Guid.Empty || String.IsNullOrEmpty(trusteeMembership))
				{
					return new ReadOnlyList<DelayLoadIItem<T>>(new List<DelayLoadIItem<T>>(), true);
				}

				List<Guid> typeGuids = new List<Guid>();

				// The base Resource class is looked up by this fixed class Guid instead of
				// typeof(Resource).GUID. Subclasses use their own type GUID attribute. The
				// database call turns the class Guid into the resource type Guids it covers.
				if (typeof(T) == typeof(Resource))
				{
					typeGuids.Add(new Guid("E69F216F-78E8-44E4-94EF-F306A5B7C7B9"));
				}
				else
				{
					typeGuids.Add(typeof(T).GUID);
				}

				List<Guid> resourceTypeGuids = DataAccessLayer<ScopingDataAccessLayer>.Instance.spGetResourceTypeGuidsFromResourceClassGuids(typeGuids, true);

				// If no resource types map to T, the result is empty. The membership query is not
				// run with an empty type list.
				if (resourceTypeGuids == null || resourceTypeGuids.Count == 0)
				{
					return new ReadOnlyList<DelayLoadIItem<T>>(new List<DelayLoadIItem<T>>(), true);
				}

				// Builds a comma-separated type list for the stored procedure, with no trailing
				// comma. For example, types {a,b,c} give "a,b,c".
				StringBuilder resourceTypeGuidList = new StringBuilder();

				foreach (Guid guid in resourceTypeGuids)
				{
					if (resourceTypeGuidList.Length > 0)
					{
						resourceTypeGuidList.AppendFormat(",{0}", guid.ToString());
					}
					else
					{
						resourceTypeGuidList.Append(guid.ToString());
					}
				}

				List<Guid> filteredResources = DataAccessLayer<ScopingDataAccessLayer>.Instance.spGetResourcesByScopeCollectionTrusteeResourceType(scopeCollectionGuid, trusteeMembership, resourceTypeGuidList.ToString());

				if (filteredResources != null)
				{
					return new ReadOnlyList<DelayLoadIItem<T>>(DelayLoadItemHelper.GetDelayLoadIItemsByGuid<T>(filteredResources, true, ItemLoadFlags.Default, true, true));
				}

				return new ReadOnlyList<DelayLoadIItem<T>>(new List<DelayLoadIItem<T>>(), true);
			}
		}
		
		/// <summary>
		/// Filters the resource list using the resource's trustee security information (instance level security). 
		/// </summary>
		/// <param name="resources">The resource guids to filter</param>
		/// <returns>The IResourceList contains all the guids of the resources that the trustee can access</returns>
		public static IResourceList FilterResources(IEnumerable<Guid> resources)
		{
			using (CodeProfiler.StartProfiling("ScopeHelper", "FilterResources"))
			{
				return FilterResources(resources, string.Join(",", SecurityTrusteeManager.GetCurrentUserMemberships()));
			}
		}
		
		/// <summary>
		/// Filters the resource list using the resource's trustee security information (instance level security). 
		/// </summary>
		/// <param name="resources">The resource guids to filter</param>
		/// <returns>The delay-loaded collection containing the guids of the resources that the 
		/// trustee can access, of the specified type (T)</returns>
		public static IResourceList FilterResources<T>(IEnumerable<Guid> resources)
		{
			using (CodeProfiler.StartProfiling("ScopeHelper", "FilterResources"))
			{
				return FilterResources<T>(resources, string.Join(",", SecurityTrusteeManager.GetCurrentUserMemberships()));
			}
		}
		
		/// <summary>
		/// Filters the resource list using the resource's trustee security information (instance level security). 
		/// </summary>
		/// <param name="resources">The resourcesto filter</param>
		/// <returns>The IResourceList contains all the guids of the resources that the trustee can access.</returns>
		public static IResourceList FilterResources(IResourceList resources)
		{
			using (CodeProfiler.StartProfiling("ScopeHelper", "FilterResources"))
			{
				return FilterResources(resources, string.Join(",", SecurityTrusteeManager.GetCurrentUserMemberships()));
			}
		}

		/// <summary>
		/// Filters the resource list using the resource's trustee security information (instance level security). 
		/// </summary>
		/// <param name="resources">The resourcesto filter</param>
		/// <returns>The IResourceList contains all the guids of the resources that the trustee can access.</returns>
		public static IResourceList FilterResources(IResourceList resources, string trusteeMembership)
		{
			using (CodeProfiler.StartProfiling("ScopeHelper", "FilterResources"))
			{
				return FilterResources(resources.Keys, trusteeMembership);
			}
		}
		
		/// <summary>
		/// Filters the resource list using the resource's trustee security information (instance level security). 
		/// </summary>
		/// <param name="resources">The resource guids to filter</param>
		/// <param name="trusteeMembership">Comma delimited string of Trustee guids usually gleaned from 
		/// Brareza.NS.Security.SecurityTrusteeManager</param>
		/// <returns>The IResourceList contains all the guids of the resources that the trustee can access</returns>
		public static IResourceList FilterResources(IEnumerable<Guid> resources, string trusteeMembership)
		{
			DelayLoadCollection<Resource> resourceCollection = null;
			
			// Empty membership means no trustee, so nothing is visible. This returns empty before
			// touching the database.
			if (string.IsNullOrEmpty(trusteeMembership))
			{
				return new ResourceList(new DelayLoadCollection<Resource>());
			}
			
			// No Resources no point in filtering
			if (resources != null)
			{
				List<Guid> filteredResources = null;
				
				List<Guid> resourceGuids = null;
				
				// A List<Guid> input is handed to the database as is, without a copy. Any other
				// sequence is copied into a new list first.
				if (resources is List<Guid>)
				{
					resourceGuids = (List<Guid>)resources;
				}
				else
				{
					resourceGuids = new List<Guid>(resources);
				}
				
				filteredResources = DataAccessLayer<ScopingDataAccessLayer>.Instance.spFilterResourcesByTrustees(resourceGuids, trusteeMembership);
				
				if (filteredResources != null)
				{
					// Lets remove all dupes
					Set<Guid> returnResult = new Set<Guid>();
					returnResult.AddRange(filteredResources);
					
					resourceCollection = new DelayLoadCollection<Resource>(returnResult);
					return new ResourceList(resourceCollection);
				}
			}
			
			// Reached when resources is null or the database returned null. Both give an empty
			// list.
			return new ResourceList(new DelayLoadCollection<Resource>());
		}

		/// <summary>
		/// Filters the resource list using the resource's trustee security information (instance level security). 
		/// </summary>
		/// <param name="resources">The resource guids to filter</param>
		/// <param name="trusteeMembership">Comma delimited string of Trustee guids usually gleaned from 
		/// Brareza.NS.Security.SecurityTrusteeManager</param>
		/// <typeparam name="T">Type of Resource.</typeparam>
		/// <returns>The IResourceList contains all the guids of the resources that the trustee can access</returns>
		public static IResourceList FilterResources<T>(IEnumerable<Guid> resources, string trusteeMembership)
		{
			// The trustee filter runs first, so the type filter only sees resources the trustee
			// can access. An empty or null membership makes every later step work on an empty
			// list.
			IResourceList filtered = FilterResources(resources, trusteeMembership);
			
			// we have our resource list. now we need to find out change it into our desired resource type
			List<Guid> resourceGuids = new List<Guid>(filtered.Keys);
			
			List<Guid> typeGuids = new List<Guid>();
			
			// This uses the same mapping from class Guid to resource type as the generic
			// GetDelayLoadInheritedMembership.
			if (typeof(T) == typeof(Resource))
			{
				typeGuids.Add(new Guid("E69F216F-78E8-44E4-94EF-F306A5B7C7B9"));
			}
			else
			{
				typeGuids.Add(typeof(T).GUID);
			}

			List<Guid> resourceTypeGuids = DataAccessLayer<ScopingDataAccessLayer>.Instance.spGetResourceTypeGuidsFromResourceClassGuids(typeGuids, true);

			if (resourceTypeGuids == null || resourceTypeGuids.Count == 0)
			{
				return new ResourceList(new DelayLoadCollection<Resource>());
			}

			StringBuilder resourceTypeGuidList = new StringBuilder();

			foreach (Guid guid in resourceTypeGuids)
			{
				if (resourceTypeGuidList.Length > 0)
				{
					resourceTypeGuidList.AppendFormat(",{0}", guid.ToString());
				}
				else
				{
					resourceTypeGuidList.Append(guid.ToString());
				}
			}
			
			// The result is passed straight to the collection constructor, with no null check like
			// the one the other methods do.
			List<Guid> finalResources = DataAccessLayer<ScopingDataAccessLayer>.Instance.spFilterResourcesByType(resourceGuids, resourceTypeGuidList.ToString(), true);
			
			return new ResourceList(new DelayLoadCollection<Resource>(finalResources));
		}
		
		/// <summary>
		/// Gets the items that can be included in this scope collection.
		/// </summary>
		/// <param name="scopeCollectionGuid">Guid of the scope collection.</param>
		/// <returns></returns>
		public static IList<Guid> GetItemsApplied(Guid scopeCollectionGuid)
		{
			using (CodeProfiler profiler = CodeProfiler.StartProfiling("ScopeHelper", "GetItemsApplied"))
			{
				CodeProfiler.AttachFunctionParameter(profiler, "scopeCollectionGuid", scopeCollectionGuid);
				if(scopeCollectionGuid == Guid.Empty)
				{
					return new List<Guid>();
				}
                List<Guid> itemAppliesTo = DataAccessLayer<ScopingDataAccessLayer>.Instance.spScopeCollectionGetItemAppliesTo(scopeCollectionGuid);
				if (itemAppliesTo == null)
				{
					itemAppliesTo = new List<Guid>();
				}
				
				return itemAppliesTo;
			}
		}

		/// <summary>
		/// Gets the items in the specified scope collection.
		/// </summary>
		/// <param name="scopeCollectionGuid">Guid of the scope collection.</param>
		/// <returns></returns>
		public static IList<Guid> GetItemsUsing(Guid scopeCollectionGuid)
		{
			using (CodeProfiler profiler = CodeProfiler.StartProfiling("ScopeHelper", "GetItemsUsing"))
			{
				CodeProfiler.AttachFunctionParameter(profiler, "scopeCollectionGuid", scopeCollectionGuid);
				if (scopeCollectionGuid == Guid.Empty)
				{
					return new List<Guid>();
				}
				List<Guid> itemsUsing = DataAccessLayer<ScopingDataAccessLayer>.Instance.spScopeCollectionGetItemsUsing(scopeCollectionGuid);
				if (itemsUsing == null)
				{
					itemsUsing = new List<Guid>();
				}
				
				return itemsUsing;
			}
		}

		/// <summary>
		/// Assigns the resources to the unassigned scope collection.
		/// </summary>
		/// <param name="resourceGuid">Guid of the resource.</param>
		[Obsolete("The 'Unassigned Resources' Scope Collection has been removed, please call the 'AssignResourcesToAllScopeCollection' method", false)]
		public static void AssignResourcesToUnassignedScopeCollection(Guid resourceGuid)
		{
			AssignResourcesToAllScopeCollection(resourceGuid);
		}
		
		/// <summary>
		/// Assigns the resources to the unassigned scope collection.
		/// </summary>
		/// <param name="resourceGuids">Guids of resources.</param>
		[Obsolete("The 'Unassigned Resources' Scope Collection has been removed, please call the 'AssignResourcesToAllScopeCollection' method", false)]
        public static void AssignResourcesToUnassignedScopeCollection(IEnumerable<Guid> resourceGuids)
		{
			AssignResourcesToAllScopeCollection(resourceGuids);
		}

		/// <summary>
		/// Assigns the resources to all scope collection.
		/// </summary>
		/// <param name="resourceGuid">Guid of the resource.</param>
		public static void AssignResourcesToAllScopeCollection(Guid resourceGuid)
		{
			using (CodeProfiler profiler = CodeProfiler.StartProfiling("ScopeHelper", "AssignResourcesToAllScopeCollection"))
			{
				CodeProfiler.AttachFunctionParameter(profiler, "resourceGuid", resourceGuid);
				// An empty Guid is ignored, not sent to the database.
				if (resourceGuid == Guid.Empty)
				{
					return;
				}
				List<Guid> selectedResources = new List<Guid>();
				selectedResources.Add(resourceGuid);
				DataAccessLayer<ScopingDataAccessLayer>.Instance.spAssignResourcesToAllScopeCollection(selectedResources);
				// The security cache is invalidated after the assignment is written. Invalidating
				// first could let a read reload the old hierarchy.
				SecurityCache.InvalidateEntityHierarchy(resourceGuid);
			}
		}
		
		/// <summary>
		/// Assigns the resources to all scope collection.
		/// </summary>
		/// <param name="resourceGuids">Guids of resources.</param>
		public static void AssignResourcesToAllScopeCollection(IEnumerable<Guid> resourceGuids)
		{
            List<Guid> resourceGuidsList;

			using (CodeProfiler profiler = CodeProfiler.StartProfiling("ScopeHelper", "AssignResourcesToAllScopeCollection"))
			{
                // The input is copied once so it is enumerated only once and both calls below get
                // the same list. A null input throws here, because this overload has no null
                // guard.
                resourceGuidsList = new List<Guid>(resourceGuids);
                DataAccessLayer<ScopingDataAccessLayer>.Instance.spAssignResourcesToAllScopeCollection(resourceGuidsList);
                // The list copy is used again here so that exactly the assigned Guids are
                // invalidated.
                SecurityCache.InvalidateEntityHierarchy(resourceGuidsList);
			}
		}
		
		/// <summary>
		/// Assigns the resources to scope collection.
		/// </summary>
		/// <param name="scopeCollection">Guid of the scope collection to add resources to.</param>
		/// <param name="resourceGuid">Guid of the resource being added.</param>
		public static void AssignResourcesToScopeCollection(Guid scopeCollection, Guid resourceGuid)
		{
			using (CodeProfiler profiler = CodeProfiler.StartProfiling("ScopeHelper", "AssignResourcesToScopeCollection"))
			{
				CodeProfiler.AttachFunctionParameter(profiler, "scopeCollection", scopeCollection);
				CodeProfiler.AttachFunctionParameter(profiler, "resoruceGuid", resourceGuid);
				if (scopeCollection == Guid.Empty || resourceGuid == Guid.Empty)
				{
					return;
				}
				
				// The collection is loaded as writeable because it is changed and saved. A missing
				// item, or one that is not a scope collection, is ignored silently.
				IScopeCollection coll = Item.GetItem(scopeCollection, ItemLoadFlags.Writeable) as IScopeCollection;
				if (coll == null)
				{
					return;
				}

				ScopeHelper.AssignResourcesToScopeCollection(coll, resourceGuid);
			}
		}

		/// <summary>
		/// Assigns the resources to scope collection.
		/// </summary>
		/// <param name="scopeCollection">Guid of the scope collection to add resources to.</param>
		/// <param name="resourceGuids">Guids of resources.</param>
		public static void AssignResourcesToScopeCollection(Guid scopeCollection, IEnumerable<Guid> resourceGuids)
		{
			using (CodeProfiler profiler = CodeProfiler.StartProfiling("ScopeHelper", "AssignResourcesToScopeCollection"))
			{
				CodeProfiler.AttachFunctionParameter(profiler, "scopeCollection", scopeCollection);
				if (scopeCollection == Guid.Empty || resourceGuids == null)
				{
					return;
				}
				IScopeCollection coll = Item.GetItem(scopeCollection, ItemLoadFlags.Writeable) as IScopeCollection;
				if (coll == null)
				{
					return;
				}
				
				ScopeHelper.AssignResourcesToScopeCollection(coll, resourceGuids);
			}
		}

		/// <summary>
		/// Assigns the resources to scope collection.
		/// </summary>
		/// <param name="scopeCollection">The scope collection to add the resources to.</param>
		/// <param name="resourceGuid">Guid of the resource being added.</param>
		public static void AssignResourcesToScopeCollection(IScopeCollection scopeCollection, Guid resourceGuid)
		{
			using (CodeProfiler profiler = CodeProfiler.StartProfiling("ScopeHelper", "AssignResourcesToScopeCollection"))
			{
				CodeProfiler.AttachFunctionParameter(profiler, "resourceGuid", resourceGuid);
				if (scopeCollection == null || resourceGuid == Guid.Empty)
				{
					return;
				}
				// The parameter is attached only after the null guard, because the cast needs a
				// non-null collection.
				CodeProfiler.AttachFunctionParameter(profiler, "scopeCollection", (scopeCollection as IItem).Guid);
				
				// Get a list of resources to add
				List<Guid> selectedResources = new List<Guid>();
				selectedResources.Add(resourceGuid);
				
				// Add the resoures to the scope collection
				AssignResourcesToScopeCollection(scopeCollection, selectedResources);
			}
		}
		
		/// <summary>
		/// Assigns the resources to scope collection.
		/// </summary>
		/// <param name="scopeCollection">The scope collection to add the resources to.</param>
		/// <param name="resourceGuids">Guids of resources.</param>
		public static void AssignResourcesToScopeCollection(IScopeCollection scopeCollection, IEnumerable<Guid> resourceGuids)
		{
			using (CodeProfiler profiler = CodeProfiler.StartProfiling("ScopeHelper", "AssignResourcesToScopeCollection"))
			{
				if (scopeCollection == null || resourceGuids == null)
				{
					return;
				}
				CodeProfiler.AttachFunctionParameter(profiler, "scopeCollection", (scopeCollection as IItem).Guid);

                // Add and Remove over many Guids are only reached through the concrete
                // ScopeCollection. Other IScopeCollection types are skipped silently, with no
                // error.
                ScopeCollection collection = scopeCollection as ScopeCollection;
                if (collection == null)
                    return;
				
                // Add changes the collection in memory only. Save, which follows, stores the
                // change.
                collection.Add(resourceGuids);
                ((Item)collection).Save();
			}
		}

		/// <summary>
		/// Assigns the scope collection to a scope set, typically the ScopeHelper.AllScopeSetGuid
		/// </summary>
		/// <param name="scopeSet">Guid of the scope set.</param>
		/// <param name="scopeCollection">Guid of the scope collection.</param>
		public static void AssignScopeCollection(Guid scopeSet, Guid scopeCollection)
		{
			// call the other version of this method with Guid.Empty as the parent scope collection.
			AssignScopeCollection(scopeSet, scopeCollection, Guid.Empty);
		}
		
		/// <summary>
		/// Assigns the scope collection.
		/// </summary>
		/// <param name="scopeSet">Guid of the scope set.</param>
		/// <param name="scopeCollection">Guid of the scope collection.</param>
		/// <param name="parentScopeCollection">Guid of the parent scope collection.</param>
		public static void AssignScopeCollection(Guid scopeSet, Guid scopeCollection, Guid parentScopeCollection)
		{
			using (CodeProfiler profiler = CodeProfiler.StartProfiling("ScopeHelper", "AssignScopeCollection"))
			{
				CodeProfiler.AttachFunctionParameter(profiler, "scopeSet", scopeSet);
				CodeProfiler.AttachFunctionParameter(profiler, "scopeCollection", scopeCollection);
				CodeProfiler.AttachFunctionParameter(profiler, "parentScopeCollection", parentScopeCollection);
				if (scopeSet == Guid.Empty || scopeCollection == Guid.Empty)
				{
					return;
				}
				
				// Empty or missing sets are ignored silently, so a caller gets no signal that
				// nothing was assigned.
				IScopeSet set = Item.GetItem(scopeSet, ItemLoadFlags.Writeable) as IScopeSet;
				if (set == null)
				{
					return;
				}
				
				// Add changes the set in memory, and the Save after it stores the change. This
				// Guid overload does not check which scope set the collection or parent already
				// belongs to.
				set.Add(scopeCollection, parentScopeCollection);
                ((IItem)set).Save();
			}
		}
		
		/// <summary>
		/// Assigns the scope collection.
		/// </summary>
		/// <param name="scopeSet">The scope set.</param>
		/// <param name="scopeCollection">The scope collection.</param>
		public static void AssignScopeCollection(IScopeSet scopeSet, IScopeCollection scopeCollection)
		{
			// A null parent means no parent. The membership checks in the overload still apply.
			AssignScopeCollection(scopeSet, scopeCollection, null);
		}

		/// <summary>
		/// Assigns the scope collection.
		/// </summary>
		/// <param name="scopeSet">The scope set.</param>
		/// <param name="scopeCollection">The scope collection.</param>
		/// <param name="parentScopeCollection">The parent scope collection.</param>
		public static void AssignScopeCollection(IScopeSet scopeSet, IScopeCollection scopeCollection, IScopeCollection parentScopeCollection)
		{
			using (CodeProfiler profiler = CodeProfiler.StartProfiling("ScopeHelper", "AssignScopeCollection"))
			{
				if (scopeSet == null || scopeCollection == null)
				{
					return;
				}
				
				CodeProfiler.AttachFunctionParameter(profiler, "scopeSet", scopeSet.Guid);
				CodeProfiler.AttachFunctionParameter(profiler, "scopeCollection", scopeCollection.Guid);

                // Checks run only when the collection already reports a non-empty scope set. A
                // collection with no set, or an empty set Guid, is accepted and joins the given
                // set.
                if (scopeCollection.ScopeSet != null && scopeCollection.ScopeSet.Guid != Guid.Empty)
                {
                    if (scopeCollection.ScopeSet.Guid != scopeSet.Guid)
                    {
                        throw new InvalidScopeSetStructureException("The specified scope collection belongs to a different scope set");
                    }
                }

                // A null parent means the collection is added with no parent. A parent from
                // another set is rejected before anything is changed or saved, so nothing is
                // written on either exception.
                if (parentScopeCollection != null && parentScopeCollection.ScopeSet != null && parentScopeCollection.ScopeSet.Guid != Guid.Empty)
                {
                    if (parentScopeCollection.ScopeSet.Guid != scopeSet.Guid)
                    {
                        throw new InvalidScopeSetStructureException("The specified parent scope collection belongs to a different scope set");
                    }
                }

				// Add changes the set in memory only. Save is what stores the change, so it must
				// come after Add.
				scopeSet.Add(scopeCollection, parentScopeCollection);
                ((IItem)scopeSet).Save();
			}
		}

		/// <summary>
		/// Moves the scope collection of the original parent to another scope collection for a particular scope set.
		/// </summary>
		/// <param name="scopeSet">Guid of the scope set.</param>
		/// <param name="scopeCollection">Guid of the scope collection.</param>
		public static void MoveScopeCollection(Guid scopeSet, Guid scopeCollection)
		{
			// Guid.Empty as the parent means the collection is moved to have no parent.
			MoveScopeCollection(scopeSet, scopeCollection, Guid.Empty);
		}
		
		/// <summary>
		/// Moves the scope collection.
		/// </summary>
		/// <param name="scopeSet">Guid of the scope set.</param>
		/// <param name="scopeCollection">Guid of the scope collection.</param>
		/// <param name="parentScopeCollection">Guid of the parent scope collection.</param>
		public static void MoveScopeCollection(Guid scopeSet, Guid scopeCollection, Guid parentScopeCollection)
		{
			using (CodeProfiler profiler = CodeProfiler.StartProfiling("ScopeHelper", "MoveScopeCollection"))
			{
				CodeProfiler.AttachFunctionParameter(profiler, "scopeSet", scopeSet);
				CodeProfiler.AttachFunctionParameter(profiler, "scopeCollection", scopeCollection);
				CodeProfiler.AttachFunctionParameter(profiler, "parentScopeCollection", parentScopeCollection);
				if (scopeSet == Guid.Empty || scopeCollection == Guid.Empty)
				{
					return;
				}
				
				IScopeSet set = Item.GetItem(scopeSet, ItemLoadFlags.Writeable) as IScopeSet;
				if (set == null)
				{
					return;
				}
				
				// Move changes the set in memory, and Save stores it.
				set.Move(scopeCollection, parentScopeCollection);
                ((IItem)set).Save();
			}
		}
		
		/// <summary>
		/// Moves the scope collection.
		/// </summary>
		/// <param name="scopeSet">The scope set.</param>
		/// <param name="scopeCollection">The scope collection.</param>
		public static void MoveScopeCollection(IScopeSet scopeSet, IScopeCollection scopeCollection)
		{
			MoveScopeCollection(scopeSet, scopeCollection, null);
		}
		
		/// <summary>
		/// Moves the scope collection.
		/// </summary>
		/// <param name="scopeSet">The scope set.</param>
		/// <param name="scopeCollection">The scope collection.</param>
		/// <param name="parentScopeCollection">The parent scope collection.</param>
		public static void MoveScopeCollection(IScopeSet scopeSet, IScopeCollection scopeCollection, IScopeCollection parentScopeCollection)
		{
			using (CodeProfiler profiler = CodeProfiler.StartProfiling("ScopeHelper", "MoveScopeCollection"))
			{
				if (scopeSet == null || scopeCollection == null)
				{
					return;
				}
				
				CodeProfiler.AttachFunctionParameter(profiler, "scopeSet", scopeSet.Guid);
				CodeProfiler.AttachFunctionParameter(profiler, "scopeCollection", scopeCollection.Guid);
				CodeProfiler.AttachFunctionParameter(profiler, "parentScopeCollection", parentScopeCollection == null ? Guid.Empty : parentScopeCollection.Guid);
				
				// The Move overloads that take Guids call set.Move, but this overload calls Add
				// with the new parent.
				scopeSet.Add(scopeCollection, parentScopeCollection);
                ((IItem)scopeSet).Save();
			}
		}
		
		/// <summary>
		/// Removes the scope collection.
		/// </summary>
		/// <param name="scopeSet">Guid of the scope set.</param>
		/// <param name="scopeCollection">Guid of the scope collection.</param>
		public static void RemoveScopeCollection(Guid scopeSet, Guid scopeCollection)
		{
			using (CodeProfiler profiler = CodeProfiler.StartProfiling("ScopeHelper", "RemoveScopeCollection"))
			{
				CodeProfiler.AttachFunctionParameter(profiler, "scopeSet", scopeSet);
				CodeProfiler.AttachFunctionParameter(profiler, "scopeCollection", scopeCollection);
				if (scopeSet == Guid.Empty || scopeCollection == Guid.Empty)
				{
					return;
				}
				
				IScopeSet set = Item.GetItem(scopeSet, ItemLoadFlags.Writeable) as IScopeSet;
				if (set == null)
				{
					return;
				}
				// Remove changes the set in memory, and Save stores it. A missing set is ignored
				// silently.
				set.Remove(scopeCollection);
                ((IItem)set).Save();
			}
		}
		
		/// <summary>
		/// Removes the scope collection.
		/// </summary>
		/// <param name="scopeSet">The scope set.</param>
		/// <param name="scopeCollection">The scope collection.</param>
		public static void RemoveScopeCollection(IScopeSet scopeSet, IScopeCollection scopeCollection)
		{
			using (CodeProfiler profiler = CodeProfiler.StartProfiling("ScopeHelper", "RemoveScopeCollection"))
			{
				if (scopeSet == null || scopeCollection == null)
				{
					return;
				}
				CodeProfiler.AttachFunctionParameter(profiler, "scopeSet", scopeSet.Guid);
				CodeProfiler.AttachFunctionParameter(profiler, "scopeCollection", scopeCollection.Guid);
				
				// The set is saved even if the collection was not in it.
				scopeSet.Remove(scopeCollection);
                ((IItem)scopeSet).Save();
			}
		}

		/// <summary>
		/// Gets a human readable path of the specified scopecollection.
		/// </summary>
		/// <param name="scopeCollectionGuids">Guid of the scope collection.</param>
		/// <returns></returns>
		public static IDictionary<Guid, string> GetScopeCollectionPaths(IEnumerable<Guid> scopeCollectionGuids)
		{
			Dictionary<Guid, string> paths = new Dictionary<Guid, string>();
			if (scopeCollectionGuids == null)
			{
				return paths;
			}
			// The builder collects the Guids as a comma-separated list with no trailing comma, for
			// the stored procedure.
			StringBuilder guidList = new StringBuilder();
			
			foreach (Guid guid in scopeCollectionGuids)
			{
				if (guidList.Length == 0)
				{
					guidList.Append(guid.ToString());
				}
				else
				{
					guidList.AppendFormat(",{0}", guid.ToString());
				}
				// Every requested Guid gets a string.Empty entry first, so callers can index the
				// result for any Guid they passed, even one the query returns nothing for.
				// Dictionary.Add throws ArgumentException if the input has the same Guid twice.
				paths.Add(guid, string.Empty);
			}
			
			// An empty input sequence leaves the builder empty. This returns the empty dictionary
			// without calling the database with an empty list.
			if (guidList.Length == 0)
			{
				return paths;
			}
			
			// The names in each path are fetched for the current culture.
			List<ScopePathRecord> resultSet = DataAccessLayer<ScopingDataAccessLayer>.Instance.spGetScopeCollectionPaths(CultureInfo.CurrentCulture.Name, guidList.ToString());
			
			if (resultSet == null || resultSet.Count == 0)
			{
				return paths;
			}
			
			// Rows are grouped by record.Guid in arrival order, so a path is only whole if all
			// rows for one collection come back next to each other, in root-to-leaf order. For
			// example, rows (A,"All"),(A,"Sites"),(B,"All") give A = "All/Sites" and B = "All". If
			// rows for one Guid came back split up, the later run would overwrite the earlier one.
			Guid currentGuid = Guid.Empty;
			// The builder that held the comma-separated Guid list is reused here to hold the path
			// being built for the current collection.
			guidList = new StringBuilder();
			foreach (ScopePathRecord record in resultSet)
			{
				// Null records are skipped, so they neither end a group nor add an empty name.
				if (record == null) continue;
				
				if (record.Guid != currentGuid)
				{
					// Guid.Empty is the "no group yet" marker, so nothing is flushed before the
					// first record. A record whose Guid is itself empty would be merged into
					// whatever group is open.
					if (currentGuid != Guid.Empty)
					{
						// The indexer overwrites the empty placeholder that was added for each
						// requested Guid. A Guid the query returns but that was not requested is
						// added as a new key, not rejected.
						paths[currentGuid] = guidList.ToString();
						guidList = new StringBuilder();
					}
				}
				if (guidList.Length == 0)
				{
					guidList.Append(record.Name);
				}
				else
				{
					guidList.AppendFormat("/{0}", record.Name);
				}
				currentGuid = record.Guid;
			}
			
			// The loop only flushes a group when the Guid changes, so the last group must be
			// written here. If every record was null, the builder is empty and nothing is written.
			if (guidList.Length != 0)
			{
				paths[currentGuid] = guidList.ToString();
			}
			return paths;
		}
		
		/// <summary>
		/// Gets the resource type item scope collection guid.
		/// </summary>
		/// <param name="resourceTypeItemGuid">The resource type item guid.</param>
		/// <returns></returns>
		public static Guid GetResourceTypeItemScopeCollectionGuid(Guid resourceTypeItemGuid)
		{
			// The collection Guid is derived from the resource type item Guid, not looked up, so
			// the same input always gives the same Guid. The input is formatted with "B" (braces,
			// lowercase hex) after the "DQ" prefix. Any change to the prefix or the format string
			// changes every derived Guid.
			return new Guid(Common.Utils.GetMd5("DQ" + resourceTypeItemGuid.ToString("B")));
		}

		/// <summary>
		/// Removes the resources from scope collection.
		/// </summary>
		/// <param name="scopeCollection">Guid of the scope collection.</param>
		/// <param name="resourceGuid">Guid of the resource.</param>
		public static void RemoveResourcesFromScopeCollection(Guid scopeCollection, Guid resourceGuid)
		{
			using (CodeProfiler profiler = CodeProfiler.StartProfiling("ScopeHelper", "RemoveResourcesFromScopeCollection"))
			{
				CodeProfiler.AttachFunctionParameter(profiler, "scopeCollection", scopeCollection);
				CodeProfiler.AttachFunctionParameter(profiler, "resoruceGuid", resourceGuid);
				if (scopeCollection == Guid.Empty || resourceGuid == Guid.Empty)
				{
					return;
				}
				
				// The collection is loaded as writeable because it is changed and saved. A missing
				// collection is ignored silently.
				IScopeCollection coll = Item.GetItem(scopeCollection, ItemLoadFlags.Writeable) as IScopeCollection;
				if (coll == null)
				{
					return;
				}
				ScopeHelper.RemoveResourcesFromScopeCollection(coll, resourceGuid);
			}
		}
		
		/// <summary>
		/// Removes the resources from scope collection.
		/// </summary>
		/// <param name="scopeCollection">Guid of the scope collection.</param>
		/// <param name="resourceGuids">Guids of resources.</param>
		public static void RemoveResourcesFromScopeCollection(Guid scopeCollection, IEnumerable<Guid> resourceGuids)
		{
			using (CodeProfiler profiler = CodeProfiler.StartProfiling("ScopeHelper", "RemoveResourcesFromScopeCollection"))
			{
				CodeProfiler.AttachFunctionParameter(profiler, "scopeCollection", scopeCollection);
				if (scopeCollection == Guid.Empty || resourceGuids == null)
				{
					return;
				}
				IScopeCollection coll = Item.GetItem(scopeCollection, ItemLoadFlags.Writeable) as IScopeCollection;
				if (coll == null)
				{
					return;
				}
				ScopeHelper.RemoveResourcesFromScopeCollection(coll, resourceGuids);
			}
		}
		
		/// <summary>
		/// Removes the resources from scope collection.
		/// </summary>
		/// <param name="scopeCollection">The scope collection.</param>
		/// <param name="resourceGuid">Guid of the resource.</param>
		public static void RemoveResourcesFromScopeCollection(IScopeCollection scopeCollection, Guid resourceGuid)
		{
			using (CodeProfiler profiler = CodeProfiler.StartProfiling("ScopeHelper", "RemoveResourcesFromScopeCollection"))
			{
				CodeProfiler.AttachFunctionParameter(profiler, "resourceGuid", resourceGuid);
				if (scopeCollection == null || resourceGuid == Guid.Empty)
				{
					return;
				}
				CodeProfiler.AttachFunctionParameter(profiler, "scopeCollection", (scopeCollection as IItem).Guid);
				
				// Get a list of resources to remove
				List<Guid> selectedResources = new List<Guid>();
				selectedResources.Add(resourceGuid);
				
				// Remove the resoures from the scope collection
				RemoveResourcesFromScopeCollection(scopeCollection, selectedResources);
			}
		}

		/// <summary>
		/// Removes the resources from scope collection.
		/// </summary>
		/// <param name="scopeCollection">The scope collection to remove the resources from.</param>
		/// <param name="resourceGuids">Guids of resources.</param>
		public static void RemoveResourcesFromScopeCollection(IScopeCollection scopeCollection, IEnumerable<Guid> resourceGuids)
		{
			using (CodeProfiler profiler = CodeProfiler.StartProfiling("ScopeHelper", "RemoveResourcesFromScopeCollection"))
			{
				if (scopeCollection == null || resourceGuids == null)
				{
					return;
				}
                
				CodeProfiler.AttachFunctionParameter(profiler, "scopeCollection", (scopeCollection as IItem).Guid);

                // Only the concrete ScopeCollection supports removing many Guids at once. Other
                // implementations are skipped silently.
                ScopeCollection collection = scopeCollection as ScopeCollection;
				if (collection == null)
					return;
				
                // Remove changes the collection in memory, and Save stores it.
                collection.Remove(resourceGuids);
                ((Item)collection).Save();
			}
		}
	}
}
