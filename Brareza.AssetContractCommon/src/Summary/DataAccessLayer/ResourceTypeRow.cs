/*
 * Row for spCMDB_GetResourceTypesByBaseType: a resource type's name and GUID, read from columns 0
 * and 1.
 */
using System;
using System.Data.Common;
using Brareza.Database.DataAccessLayer;
using Brareza.Database.DataAccessLayer.Attributes;


namespace Brareza.AssetContractCommon.Summary.DataAccessLayer
{
	public class ResourceTypeRow
	{
		[ColumnNumber( 0 )]
		public string ResourceTypeName;


		[ColumnNumber( 1 )]
		public Guid ResourceTypeGuid;
	}
}
