using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Brareza.NS.Configuration;
using Brareza.NS.ItemManagement;
using Brareza.Resource;
using Brareza.SoftwareManagement.SoftwareDelivery;
using Brareza.SoftwareManagement.Tasks;
using Brareza.SoftwareManagement.Utilities;
using Associations = Brareza.SoftwareManagement.Constants.ResourceAssociations;
using RuleAssociations = Brareza.InventoryRuleManagement.Constants.ResourceAssociations;

namespace Brareza.SoftwareManagement.Resources
{
	public class SoftwareComponentResource : ResourceManagementItem
	{
		protected SoftwareComponentResource(Guid guidResourceType) : base(guidResourceType)
		{
		}

		public Guid SoftwareProduct
		{
			get { return Data.ChildResourceAssociations[Associations.SoftwareProductToSoftwareComponent].SingletonResource; }
		}

		public Guid Company
		{
			get { return Data.ParentResourceAssociations[Associations.SoftwareComponentToVendor].SingletonResource; }
		}

		public Guid DetectionRule
		{
			get { return Data.ParentResourceAssociations[RuleAssociations.ResourceIsInstalled].SingletonResource; }
		}

		public Guid ApplicabilityRule
		{
			get { return Data.ParentResourceAssociations[RuleAssociations.ResourceIsApplicable].SingletonResource; }
		}

		public SoftwareManagementCollection InstallationPackages
		{
			get { return new SoftwareManagementCollection(Data.ChildResourceAssociations[Associations.PackageInstallsSoftwareComponent]); }
		}

		public SoftwareManagementCollection CommandLines
		{
			get { return new SoftwareManagementCollection(Data.ChildResourceAssociations[Associations.ProgramInstallsSoftwareComponent]); }
		}

		public SoftwareManagementCollection Files
		{
			get { return new SoftwareManagementCollection(Data.ParentResourceAssociations[Associations.SoftwareComponentContainsFile]); }
		}

		public SoftwareManagementCollection Dependencies
		{
			get { return new SoftwareManagementCollection(Data.ParentResourceAssociations[Associations.SoftwareComponentDependsonSoftwareComponent]); }
		}

		public SoftwareManagementCollection DependentSoftware
		{
			get { return new SoftwareManagementCollection(Data.ChildResourceAssociations[Associations.SoftwareComponentDependsonSoftwareComponent]); }
		}

		/// <summary>
		/// The guids of the component's own detection and applicability check tasks, derived from its guid.
		/// </summary>
		public Guid IsInstalledTaskGuid
		{
			get { return DerivedGuid("IsInstalledTask"); }
		}

		public Guid ApplicabilityTaskGuid
		{
			get { return DerivedGuid("ApplicabilityTask"); }
		}

		/// <summary>
		/// The task checking the detection rule, brought up to date with it; null without a rule.
		/// </summary>
		public InventoryRuleCheck DetectionTask
		{
			get { return DetectionRule == Guid.Empty ? null : InventoryRuleCheck.CreateOrUpdateTask(this, true, SoftwareManagementHelper.BuildItemNameString("Detection check: " + Name)); }
		}

		public InventoryRuleCheck ApplicabilityCheckTask
		{
			get { return ApplicabilityRule == Guid.Empty ? null : InventoryRuleCheck.CreateOrUpdateTask(this, false, SoftwareManagementHelper.BuildItemNameString("Applicability check: " + Name)); }
		}

		private Guid DerivedGuid(string purpose)
		{
			using (MD5 md5 = MD5.Create())
			{
				byte[] guid = Guid.ToByteArray();
				byte[] text = System.Text.Encoding.UTF8.GetBytes(purpose);
				byte[] data = new byte[guid.Length + text.Length];
				guid.CopyTo(data, 0);
				text.CopyTo(data, guid.Length);
				return new Guid(md5.ComputeHash(data));
			}
		}

