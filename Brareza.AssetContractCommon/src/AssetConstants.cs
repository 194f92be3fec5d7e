/*
 * Holds the fixed Guid identifiers that the asset side of the module shares with its callers:
 * installer ids, settings and task items, inventory data classes, resource types, association
 * types, fixed-asset states, reports and a few lookup keys. Every field is a static readonly Guid
 * parsed from a string before any field is first read, so callers compare ids by value, and the
 * letter case or braces in a literal make no difference. Several fields carry the same value as
 * another field here or in ContractConstants and GeneralConstants, so changing an id means
 * changing every copy of it. The class keeps no instance state.
 */
using System;

namespace Brareza.AssetContractCommon
{
    /// <summary>
    /// Summary description for AssetConstants.
    /// </summary>
    public class AssetConstants
    {
        // Class constructor
        public AssetConstants()
        {
        }

        //MSIs
        //
        public static readonly Guid AssetMSIGuid =
            new Guid("3ED46C96-5901-4BA9-ACD0-16C3B124AA14");
        /// <summary>
        /// The product and installation ids are separate literals, not computed from the installer
        /// id above, so each one is changed on its own.
        /// </summary>
        public static readonly Guid AssetProductGuid =
            new Guid("22506AFA-1F15-4728-93CB-32E6F26DDD34");
        public static readonly Guid AssetInstallationGuid =
            new Guid("38555E1B-EC18-44B8-B9C4-70C75D6D82D9");

        // Inventory_Resource_Item
        public static readonly Guid AssetGlobalSettingsItemGuid =
            new Guid("3A5AAFCD-3A86-49d3-971B-6813242C36E3");

        /// <summary>
        /// This is a different value from the global settings item above, so a lookup for report
        /// security has to use this id and not the settings one.
        /// </summary>
        public static readonly Guid AssetGlobalReportSecurityItemGuid =
            new Guid("253B876F-1D0D-4482-9696-6535F24909C4");

        /// <summary>
        /// This literal is in lower case, unlike most of its neighbours. Guid parsing ignores case,
        /// so it yields the same value as the upper-case spelling of the same digits.
        /// </summary>
        public static readonly Guid SettingsBaseCurrency =
            new Guid("e0a31e97-224c-4563-b930-172c152c5515");


        /// <summary>
        /// The three task ids below are only keys that callers use to name the same task. Nothing
        /// in this class schedules or runs a task.
        /// </summary>
        public static readonly Guid AccountingPeriodsSettingsTaskGuid = 
            new Guid("DD24A3D2-CD0D-4055-83F6-D2F3A4FAF096");
        public static readonly Guid AssetCostsEvaluationTaskGuid = 
            new Guid("8D2295FE-BCFE-4143-A843-1BC95ABFA31A");
        public static readonly Guid UpdateSoftwarePurchasesTaskGuid = 
            new Guid("59eb00a1-5171-454a-a0b6-c826193034a8");

        /// <summary>
        /// The literal mixes upper and lower case. Because parsing ignores case and Guid equality
        /// compares the 16-byte value, any casing of these digits produces an equal Guid.
        /// </summary>
        public static readonly Guid ResourceItemsIgnoredforEditing = 
            new Guid("D8067b46-7856-4ffe-a6b6-6efdb8c697a3");

        // Inventory Resource Item Guids
        public static readonly Guid constIDIDNetwrokPrinterInvClassGuid =
            new Guid("{A4080439-D555-4cb5-BCB8-83482D265133}");
        /// <summary>
        /// These data-class literals use the braced form. The Guid string constructor accepts it
        /// and returns the same value it would return for the same digits without braces.
        /// </summary>
        public static readonly Guid constPhoneDetailsGuid =
            new Guid("{774D2062-9D01-4512-B72C-1A33F42FF176}");
        public static readonly Guid constGlobalUserGeneralDetails =
            new Guid("{2A787BBB-F40A-49a3-9E47-B894D70FA572}");
        public static readonly Guid constAssociatedDocsInvGuid =
            new Guid("{EDF501A9-017B-407c-BE6E-BE27EB558BCB}");
        public static readonly Guid constAccountingDetailsInvGuid =
            new Guid("{8B92EF99-7BAC-49a0-8694-48D7558BC7EE}");
        public static readonly Guid constAD_DN_InventoryClassGuid =
            new Guid("{2280041B-5438-4965-9D0D-606F558B97E8}");
        public static readonly Guid constSerialNumberInvClassGuid =
            new Guid("{B33EB7E3-611F-406d-A7B5-897EC470048D}");
        public static readonly Guid constAssetTagInvClassGuid =
            new Guid("{CFBB6C2E-5240-4cf5-A764-868A44DF708B}");
        public static readonly Guid constBarcodeInvClassGuid =
            new Guid("{304D685B-9F1A-47c8-BC94-EA9DD69634B3}");

