/*
 * Serializable ResourceItem subclass that adds one check for whether the item exists in storage.
 */
using System;
using Brareza.Common;
using Brareza.NS.ItemManagement;
using Brareza.NS.Exceptions;
using Brareza.Resource;
using Brareza.NS.Security;

namespace Brareza.AssetContractCommon.Types
{
    [Serializable]
    [System.Runtime.InteropServices.Guid("C71B14A2-4F61-4023-B3F4-C2A21810B49A")]
    public class ResourceItemEx : ResourceItem
    {
        public ResourceItemEx()
        {
        }

        /// <summary>
        /// True when IsCreated is set or CreatedDate holds anything other than DateTime.MinValue.
        /// </summary>
        virtual public bool IsItemAvailableInDatabase()
        {
            return IsCreated || CreatedDate != DateTime.MinValue;
        }
    }
}
