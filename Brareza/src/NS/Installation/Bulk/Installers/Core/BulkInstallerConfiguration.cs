using System;
using System.Collections.Generic;
using Brareza.Common.Collections.Generic;

namespace Brareza.NS.Installation.Bulk.Installers.Core
{
	// Per product: whether its items are bulk installed, and the classes and installer types left to the one-by-one path.
	public class BulkInstallerConfiguration
	{
		private class ProductConfiguration
		{
			public bool BulkInstalled;
			public Set<Guid> ExcludedClasses;
			public Set<string> ExcludedInstallers;
		}

		private readonly Dictionary<Guid, ProductConfiguration> _products = new Dictionary<Guid, ProductConfiguration>();

		// Replaces what was set for the product before.
		public void SetProductConfiguration(Guid productGuid, bool bulkInstalled, Set<Guid> excludedClasses, Set<string> excludedInstallers)
		{
			lock (_products)
				_products[productGuid] = new ProductConfiguration
				{
					BulkInstalled = bulkInstalled,
					ExcludedClasses = new Set<Guid>(excludedClasses),
					ExcludedInstallers = new Set<string>(excludedInstallers)
				};
		}
	}
}
