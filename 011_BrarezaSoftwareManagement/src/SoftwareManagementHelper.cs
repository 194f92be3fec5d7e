using System;
using System.Threading;
using Brareza.Common;
using Brareza.NS;
using Brareza.NS.DataAccessLayer;
using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;
using Brareza.SoftwareManagement.Constants;
using Brareza.SoftwareManagement.Resources;

namespace Brareza.SoftwareManagement
{
	public static class SoftwareManagementHelper
	{
		private const int MaxItemNameLength = 250;
		private const int PausePollMilliseconds = 5000;

		public static string BuildItemNameString(string name)
		{
			if (name == null)
				return string.Empty;
			return name.Length > MaxItemNameLength ? name.Substring(0, MaxItemNameLength) : name;
		}

		public static GuidCollection RemoveDuplicatesAndEmptyGuids(GuidCollection guids)
		{
			GuidCollection result = new GuidCollection();
			foreach (Guid guid in guids)
			{
				if (guid != Guid.Empty && !result.Contains(guid))
					result.Add(guid);
			}
			return result;
		}

		/// <summary>
		/// The items referencing itemGuid under the hint (referencingItems) or the items itemGuid references.
		/// </summary>
		public static GuidCollection GetItemReferences(Guid itemGuid, string hint, bool referencingItems)
		{
			string sql = referencingItems
				? "select [ParentItemGuid] from ItemReference where [ChildItemGuid] = @guid and [Hint] = @hint"
				: "select [ChildItemGuid] from ItemReference where [ParentItemGuid] = @guid and [Hint] = @hint";
			return DatabaseAbilities.ExecuteContainer(sql, new GuidCollection(), (reader, coll) => coll.Add(reader.GetGuid(0)), "@guid", itemGuid, "@hint", hint ?? string.Empty);
		}

		public static void CheckAndWaitIfNSPaused()
		{
			CheckAndWaitIfNSPaused(false);
		}

		public static void CheckAndWaitIfNSPaused(bool reportWait)
		{
			if (reportWait && Server.IsPaused)
				EventLog.ReportInfo("The server is paused; software management processing waits until it resumes.", "SoftwareManagement");
			while (Server.IsPaused && !Server.IsShuttingDown)
				Thread.Sleep(PausePollMilliseconds);
		}

		public static bool IsSoftwareLibraryConfigured()
		{
			PackageRepositoryConfig config;
			return Item.TryGetItem(Guids.PackageRepositoryConfig, out config) && !string.IsNullOrEmpty(config.RepositoryUNC);
		}

		public static SoftwareInstallationFileResource CreateSoftwareInstallationFile(string filePath, Guid packageGuid, Type installationFileType)
		{
			return SoftwareInstallationFileResource.CreateInstallationFile(filePath, installationFileType, packageGuid);
		}
	}
}
