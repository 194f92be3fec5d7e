using System.Data.SqlClient;
using Brareza.NS.Exceptions;

namespace Brareza.AssetContractCommon.Settings.DataAccessLayer
{
    /// <summary>
    /// Data access layer for updating asset locations.
    /// </summary>
    public abstract class UpdateAssetLocationDAL : Brareza.NS.DataAccessLayer.DataAccessLayer<UpdateAssetLocationDAL>
    { 
        /// <summary>
        /// Parameters are passed as strings holding collection GUIDs; the implementation is
        /// supplied by a concrete subclass.
        /// </summary>
        public abstract void spUpdateAssetLocationUsingSubnetLocation( string includeCollectionGuid, string excludeCollectionGuid );

    }
}
