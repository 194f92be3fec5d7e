using System;
using System.Collections.Generic;
using System.Data;
using System.Xml.XPath;
using Brareza.Database;
using Brareza.NS.ContextManagement;
using Brareza.NS.DataAccessLayer;
using Brareza.NS.Exceptions;

namespace Brareza.NS.Licensing
{
	/// <summary>
	/// Base of the licensing policies: a product's licence (from the licence provider) and the resources holding
	/// one of its licences (the LicenseInUse table). A request is refused unless the licence is valid, unexpired
	/// and has a free licence.
	/// </summary>
	public abstract partial class LicensingPolicy : ILicensingPolicy
	{
		private readonly Guid _productGuid;
		private readonly Guid _licensingPolicyGuid;
		private readonly Guid _licenseGuid;
		private ILicenseProvider _licenseProvider = new DefaultLicenseProvider();

		/// <summary>
		/// The policy element carries its own guid (guid attribute) and that of the licence it uses (licenseGuid attribute).
		/// </summary>
		protected LicensingPolicy(Guid productGuid, XPathNavigator document)
		{
			_productGuid = productGuid;
			_licensingPolicyGuid = new Guid(document.GetAttribute("guid", string.Empty));
			_licenseGuid = new Guid(document.GetAttribute("licenseGuid", string.Empty));
			string unmanaged = document.GetAttribute("reclaimUnmanaged", string.Empty);
			ReclaimUnmanaged = string.Equals(unmanaged, "true", StringComparison.OrdinalIgnoreCase);
			var guids = new List<Guid>();
			foreach (XPathNavigator n in document.Select("reclaimAssetStatus/guid"))
				guids.Add(new Guid(n.Value));
			ReclaimAssetStatusGuids = guids.ToArray();
		}

		/// <summary>
		/// A policy given by its guids alone, without a policy element.
		/// </summary>
		protected LicensingPolicy(Guid productGuid, Guid licensingPolicyGuid, Guid licenseGuid)
		{
			_productGuid = productGuid;
			_licensingPolicyGuid = licensingPolicyGuid;
			_licenseGuid = licenseGuid;
		}

		public Guid ProductGuid { get { return _productGuid; } }
		public Guid LicensingPolicyGuid { get { return _licensingPolicyGuid; } }
		public Guid LicenseGuid { get { return _licenseGuid; } }
		protected bool ReclaimUnmanaged { get; private set; }
		protected Guid[] ReclaimAssetStatusGuids { get; private set; } = new Guid[0];
		protected Guid[] ReclaimAssetStatus { get { return ReclaimAssetStatusGuids; } }

		public ILicenseProvider LicenseProvider { get { return _licenseProvider; } }

		ILicense ILicensingPolicy.License { get { return CurrentLicense; } }

		protected ILicense CurrentLicense { get { return _licenseProvider.GetLicense(_licenseGuid); } }

		public virtual int ProductInUseCount
		{
			get
			{
				return DatabaseAbilities.ExecuteScalarInt("select count(*) from LicenseInUse where LicensingPolicyGuid = @policy", 0, "@policy", _licensingPolicyGuid);
			}
		}

		public bool Expired { get { return CurrentLicense.Expired; } }
		public bool AllowUpgrade { get { return CurrentLicense.AllowUpgrade; } }
		public int AllowedTrialDays { get { return CurrentLicense.AllowedTrialDays; } }
		public int AllowedTrialLicenses { get { return CurrentLicense.AllowedTrialLicenses; } }

		public LicensePolicyStatus Status
		{
			get
			{
				ILicense license = CurrentLicense;
				if (!IsLicenseValid(license))
					return LicensePolicyStatus.Invalid;
				if (license.Expired)
					return LicensePolicyStatus.Expired;
				if (!IsUnlimited(license) && ProductInUseCount > license.Count)
					return LicensePolicyStatus.Exceeded;
				return LicensePolicyStatus.Ok;
			}
		}

		private static bool IsUnlimited(ILicense license)
		{
			return license.Count == License.UnlimitedLicenseCount || license.LicenseType == LicenseType.Unlimited;
		}

		/// <summary>
		/// A licence counts only when it is installed (has instances, or is the unlimited licence) and reports Ok.
		/// </summary>
		private static bool IsLicenseValid(ILicense license)
		{
			return license != null && license.Status == LicenseStatus.Ok
				&& (license.LicenseType == LicenseType.Unlimited || (license.LicenseInstances != null && license.LicenseInstances.Length > 0));
		}

