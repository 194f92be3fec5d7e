using System;
using System.Collections;
using System.Runtime.InteropServices;
using Brareza.Common;
using Brareza.Database.DataAccessLayer;
using Brareza.NS;
using Brareza.NS.ContextManagement;
using Brareza.NS.DataAccessLayer;
using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;
using Brareza.NS.ResourceManagement;
using Brareza.NS.StandardItems.SiteServer.DataAccessLayer;
using Brareza.Resource;
using Brareza.Resource.StandardResources;

namespace Brareza.NS.StandardItems.SiteServer.Resources
{
    [Guid("70B56B02-52FE-4293-A57F-13B2330D0FD9")]
    public class SiteServiceResource: ResourceItem
    {   
        public static readonly Guid SiteServiceResourceTypeGuid = new Guid("{088A167B-313C-4b54-9D69-C282368B93B1}");
        public static readonly Guid SiteServiceComputerResourceAssociationTypeGuid = new Guid("{5F00E96B-93F3-41f0-94A7-7DBBB8AEF841}");

        ///<summary>
        /// If a SiteServiceResource already exists on the given computer, then this method
        /// re-activates that SiteServiceResource. Otherwise, it creates the SiteServiceResource 
        /// with a site service parameter and inserts a comptuer association as a child. 
        ///</summary>
        public static SiteServiceResource CreateOrReinstallSiteService(Guid computer, SiteServiceController serviceTypeInstance)
        {
            // Everything below runs inside one database context, which is disposed when the method
            // returns on either path.
            using (DatabaseContext.GetContext())
            {
                Guid? serviceResourceId;
                // The stored procedure leaves the out value null when the computer has no site
                // service of this resource type.
                DataAccessLayer<SiteServerDAL>.Instance.spGetExistingSiteServiceOnComputer(
                    computer,
                    serviceTypeInstance.SiteServiceResourceTypeId,
                    out serviceResourceId);

                SiteServiceResource result;
                // An existing record is reused rather than duplicated, so each computer keeps at
                // most one site service per resource type through this path.
                if (serviceResourceId != null)
                {
                    // already a service resource on that computer: fetch and return that item
                    result = Item.GetItem<SiteServiceResource>(serviceResourceId.Value, ItemLoadFlags.Writeable);
                    // also, need to ensure it's not deleted.
                    result.Deleted = 0;
                    // Save is needed even when the record was already live, because the Deleted
                    // flag is only written back to the database on save.
                    result.Save();
                    return result;
                }

                // no service resource on that computer yet: create the service resource
                result = (SiteServiceResource) ResourceManagement.Resource.CreateItem(
                        serviceTypeInstance.ProductGuid,
                        serviceTypeInstance.SiteServiceResourceTypeId
                    );

                // associate the resource with the given computer
                result.Data.ParentResourceAssociations[SiteServiceComputerResourceAssociationTypeGuid].Resources.Add(computer);
                // The association has to be added before this save so the new resource and its
                // computer link are persisted together.
                result.Save();
                return result;
            }
        }

        /// <summary>
        /// Saving, deleting and creating a site service all invalidate the relation cache, so later
        /// lookups reload it instead of reading a stale mapping.
        /// </summary>
        protected override void OnSaveCommit()
        {
            base.OnSaveCommit();
            SiteServiceRelationCache.Invalidate();
        }

        protected override void OnDeleteCommit()
        {
            base.OnDeleteCommit();
            SiteServiceRelationCache.Invalidate();
        }

        public override void Create(Guid productGuid)
        {
            base.Create(productGuid);
            SiteServiceRelationCache.Invalidate();
        }

        protected override string OnGetTreeNodeImage(TreeNodeImage treeNodeImage)
        {
            return "/Brareza/images/icn20SiteService.gif";
        }

        protected override string OnGetBaseUrl(Hashtable args)
        {
            // Same page for any site service
            return "/Brareza/NS/Admin/Configuration/SiteServer/smService.aspx";
        }

        public override bool IsCacheable
        {
            get { return true; }
        }
    }
}
