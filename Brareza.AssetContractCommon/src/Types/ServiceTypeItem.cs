using System;
using Brareza.NS;
using Brareza.NS.ItemManagement;
using Brareza.NS.ResourceManagement;
using Brareza.NS.Utilities;
using Brareza.AssetContractCommon.Operation.Controls;
using Brareza.Resource;

namespace Brareza.AssetContractCommon.Types
{
	/// <summary>
	/// The fixed Guid attribute gives this type a stable identity; changing it would make it a
	/// different type to anything that looks it up by that Guid.
	/// </summary>
	[Serializable, System.Runtime.InteropServices.Guid("D6943BFC-295E-41b9-885D-DE7E6EDB4371")]
	public class ServiceTypeItem: ResourceItem
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="ServiceTypeItem"/> class.
		/// </summary>
		public ServiceTypeItem ()
		{ 
			ResourceTypeGuid = GeneralConstants.constResTypeResource; 
		}
	}
}
