using System;
using System.Collections.Generic;
using System.Security.Principal;
using Brareza.NS.DataAccessLayer;
using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;
using Brareza.NS.Security;
using Brareza.NS.Security.DataAccessLayer;
using Brareza.NS.StandardItems.Targeting;

namespace Brareza.NS.StandardItems.Product
{
	// Brings the roles of an earlier install, and the trustees they name, up to the current account model.
	internal class AccountManagementUpgradeHelper
	{
		private List<Role> m_roles = new List<Role>();

		// Reads the roles the database holds now.
		public void Initialize()
		{
			List<Guid> roleGuids = DatabaseAbilities.ExecuteGuidList("select [Guid] from SecurityRole", 16);
			m_roles = roleGuids.Count == 0 ? new List<Role>() : SecurityDataAccessLayer.Instance.spGetRoles(roleGuids);
		}

		// Gives each role's trustee identity a trustee row and saves the role again over it; without
		// createAllTrustees the installing user's own identity is left for later.
		public void UpgradeRolesAndTrustees(bool createAllTrustees)
		{
			string currentUserSid = WindowsIdentity.GetCurrent().User.Value;
			foreach (Role role in m_roles)
			{
				try
				{
					string identity = role.Trustee == null ? null : role.Trustee.Identity;
					if (string.IsNullOrEmpty(identity))
						continue;
					if (!createAllTrustees && string.Equals(identity, currentUserSid, StringComparison.OrdinalIgnoreCase))
						continue;

					Guid trusteeGuid;
					if (!Guid.TryParse(identity, out trusteeGuid))
					{
						SecurityDataAccessLayer.Instance.spGetTrusteeGuid(identity, out trusteeGuid);
						if (trusteeGuid == Guid.Empty)
						{
							trusteeGuid = Guid.NewGuid();
							SecurityDataAccessLayer.Instance.spSecurityTrusteeSave(trusteeGuid, identity);
						}
					}
					SecurityDataAccessLayer.Instance.spSecurityRoleInsUpd4(role.Identifier, role.Name, role.Description, trusteeGuid);
				}
				catch (Exception e)
				{
					EventLog.ReportException(string.Format("Failed to upgrade role '{0}' ({1}).", role.Name, role.Identifier), e);
				}
			}
		}

		// Resource targets whose owner has no trustee are given to the installing user.
		public static void UpdateResourceTargetOwners()
		{
			foreach (Guid targetGuid in ItemHelper.GetGuidsByClass(typeof(ResourceTarget).GUID))
			{
				try
				{
					ResourceTarget target = Item.GetItem<ResourceTarget>(targetGuid, ItemLoadFlags.WriteableIgnoreAll);
					if (target.OwnerTrusteeGuid != Guid.Empty)
						continue;
					target.OwnerSID = string.Empty;
					target.Save();
				}
				catch (Exception e)
				{
					EventLog.ReportException(string.Format("Failed to update the owner of resource target {0}.", targetGuid), e);
				}
			}
		}
	}
}
