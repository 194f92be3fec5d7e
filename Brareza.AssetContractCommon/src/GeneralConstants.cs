/*
 * Holds the fixed identifiers shared by both the asset and contract sides: role and privilege ids,
 * a global owner account, inventory data classes, resource types, BrireRen inventory class
 * references, report, folder and event ids, and the root-relative page paths used for navigation.
 * Guids are static readonly values parsed before any field is first read, and comparisons are by
 * value. The asset and computer resource type ids repeat values from AssetConstants, so each pair
 * must stay equal. The page paths are static readonly strings rather than const, so code in other
 * assemblies reads the current text when it runs.
 */
using System;

namespace Brareza.AssetContractCommon
{
    /// <summary>
    /// Summary description for GeneralConstants.
    /// </summary>
    public class GeneralConstants
    {
        /// <summary>
        /// The constructor does nothing. All members are static and read through the class name.
        /// </summary>
        public GeneralConstants()
        {
        }

        // Roles
        public static readonly Guid AssetWritePermissionGuid = new Guid("AC296DF1-EB40-4592-899F-25D5C07D45F6");
        /// <summary>
        /// Only the two manager role ids, together with the write permission above, are left
        /// without an Obsolete mark.
        /// </summary>
        public static readonly Guid CMDBManagerRoleGuid = new Guid("DBBB079B-68C2-4693-96AF-5DD45CFE2CFF");
        public static readonly Guid AssetManagerRoleGuid = new Guid("055DBB03-7B1A-4e0d-9C19-D37160C9A9D6");
        /// <summary>
        /// Obsolete with only a message still lets callers use these fields; each use is just
        /// flagged with a warning. The ids keep their values, so records that hold them still
        /// compare equal.
        /// </summary>
        [Obsolete("This Role no longer exists")] public static readonly Guid AssetAdminRoleGuid = new Guid("DE80D9AE-915E-49c2-AC71-E00750ACC8AB");
        [Obsolete("This Role no longer exists")] public static readonly Guid AssetWorkerRoleGuid = new Guid("313F4393-A325-4bcc-8553-207909543A48");
        [Obsolete("This Role no longer exists")] public static readonly Guid ContractAdminRoleGuid = new Guid("BDE7616F-0A68-4e1a-8078-154079EB6C7A");
        [Obsolete("This Role no longer exists")] public static readonly Guid ContractManagerRoleGuid = new Guid("18A622D1-5E0C-46bb-A2D5-C396F6B90EF3");
        [Obsolete("This Role no longer exists")] public static readonly Guid ContractWorkerRoleGuid  = new Guid("16CA4B89-9C89-4f1d-A9D5-D69FB48C1E93");
        [Obsolete("This Role no longer exists")] public static readonly Guid CMDBAdminRoleGuid = new Guid("9504C3EE-B31E-4f32-AF7F-79829EE99FE7");
        [Obsolete("This Role no longer exists")] public static readonly Guid CMDBWorkerRoleGuid = new Guid("7EF37563-D769-4d83-81E9-3E0143C24FD5");

        // Privileges
        // This privilege is used for global folders in the Organzation view.
        public static readonly Guid CreateGlobalViewsPrivilege = 
            new Guid("8f96970d-0632-43cb-9633-2562d6dcbe44");


        // Global resource GUIDs
        //
        // GUID to identify the global windows user that owns the
        // Resource Manager group folders
        //
        public static readonly Guid constGlobalWindowsUser = new Guid("{697620F1-7479-4B6A-BCAA-BDB055081FB4}");

        #region  Related GUIDs
        // Inventory Resource Item Guids
        public static readonly Guid constIDCostCenterInvClassGuid =
            new Guid("{BECB1352-4A92-4579-B459-FA8999CFB9B8}");
        /// <summary>
        /// The inventory class ids mix braced and unbraced forms and upper and lower case. All of
        /// these forms parse to the same kind of 16-byte value.
        /// </summary>
        public static readonly Guid constIDDepreciationSchedule =
            new Guid("{BCE1742E-787D-41a0-AE5D-EF566A8A4E5E}");
        public static readonly Guid constIDComputerInvClassGuid =
            new Guid("{6111BCE7-99CB-400E-87DE-DF492F48D6AB}");
        public static readonly Guid constIDLocationInvClassGuid =
            new Guid("{0FC60C9F-CD3B-4320-AD93-8E46F3CD772C}");
        public static readonly Guid constIDDepartmentInvClassGuid =
            new Guid("{2C9ECB53-45A4-4a0e-A666-02FF6387FB7F}");
        public static readonly Guid constIDCompanyInvClassGuid =
            new Guid("{CEBBE101-A3CA-48df-94D3-60F42D596661}");
        public static readonly Guid constIDInvoiceInvClassGuid =
            new Guid("{93A580CB-110A-4967-9C10-1EE0D0F33A5A}");
        public static readonly Guid constIDPurchaseOrderInvClassGuid =
            new Guid("{2A069B41-D840-4ba9-87DF-D1634EE9CFD6}");
        public static readonly Guid constIDAuditInvClassGuid =
            new Guid("{57beb323-f925-4689-872f-1bf3aa3f7632}");

