using System;
using System.Collections.Generic;
using Brareza.NS.Exceptions;
using Brareza.NS.ItemManagement;

namespace Brareza.NS.Licensing
{
	/// <summary>
	/// The older entry to a product's licensing policy, joined to the product's current licensing policies.
	/// </summary>
	public static class LicensingPolicyManager
	{
		/// <summary>
		/// The product's (first) licensing policy; a product that is not found or has none throws.
		/// </summary>
		public static Policy GetLicensingPolicy(Guid productGuid)
		{
			IProduct product = Item.GetItem<IProduct>(productGuid, ItemLoadFlags.IgnoreSecurity);
			ILicensingPolicy[] policies = product == null ? null : product.LicensingPolicies;
			if (policies == null || policies.Length == 0)
				throw new BrireRenException("Product " + productGuid.ToString("B") + " has no licensing policy.");
			return new Policy(policies[0]);
		}

		/// <summary>
		/// A licensing policy whose RequestLicense answers whether the licence was granted.
		/// </summary>
		public class Policy : ILicensingPolicy
		{
			private readonly ILicensingPolicy _policy;

			public Policy(ILicensingPolicy policy)
			{
				_policy = policy;
			}

			/// <summary>
			/// True when the policy grants the resource a licence, false when it refuses one.
			/// </summary>
			public bool RequestLicense(Guid resourceGuid)
			{
				try
				{
					_policy.RequestLicense(resourceGuid);
					return true;
				}
				catch (BrireRenException)
				{
					return false;
				}
			}

			void ILicensingPolicy.RequestLicense(Guid resourceGuid) { _policy.RequestLicense(resourceGuid); }
			public Guid LicensingPolicyGuid { get { return _policy.LicensingPolicyGuid; } }
			public Guid LicenseGuid { get { return _policy.LicenseGuid; } }
			public int ProductInUseCount { get { return _policy.ProductInUseCount; } }
			public LicensePolicyStatus Status { get { return _policy.Status; } }
			public bool Expired { get { return _policy.Expired; } }
			public bool AllowUpgrade { get { return _policy.AllowUpgrade; } }
			public int AllowedTrialDays { get { return _policy.AllowedTrialDays; } }
			public int AllowedTrialLicenses { get { return _policy.AllowedTrialLicenses; } }
			public ILicense License { get { return _policy.License; } }
			public ILicenseProvider LicenseProvider { get { return _policy.LicenseProvider; } }
			public void ReclaimLicense(Guid resourceGuid) { _policy.ReclaimLicense(resourceGuid); }
			public bool IsInUseLicense(Guid resourceGuid) { return _policy.IsInUseLicense(resourceGuid); }
			public IList<Guid> InUseLicenses() { return _policy.InUseLicenses(); }
			public void OnProductConfigure() { _policy.OnProductConfigure(); }
			public void OnProductUnConfigure() { _policy.OnProductUnConfigure(); }
			public void Synchronize() { _policy.Synchronize(); }
			public void Dispose() { _policy.Dispose(); }
		}
	}
}
