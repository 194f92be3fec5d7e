/*
 * Declares the data-access contracts for software management: two abstract DataAccessLayer classes
 * whose methods each name a database procedure, the row classes some of them fill, and an
 * ISMFDataAccess interface with one implementation. Where a method carries a ProcedureName
 * attribute, it reuses another method's procedure and only changes the shape of the result, such
 * as a single Guid, a typed row list or a set. InventoryDataAccessImp forwards each interface call
 * to the shared SoftwareManagementFrameworkDAL instance, so code written against ISMFDataAccess
 * reaches the product-filter procedures without touching the layer itself.
 */
using System;
using System.Collections.Generic;

using Brareza.Common;

using Brareza.Database;
using Brareza.Database.DataAccessLayer;
using Brareza.Database.DataAccessLayer.Attributes;

using Brareza.NS;
using Brareza.NS.DataAccessLayer;
using Brareza.NS.Exceptions;
using Brareza.NS.ItemManagement;
using Brareza.NS.Security;
using Brareza.NS.Utilities;
using System.Collections;


using System.Data;


using Brareza.Reporting.DataSource;
using Brareza.Resource;


namespace Brareza.SoftwareManagement
{
    #region SoftwareManagementFrameworkDAL

    /// <summary>
    /// Every method is abstract; DataAccessLayer&lt;SoftwareManagementFrameworkDAL&gt; supplies the
    /// shared Instance that InventoryDataAccessImp calls.
    /// </summary>
    public abstract class SoftwareManagementFrameworkDAL : DataAccessLayer<SoftwareManagementFrameworkDAL>
    {
        public abstract GuidCollection spSMFFindDuplicateKey( string KeyName, string KeyValue );
        /// <summary>
        /// Same procedure as spSMFFindDuplicateKey, returned as one Guid instead of a collection of
        /// matches.
        /// </summary>
        [ProcedureName( "spSMFFindDuplicateKey" )]
        public abstract Guid spSMFFindDuplicateKeyFirst( string KeyName, string KeyValue );

        public abstract DataTable spSWMgmtSearchSelectProvider(string Name, Guid ClassGuid, int Cnt, string Culture);

        /// <summary>
        /// Same procedure as spSWMgmtSearchSelectProvider, with each result row mapped to a
        /// GuidNameAliasAttributeRow by column position instead of a DataTable.
        /// </summary>
        [ProcedureName( "spSWMgmtSearchSelectProvider" )]
        public abstract List<GuidNameAliasAttributeRow> spSearchSelectProvider( string Name, Guid ClassGuid, int Cnt, string Culture );

        public abstract DataTable spSWMgmtDeliverableSWSearchProvider(string Name, Guid ClassGuid, int Cnt);

        public abstract DataTable spSWMgmtDeliverableSWSearchProviderScoped(string Name, Guid ClassGuid, int Cnt, string Trustees);

        public abstract int spSWMgmtGetSMSAgentResource(Guid resourceGuid, out int resCount);
        public abstract List<Guid> spSWMgmtGetSMSAgentResources();
        [CallingConventionByDelimitedList]
        public abstract List<Guid> spSWMgmtGetSMSAgentResourcesFiltered(IList<Guid> resourceGuidList);

        public abstract GuidCollection spFindOrphanedFileResources();

        [CallingConventionByDelimitedList]
        public abstract List<Guid> spGetResourceItemsWithDCForeignKey(IList<Guid> resourceItemList, Guid resourceTypeGuid, string excludeTables);

        /// <summary>
        /// Same procedure as spGetResourceItemsWithDCForeignKey, returned as a Set so repeated
        /// Guids collapse and membership tests are direct.
        /// </summary>
        [ProcedureName("spGetResourceItemsWithDCForeignKey"), CallingConventionByDelimitedList]
        public abstract Brareza.Common.Collections.Generic.Set<Guid> spGetResourceItemsWithDCForeignKeyAsSet(IList<Guid> resourceItemList,
            Guid resourceTypeGuid, string excludeTables);

        public abstract void spSWMgmtUpdateInvFileDetailsDataclass();

        public abstract GuidCollection spGetPackageDeliveryTasksUsingSoftwarePackage(Guid PackageGuid);

        public abstract GuidCollection spGetProblematicPackages();
        /// <summary>
        /// Same procedure as spGetProblematicPackages, returned as a Set instead of a
        /// GuidCollection.
        /// </summary>
        [ProcedureName("spGetProblematicPackages")]
        public abstract Brareza.Common.Collections.Generic.Set<Guid> spGetProblematicPackagesAsSet();

