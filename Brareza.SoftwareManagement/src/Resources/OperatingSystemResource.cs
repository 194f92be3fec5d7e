using System;
using System.Collections;
using System.Xml;
using Brareza.Common;
using Brareza.Database.DataAccessLayer.Attributes;
using Brareza.NS.DataAccessLayer;
using Brareza.NS.ItemManagement;

namespace Brareza.SoftwareManagement.Resources {
    [Serializable]
    [System.Runtime.InteropServices.Guid("859eb5cc-c694-4ec7-a27c-b2fc17e4f5e3")]
    public class OperatingSystemResource : SoftwareComponentResource {
        public OperatingSystemResource()
            : base(SoftwareManagement.Constants.ResourceTypes.OperatingSystem) {
        }

        #region Overridden

        protected override void OnFromXml(XmlNode itemNode) {
            base.OnFromXml(itemNode);

        }

        protected override void OnToXml(XmlTextWriter xmlBuilder) {
            base.OnToXml(xmlBuilder);
        }
        #endregion

        #region Overrides of ResourceBase
        /// <summary>
        /// Obtain the tree node image.
        /// </summary>
        /// <param name="treeNodeImage">The type of image needed</param>
        /// <returns>The url with the image</returns>
        protected override string OnGetTreeNodeImage(TreeNodeImage treeNodeImage) {
            // Set the default image (when expanded)
            return "/Brareza/SoftwareManagement/Images/Software Release.gif";
        }

        /// <summary>
        /// Gets the base url
        /// </summary>
        /// <param name="args">Not used</param>
        /// <returns>The url to the details page</returns>
        protected override string OnGetBaseUrl(Hashtable args) {
            return "/Brareza/SoftwareManagement/Resources/SoftwareComponentResourceView.aspx";
        }

        #endregion
    }

    #region SoftwareComponentResourceDAL

    /// <summary>
    /// Abstract method names are used as stored procedure names unless a ProcedureName attribute
    /// gives a different one, so several methods can share one procedure with different return
    /// shapes.
    /// </summary>
    public abstract class SoftwareComponentResourceDAL : DataAccessLayer<SoftwareComponentResourceDAL> {
        #region Constructor
        protected SoftwareComponentResourceDAL() : base() {
        }
        #endregion

        /// <summary>
        /// Returns all guids of specified resources. Unresolved items are not returned.
        /// </summary>
        /// <param name="TypeGuid">Resource type of the item</param>
        /// <returns>GuidCollection</returns>
        public abstract GuidCollection spSoftwareComponentGetAllGuidsOfType(Guid TypeGuid);

        /// <summary>
        /// Returns all guids, sorted by association type. Unresolved items are not returned.
        /// </summary>
        /// <returns>GuidCollection</returns>
        public abstract GuidCollection spSoftwareComponentGetAllGuids();

        /// <summary>
        /// Get association type guids for all resources
        /// </summary>
        /// <returns>GuidCollection</returns>
        public abstract GuidCollection spSoftwareComponentGetAssociationTypes();

        /// <summary>
        ///  Get association type guids for all resources
        /// </summary>
        /// <returns>List of guids</returns>
        [ProcedureName("spSoftwareComponentGetAssociationTypes")]
        public abstract System.Collections.Generic.List<Guid> spGetAssociationTypes();

        /// <summary>
        /// Get class guid for a specified resource.
        /// </summary>
        /// <param name="ResourceGuid">Resource Guid</param>
        /// <returns>GuidCollection</returns>
        public abstract GuidCollection spSoftwareComponentGetClassGuid(Guid ResourceGuid);

        /// <summary>
        /// Get guids of unresolved resources.
        /// </summary>
        /// <returns>GuidCollection</returns>
        public abstract GuidCollection spSoftwareComponentResourceGetGuids();

        /// <summary>
        /// Get guids of unresolved resources.
        /// </summary>
        /// <returns>List of guids</returns>
        [ProcedureName("spSoftwareComponentResourceGetGuids")]
        public abstract System.Collections.Generic.List<Guid> spGetGuids();

        /// <summary>
        /// Get set of unresolved resources grouped by association type.
        /// </summary>
        /// <returns>GuidCollection</returns>
        public abstract GuidCollection spSoftwareComponentResourceGetGuidsSorted();

        /// <summary>
        /// Get set of unresolved resources grouped by association type.
        /// </summary>
        /// <returns>List of guids</returns>
        [ProcedureName("spSoftwareComponentResourceGetGuidsSorted")]
        public abstract System.Collections.Generic.List<Guid> spGetGuidsSorted();
        /// <summary>
        /// Swaps out Resource Type for an engine. Prevents updating of the underlying Inv_Item_Item table.
        /// </summary>
        /// <param name="ItemGuid"></param>
        /// <param name="NewResourceType"></param>
        public abstract void spSoftwareComponentUpdateResourceType(Guid ItemGuid, Guid NewResourceType);

