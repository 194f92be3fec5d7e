/*
 * Collects GUID identifiers used for receiving: item resource types, data classes, association
 * types and one event data class. Names prefixed const and con form two sets, and a few values
 * appear under more than one name. Guid parsing ignores letter case and braces, so such fields
 * compare equal, but each field is separate, and changing one leaves the others untouched. All
 * members are static readonly, and the public constructor does nothing.
 */
using System;

namespace Brareza.AssetContractCommon
{
	public class ReceivingConstants
	{
		public ReceivingConstants()
		{
		}

		public static readonly Guid constInvoiceTypeGuid = new Guid("F8217457-6573-4004-8F30-906C0702BB53");	
		public static readonly Guid constCatalogTypeGuid = new Guid("8C63F579-7757-4981-A438-6E0C8260EC35");
		public static readonly Guid constPurchaseOrderTypeGuid = new Guid("FE1BA6B8-2A45-4f51-B1CD-469D6ECE7EB1");
		/// <summary>
		/// Same value as conPurchaseOrderTypeGuid, differing only in letter case.
		/// </summary>
		public static readonly Guid constPurchaseOrderTypeGuidForRecieving =  new Guid("DF81E731-09AB-4391-B2D9-3B16E9C4AA86");
		public static readonly Guid constReceivingSlipTypeGuid = new Guid("73FA0570-93A5-4b3a-B1E2-F9F23CDEC55E");
		// The constant catalog *bundle* guid is a mistake, but it can't be changed because data
		// sources reference it.
		public static readonly Guid constCatalogBundleTypeGuid = new Guid("127ca8b8-94a0-4254-9c2f-173a02b59d83");
		/// <summary>
		/// Same value as conCatalogItemTypeGuid.
		/// </summary>
		public static readonly Guid constCatalogItemTypeGuid = new Guid("AF985708-D70E-4553-9C69-DB3AFC506DE6");
		
		//New Guids for Receiving 7.0
		public static readonly Guid conPurchaseRequestTypeGuid = new Guid("06c97c09-f96d-4260-a119-061396a67eb9");	
		/// <summary>
		/// Of the second-set type GUIDs that have a const-prefixed counterpart, only the catalog
		/// item entry repeats it; the others, including conPurchaseOrderTypeGuid, differ from their
		/// const-named counterparts.
		/// </summary>
		public static readonly Guid conInvoiceTypeGuid = new Guid("22538eed-17fe-42cd-889d-949a15e3cf03");
		public static readonly Guid conPurchaseOrderTypeGuid =  new Guid("df81e731-09ab-4391-b2d9-3b16e9c4aa86");
		public static readonly Guid conReceivingSlipTypeGuid = new Guid("df2f98f8-b408-4776-88e0-5418d917e833");
		public static readonly Guid conCatalogItemTypeGuid = new Guid("AF985708-D70E-4553-9C69-DB3AFC506DE6");
		public static readonly Guid conCatalogTypeGuid = new Guid("B999968E-70D4-49e2-843B-1D53BAFC5B4D");
		public static readonly Guid conCatalogBundleTypeGuid = new Guid("44526456-20D9-42aa-AADD-597A39CF8A80");
		/// <summary>
		/// A different value from conPurchaseOrderTypeGuid.
		/// </summary>
		public static readonly Guid conPurchaseOrderBaseTypeGuid = new Guid("9A96FCFD-45DE-4215-B474-93D979435968");

		public static readonly Guid conResTypeGuidFixedAssetCatalogItem = new Guid("45B601CB-EAA1-4BB6-AD9A-FBBE65049D9E");
		public static readonly Guid conResTypeGuidSoftwareCatalogItem = new Guid("7E8A0DCA-2E44-4123-A6D6-DE8894A462DF");
		public static readonly Guid conResTypeGuidCreatableCatalogItem = new Guid("EFB1820B-1AB8-4b1b-ACAD-BF829FAF5A4E");
		public static readonly Guid conResTypeGuidConsumableCatalogItem = new Guid("0ee7c0d2-1939-46a9-8167-04452a8e0d2f");

