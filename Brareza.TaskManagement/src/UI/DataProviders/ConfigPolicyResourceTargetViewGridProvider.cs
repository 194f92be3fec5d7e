/*
 * Fills three policy view grids (applied-by, resources, resource targets) from one dictionary
 * keyed by resource target GUID. Each entry holds the target, its owner, a status and a status
 * record for each resource. The abstract base turns whatever GetPolicyStatus returns into rows.
 * The concrete subclass builds that dictionary by evaluating every GUID in ResourceTargets and
 * filling every status with the localized "ok" text. Each Update method calls GetPolicyStatus
 * again, so every table causes its own evaluation pass.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Brareza.Common.Collections.Generic;
using Brareza.NS.ItemManagement;
using Brareza.NS.ResourceManagement;
using Brareza.NS.Security;
using Brareza.NS.StandardItems.Collection.Scoping;
using Brareza.NS.Targeting;
using Brareza.TaskManagement.Common;
using Brareza.TaskManagement.TaskBasedPolicies;

namespace Brareza.TaskManagement.UI.DataProviders
{
	[Obsolete("This class will be removed in a future build")]
	public abstract class BasePolicyResourceTargetViewGridProvider : BaseResourceTargetViewGridProvider
	{
		/// <summary>
		/// Outer key is the resource target GUID; each value's Resources map is keyed by resource
		/// GUID.
		/// </summary>
		protected abstract Dictionary<Guid, PolicyResourceTargetData> GetPolicyStatus();

		#region Constructor

		public BasePolicyResourceTargetViewGridProvider(NSItemGuid policyGuid)
			: base(policyGuid)
		{
		}

		#endregion

		#region Table Update Methods
		protected override void UpdateAppliedByTable(DataTable table)
		{
			// Writes one row for each (target, resource) pair, so a resource that is in two
			// targets appears twice, once with each target's owner and modified date.
			Dictionary<Guid, PolicyResourceTargetData> policyStatus = GetPolicyStatus();
			foreach (PolicyResourceTargetData prtd in policyStatus.Values)
			{
				foreach (Guid resourceGuid in prtd.Resources.Keys)
				{
					PolicyResourceStatusData prs = prtd.Resources[resourceGuid];

					DataRow row = table.NewRow();
					row["ItemGuid"] = resourceGuid;
					row["User"] = prtd.Owner;
					row["Resource"] = prs.Name;
					row["AppliedOn"] = prtd.ResourceTarget.ModifiedDate;
					row["Status"] = prs.Status;
					table.Rows.Add(row);
				}
			}
		}

		protected override void UpdateResourcesTable(DataTable table)
		{
			Dictionary<Guid, PolicyResourceTargetData> policyStatus = GetPolicyStatus();
			// Each resource is written once across all targets. The first target enumerated that
			// contains the resource supplies its Scheduled date, and later occurrences are
			// skipped.
			Set<Guid> addedGuids = new Set<Guid>();

			foreach (PolicyResourceTargetData prtd in policyStatus.Values)
			{
				foreach (Guid resourceGuid in prtd.Resources.Keys)
				{
					if (addedGuids.Contains(resourceGuid))
						continue;
					else
						addedGuids.Add(resourceGuid);

					PolicyResourceStatusData prs = prtd.Resources[resourceGuid];

					DataRow row = table.NewRow();
					row["ItemGuid"] = resourceGuid;
					row["Name"] = prs.Name;
					row["Domain"] = prs.Domain;
					row["Scheduled"] = prtd.ResourceTarget.ModifiedDate;
					row["Status"] = prs.Status;
					row["Status2"] = prs.RemediationStatus;
					table.Rows.Add(row);
				}
			}
		}

		protected override void UpdateResourcesTargetsTable(DataTable table)
		{
			Dictionary<Guid, PolicyResourceTargetData> policyStatus = GetPolicyStatus();

			foreach (Guid itemGuid in policyStatus.Keys)
			{
				var data = policyStatus[itemGuid];

				DataRow row = table.NewRow();
				row["ItemGuid"] = itemGuid;
				row["Name"] = data.Name;
				row["RealName"] = data.Name;
				row["User"] = data.Owner;
				// The Count column holds this target's resource count as text.
				row["Count"] = data.Resources.Count.ToString();
				row["AppliedOn"] = data.ResourceTarget.ModifiedDate;
				row["Status"] = data.Status;
				table.Rows.Add(row);
			}
		}

		#endregion
	}

	[Obsolete("Please use Brareza.NS.UI.DataProviders.ResourceTargetViewGridProvider instead")]
	public class ConfigPolicyResourceTargetViewGridProvider : BasePolicyResourceTargetViewGridProvider
	{
		#region Constructor

		public ConfigPolicyResourceTargetViewGridProvider(NSItemGuid policyGuid)
			: base(policyGuid)
		{
		}

		#endregion

		#region Overrides

		protected override Dictionary<Guid, PolicyResourceTargetData> GetPolicyStatus()
		{
			Dictionary<Guid, PolicyResourceTargetData> policyStatus = new Dictionary<Guid, PolicyResourceTargetData>();
			// This single localized string is used for every status field below; no real
			// compliance is computed.
			string Ok = Resources.GetString("ok");

			foreach (Guid resourceTargetGuid in ResourceTargets)
			{
				IResourceTarget resourceTarget = (IResourceTarget)Item.GetItem(resourceTargetGuid);
				// The item is cast to the concrete ResourceTarget to read its OwnerSID, which is
				// then resolved to a display name.
				string lastUsedBy = SecurityTrusteeProvider.LookupNameFromSid(string.Empty, ((Brareza.NS.StandardItems.Targeting.ResourceTarget)resourceTarget).OwnerSID);
				policyStatus[resourceTarget.Guid] = new PolicyResourceTargetData(
					resourceTarget.Name, Ok, lastUsedBy, resourceTarget,
					new Dictionary<Guid, PolicyResourceStatusData>());
				// The target is evaluated and the result goes through ScopeHelper.FilterResources
				// before any status records are created.
				Brareza.NS.Scoping.IResourceList testResources = Brareza.NS.StandardItems.Collection.Scoping.ScopeHelper.FilterResources(resourceTarget.Evaluate());
				foreach (NS.ResourceManagement.Resource r in testResources)
				{
					// Keyed assignment, so a resource that appears twice in the list overwrites
					// its entry rather than throwing. Every resource gets Ok for its three status
					// texts, an empty string, zero and Unknown compliance.
					policyStatus[resourceTarget.Guid].Resources[r.Guid] =
						new PolicyResourceStatusData(r.Name, Ok, Ok, Ok, string.Empty, 0, PolicyCompliance.Unknown);
				}
			}
			return policyStatus;
		}

		#endregion
	}
}
