using System;
using Brareza.AssetContractCommon.Utilities;
using Brareza.Common;

namespace Brareza.AssetContractCommon.Exceptions
{
    /// <summary>
    /// Exception class for throwing an exception when an association is illegal
    /// </summary>
    public class InvalidAssociationException : Exception
    {

        /// <summary>
        /// The message shows the invalid guid in D format together with the permitted associations.
        /// </summary>
        public InvalidAssociationException(Guid InvalidGuid, GuidCollectionUnique permissableAssociations)
               : base(String.Format("The Resource instance guid {0} is invalid for the specified association types for the control {1}", InvalidGuid.ToString("D"), GuidHelper.GetGuidCollectionString(permissableAssociations)))
        {

        }
    }
    /// <summary>
    /// Exception class for throwing an exception when a Resource Instance is invalid
    /// </summary>
    public class InvalidResourceItem : Exception
    {
        /// <summary>
        /// The message lists the allowed resource type guids separated by commas.
        /// </summary>
        public InvalidResourceItem(GuidCollectionUnique permissableResourceTypeGuids)
               : base(String.Format("Invalid resource items. The allowed resource item types are {0}", GuidHelper.GetGuidCollectionString(permissableResourceTypeGuids, ",")))
        {

        }

    }
    public class CMDBExceptions
    {
        public CMDBExceptions()
        {
        }
    }
}