		/// <summary>
		/// Data class GUIDs; conStockOrderDetailsDCGuid is written with braces, which Guid parsing
		/// accepts and ignores.
		/// </summary>
		public static readonly Guid conPRDetailsDCGuid = new Guid("989fdf71-6ac5-4bdb-9017-0ef17646e9de");
		public static readonly Guid conPODetailsDCGuid = new Guid("27C5AB63-FA25-4eea-B5D1-9B8E6778F13E");
		public static readonly Guid conInvoiceDetailsDCGuid = new Guid("A0F51FCB-9203-4b74-BF8B-721D0829F959");
		public static readonly Guid conRSDetailsDCGuid = new Guid("D546ED5B-9DCE-4cfa-A865-806AE839F3E8");
		public static readonly Guid conLineItemsDCGuid = new Guid("F4F83FB4-CF1D-4eda-A91A-C24AC20B2C19");
		public static readonly Guid conCatalogItemDetailsDCGuid = new Guid("71B204C3-3A26-4ff1-A04F-9CC2E151F400");
		public static readonly Guid conStockOrderDetailsDCGuid = new Guid("{9751882F-0B8D-4aa3-B564-B3B2C99C01B3}");
		public static readonly Guid conConsumablesInStockDCGuid = new Guid("4AA1F033-D1AF-4e11-B45E-E611A1E30000");
		public static readonly Guid conLineItemsAllocatedFromStockDCGuid = new Guid("F5CF1C88-1010-4b21-8021-0480FCFA3ED5");
		public static readonly Guid conCreatableCatalogItemDetailsDCGuid = new Guid("8F34D272-EB3C-4d1c-ABE7-D349032B6905");
		public static readonly Guid conItemStateDCGuid = new Guid("543A2B38-6E1C-4970-B5E0-B89E0D97CEDA");
		public static readonly Guid conCatalogBundleDetailsDCGuid = new Guid("DD6174D2-294E-40c5-B27B-AE8EBB19642E");

		/// <summary>
		/// More data class GUIDs, named with DCGuid before the subject rather than after it.
		/// </summary>
		public static readonly Guid conDCGuidItemQuantity = new Guid("F33F25BE-09DD-4d37-A5A6-6DFD08722A88");
		public static readonly Guid conDCGuidFixedAssetCatalogItemDetails = new Guid("7305CB63-B3CA-4869-BF89-77D4B02ECB46");
		public static readonly Guid conDCGuidReceivedItemLineItems =  new Guid("A94EFAAB-F6DB-4836-A577-C908976BB0CF");
		public static readonly Guid conDCGuidParentLines = new Guid("5A191D19-538F-4ae0-8805-9595E7B0FD76");

		public static readonly Guid conAssoTypeGuidPurchaseRequestsRequestor =  new Guid("FD0A2540-C373-45c9-95C8-4E8177BF295B");
		/// <summary>
		/// Same value as conAssoTypeGuidPurchaseRequestStockRoom, so the two names compare equal.
		/// </summary>
		public static readonly Guid conAssoTypeGuidPurchaseRequestsStockRoom =  new Guid("9ca42ac0-1fb7-4ed8-8d44-d51668d4436a");
		public static readonly Guid conAssoTypeGuidStockRoomsLocation = new Guid("ead0bd83-5458-43ad-80f4-4586e3da5215");
		public static readonly Guid conAssoTypeGuidStockRoomManager = new Guid("EFD2A275-2E31-4c34-8457-0CADD40A3C35");
		public static readonly Guid conAssoTypeGuidPurchaseRequestStockRoom = new Guid("9ca42ac0-1fb7-4ed8-8d44-d51668d4436a");
		public static readonly Guid conAssoTypeGuidReceiveToStockroom = new Guid("3E564144-F664-433a-B5B2-DD25959C4BC7");
		public static readonly Guid conAssoTypeCatalogToSupplier =  new Guid("97D3522D-0D2E-4dce-9014-E8E4712D59DE");
		public static readonly Guid conAssoTypeCatalogForCatalogItem = new Guid("90879BB6-EF1C-4fd0-A8F7-4E68B92B9537");
		public static readonly Guid conAssoTypeAssetsAssociatedCatalogItem = new Guid("94CEC4BF-0659-4291-84F0-E7EDCC95810C");
		public static readonly Guid conAssoTypeSwPurchasesAssociatedCatalogItem = new Guid("16B5F8AA-EC3B-470b-8D2B-CC7E0A060E71");
 			 
		/// <summary>
		/// Event data class identifier, the only event-related constant here.
		/// </summary>
		public static readonly Guid constEvtDCGuidReceivingItemUpgradeEventDC = new Guid("1FFAD823-5643-44b2-898B-B38E120206F7");
	}
}
