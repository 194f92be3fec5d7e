using System;

namespace Brareza.NS.Installation
{
	// What the server knows of the installation manager that installs its products.
	public static class InstallationManager
	{
		// The MSI upgrade code under which the core product is installed (the NSMsiUpgradeCode setting).
		public static Guid NSMsiUpgradeCode
		{
			get { return Brareza.NS.Configuration.Core.Settings.Get("NSMsiUpgradeCode", Guid.Empty); }
		}
	}
}
