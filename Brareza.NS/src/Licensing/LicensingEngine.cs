using System;
using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;

namespace Brareza.NS.Licensing
{
	/// <summary>
	/// Runs licensing again after the licence terms changed: cached products and licences are dropped and each policy synchronized.
	/// </summary>
	public static class LicensingEngine
	{
		public static void RestartLicensing()
		{
			ProductManager.ExpireCache();
			LicenseInstance.ResetInstalledLicenses();
			foreach (Guid productGuid in ProductManager.InstalledProducts)
			{
				try
				{
					IProduct product = Item.GetItem<IProduct>(productGuid, ItemLoadFlags.IgnoreSecurity);
					if (product == null)
						continue;
					foreach (ILicensingPolicy policy in LicensingPolicy.GetInstancesByProduct(product))
						policy.Synchronize();
				}
				catch (Exception ex)
				{
					EventLog.ReportWarning("Restarting licensing failed for product " + productGuid.ToString("B"), ex);
				}
			}
		}
	}
}
