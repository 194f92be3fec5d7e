/*
 * Produces a new system number through ResourceUtility.GetAutoGenerateValue. It uses the given
 * mask or, when none is given, a mask built from the resource type's name.
 */
using System;
using Brareza.NS.ItemManagement;
using Brareza.Resource;
using Brareza.NS;
using Brareza.NS.Exceptions;
using Brareza.Database;
using Brareza.AssetContractCommon.Types;
using Brareza.NS.Logging;
using Brareza.Common;

namespace Brareza.AssetContractCommon.Utilities
{   
    public class SystemNumberHelper
    {        
        public static string  GetNewSystemNumber(Guid resourceTypeGuid, string mask)
        {
	        if(!string.IsNullOrEmpty(mask))
	        {
		        return ResourceUtility.GetAutoGenerateValue( mask );
	        }
	        else // use default mask built from the resource type name
	        {
                ResourceTypeItem _type =  Item.GetItem(resourceTypeGuid) as ResourceTypeItem;
                if (_type != null)

		            return ResourceUtility.GetAutoGenerateValue( (_type.Name + "000000").Substring(0,6) +"000000");
                else
		            throw new Brareza.NS.Exceptions.BrireRenItemNotFoundException("Resource Type Guid :" + resourceTypeGuid +" not found in the system.");
	        }      
        }
    }
}
