using System;
using System.Security.Principal;

using Brareza.Common;
using Brareza.NS.StandardItems.SoftwareDelivery.Data;

namespace Brareza.SV.Engine
{
	public partial class Constants
	{
		private Constants(){}

		// Strings
		public const string	AmpersAnd = "&";
		public const string	ForwardSlash = "/";
		public const string	BackSlash = "\\";
		public const string	DoubleQuotes = "\"";
		public const string Comma = ",";
		public const string	Space = " ";
		public const string	Ellipsis = "...";
		public const string	Dot = ".";
		public const string	QuestionMark = "?";
		public const string	UnderScore = "_";
		public const string Equals = "=";
		public const string NewLine = "\n";
		public const char	CharForwardSlash = '/';
		public const char	CharBackSlash = '\\';
		public const char	CharSemiColon = ';';
		/// <summary>
		/// Cultures the software portal is localised for.
		/// </summary>
		public static readonly string[] SWRSupportedCultures = {"en-US", "de-DE", "es-ES", "fr-FR", "it-IT", "ja-JP"};
		/// <summary>
		/// Each row pairs a manufacturer name with its image file name. Column 0 holds the name and
		/// column 1 holds the image.
		/// </summary>
		public static readonly string[,] ManufacturersImagesMap = {
																	  {Constants.ManufacturersUkNames.Windows, "windows.gif"}, 
																	  {Constants.ManufacturersUkNames.Microsoft, "microsoft.gif"},
																	  {Constants.ManufacturersUkNames.Linux, "tux.gif"},
																	  {Constants.ManufacturersUkNames.AutodeskAVDiag, "autodesk.gif"},
																	  {Constants.ManufacturersUkNames.AdobeAcrobat, "adobe.gif"},
																	  {Constants.ManufacturersUkNames.McAfeeVirusScan, "Mcaffe.gif"}
																	 };

		public const string ParamPlatformId = "@PlatformId";
		public const string GuidColumn = "Guid";

		public const string AdvertisementsNode = "Software Delivery Advertisements";

		public const string TreeNodeType_All = "tntAll";

		public const string MachineGuid = "MachineGuid";
		public const string MachineName = "MachineName";
		public const string UserName = "UserName";
		public const string UserDomain = "UserDomain";
		public const string Platform = "Platform";
		public const string Permission = "Permission";
		public const string TabGuid = "TabGuid";
		public const string AdGuid = "AdGuid";
		public const string FolderGuid = "FolderGuid";
		public const string ManufacturerName = "ManufacturerName";
		public const string RedirectorPage = "RequestRedirectorPage";
		public const string RedirectorPageURL = "RequestRedirectorPage.aspx";
		public const string AdPropertiesPageURL = "AdPropertiesPage.aspx";
		public const string FolderPropertiesPageURL = "FolderPropertiesPage.aspx";
		public const string ManufacturerPropertiesPageURL = "ManufacturerPropertiesPage.aspx";

		// refer to SoftwareDeliveryItem.GetCollectionNameFromAdvertisementName
		public const string CollectionFormatString = "SWRCollection_{0}{1}";

		public const string IMPLEMENTATION = "IMPLEMENTATION";
		public const string DefaultLinkText = "DefaultLinkText";

		public static readonly Guid NSSoftwareFolderGuid = new Guid(FolderConstants.NSSoftwareFolderGuid);

		/// <summary>
		/// These names and attribute names must stay identical to the ones used by ADF, since the
		/// values are exchanged with it.
		/// </summary>
		public const string Users = "Users"; // We need to use the same constants as we have in ADF.
		public const string User = "User"; // We need to use the same constants as we have in ADF.
		public const string Groups = "Groups"; // We need to use the same constants as we have in ADF.
		public const string Group = "Group"; // We need to use the same constants as we have in ADF.
		public const string Unknown = "Unknown"; // We need to use the same constants as we have in ADF.

		public const string NameAttribute = "name"; // We need to use the same constants as we have in ADF.
		public const string SIDAttribute = "sid"; // We need to use the same constants as we have in ADF.
		public const string KindAttribute = "kind"; // We need to use the same constants as we have in ADF.

		public const string MaxVisibleTrustees							= "MaxVisibleTrustees";

		public const string VersionProperty	= "Version" ;

		public static readonly Guid ApprovedSoftwareFolderGuid = new Guid(SWDPmPackageConstants.Folder.Guid_ApprovedSoftwareFolder);
		public static readonly Guid NotApprovedSoftwareFolderGuid = new Guid(SWDPmPackageConstants.Folder.Guid_NotApprovedSoftwareFolder);

		public static readonly Guid ApproveTaskGuid = new Guid(SWDPmPackageConstants.Task.Guid_Approve);
		public static readonly Guid DenyTaskGuid = new Guid(SWDPmPackageConstants.Task.Guid_Deny);

		/// <summary>
		/// Type -1 is the same trigger type that CreateWOLSchedulerItem removes and replaces with a
		/// fixed-time trigger.
		/// </summary>
		public const string ASAPSchedule = @"<Schedule><Trigger Type=""-1"" Description=""As soon as possible""></Trigger></Schedule>";
		
		public const string Others = "Others";
		public const string Kilobytes = "KB";
		public const string Minutes = "Minutes";

		public const string SWDServiceWorkerName = "SWD";
		public const string SWDServiceWorkerFullName = "Software Delivery";
		public const string Hint_PolicyAppliesToCollection = "policyappliestocollection";

		public const string EmailCookieFormat = "Email_{0}";
    }
}
