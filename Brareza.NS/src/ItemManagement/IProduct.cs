using System;
using System.Runtime.InteropServices;
using Brareza.Common;
using Brareza.NS.Licensing;

namespace Brareza.NS.ItemManagement
{
	/// <summary>
	/// Every ItemFolder contains a ProductGuid. The Product that contains the folder will have a ProductItem.
	/// </summary>
	[Guid("C40EB79B-F11F-4888-9D93-E3B96DA2B543")]
	public interface IProduct : IItem
	{
		/// <exclude />
		System.Version Version
		{
			// Product version, used to compare installed products.
			get;
		}

		/// <exclude />
		ILicensingPolicy[] LicensingPolicies
		{
			get;
		}

		/// <exclude />
		GuidCollection GetCreateableClasses( ICategoryItem presentatationCategory );

		/// <exclude />
		string ProductDirectory
		{
			get;
		}
	}
}
