/*
 * Declares the data access contract for scope collections, scope sets, scope membership, resource
 * filtering and scope paths as abstract methods named after stored procedures, plus a row type for
 * path results. No method has a body here; calls go through whatever concrete subclass the generic
 * base supplies. Several methods carry attributes: most of those that take List<Guid> pair it with
 * a comma delimiter, a marker string and a size value, and two integer methods mark their result
 * as the first integer output. Trustee lists and type lists that are not List<Guid> are passed as
 * single strings already built by the caller.
 */
using System;
using System.Collections.Generic;

using Brareza.Database;
using Brareza.Database.DataAccessLayer;
using Brareza.Database.DataAccessLayer.Attributes;
using Brareza.NS.DataAccessLayer;

namespace Brareza.NS.StandardItems.Collection.Scoping.DataAccessLayer
{
    /// <summary>
    /// The class passes itself as the base's type argument, so any member the base declares in
    /// terms of that parameter is typed to this class.
    /// </summary>
    public abstract class ScopingDataAccessLayer : Brareza.NS.DataAccessLayer.DataAccessLayer<ScopingDataAccessLayer>
    {
        public abstract List<Guid> spGetFolderDescendants(Guid FolderGuid, bool IncludeFolders);

        public abstract List<Guid> spGetTrusteeScopeCollectionMembers(Guid scopeCollectionGuid, string trustees);

        public abstract List<Guid> spGetTrusteeScopeCollectionMembersByResourceTypeGuid(Guid scopeCollectionGuid, string trustees,
            Guid resourceTypeGuid);

        /// <summary>
        /// The item guids go in as a list handled by the attribute's settings, while the resource
        /// type guids arrive as one string the caller formats.
        /// </summary>
        [CallingConventionByDelimitedList(',', "!<!NULL!>!", 100000)]
        public abstract List<Guid> spCheckResourceBaseType(List<Guid> itemGuids, string resourceTypeGuidList);

        public abstract List<Guid> spGetScopeDirectMembers(Guid scopeCollectionGuid);

        #region ScopeCollections

        public abstract List<Guid> spGetScopeCollectionMembers(Guid scopeCollectionGuid);

        public abstract void spDeleteScopeCollection(Guid scopeCollectionGuid);

        public abstract void spSaveScopeCollection(Guid scopeCollectionGuid, Guid scopeSetGuid);

        public abstract ScopeCollectionsScopeSet spLoadScopeCollection(Guid scopeCollectionGuid);

        #endregion ScopeCollections

        #region ScopeSets

        public abstract List<Guid> spGetScopeSets();
        public abstract List<Guid> spGetScopeSetCollections(Guid scopeSetGuid);
        public abstract List<Guid> spGetScopeSetSystemCollections(Guid scopeSetGuid);
        public abstract List<Guid> spGetTrusteeScopeSetScopeCollections(Guid scopeSetGuid, string trusteeMembership);


        #endregion ScopeSets

        public abstract List<Guid> spScopeCollectionGetItemAppliesTo(Guid scopeCollectionGuid);

        public abstract List<Guid> spScopeCollectionGetItemsUsing(Guid scopeCollectionGuid);

        /// <summary>
        /// The attribute marks the int as read from the first integer output rather than from a
        /// result set.
        /// </summary>
        [ReturnValue(ReturnValueType.FirstIntOutput)]
        public abstract int spGetScopeCollectionMembershipEstimate(Guid scopeCollectionGuid);

        #region OOB Scope Collection
        /// <summary>
        /// Unlike the other list attributes, this one gives only a number, with no delimiter or
        /// marker string.
        /// </summary>
        [CallingConventionByDelimitedList(20)]
        public abstract void spAssignResourcesToAllScopeCollection(List<Guid> resourceGuidList);
        #endregion OOB Scope Collection


        // ---- housekeeping

        [CallingConventionByDelimitedList(',', "!<!NULL!>!", 100000)]
        public abstract List<Guid> spFilterResourcesByType(List<Guid> resourceList, string resourceTypeList, bool includeDerivedTypes);

        [CallingConventionByDelimitedList(',', "!<!NULL!>!", 100000)]
        public abstract List<Guid> spGetResourceTypeGuidsFromResourceClassGuids (List<Guid> resourceClassGuids, bool includeDerivatives);

        // ---- trustee stuff

        public abstract List<Guid> spGetResourcesByScopeCollectionTrusteeResourceType(Guid scopeCollectionGuid, string trustees, string baseClasses);

        [CallingConventionByDelimitedList(',', "!<!NULL!>!", 100000)]
        public abstract List<Guid> spFilterResourcesByTrustees(List<Guid> resources, string trustees);
        


        #region ScopeMembership

        [CallingConventionByDelimitedList(',', "!<!NULL!>!", 100000)]
        public abstract void spScopeMembershipDelete(List<Guid> resourceGuids, Guid scopeCollectionGuid);

        /// <summary>
        /// allowDuplicates is passed straight to the procedure; this declaration does not decide
        /// what a duplicate add does.
        /// </summary>
        [CallingConventionByDelimitedList(',', "!<!NULL!>!", 100000)]
        public abstract void spScopeMembershipAdd(List<Guid> resourceGuids, Guid scopeCollectionGuid, bool allowDuplicates);


        #endregion ScopeMembership
        #region Paths
        /// <summary>
        /// scopeGuids is a plain string with no list attribute, so the caller must build it; each
        /// returned row becomes a ScopePathRecord.
        /// </summary>
        public abstract List<ScopePathRecord> spGetScopeCollectionPaths(string culture,string scopeGuids);
        public abstract Guid spGetScopeCollectionGuidFromPath(string path);
        /// <summary>
        /// This overload adds a culture argument; the single-argument form above leaves culture
        /// handling to the implementation.
        /// </summary>
        public abstract Guid spGetScopeCollectionGuidFromPath(string path, string culture);
        #endregion Paths
        
        /// <summary>
        /// Counts how many resources exist in the intersection of the scope set.
        /// </summary>
        /// <param name="resources">A delimited string of resources to be checked against the resource tables.</param>
        /// <param name="scopeSetGuid">The guid of the scopeset the resources are to be intersected with.</param>
        [ReturnValue(ReturnValueType.FirstIntOutput)]
        public abstract int spGetResourceIntersectionCount(string resources, Guid scopeSetGuid);

        /// <summary>
        /// The procedure's work is reported only through the two out counts, since there is no
        /// return value.
        /// </summary>
        public abstract void spResourceTypeSystemScopeCollectionUpdate(Guid scopeCollectionGuid, Guid resourceTypeGuid, out int added, out int removed);
    }
    /// <summary>
    /// Fields map to result columns by zero-based ordinal: 0 is Guid, 1 is Depth, 2 is Name.
    /// Changing the column order in the query means updating these numbers. Depth is a 16-bit
    /// short.
    /// </summary>
    public class ScopePathRecord
    {
        public ScopePathRecord() { }
        [ColumnNumber(0)]
        public Guid Guid;
        [ColumnNumber(1)]
        public short Depth;
        [ColumnNumber(2)]
        public string Name;
    }
}
