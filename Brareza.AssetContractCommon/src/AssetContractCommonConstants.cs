/*
 * Holds shared identifiers for the asset and contract common layer: product, installation and
 * settings item GUIDs, scheduled task and task type GUIDs, item action GUIDs, a three-part version
 * number and root-relative image folder paths. Every member is a static readonly field, so callers
 * read the values through the type name and no instance is needed; the public constructor does
 * nothing. Because the fields are readonly rather than const, other assemblies read them at run
 * time instead of copying the values into their own compiled code.
 */
using System;

namespace Brareza.AssetContractCommon
{
	public class AssetContractCommonConstants
	{
		public AssetContractCommonConstants()
		{
		}
        ///<summary>
        /// Here are CMDB solution Guids
        /// </summary>
		public static readonly Guid CMDBProductGuid = new Guid("AE83A505-FFE2-4188-A0ED-D15F994FEB12");
		public static readonly Guid	AssetContractCommonInstallationItemGuid = new Guid("6BCB7E27-AE04-4be9-B23B-278B0CC03DF1");
		public static readonly Guid	AssetContractGlobalSettingsItemGuid = new Guid("863ae8cd-6aee-4620-b3a1-88da0dde9f77");
		/// <summary>
		/// Major, minor and service pack parts of the component version, kept as three separate
		/// integers rather than one version object.
		/// </summary>
		public static readonly int	AssetContractCommonVersionMajor = 7;
		public static readonly int	AssetContractCommonVersionMinor = 1;
		public static readonly int	AssetContractCommonVersionServicePack = 0;
		/// <summary>
		/// GUIDs for individual task items, each parsed once when the type is first used; lowercase
		/// and uppercase spellings parse to equal Guid values.
		/// </summary>
		public static readonly Guid CleanupOwnershipTaskGuid = new Guid("c5651ace-6e84-4073-9ad8-b70a78aa3634");
		public static readonly Guid DisplayAsSettingsItemGuid = new Guid("50EF6112-A3DA-47b3-9E51-65D28200D702");
		public static readonly Guid AssignComputersPrimaryUserAsOwnerTaskGuid = new Guid("daf448f5-1cc1-43a7-90f8-3a667dc49e1a");
		public static readonly Guid DuplicateUserMergeScheduleTaskGuid = new Guid("c62c9c4e-d527-4e50-8269-2346b0581f82");
		public static readonly Guid DuplicateComputerMergeTaskGuid = new Guid("36affe1d-bb70-449c-ac5a-152b5505e8ba");
		public static readonly Guid InventoryCleanUpTaskGuid = new Guid("a8acd0fc-3ecb-4ae0-b1d5-0a2c560fd8fb");
		public static readonly Guid InventoryToAssetSyncTaskGuid = new Guid("91bb4ef4-a8d3-4bc9-81a4-4bd983545126");
		public static readonly Guid UpdateNetworkResourceLocationTaskGuid = new Guid("d463d678-2e59-40ec-baa6-5011df1506fe");
		public static readonly Guid ResourceTypesDefaultsItemTaskGuid = new Guid("8A163EC6-5C54-42f8-93B6-40A5A638C9ED");
		
        public static readonly Guid ItemActionCreateResourceGuid = new Guid("f8354618-ec61-4f12-8a93-06a83dcc886a");
		public static readonly Guid AddFavoriteItemAction = new Guid("726436f3-1755-4bc0-a185-77237d612a22") ;

		public static readonly Guid ResourceMergeRuleItemClassGuid = new Guid("73EB631A-6DDF-4cfa-8DD1-C7F95293678B");
		/// <summary>
		/// Task type GUIDs, separate from the task item GUIDs above; for example
		/// CleanupOwnershipTaskTypeGuid and CleanupOwnershipTaskGuid hold different values.
		/// </summary>
		public static readonly Guid CleanupOwnershipTaskTypeGuid = new Guid("609568e1-8f6e-4dfb-894a-c2f05086d30a");
		public static readonly Guid AssetCostsEvaluationTaskTypeGuid = new Guid("8968e15f-b59c-482b-82f1-887766fae9f9");
		public static readonly Guid TaskParamEmptyStr = new Guid("DAF6CF7F-A35A-44D2-94F1-2BFEA660C1A7");
		/// <summary>
		/// Root-relative folder paths ending in a slash, so an image file name can be appended
		/// directly; ResourceTypeImageURL and TasksImageURL are subfolders of ImageURL.
		/// </summary>
		public static readonly string ImageURL = "/Brareza/AssetContractCommon/Images/";
		public static readonly string ResourceTypeImageURL = "/Brareza/AssetContractCommon/Images/ResourceTypes/";
		public static readonly string TasksImageURL = "/Brareza/AssetContractCommon/Images/Tasks/";

		/// <summary>
		/// Constant for checking if the event target contains postback
		/// Warning!!! DO NOT CHANGE!!! It works fine the way it is. If you want to postback
		/// do it in the controls you are sure fine without this (TextBox, List, Grid, etc.)
		/// </summary>
		public static readonly string doPostBackText = "doPostBack";

	}
}
