/*
 * Declares one stored-procedure call that sets an asset item's location, with a flag for
 * associated assets.
 */
using Brareza.Database.DataAccessLayer;
using Brareza.Database.DataAccessLayer.Attributes;
using Brareza.NS.DataAccessLayer;

namespace Brareza.AssetContractCommon.DataAccessLayer
{
    public abstract class AssignAssetsToLocationDAL : Brareza.NS.DataAccessLayer.DataAccessLayer<AssignAssetsToLocationDAL>
    {

        public abstract void spSetAssetLocation(System.Guid ResourceItemGuid, System.Guid LocationGuid, bool AssociatedAsset); 
    }    
    
}
