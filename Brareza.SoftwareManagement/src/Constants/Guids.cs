using System;

namespace Brareza.SoftwareManagement.Constants
{
	/// <summary>
	/// This class is used to hold guids of product items
	/// </summary>
	/// <remarks>
	/// It would be nice to be able to query NS for these guids, but CreateDomainDb, etc.
	/// want to have these Guids available so we are hard-coding them here.
	/// </remarks>
	public static class Guids
	{
		/// <summary>
		/// The Product Guid
		/// </summary>
		public static readonly Guid Product = new("ad0dd85e-43ca-4af4-a66c-dddcaf8c2f57");

		/// <summary>
		/// The Product Installation Guid
		/// </summary>
		public static readonly Guid ProductInstallation = new("f3ab2784-5d08-4a0f-af4b-5d6f920f88ff");

		/// <summary>
		/// This guid is used to instantiate the system wide instance of the product SMF
		/// </summary>
		public static readonly Guid ProductSoftwareManagementSolution = new("AD3F5980-D9E9-11D3-A318-0008C7A09198");

		/// <summary>
		/// This guid is used to instantiate the the resource manager instance of the product SMF
		/// </summary>
		public static readonly Guid ProductInstall = new("6D0F085B-4A48-4A59-8886-6CD032BC1A79");

		/// <summary>
		/// This is the item guid that designates the folder where package files are downloaded and temporary files are created.
		/// </summary>
		/// <remarks>
		/// This guid should NOT be changed for SWD ITMs 7.0-7.1 as the PMMSI (part of NSCAP) uses this folder in Tier 0 and
		/// Expects it to be at this location. 
		/// If we do end up switching to 7.2 and wish to move this to a different location, we need to look for the correct bits and pieces here and in nscap and move the package source files there. 
		/// </remarks>
		public static readonly Guid PackageRepositoryConfig = new("115D013F-7CB0-44ad-A93E-0719CA53A174");

		/// <summary>
		/// This is the item guid that designates the folder where package files are generated and temporary files are created.
		/// </summary>
		public static readonly Guid PackageRepositoryTempFolder = new("DCD3C176-6C77-4a5c-A60B-7C97C575A1F3");

		/// <summary>
		/// This is the guid for a reference object deployed when a package is downloaded with no targets specified
		/// </summary>
		public static readonly Guid ItemReferenceGuid = new("b07798d9-84bb-4ed4-ae40-47d7a60c2938");

		/// <summary>
		/// This is the guid for a SEE ITEM that receives multiple agent installation detail events
		/// </summary>
		public static readonly Guid SwdEventCaptureItemGuid = new ("7BF5378B-6306-4FEA-91F9-59F4488CD60F");
	
		/// <summary>
		/// This will need to be changed once we go to multiple SMF instances as the Guid is instance specific.
		/// </summary>
		public static readonly Guid FolderTreeGuid = new("0136c3e7-1502-4c08-8d80-3f5c1787eb75");

		/// <summary>
		/// These items have no summary. Any change must still match the items already stored under
		/// these ids.
		/// </summary>
		public static readonly Guid FolderClassGuid = new("30035FF6-C0F4-49BB-9A96-A8C11ACDCDFE");

		public static readonly Guid PresentationControlGuid = new("388eb123-454c-4e18-8550-27b9cc23756b");
		public static readonly Guid LocalizablePresentationControlGuid = new("B9BDF005-E48B-4738-8B9D-03063C79F377");

		/// <summary>
		/// This is the hidden folder for Software items
		/// </summary>
		public static readonly Guid SoftwareManagementHiddenFolder = new("7513FB18-D40D-4348-AE66-FD9085D13D29");

		/// <summary>
		/// Failure Message
		/// </summary>
		public static readonly Guid FailureMessageGuid = new("D646E9EF-4DB5-4635-AD3D-2101367CC16E");