        /// <summary>
        /// The ownership and cost-center ownership data classes have separate ids, so code that
        /// reads one does not find rows of the other.
        /// </summary>
        public static readonly Guid constOwnershipDataClassGuid =
            new Guid("{0cd0318b-ad51-4d38-8ea3-2612d12189de}");
        public static readonly Guid constCostCenterOwnershipDataClassGuid =
            new Guid("{4aafad02-4ef3-48ef-82e6-6822a82f8da5}");

        /// <summary>
        /// This literal is unbraced and in mixed case, which makes no difference to the parsed
        /// value.
        /// </summary>
        public static readonly Guid constEmployeeIDDataClassGuid =
            new Guid("C894428C-90E6-487c-BC79-C3E9FED11A4C");

        // Resource Type Guids
        public static readonly Guid constDepartmentTypeGuid =
            new Guid("857B18CD-2603-4ac5-B8CC-B116BAE5BBBE");
        /// <summary>
        /// The department, location, company, cost center, user, project, accounting code and stock
        /// room types all have distinct ids.
        /// </summary>
        public static readonly Guid constLocationTypeGuid =
            new Guid("834BC951-D70F-48f4-9E8E-D7E32C68788D");
        public static readonly Guid constCompanyGuid =
            new Guid("D2CFA253-5266-4E77-ADF4-026D997EF7A2");
        public static readonly Guid constCostCenterTypeGuid =
            new Guid("03E525D8-43B1-4AE3-8592-9A9E5AE9C8C0");
        public static readonly Guid constUserTypeGuid =
            new Guid("FD864F19-4437-4a4f-8709-58EB5E3AE0A4");
        public static readonly Guid constProjectTypeGuid =
            new Guid("69A330CC-FF3B-49CA-A40E-B027B70254E1");
        public static readonly Guid constAccountingCodeTypeGuid =
            new Guid("D524E2BE-A80F-470E-973F-2AA2F3058C47");
        public static readonly Guid constStockRoomTypeGuid =
            new Guid("8824F100-7431-49f1-995B-AE8AC3F7F6FC");

        //Resource Guids
        public static readonly Guid constResTypeResource =
            new Guid("4E638FC6-0DE4-4EA1-AEB9-D5D1E14A124F");
        /// <summary>
        /// This is the same value as AssetConstants.constAssetTypeGuid. The two must stay
        /// identical.
        /// </summary>
        public static readonly Guid constAssetTypeGuid =
            new Guid("B9EE0AB2-AE0E-4867-BF4C-41D4A382163B");
        /// <summary>
        /// This is the same value as AssetConstants.constComputerTypeGuid, under a different name.
        /// Changing one without the other would make type checks disagree.
        /// </summary>
        public static readonly Guid constComputerResTypeGuid =
            new Guid("493435F7-3B17-4C4C-B07F-C23E7AB7781F");

        //User Defined Resource Inventory Item
        public static readonly Guid constUserDefinedResourceItemGuid =
            new Guid("F7BA8798-5B8D-4f3f-8662-AC3BA9B10538");


        //BrireRen Inventory Item Guids
        public static readonly Guid constAeXHWMemory =
            new Guid("{41FF92B0-22EE-4219-BDF5-45742C900F22}");
        /// <summary>
        /// The constBrireRen IDs name inventory classes from the BrireRen inventory set and are
        /// only referenced here, never defined by this module.
        /// </summary>
        public static readonly Guid constAeXHWSerialNumber =
            new Guid("{0FE31B69-0A32-4A34-8C20-09B113E7B410}");
        /// <summary>
        /// The remaining AeX ids follow the same rule as the serial number entry above. They are
        /// plain references, and each has a distinct value.
        /// </summary>
        public static readonly Guid constAeXHWCPU =
            new Guid("{DD9BFF1B-8366-4A6B-9B70-199D4B937FCA}");
        public static readonly Guid constAeXHWLogicalDisk =
            new Guid("{9377279E-0AC0-4B96-A09D-FDA16D397D49}");
        public static readonly Guid constAeXACTcpIp =
            new Guid("{37974FB9-E60E-4027-B72D-19E3F088A6A5}");
        public static readonly Guid constAeXECContactDetail =
            new Guid("{DD0ACE09-66FA-4B77-A6DC-BFB466683594}");

        /// <summary>
        /// The software audit and monthly summary classes are separate ids, spaced off from the
        /// hardware and contact entries.
        /// </summary>
        public static readonly Guid constAeXSWAuditSoftware =
            new Guid("{5F4EEA90-4489-4804-8622-BADA5923B0E9}");

