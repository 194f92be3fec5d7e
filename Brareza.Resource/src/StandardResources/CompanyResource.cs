using System;
using System.Data.SqlClient;
using System.Runtime.InteropServices;
using System.Xml.Serialization;

using Brareza.NS.ResourceManagement;

namespace Brareza.Resource.StandardResources  
{
	/// <summary>
	/// Don't change the guids in this class. They are all unique. 
	/// </summary>
	[Guid("84EFB288-0207-44b3-832A-F27228D1AB8B"), Serializable()]
	public class CompanyResource : ResourceItem
	{
		public CompanyResource(): base()
		{
			// Set after the base constructor runs, so every new instance carries the company type
			// id whatever the base assigned.
			this.ResourceTypeGuid = CompanyResourceTypeGuid;
		}
	
		/// <summary>
		/// A new Guid each call but always the same value.
		/// </summary>
		public Guid CompanyResourceTypeGuid
		{
			get { return new Guid("D2CFA253-5266-4e77-ADF4-026D997EF7A2");}
		}
	}
}
