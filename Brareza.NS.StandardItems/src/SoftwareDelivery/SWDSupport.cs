using System;
using System.Collections.Generic;
using System.Data;
using System.Threading;

using Brareza.Common;
using Brareza.NS.DataAccessLayer;
using Brareza.NS.Exceptions;
using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;
using Brareza.NS.Security.Cryptography;
using Brareza.NS.StandardItems.SiteServer;
using Brareza.NS.StandardItems.SiteServer.PackageServer;
using Brareza.NS.StandardItems.SiteServer.Resources;
using Brareza.NS.StandardItems.SoftwareDelivery.DataAccessLayer;
using Brareza.NS.Utilities;

namespace Brareza.NS.StandardItems.SoftwareDelivery
{
	/// <summary>
	/// Software delivery helpers shared by packages, programs, advertisements and package servers.
	/// </summary>
	public static class SWDSupport
	{
		/// <summary>
		/// The SWDOriginator row of this source, added when missing.
		/// </summary>
		public static int GetOriginatorID(string sourceSite, string server, object database, string type)
		{
			string databaseName = "[" + Convert.ToString(database) + "]";
			try
			{
				int originatorId = DatabaseAbilities.ExecuteScalarInt("SELECT [OriginatorId] FROM SWDOriginator WHERE [SourceSite] = @SourceSite AND [Server] = @Server AND [Database] = @Database AND [Type] = @Type", -1,
					"@SourceSite", sourceSite, "@Server", server, "@Database", databaseName, "@Type", type);
				if (originatorId == -1)
				{
					originatorId = DatabaseAbilities.ExecuteScalarInt(
						"INSERT INTO SWDOriginator ( [Server], [Database], [SourceSite], [Type] ) VALUES( @Server, @Database, @SourceSite, @Type )\n SELECT CAST( @@IDENTITY AS int )", -1,
						"@SourceSite", sourceSite, "@Server", server, "@Database", databaseName, "@Type", type);
					if (originatorId == -1)
						throw new BrireRenException("Unexpected type returned for SWDOriginator.OriginatorId.");
				}
				return originatorId;
			}
			catch (Exception e)
			{
				EventLog.ReportException("Failed to ensure OriginatorID for: " + sourceSite + ", " + server + ", " + databaseName + ", " + type, e);
				throw new BrireRenException("Unable to retrieve or set the OriginatorID", e);
			}
		}

		/// <summary>
		/// The package a program runs from, or Guid.Empty when the program is unknown.
		/// </summary>
		public static Guid DeterminePackageGuid(Guid programGuid)
		{
			ProgramItem program = Item.GetItem(programGuid, ItemLoadFlags.IgnoreSecurity) as ProgramItem;
			return program == null ? Guid.Empty : program.PackageGuid;
		}

		/// <summary>
		/// The account clients use to reach package shares (PkgAccessUserName/PkgAccessPassword
		/// settings, the password decrypted); useApplicationIdentity is true, with empty values,
		/// when no account is set and the application identity is to be used.
		/// </summary>
		public static void GetPackageAccessCredentials(out string domain, out string userName, out string password, out bool useApplicationIdentity)
		{
			domain = string.Empty;
			userName = Convert.ToString(Configuration.Core.Settings["PkgAccessUserName"]) ?? string.Empty;
			password = string.Empty;
			useApplicationIdentity = userName.Length == 0;
			if (useApplicationIdentity)
				return;

			int slash = userName.IndexOf('\\');
			if (slash >= 0)
			{
				domain = userName.Substring(0, slash);
				userName = userName.Substring(slash + 1);
			}
			using (SymmetricKeyInfo key = SymmetricKeyManager.GetKeyWithImpersonation("NS.AgentSettings"))
				password = BasicCrypto.DecryptStringFromBase64String(Convert.ToString(Configuration.Core.Settings["PkgAccessPassword"]), key) ?? string.Empty;
		}

		/// <summary>
		/// Brings the package's sites and package server codebases up to date with its assignment.
		/// </summary>
		public static void ManageDistributionPoints(PackageItem package)
		{
			if (package == null)
				return;
			DataAccessLayer<SWDSupportDAL>.Instance.spSetPackageSites(package.Guid);
		}

		public static void ManageDistributionPoints(Guid packageGuid)
		{
			ManageDistributionPoints(Item.GetItem(packageGuid, ItemLoadFlags.IgnoreSecurity) as PackageItem);
		}

		public static void ManageDistributionPointsAsync(Guid packageGuid)
		{
			ThreadPool.QueueUserWorkItem(delegate
			{
				try
				{
					ManageDistributionPoints(packageGuid);
				}
				catch (Exception ex)
				{
					EventLog.ReportException("Failed to update the distribution points of package " + packageGuid.ToString("B"), ex);
				}
			});
		}

		/// <summary>
		/// Updates the distribution points of every package, after package servers changed.
		/// </summary>
		public static void UpdateAllPkgSvrPackages()
		{
			foreach (PackageItem package in ItemHelper.GetItemsByClass(typeof(PackageItem).GUID))
			{
				try
				{
					ManageDistributionPoints(package);
				}
				catch (Exception ex)
				{
					EventLog.ReportException("Failed to update the distribution points of package " + package.Guid.ToString("B"), ex);
				}
			}
		}

		/// <summary>
		/// Makes the computer a package server (its package service site service).
		/// </summary>
		public static void AddPackageServer(Guid computerGuid)
		{
			SiteServiceController controller = (SiteServiceController)Item.GetItem(PsController.PackageServiceGuid);
			SiteServiceResource.CreateOrReinstallSiteService(computerGuid, controller);
		}

		/// <summary>
		/// The package servers carrying the package, as Guid and Name rows.
		/// </summary>
		public static DataTable GetPackageServers(Guid packageGuid)
		{
			DataTable table = new DataTable();
			table.Columns.Add("Guid", typeof(Guid));
			table.Columns.Add("Name", typeof(string));
			foreach (Guid serverGuid in DataAccessLayer<SWDSupportDAL>.Instance.spGetPackageServers(new List<Guid> { packageGuid }))
			{
				IItem server = Item.GetItem(serverGuid, ItemLoadFlags.IgnoreSecurity);
				table.Rows.Add(serverGuid, server == null ? serverGuid.ToString("B") : server.Name);
			}
			return table;
		}

		/// <summary>
		/// Clears the share group root of every package whose location lies under the folder, so
		/// package servers group it anew; returns how many were marked.
		/// </summary>
		public static int RearrangePackageSharesForPackagesUnderFolder(string folder)
		{
			int marked = 0;
			foreach (PackageItem package in ItemHelper.GetItemsByClass(typeof(PackageItem).GUID))
			{
				if (string.IsNullOrEmpty(package.Location) || !package.Location.StartsWith(folder, StringComparison.OrdinalIgnoreCase))
					continue;
				package.PackageGroupRoot = string.Empty;
				package.Save();
				marked++;
			}
			return marked;
		}
	}
}