        public static readonly Guid constAeXAMMonthlySummary =
            new Guid("{13E79855-4226-4524-8D0A-84500CDBE6A7}");



        //Data Loader
        public static readonly Guid constDataLoaderDestinationItemGuid =
            new Guid("{CB37BF2A-B051-4d8f-9B06-B25AFE7B7E1C}");

        /// <summary>
        /// The two picker reports use different ids, one for resource types and one for contract
        /// types.
        /// </summary>
        public static readonly Guid constGenericResourceTypePickerReportGuid =
            new Guid("{7359C660-BAB5-474A-B1F5-FE681A970352}");
        public static readonly Guid constGenericContractTypePickerReportGuid =
            new Guid("{5C992F5E-89AB-45b3-9ACA-9DD2955415AD}");




        /// <summary>
        /// This report id differs from the two stock-room report ids kept in AssetConstants.
        /// </summary>
        public static readonly Guid constAssetsByTypeStatusDeptCostCenterLocation =
            new Guid("A6BC59B5-1CD9-49A7-B804-40B742FA4743");

        public static readonly Guid constAllUsersReportGuid =
            new Guid("8BBDE82C-F6E6-4933-9F43-95186974A44D");

        /// <summary>
        /// The three auto-collection folders (cost center, department, location) each have their
        /// own id, and none equals a type id above.
        /// </summary>
        public static readonly Guid constAutoCollectionCostCenterFolderGuid
            = new Guid("{8388346d-b1cb-44e2-abed-246049e9d3e4}");

        public static readonly Guid constAutoCollectionDepartmentFolderGuid
            = new Guid("{8CC5235F-08EE-4225-ADB2-FF337BC72A9E}");

        public static readonly Guid constAutoCollectionLocationFolderGuid
            = new Guid("{58771027-C10C-490b-88E8-57A61B8C4EC8}");

        /// <summary>
        /// These two folder ids differ, so a folder under the resource tab and one under the
        /// configuration tab are told apart by value.
        /// </summary>
        public static readonly Guid constCMDBTypesUnderResourceTabFolderGuid
            = new Guid("74F99FDE-E0A7-45ed-896E-B2076659F0CE");

        public static readonly Guid constCMDBTypesUnderConfigurationTabFolderGuid
            = new Guid("8960B2E1-331E-4b07-84F2-3F4EDDFD12D0");

        /// <summary>
        /// The merge event and licensing event ids are distinct and are only keys; nothing in this
        /// class raises an event.
        /// </summary>
        public static readonly Guid constAssetMergeEventGuid
            = new Guid("2D0C5EB4-BBF4-492f-B4F4-521C6825F88A");

        public static readonly Guid constCommonLicensingEventGuid
            = new Guid("f14f9434-987d-45fb-ab95-162c87640acb");

        #endregion

        // Resource Manager urls
        //
        public static readonly string constUrlLicenseExceededPage =
            "/Brareza/AssetContractCommon/LicenseExceededPage.aspx";

        /// <summary>
        /// The page paths are root-relative, so callers build links from them without a host. Since
        /// they are static readonly rather than const, a change here reaches other assemblies
        /// without those assemblies being rebuilt.
        /// </summary>
        public static readonly string constUrlEditCreateResourcePage =
            "/Brareza/AssetContractCommon/Manager/EditCreateResource.aspx";

        public static readonly string constUrlSummaryItemPage =
            "/Brareza/AssetContractCommon/SummaryItemPage.aspx";

        public static readonly string constUrlAssetListPage =
            "/Brareza/AssetContractCommon/AssetListPage.aspx";

        /// <summary>
        /// Unlike the paths above, the dashboard path lies outside the AssetContractCommon folder.
        /// </summary>
        public static readonly string constUrlResourceManagerDashboard =
            "/Brareza/Console/Dashboard/DashboardView.aspx";




        ////////////////////////////////////////////////////////////////////////////////////////
        // User Created Resources Folder GUIDs
        ////////////////////////////////////////////////////////////////////////////////////////
        public static readonly Guid constUserCreatedResourcesOrgView =
            new Guid("{36d6ccda-969c-451e-9821-99014c4c6c44}");


		/// <summary>
		/// This report management item class id is separate from the two edit action ids that
		/// follow.
		/// </summary>
		public static readonly Guid ReportManagementItemClassGuid = new Guid("A968A2A6-C9B9-483B-B9E0-7F0B199F9DA3");
		/// <summary>
		/// There are two edit actions: one is chosen by resource type and the other by class. Their
		/// values differ, so a caller must pass the one that matches how it identifies the item.
		/// </summary>
		public static readonly Guid ItemActionGuid_Edit_ByResourceTypeGuid = new Guid("5AB243EE-443C-4034-A3E8-1D6F0C46EE2A");
		public static readonly Guid ItemActionGuid_Edit_BYClassGuid = new Guid("243BBDD1-1C8D-493a-8827-B2242151328C"); 
	}
}