        public abstract void spSoftwareComponentUpdateItemClass(Guid ItemGuid, Guid NewItemClass);

        public abstract GuidCollection spFindDuplicateResource(Guid BaseResourceTypeGuid, string KeyName, string KeyValue);


        public abstract GuidCollection spGetQuickDeliveryTasksUsingSoftwareResource(Guid ComponentGuid);

        /// <summary>
        /// Same procedure as spGetQuickDeliveryTasksUsingSoftwareResource, returned as a List of
        /// Guid instead of a GuidCollection.
        /// </summary>
        [ProcedureName("spGetQuickDeliveryTasksUsingSoftwareResource")]
        public abstract System.Collections.Generic.List<Guid> spLoadQuickDeliveryTasksUsingSoftwareResource(Guid ComponentGuid);


        /// <summary>
        /// Retrieves the installed software file or extended software file guid and its platform guid.
        /// </summary>
        public abstract System.Data.DataTable spSMF_GetInstalledSoftwareComponentsWithoutPlatform();

        /// <summary>
        /// Retrieves the installed software file or extended software file guid and its platform guid.
        /// </summary>
        [ProcedureName("spSMF_GetInstalledSoftwareComponentsWithoutPlatform")]
        public abstract System.Collections.Generic.List<ComponentPlatformEntry> spSMF_GetInstalledSoftwareComponentsWithoutPlatformEntries();


        /// <summary>
        /// Retrieves the deliverable software component, its package and its install file.
        /// </summary>
        public abstract System.Data.DataTable spSMF_GetDeliverableSoftwareWithoutPlatform();

        /// <summary>
        /// Retrieves the deliverable software component, its package and its install file.
        /// </summary>
        [ProcedureName("spSMF_GetDeliverableSoftwareWithoutPlatform")]
        public abstract System.Collections.Generic.List<DeliverableSoftwarePlatformEntry> spSMF_GetDeliverableSoftwareWithoutPlatformEntries();

        public abstract GuidCollection spSMF_GetOrphanDeliverySoftwareTasks();

        /// <summary>
        /// Same procedure as spSMF_GetOrphanDeliverySoftwareTasks, returned as a set so duplicate
        /// GUIDs collapse.
        /// </summary>
        [ProcedureName("spSMF_GetOrphanDeliverySoftwareTasks")]
        public abstract Brareza.Common.Collections.Generic.Set<Guid> spSMF_GetOrphanDeliverySoftwareTasksAsSet();

        /// <summary>
        /// The result comes from the procedure's return value rather than from a result set.
        /// </summary>
        [ReturnValue(ReturnValueType.Return)]
        public abstract int spSMF_DeleteDuplicateARPRows(int MaxRowsToDelete);

        public abstract GuidCollection spSMF_GetUnreferencedItems(Guid ClassGuid);

        /// <summary>
        /// Inline SQL instead of a procedure. The left join leaves SmsPackageId null when there is
        /// no map row, and only rows with _Latest of 1 or -1 are considered, taking the first one.
        /// </summary>
        [SqlCodeLocation("SELECT top 1 swp.PackageId, swm.SMSID, swp.[Package Version], swp.[Package Size] FROM SWDPackage swp LEFT OUTER JOIN SMSObjectMap swm ON swm.Guid = swp.PackageId WHERE swp.PackageId = @packageGuid AND (swp._Latest = 1 OR swp._Latest = -1)")]
        public abstract SoftwarePackageResourceInternalsRow LoadSoftwarePackageResourceInternals(Guid packageGuid);
    }

    #region strongly typed row structures

    /// <summary>
    /// Fields are bound by column ordinal, so they must stay in the order of the SELECT list above.
    /// </summary>
    public class SoftwarePackageResourceInternalsRow {
        [ColumnNumber(0)]
        public Guid PackageId;
        [ColumnNumber(1)]
        public string SmsPackageId;
        /// <summary>
        /// Nullable so that a missing package version can be read.
        /// </summary>
        [ColumnNumber(2)]
        public int? Version;
        [ColumnNumber(3)]
        public decimal Size;
    }

    /// <summary>
    /// Columns are bound by position, so the procedure's result must return component, package and
    /// install file in that order.
    /// </summary>
    public class DeliverableSoftwarePlatformEntry {
        [ColumnNumber(0)]
        public Guid Component;

        [ColumnNumber(1)]
        public Guid Package;

        [ColumnNumber(2)]
        public Guid InstallFile;
    }

    /// <summary>
    /// Bound by position to the procedure's two columns, component first and platform second.
    /// </summary>
    public class ComponentPlatformEntry {
        [ColumnNumber(0)]
        public Guid Component;

        [ColumnNumber(1)]
        public Guid Platform;
    }
    #endregion

    #endregion
}
