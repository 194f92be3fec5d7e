/*
 * Models a cost center resource: the constructor stamps the cost center type guid, and the
 * properties read or write its links through resource associations. Parent and child cost centers
 * use one cost-center-to-cost-center association type, read in opposite directions by the boolean
 * flag passed to the helpers. Assets are tied through the asset-to-cost-center type, which the
 * cost sum, the cost item count and CoveredResourceGuids query with this item's guid. The item
 * serves as its own security guid, and once it has a guid its summary page comes from
 * AssetContractSummary.
 */
using System;

using System.Collections;
using System.Web.UI;

using Brareza.Common;
using Brareza.Resource;




using Brareza.NS.ResourceManagement;
using Brareza.NS.ItemManagement;

using Brareza.Common.Collections;
using System.Runtime.InteropServices;
using Brareza.AssetContractCommon.Utilities;
using Brareza.AssetContractCommon.ResourceTypeDefinition.General.DataAccessLayer;
using Brareza.NS.DataAccessLayer;


namespace Brareza.AssetContractCommon.ResourceTypeDefinition.General
{
    /// <summary>
    /// Summary description for CostCenter.
    /// This class fills out the methods defined in ResourceItem.cs and presents an easy interface to a 
    /// CostCenter-based ResourceItem
    /// </summary>
    [Serializable]
    [Guid("1CF09D9E-B060-4b01-AC7F-EDFE4B08E646")]
    public class CostCenter : ResourceItem
    {
        public CostCenter()
        {
            this.ResourceTypeGuid = GeneralConstants.constCostCenterTypeGuid;
        }

        public double SummedPurchaseCosts
        {
            get
            {
                double total = 0.0;
                string tableName = ResourceDataClass.GetDataClassTableName(AssetConstants.constAccountingDetailsInvGuid);
                string sqlStr = @"select ISNULL(SUM([Cost of Purchase]),0) from " + tableName + @" Cost join ResourceAssociation RA on Cost._ResourceGuid = RA.ParentResourceGuid where RA.ResourceAssociationTypeGuid = '" + AssetConstants.constBaseAssetToCostCenterAssocTypeGuid + @"' and ChildResourceGuid = '" + this.Guid + "'";

                return total;

            }
        }

        // returns sum of  costcenter's (and its associated children CostCenters') asset cost item's
        // total costs
        public double SummedCostItems
        {
            get
            {
                double total = 0.0;

                // The stored procedure call assigns total through the out parameter, so the 0.0
                // start value is always replaced by its result.
                DataAccessLayer<GeneralDAL>.Instance.spCMDB_GetSummedCostItems(AssetConstants.constBaseAssetToCostCenterAssocTypeGuid, this.Guid, out total);
                return total;
            }
        }

        public int CountCostItems
        {
            get
            {
                return DataAccessLayer<GeneralDAL>.Instance.spCMDB_CountCostItemsByAssociation(AssetConstants.constBaseAssetToCostCenterAssocTypeGuid, Guid);
            }

        }

        protected override string OnGetTreeNodeImage(TreeNodeImage treeNodeImage)
        {
            return "/Brareza/AssetContractCommon/Images/ResourceTypes/cost_center16.png";
        }

        /// <summary>
        /// Returns the first guid the helper gives back for the association read with true. A null
        /// or empty result gives Guid.Empty, and any further guids are ignored.
        /// </summary>
        public System.Guid ParentCostCenter
        {
            get
            {
                GuidCollection cCosts = null;
                System.Guid parentCostCenter = System.Guid.Empty;

                cCosts = GeneralHelpers.GetResourceAssociations(AssetConstants.constCostCenterToCostCenterAssocTypeGuid, this.Guid, true);

                if (cCosts != null && cCosts.Count > 0)
                {
                    parentCostCenter = cCosts[0];
                }

                return parentCostCenter;
            }
            // Guid.Empty becomes an empty collection rather than a collection holding the empty
            // guid.
            set
            {
                GuidCollection cCosts = new GuidCollection();

                if (value != System.Guid.Empty)
                {
                    cCosts.Add(value);
                }

                GeneralHelpers.SetResourceAssociations(AssetConstants.constCostCenterToCostCenterAssocTypeGuid, this,
                                                         cCosts, true, true);
            }
        }

        /// <summary>
        /// Never returns null, because a null helper result is replaced by an empty collection.
        /// </summary>
        public GuidCollection ChildCostCenters
        {
            get
            {
                GuidCollection cCosts = null;

                cCosts = GeneralHelpers.GetResourceAssociations(AssetConstants.constCostCenterToCostCenterAssocTypeGuid, this.Guid, false);

                if ( cCosts == null )
                {
                    cCosts = new GuidCollection();
                }
                return cCosts;
            }
            // A null value is turned into an empty collection before the helper call, so callers
            // can pass null to send no children.
            set
            {
                GuidCollection cCosts = null;

                // create a blank collection
                if ( value != null )
                {
                    cCosts = value;
                }
                else
                {
                    cCosts = new GuidCollection();
                }
                GeneralHelpers.SetResourceAssociations(AssetConstants.constCostCenterToCostCenterAssocTypeGuid, this,
                                                        cCosts, false, true);

            }
        }
        
        /// <summary>
        /// An item whose guid is still empty falls back to the base summary URL.
        /// </summary>
        protected override string OnGetSummaryPageUrl(Hashtable args)
        {
            if (Guid == Guid.Empty)
                return base.OnGetSummaryPageUrl(args);
            
            // actual summary page handling
            AssetContractSummary summaryPage = new AssetContractSummary();
            return summaryPage.GetSummaryPageUrl(Guid, args);
        }

        /// <summary>
        /// Permissions are checked against the cost center item itself.
        /// </summary>
        public override Guid SecurityGuid
        {
            get
            {
                return this.Guid;
            }
        }

        /// <summary>
        /// The data layer result is copied into a new ArrayList, so callers get a list they can
        /// change.
        /// </summary>
        public ArrayList CoveredResourceGuids()
        {
            ArrayList assetGuids = new ArrayList();

            ICollection assets = DataAccessLayer<GeneralDAL>.Instance.spCMDB_GetAssetsByRATypeAndChildResource(AssetConstants.constBaseAssetToCostCenterAssocTypeGuid, Guid);

            assetGuids.AddRange(assets);

            return assetGuids;
        }
    }
}
