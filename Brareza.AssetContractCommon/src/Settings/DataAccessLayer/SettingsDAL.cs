using System;
using System.Collections.Generic;

using Brareza.NS;
using Brareza.NS.DataAccessLayer;

using Brareza.Resource;

using Brareza.Database.DataAccessLayer;
using Brareza.Database.DataAccessLayer.Attributes;



namespace Brareza.AssetContractCommon.Settings.DataAccessLayer
{
    /// <summary> 
    /// DataAccessLayer class for Brareza.AssetContractCommon.Settings 
    /// </summary> 
    /// <remarks>
    /// This class refer (partially) to stored procedures instead of queries.
    /// </remarks>
    public abstract class SettingsDAL : DataAccessLayer<SettingsDAL>
    {
        #region Stored Procedures

        /// <summary>
        /// Passes the GUID list as a delimited list in batches of the given size instead of one
        /// call per item.
        /// </summary>
        [CallingConventionByDelimitedList(100)]
        public abstract List<Guid> spCMDB_DeleteHierarchyCollections(IList<System.Guid> GuidList);
      #endregion Stored Procedures
    }
}