        /// <summary>
        /// This is the same value as ContractConstants.constSoftwareProducts, so both names point
        /// to one inventory class. If the value changes, both copies have to change together.
        /// </summary>
        public static readonly Guid constSoftwareProductsInvClassGuid =
            new Guid("{C001577C-D0C9-4693-871F-9B0637B49A38}");
        public static readonly Guid constGlobalUserContactDetails =
            new Guid("{B819440F-DDAC-4f72-A94D-0EB27AAF888F}");
        public static readonly Guid constGlobalManufacturer =
            new Guid("{B9D54FD2-0863-4aa9-9909-AD2FAB9BDAEC}");
        public static readonly Guid constGlobalPurchaseOrderItems =
            new Guid("{2022D3DF-58E4-4906-BD8B-CEE828AAD8D5}");
        public static readonly Guid constGlobalInvoiceItem =
            new Guid("{DD018BDC-B028-4d33-84FC-CA121D422A4B}");
        /// <summary>
        /// This id and the next four (service history, service details, internal reference, rates)
        /// repeat the values of ContractConstants.constContractDetails, constServiceHistory,
        /// constServiceDetails, constInternalReference and constContractRates. Editing only one
        /// copy of a pair would make the two classes disagree about the same item.
        /// </summary>
        public static readonly Guid constGlobalContractDetails =
            new Guid("{28E5939B-B298-4fc9-9119-5080C9811E30}");
        public static readonly Guid constGlobalServiceHistory =
            new Guid("{FFDC08AF-1542-4650-B374-454CC7277283}");
        public static readonly Guid constGlobalServiceDetails =
            new Guid("{3AF55CC2-2FE0-4dcd-9810-DE622D4BFA82}");
        public static readonly Guid constGlobalInternalReference =
            new Guid("{2198DE74-70F2-4a74-B67C-2FC79D28637D}");
        public static readonly Guid constGlobalRates =
            new Guid("{910FA567-65FD-4821-A3A2-6694DFF60976}");
        public static readonly Guid constLDAPNetworPrinterDetails =
            new Guid("{E797A137-2F67-4bcf-A889-7C77C9444D61}");
        public static readonly Guid constGlobalCostItems =
            new Guid("{60B43197-35F3-45a3-A8A7-999370CBD1B9}");
        public static readonly Guid constGlobalComment =
            new Guid("{3CF98CB3-07B7-4ea8-AA4C-175205D921D5}");
        public static readonly Guid constGlobalLeasePayments =
            new Guid("{BE1703AA-CBAB-4498-A9C9-C302F8C1FC35}");
        public static readonly Guid constAccountingCodeDetails =
            new Guid("{8F115972-F7BE-4555-B5DB-84FB68C7588C}");

