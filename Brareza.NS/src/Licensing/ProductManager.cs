using System;
using System.Collections.Generic;
using Brareza.NS.DataAccessLayer;

namespace Brareza.NS.Licensing
{
	/// <summary>
	/// The guids of the installed products (vProduct), read once and kept until ExpireCache.
	/// </summary>
	public static class ProductManager
	{
		private static volatile List<Guid> _installedProducts;

		public static IEnumerable<Guid> InstalledProducts
		{
			get
			{
				List<Guid> products = _installedProducts;
				if (products == null)
					_installedProducts = products = DatabaseAbilities.ExecuteContainer("select [Guid] from vProduct", new List<Guid>(), (reader, list) => list.Add(reader.GetGuid(0)));
				return products;
			}
		}

		public static IEnumerable<Guid> GetInstalledProducts()
		{
			return InstalledProducts;
		}

		public static void ExpireCache()
		{
			_installedProducts = null;
		}
	}
}
