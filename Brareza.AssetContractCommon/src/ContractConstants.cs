/*
 * Holds the fixed Guid identifiers for the contract side of the module: installer ids, settings
 * and migration items, the contract resource type and its sub-types, the data items that make up a
 * contract, scheduled tasks and depreciation schedule monitors. Each field is a static readonly
 * Guid parsed before any field is first read, and comparisons are by value, so the letter case in
 * a literal does not matter. Six item ids repeat values from AssetConstants, so the same inventory
 * class can be reached through either class. Those copies must change together.
 */
using System;

namespace Brareza.AssetContractCommon
{
    /// <summary>
    /// Summary description for ContractConstants.
    /// </summary>
    public class ContractConstants
    {
        /// <summary>
        /// The constructor does nothing. An instance carries no data, and all fields are read
        /// through the class name.
        /// </summary>
        public ContractConstants()
        {
        }

        #region MSIs


        /// <summary>
        /// These installer, product and installation ids differ from the three installer ids in
        /// AssetConstants.
        /// </summary>
        public static readonly Guid ContractMSIGuid =
            new Guid("4E5D76E7-46D0-4155-AD13-86C706AFFF78");
        public static readonly Guid ContractProductGuid =
            new Guid("FDA7FBB7-B69B-4979-966E-C920B8582AE9");
        public static readonly Guid ContractInstallationItemGuid =
            new Guid("D5C15E71-7316-41D2-A778-B8B7428722FB");

        #endregion

        // Inventory_Resource_Item
        public static readonly Guid constContractGlobalSettingsItemGuid =
            new Guid("DFAE5130-9F50-4eb4-B4A6-44051C0B73B7");
        /// <summary>
        /// This migration item is a separate id from the global settings item above.
        /// </summary>
        public static readonly Guid constMigrateLegacySoftwareLicensesItemGuid =
            new Guid("CC703C1A-5A4E-4EA1-B931-3833D9FBB634");
        // Inventory_Resource_Type
        public static readonly Guid constContractTypeGuid =
            new Guid("B8FB6E16-3D38-41f7-8B41-BC7A6EEF0FEE");

        //Sub Resource Type Guids
        public static readonly Guid constSoftwareLicenseTypeGuid =
            new Guid("92920d6e-adea-48a6-8e4f-20660088ab07");
        /// <summary>
        /// The license sub-types below sit beside constSoftwareLicenseTypeGuid as separate values.
        /// A check against one of them does not match any of the others.
        /// </summary>
        public static readonly Guid constWin32LicenseTypeGuid =
            new Guid("A917E1FF-EDC5-4AD5-93D8-A5E68B73A45E");
        public static readonly Guid constOSLicenseTypeGuid =
            new Guid("88D69552-6C60-48a9-9BF1-5CECA051755B");
        public static readonly Guid constUnixLicenseTypeGuid =
            new Guid("D0E86744-9318-404a-BB21-DBD10D22C3CB");
        public static readonly Guid constMacLicenseTypeGuid =
            new Guid("94fc7557-63b4-49bf-8096-c339d0ec5ed7");
        public static readonly Guid constServiceLevelAgreementTypeGuid =
            new Guid("7061AEF8-DFE5-46e0-B1AB-9019AD8B8FD7");
        public static readonly Guid constLeasedHardwareTypeGuid =
            new Guid("2A107857-1332-4646-9A9D-E58001BC3EC5");
        public static readonly Guid constNDATypeGuid =
            new Guid("3724B3F8-6EFF-48e3-8B94-8AB47DBAE7F6");

        /// <summary>
        /// The master and virtual license types have ids of their own, separate from the
        /// per-license sub-types above.
        /// </summary>
        public static readonly Guid constMasterLicenseTypeGuid =
            new Guid("cd25225d-d9c7-479f-947c-afe3da2ea7c7");
        public static readonly Guid constVirtualLicenseTypeGuid =
            new Guid("ba8969f3-0cd7-4b5c-93f2-b5f97dabd476");
        public static readonly Guid constMasterHardwareLeaseTypeGuid =
            new Guid("975E0AC8-06B4-4d9c-8F11-DBB3B6EC02F5");
        public static readonly Guid constSoftwarePurchaseTypeGuid =
            new Guid("A71F4A08-5E26-4bc7-9AF9-A6E678606162");
        public static readonly Guid constWarrantyTypeGuid =
            new Guid("2a2eeea1-55ee-45a1-8250-91c1ce9771b3");



        #region Items