        // Resource Type Guids
        public static readonly Guid constComputerTypeGuid =
            new Guid("493435F7-3B17-4C4C-B07F-C23E7AB7781F");
        /// <summary>
        /// Like constComputerTypeGuid above, the resource type ids are written without braces. The
        /// parsed values are the same either way.
        /// </summary>
        public static readonly Guid constPrinterTypeGuid =
            new Guid("8E4F62F4-948C-4071-87A0-F39EDFFA9795");
        public static readonly Guid constMonitorTypeGuid =
            new Guid("FE46D9CE-B71C-4de4-B790-242A9EF1A5D3");
        public static readonly Guid constScannerTypeGuid =
            new Guid("D05FE2CE-4FF2-41CF-9112-AC5FC31D41F1");
        public static readonly Guid constDeskPhoneTypeGuid =
            new Guid("8B1C0241-7953-4047-84ED-C1C460090F77");
        public static readonly Guid constCellPhoneTypeGuid =
            new Guid("2D8676DC-5686-4C7A-A93C-2E2B5916155F");
        public static readonly Guid constDepreciationScheduleTypeGuid =
            new Guid("852F0185-F716-4ddc-BE47-BB71D66388A6");
        public static readonly Guid constFurnitureFixturesTypeGuid =
            new Guid("93515242-13CF-491d-A239-5208D9B13B65");
        public static readonly Guid constOfficeEquipTypeGuid =
            new Guid("BBE7D780-995B-40bd-A9AB-06C9BF3E3004");
        /// <summary>
        /// This is the same value as GeneralConstants.constAssetTypeGuid, just as
        /// constComputerTypeGuid above equals GeneralConstants.constComputerResTypeGuid. Each pair
        /// must stay identical so that lookups through either class agree.
        /// </summary>
        public static readonly Guid constAssetTypeGuid =
            new Guid("B9EE0AB2-AE0E-4867-BF4C-41D4A382163B");
        public static readonly Guid constCurrencyTypeGuid =
            new Guid("53c541ee-a276-45af-b477-ac5226838e77");
        /// <summary>
        /// Although it is named as a cost type, it sits in the resource type group. Its value is
        /// not the same as the constGlobalCostItems data-class id.
        /// </summary>
        public static readonly Guid constCostItemsCostType =
            new Guid("904555b5-0eec-451b-b402-e0d07b83ca2e");

        //Association Type Guids
        public static readonly Guid constBaseAssetToLocationAssocTypeGuid = 
            new Guid("05DE450F-39EA-4AAE-8C5F-77817889C27C");
        /// <summary>
        /// Association types come in pairs by source type (base asset, department, cost center),
        /// each pairing it with a location or a cost center. Every pair member has its own distinct
        /// value.
        /// </summary>
        public static readonly Guid constBaseAssetToCostCenterAssocTypeGuid = 
            new Guid("9BC22D17-C0CF-45D5-9A8F-D62BBAFD955D");

        public static readonly Guid constDepartmentToLocationAssocTypeGuid = 
            new Guid("9E4CED04-C03F-473C-B0C3-1C1D1B8DF49B");
        public static readonly Guid constDepartmentToCostCenterAssocTypeGuid = 
            new Guid("9103F1E4-2E4B-4E82-B039-3FFFACA0542B");

        public static readonly Guid constCostCenterToLocationAssocTypeGuid = 
            new Guid("BB7A5AD9-B6A9-4320-8203-DFA691DD5AB2");
        public static readonly Guid constCostCenterToCostCenterAssocTypeGuid = 
            new Guid("9E0711FC-6869-4E4A-B469-6C7055941803");

        public static readonly Guid constDepartmentToDepartmentAssocTypeGuid = 
            new Guid("6D5E9C6E-71FF-4F76-8AB2-662E531F219F");

        public static readonly Guid constLocationToLocationAssocTypeGuid = 
            new Guid("DC4689D9-1D2D-47CC-BF65-FD9437D08ED5");

        /// <summary>
        /// The three hierarchy ids are aliases that copy the value of the matching same-type
        /// association field above. Static field initializers run in textual order, so these lines
        /// must stay below their sources; moved above them, they would read Guid.Empty.
        /// </summary>
        public static readonly Guid constCostCenterHierarchyAssocTypeGuid =
            constCostCenterToCostCenterAssocTypeGuid;
        public static readonly Guid constDepartmentHierarchyAssocTypeGuid =
            constDepartmentToDepartmentAssocTypeGuid;
        public static readonly Guid constLocationHierarchyAssocTypeGuid =
            constLocationToLocationAssocTypeGuid;



        /// <summary>
        /// The tax, book and custom depreciation association ids differ from the depreciation
        /// schedule contract ids in ContractConstants, so the two sets cannot stand in for each
        /// other.
        /// </summary>
        public static readonly Guid constTaxDepreciationAssocTypeGuid =
            new Guid("D514C76F-B2AF-4982-B280-C6EC72DA2C46");
        public static readonly Guid constBookDepreciationAssocTypeGuid =
            new Guid("25292C7A-A3EA-48ed-9681-39B67D1358C8");
        public static readonly Guid constCustomDepreciationAssocTypeGuid =
            new Guid("6224B5D8-6E87-4d5d-B3C0-697C00D5208C");

