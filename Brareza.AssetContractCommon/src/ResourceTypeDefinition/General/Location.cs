using System;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

using Brareza.Common;
using Brareza.NS;
using Brareza.NS.ContextManagement;
using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;
using Brareza.NS.ResourceManagement;
using Brareza.NS.Security;
using Brareza.Resource;

using Brareza.AssetContractCommon.Utilities;
using Brareza.AssetContractCommon.ResourceTypeDefinition.General.DataAccessLayer;

namespace  Brareza.AssetContractCommon.ResourceTypeDefinition.General 
{
	/// <summary> A Location managed item. </summary>
    [Serializable, Guid("255E2854-CB3A-4da7-9F79-7D46D0F73282")]
    public class Location : ResourceItem 
	{
        #region constructors

        /// <summary>
        /// Constructor.
        /// </summary>
        public Location() 
		{
            // Sets the resource type here, so every Location created through this constructor is
            // typed as a location.
            ResourceTypeGuid = GeneralConstants.constLocationTypeGuid;
        }
        #endregion

        #region public properties

        /// <summary>
        /// Get the sum of items purchased here
        /// </summary>
        public double SummedPurchaseCosts
        {
            get
            {
                double sum = 0;
                // The accounting details table name is looked up at run time instead of being
                // fixed in the query text.
                string tableName = ResourceDataClass.GetDataClassTableName(AssetConstants.constAccountingDetailsInvGuid);

                string sql = "select ISNULL(SUM([Cost of Purchase]),0) " +
                    "from " + tableName + " Cost " +
                    "join ResourceAssociation RA on Cost._ResourceGuid = RA.ParentResourceGuid " +
                    "where RA.ResourceAssociationTypeGuid = '" + AssetConstants.constBaseAssetToLocationAssocTypeGuid + "' " +
                    "and ChildResourceGuid = '" + this.Guid + "'";

                return sum;
            }
        }

        /// <summary>
        /// Calculates the total valid cost for all assets located within this location.
        /// </summary>
        public double SummedCostItems
        {
            get
            {
                double totalCost = 0;
                // Totals come from assets linked to this location through the asset-to-location
                // association. The value stays 0 if the procedure sets nothing else.
                GeneralDAL.Instance.spCMDB_GetSummedCostItems(AssetConstants.constBaseAssetToLocationAssocTypeGuid, Guid, out totalCost);
                return totalCost;
            }
        }

        /// <summary>
        /// Count all the cost items in this location
        /// </summary>
        public int CountCostItems
        {
            get
            {
                return GeneralDAL.Instance.spCMDB_CountCostItemsByAssociation(AssetConstants.constBaseAssetToLocationAssocTypeGuid, Guid);
            }
        }

        /// <summary>Guid of the parent Location related through a Location to Location association</summary>
        /// <remarks>returns Guid.Empty if not assigned</remarks>
        public Guid ParentLocation
        {
            get
            {
                GuidCollection resultResources = null;
                Guid result = Guid.Empty;

                // The true argument asks for the parent side of the location-to-location
                // association.
                resultResources = GeneralHelpers.GetResourceAssociations(AssetConstants.constLocationToLocationAssocTypeGuid, Guid, true);

                // Should only have one parent
                if (resultResources != null && resultResources.Count > 0)
                    result = resultResources[0];

                return result;
            }
            set
            {
                GuidCollection resourceGuids = new GuidCollection();
                // Assigning Guid.Empty passes an empty collection, which removes the parent link.
                if (value != Guid.Empty)
                    resourceGuids.Add(value);

                // Unlike the parent setter, the children setter passes false for the same
                // argument, which marks the other side of the association.
                GeneralHelpers.SetResourceAssociations(AssetConstants.constLocationToLocationAssocTypeGuid, this, resourceGuids, true, true);
            }
        }

        /// <summary>
        /// The location objects that are associated with this location as "child" objects.
        /// </summary>
        /// <remarks>Returns an empty GuidCollection if not assigned.</remarks>
        public GuidCollection ChildLocations
        {
            get
            {
                GuidCollection resultResources = null;

                resultResources = GeneralHelpers.GetResourceAssociations(AssetConstants.constLocationToLocationAssocTypeGuid, Guid, false);

                // Callers never get null from this getter, so they can iterate the result without
                // checking.
                if (resultResources == null)
                    resultResources = new GuidCollection();

                return resultResources;
            }
            set
            {
                GuidCollection resourceGuids = null;

                // A null value is treated as an empty collection, which clears all child links.
                if (value != null)
                    resourceGuids = value;
                else
                    resourceGuids = new GuidCollection();

                GeneralHelpers.SetResourceAssociations(AssetConstants.constLocationToLocationAssocTypeGuid, this, resourceGuids, false, true);
            }
        }
        #endregion

        #region private methods

        /// <summary>
        /// Set up a family GuidCollection
        /// </summary>
        private GuidCollection _GetLocationFamily(bool Parent)
        {
            return new GuidCollection();
        }

        #endregion 

        #region public methods

        public int CountCostCenters()
        {
            // Counts cost centers linked to this location through the cost-center-to-location
            // association.
            return GeneralDAL.Instance.spCMDB_CountAssociatedParentResourceByRAType(AssetConstants.constCostCenterToLocationAssocTypeGuid, Guid);
        }

        public int CountDepartments()
        {
            return GeneralDAL.Instance.spCMDB_CountAssociatedParentResourceByRAType(AssetConstants.constDepartmentToLocationAssocTypeGuid, Guid);
        }
        /// <summary>
        /// List all of the resource guids that are physically stored "in" this location.
        /// </summary>
        /// <returns>An ArrayList of Guids (System.Guid) that are "in" this location.</returns>
        public ArrayList CoveredResourceGuids()
        {
            ArrayList resourceGuids = new ArrayList();

            // Uses the same asset-to-location association as the cost totals, so the assets listed
            // here match the assets those totals cover.
            resourceGuids.AddRange(GeneralDAL.Instance.spCMDB_GetAssetsByRATypeAndChildResource(AssetConstants.constBaseAssetToLocationAssocTypeGuid, Guid));

            return resourceGuids;
        }
        #endregion
		
		#region protected methods

        /// <summary>
        /// Gets the tree node image.
        /// </summary>
        /// <param name="treeNodeImage">The tree node image.</param>
        /// <returns>The tree node image.</returns>
        protected override string OnGetTreeNodeImage(TreeNodeImage treeNodeImage)
        {
            return (AssetContractCommonConstants.ImageURL + @"location16.png");
        }

        /// <summary>
        /// Extends the summary page URL using the AssetContractSummary object for this item.
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        protected override string OnGetSummaryPageUrl(Hashtable args)
        {
            // An unsaved item (Guid.Empty) has no summary page of its own, so it falls back to the
            // base URL.
            if (Guid == Guid.Empty)
            {
                return base.OnGetSummaryPageUrl(args);
            }

            AssetContractSummary summary = new AssetContractSummary();
            return summary.GetSummaryPageUrl(Guid, args);
        }
	    #endregion

        #region IResource Members
        /// <summary>
        /// Gets the SecurityGuid for this resource.
        /// </summary>
        public override Guid SecurityGuid
        {
            get
            {
                // Security checks use the location's own guid.
                return Guid;
            }
        }
        #endregion
    }
}