		/// <summary>
		/// Set while a software import that overwrites existing resources restores this one.
		/// </summary>
		internal bool IsSoftwareImportWithOverwriteOption { get; set; }

		public bool IsDeliverable
		{
			get { return InstallationPackages.Count > 0 || CommandLines.Count > 0; }
		}

		/// <summary>
		/// The default command line of the given type, else the first of that type; null if none.
		/// </summary>
		public SoftwareCommandLine FindCommandLine(Guid commandLineType)
		{
			SoftwareCommandLine found = null;
			foreach (SoftwareCommandLine cmd in CommandLines.EnumItems<SoftwareCommandLine>(default(ItemLoadFlags), false))
			{
				if (cmd.CommandLineType != commandLineType)
					continue;
				if (cmd.IsDefault)
					return cmd;
				if (found == null)
					found = cmd;
			}
			return found;
		}

		public bool HasDisplayImage
		{
			get { return !string.IsNullOrEmpty(DataclassHelper.GetStringColumn(this, "Inv_Software_Image", "ImageUrl")); }
		}

		/// <summary>
		/// The icon file in the icons directory named by the image url; null when there is none.
		/// </summary>
		public string AppIconFullPath
		{
			get
			{
				string url = DataclassHelper.GetStringColumn(this, "Inv_Software_Image", "ImageUrl");
				string fileName = string.IsNullOrEmpty(url) ? null : url.Substring(url.LastIndexOf('/') + 1);
				if (string.IsNullOrEmpty(fileName))
					return null;
				string path = Path.Combine(AppIconsDirectory, fileName);
				return File.Exists(path) ? path : null;
			}
		}

		protected virtual string DefaultImageUrl
		{
			get { return "/Brareza/SoftwareManagement/Images/Software Component.png"; }
		}

		/// <summary>
		/// A new component of the given resource type with its name, version and product; created when create is set.
		/// </summary>
		protected static SoftwareComponentResource CreateSoftwareComponent(string name, string version, Guid product, Guid resourceType, bool create)
		{
			SoftwareComponentResource component = (SoftwareComponentResource)Item.CreateInstance(Brareza.NS.ResourceManagement.Resource.GetResourceTypeClassGuid(resourceType));
			component.Name = name;
			DataclassHelper.SetTableColumn(component, Constants.DataClasses.SoftwareComponent.TableName, "Version", version ?? string.Empty);
			if (product != Guid.Empty)
				component.Data.ChildResourceAssociations[Associations.SoftwareProductToSoftwareComponent].SingletonResource = product;
			if (create)
				Helpers.CreateWithRetry(component, Constants.Guids.Product);
			return component;
		}

		/// <summary>
		/// Regenerates and saves the delivery policies that reference the item under the hint.
		/// </summary>
		public static void InvalidateAssociatedMdps(Guid itemGuid, string referenceHint)
		{
			foreach (Guid policyGuid in SoftwareManagementHelper.GetItemReferences(itemGuid, referenceHint, true))
			{
				SWDTaskBasedPolicy policy;
				if (Item.TryGetItem(policyGuid, ItemLoadFlags.WriteableIgnoreAll, out policy))
				{
					policy.RegenerateFromResources();
					policy.Save();
				}
			}
		}

		public static string AppIconsDirectory
		{
			get { return Path.Combine(Core.InstallPath, "Web", "SoftwareManagement", "AppIcons"); }
		}

		public static string UploadIconsDirectory
		{
			get { return Path.Combine(AppIconsDirectory, "Uploads"); }
		}

		public static void EnsureAppIconsDirExists()
		{
			Directory.CreateDirectory(AppIconsDirectory);
		}

		public static void EnsureUploadsDirExists()
		{
			Directory.CreateDirectory(UploadIconsDirectory);
		}

		public class ArchiveSelection
		{
			public string Name { get; set; }

			public static string CalculatePath(List<ArchiveSelection> selections)
			{
				return selections == null ? string.Empty : string.Join("\\", selections.Select(s => s.Name));
			}
		}
	}
}
