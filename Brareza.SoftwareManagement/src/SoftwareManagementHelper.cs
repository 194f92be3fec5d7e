using System;
using System.Collections.Generic;
using System.Data;
using System.Threading;
using Brareza.Common;
using Brareza.NS;
using Brareza.NS.DataAccessLayer;
using Brareza.NS.ItemManagement;
using Brareza.NS.ItemManagement.DataAccessLayer;
using Brareza.NS.Logging;
using Brareza.NS.ResourceManagement;
using Brareza.TaskManagement;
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

        /// <summary>
        /// Names the resource after the resource its discovered name is known as; without a match,
        /// after the discovered name itself.
        /// </summary>
        public static void ProcessSoftwareManagementKnownAs(Guid resourceGuid, string resourceName, string discoveredName, KnownAsBase knownAs)
        {
            if (string.IsNullOrEmpty(discoveredName))
                return;
            string name = discoveredName;
            Guid knownAsGuid = knownAs.Lookup(discoveredName);
            if (knownAsGuid != Guid.Empty && knownAsGuid != resourceGuid)
            {
                string knownAsName = Item.GetName(knownAsGuid);
                if (!string.IsNullOrEmpty(knownAsName))
                    name = knownAsName;
            }
            if (name != resourceName)
                RenameResource(resourceGuid, name);
        }

        /// <summary>
        /// Names the resource after its discovered name; a resource that has a name keeps it unless overwrite is set.
        /// </summary>
        public static void UpdateResourceNameFromDiscovery(Guid resourceGuid, bool overwrite)
        {
            foreach (PostProcessResourceRow row in SoftwareManagementFrameworkDAL.Instance.spSMF_GetResourcesForPostprocessing(new List<Guid> { resourceGuid }))
            {
                if (!string.IsNullOrEmpty(row.discoveredName) && row.discoveredName != row.resourceName
                    && (overwrite || string.IsNullOrEmpty(row.resourceName)))
                    RenameResource(row.guid, row.discoveredName);
            }
        }

        private static void RenameResource(Guid resourceGuid, string name)
        {
            Item resource = Item.GetItem(resourceGuid, ItemLoadFlags.WriteableIgnoreAll) as Item;
            if (resource == null)
                return;
            resource.Name = BuildItemNameString(name);
            resource.Save();
        }

        /// <summary>
        /// Generates the package's command lines and adds them to the component, which the caller saves.
        /// </summary>
        public static void GenerateCommandLines(Guid packageGuid, SoftwareComponentResource component)
        {
            SoftwarePackageResource package;
            if (!Item.TryGetItem(packageGuid, ItemLoadFlags.Writeable, out package) || !package.GenerateCommandLines(false))
                return;
            foreach (Guid commandLine in package.CommandLines)
            {
                if (!component.CommandLines.Contains(commandLine))
                    component.CommandLines.Add(commandLine);
            }
        }

        /// <summary>
        /// Gives the component installed by the package its vendor|name|ver key where it has none yet.
        /// </summary>
        public static void GenerateComponentKeys(Guid packageGuid, ref SoftwareComponentResource component)
        {
            const string componentKey = "vendor|name|ver";
            foreach (ResourceKey key in component.Keys)
            {
                if (key.Name == componentKey)
                    return;
            }
            string vendor = component.Company == Guid.Empty ? string.Empty : Item.GetName(component.Company);
            string version = Utilities.DataclassHelper.GetStringColumn(component, Constants.DataClasses.SoftwareComponent.TableName, "Version");
            string value = SoftwareProductResource.BuildComponentResourceKey(component.Name, vendor) + "|" + (version ?? string.Empty).Trim().ToUpper();
            component.Keys.Add(new ResourceKey(componentKey, value));
            EventLog.ReportVerbose("Component " + component.Guid + " of package " + packageGuid + " keyed as " + value, "SoftwareManagement");
        }

        /// <summary>
        /// Queues for deletion the items of classes in the plug-in assembly that can no longer be loaded.
        /// </summary>
        public static void DeleteNonLoadableDataProviderPluginTasks(string assemblyName)
        {
            foreach (Guid itemGuid in NonLoadableItems("c.[Assembly] like @assembly", "@assembly", assemblyName + "%"))
                DataAccessLayer<ItemHelperDal>.Instance.spItemToDeleteInsUpd(itemGuid, DateTime.Now);
        }

        /// <summary>
        /// Hides the tasks whose classes can no longer be loaded.
        /// </summary>
        public static void HideNonLoadableDataProviderPluginTasks()
        {
            foreach (Guid itemGuid in NonLoadableItems("c.[Guid] in (select [ClassGuid] from ClassBaseClass where [BaseClassGuid] = @base)", "@base", typeof(BaseTask).GUID))
                DatabaseAbilities.ExecuteNonQuery(CommandType.Text, "update [Item] set [Attributes] = [Attributes] | @hidden where [Guid] = @guid",
                    "@hidden", (int)ItemAttributes.Hidden, "@guid", itemGuid);
        }

        private static List<Guid> NonLoadableItems(string classCondition, string parameterName, object parameterValue)
        {
            var items = new List<Guid>();
            DatabaseAbilities.ExecuteContainer("select i.[Guid], c.[Type], c.[Assembly] from [Item] i join [Class] c on c.[Guid] = i.[ClassGuid] where " + classCondition, items,
                (reader, list) =>
                {
                    if (Type.GetType(reader.GetString(1) + ", " + reader.GetString(2), false) == null)
                        list.Add(reader.GetGuid(0));
                }, parameterName, parameterValue);
            return items;
        }

        public static SoftwareInstallationFileResource CreateSoftwareInstallationFile(string filePath, Guid packageGuid, Type installationFileType)
        {
            return SoftwareInstallationFileResource.CreateInstallationFile(filePath, installationFileType, packageGuid);
        }
    }
}
