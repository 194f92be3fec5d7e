using System;
using System.IO;
using System.Reflection;
using System.Security.Principal;
using Brareza.Common;
using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;
using Brareza.NS.ResourceManagement;
using Brareza.NS.Security;
using Brareza.NS.Security.DataAccessLayer;
using Brareza.NS.StandardItems.SoftwareDelivery;
using Brareza.NS.Utilities;
using Brareza.Resource;

namespace Brareza.NS.StandardItems.Product
{
	// Steps the core solution's installation, upgrade and hotfix share.
	internal static class CoreSolutionHelper
	{
		private const string AgentWebName = "Agent";

		// The default roles every install has, each with a trustee of its own guid.
		private static readonly object[,] DefaultRoles =
		{
			{ SecurityRoleConstant.BrarezaAdministratorsGuid, "Brareza Administrators", "Full access to the server." },
			{ SecurityRoleConstant.EveryoneGuid, "Everyone", "Every user." },
			{ SecurityRoleConstant.NtAuthorityAuthenticatedUsersGuid, "Authenticated Users", "Every authenticated user." }
		};

		// Creates the default roles (and their trustees) that the database does not hold yet.
		public static void CreateDefaultAccountManagementItems()
		{
			for (int i = 0; i < DefaultRoles.GetLength(0); i++)
			{
				Guid roleGuid = (Guid)DefaultRoles[i, 0];
				if (SecurityRoleManager.Get(roleGuid) != null)
					continue;
				SecurityDataAccessLayer.Instance.spSecurityTrusteeSave(roleGuid, (string)DefaultRoles[i, 1]);
				SecurityDataAccessLayer.Instance.spSecurityRoleSave(roleGuid, (string)DefaultRoles[i, 1], (string)DefaultRoles[i, 2], roleGuid, Configuration.Core.ProductGuid);
			}
		}

		// Makes the installing user a security principal: a trustee for its SID when it has none.
		public static void UpdateCurrentUserSecurityTrusteeSid()
		{
			string sid = WindowsIdentity.GetCurrent().User.Value;
			Guid trusteeGuid;
			SecurityDataAccessLayer.Instance.spGetTrusteeGuid(sid, out trusteeGuid);
			if (trusteeGuid == Guid.Empty)
			{
				trusteeGuid = Guid.NewGuid();
				SecurityDataAccessLayer.Instance.spSecurityTrusteeSave(trusteeGuid, sid);
			}
		}

		// The installing user's trustees exist now, so its security context can be resolved.
		public static void SetSecurityContextForCurrentUser()
		{
			SecurityContextManager.SetContextData();
		}

		// Recreates the agent web virtual directory over the installed agent web folder.
		public static void FixAgentWeb()
		{
			try
			{
				IISUtils.DeleteBrarezaWebVirtualDirectory(AgentWebName);
				IISUtils.CreateBrarezaWebVirtualDirectory(AgentWebName, Path.Combine(Configuration.Core.InstallPath, @"Web\Agent"), true);
			}
			catch (Exception e)
			{
				EventLog.ReportWarning("Failed to fix the agent web virtual directory. " + e.Message, "CoreSolutionHelper");
			}
		}

		// Package virtual directories were once made directly under the Brareza application,
		// named after the package guid; they are removed.
		public static void RemoveLegacyPackageVirtualDirectories()
		{
			foreach (Guid packageGuid in ItemHelper.GetGuidsByClass(typeof(PackageItem).GUID))
			{
				try
				{
					IISUtils.DeleteBrarezaWebVirtualDirectory(packageGuid.ToString("B"));
				}
				catch (Exception e)
				{
					EventLog.ReportWarning(string.Format("Failed to remove the legacy virtual directory of package {0}. {1}", packageGuid, e.Message), "CoreSolutionHelper");
				}
			}
		}

		// Records the version and build of this assembly as the database schema version.
		public static void WriteDbSchemaVersion()
		{
			Version version = Assembly.GetExecutingAssembly().GetName().Version;
			ProductUpgrade.SetDbSchemaVersion(version.ToString(2), version.Build.ToString());
		}

		public static void ResaveResourceTypes()
		{
			ResaveItems(typeof(ResourceTypeItem).GUID);
		}

		public static void ResaveDataClasses()
		{
			ResaveItems(typeof(DataClass).GUID);
		}

		// Loads and saves every item of the class; a failing item is logged and skipped.
		private static void ResaveItems(Guid classGuid)
		{
			foreach (Guid itemGuid in ItemHelper.GetGuidsByClass(classGuid))
			{
				try
				{
					Item.GetItem(itemGuid, ItemLoadFlags.WriteableIgnoreAll).Save();
				}
				catch (Exception e)
				{
					EventLog.ReportException(string.Format("Failed to resave item {0}.", itemGuid), e);
				}
			}
		}
	}
}