		/// <summary>
		/// Grants the resource a licence; refused (BrireRenException) when no valid, unexpired licence has one free.
		/// </summary>
		public virtual void RequestLicense(Guid resourceGuid)
		{
			ILicense license = CurrentLicense;
			if (!IsLicenseValid(license) || license.Expired)
				throw new BrireRenException("No valid licence is installed for licensing policy " + _licensingPolicyGuid.ToString("B") + ".");
			if (IsInUseLicense(resourceGuid))
				return;
			if (!IsUnlimited(license) && ProductInUseCount >= license.Count)
				throw new LicenseExceededException("All " + license.Count + " licences of licensing policy " + _licensingPolicyGuid.ToString("B") + " are in use.");
			DatabaseAbilities.ExecuteNonQuery(CommandType.Text, "insert into LicenseInUse (LicensingPolicyGuid, ResourceGuid) values (@policy, @resource)",
				"@policy", _licensingPolicyGuid, "@resource", resourceGuid);
		}

		public virtual void ReclaimLicense(Guid resourceGuid)
		{
			DatabaseAbilities.ExecuteNonQuery(CommandType.Text, "delete from LicenseInUse where LicensingPolicyGuid = @policy and ResourceGuid = @resource",
				"@policy", _licensingPolicyGuid, "@resource", resourceGuid);
		}

		public bool IsInUseLicense(Guid resourceGuid)
		{
			return DatabaseAbilities.ExecuteScalarInt("select count(*) from LicenseInUse where LicensingPolicyGuid = @policy and ResourceGuid = @resource", 0,
				"@policy", _licensingPolicyGuid, "@resource", resourceGuid) > 0;
		}

		public IList<Guid> InUseLicenses()
		{
			return DatabaseAbilities.ExecuteContainer("select ResourceGuid from LicenseInUse where LicensingPolicyGuid = @policy", new List<Guid>(),
				(reader, list) => list.Add(reader.GetGuid(0)), "@policy", _licensingPolicyGuid);
		}

		public virtual void OnProductConfigure() { }

		/// <summary>
		/// Unconfiguring the product gives back every licence the policy holds.
		/// </summary>
		public virtual void OnProductUnConfigure()
		{
			DatabaseAbilities.ExecuteNonQuery(CommandType.Text, "delete from LicenseInUse where LicensingPolicyGuid = @policy", "@policy", _licensingPolicyGuid);
		}

		/// <summary>
		/// Brings the licences in use in line with the policy; derived policies add their reclaim and request queries.
		/// </summary>
		public virtual void Synchronize()
		{
		}

		/// <summary>
		/// Reclaims the licence of every resource (first column) the command returns.
		/// </summary>
		protected void DepositReclaimsFromDatabaseCommand(IDbCommand command)
		{
			foreach (Guid resource in ReadGuids(command))
				ReclaimLicense(resource);
		}

		/// <summary>
		/// Requests a licence for every resource the command returns, until the licence refuses.
		/// </summary>
		protected void DepositRequestsFromDatabaseCommand(IDbCommand command)
		{
			try
			{
				foreach (Guid resource in ReadGuids(command))
					RequestLicense(resource);
			}
			catch (BrireRenException)
			{
			}
		}

		private static List<Guid> ReadGuids(IDbCommand command)
		{
			var guids = new List<Guid>();
			using (IDataReader reader = command.ExecuteReader())
			{
				while (reader.Read())
					guids.Add(reader.GetGuid(0));
			}
			return guids;
		}

		/// <summary>
		/// The product's policies as they stand now: the product is read again, so its policies see the licences installed now.
		/// </summary>
		public static ILicensingPolicy[] GetInstancesByProduct(Brareza.NS.ItemManagement.IProduct product)
		{
			if (product == null)
				return new ILicensingPolicy[0];
			var current = Brareza.NS.ItemManagement.Item.GetItem<Brareza.NS.ItemManagement.IProduct>(product.Guid, Brareza.NS.ItemManagement.ItemLoadFlags.IgnoreSecurity);
			return (current ?? product).LicensingPolicies ?? new ILicensingPolicy[0];
		}

		/// <summary>
		/// The product's policy of the given guid; null when the product has no such policy.
		/// </summary>
		public static LicensingPolicy GetInstance(Guid productGuid, Guid licensingPolicyGuid)
		{
			var product = Brareza.NS.ItemManagement.Item.GetItem<Brareza.NS.ItemManagement.IProduct>(productGuid, Brareza.NS.ItemManagement.ItemLoadFlags.IgnoreSecurity);
			foreach (ILicensingPolicy policy in GetInstancesByProduct(product))
				if (policy.LicensingPolicyGuid == licensingPolicyGuid)
					return policy as LicensingPolicy;
			return null;
		}

		public virtual void Dispose()
		{
		}
	}
}
