/*
 * Declares the fixed Guid identifiers that the solution keys its items, menus, privileges and
 * permissions on. Other classes here read them: SVSolution looks up its item by Product,
 * SVInstallation resolves its install folder from ProductInstall, SVPackage and SVPackageFolder
 * use the package resource type and the create-package privilege, and PackageItemAction filters by
 * PackageItemBaseClassGuid. The fields are static readonly, so each Guid is built once and
 * compared by value.
 */
using System;

namespace Brareza.SV.Constants
{
	public class Guids 
	{
		public readonly static Guid Product										= new Guid("C39DFC74-E2B3-4A6A-9C36-65FA044EE430");

		public readonly static Guid ProductInstall								= new Guid("d34e6525-f3ac-4d2f-8653-a8c51e1d7fce");

		/// <summary>
		/// folderResSVS and folderResSVPackage are built from the same string, so they are equal
		/// and either one matches the same folder.
		/// </summary>
		public readonly static Guid folderResSVS								= new Guid("BAF5ED93-E841-480A-BFAA-FF4240BD95EF");
		public readonly static Guid folderResSVPackage							= new Guid("BAF5ED93-E841-480A-BFAA-FF4240BD95EF");
		public readonly static Guid resouceTypeItemSVPackage					= new Guid("08F71601-F3B1-4CAB-95F9-01121A79F2B9");
		public readonly static Guid SVTasksFolder								= new Guid("D1984266-C57A-4BDE-A8FE-DFD4E2AB6801");
		public readonly static Guid PackageTreeGuid								= new Guid("0136c3e7-1502-4c08-8d80-3f5c1787eb75");

		/// <summary>
		/// The Guid constructor accepts this braced form as well as the bare form used elsewhere in
		/// this class.
		/// </summary>
		public readonly static Guid SVWizardMenu								= new Guid("{B0098CD8-8B0E-4ced-910C-E9C278F15B2D}");
		public readonly static Guid SVWizardContextMenuGuid						= new Guid("{5A09CF4A-7A67-4D8A-86F2-0AD9BA00D14D}");
		public readonly static Guid SVSimplWizardMenuItem						= new Guid("65873B72-7D36-45d2-9EA7-F6B9708C83E6");
		public readonly static Guid SVAdvWizardMenuItem							= new Guid("A0A3085C-A367-4e91-8200-80DE3E53027F");
		public readonly static Guid CollectionItemClassGuid						= new Guid("8F95F0C8-CB12-4421-ACE3-6AA3BD4F3F33");
		public readonly static Guid PackageItemBaseClassGuid					= new Guid("8A8836CB-E1EA-455c-B6F3-C21C38C3983F");
		public readonly static Guid guidCreatePackagePrivilege					= new Guid("{bb2fa446-4cac-48e7-b558-6d9b0d8399f6}");

		public readonly static Guid RecoveryProductGuid							= new Guid("{2740991A-CFE3-475F-BD46-9E7CE55693E7}");
		public readonly static Guid guidSWRDefinition							= new Guid("{3BD2E8D4-2BE6-4F7A-990D-217B425B10D4}");

		public readonly static Guid SWRClientSettingsFolderGuid					= new Guid("{A3AB6245-F48E-485F-9B4A-AF270E96830B}");

		public readonly static Guid ExecutePermission							= new Guid("{94bfaf48-83be-4563-a624-063b2f31a227}");
		public readonly static Guid ExecuteOnApprovalPermission					= new Guid("{ec0680cc-3420-48af-8559-155454fab365}");
	}
}