        public abstract GuidCollection spGetTemporaryPackageResources();

        public abstract List<BrarezaString> sp_SMF_GetStringsByGuid(Guid baseGuid);

        public abstract DataTable spSMF_GetTaskItemsToTaskTypes(Guid baseTaskClass);

        public abstract GuidCollection spGetWrongConfiguredPackageResources();

        [RetryOnDeadlock, CallingConventionByDelimitedList]
        public abstract List<PostProcessResourceRow> spSMF_GetResourcesForPostprocessing(IList<Guid> resourceList);

        public abstract DataTable spSMF_GetScopeMembersLocalized(Guid scopeCollectionGuid, string trusteeMembership, bool includeChildren, string culture);

        public abstract DataTable spSMF_GetScopeMembersLocalizedNoPatch(Guid scopeCollectionGuid, string trusteeMembership, bool includeChildren, string culture);



        /// <summary>
        /// The three filter methods below have names that differ from their procedures, so the
        /// ProcedureName attribute is what ties each one to the database.
        /// </summary>
        [ProcedureName("spSMFGetAllLegacySoftwareProductFilters")]
        public abstract IEnumerable<LegacySoftwareProductFilter> GetLegacySoftwareProductFilters();

        [ProcedureName("spSMFGetAllSoftwareProductFilters")]
        public abstract IEnumerable<SoftwareProductFilter> GetSoftwareProductFilters();

        [ProcedureName("spSMFGetSoftwareProductFilters")]
        public abstract IEnumerable<SoftwareProductFilter> GetSoftwareProductFilters(Guid productGuid);
    }

    #endregion

    #region GuidNameAliasAttributeRow

    /// <summary>
    /// Columns are matched by position, not by name: Guid is column 0, Alias 1, Name 2 and
    /// Attributes 3, so reordering the procedure's output changes which field gets which value.
    /// </summary>
    public class GuidNameAliasAttributeRow {
        [ColumnNumber( 0 )] public Guid Guid;
        [ColumnNumber( 1 )] public string Alias;
        [ColumnNumber( 2 )] public string Name;
        [ColumnNumber( 3 )] public int Attributes;
    }

    #endregion

    #region SoftwareCompanyResourceDAL

    public abstract class SoftwareCompanyResourceDAL : DataAccessLayer<SoftwareCompanyResourceDAL>
    {
        /// <summary>
        /// Gets all of the companies in the inv class files.
        /// </summary>
        public abstract GuidCollection spSoftwareCompanyResourceGetCompanyGuids();


        public abstract GuidCollection spSoftwareCompanyResourceGetCompanies();

        [ProcedureName("spSoftwareCompanyResourceGetCompanies")]
        public abstract List<Guid> spGetSoftwareCompanyResources();
    }

    #endregion


    /// <summary>
    /// Exposes only the three product-filter reads of SoftwareManagementFrameworkDAL.
    /// </summary>
    public interface ISMFDataAccess
    {
        IEnumerable<LegacySoftwareProductFilter> GetLegacySoftwareProductFilters();
        IEnumerable<SoftwareProductFilter> GetSoftwareProductFilters();
        IEnumerable<SoftwareProductFilter> GetSoftwareProductFilters(Guid productGuid);
    }

    /// <summary>
    /// Holds no state; each call goes to
    /// DataAccessLayer&lt;SoftwareManagementFrameworkDAL&gt;.Instance and returns its sequence
    /// unchanged.
    /// </summary>
    public sealed class InventoryDataAccessImp : ISMFDataAccess
    {
        public IEnumerable<LegacySoftwareProductFilter> GetLegacySoftwareProductFilters()
        {
            return DataAccessLayer<SoftwareManagementFrameworkDAL>.Instance.GetLegacySoftwareProductFilters();
        }

        public IEnumerable<SoftwareProductFilter> GetSoftwareProductFilters()
        {
            return DataAccessLayer<SoftwareManagementFrameworkDAL>.Instance.GetSoftwareProductFilters();
        }

        public IEnumerable<SoftwareProductFilter> GetSoftwareProductFilters(Guid productGuid)
        {
            return DataAccessLayer<SoftwareManagementFrameworkDAL>.Instance.GetSoftwareProductFilters(productGuid);
        }
    }
}
