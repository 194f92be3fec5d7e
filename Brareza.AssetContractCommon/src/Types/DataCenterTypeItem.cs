/*
 * Defines a serializable resource item type with a fixed COM guid attribute; its constructor sets
 * the resource type guid to a shared constant.
 */
using System;
using System.Resources;
using Brareza.NS;
using Brareza.NS.ItemManagement;
using Brareza.NS.ResourceManagement;
using Brareza.Resource;


namespace Brareza.AssetContractCommon.Types
{
	[Serializable()]
	[System.Runtime.InteropServices.GuidAttribute("C6FA27DE-5B26-45bf-8DE2-7571D123CD08")]
	public class DataCenterTypeItem : ResourceItem
	{
		public DataCenterTypeItem()
		{
			this.ResourceTypeGuid = GeneralConstants.constResTypeResource;
		}
	}
}