        public static readonly Guid constStandardContractInformation = 
            new Guid("A1BF3849-1626-422a-A0A1-39B1A1B5535C");
        /// <summary>
        /// This is the same value as AssetConstants.constGlobalContractDetails, and
        /// constSoftwareProducts below matches AssetConstants.constSoftwareProductsInvClassGuid.
        /// </summary>
        public static readonly Guid constContractDetails =
            new Guid("28E5939B-B298-4fc9-9119-5080C9811E30");
        public static readonly Guid constLeasedHardware =
            new Guid("0B0045ED-2CFD-4940-99FA-80B2CDE3D4B9");
        public static readonly Guid constAuthorizedCollections =
            new Guid("17bd8dad-9f41-46df-b598-297f53ab3171");
        public static readonly Guid constSoftwareProducts =
            new Guid("C001577C-D0C9-4693-871F-9B0637B49A38");
        public static readonly Guid constNDADetails =
            new Guid("4A2B5E18-6CC6-4ace-906B-807022151D1E");
        public static readonly Guid constServiceLevelAgreementDetails =
            new Guid("1ACFAC86-0732-48a3-A7F6-D0019A3A3D35");
        public static readonly Guid constSoftwareLicenseDetails =
            new Guid("613d15eb-a7cd-426d-ac57-db8d192c6f4d");
        public static readonly Guid constSoftwarePurchaseDetails =
            new Guid("88ccd856-19a7-4706-a03d-f69b31b9dff8");
        /// <summary>
        /// This id and the next three repeat AssetConstants.constGlobalServiceDetails,
        /// constGlobalServiceHistory, constGlobalInternalReference and constGlobalRates. Changing a
        /// value here alone would split the pair.
        /// </summary>
        public static readonly Guid constServiceDetails =
            new Guid("3AF55CC2-2FE0-4dcd-9810-DE622D4BFA82");
        public static readonly Guid constServiceHistory =
            new Guid("FFDC08AF-1542-4650-B374-454CC7277283");
        public static readonly Guid constInternalReference =
            new Guid("2198DE74-70F2-4a74-B67C-2FC79D28637D");
        public static readonly Guid constContractRates =
            new Guid("910FA567-65FD-4821-A3A2-6694DFF60976");
        public static readonly Guid constNonInventoriedInstalls =
            new Guid("96d67988-194b-45df-a2ea-1616d4cd0fdf");
        public static readonly Guid constSoftwarePurchaseOwnershipDetails =
            new Guid("04cb9894-fbeb-49d5-990d-93b347631572");
        public static readonly Guid constSoftwarePurchaseCostCenterOwnership =
            new Guid("A77C06FE-F75E-4068-B529-D5D32CD3A73B");
        public static readonly Guid constContractsAssignedUser =
            new Guid("E58BA278-A69A-4c65-8D20-BE5771FB1CF1");
        public static readonly Guid constContractsLocation =
            new Guid("989AF046-7279-43c6-9C63-B2CEEA631AE9");
        /// <summary>
        /// These three items link a master lease or a master or virtual license to its child
        /// records. Each link has its own id, separate from the license type ids above.
        /// </summary>
        public static readonly Guid constMasterLeasesLeaseSchedules =
            new Guid("A9C3BE17-21E5-4329-A2E4-833DE97CACA0");
        public static readonly Guid constMasterLicenseSoftwareLicenses =
            new Guid("1eda7e8d-3f2a-4c76-bc32-f325c97ac14d");
        public static readonly Guid constVirtualLicenseSoftwareLicenses =
            new Guid("eedf0a0e-707e-4e0e-a31f-04ef01ba7c14");
        public static readonly Guid constPaymentDetails_PurchaseOrder =
            new Guid("49438DF8-5E5E-41b6-BBBF-370AC67AEA64");
        /// <summary>
        /// The literal is lower case and parses to the same value as any other casing of these
        /// digits.
        /// </summary>
        public static readonly Guid constSoftwarePurchases = 
            new Guid("f7002a49-11a6-44ea-af19-2e06632ff831");

        /// <summary>
        /// The software purchase link items are distinct from
        /// constSoftwarePurchaseCostCenterOwnership and from the ownership items above, even where
        /// the names overlap.
        /// </summary>
        public static readonly Guid constSoftwarePurchase_InstalledLocation =
            new Guid("83311B0E-5C47-44d7-9469-66720CBEB041");
        public static readonly Guid constSoftwarePurchase_CostCenter =
            new Guid("338A1ECF-983D-49a9-B19E-FAE972AC1A3F");
        public static readonly Guid constSoftwarePurchase_Department =
            new Guid("0DA075AC-6FCA-411c-AEEC-AE1003FA93E6");
        public static readonly Guid constSoftwarePurchase_PurchaseOrder =
            new Guid("4F910DD5-2A03-44b5-BFBB-C78EE6BE85A7");
        public static readonly Guid constSoftwarePurchase_User =
            new Guid("5cf17724-8f75-4505-8898-7b42d8cd62da");

        #endregion

        #region Tasks

        // tasks
        public static readonly Guid constSoftwareLicenseRunOperationSchedItemGuid =
            new Guid("795C29C7-14A2-442a-BF7E-A564E9E57AF3");
        /// <summary>
        /// This task id differs from the run-operation task above, and neither equals the task ids
        /// in AssetConstants.
        /// </summary>
        public static readonly Guid constSoftwareLicenseDataNormalizationSchedItemGuid =
            new Guid("c18735d3-9197-4634-ab84-fecb7bf978fb");
        #endregion

        #region Monitors

        /// <summary>
        /// These depreciation schedule ids differ from the tax, book and custom depreciation
        /// association ids in AssetConstants.
        /// </summary>
        public static readonly Guid constBookDepreciationScheduleContract =
            new Guid("aacd5011-2d6a-4ac0-b4de-7d79b442eb8e");
        public static readonly Guid constTaxDepreciationScheduleContract =
            new Guid("da0b990f-4f19-4fc9-b131-8162e8d72a65");
        public static readonly Guid constCustomDepreciationScheduleContract =
            new Guid("fe6ba454-67fe-44b9-8a19-0081e262fe9f");


        #endregion
    }
}
