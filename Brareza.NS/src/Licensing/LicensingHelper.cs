using System;
using System.Diagnostics;

namespace Brareza.NS.Licensing
{
	/// <summary>
	/// Where licensing work may run (the server's own process) and a full reload of the installed licences.
	/// </summary>
	public static class LicensingHelper
	{
		/// <summary>
		/// True in the server service process, or where the process marks itself with SetInLicensingService.
		/// </summary>
		public static bool InLicensingService
		{
			get { return _inLicensingService ?? Brareza.Profiling.Threading.ProfilingPerformance.InMainService; }
		}

		private static bool? _inLicensingService;

		public static void SetInLicensingService(bool value)
		{
			_inLicensingService = value;
		}

		/// <summary>
		/// Forgets the cached products and licences and rewrites the licence status table from what is installed now.
		/// </summary>
		public static void ReinitializeLicensing()
		{
			ProductManager.ExpireCache();
			LicenseInstance.ResetInstalledLicenses();
			if (InLicensingService)
				LicensingRefreshItem.UpdateLicenseStatusTable(false);
		}
	}
}