        /// <summary>
        /// This value is written again as its own literal in
        /// constFixedAssetStateAssociationItemGuid below, so the two fields compare equal.
        /// </summary>
        public static readonly Guid constFixedAssetStateAssocTypeGuid =
            new Guid("3028166F-C0D6-41d8-9CB7-F64852E0FD01");

        public static readonly Guid constFixedAssetUserAssocTypeGuid =
            new Guid("ED35A8D1-BF60-4771-9DDE-092C146C485A");
        public static readonly Guid constFixedAssetDepartmentAssocTypeGuid =
            new Guid("1466e770-4413-4517-a89d-6599b8a7f144");
        public static readonly Guid constFixedAssetFixedAssetAssocTypeGuid =
            new Guid("383CE8F3-458B-4240-86D5-1FFE7E96D40B");

        public static readonly Guid constUserCompaniesAssocTypeGuid =
            new Guid("4E107C3E-2B2E-4F47-A5D8-06AECADA1893");
        public static readonly Guid constUserDepartmentsAssocTypeGuid =
            new Guid("D9656701-B8EE-48C1-A4E3-5741CA18471D");


        //FixedAssetState Related GUIDs
        public static readonly Guid constFixedAssetStateGuidRMA =
            new Guid("48ABACB3-CE35-40E4-A1F8-32932135931D");
        /// <summary>
        /// The state ids from RMA through ReturnedToLessor are all distinct. None is derived from
        /// another, so each one matches only a stored state with exactly that value.
        /// </summary>
        public static readonly Guid constFixedAssetStateGuidInStock =
            new Guid("1C139F6C-F210-4002-90D0-4DFAF98D5FA4");
        public static readonly Guid constFixedAssetStateGuidActive =
            new Guid("0A0203A5-D2B6-49F1-A53B-5EC31A89437C");
        public static readonly Guid constFixedAssetStateGuidDisposed =
            new Guid("485C2F89-2FAF-46f3-9E98-D80116D1022D");
        public static readonly Guid constFixedAssetStateGuidRetired =
            new Guid("492C463B-AFA2-4DD6-AE73-6FD2C7B0E489");
        public static readonly Guid constFixedAssetStateGuidOnOrder =
            new Guid("FBF4A5D6-C649-406E-B919-E3C83AFA039B");
        public static readonly Guid constFixedAssetStateGuidMissing =
            new Guid("631344E4-5712-4B98-A3DD-F2058FBB67E2");
        public static readonly Guid constFixedAssetStateGuidReturnedToLessor =
            new Guid("588224BA-16C7-4F84-B808-EF895CE5F759");
        /// <summary>
        /// The resource type of the state records differs from both the state values and the state
        /// association id.
        /// </summary>
        public static readonly Guid constFixedAssetStateResourceTypeGuid =
            new Guid("A095C52E-F701-4378-919F-DE5DAB95E03C");
        /// <summary>
        /// This field repeats the literal of constFixedAssetStateAssocTypeGuid rather than copying
        /// that field. It does not depend on field order, but the two literals have to be edited
        /// together to stay equal.
        /// </summary>
        public static readonly Guid constFixedAssetStateAssociationItemGuid =
            new Guid("3028166F-C0D6-41d8-9CB7-F64852E0FD01");

        /// <summary>
        /// The two stock-room report ids differ from each other and from the report ids kept in
        /// GeneralConstants.
        /// </summary>
        public static readonly Guid AllConsumablesInStockRoomsReportGuid =
            new Guid("472ECB31-2AB2-41f1-9CE0-FA22335B0DE5");

        public static readonly Guid AllAssetsInStockRoomsReportGuid =
            new Guid("CD3DF563-3CA2-404e-9CEA-2CC3B6847AA5");



        /// <summary>
        /// The rTK ids close the class. Their values appear nowhere else in it.
        /// </summary>
        public static readonly Guid rTKSystemNumber = 
            new Guid("5CF63625-C2C2-42a7-AFB7-B4374BC2E2EB");
        public static readonly Guid rTKSerialNumber = 
            new Guid("68715CD7-A0CB-4e17-9AEF-BDDD8B4CEFFD");
        public static readonly Guid rTKBarcode = 
            new Guid("ED3AE2FA-81C1-4cc2-8C1F-D8B784A885B2");
    }
}