		/// <summary>
		/// Ids for the package download status fields. StringConstants holds short codes under
		/// matching names, and the two sets are kept in step only by naming.
		/// </summary>
		public static readonly Guid PackageDownloadStatusGuid = new("0BB03D7F-1C21-4b6b-81BB-8EF37C70E454");
		public static readonly Guid TaskRunStatusGuid = new("8B3A89F0-6672-4b92-BE98-A438A7454D9D");
		public static readonly Guid DownloadStartedAtGuid = new("BB7711B2-842E-4851-B752-E830CEDD934F");
		public static readonly Guid DownloadCompletedAtGuid = new("34A1E34F-BDD5-400f-90B2-77BCBEF6A21D");
		public static readonly Guid PackageSourceLocationGuid = new("067F497B-A5EB-44b2-9446-60A1631BA9C8");
		public static readonly Guid PackageDestinationLocationGuid = new("AD477590-0162-4585-961F-3F2E423CBA67");
		public static readonly Guid PackageDownloadRateGuid = new("A27DF73E-3585-4c8a-AE46-5C3F64FB815D");
		public static readonly Guid PackageSizeGuid = new("3C2C2B23-C303-4c4d-A9BA-9201339E77B1");

		/// <summary>
		/// This is the view guid for SC Resource status console view
		/// </summary>
		public static readonly Guid SCResourceView_StatusConsoleGuid = new("35E13304-E184-4e73-8FC4-F8F5CE55ACDA");

		/// <summary>
		/// This is the view guid for SC Resource tab console view
		/// </summary>
		public static readonly Guid SCResourceView_TabConsoleGuid = new("3b107b26-d6ff-4237-a47d-d85d3ace5338");

		/// <summary>
		/// This is the guid for the function agent for SVS operations.
		/// </summary>
		public static readonly Guid VirtualizationAgentGuid = new("33ddc027-c065-49eb-b500-28182234ed19");

		/// <summary>
		/// This is the guid for the generic error for the SMF
		/// </summary>
		public static readonly Guid ResourceError_NotFound = new("D3060D40-A945-4dfc-A675-917683569FCE");

		/// <summary>
		/// This is the guid for the serverError for the timeout error when the server is down or is slow 
		/// </summary>
		public static readonly Guid ServerError_Timeout = new("6C496593-2833-4b48-ACB1-8B9390691F4F");

		/// <summary>
		/// This is the guid for a Search When Empty Error for the SMF
		/// </summary>
		public static readonly Guid Empty_Search_Value = new("850F4D14-082B-42a4-81C1-046A50EED9B3");

		/// <summary>
		/// This is the guid for the timeout error
		/// </summary>
		public static readonly Guid SessionTimeout = new("63BE41CE-FB5A-4241-B5BD-00211A5A9F91");

		/// <summary>
		/// The company's own item id. It is compared by value, so it must not be regenerated.
		/// </summary>
		public static readonly Guid BrarezaCompanyGuid = new("E2FEA34C-ADBB-47bd-9D7A-1092C5078245");

		public static readonly Guid InstalledSoftwareClassGuid = new("c85749cf-d432-468a-b332-dee79604600c");
		public static readonly Guid DetailedImportActionGuid = new("058EFC0E-ED28-4635-845B-F692E64CD8BA");

		public static readonly Guid ActivityCenterProductGuid = new("51300b87-ee86-46c9-9991-037e4407732a");
		public static readonly Guid DeliveryConfigurationGuid = new("EB352931-71EF-413b-89F9-542DDFF17141");

		/// <summary>
		/// Item to hold contingency command line strings
		/// </summary>
		public static readonly Guid CommandLineStringsGuid = new("706af7ec-cda4-4a55-938a-a387e11aacee");

		public static readonly Guid SoftwarePackageClassGuid = new("687c817a-500f-4b78-8b5d-1a6b4e7b511f");

		public static readonly Guid SMFResourceTypeKeyItemGuid = new("535a3ad6-ace6-4103-9312-c5820ff50fe8");
	}
}
