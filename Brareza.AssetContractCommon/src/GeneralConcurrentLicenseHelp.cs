using System;
using Brareza.NS.Exceptions;
using Brareza.NS.ItemManagement;
using Brareza.NS.Licensing;
using Brareza.NS.Security;

namespace Brareza.AssetContractCommon
{
	/// <summary>
	/// Concurrent-user licence checks for the product an item or task type belongs to.
	/// </summary>
	public static class GeneralConcurrentLicenseHelp
	{
		/// <summary>
		/// Asks the licensing policy of the item's product for a licence for the context user;
		/// productGuid tells which product was checked.
		/// </summary>
		public static bool HaveValidProductLicense(Guid itemGuid, string userName, string clientName, out Guid productGuid)
		{
			IItem item = Item.GetItem(itemGuid, ItemLoadFlags.IgnoreSecurity);
			productGuid = item == null ? Guid.Empty : item.ProductGuid;
			return RequestLicense(productGuid);
		}

		/// <summary>
		/// As HaveValidProductLicense, for the product of the task type.
		/// </summary>
		public static bool HaveValidProductLicenseForTasks(Guid taskTypeGuid, out Guid productGuid)
		{
			return HaveValidProductLicense(taskTypeGuid, SecurityContextManager.GetAuthenticationNameFromContext(),
				SecurityContextManager.GetClientMachineNameFromContext(), out productGuid);
		}

		private static bool RequestLicense(Guid productGuid)
		{
			// An item of no product needs no product licence.
			if (productGuid == Guid.Empty)
				return true;
			try
			{
				return LicensingPolicyManager.GetLicensingPolicy(productGuid).RequestLicense(SecurityContextManager.GetGuidUserFromContext());
			}
			catch (BrireRenException)
			{
				return false;
			}
		}
	}
}
