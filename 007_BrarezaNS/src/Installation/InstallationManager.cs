using System;

namespace Brareza.NS.Installation
{
	/// <summary>
	/// What the server knows of the installation manager that installs its products.
	/// </summary>
	public static class InstallationManager
	{
		/// <summary>
		/// The MSI upgrade code under which the core product is installed (the NSMsiUpgradeCode setting).
		/// </summary>
		public static Guid NSMsiUpgradeCode
		{
			get { return Brareza.NS.Configuration.Core.Settings.Get("NSMsiUpgradeCode", Guid.Empty); }
		}
	}
}
